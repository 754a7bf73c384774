/*
 * Builds a single SCPI command/query node from one or two reflected methods, MethodInfo and
 * AnotherMethodInfo, and then serves that node's callbacks. MakeScpiNode sorts each method into
 * the query role (non-void return or any by-ref parameter) or the command role. It fills the data
 * element arrays, unit dictionaries and method fields for that role. The node is built with
 * CommandMethod and QueryMethod as its callbacks. Each callback runs under a lock on ScpiBuilder,
 * reads values from those arrays, invokes the method on the component found from the callback
 * data, and writes any results back into the response elements.
 */
using System;
using System.Linq;
using System.Reflection;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.SS.Framework.Scpi
{
    public class ScpiMethodCreator : ScpiNodeCreator
    {
        /// <summary>
        /// Holds one element per command-method parameter, in parameter order. queryArray holds the
        /// query's non-by-ref inputs, and responseArray holds either its by-ref outputs or one
        /// element for its return value.
        /// </summary>
        private DataElement[] commandArray;
        private DataElement[] queryArray;
        private DataElement[] responseArray;

        private MethodInfo miCommand = null;
        private MethodInfo miQuery = null;

        /// <summary>
        /// Keeps the query method's full parameter list. QueryMethod compares its length with
        /// queryArray to tell a return-value query from a by-ref query.
        /// </summary>
        private ParameterInfo[] reflectedQueryParamInfos;

        /// <summary>
        /// Both dictionaries are keyed by parameter position. They stay null when units are
        /// disabled or the method has no UnitDescriptionAttribute.
        /// </summary>
        private IDictionary<int, UnitProvider> queryUnitDict;
        private IDictionary<int, UnitProvider> commandUnitDict;

        public MethodInfo MethodInfo
        {
            get
            {
                return this.MemberInfo as MethodInfo;
            }
        }

        /// <summary>
        /// Merged into the same node as MethodInfo and may stay null. MakeDataElements skips a null
        /// method.
        /// </summary>
        private MethodInfo anotherMethodInfo;
        public MethodInfo AnotherMethodInfo
        {
            get => anotherMethodInfo;
            set => anotherMethodInfo = value;
        }

        /// <summary>
        /// For a void method this leaves DataElement as it was.
        /// </summary>
        public override void Initialize()
        {
            // return value 
            if (MethodInfo.ReturnType != typeof(void))
                this.DataElement = CreateDataElement(MethodInfo.ReturnType);
        }

        public override ScpiNode MakeScpiNode(string scpiName)
        {
            return MakeCommandAndQueryScpiNode(scpiName);
        }

        private ScpiNode MakeCommandAndQueryScpiNode(string scpiName)
        {
            // When both methods fall into the same role, the second call overwrites the fields the
            // first one set for that role.
            MakeDataElements(MethodInfo);
            MakeDataElements(AnotherMethodInfo);

            // A role with no method gets the Empty action, so the node has no callback for that
            // side.
            CommandUIAction commandAction = (miCommand == null) ? CommandUIAction.Empty : new CommandUIAction(new DictionaryActionCallback(CommandMethod));
            QueryUIAction queryAction = (miQuery == null) ? QueryUIAction.Empty : new QueryUIAction(new DictionaryActionCallback(QueryMethod));

            ScpiNode node;
            ScpiCommand command, dummyCommand;
            ScpiQuery query, dummyQuery;

            // The dummy outputs are discarded. The command side is built with no query action, and
            // the query side with no command action.
            CreateParameters(commandArray, commandAction, QueryUIAction.Empty, out command, out dummyQuery);
            CreateParameters(responseArray, queryArray, CommandUIAction.Empty, queryAction, out dummyCommand, out query);

            node = ScpiBuilder.AddComplexCommandQueryNode(scpiName, command, query);

            return node;
        }

        private void MakeDataElements(MethodInfo mi)
        {
            if (mi != null)
            {
                ParameterInfo[] paramInfos = mi.GetParameters();
                // Out parameters also have by-ref types, so they count here too.
                bool hasByRef = mi.GetParameters().Any(pi => pi.ParameterType.IsByRef);

                if (mi.ReturnType != typeof(void) || hasByRef)
                {
                    miQuery = mi;
                    queryUnitDict = MakeUnitDict(miQuery);
                    reflectedQueryParamInfos = paramInfos;
                    if (hasByRef)
                    {
                        // For void Get(int ch, out double v), queryArray becomes [int element] and
                        // responseArray becomes [double element].
                        queryArray = paramInfos.Where(pi => pi.ParameterType.IsByRef == false)
                                               .Select(pi => MakeQueryDataElement(pi))
                                               .ToArray();
                        responseArray = paramInfos.Where(pi => pi.ParameterType.IsByRef)
                                                  .Select(pi => MakeResponseDataElement(pi))
                                                  .ToArray();
                    }
                    else
                    {
                        // For double Get(int ch), queryArray becomes [int element] and the single
                        // response element comes from the return type.
                        queryArray = paramInfos.Select(pi => MakeQueryDataElement(pi)).ToArray();
                        responseArray = new [] { MakeResponseDataElement(miQuery) };
                    }
                }
                else
                {
                    miCommand = mi;
                    commandUnitDict = MakeUnitDict(miCommand);
                    commandArray = paramInfos.Select(pi => MakeCommandDataElement(pi)).ToArray();
                }
            }
        }

        /// <summary>
        /// Units is read as pairs of (unit Type, parameter position). For example, {typeof(A), 0,
        /// typeof(B), 2} maps position 0 to a new A and position 2 to a new B. When an even slot is
        /// not a Type, that pair is skipped.
        /// </summary>
        private IDictionary<int, UnitProvider> MakeUnitDict(MethodInfo methodInfo)
        {
            IDictionary<int, UnitProvider> unitDict = null;
            if ((Attribute.Option & ScpiNameOption.UnitEnabled) == ScpiNameOption.UnitEnabled)
            {
                UnitDescriptionAttribute unitDescAttr = methodInfo.CustomAttribute<UnitDescriptionAttribute>();
                if (unitDescAttr != null)
                {
                    object[] unitArray = unitDescAttr.Units;
                    unitDict = new Dictionary<int, UnitProvider>();
                    for (int i = 0; i < unitArray.Length; i += 2)
                    {
                        Type unitType = unitArray[i] as Type;
                        if (unitType != null)
                        {
                            UnitProvider unitProvider = ConstructorCache<UnitProvider>.CreateInstance(unitType);
                            int unitIndex = (int)unitArray[i + 1];
                            unitDict[unitIndex] =  unitProvider;
                        }
                    }
                }
            }
            return unitDict;
        }

        /// <summary>
        /// A unit provider for this parameter position supplies the element when its Value is
        /// non-null. Otherwise the element is built from the parameter type.
        /// </summary>
        protected virtual DataElement MakeQueryDataElement(ParameterInfo pi)
        {
            DataElement unitDE = null;
            UnitProvider unitProvider;
            if (queryUnitDict != null && queryUnitDict.TryGetValue(pi.Position, out unitProvider))
            {
                unitDE = unitProvider.Value;
            }

            if (unitDE == null)
                unitDE = CreateDataElement(pi.ParameterType);

            return unitDE;
        }

        protected virtual DataElement MakeCommandDataElement(ParameterInfo pi)
        {
            DataElement unitDE = null;
            UnitProvider unitProvider;
            if (commandUnitDict != null && commandUnitDict.TryGetValue(pi.Position, out unitProvider))
            {
                unitDE = unitProvider.Value;
            }

            if (unitDE == null)
            {
                // A positive MaxStringLength selects the two-argument CreateDataElement overload,
                // passing null.
                if (Attribute.MaxStringLength > 0)
                    unitDE = CreateDataElement(pi.ParameterType, null);
                else
                    unitDE = CreateDataElement(pi.ParameterType);
            }

            return unitDE;
        }
        
        protected virtual DataElement MakeResponseDataElement(ParameterInfo pi)
        {
            DataElement unitDE = null;
            UnitProvider unitProvider;
            if (queryUnitDict != null && queryUnitDict.TryGetValue(pi.Position, out unitProvider))
            {
                unitDE = unitProvider.Value;
            }

            if (unitDE == null)
            {
                // A by-ref parameter's type is T&, and GetElementType yields T, so the element
                // matches the value the method writes out.
                Type t = pi.ParameterType.IsByRef ? pi.ParameterType.GetElementType() : pi.ParameterType;

                if (Attribute.MaxStringLength > 0)
                    unitDE = CreateDataElement(t, null);
                else
                    unitDE = CreateDataElement(t);
            }

            return unitDE;
        }

        /// <summary>
        /// Builds the response element for a return value. It prefers the attribute's ReturnUnit,
        /// then falls back to the return type under the same MaxStringLength rule as parameters.
        /// </summary>
        protected virtual DataElement MakeResponseDataElement(MethodInfo methodInfo)
        {
            if ((Attribute.Option & ScpiNameOption.UnitEnabled) == ScpiNameOption.UnitEnabled)
            {
                UnitDescriptionAttribute unitDescAttr = methodInfo.CustomAttribute<UnitDescriptionAttribute>();
                if (unitDescAttr != null)
                {
                    // A missing ReturnUnit falls back to an element built from the return type.
                    UnitProvider unitProvider = unitDescAttr.ReturnUnit as UnitProvider;
                    DataElement unitDE = unitProvider?.Value;
                    if (unitDE != null)
                        return unitDE;
                }
            }

            if (Attribute.MaxStringLength > 0)
                return CreateDataElement(methodInfo.ReturnType, null);
            else
                return CreateDataElement(methodInfo.ReturnType);
        }

        /// <summary>
        /// Overrides can veto a command. A false result skips the invoke and publishes -221 with an
        /// empty message.
        /// </summary>
        protected virtual bool CanCommandMethodExecute(ISettingProvider settingsProvider, object component)
        {
            return true;
        }

        protected void CommandMethod(IDictionary data, SessionId sessionId)
        {
            // Locking on the shared ScpiBuilder serializes every command and query callback that
            // uses this builder.
            lock (ScpiBuilder)
            {
                object component = FindComponent(data);
                SettingProviderBase settingsProvider = FindSettingsProvider(component) as SettingProviderBase;
                MessagePublisherBase messagePublisher = (settingsProvider != null) ? settingsProvider.MessagePublisher : null;

                try
                {
                    if (messagePublisher != null)
                    {
                        // Tags published messages with the caller's session for the duration of
                        // the call.
                        messagePublisher.Session = sessionId;
                    }

                    bool canExecute = CanCommandMethodExecute(settingsProvider, component);
                    if (canExecute)
                    {
                        // The values follow commandArray order, which was built from every
                        // parameter in order, so they line up with the method's signature.
                        object[] values = commandArray.Select(element => GetDataElementValue(element)).ToArray();
                        miCommand.Invoke(component, values);
                    }
                    else
                    {
                        if (messagePublisher != null)
                        {
                            messagePublisher.PublishScpiMessage(-221, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (messagePublisher != null)
                    {
                        // A critical hardware error is published as -240 and also as a critical
                        // error. Any other exception becomes -221. With no publisher, the
                        // exception is swallowed without a message.
                        bool c = messagePublisher.IsCriticalHardwareError(ex);
                        if (c)
                        {
                            messagePublisher.PublishScpiMessage(-240, ex.Message);
                            messagePublisher.PublishCriticalHardwareError(ex);
                        }
                        else
                        {
                            messagePublisher.PublishScpiMessage(-221, ex.Message);
                        }
                    }
                }
                finally
                {
                    if (messagePublisher != null)
                    {
                        // The session is cleared once the command finishes, as the query path does.
                        messagePublisher.Session = null;
                    }
                }
            }
        }

        protected void QueryMethod(IDictionary data, SessionId sessionId)
        {
            lock (ScpiBuilder)
            {
                object component = FindComponent(data);
                SettingProviderBase settingsProvider = FindSettingsProvider(component) as SettingProviderBase;
                MessagePublisherBase messagePublisher = (settingsProvider == null) ? null : settingsProvider.MessagePublisher;

                // Nothing is read or written unless the query's response elements were built.
                if (responseArray != null)
                {
                    if (messagePublisher != null)
                        messagePublisher.Session = sessionId;

                    try
                    {
                        // Equal lengths mean every parameter went into queryArray, so there are no
                        // by-ref parameters and the result is the return value.
                        if (queryArray.Length == reflectedQueryParamInfos.Length)
                        {
                            object[] values = queryArray.Select(element => GetDataElementValue(element)).ToArray();
                            object result = miQuery.Invoke(component, values);
                            // In this branch MakeDataElements built exactly one response element,
                            // from the return type.
                            if (responseArray.Length == 1)
                            {
                                DataElement responseElement = responseArray[0];
                                // A null result for a string response is stored as an empty
                                // string.
                                if (responseElement is StringDataElement && result == null)
                                    result = string.Empty;
                                SetDataElementValue(responseElement, result);
                            }
                        }
                        else
                        {
                            // Inputs come first, followed by the current response values as
                            // placeholders for the by-ref slots. This lines up with the parameter
                            // list only when every by-ref parameter comes after all the others.
                            object[] values = queryArray.Concat(responseArray).Select(element => GetDataElementValue(element)).ToArray();
                            // Reflection copies by-ref outputs back into the values array after
                            // the call, and that array is read below.
                            object result = miQuery.Invoke(component, values);
                            for (int i = 0; i < responseArray.Length; i++)
                            {
                                DataElement responseElement = responseArray[i];
                                // With one input and two outputs, the outputs are read from
                                // values[1] and values[2].
                                object value = values[queryArray.Length + i];
                                if (responseElement is StringDataElement && value == null)
                                    value = string.Empty;
 
                                SetDataElementValue(responseElement, value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (messagePublisher != null)
                        {
                            // Any failure during the query is published as -400 with the exception
                            // message.
                            messagePublisher.PublishScpiMessage(-400, ex.Message);
                        }
                    }
                    finally
                    {
                        if (messagePublisher != null)
                            messagePublisher.Session = null;
                    }

                }
            }
        }
    }
}
