/*
 * Time double converter scaling among s, ms, us, ns and ps; T sets the number of decimals in
 * seconds.
 */
namespace Agilent.SS.Framework
{
    public class SGShortTimeConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public SGShortTimeConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("s", 1), 
                new Suffix("ms", 1e-3), 
                new Suffix("us", 1e-6), 
                new Suffix("ns", 1e-9), 
                new Suffix("ps", 1e-12) };
            T t = new T();
            this.FixedPrecision = t.Value;
        }
    }
    /// <summary>
    /// Twelve decimals give 1 ps resolution, so ps values show no decimals, and zero shows in
    /// seconds, the first listed suffix.
    /// </summary>
    public class SGShortTimeConverter : SGShortTimeConverter<IntegerProvider<Digit.D1, Digit.D2>>
    {
    }
}
