/*
 * Angle double converter with a single deg suffix; T sets the number of decimals.
 */
namespace Agilent.SS.Framework
{
    public class DegreeConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public DegreeConverter()
        {
            this.Suffixes = new[] { new Suffix("deg", 1) };
            T t = new T();
            this.FixedPrecision = t.Value;
        }
    }
    /// <summary>
    /// Default rounds degrees to zero decimals.
    /// </summary>
    public class DegreeConverter : DegreeConverter<Digit.D0>
    {
    }
}
