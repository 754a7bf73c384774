/*
 * Decibel double converter with a single dB suffix; T sets the number of decimals.
 */
namespace Agilent.SS.Framework
{
    public class DBConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public DBConverter()
        {
            this.Suffixes = new[] { new Suffix("dB", 1) };
            T t = new T();
            this.FixedPrecision = t.Value;
        }
    }
    /// <summary>
    /// Two decimals, e.g. -3.25 dB.
    /// </summary>
    public class DBConverter : DBConverter<Digit.D2>
    {
    }
}
