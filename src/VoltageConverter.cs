/*
 * Voltage double converter scaling among V, mV, uV and nV; T sets the number of decimals in volts.
 */
namespace Agilent.SS.Framework
{
    public class VoltageConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public VoltageConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("V", 1), 
                new Suffix("mV", 1e-3), 
                new Suffix("uV", 1e-6), 
                new Suffix("nV", 1e-9) 
            };
            var t = new T();
            this.FixedPrecision = t.Value;
        }
    }
    /// <summary>
    /// 1 mV resolution: 0.25 V shows in mV with no decimals, and smaller values are first floored
    /// to whole millivolts.
    /// </summary>
    public class VoltageConverter : VoltageConverter<Digit.D3>
    {
    }
}
