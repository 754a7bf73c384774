/*
 * Maps one property of a target object to a SCPI command and query pair. The query answers with
 * the value as binary text prefixed with "#B", zero-padded to a width read once from the T
 * provider. Initialize picks the DataElement, taking a unit descriptor first and then default and
 * range settings, and MakeScpiNode later wraps that element as the command's Int32 parameter. A
 * query passes through QueryMethod into DoGetValue or the min/max branch, and both end in
 * GenerateCustomizeResult writing into nondecimalDE. A command passes through DoSetValue, which
 * writes the element's value to the property without conversion.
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
    /// This scpi node creator is to support decimal to nondecimal (bin) conversion for property.
    /// Create this when the output format is "#B(Binary value of integer)".
    /// </summary>
    public class NondecimalBinQueryScpiNodeCreator<T> : ScpiPropertyCreator
            where T : IntegerProvider, new()
    {
        /// <summary>
        /// Minimum number of binary digits in an answer; shorter results get leading zeros.
        /// </summary>
        private int binValueLength;
        /// <summary>
        /// Holds the formatted "#B" text returned by the query. It is created in MakeScpiNode,
        /// which must run before DoGetValue or QueryMethod use it.
        /// </summary>
        private StringDataElement nondecimalDE;
        private ArbitraryAsciiResponse nondecimalP;
        /// <summary>
        /// Initialize the UI SCPI to Property mapping.
        /// </summary>
        public override void Initialize()
        {
            PropertyInfo pi = PropertyInfo;
            // With UnitEnabled, a unit provider can supply the element. This takes priority
            // because every later branch runs only while DataElement is still null.
            if ((Attribute.Option & ScpiNameOption.UnitEnabled) == ScpiNameOption.UnitEnabled)
            {
                NullChecks.Do<UnitDescriptionAttribute>(pi.CustomAttribute<UnitDescriptionAttribute>(), x =>
                {
                    var units = x.Units;
                    // An empty Units array leaves DataElement unset, so the default and range
                    // logic below decides instead.
                    if (!(units.Length < 1))
                    {
                        // Only a Type in the first slot is used: it is instantiated as a
                        // UnitProvider, and the provider's Value becomes the data element.
                        if (units[0] is Type ntype)
                        {
                            UnitProvider up = ConstructorCache<UnitProvider>.CreateInstance(ntype);
                            DataElement = up.Value;
                        }
                    }
                });
            }

            if (DataElement == null)
            {
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled)
                {
                    // code for DefaultValue attribute.
                    // we must check the DefaultValue attribute for the IProxyTarget property
                    if (Cache.NodeInfo.Value is IProxyTargetProvider it)
                    {
                        // For proxy targets, both the default value and the range bounds come from
                        // the ParameterState kept by Note.Instance.
                        ParameterState parameterState = Note.Instance.GetParameterState(it, pi.Name);

                        object value = parameterState.DefaultValue;
                        if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                        {
                            // The bounds are taken directly from
                            // ParameterState.ScpiQueryRangeAttribute, with no full-range fallback
                            // in this creator.
                            NumericConstraint min = new NumericConstraint(parameterState.ScpiQueryRangeAttribute.MinValue);
                            NumericConstraint max = new NumericConstraint(parameterState.ScpiQueryRangeAttribute.MaxValue);
                            DataElement = this.CreateDataElement(pi.PropertyType, value, min, max);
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
                            // For other node values, the bounds come from the property's own
                            // ScpiQueryRangeAttribute.
                            ScpiQueryRangeAttribute v = pi.CustomAttribute<ScpiQueryRangeAttribute>();
                            NumericConstraint min = new NumericConstraint(v.MinValue);
                            NumericConstraint max = new NumericConstraint(v.MaxValue);
                            DataElement = this.CreateDataElement(pi.PropertyType, value, min, max);
                        }
                        else
                            DataElement = this.CreateDataElement(pi.PropertyType, value);
                    }
                }
                else
                {
                    // Without DefaultEnabled, a positive MaxStringLength selects this creator's
                    // CreateDataElement with a null default; otherwise the static factory builds
                    // an element from the type alone.
                    if (Attribute.MaxStringLength > 0)
                        DataElement = this.CreateDataElement(pi.PropertyType, null);
                    else
                        DataElement = ScpiNodeCreator.CreateDataElement(pi.PropertyType);
                }
            }
        }
        /// <summary>
        /// Class constructor.
        /// </summary>
        public NondecimalBinQueryScpiNodeCreator()
        {
            // The padding width is fixed once per creator from the provider's Value.
            T valueProvider = new T();
            binValueLength = valueProvider.Value;
        }

        /// <summary>
        /// Create the UI SCPI node.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled && this.PropertyInfo.CanRead)
            {
                // Both int and double properties that are readable and have range queries enabled
                // get the optional MIN/MAX argument.
                if (PropertyInfo.PropertyType == typeof(int) || PropertyInfo.PropertyType == typeof(double))
                {
                    //Add the Optional Parameter for Min/Max Query
                    EnumDataElement EnumDE = new EnumDataElement(QueryParameterValue.Now);
                    EnumParameter = new EnumParameter(EnumDE);
                    EnumParameter.IsOptional = true;
                }
            }

            nondecimalDE = new StringDataElement(string.Empty);

            nondecimalP = new ArbitraryAsciiResponse(nondecimalDE);
            // A setter makes the command writable; the QueryOnly check below can still replace the
            // action with CommandUIAction.Empty.
            CommandUIAction commandUiAction = PropertyInfo.CanWrite ? new CommandUIAction(new DictionaryActionCallback(CommandMethod)) : CommandUIAction.Empty;
            QueryUIAction queryUiAction = PropertyInfo.CanRead ? new QueryUIAction(new DictionaryActionCallback(QueryMethod)) : QueryUIAction.Empty;
            // The command parameter views DataElement as IScpiInt32, so the Int32 branch below is
            // the one that configures it.
            ScpiParameter parameter = new ScpiNumericParameter<int>(DataElement as IScpiInt32);

            // disable the command if any
            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                commandUiAction = CommandUIAction.Empty;

            var a = new ScpiCommand(new ScpiParameter[] { parameter }, commandUiAction);

            // The query takes EnumParameter as its argument and returns nondecimalP, whose text
            // QueryMethod fills in.
            var b = new ScpiQuery(new ScpiParameter[] { EnumParameter }, queryUiAction, new ScpiParameter[] { nondecimalP });

            // When the parameter is a DecimalNumericParameter, it copies the attribute's
            // sign-prefix setting.
            if (parameter is DecimalNumericParameter dnp)
            {
                dnp.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
            }

            if (parameter is ScpiNumericParameter<int> scpiParam)
            {
                // The hand-built query is kept, so the answer is the binary text written by
                // QueryMethod.
                scpiParam.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                scpiParam.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
            }
            // For the double variant, the hand-built query is replaced by the one
            // CreateMinMaxQuery returns, before the sign and default settings are copied.
            if (parameter is ScpiNumericParameter<double> scpiParam2)
            {
                b = scpiParam2.CreateMinMaxQuery();
                scpiParam2.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                scpiParam2.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
            }

            return this.ScpiBuilder.AddComplexCommandQueryNode(scpiName, a, b);
        }

        /// <summary>
        /// Gets the value of the UI element and sets it to the target object.
        /// </summary>
        protected override void DoSetValue(object component)
        {
            // The value is passed through unchanged, so its runtime type must match the property
            // type, or reflection's SetValue throws.
            object value = GetDataElementValue(DataElement);
            if (component != null)
            {
                PropertyInfo.SetValue(component, value, null);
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
            // The session argument is ignored; this overload produces the same text as the
            // single-argument one.
            object value = PropertyInfo.GetValue(component, null);
            string stringValueConversionResult = GenerateCustomizeResult(value);
            AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, stringValueConversionResult);
        }

        /// <summary>
        /// Base 2 gives two's-complement digits: byte 5 with width 8 goes "101" → "00000101" →
        /// "#B00000101", and int -1 gives 32 ones. A ulong is reinterpreted as a long without a
        /// range check, so ulong.MaxValue gives 64 ones. Any other type writes and returns an empty
        /// string, with no padding or prefix.
        /// </summary>
        private string GenerateCustomizeResult(object value)
        {
            string stringValueConversionResult = string.Empty;
            Type vt = value.GetType();
            if (vt == typeof(byte))
            {
                stringValueConversionResult = Convert.ToString((byte)value, 2);
            }
            else if (vt == typeof(int))
            {
                stringValueConversionResult = Convert.ToString((int)value, 2);
            }
            else if (vt == typeof(long) || vt == typeof(ulong))
            {
                stringValueConversionResult = Convert.ToString(vt == typeof(ulong) ? unchecked((long)(ulong)value) : (long)value, 2);
            }
            else
            {
                stringValueConversionResult = "";
                AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, stringValueConversionResult);
                return stringValueConversionResult;
            }

            // Fill non-sense 0 to fill binary value length
            while (stringValueConversionResult.Length < binValueLength)
            {
                stringValueConversionResult = "0" + stringValueConversionResult;
            }

            stringValueConversionResult = stringValueConversionResult.ToUpper(CultureInfo.InvariantCulture);

            // The prefix is added after padding, so the width counts digits only: width 8 gives
            // "#B" followed by 8 digits.
            stringValueConversionResult = "#B" + stringValueConversionResult;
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
                            // Only proxy targets supply a declared range; for other components the
                            // attribute stays null and the type limits are used.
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
                                    // With no declared range, MAX gives int.MaxValue, which is 31
                                    // ones; a width of 32 pads it to "#B0111…1". MIN gives
                                    // int.MinValue, which is a one followed by 31 zeros.
                                    int intMax = scpiQueryRangeAttribute == null ? int.MaxValue : (int)scpiQueryRangeAttribute.MaxValue;
                                    value = GenerateCustomizeResult(intMax);
                                }
                                else
                                {
                                    // Non-int properties pass their bounds as double values into
                                    // GenerateCustomizeResult.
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
                            // The bound's text replaces the property's value as the query answer.
                            AccessorHelper.SetValue<StringDataElement, string>(nondecimalDE, value);
                        }
                    }
                }
            }
        }
    }
}
