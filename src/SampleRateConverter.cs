/*
 * Sample-rate double converter scaling among Sa/s, kSa/s, MSa/s and GSa/s; T sets the number of
 * decimals at 1 Sa/s resolution.
 */
namespace Agilent.SS.Framework
{
    public class SampleRateConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public SampleRateConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("Sa/s", 1), 
                new Suffix("kSa/s", 1000), 
                new Suffix("MSa/s", 1e6), 
                new Suffix("GSa/s", 1e9) 
            };
            var t = new T();
            FixedPrecision = t.Value;
        }
    }

    /// <summary>
    /// Zero base decimals, so 100e6 shows as 100.000000 MSa/s.
    /// </summary>
    public class SampleRateConverter : SampleRateConverter<Digit.D0>
    {
    }
}
