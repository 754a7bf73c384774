/*
 * Chip-rate double converter using cps, kcps and Mcps suffixes; T sets the number of decimals in
 * cps.
 */
namespace Agilent.SS.Framework
{
    public class ChipRateConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public ChipRateConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("cps", 1), 
                new Suffix("kcps", 1000), 
                new Suffix("Mcps", 1e6) 
            };
            var t = new T();
            this.FixedPrecision = t.Value;
        }
    }

    /// <summary>
    /// Zero cps decimals, so 3.84e6 shows as 3.840000 Mcps.
    /// </summary>
    public class ChipRateConverter : ChipRateConverter<Digit.D0>
    {
    }
}
