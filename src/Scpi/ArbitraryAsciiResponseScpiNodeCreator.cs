/*
 * Creates a SCPI node that answers queries with a property's value as free text. MakeScpiNode
 * builds a string data element and the ArbitraryAsciiResponse parameter that reads it, and
 * DoGetValue fills that element from the property. MakeScpiNode must run first, since DoGetValue
 * writes through the field it sets.
 */
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Dca.Hooks;

namespace Agilent.SS.Framework.Scpi
{
    public class ArbitraryAsciiResponseScpiNodeCreator : ScpiPropertyCreator
    {
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;

        public ArbitraryAsciiResponseScpiNodeCreator()
        {
        }

        public override ScpiNode MakeScpiNode(string scpiName)
        {
            nondecimalDE = new StringDataElement(string.Empty);
            this.nondecimalP = new ArbitraryAsciiResponse(this.nondecimalDE);

            CommandUIAction command = CommandUIAction.Empty;
            // The command has no parameters and an empty action, so the node does its work only as
            // a query; the query is wired to QueryMethod only when the property is readable.
            ScpiCommand cmd = new ScpiCommand(new ScpiParameter[0], command);
            QueryUIAction query = (base.PropertyInfo.CanRead) ? new QueryUIAction(new DictionaryActionCallback(this.QueryMethod), null, new IScpiSetting[0]) : QueryUIAction.Empty;
            ScpiQuery q = new ScpiQuery(null, query, new ScpiParameter[] { nondecimalP });

            ScpiNode scpiFormatResult = base.ScpiBuilder.AddComplexCommandQueryNode(scpiName, cmd, q);
            return scpiFormatResult;
        }

        protected override void DoGetValue(object component)
        {
            object result = base.PropertyInfo.GetValue(component, null);
            // Any property type is reported through ToString; a null property value makes this
            // call throw.
            string retValue = result.ToString();
            this.nondecimalDE.SetValue(retValue);
        }

        /// <summary>
        /// Same as the overload above; the session is not used.
        /// </summary>
        protected override void DoGetValue(object component, SessionId session)
        {
            object result = base.PropertyInfo.GetValue(component, null);
            string retValue = result.ToString();
            this.nondecimalDE.SetValue(retValue);
        }
    }
}
