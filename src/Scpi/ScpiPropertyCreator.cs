/*
 * Turns a reflected property into a SCPI node and moves values between that node and the property
 * at run time. Initialize picks the data element, using a unit provider, a default value with
 * range constraints, or the bare property type. MakeScpiNode then builds parameters from that
 * element and registers a node whose callbacks are CommandMethod and QueryMethod. On each command
 * or query, the callbacks find the component from the call data, lock on ScpiBuilder, and copy the
 * value with DoSetValue or DoGetValue, or report range limits. Subclasses override these virtual
 * steps to change how values are parsed or formatted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.SS.Common.Internal;
using Agilent.SS.Framework.DynamicProxy;
namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// Base creator for property-backed SCPI nodes. Subclasses override Initialize, MakeScpiNode
    /// and the value-transfer methods.
    /// </summary>
    public class ScpiPropertyCreator : ScpiNodeCreator
    {        
        /// <summary>
        /// Optional Actual/Minimum/Maximum query argument. It is set only in MakeScpiNode, and
        /// QueryMethod treats null as "always report the current value".
        /// </summary>
        protected EnumParameter EnumParameter { get; set; }

        /// <summary>
        /// Null when the member being built is not a property.
        /// </summary>
        public PropertyInfo PropertyInfo
        {
            get
            {
                return this.MemberInfo as PropertyInfo;
            }
        }

        /// <summary>
        /// Range constraints are attached whenever range data exists, and this branch runs when
        /// either DefaultEnabled or RangeQueryEnabled is set.
        /// </summary>
        public override void Initialize()
        {
            var propertyInfo = this.PropertyInfo;
            if ((Attribute.Option & ScpiNameOption.UnitEnabled) == ScpiNameOption.UnitEnabled)
            {
                UnitDescriptionAttribute unitDescriptionAttribute = propertyInfo.CustomAttribute<UnitDescriptionAttribute>();
                NullChecks.Do<UnitDescriptionAttribute>(unitDescriptionAttribute, x =>
                {
                    Object[] obj = x.Units;
                    // An empty Units list leaves DataElement null, so the fallbacks below choose
                    // the element.
                    if (obj.Length < 1)
                    {
                        return;
                    }
                    // Only the first unit entry counts; a non-Type entry is ignored.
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
                if ((Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled 
                    || (Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled)
                {
                    Object value;
                    NumericConstraint minConstraint = null, maxConstraint = null;
                    // A proxied node reads its default and range from the ParameterState kept for
                    // the target, and a non-proxied node reads them from attributes on the
                    // property.
                    IProxyTargetProvider proxyTarget = this.Cache.NodeInfo.Value as IProxyTargetProvider;
                    if (proxyTarget != null)
                    {
                        ParameterState paramState = Note.Instance.GetParameterState(proxyTarget, propertyInfo.Name);
                        // The stored default is used only with DefaultEnabled. With
                        // RangeQueryEnabled alone, the element gets constraints but a null
                        // default.
                        value = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled ? paramState.DefaultValue : null;
                        // Without a range record both constraints stay null.
                        if (paramState.ScpiQueryRangeAttribute != null)
                        {
                            minConstraint = new NumericConstraint(paramState.ScpiQueryRangeAttribute.MinValue);
                            maxConstraint = new NumericConstraint(paramState.ScpiQueryRangeAttribute.MaxValue);
                        }
                    }
                    else
                    {
                        System.ComponentModel.DefaultValueAttribute defaultValueAttribute = propertyInfo.CustomAttribute<System.ComponentModel.DefaultValueAttribute>();
                        // In this branch the DefaultValue attribute is used even when only
                        // RangeQueryEnabled is set.
                        value = defaultValueAttribute != null ? defaultValueAttribute.Value : null;
                        ScpiQueryRangeAttribute scpiQueryRangeAttribute = propertyInfo.CustomAttribute<ScpiQueryRangeAttribute>();
                        if (scpiQueryRangeAttribute != null)
                        {
                            minConstraint = new NumericConstraint(scpiQueryRangeAttribute.MinValue);
                            maxConstraint = new NumericConstraint(scpiQueryRangeAttribute.MaxValue);
                        }
                    }

                    // One call covers every combination, passing null for any default or
                    // constraint that was not found.
                    this.DataElement = this.CreateDataElement(propertyInfo.PropertyType, value, minConstraint, maxConstraint);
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
        /// Returns the registered node, or null when there is no data element or the element is a
        /// nondecimal type other than long, ulong or byte.
        /// </summary>
        public override ScpiNode MakeScpiNode(string scpiName)
        {
            // The range argument is added only for readable int or double properties, because
            // QueryMethod's limit branches handle only those types.
            if ((Attribute.Option & ScpiNameOption.RangeQueryEnabled) == ScpiNameOption.RangeQueryEnabled
                    && this.PropertyInfo.CanRead
                    && (this.PropertyInfo.PropertyType == typeof(int) || this.PropertyInfo.PropertyType == typeof(double)))
            {
                EnumDataElement queryParameter = new EnumDataElement(QueryParameterValue.Actual);
                EnumParameter queryParameterEnum = new EnumParameter(queryParameter);
                queryParameterEnum.IsOptional = true;
                this.EnumParameter = queryParameterEnum;
            }
     
            // The command calls back only for writable properties; otherwise it carries the empty
            // action.
            CommandUIAction setAction = this.PropertyInfo.CanWrite ? new CommandUIAction(new DictionaryActionCallback(this.CommandMethod)) : CommandUIAction.Empty;             
            QueryUIAction getAction = this.PropertyInfo.CanRead ? new QueryUIAction(new DictionaryActionCallback(this.QueryMethod)) : QueryUIAction.Empty;           
            // A QueryOnly node gets a null command action, which is different from the Empty
            // action above.
            if ((Attribute.Option & ScpiNameOption.QueryOnly) == ScpiNameOption.QueryOnly)
                setAction = null;

            ScpiNode node = null;
            // Nondecimal elements of long, ulong or byte become a single hex parameter shared by
            // the command and the query.
            NondecimalDataElement ndd = this.DataElement as NondecimalDataElement;
            if (ndd != null)
            {
                if (ndd.ElementType == typeof(long) || ndd.ElementType == typeof(ulong) || ndd.ElementType==typeof(byte))
                {
                    NondecimalParameter parameter = new NondecimalParameter(ndd, NondecimalBase.Hex);
                    node = this.ScpiBuilder.AddComplexCommandQueryNode(scpiName, setAction, getAction, parameter);
                }                
            }
            else if (this.DataElement != null)
            {
                // Without a range argument, CreateParameters builds the command, query and
                // parameters from the element. The sign-prefix and default options are set on each
                // parameter before the node is registered.
                if (this.EnumParameter == null)
                {
                    ScpiCommand command = null;
                    ScpiQuery query = null;
                    var parameters = ScpiNodeCreator.CreateParameters(new DataElement[] { this.DataElement }, setAction, getAction, out command, out query);
                    foreach (ScpiParameter parameter in parameters)
                    {
                        DecimalNumericParameter parameterSn1 = parameter as DecimalNumericParameter;
                        if (parameterSn1 != null)
                        {
                            parameterSn1.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                        }
                        ScpiNumericParameter<int> parameterInt1 = parameter as ScpiNumericParameter<int>;
                        if (parameterInt1 != null)
                        {
                            parameterInt1.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                            parameterInt1.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
                        }
                        ScpiNumericParameter<double> parameterDouble1 = parameter as ScpiNumericParameter<double>;
                        if (parameterDouble1 != null)
                        {
                            parameterDouble1.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                            parameterDouble1.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
                        }
                    }
                    node = this.ScpiBuilder.AddComplexCommandQueryNode(scpiName, command, query);
                }
                else
                {
                    ScpiCommand command = null;
                    ScpiQuery query = null;
                    // EnumParameter is passed in as the extra optional query argument. The
                    // parameters are configured after registration, using the objects returned by
                    // CreateParameters.
                    var parameters = ScpiNodeCreator.CreateParameters(new DataElement[] { this.DataElement }, setAction, getAction, out command, out query, EnumParameter);
                    node = this.ScpiBuilder.AddComplexCommandQueryNode(scpiName, command, query);
                    foreach (ScpiParameter parameter in parameters)
                    {
                        DecimalNumericParameter parameterSn1 = parameter as DecimalNumericParameter;
                        if (parameterSn1 != null)
                        {
                            parameterSn1.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                        }
                        ScpiNumericParameter<int> parameterInt1 = parameter as ScpiNumericParameter<int>;
                        if (parameterInt1 != null)
                        {
                            parameterInt1.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                            parameterInt1.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
                        }
                        ScpiNumericParameter<double> parameterDouble1 = parameter as ScpiNumericParameter<double>;
                        if (parameterDouble1 != null)
                        {
                            parameterDouble1.AlwaysAddSignPrefix = Attribute.AlwaysAddSignPrefix;
                            parameterDouble1.DefaultEnabled = (Attribute.Option & ScpiNameOption.DefaultEnabled) == ScpiNameOption.DefaultEnabled;
                        }
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Command callback. It binds the publisher to the calling session so that messages go to
        /// that session, and clears it in the finally block even when the setter throws. Exceptions
        /// are rethrown only when the builder allows it; otherwise they are dropped.
        /// </summary>
        protected virtual void CommandMethod(IDictionary data, SessionId sessionId)
        {
            lock (this.ScpiBuilder)
            {
                Object component = null;
                component = this.FindComponent(data);

                // Components whose settings provider is not a SettingProviderBase get no
                // publisher, so no session binding and no read-only message.
                var provider = FindSettingsProvider(component) as SettingProviderBase;
                MessagePublisherBase publisher = provider != null ? provider.MessagePublisher : null;
                if (publisher != null)
                {
                    publisher.Session = sessionId;
                }
                // Only proxied components are checked for a read-only state; for any other
                // component readOnly is false.
                bool readOnly = component is IProxyTargetProvider ? ReadOnlyNote.GetValue(component, this.PropertyInfo.Name) : false;
                try
                {
                    // A read-only setting is not written. With no publisher the command is ignored
                    // without any message.
                    if (readOnly)
                    {
                        if (publisher != null)
                        {
                            String name = this.PropertyInfo.Name;
                            // The DisplayName attribute, when present, replaces the property name
                            // in the message.
                            System.ComponentModel.DisplayNameAttribute displayName = this.PropertyInfo.CustomAttribute<System.ComponentModel.DisplayNameAttribute>();
                            if (displayName != null) name = displayName.DisplayName;
                            String message = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "Fail to modify {0}.  The setting is read-only at this time", name);
                            // Sends the text together with the PropertyReadOnly status name and
                            // number.
                            publisher.PublishMessage(message, MessageLocation.Both, ScpiStatusNumber.PropertyReadOnly.ToString(), unchecked((Int32)ScpiStatusNumber.PropertyReadOnly));
                        }
                    }
                    else
                    {
                        DoSetValue(component);
                    }
                }
                catch (Exception ex)
                {
                    if (this.ScpiBuilder.CanThrowException)
                        throw ex;
                }
                finally
                {
                    if (publisher != null)
                        publisher.Session = null;
                }
            }
        }

        /// <summary>
        /// Copies the value that the command parsed into DataElement onto the component's property.
        /// A null component leaves the property unchanged.
        /// </summary>
        protected virtual void DoSetValue(Object component)
        {
            Object value = ScpiNodeCreator.GetDataElementValue(this.DataElement);
            if (component != null)
            {
                this.PropertyInfo.SetValue(component, value, null);
            }
        }
        /// <summary>
        /// Query callback, serialised with CommandMethod by the lock. For Actual it reports the
        /// property value; for Minimum or Maximum it writes a range limit into DataElement, which
        /// the query then sends. Exceptions are caught only on the Actual path.
        /// </summary>
        protected virtual void QueryMethod(IDictionary data, SessionId sessionId)
        {
            lock (this.ScpiBuilder)
            {
                Object component = this.FindComponent(data);
                // With no component found, DataElement keeps whatever it held before.
                if (component != null)
                {
                    if (this.EnumParameter == null)
                    {
                        DoGetValue(component);
                    }
                    else
                    {
                        QueryParameterValue value = (QueryParameterValue)AccessorHelper.GetValue((DataElement)this.EnumParameter.DataElement);
                        if (value == QueryParameterValue.Actual)
                        {
                            try
                            {
                                DoGetValue(component);
                            }
                            catch (Exception ex)
                            {
                                if (this.ScpiBuilder.CanThrowException)
                                    throw ex;
                            } 
                        }
                        else
                        {
                            // Only proxied components supply a range record. Others fall back to
                            // the type's extremes, so Maximum on an int property reports
                            // Int32.MaxValue.
                            ScpiQueryRangeAttribute scpiQueryRangeAttribute = null;
                            IProxyTargetProvider proxyTarget = component as IProxyTargetProvider;
                            if (proxyTarget != null)
                            {
                                ParameterState paramState = Note.Instance.GetParameterState(component, this.PropertyInfo.Name);
                                scpiQueryRangeAttribute = paramState.ScpiQueryRangeAttribute;
                            }

                            // Any value other than Actual and Maximum is answered with the
                            // minimum.
                            if (value == QueryParameterValue.Maximum)
                            {
                                // Every property type other than int uses the double limits.
                                // MakeScpiNode adds the range argument only for int and double
                                // properties.
                                if (this.PropertyInfo.PropertyType == typeof(int))
                                {
                                    int v = scpiQueryRangeAttribute != null ? (int)scpiQueryRangeAttribute.MaxValue : Int32.MaxValue;
                                    ScpiNodeCreator.SetDataElementValue(this.DataElement, v);
                                }
                                else
                                {
                                    double v = scpiQueryRangeAttribute != null ? scpiQueryRangeAttribute.MaxValue : Double.MaxValue;
                                    ScpiNodeCreator.SetDataElementValue(this.DataElement, v);

                                }
                            }
                            else
                            {
                                if (this.PropertyInfo.PropertyType == typeof(int))
                                {
                                    int v = scpiQueryRangeAttribute != null ? (int)scpiQueryRangeAttribute.MinValue : Int32.MinValue;
                                    ScpiNodeCreator.SetDataElementValue(this.DataElement, v);
                                }
                                else
                                {
                                    double v = scpiQueryRangeAttribute != null ? scpiQueryRangeAttribute.MinValue : Double.MinValue;
                                    ScpiNodeCreator.SetDataElementValue(this.DataElement, v);

                                }
                            }
                        }
                    }
                }
            }
        }     
        /// <summary>
        /// Reads the property and places its value in DataElement for the query response.
        /// </summary>
        protected virtual void DoGetValue(Object component)
        {
            Object value = this.PropertyInfo.GetValue(component, null);
            ScpiNodeCreator.SetDataElementValue(this.DataElement, value);
        }   
       
        /// <summary>
        /// Same as the overload above, except that the session is passed on to SetDataElementValue.
        /// </summary>
        protected virtual void DoGetValue(Object component, SessionId session)
        {
            Object value = this.PropertyInfo.GetValue(component, null);
            ScpiNodeCreator.SetDataElementValue(this.DataElement, value, session);
        }      
    }
}
