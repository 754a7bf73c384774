/*
 * Binds DecimalBinQueryScpiNodeCreator to the Digit.D4 type argument without adding behavior.
 */
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Framework.Scpi
{
    public class Fix4ScpiNodeCreator : DecimalBinQueryScpiNodeCreator<Digit.D4>
    {
        public Fix4ScpiNodeCreator()
        {
        }
    }
}
