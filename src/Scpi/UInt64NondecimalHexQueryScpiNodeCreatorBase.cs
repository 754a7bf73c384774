/*
 * Exposes an unsigned 64-bit property as a SCPI command that accepts a hexadecimal number or an
 * enum keyword, and a query that answers with a fixed-width #H-prefixed hex string. The flow
 * matches the signed long creator above. MakeScpiNode builds a composite enum-plus-hex command
 * parameter and a string reply element. DoSetValue turns the parsed keyword or number into a
 * ulong, clips it to minValue and maxValue, and writes the property, while QueryMethod and
 * DoGetValue format values through GenerateCustomizeResult. Hex text comes from UInt64ToHexString,
 * which always yields 16 digits before being cut or padded to the width taken from T.
 */
using System;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using System.Collections;
using System.Reflection;
using Agilent.SS.Framework;
using Agilent.SS.Framework.DynamicProxy;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Globalization;
using Agilent.Dca.Hooks;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// File:      UInt64NondecimalHexQueryScpiNodeCreatorBase.cs                      
    /// Revision:  1.0                                                 
    /// Date:      2010-1-5                                             
    /// Description:                                                     
    /// UInt64NondecimalHexQueryScpiNodeCreatorBase class implement the function       
    /// a) perform a ulong type attribute, convert the value to hex value.
    /// </summary>
    public class UInt64NondecimalHexQueryScpiNodeCreatorBase<T> : ScpiPropertyCreator where T : IntegerProvider, new()
    {
        /// <summary>
        /// Range and default used for clipping, keyword lookup and range queries. They keep these
        /// starting values until a subclass calls SetValueRange.
        /// </summary>
        private ulong minValue = 0;
        private ulong maxValue = 10376293541461622783;
        private ulong defValue = 0;

        /// <summary>
        /// Parts of the composite command parameter, all built in MakeScpiNode. The hexadecimal
        /// part wraps the node's own data element.
        /// </summary>
        private EnumDataElement compositeEnumDE;
        private EnumParameter compositeEnumP;
        private NondecimalParameter compositeNondecimalP;
        private CompositeParameter compositeP;

        /// <summary>
        /// Reply element for every query, created in MakeScpiNode and null before it runs.
        /// </summary>
        private StringDataElement arbitraryDE;
        private ArbitraryAsciiResponse arbitraryP;

        /// <summary>
        /// Exact digit count of the reply, read once from T. Since the hex helper always gives 16
        /// digits, any width under 16 cuts leading digits and any width over 16 adds zeros.
        /// </summary>
        int hexValueLength = 0;

        #region Constructors
        public UInt64NondecimalHexQueryScpiNodeCreatorBase()
        {
            IntegerProvider iProvider = new T();
            hexValueLength = iProvider.Value;
        }
        #endregion

        /// <summary>
        /// Replaces both limits and the default at once, without checking their order. Later clips,
        /// keyword lookups and range queries read the new values.
        /// </summary>
        protected void SetValueRange(ulong min, ulong max, ulong defaultValue)
        {
            this.minValue = min;
            this.maxValue = max;
            this.defValue = defaultValue;
        }

        /// <summary>
        /// Needs DataElement to be a NondecimalDataElement, or the cast throws. The range-query
        /// parameter is added only for readable UInt64 properties with RangeQueryEnabled, while the
        /// command and query callbacks are always attached.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled &&
                PropertyInfo.CanRead == true && PropertyInfo.PropertyType == typeof(UInt64))
            {
                EnumDataElement queryParameterValue = new EnumDataElement(QueryParameterValue.Default);
                EnumParameter queryParameter = new EnumParameter(queryParameterValue);
                queryParameter.IsOptional = true;
                EnumParameter = queryParameter;
            }
            compositeEnumDE = new EnumDataElement(NumericType.Default);
            compositeEnumP = new EnumParameter(compositeEnumDE);
            compositeNondecimalP = new NondecimalParameter((NondecimalDataElement)DataElement, NondecimalBase.Hexadecimal);
            compositeP = new CompositeParameter(compositeEnumP, compositeNondecimalP);
            compositeEnumP.SetUseNoncompliantQueryFormatSeparator(true);  // backwards compatible for NightHawk limits commands with query forms that end in ":LIMIT?"
            compositeNondecimalP.SetUseNoncompliantQueryFormatSeparator(true);
            compositeP.TracksLastParse = true;
            arbitraryDE = new StringDataElement(String.Empty);
            arbitraryP = new ArbitraryAsciiResponse(arbitraryDE);

            CommandUIAction commandUI = new CommandUIAction(new DictionaryActionCallback(CommandMethod));
            QueryUIAction queryUI = new QueryUIAction(new DictionaryActionCallback(QueryMethod));

            ScpiCommand scpiCommand = new ScpiCommand(compositeP, commandUI);
            ScpiQuery scpiQuery = new ScpiQuery(EnumParameter != null ? new ScpiParameter[] { EnumParameter } : null,
                queryUI,
                arbitraryP);

            ScpiNode rscpiNode = ScpiBuilder.AddComplexCommandQueryNode(scpiName, scpiCommand, scpiQuery);

            return rscpiNode;
        }

        /// <summary>
        /// SCPI查询指令调用方法
        /// </summary>
        /// <param name="data"></param>
        protected override void QueryMethod(IDictionary data, SessionId sessionId)
        {
            // Serializes queries on the shared ScpiBuilder. Without a found component, the reply
            // keeps whatever text it held before.
            lock (ScpiBuilder)
            {
                object component = FindComponent(data);
                if (component != null)
                {
                    // 判断是是否有选项
                    if (EnumParameter == null)
                    {
                        DoGetValue(component);
                    }
                    else
                    {
                        QueryParameterValue queryValue = (QueryParameterValue)AccessorHelper.GetValue(EnumParameter.DataElement);
                        // 如果选项为基本Query类型
                        if (queryValue == QueryParameterValue.Default)
                        {
                            DoGetValue(component);
                        }
                        else
                        {
                            ///获取范围
                            string customizeResult = string.Empty;

                            // Maximum reports maxValue, and any other non-Default choice reports
                            // minValue, both taken from the fields set by SetValueRange.
                            if (queryValue == QueryParameterValue.Maximum)
                            {
                                ulong maxValue = this.maxValue;
                                customizeResult = GenerateCustomizeResult(maxValue);

                            }
                            // 如果选项为 Minimum ,输出 MinValue
                            else
                            {
                                ulong minValue = this.minValue;
                                customizeResult = GenerateCustomizeResult(minValue);
                            }
                            AccessorHelper.SetValue(arbitraryDE, customizeResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips null components, so the reply is left unchanged for them.
        /// </summary>
        protected override void DoGetValue(object component)
        {
            if (component != null)
            {
                object value = PropertyInfo.GetValue(component, null);
                string customizeResult = GenerateCustomizeResult(value);
                AccessorHelper.SetValue(arbitraryDE, customizeResult);
            }
        }

        protected override void DoSetValue(object component)
        {
            // A NumericType value means a keyword was parsed and is mapped through Enmu2UInt64.
            // Any other value, including null, means a number, which is read from the node's data
            // element.
            object compValue = AccessorHelper.GetValue(compositeP.DataElement);
            if (component != null)
            {
                object param = null;
                if (compValue != null && compValue.GetType() == typeof(NumericType))
                {
                    NumericType eValue = (NumericType)compValue;
                    param = Enmu2UInt64(eValue);
                }
                else
                {
                    param = GetDataElementValue(DataElement);
                }

                // Unboxing needs a boxed ulong. Enmu2UInt64 always returns one, and a parsed
                // number must also arrive as a ulong.
                UInt64 deValue = (UInt64)param;
                // Out-of-range values are clamped and still written. A -222 Data out of range
                // message is published only when a settings provider with a message publisher
                // exists. Example: with min 16, a value of 3 is stored as 16.
                if (deValue <minValue || deValue > maxValue)
                {
                    SettingProviderBase providerBase = (object)FindSettingsProvider(component) as SettingProviderBase;
                    MessagePublisherBase msgPublisherBase = providerBase != null ? providerBase.MessagePublisher : null;

                    // 裁剪值
                    if (deValue < minValue)
                    {
                        if (msgPublisherBase != null)
                            msgPublisherBase.PublishMessage("The value " + deValue.ToString(CultureInfo.InvariantCulture) +
                                " was clipped to the minimum value of " + minValue.ToString(CultureInfo.InvariantCulture),
                                2,
                                "Data out of range.",  // public void PublishMessage(string message, int displayOption, string userAction, int errorCode);
                                -222);
                        deValue = minValue;
                    }

                    if (deValue > maxValue)
                    {
                        if (msgPublisherBase != null)
                            msgPublisherBase.PublishMessage("The value " + deValue.ToString(CultureInfo.InvariantCulture) +
                                " was clipped to the maximum value of " + maxValue.ToString(CultureInfo.InvariantCulture),
                                2,
                                "Data out of range.",  // public void PublishMessage(string message, int displayOption, string userAction, int errorCode);
                                -222);
                        deValue = maxValue;
                    }
                }
                PropertyInfo.SetValue(component, deValue, null);
            }

        }

        /// <summary>
        /// A boxed ulong is formatted directly, and a double is converted to ulong first, dropping
        /// its fraction, so 10.7 becomes 10. Other types give Invalid Property Type, which is also
        /// written to the reply element. GetType is called first, so the value must not be null.
        /// </summary>
        private string GenerateCustomizeResult(object value)
        {
            string retValue = string.Empty;
            Type valueType = value.GetType();

            UInt64 fValue;
            if (valueType == typeof(UInt64))
            {
                fValue = (UInt64)value;
                retValue = UInt64NondecimalHexQueryScpiNodeCreatorBase<T>.UInt64ToHexString(fValue);
            }
            else if (valueType == typeof(double))
            {
                double dValue = (double)value;
                fValue = (UInt64)dValue;
                retValue = UInt64NondecimalHexQueryScpiNodeCreatorBase<T>.UInt64ToHexString(fValue);
            }
            else
            {
                retValue = "Invalid Property Type";
                AccessorHelper.SetValue(arbitraryDE, retValue);
                return retValue;
            }

            // Keeps the low-order digits. Example: at width 4, 0000000000001a2b becomes 1a2b, and
            // later #H1A2B.
            if (retValue.Length > hexValueLength)
            {
                retValue = retValue.Remove(0, retValue.Length - hexValueLength);
            }

            //补零
            while (retValue.Length < hexValueLength)
            {
                retValue = "0" + retValue;
            }

            // Uppercases the lowercase digits from the helper, then adds the #H prefix.
            retValue = retValue.ToUpper(CultureInfo.InvariantCulture);
            retValue = "#H" + retValue;
            return retValue;
        }

        /// <summary>
        /// 将枚举类型转换为具体数据值
        /// </summary>
        /// <param name="eValue"></param>
        /// <returns></returns>
        private UInt64 Enmu2UInt64(NumericType eValue)
        {
            // Maps the keywords onto the current range fields. An unlisted value gives 0, which
            // DoSetValue may still raise to minValue.
            switch (eValue)
            {
                // 最小
                case NumericType.Minimum:
                    return this.minValue;
                // 最大
                case NumericType.Maximum:
                    return this.maxValue;
                // 默认
                case NumericType.Default:
                    return this.defValue;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts a UInt64 to a hex string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string UInt64ToHexString(UInt64 value)
        {
            // Works from the lowest byte upward and prepends each two-digit byte, so the most
            // significant byte ends up first. Example: 0x1A2B yields bytes 2b and 1a, then six 00
            // bytes, giving 0000000000001a2b in lowercase.
            string retVal = string.Empty;
            // Always converts all 8 bytes, even if the 64-bit value is all 0's
            for (int i = 0; i < 8; i++)
            {
                byte bVal = (byte)((value >> (i * 8)) & 0x00000000000000FF);
                string strByte = Convert.ToString(bVal, 16);
                // Convert.ToString drops the leading zero of a byte, so 0x0A comes out as a. It is
                // padded to 0a so every byte stays two digits wide and the total stays at 16.
                if (strByte.Length < 2)
                    strByte = "0" + strByte;
                retVal = strByte + retVal;
            }
            return retVal;
        }
    }
}
