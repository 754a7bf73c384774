/*
 * Numeric keywords, each tagged by ScpiName with a mixed-case SCPI name whose uppercase letters
 * give the short form.
 */
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// Scpi numeric type
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = true)]
    public enum NumericType
    {
        [ScpiName("DEFault")]
        Default,

        [ScpiName("MINimum")]
        Minimum,

        [ScpiName("MAXimum")]
        Maximum
    }
}
