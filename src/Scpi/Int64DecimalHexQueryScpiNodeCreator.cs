/*
 * Exposes a long property over SCPI as a command that takes a decimal number and a query that
 * answers in hexadecimal, such as #H01FF, zero-padded to the width that T supplies. Initialize
 * builds the DataElement that the command writes into, bounded by ±2^52 unless a range is
 * declared. MakeScpiNode wraps that element, adds an optional range argument for long properties,
 * creates the string response element and registers the node. Queries run through QueryMethod
 * under a lock on ScpiBuilder, and GenerateCustomizeResult formats the value or range limit into
 * the shared response element. Commands reach DoSetValue, which truncates the received double to
 * long.
 */
using System;
using System.Globalization;
using System.Reflection;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Dca.Hooks;
using Agilent.SS.Framework.DynamicProxy;
using System.ComponentModel;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    ///  Base creator for value is 64 bit integer property.
    /// </summary>
    /// <typeparam name="T"> type defining how many bits int value is displayed in hex format</typeparam>
    public class Int64DecimalHexQueryScpiNodeCreator<T> : ScpiPropertyCreator where T : IntegerProvider, new()
    {
        private const int maxHexValueLength = 13;
        /// <summary>
        /// Minimum count of hex digits in a query answer, taken from T. Shorter results are
        /// left-padded with zeros, and longer ones are kept whole.
        /// </summary>
        private int hexValueLength;
        /// <summary>
        /// Holds the text of the latest query answer. It is created in MakeScpiNode and written by
        /// DoGetValue and QueryMethod, which share this one buffer.
        /// </summary>
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;

        // Since .Net cannot store negative hex as int64, there is slight difference from uint's mapped values by DataElement lower limit and StringDataElement
        // differs
        private long forceMin = -4503599627370496;
        /// <summary>
        /// The limits are -2^52 and 2^52-1, the range of a 53-bit two's-complement value. Both are
        /// exactly representable as doubles, so the double constraints keep their exact values.
        /// </summary>
        private long forceMax = 4503599627370495;

        /// <summary>
        ///  Initializes a new instance of the <see cref="Int64DecimalHexQueryScpiNodeCreator"/> class.
        /// </summary>
        public Int64DecimalHexQueryScpiNodeCreator()
        {
            var intBitNum = new T();
            // T is created once only to read its Value, for example 4, which makes 511 answer as
            // #H01FF.
            this.hexValueLength = intBitNum.Value;
        }

        /// <summary>
        ///  Init DataElement
        /// </summary>
        public override void Initialize()
        {
            PropertyInfo pi = PropertyInfo;

            // An element assigned before this call is kept, so calling Initialize again does not
            // rebuild it.
            if (DataElement == null)
            {
                // This fixes issue where dataelement has default value, its range results in return value has decimal for hex inputs, like #H1FF
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled)
                {
                    // These limits apply when the range element is built here, unless a plain
                    // property declares its own range.
                    NumericConstraint constraintMin = new NumericConstraint((double)forceMin);
                    NumericConstraint constraintMax = new NumericConstraint((double)forceMax);
                    object defaultValue = null;

                    // A node that comes from the proxy layer takes its default from the parameter
                    // state kept by Note. A plain reflected property takes it from attributes in
                    // the else branch.
                    IProxyTargetProvider nodeInfo = Cache.NodeInfo.Value as IProxyTargetProvider;
                    if (nodeInfo != null)
                    {
                        // dynamic generated check
                        ParameterState parameterState = Note.Instance.GetParameterState(nodeInfo, pi.Name);
                        defaultValue = parameterState.DefaultValue;

                        // Only create range DE when scpi name option is enabled with range query option.
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            double dataElementValue = 0.0;
                            // A state with no default, or any non-long default, falls back to 0.
                            if (defaultValue is long)
                            {
                                // Only a boxed long matches this test, so a default boxed as int
                                // also falls back to 0.
                                long longValue = (long)defaultValue;
                                dataElementValue = longValue;
                            }
                            else
                            {
                                dataElementValue = 0.0;
                            }

                            // Fixed(0) gives the element zero decimal places. The value and the
                            // ±2^52 limits are whole numbers that a double stores exactly.
                            DataElement = new DoubleDataElement(dataElementValue, AccuracyFactory.Fixed(0), constraintMin, constraintMax);
                        }
                        else
                            DataElement = CreateDataElement(pi.PropertyType, defaultValue);
                    }
                    else
                    {
                        // Plain properties take their default from DefaultValueAttribute, or null
                        // when the attribute is absent.
                        System.ComponentModel.DefaultValueAttribute defaultValueAttr
                                            = pi.CustomAttribute<System.ComponentModel.DefaultValueAttribute>();
                        if (defaultValueAttr != null)
                            defaultValue = defaultValueAttr.Value;
                        else
                            defaultValue = null;

                        // Only create range DE when scpi name option is enabled with range query option.
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            // Only consulted for plain properties here, and its MinValue and
                            // MaxValue become the constraints.
                            ScpiQueryRangeAttribute queryRange = pi.CustomAttribute<ScpiQueryRangeAttribute>();

                            // A declared range replaces the ±2^52 pair.
                            DataElement = CreateDataElement(pi.PropertyType, defaultValue, queryRange != null ? new NumericConstraint(queryRange.MinValue) : constraintMin, queryRange != null ? new NumericConstraint(queryRange.MaxValue) : constraintMax);
                        }
                        else
                            DataElement = CreateDataElement(pi.PropertyType, defaultValue);
                    }
                }
                else
                {
                    // A positive MaxStringLength selects the overload that takes an explicit null
                    // default. Otherwise the single-argument overload is used.
                    if (Attribute.MaxStringLength > 0)
                        DataElement = CreateDataElement(pi.PropertyType, null);
                    else
                        DataElement = CreateDataElement(pi.PropertyType);
                }

            }
        }

        /// <summary>
        /// Create a scpi Command and query,and return the root scpiNode.
        /// </summary>
        /// <param name="scpiName">Scpi name of the property.</param>
        /// <returns>The ScpiNode.</returns>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            // if property type is long, then add EnumParameter to Scpi command
            if (((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled) &&
                PropertyInfo.CanRead && (PropertyInfo.PropertyType == typeof(long)))
            {
                // The argument defaults to Current, so a bare query returns the property value
                // rather than a range limit.
                EnumDataElement enumDE = new EnumDataElement(QueryParameterValue.Current);
                ScpiEnumParameter<QueryParameterValue> enumParameter = new ScpiEnumParameter<QueryParameterValue>(enumDE);
                enumParameter.IsOptional = true;
                EnumParameter = enumParameter;
            }

            // A fresh response element is created on every call and replaces any element from an
            // earlier call. Both query paths write into this one.
            nondecimalDE = new StringDataElement("");
            nondecimalP = new ArbitraryAsciiResponse(nondecimalDE);

            // The write callback is wired only when the property has a setter and the QueryOnly
            // option is off. Otherwise the command gets CommandUIAction.Empty.
            CommandUIAction cu = PropertyInfo.CanWrite && (Attribute.Option & ScpiNameOption.QueryOnly) != ScpiNameOption.QueryOnly
               ? new CommandUIAction(new DictionaryActionCallback(CommandMethod))
               : CommandUIAction.Empty;
            QueryUIAction qa = PropertyInfo.CanRead
                ? new QueryUIAction(new DictionaryActionCallback(QueryMethod))
                : QueryUIAction.Empty;

            // The command's single numeric parameter is bound to the DataElement from Initialize
            // through an as cast, so an element that is not a DoubleDataElement arrives as null.
            ScpiCommand command = new ScpiCommand(new ScpiParameter[] {
                        new ScpiNumericParameter<double>(DataElement as DoubleDataElement)
            }, cu);

            // The query takes the range argument as input only when one was built, and always
            // answers through the string response parameter.
            ScpiQuery query = new ScpiQuery(EnumParameter != null ?
                new ScpiParameter[] { EnumParameter } :
                null,
                qa, new ScpiParameter[] { nondecimalP });

            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                cu = null;

            ScpiNumericParameter<double> scpiNumericParameter = command.Parameters[0] as ScpiNumericParameter<double>;
            if (scpiNumericParameter != null)
            {
                // Copies the DefaultEnabled option onto the command parameter, which matches the
                // default-valued element that Initialize built under the same option.
                scpiNumericParameter.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled)
                    == ScpiNameOption.DefaultEnabled;
            }

            ScpiNode node = ScpiBuilder.AddComplexCommandQueryNode(scpiName, command, query);

            return node;
        }

        protected override void DoSetValue(object component)
        {
            // The command value arrives as a boxed double. The cast to long truncates toward zero,
            // so 255.9 writes 255. A null component skips the write.
            object valueObj = GetDataElementValue(DataElement);
            double doubleValue = (double)valueObj;
            long value = (long)doubleValue;

            if (component != null)
            {
                PropertyInfo.SetValue(component, value, null);
            }
        }

        protected override void DoGetValue(object component)
        {
            // Reads the live property value and stores its hex text, so the query response picks
            // it up.
            object objValue = PropertyInfo.GetValue(component, null);
            string strReturn = GenerateCustomizeResult(objValue);

            nondecimalDE.SetValue(strReturn);
        }

        protected override void DoGetValue(object component, Agilent.Cdf.Api.SessionId session)
        {
            // Follows the same path as the overload above, and the session is not used.
            object objValue = PropertyInfo.GetValue(component, null);
            string strReturn = GenerateCustomizeResult(objValue);

            nondecimalDE.SetValue(strReturn);
        }

        private string GenerateCustomizeResult(object value)
        {
            string result = string.Empty;
            // Only long and double values are formatted, and any other runtime type, including
            // int, takes the else branch.
            Type t = value.GetType();
            if (t == typeof(long))
            {
                // Convert.ToString with base 16 gives lowercase digits and the two's-complement
                // form for negatives, so -1 yields 16 f characters.
                result = Convert.ToString((long)value, 16);
            }
            else if (t == typeof(double))
            {
                double inputValue = (double)value;

                // Fractions are dropped before the hex conversion, so 31.5 becomes 31 and is
                // formatted as 1f.
                long convertedValue = (long)(inputValue);

                result = Convert.ToString(convertedValue, 16);
            }
            else
            {
                // Unsupported types store and return this literal text with no #H prefix and no
                // padding.
                result = "Invalid Property Type";
                nondecimalDE.SetValue(result);
                return result;
            }

            // For a width of 4, the value 511 gives 1ff, which is padded to 01ff.
            while (result.Length < hexValueLength)
                result = "0" + result;

            // Uppercasing turns the lowercase letters from Convert.ToString into the form the
            // answer uses, so 01ff becomes 01FF.
            result = result.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // The #H prefix marks the digits as hexadecimal in the SCPI answer, giving #H01FF.
            result = "#H" + result;

            return result;
        }


        protected override void QueryMethod(System.Collections.IDictionary data, Cdf.Api.SessionId sessionId)
        {
            // The component is looked up and the shared response element is written while holding
            // the ScpiBuilder lock, so concurrent queries cannot interleave their answers.
            lock (ScpiBuilder)
            {
                // When no component is found, nothing is written, and the response element keeps
                // its previous text.
                object component = FindComponent(data);

                if (component != null)
                {
                    // Without the range argument, which is only built for readable long properties
                    // with RangeQueryEnabled, every query returns the current value.
                    if (EnumParameter == null)
                    {
                        DoGetValue(component);
                    }
                    else
                    {
                        QueryParameterValue qpValue = (QueryParameterValue)EnumParameter.DataElement.GetValue();
                        if (qpValue == QueryParameterValue.Current)
                        {
                            DoGetValue(component);
                        }
                        else
                        {
                            // for user generated properties, get attribute from state
                            ScpiQueryRangeAttribute queryRange = null;
                            // Only proxied components supply a range from their parameter state.
                            // For plain components queryRange stays null here, so the type limits
                            // are used.
                            IProxyTargetProvider targetProvider = component as IProxyTargetProvider;
                            if (targetProvider != null)
                            {
                                var parameterState = Note.Instance.GetParameterState(component, PropertyInfo.Name);
                                queryRange = parameterState.ScpiQueryRangeAttribute;
                            }

                            string strReturn = string.Empty;
                            // Contains ScpiQueryRangeAttribute
                            if (qpValue == QueryParameterValue.Maximum)
                            {
                                if (PropertyInfo.PropertyType == typeof(long))
                                {
                                    // With no range, long.MaxValue is formatted as
                                    // 7FFFFFFFFFFFFFFF, which is wider than the ±2^52 command
                                    // limits.
                                    long maxValue = (queryRange != null) ? (long)queryRange.MaxValue : long.MaxValue;

                                    strReturn = GenerateCustomizeResult(maxValue);
                                }
                                else
                                {
                                    // For a non-long property, the double limit is truncated to
                                    // long inside GenerateCustomizeResult.
                                    double maxValue = (queryRange != null) ? queryRange.MaxValue : double.MaxValue;

                                    strReturn = GenerateCustomizeResult(maxValue);
                                }
                            }
                            else
                            {
                                if (PropertyInfo.PropertyType == typeof(long))
                                {
                                    // With no range, long.MinValue is formatted as
                                    // 8000000000000000 in two's-complement form.
                                    long minValue = (queryRange != null) ? (long)queryRange.MinValue : long.MinValue;

                                    strReturn = GenerateCustomizeResult(minValue);
                                }
                                else
                                {
                                    double minValue = (queryRange != null) ? queryRange.MinValue : double.MinValue;

                                    strReturn = GenerateCustomizeResult(minValue);
                                }
                            }

                            // Every choice other than Current and Maximum falls through to the
                            // minimum branch, and the chosen limit's text becomes the response.
                            nondecimalDE.SetValue(strReturn);
                        }
                    }
                }
            }
        }
    }
}
