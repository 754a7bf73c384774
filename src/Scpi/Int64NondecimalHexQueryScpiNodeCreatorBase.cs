/*
 * Exposes a long property as a SCPI command that accepts either a hexadecimal number or an enum
 * keyword, and a query that answers with a fixed-width #H-prefixed hex string. MakeScpiNode
 * combines the enum and hexadecimal parameters into one composite command parameter and adds a
 * string reply element for the query. DoSetValue turns whichever part was parsed into a long,
 * clips it to minValue and maxValue, and writes the property. QueryMethod and DoGetValue format
 * the property or a range limit through GenerateCustomizeResult. Subclasses can replace the range
 * and default through SetValueRange, which every later clip and keyword lookup reads.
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
    /// File:      Int64NondecimalHexQueryScpiNodeCreatorBase.cs                      
    /// Revision:  1.0                                                 
    /// Date:      2010-1-5                                             
    /// Description:                                                     
    /// Int64NondecimalHexQueryScpiNodeCreatorBase class implement the function       
    /// a) perform a lont type attribute, convert the value to hex value.
    /// </summary>
    public class Int64NondecimalHexQueryScpiNodeCreatorBase<T> : ScpiPropertyCreator where T : IntegerProvider, new()
    {
        /// <summary>
        /// Range and default used for clipping, for the Minimum, Maximum and Default keywords, and
        /// for range queries. They keep these starting values until SetValueRange is called.
        /// </summary>
        private long minValue = 0;
        private long maxValue = 1152921504606846975;
        private long defValue = 0;

        /// <summary>
        /// Parts of the composite command parameter: an enum part and a hexadecimal part that uses
        /// the node's own data element. All four are built in MakeScpiNode.
        /// </summary>
        private EnumDataElement compositeEnumDE;
        private EnumParameter compositeEnumP;
        private NondecimalParameter compositeNondecimalP;
        private CompositeParameter compositeP;

        /// <summary>
        /// Reply element for every query. It is null until MakeScpiNode runs.
        /// </summary>
        private StringDataElement arbitraryDE;
        private ArbitraryAsciiResponse arbitraryP;

        /// <summary>
        /// Exact digit count of the hex reply, read from T in the constructor. Replies are both
        /// padded and cut to this width.
        /// </summary>
        int hexValueLength = 0;

        #region Constructors
        public Int64NondecimalHexQueryScpiNodeCreatorBase()
        {
            IntegerProvider iProvider = new T();
            hexValueLength = iProvider.Value;
        }
        #endregion

        /// <summary>
        /// Replaces both limits and the default in one step, and the new values apply to the next
        /// command or query. There is no check that min is at most max or that the default lies
        /// between them.
        /// </summary>
        protected void SetValueRange(long min, long max, long defaultValue)
        {
            this.minValue = min;
            this.maxValue = max;
            this.defValue = defaultValue;
        }

        /// <summary>
        /// Casts DataElement to NondecimalDataElement, so the node's data element must already be
        /// of that type. The optional range-query parameter is added only for readable Int64
        /// properties with RangeQueryEnabled. The command and query callbacks are attached
        /// regardless of whether the property can be read or written.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled &&
                PropertyInfo.CanRead == true && PropertyInfo.PropertyType == typeof(Int64))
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
            // Serializes queries on the shared ScpiBuilder. When no component is found, nothing is
            // written and the reply keeps its previous text.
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
                            // minValue, both taken from the fields rather than from property
                            // attributes. Example: with the starting range and a width of 4, the
                            // minimum prints as #H0000.
                            if (queryValue == QueryParameterValue.Maximum)
                            {
                                Int64 maxValue = this.maxValue;
                                customizeResult = GenerateCustomizeResult(maxValue);

                            }
                            // 如果选项为 Minimum ,输出 MinValue
                            else
                            {
                                Int64 minValue = this.minValue;
                                customizeResult = GenerateCustomizeResult(minValue);
                            }
                            AccessorHelper.SetValue(arbitraryDE, customizeResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null components are skipped, which leaves the reply unchanged.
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
            // The composite element's value is a NumericType when a keyword was parsed. Anything
            // else, including null, is treated as a number, and the value is then read from the
            // node's data element instead.
            object compValue = AccessorHelper.GetValue(compositeP.DataElement);
            if (component != null)
            {
                object param = null;
                if (compValue != null && compValue.GetType() == typeof(NumericType))
                {
                    NumericType eValue = (NumericType)compValue;
                    param = Enmu2Int64(eValue);
                }
                else
                {
                    param = GetDataElementValue(DataElement);
                }

                // The unboxing cast requires a boxed long. Enmu2Int64 always supplies one, and a
                // parsed number must arrive as a long.
                Int64 deValue = (Int64)param;
                // Out-of-range values are clamped, not rejected: the property is still written,
                // with the bound. A message with error code -222 is published only when a settings
                // provider with a message publisher is found. Example: with min 0, a value of -5
                // is stored as 0.
                if (deValue <minValue || deValue > maxValue)
                {
                    SettingProviderBase providerBase = (object)FindSettingsProvider(component) as SettingProviderBase;
                    MessagePublisherBase msgPublisherBase = providerBase != null ? providerBase.MessagePublisher : null;
                
                    // 裁剪值
                    if (deValue < minValue)
                    {
                        if(msgPublisherBase != null)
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
        /// Formats a boxed long, or a double truncated to long, as lowercase hex through
        /// Convert.ToString, with negatives as all 16 digits of their two's complement. Other types
        /// give Invalid Property Type, which is also written to the reply element. Example: 255
        /// with a width of 4 gives ff, then 00ff, then #H00FF.
        /// </summary>
        private string GenerateCustomizeResult(object value)
        {
            string retValue = string.Empty;
            Type valueType = value.GetType();

            if (valueType == typeof(Int64))
            {
                retValue = Convert.ToString((Int64)value, 16);
            }
            else if (valueType == typeof(double))
            {
                double dValue = (double)value;
                Int64 intValue = (Int64)dValue;
                retValue = Convert.ToString(intValue, 16);
            }
            else
            {
                retValue = "Invalid Property Type";
                AccessorHelper.SetValue(arbitraryDE, retValue);
                return retValue;
            }

            // Extra leading digits are dropped and the low-order ones are kept, so 0x12345 at
            // width 4 becomes 2345.
            if (retValue.Length > hexValueLength)
            {
                retValue = retValue.Remove(0, retValue.Length - hexValueLength);
            }

            //补零
            while (retValue.Length < hexValueLength)
            {
                retValue = "0" + retValue;
            }

            // Uppercases the letters Convert.ToString produced, then adds the SCPI #H hexadecimal
            // prefix.
            retValue = retValue.ToUpper(CultureInfo.InvariantCulture);
            retValue = "#H" + retValue;
            return retValue;
        }

        /// <summary>
        /// 将枚举类型转换为具体数据值
        /// </summary>
        /// <param name="eValue"></param>
        /// <returns></returns>
        private Int64 Enmu2Int64(NumericType eValue)
        {
            // Maps the command keywords onto the current range fields. An unlisted enum value maps
            // to 0, which the clip in DoSetValue may still raise to minValue.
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
    }
}
