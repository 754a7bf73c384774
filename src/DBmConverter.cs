/*
 * Power-level double converter with a single dBm suffix; T sets the number of decimals.
 */
namespace Agilent.SS.Framework
{
    public class DBmConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public DBmConverter()
        {
            this.Suffixes = new[] { new Suffix("dBm", 1) };
            T t = new T();
            this.FixedPrecision = t.Value;
        }
    }
    /// <summary>
    /// Two decimals, e.g. 10.50 dBm.
    /// </summary>
    public class DBmConverter : DBmConverter<Digit.D2>
    {
    }
}
