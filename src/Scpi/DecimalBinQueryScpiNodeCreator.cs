/*
 * Exposes an int property over SCPI as a command that takes a decimal number and a query that
 * answers in binary, such as #B00000101, zero-padded to the width that T supplies. Initialize
 * builds the DataElement that the command writes into. MakeScpiNode then wraps that element, adds
 * an optional range argument for int properties, creates the string response element and registers
 * the node with ScpiBuilder. Queries run through QueryMethod under a lock on ScpiBuilder, and
 * GenerateCustomizeResult formats the value or range limit into the shared response element.
 * Commands reach DoSetValue, which truncates the received double to int.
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
    ///  Base creator for value is int property.
    /// </summary>
    /// <typeparam name="T"> type defining how many bits int value is displayed in decimal format</typeparam>
    public class DecimalBinQueryScpiNodeCreator<T> : ScpiPropertyCreator where T : IntegerProvider, new()
    {
        private const int maxBinValueLength = 31;
        /// <summary>
        /// Minimum count of binary digits in a query answer, taken from T. Shorter results are
        /// left-padded with zeros, and longer ones are kept whole.
        /// </summary>
        private int binValueLength;
        /// <summary>
        /// Holds the text of the latest query answer. It is created in MakeScpiNode and written by
        /// DoGetValue and QueryMethod, so both share one response buffer.
        /// </summary>
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;
        /// <summary>
        /// Lower and upper limits for the range DataElement. They span the whole int range, so any
        /// int written through the command passes the constraint.
        /// </summary>
        private int forceMin = Int32.MinValue;
        private int forceMax = Int32.MaxValue;

        /// <summary>
        ///  Initializes a new instance of the <see cref="DecimalBinQueryScpiNodeCreator"/> class.
        /// </summary>
        public DecimalBinQueryScpiNodeCreator()
        {
            // T is created once only to read its Value, for example 8, which makes 5 answer as
            // #B00000101.
            var intBitNum = new T();
            this.binValueLength = intBitNum.Value;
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
                // This fixes issue where dataelement has default value, its range results in return value has decimal for binary inputs, like #B01010011
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled)
                {
                    // The limits are the full int range, so the command accepts any value that
                    // fits in an int when the range element is built here, unless a plain property
                    // declares its own range.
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
                            // A state with no default, or any non-int default, falls back to 0.
                            if (defaultValue != null && defaultValue.GetType() == typeof(int))
                            {
                                // Only an exactly boxed int is unboxed here, so a default of 7
                                // becomes 7.0 in the element.
                                int intValue = (int)defaultValue;
                                dataElementValue = intValue;
                            }
                            else
                            {
                                dataElementValue = 0.0;
                            }

                            // Fixed(0) gives the element zero decimal places, which fits a
                            // whole-number property read back as a double.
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

                            // A declared range replaces the full int range.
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
            // if property type is int, then add EnumParameter to Scpi command
            if (((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled) &&
                PropertyInfo.CanRead && (PropertyInfo.PropertyType == typeof(int)))
            {
                // The argument defaults to Current, so a bare query returns the property value,
                // while an explicit MIN or MAX-style choice returns a range limit.
                EnumDataElement enumDE = new EnumDataElement(QueryParameterValue.Current);
                ScpiEnumParameter<QueryParameterValue> enumParameter = new ScpiEnumParameter<QueryParameterValue>(enumDE);
                enumParameter.IsOptional = true;
                EnumParameter = enumParameter;
            }

            // A fresh response element is created on every call. Any element from an earlier call
            // is replaced, and both query paths write into this one.
            nondecimalDE = new StringDataElement("");
            nondecimalP = new ArbitraryAsciiResponse(nondecimalDE);

            // The write callback is wired only when the property has a setter and the QueryOnly
            // option is off. Otherwise the command gets CommandUIAction.Empty.
            CommandUIAction cu = PropertyInfo.CanWrite
                && (Attribute.Option & ScpiNameOption.QueryOnly) != ScpiNameOption.QueryOnly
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

            // The command is built without the write action for query-only properties; the local
            // is cleared as well.
            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                cu = null;

            // Copies the DefaultEnabled option onto the command parameter, which matches the
            // default-valued element that Initialize built under the same option.
            ScpiNumericParameter<double> scpiNumericParameter = command.Parameters[0] as ScpiNumericParameter<double>;
            if (scpiNumericParameter != null)
            {
                scpiNumericParameter.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled)
                    == ScpiNameOption.DefaultEnabled;
            }

            ScpiNode node = ScpiBuilder.AddComplexCommandQueryNode(scpiName, command, query);

            return node;
        }

        protected override void DoSetValue(object component)
        {
            // The command value arrives as a boxed double. The cast to int truncates toward zero,
            // so 5.9 writes 5 and -5.9 writes -5. A null component skips the write.
            object valueObj = GetDataElementValue(DataElement);
            double doubleValue = (double)valueObj;
            int value = (int)doubleValue;

            if (component != null)
            {
                PropertyInfo.SetValue(component, value, null);
            }
        }

        protected override void DoGetValue(object component)
        {
            // Reads the live property value and stores its binary text, so the query response
            // picks it up.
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
            // Only int and double values are formatted, and any other runtime type takes the else
            // branch.
            Type t = value.GetType();
            if (t == typeof(int))
            {
                // Convert.ToString with base 2 gives the two's-complement form for negatives, so
                // -1 yields 32 ones and padding adds nothing for widths up to 32.
                result = Convert.ToString((int)value, 2);
            }
            else if (t == typeof(double))
            {
                double inputValue = (double)value;

                // Fractions are dropped before the binary conversion, so 6.7 becomes 6 and is
                // formatted as 110.
                int convertedValue = (int)(inputValue);

                result = Convert.ToString(convertedValue, 2);
            }
            else
            {
                // Unsupported types store and return this literal text with no #B prefix and no
                // padding.
                result = "Invalid Property Type";
                nondecimalDE.SetValue(result);
                return result;
            }

            // For a width of 8, the value 5 gives 101, which is padded to 00000101.
            while (result.Length < binValueLength)
                result = "0" + result;

            result = result.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // The #B prefix marks the digits as binary in the SCPI answer, giving #B00000101.
            result = "#B" + result;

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
                    // Without the range argument, which is only built for readable int properties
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
                                if (PropertyInfo.PropertyType == typeof(int))
                                {
                                    // With no range, int.MaxValue is formatted as 31 ones, giving
                                    // #B followed by 31 ones when the width is at most 31.
                                    int maxValue = (queryRange != null) ? (int)queryRange.MaxValue : int.MaxValue;

                                    strReturn = GenerateCustomizeResult(maxValue);
                                }
                                else
                                {
                                    // For a non-int property, the double limit is truncated to int
                                    // inside GenerateCustomizeResult.
                                    double maxValue = (queryRange != null) ? queryRange.MaxValue : double.MaxValue;

                                    strReturn = GenerateCustomizeResult(maxValue);
                                }
                            }
                            else
                            {
                                if (PropertyInfo.PropertyType == typeof(int))
                                {
                                    // With no range, int.MinValue is formatted as a 1 followed by
                                    // 31 zeros, in two's-complement form.
                                    int minValue = (queryRange != null) ? (int)queryRange.MinValue : int.MinValue;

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
