/*
 * Sample-count double converter with a single Sample suffix; T sets the number of decimals.
 */
namespace Agilent.SS.Framework
{
    public class SampleConverter<T> : ClipDoubleConverter where T : IntegerProvider, new()
    {
        public SampleConverter()
        {
            this.Suffixes = new[] { 
                new Suffix("Sample", 1)
            };
            var t = new T();
            this.FixedPrecision = t.Value;
        }
    }

    /// <summary>
    /// Default rounds counts to zero decimals.
    /// </summary>
    public class SampleConverter : SampleConverter<Digit.D0>
    {
    }
}
