/*
 * Exposes a 64-bit integer property as a SCPI command and query pair. The command takes a plain
 * decimal number, and the query answers with a #B-prefixed binary string. Initialize builds the
 * numeric data element that receives command values. MakeScpiNode wires that element into the
 * command and a string reply element into the query, and the callbacks then move values between
 * those elements and the property through DoSetValue and DoGetValue. Initialize has to run before
 * MakeScpiNode, which needs a DoubleDataElement, and MakeScpiNode has to run before any query,
 * since it creates the reply element every query writes.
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
    /// File:      Int64DecimalBinQueryScpiNodeCreator.cs                      
    /// Revision:  1.0                                                 
    /// Date:      2009-7-16                                             
    /// Description:                                                     
    /// Int64DecimalBinQueryScpiNodeCreator class implement the function       
    /// a) perform a int64 type attribute, convert the value to binary value.
    /// </summary>
    public class Int64DecimalBinQueryScpiNodeCreator<T> : ScpiPropertyCreator where T : IntegerProvider, new()
    {
        private const int maxBinValueLength = 52;
        /// <summary>
        /// Minimum digit count of the binary reply, taken from T. Shorter results are left-padded
        /// with zeros, and longer ones are kept whole rather than cut.
        /// </summary>
        private int binValueLength;
        /// <summary>
        /// Instantiates T once only to read its Value, so the width stays fixed for the life of the
        /// creator.
        /// </summary>
        public Int64DecimalBinQueryScpiNodeCreator()
        {
            IntegerProvider iProvider = new T();
            binValueLength = iProvider.Value;
        }

        /// <summary>
        /// Shifting the extremes right by 11 gives -4503599627370496 (-2^52) and 4503599627370495
        /// (2^52 - 1). Every integer in that span is exact as a double. These bounds apply to the
        /// range-query data element when the property carries no ScpiQueryRangeAttribute.
        /// </summary>
        private long forceMin = Int64.MinValue >> 11;
        private long forceMax = (Int64.MaxValue >> 11);
        /// <summary>
        /// Builds DataElement only when none exists yet, so a later call keeps the first element.
        /// With DefaultEnabled, the default comes from the Note parameter state when the cached
        /// node value is a proxy target provider, and otherwise from a DefaultValueAttribute. With
        /// RangeQueryEnabled, the element is also bounded.
        /// </summary>
        public override void Initialize()
        {
            PropertyInfo localPropertyInfo = this.PropertyInfo;
            if (this.DataElement == null)
            {
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled)
                {
                    NumericConstraint minValue = new NumericConstraint(forceMin);
                    NumericConstraint maxValue = new NumericConstraint(forceMax);
                    object defaultValue;

                    // The cached node's value decides where the default comes from. A value that
                    // is not a provider falls through to the attributes on the property itself.
                    IProxyTargetProvider provoder = Cache.NodeInfo.Value as IProxyTargetProvider;

                    if (provoder != null)
                    {
                        // 从 note.cs 中获取数据缺省值
                        ParameterState parameterState = Note.Instance.GetParameterState(provoder, localPropertyInfo.Name);

                        defaultValue = parameterState.DefaultValue;

                        // In this branch the range-query element is always a DoubleDataElement
                        // with zero decimals. The stored default is used only when it is a boxed
                        // Int64, so a default of another type, or none, becomes 0.
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            double dValue = 0;
                            if (defaultValue != null && defaultValue.GetType() == typeof(Int64))
                            {
                                // Example: a stored default of 12L becomes 12.0, bounded by
                                // forceMin and forceMax.
                                Int64 value = (long)defaultValue;
                                dValue = (double)value;
                            }
                            else
                            {
                                dValue = 0;
                            }
                            this.DataElement = new DoubleDataElement(dValue, AccuracyFactory.Fixed(0), minValue, maxValue);
                        }
                        else
                        {
                            this.DataElement = CreateDataElement(localPropertyInfo.PropertyType, defaultValue);
                        }
                    }
                    else
                    {
                        // 获取属性 defualt 值
                        DefaultValueAttribute attr = localPropertyInfo.CustomAttribute<DefaultValueAttribute>();

                        if (attr != null)
                        {
                            defaultValue = attr.Value;
                        }
                        else
                        {
                            defaultValue = null;
                        }

                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            // 获取查询范围
                            ScpiQueryRangeAttribute queryRangeAttribute = localPropertyInfo.CustomAttribute<ScpiQueryRangeAttribute>();

                            // Each bound falls back to forceMin or forceMax only when the property
                            // has no ScpiQueryRangeAttribute. When it has one, both bounds come
                            // from the attribute.
                            this.DataElement = CreateDataElement(localPropertyInfo.PropertyType, defaultValue, queryRangeAttribute != null ? new NumericConstraint(queryRangeAttribute.MinValue) : minValue, queryRangeAttribute != null ? new NumericConstraint(queryRangeAttribute.MaxValue) : maxValue);
                        }
                        else
                        {
                            this.DataElement = CreateDataElement(localPropertyInfo.PropertyType, defaultValue);
                        }
                    }
                }
                else
                {
                    // Without DefaultEnabled, no default is looked up. A positive MaxStringLength
                    // selects the overload that takes an explicit null default.
                    if (Attribute.MaxStringLength > 0)
                    {
                        this.DataElement = CreateDataElement(localPropertyInfo.PropertyType, null);
                    }
                    else
                    {
                        this.DataElement = CreateDataElement(localPropertyInfo.PropertyType);
                    }
                }
            }
        }

        /// <summary>
        /// The optional QueryParameterValue query parameter is added only for readable long
        /// properties with RangeQueryEnabled. Without it, the query takes no parameters and
        /// QueryMethod always reports the current value.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled &&
                PropertyInfo.CanRead == true && PropertyInfo.PropertyType == typeof(long))
            {
                EnumDataElement queryParameterValue = new EnumDataElement(QueryParameterValue.Default);
                EnumParameter queryParameter = new EnumParameter(queryParameterValue);
                queryParameter.IsOptional = true;
                EnumParameter = queryParameter;
            }
            // The reply element is a string, not a number, so the query can return the prefixed
            // binary text built by GenerateCustomizeResult.
            nondecimalDE = new StringDataElement(String.Empty);
            nondecimalP = new ArbitraryAsciiResponse(nondecimalDE);

            // A writable property that is not QueryOnly gets a live command callback, and any
            // other property gets CommandUIAction.Empty. The query likewise gets a callback only
            // when the property is readable.
            CommandUIAction commandUI = (this.PropertyInfo.CanWrite == true && (Attribute.Option & ScpiNameOption.QueryOnly) != ScpiNameOption.QueryOnly) ? new CommandUIAction(new DictionaryActionCallback(CommandMethod)) : CommandUIAction.Empty;
            QueryUIAction queryUI = (this.PropertyInfo.CanRead == true) ? new QueryUIAction(new DictionaryActionCallback(QueryMethod)) : QueryUIAction.Empty;

            // The cast assumes Initialize produced a DoubleDataElement. Any other element type
            // makes it throw InvalidCastException.
            ScpiParameter numericParameter = new ScpiNumericParameter((DoubleDataElement)this.DataElement);
            ScpiCommand scpiCommand = new ScpiCommand(numericParameter, commandUI);
            ScpiQuery scpiQuery = new ScpiQuery(EnumParameter != null ? new ScpiParameter[] { EnumParameter } : null,
                queryUI,
                nondecimalP);

            // Query-only properties already got an empty command action above; this clears only
            // the local variable.
            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
            {
                commandUI = null;
            }

            ScpiNumericParameter scpiNumericParameter = numericParameter as ScpiNumericParameter;

            if (scpiNumericParameter != null)
            {
                // Copies the DefaultEnabled option onto the numeric parameter, matching the
                // default lookup done in Initialize.
                scpiNumericParameter.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
            }

            ScpiNode rscpiNode = ScpiBuilder.AddComplexCommandQueryNode(scpiName, scpiCommand, scpiQuery);

            return rscpiNode;
        }

        /// <summary>
        /// Reads the parsed command value as a boxed double and truncates it toward zero, so 42.9
        /// is stored as 42. The unboxing cast needs the element value to be a double. The
        /// conversion runs even when the component is null; only the write is skipped.
        /// </summary>
        protected override void DoSetValue(object component)
        {
            object deValue = GetDataElementValue(DataElement);
            double dDeValue = (double)deValue;
            Int64 SetValue = (Int64)dDeValue;
            if (component != null)
            {
                PropertyInfo.SetValue(component, SetValue, null);
            }
        }
        /// <summary>
        /// Reads the property and writes its binary text into the reply element. The session
        /// overload below does the same and does not use its session argument.
        /// </summary>
        protected override void DoGetValue(object component)
        {
            object value = PropertyInfo.GetValue(component, null);
            string customizeResult = GenerateCustomizeResult(value);
            AccessorHelper.SetValue(nondecimalDE, customizeResult);
        }

        protected override void DoGetValue(object component, SessionId session)
        {
            object value = PropertyInfo.GetValue(component, null);
            string customizeResult = GenerateCustomizeResult(value);
            AccessorHelper.SetValue(nondecimalDE, customizeResult);
        }

        /// <summary>
        /// The value must not be null, since GetType is called on it. A boxed long is used as is,
        /// and a boxed double is truncated to long. Any other type yields Invalid Property Type,
        /// which is also written straight to the reply element. Convert.ToString prints negative
        /// longs as their full 64-bit two's complement pattern.
        /// </summary>
        private string GenerateCustomizeResult(object value)
        {
            string retValue = string.Empty;
            Type valueType = value.GetType();

            if (valueType == typeof(Int64))
            {
                retValue = Convert.ToString((Int64)value, 2);
            }
            else if (valueType == typeof(double))
            {
                double dValue = (double)value;
                Int64 intValue = (Int64)dValue;
                retValue = Convert.ToString(intValue, 2);
            }
            else
            {
                retValue = "Invalid Property Type";
                AccessorHelper.SetValue(nondecimalDE, retValue);
                return retValue;
            }

            //补零
            while (retValue.Length < binValueLength)
            {
                retValue = "0" + retValue;
            }

            retValue = retValue.ToUpper(CultureInfo.InvariantCulture);
            // #B is the SCPI (IEEE 488.2) prefix for a binary number.
            retValue = "#B" + retValue;
            return retValue;
        }

        /// <summary>
        /// SCPI查询指令调用方法
        /// </summary>
        /// <param name="data"></param>
        protected override void QueryMethod(IDictionary data,SessionId sessionId)
        {
            // Holds the ScpiBuilder lock for the whole query, so concurrent queries run one at a
            // time. When no component is found, nothing is written and the reply keeps its
            // previous text.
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
                        // The optional parameter selects the reply. Default gives the current
                        // property value, Maximum gives the upper limit, and any other value gives
                        // the lower limit.
                        QueryParameterValue queryValue = (QueryParameterValue)AccessorHelper.GetValue(EnumParameter.DataElement);
                        // 如果选项为基本Query类型
                        if (queryValue == QueryParameterValue.Default)
                        {
                            DoGetValue(component);
                        }
                        else
                        {
                            ///获取范围
                            // 如果当前对象实现了 IProxyTarget 接口，说明是SS对象，此时从ss对象数据中获取范围
                            ScpiQueryRangeAttribute queryRangeAttribute = null;
                            // Limits come from the Note parameter state only for proxy target
                            // providers. For other components the range attribute stays null, and
                            // the type's own extremes are used.
                            IProxyTargetProvider provoder = component as IProxyTargetProvider;
                            if (provoder != null)
                            {
                                ParameterState parameterState = Note.Instance.GetParameterState(component, PropertyInfo.Name);

                                queryRangeAttribute = parameterState.ScpiQueryRangeAttribute;
                            }
                            string customizeResult = string.Empty;

                            if (queryValue == QueryParameterValue.Maximum)
                            {
                                if (PropertyInfo.PropertyType == typeof(int))
                                {
                                    int maxValue = queryRangeAttribute == null ? int.MaxValue : (int)queryRangeAttribute.MaxValue;
                                    customizeResult = GenerateCustomizeResult(maxValue);
                                }
                                else
                                {
                                    // For a long property, the limit is boxed as a long, or as a
                                    // double when taken from the range attribute. The double
                                    // branch of GenerateCustomizeResult truncates it back to long.
                                    // Example: with no range and a width of 63 or less,
                                    // Int64.MaxValue prints as #B followed by 63 ones.
                                    object maxValue = queryRangeAttribute == null ? (object)Int64.MaxValue : (double)queryRangeAttribute.MaxValue;
                                    customizeResult = GenerateCustomizeResult(maxValue);
                                }
                            }
                            // 如果选项为 Minimum ,输出 MinValue,如果没有设置范围值，返回int最小值
                            else
                            {
                                if (PropertyInfo.PropertyType == typeof(int))
                                {
                                    int minValue = queryRangeAttribute == null ? int.MinValue : (int)queryRangeAttribute.MinValue;
                                    customizeResult = GenerateCustomizeResult(minValue);
                                }
                                else
                                {
                                    // With no range, Int64.MinValue prints as a 1 followed by 63
                                    // zeros, its two's complement pattern.
                                    object minValue = queryRangeAttribute == null ? (object)Int64.MinValue : (double)queryRangeAttribute.MinValue;
                                    customizeResult = GenerateCustomizeResult(minValue);
                                }
                            }
                            // Replaces any earlier text in the reply, so the query returns the
                            // limit instead of the current value.
                            AccessorHelper.SetValue(nondecimalDE, customizeResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reply element shared by the query response and every DoGetValue call. It is created in
        /// MakeScpiNode and is null before that.
        /// </summary>
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;
    }
}
