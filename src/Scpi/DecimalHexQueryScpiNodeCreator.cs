/*
 * Maps one integer property of a target object to a SCPI command and query pair. The query answers
 * with the value as upper-case hexadecimal text prefixed with "#H", zero-padded to a width read
 * once from the T provider. Initialize has to run before MakeScpiNode, because MakeScpiNode wraps
 * the DataElement that Initialize chooses in the command's numeric parameter. A command passes
 * through DataElement into DoSetValue, which truncates the number to int before writing the
 * property. A query passes through QueryMethod into DoGetValue or the min/max branch, and both
 * paths end in GenerateCustomizeResult writing text into nondecimalDE, the element behind the
 * query's response parameter.
 */
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Dca.Hooks;
using Agilent.SS.Framework.DynamicProxy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// This scpi node creator is to support decimal to hexidecimal conversion for property.
    /// Create this when the output format is "#H(Hex value of integer)".
    /// </summary>
    public class DecimalHexQueryScpiNodeCreator<T> : ScpiPropertyCreator
            where T : IntegerProvider, new()
    {
        const int maxHexValueLength = 8;
        /// <summary>
        /// Minimum number of hex digits in an answer; shorter results get leading zeros and longer
        /// ones are left at their natural length.
        /// </summary>
        private int hexValueLength;
        /// <summary>
        /// Holds the formatted "#H" text that the query returns. It is created in MakeScpiNode, so
        /// that call must happen before any DoGetValue or QueryMethod writes to it.
        /// </summary>
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;
        /// <summary>
        /// Bounds for the numeric constraints when no declared range replaces them; together the
        /// two fields span the whole int range.
        /// </summary>
        private int forceMin = int.MinValue;
        private int forceMax = int.MaxValue;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public DecimalHexQueryScpiNodeCreator()
        {
            // The provider is built once per creator, and its Value fixes the padding width for
            // every answer this instance formats.
            T valueProvider = new T();
            hexValueLength = valueProvider.Value;
        }

        /// <summary>
        /// Initialize the UI SCPI to Property mapping.
        /// </summary>
        public override void Initialize()
        {
            //For Hex value, we currently only follow int type
            PropertyInfo pi = PropertyInfo;
            // A DataElement that is already present is kept; the branches below run only when none
            // has been assigned.
            if (DataElement == null)
            {
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled)
                {
                    //Assume int range is from -2147483648 through 2147483647
                    NumericConstraint min = new NumericConstraint(forceMin);
                    NumericConstraint max = new NumericConstraint(forceMax);
                    // Proxy targets take their default from the ParameterState kept by
                    // Note.Instance; other node values fall back to the property's
                    // DefaultValueAttribute.
                    if (Cache.NodeInfo.Value is IProxyTargetProvider it)
                    {
                        ParameterState parameterState = Note.Instance.GetParameterState(it, pi.Name);

                        object value = parameterState.DefaultValue;
                        // With range queries enabled the element is a double with no decimal
                        // places, bounded by forceMin and forceMax.
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            double valueTemp = 0;
                            // An int default such as 255 becomes 255.0; a default of any other
                            // type starts the element at 0.
                            if (value.GetType() == typeof(int))
                            {
                                int valueTmp = (int)value;
                                valueTemp = (double)valueTmp;
                            }
                            else
                                valueTemp = 0;
                            DataElement = new DoubleDataElement(valueTemp, AccuracyFactory.Fixed(0), min, max);
                        }
                        else
                            DataElement = this.CreateDataElement(pi.PropertyType, value);
                    }
                    else
                    {
                        DefaultValueAttribute dva = pi.CustomAttribute<DefaultValueAttribute>();
                        object value = dva == null ? null : dva.Value;
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            // When the property has no ScpiQueryRangeAttribute, v is null and the
                            // min and max built above stay in force.
                            ScpiQueryRangeAttribute v = pi.CustomAttribute<ScpiQueryRangeAttribute>();
                            // A declared range replaces the fixed int bounds.
                            DataElement = this.CreateDataElement(pi.PropertyType, value, v != null ? new NumericConstraint(v.MinValue) : min, v != null ? new NumericConstraint(v.MaxValue) : max);
                        }
                        else
                            DataElement = this.CreateDataElement(pi.PropertyType, value);
                    }
                }
                else
                {
                    // Without DefaultEnabled, a positive MaxStringLength selects this creator's
                    // CreateDataElement with a null default; otherwise the static ScpiNodeCreator
                    // factory builds an element from the property type alone.
                    if (Attribute.MaxStringLength > 0)
                        DataElement = this.CreateDataElement(pi.PropertyType, null);
                    else
                        DataElement = ScpiNodeCreator.CreateDataElement(pi.PropertyType);
                }
            }
        }

        /// <summary>
        /// Create the UI SCPI node.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            // The optional MIN/MAX argument is added only for readable int properties with range
            // queries enabled; when EnumParameter is null, the query is built without arguments.
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled && this.PropertyInfo.CanRead)
            {
                if (PropertyInfo.PropertyType == typeof(int))
                {
                    //Add the Optional Parameter for Min/Max Query
                    EnumDataElement EnumDE = new EnumDataElement(QueryParameterValue.Now);
                    EnumParameter = new EnumParameter(EnumDE);
                    EnumParameter.IsOptional = true;
                }
            }
            // The response element starts empty, and each query rewrites it before its answer is
            // sent.
            nondecimalDE = new StringDataElement(string.Empty);
            nondecimalP = new ArbitraryAsciiResponse(nondecimalDE);
            // Writes are accepted only when the property has a setter and QueryOnly is not set;
            // otherwise the command gets CommandUIAction.Empty.
            CommandUIAction commandUiAction = PropertyInfo.CanWrite && (Attribute.Option & ScpiNameOption.QueryOnly) != ScpiNameOption.QueryOnly ? new CommandUIAction(new DictionaryActionCallback(CommandMethod)) : CommandUIAction.Empty;
            QueryUIAction queryUiAction = PropertyInfo.CanRead ? new QueryUIAction(new DictionaryActionCallback(QueryMethod)) : QueryUIAction.Empty;
            // The command parameter views DataElement as IScpiDouble, which matches the
            // DoubleDataElement built in the range-query branch of Initialize.
            ScpiParameter parameter = new ScpiNumericParameter(DataElement as IScpiDouble);

            var a = new ScpiCommand(new ScpiParameter[] { parameter }, commandUiAction);

            // The query's only response is nondecimalP, so the answer is whatever text QueryMethod
            // last left in nondecimalDE.
            var b = new ScpiQuery(EnumParameter != null ? new ScpiParameter[] { EnumParameter } : null, queryUiAction, new ScpiParameter[] { nondecimalP });

            // disable the command if any
            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                commandUiAction = null;

            if (parameter is ScpiNumericParameter scpiParam4)
            {
                scpiParam4.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
            }

            // The command and the query are registered together under the same SCPI name.
            return this.ScpiBuilder.AddComplexCommandQueryNode(scpiName, a, b);
        }

        /// <summary>
        /// Gets the value of the UI element and sets it to the target object.
        /// </summary>
        protected override void DoSetValue(object component)
        {
            // The element's value arrives as a double; the int cast truncates toward zero, so 12.9
            // is stored as 12 and -3.7 as -3.
            object value = GetDataElementValue(DataElement);
            double doubleValue = (double)value;
            int intValue = (int)doubleValue;
            if (component != null)
            {
                PropertyInfo.SetValue(component, intValue, null);
            }

        }

        /// <summary>
        /// Gets the value of the target object and sets it to the UI element.
        /// </summary>
        protected override void DoGetValue(object component)
        {
            object value = PropertyInfo.GetValue(component, null);
            string stringValueConversionResult = GenerateCustomizeResult(value);
            AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, stringValueConversionResult);
        }

        /// <summary>
        /// Gets the value of the target object and sets it to the UI element.
        /// </summary>
        protected override void DoGetValue(object component, SessionId session)
        {
            // The session argument plays no part here; the result is the same as in the
            // single-argument overload.
            object value = PropertyInfo.GetValue(component, null);
            string stringValueConversionResult = GenerateCustomizeResult(value);
            AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, stringValueConversionResult);
        }

        /// <summary>
        /// For an int, Convert.ToString in base 16 gives two's-complement digits: 255 with width 4
        /// goes "ff" → "00ff" → "00FF" → "#H00FF", and -1 gives "#HFFFFFFFF". A double loses its
        /// fraction first. Any other type writes "Invalid Property Type" into nondecimalDE and
        /// returns it without padding or prefix.
        /// </summary>
        private string GenerateCustomizeResult(object value)
        {
            string stringValueConversionResult = string.Empty;
            Type vt = value.GetType();
            if (vt == typeof(int))
            {
                int hexMax = (int)value;
                stringValueConversionResult = Convert.ToString(hexMax, 16);
            }
            else if (vt == typeof(double))
            {
                double doubleMax = (double)value;
                int hexMax = (int)doubleMax;
                stringValueConversionResult = Convert.ToString(hexMax, 16);
            }
            else
            {
                stringValueConversionResult = "Invalid Property Type";
                AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, stringValueConversionResult);
                return stringValueConversionResult;
            }
            // Fill non-sense 0 to fill hex value length
            while (stringValueConversionResult.Length < hexValueLength)
            {
                stringValueConversionResult = "0" + stringValueConversionResult;
            }
            // Base-16 conversion yields lower-case letters, so this step turns a–f into A–F.
            stringValueConversionResult = stringValueConversionResult.ToUpper(CultureInfo.InvariantCulture);

            stringValueConversionResult = "#H" + stringValueConversionResult;
            return stringValueConversionResult;
        }

        /// <summary>
        /// SCPI query callback method. Starts a reading on the associated target object/value type.
        /// </summary>
        protected override void QueryMethod(IDictionary data, SessionId sessionId)
        {
            // Must be careful the engine may be changed to ScpiBuilder for specific instrument.
            lock (ScpiBuilder)
            {
                // A null component ends the call without writing an answer.
                object component = FindComponent(data);
                if (component != null)
                {
                    if (EnumParameter == null)
                        DoGetValue(component);
                    else
                    {
                        // The optional argument's current value; Now, or no argument parameter at
                        // all, returns the live property value.
                        QueryParameterValue iEnum = (QueryParameterValue)AccessorHelper.GetValue(EnumParameter.DataElement);

                        if (iEnum == QueryParameterValue.Now)
                            DoGetValue(component);
                        else
                        {
                            ScpiQueryRangeAttribute scpiQueryRangeAttribute = null;
                            // Only proxy targets supply a declared range from ParameterState; for
                            // other components the attribute stays null and the type limits are
                            // used.
                            if (component is IProxyTargetProvider it)
                            {
                                ParameterState parameterState = Note.Instance.GetParameterState(component, PropertyInfo.Name);
                                scpiQueryRangeAttribute = parameterState.ScpiQueryRangeAttribute;
                            }
                            string value = string.Empty;
                            if (iEnum == QueryParameterValue.Max)
                            {
                                if (this.PropertyInfo.PropertyType == typeof(int))
                                {
                                    // With no declared range the int limits apply: MAX gives
                                    // int.MaxValue → "#H7FFFFFFF", and MIN gives int.MinValue →
                                    // "#H80000000".
                                    int intMax = scpiQueryRangeAttribute == null ? int.MaxValue : (int)scpiQueryRangeAttribute.MaxValue;
                                    value = GenerateCustomizeResult(intMax);
                                }
                                else
                                {
                                    // Non-int properties pass their bounds as doubles, which
                                    // GenerateCustomizeResult truncates to int before formatting.
                                    double doubleMax = scpiQueryRangeAttribute == null ? double.MaxValue : scpiQueryRangeAttribute.MaxValue;
                                    value = GenerateCustomizeResult(doubleMax);
                                }
                            }
                            else
                            {
                                if (this.PropertyInfo.PropertyType == typeof(int))
                                {
                                    int intMin = scpiQueryRangeAttribute == null ? int.MinValue : (int)scpiQueryRangeAttribute.MinValue;
                                    value = GenerateCustomizeResult(intMin);
                                }
                                else
                                {
                                    double doubleMin = scpiQueryRangeAttribute == null ? double.MinValue : scpiQueryRangeAttribute.MinValue;
                                    value = GenerateCustomizeResult(doubleMin);
                                }
                            }
                            // Writing the bound into nondecimalDE makes it the answer in place of
                            // the property's value.
                            AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, value);
                        }
                    }
                }
            }
        }
    }
}
