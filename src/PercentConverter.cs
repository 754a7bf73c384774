/*
 * Percentage double converter with a single % suffix; T sets the number of decimals.
 */
namespace Agilent.SS.Framework
{
    public class PercentConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public PercentConverter()
        {
            this.Suffixes = new[] { new Suffix("%", 1) };
            T t = new T();
            this.FixedPrecision = t.Value;
        }
    }
    /// <summary>
    /// One decimal: 12.34 shows as 12.3 %.
    /// </summary>
    public class PercentConverter : PercentConverter<Digit.D1>
    {
    }
}
