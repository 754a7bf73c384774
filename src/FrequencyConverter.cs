/*
 * Frequency double converter scaling among Hz, kHz, MHz and GHz; T sets the number of decimals at
 * 1 Hz resolution.
 */
namespace Agilent.SS.Framework
{
    public class FrequencyConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public FrequencyConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("Hz", 1), 
                new Suffix("kHz", 1000), 
                new Suffix("MHz", 1e6), 
                new Suffix("GHz", 1e9) 
            };
            var t = new T();
            FixedPrecision = t.Value;
        }
    }

    /// <summary>
    /// 1 Hz resolution: 2.5e9 shows as 2.500000000 GHz.
    /// </summary>
    public class SGFrequencyConverter : FrequencyConverter<Digit.D0>
    {
    }

    /// <summary>
    /// Two Hz decimals, so 10 MHz shows eight decimals.
    /// </summary>
    public class SGArbReferenceFrequencyConverter : FrequencyConverter<Digit.D2>
    {
    }
}
