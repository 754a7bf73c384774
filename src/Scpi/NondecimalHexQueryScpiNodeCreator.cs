/*
 * Builds a SCPI command and query node for a property whose query answer is the property value as
 * upper-case hexadecimal text with a "#H" prefix, left-padded with zeros, while the command side
 * takes a 32-bit integer parameter. Initialize chooses the data element, trying a unit provider
 * first, then a default value with optional range, then the plain property type. MakeScpiNode
 * reads that element, builds an ASCII response over a private string element, and registers the
 * command with CommandMethod and the query with QueryMethod. On each query, QueryMethod picks the
 * current value or a range limit, and GenerateCustomizeResult writes its formatted text into that
 * string element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Dca.Hooks;
using Agilent.SS.Framework.DynamicProxy;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// Creator whose T is built once through its parameterless constructor. Its integer Value sets
    /// the minimum number of hex digits in every formatted answer.
    /// </summary>
    public class NondecimalHexQueryScpiNodeCreator<T> : ScpiPropertyCreator where T : IntegerProvider, new ()
    {
        /// <summary>
        /// Minimum digit count read from T when the creator is built. Shorter hex strings are
        /// left-padded with '0': with 8, the value 255 gives "000000FF".
        /// </summary>
        private int hexValueLength;
        /// <summary>
        /// Holds the formatted answer text. A new element is made on each MakeScpiNode call, and
        /// DoGetValue and QueryMethod overwrite it before the response is sent.
        /// </summary>
        private StringDataElement nondecimalDE;
        /// <summary>
        /// Query response that sends the text held in nondecimalDE.
        /// </summary>
        private ArbitraryAsciiResponse nondecimalP;

        public NondecimalHexQueryScpiNodeCreator()
            : base()
        {
            // The provider is used only here, so a later change to what T returns has no effect on
            // an existing creator.
            T integerProvider = new T();
            hexValueLength = integerProvider.Value;
        }

        /// <summary>
        /// Unlike the base version, range constraints are attached only when DefaultEnabled and
        /// RangeQueryEnabled are both set. RangeQueryEnabled alone falls through to the plain-type
        /// branch, which has no constraints.
        /// </summary>
        public override void Initialize()
        {
            PropertyInfo propertyInfo = this.PropertyInfo;
            if ((Attribute.Option & ScpiNameOption.UnitEnabled) == ScpiNameOption.UnitEnabled)
            {
                UnitDescriptionAttribute unitDescriptionAttribute = propertyInfo.CustomAttribute<UnitDescriptionAttribute>();
                NullChecks.Do<UnitDescriptionAttribute>(unitDescriptionAttribute, x =>
                {
                    Object[] obj = x.Units;
                    // An empty Units list leaves DataElement null, so the default or plain-type
                    // fallbacks below choose the element instead.
                    if (obj.Length < 1)
                    {
                        return;
                    }
                    // Only the first unit entry is used. An entry that is not a Type is ignored,
                    // with the same effect as an empty list.
                    var to = obj[0] as Type;
                    if (to != null)
                    {
                        UnitProvider unit = ConstructorCache<UnitProvider>.CreateInstance(to);
                        this.DataElement = unit.Value;
                    }
                });
            }

            // Runs only when no unit element was chosen above.
            if (this.DataElement == null)
            {
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled)
                {
                    // A proxied node takes its default and range from the ParameterState recorded
                    // for the target instead of from attributes on the property.
                    IProxyTargetProvider proxyTarget = this.Cache.NodeInfo.Value as IProxyTargetProvider;
                    if (proxyTarget != null)
                    {
                        ParameterState paramState = Note.Instance.GetParameterState(proxyTarget, propertyInfo.Name);
                        object value = paramState.DefaultValue;
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            // The range limits become numeric constraints on the created element.
                            NumericConstraint minConstraint = new NumericConstraint(paramState.ScpiQueryRangeAttribute.MinValue);
                            NumericConstraint maxConstraint = new NumericConstraint(paramState.ScpiQueryRangeAttribute.MaxValue);
                            this.DataElement = this.CreateDataElement(propertyInfo.PropertyType, value, minConstraint, maxConstraint);
                        }
                        else
                            this.DataElement = this.CreateDataElement(propertyInfo.PropertyType, value);
                    }
                    else
                    {
                        // A non-proxied node reads its default from the DefaultValue attribute;
                        // the value is null when that attribute is absent.
                        System.ComponentModel.DefaultValueAttribute defaultValueAttribute = propertyInfo.CustomAttribute<System.ComponentModel.DefaultValueAttribute>();
                        Object value = defaultValueAttribute != null ? defaultValueAttribute.Value : null;
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            ScpiQueryRangeAttribute scpiQueryRangeAttribute = propertyInfo.CustomAttribute<ScpiQueryRangeAttribute>();
                            NumericConstraint minConstraint = new NumericConstraint(scpiQueryRangeAttribute.MinValue);
                            NumericConstraint maxConstraint = new NumericConstraint(scpiQueryRangeAttribute.MaxValue);
                            this.DataElement = this.CreateDataElement(propertyInfo.PropertyType, value, minConstraint, maxConstraint);
                        }
                        else
                            this.DataElement = this.CreateDataElement(propertyInfo.PropertyType, value);
                    }
                }
                else
                {
                    // A positive MaxStringLength selects the instance overload with a null
                    // default. Otherwise the static overload builds the element from the property
                    // type alone.
                    if (Attribute.MaxStringLength > 0)
                        this.DataElement = this.CreateDataElement(propertyInfo.PropertyType, null as object);
                    else
                        this.DataElement = ScpiNodeCreator.CreateDataElement(propertyInfo.PropertyType);
                }
            }
        }

        /// <summary>
        /// MakeScpiNode returns the node registered under scpiName, with a command taking one
        /// integer and a query answering in hex.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled
                    && this.PropertyInfo.CanRead
                    && (this.PropertyInfo.PropertyType == typeof(int) || this.PropertyInfo.PropertyType == typeof(double)))
            {
                // An optional query argument that defaults to Actual, so a query with no argument
                // reports the current value. It is added only for readable int or double
                // properties when range queries are enabled.
                EnumDataElement queryParameter = new EnumDataElement(QueryParameterValue.Actual);
                EnumParameter queryParameterEnum = new EnumParameter(queryParameter);
                queryParameterEnum.IsOptional = true;
                this.EnumParameter = queryParameterEnum;
            }

            // Starts empty; QueryMethod or DoGetValue fill it before each response.
            nondecimalDE = new StringDataElement(string.Empty);
            nondecimalP = new ArbitraryAsciiResponse(nondecimalDE);
            // The command calls back only for writable properties that are not marked QueryOnly;
            // otherwise it carries the empty action.
            CommandUIAction setAction = this.PropertyInfo.CanWrite && (Attribute.Option & ScpiNameOption.QueryOnly) != ScpiNameOption.QueryOnly ? new CommandUIAction(new DictionaryActionCallback(this.CommandMethod)) : CommandUIAction.Empty;
            QueryUIAction getAction = this.PropertyInfo.CanRead ? new QueryUIAction(new DictionaryActionCallback(this.QueryMethod)) : QueryUIAction.Empty;

            // The data element is taken as a 32-bit integer element. The `as` cast gives null when
            // the element is some other kind.
            ScpiParameter param1 = new ScpiNumericParameter<int>(this.DataElement as IScpiInt32);
            ScpiCommand command = new ScpiCommand(new ScpiParameter[] { param1 }, setAction);
            // The query's input is EnumParameter, which stays null unless range queries were
            // enabled above; its output is the hex response.
            ScpiQuery query = new ScpiQuery(new ScpiParameter[]{this.EnumParameter}, getAction, new ScpiParameter[] { nondecimalP });

            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                setAction = null;

            // Each cast below applies its settings only when param1 is of that parameter type.
            DecimalNumericParameter parameterSn = param1 as DecimalNumericParameter;
            if (parameterSn != null)
            {
                parameterSn.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
            }
            ScpiNumericParameter<int> parameterInt = param1 as ScpiNumericParameter<int>;
            if (parameterInt != null)
            {
                // The query built above is kept, so the hex response and the enum parameter
                // are part of the query that is registered.
                parameterInt.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                // Takes the DefaultEnabled flag from the attribute options.
                parameterInt.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
            }
            ScpiNumericParameter<double> parameterDouble = param1 as ScpiNumericParameter<double>;
            if (parameterDouble != null)
            {
                // For a double parameter the query is replaced by the parameter's own min/max
                // query, which does not use the hex response.
                query = parameterDouble.CreateMinMaxQuery();
                parameterDouble.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                parameterDouble.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
            }
            // Registers the command and the chosen query under one SCPI name.
            ScpiNode node = this.ScpiBuilder.AddComplexCommandQueryNode(scpiName, command, query);
            return node;
        }      

        /// <summary>
        /// Writes the value parsed into DataElement by the command onto the component's property. A
        /// null component leaves the property unchanged.
        /// </summary>
        protected override void DoSetValue(Object component)
        {
            Object value = ScpiNodeCreator.GetDataElementValue(this.DataElement);
            if (component != null)
            {
                this.PropertyInfo.SetValue(component,  value, null);
            }
        }

        /// <summary>
        /// Reads the property from the component, formats it as hex, and stores the text in the
        /// response element that the query sends.
        /// </summary>
        protected override void DoGetValue(Object component)
        {
            Object value = this.PropertyInfo.GetValue(component, null);
            string str = GenerateCustomizeResult(value);
            AccessorHelper.SetValue(nondecimalDE, str);
        }

        /// <summary>
        /// The session argument is not used; the result is the same as in the overload without it.
        /// </summary>
        protected override void DoGetValue(Object component, SessionId session)
        {
            Object value = this.PropertyInfo.GetValue(component, null);
            string str = GenerateCustomizeResult(value);
            AccessorHelper.SetValue(nondecimalDE, str);
        }

        /// <summary>
        /// Formats a byte, int, long or ulong as hex. For example, the int 255 with a length of 4
        /// goes "ff", then "00ff", then "00FF", and finally "#H00FF". A negative int gives its
        /// two's-complement digits, so -1 becomes "ffffffff".
        /// </summary>
        private string GenerateCustomizeResult(object value)
        {
            string str = string.Empty;
            Type valueType = value.GetType();
            if (valueType == typeof(byte))
            {
                str = Convert.ToString((byte)value, 16);
            }
            else if (valueType == typeof(int))
            {
                str = Convert.ToString((int)value, 16);
            }
            else if (valueType == typeof(long) || valueType == typeof(ulong))
            {
                // The unchecked cast keeps the bit pattern, so ulong.MaxValue gives
                // "ffffffffffffffff", the same digits as the long -1.
                str = Convert.ToString(valueType == typeof(long) ? (long)value : unchecked((long)(ulong)value), 16);
            }
            else
            {
                // Any other type returns this text without padding or prefix, and also writes it
                // into the response element directly.
                str = "Invalid Property Type";
                AccessorHelper.SetValue(nondecimalDE, str);
                return str;
            }
            // Padding only adds zeros; a string longer than hexValueLength is not shortened.
            while (str.Length < hexValueLength)
                str = "0" + str;
            str = str.ToUpper(CultureInfo.InvariantCulture);
            str = "#H" + str;
            return str;
        }

        /// <summary>
        /// Overrides the base query so that every answer goes into the hex response element.
        /// Locking on ScpiBuilder keeps it from running at the same time as CommandMethod. When no
        /// component is found, the element keeps its previous text.
        /// </summary>
        protected override void QueryMethod(IDictionary data, SessionId sessionId)
        {
            lock (this.ScpiBuilder)
            {
                Object component = this.FindComponent(data);
                if (component != null)
                {
                    if (this.EnumParameter == null)
                    {
                        DoGetValue(component);
                    }
                    else
                    {
                        // Reads the optional argument parsed for this query, which is Actual when
                        // the client gave none.
                        QueryParameterValue value = (QueryParameterValue)AccessorHelper.GetValue((DataElement)this.EnumParameter.DataElement);
                        if (value == QueryParameterValue.Actual)
                        {
                            DoGetValue(component);
                        }
                        else
                        {
                            // The range record is read only for proxied components. Otherwise the
                            // limits fall back to the extremes of the type.
                            ScpiQueryRangeAttribute scpiQueryRangeAttribute = null;
                            IProxyTargetProvider proxyTarget = component as IProxyTargetProvider;
                            if (proxyTarget != null)
                            {
                                ParameterState paramState = Note.Instance.GetParameterState(component, this.PropertyInfo.Name);
                                scpiQueryRangeAttribute = paramState.ScpiQueryRangeAttribute;
                            }
                            string returnResult = string.Empty;
                            // Any value other than Actual and Maximum is answered with the
                            // minimum.
                            if (value == QueryParameterValue.Maximum)
                            {
                                if (this.PropertyInfo.PropertyType == typeof(int))
                                {
                                    // Without a range record, the maximum is Int32.MaxValue, which
                                    // is answered as "#H7FFFFFFF" when hexValueLength is 8 or
                                    // less.
                                    int v = scpiQueryRangeAttribute != null ? (int)scpiQueryRangeAttribute.MaxValue : Int32.MaxValue;
                                    returnResult = GenerateCustomizeResult(v);
                                }
                                else
                                {
                                    double v = scpiQueryRangeAttribute != null ? scpiQueryRangeAttribute.MaxValue : Double.MaxValue;
                                    returnResult = GenerateCustomizeResult(v);

                                }
                            }
                            else
                            {
                                if (this.PropertyInfo.PropertyType == typeof(int))
                                {
                                    // Without a range record, the minimum is Int32.MinValue, which
                                    // is answered as "#H80000000" in two's complement.
                                    int v = scpiQueryRangeAttribute != null ? (int)scpiQueryRangeAttribute.MinValue : Int32.MinValue;
                                    returnResult = GenerateCustomizeResult(v);
                                }
                                else
                                {
                                    double v = scpiQueryRangeAttribute != null ? scpiQueryRangeAttribute.MinValue : Double.MinValue;
                                    returnResult = GenerateCustomizeResult(v);

                                }
                            }
                            // Stores the limit text as the query's response.
                            AccessorHelper.SetValue(nondecimalDE, returnResult);
                        }
                    }
                }
            }
        }
    }
}
