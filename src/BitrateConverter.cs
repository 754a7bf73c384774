/*
 * Bit-rate double converter using bit/s, kbit/s and Mbit/s suffixes; T sets the number of decimals
 * at bit/s resolution.
 */
namespace Agilent.SS.Framework
{
    public class BitrateConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public BitrateConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("bit/s", 1), 
                new Suffix("kbit/s", 1000), 
                new Suffix("Mbit/s", 1e6) 
            };
            var t = new T();
            this.FixedPrecision = t.Value;
        }
    }

    /// <summary>
    /// Whole bit/s resolution, so a kbit/s value shows three decimals.
    /// </summary>
    public class BitrateConverter : BitrateConverter<Digit.D0>
    {
    }
}
