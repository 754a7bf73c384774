/*
 * Creates a SCPI node for an enum-backed property. Its set takes an enum parameter over the
 * creator's EnumDataElement, and its query returns text. DoGetValue reads the property and writes
 * either the enum's SCPI long-form name or, for other values, ToString into a string element that
 * the ArbitraryAsciiResponse parameter reports. MakeScpiNode must run before DoGetValue, since it
 * creates that string element.
 */
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Dca.Hooks;

namespace Agilent.SS.Framework.Scpi
{
    public class UnderScoreScpiNodeCreator : ScpiPropertyCreator
    {
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;

        public UnderScoreScpiNodeCreator()
        {
        }
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            this.nondecimalDE = new StringDataElement(string.Empty);
            this.nondecimalP = new ArbitraryAsciiResponse(this.nondecimalDE);
            // A read-only or query-only property gets CommandUIAction.Empty, so no set callback is
            // wired.
            CommandUIAction command = (base.PropertyInfo.CanWrite && (Attribute.Option & ScpiNameOption.QueryOnly) != ScpiNameOption.QueryOnly) ? new CommandUIAction(new DictionaryActionCallback(this.CommandMethod), null, new IScpiSetting[0]) : CommandUIAction.Empty;
            
            // The cast requires base.DataElement to be an EnumDataElement; any other element type
            // throws InvalidCastException here.
            ScpiCommand cmd = new ScpiCommand(new ScpiParameter[] { new EnumParameter((EnumDataElement)base.DataElement) }, command);
            // Readable properties get QueryMethod as the callback; otherwise the query action is
            // empty.
            QueryUIAction query = (base.PropertyInfo.CanRead) ? new QueryUIAction(new DictionaryActionCallback(this.QueryMethod), null, new IScpiSetting[0]) : QueryUIAction.Empty;
            ScpiQuery q = new ScpiQuery(null, query, new ScpiParameter[] { this.nondecimalP });
            ScpiCommand createdCommand;
            ScpiQuery createdQuery;
            ScpiNodeCreator.CreateParameters(new DataElement[] { base.DataElement }, command, query, out createdCommand, out createdQuery);

            // Query-only properties already got an empty command action above; this clears only
            // the local command.
            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                command = null;      

            ScpiNode scpiFormatResult = base.ScpiBuilder.AddComplexCommandQueryNode(scpiName, cmd, q);
            return scpiFormatResult;
        }

        protected override void DoGetValue(object component)
        {
            object result = base.PropertyInfo.GetValue(component, null);
            System.Enum eRes = result as System.Enum;
            if (eRes != null)
            {
                // Enum values are reported through ScpiNameLongForm rather than ToString.
                string retValue = eRes.ScpiNameLongForm();
                this.nondecimalDE.SetValue(retValue);
            }
            else 
            {
                // Non-enum values fall back to ToString; a null value throws here.
                string retValue = result.ToString();
                this.nondecimalDE.SetValue(retValue);            
            }

        }

        /// <summary>
        /// Same as the overload above; the session is not used.
        /// </summary>
        protected override void DoGetValue(object component, SessionId session)
        {
            object result = base.PropertyInfo.GetValue(component, null);
            System.Enum eRes = result as System.Enum;
            if (eRes != null)
            {
                string retValue = eRes.ScpiNameLongForm();
                this.nondecimalDE.SetValue(retValue);
            }
            else
            {
                string retValue = result.ToString();
                this.nondecimalDE.SetValue(retValue);
            }
        }
    }
}
