/*
 * MethodContext carries one intercepted call: its target, method, proxy, arguments, return value
 * and action flags. It also offers helpers that read and write per-property state for other
 * components. Those helpers resolve a component to its IProxyTargetProvider through FindProxy and
 * then use Note.Instance's per-proxy dictionary of ParameterState, keyed by property name.
 * Component-wide values live in the proxy's ProxyInfo.ComponentDictionary, and parent walks follow
 * ProxyInfo.ParentProxy. A context saves to XML as flags, a dotted path from the interceptor's
 * root target, and typed arguments. After Recall, Activate resolves that path against a live
 * context to rebind target, method and proxy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Agilent.SS.Framework.DynamicProxy;
using System.Text.RegularExpressions;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Serves both as event data for an intercepted call and as an IXmlSaveRecall item, so a call
    /// can be stored and replayed later through Recall and Activate.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public sealed class MethodContext : EventArgs, IXmlSaveRecall
    {
        #region ---< constructor >---

        /// <summary>
        /// Leaves Target, Method and Proxy null, so PropertyName stays empty and the proxy-based
        /// helpers find nothing until Activate binds them.
        /// </summary>
        public MethodContext()
        {
        }

        /// <summary>
        /// Proxy is the starting point for FindProxy, FindProject and MakePropertyPath whenever a
        /// component does not implement IProxyTargetProvider itself.
        /// </summary>
        public MethodContext(object target, MethodInfo method, object proxy)
        {
            m_target = target;
            m_method = method;
            m_proxy = proxy;
        }

        #endregion

        #region ---< accessor >---

        /// <summary>
        /// Caches the name derived from an accessor. It stays empty for other methods, so the
        /// getter re-checks Method on every read.
        /// </summary>
        private string m_propertyName = string.Empty;

        public object Target { get { return m_target; } }
        public MethodInfo Method { get { return m_method; } }
        public object Proxy { get { return m_proxy; } }
        /// <summary>
        /// Arguments of the call. Recall fills this from XML, and Activate turns null into an empty
        /// array before matching methods by argument count.
        /// </summary>
        public object[] Parameter { get; set; }
        public object ReturnValue
        {
            get { return m_returnValue; }
            // Any assignment, even of an unchanged value, sets IsReturnValueModified; callers can
            // clear the flag through its own setter.
            set { m_returnValue = value; IsReturnValueModified = true; }
        }

        public bool IsReturnValueModified { get; set; }
        public object OldValue { get; set; }

        public bool PreCouplingsFailed { get; set; }

        /// <summary>
        /// Bit set that Save persists as an Int32 and that Activate merges with the live context's
        /// flags.
        /// </summary>
        public ActionFlags ActionFlags { get; set; }

        /// <summary>
        /// Set by Recall. MakePropertyPath returns it as is when non-null, and Activate needs it to
        /// locate the target.
        /// </summary>
        internal string PropertyPath { get; set; }

        public bool Handled
        {
            // Handled is true exactly when DoCouplings is clear; for example, flags holding only
            // DoCouplings give false. Setting it to true clears just that bit and leaves the other
            // flags intact.
            get { return (ActionFlags & ActionFlags.DoCouplings) != ActionFlags.DoCouplings; }
            set { if (value) ActionFlags &= ~ActionFlags.DoCouplings; else ActionFlags |= ActionFlags.DoCouplings; }
        }

        public string PropertyName
        {
            get
            {
                if (m_propertyName == null || m_propertyName.Length == 0)
                {
                    // A length over 4 rules out a bare "get_" or "set_". For example,
                    // "set_Frequency" yields "Frequency", while a method named "Start" leaves the
                    // name empty.
                    if (m_method != null && m_method.Name.Length > 4)
                    {
                        string name = m_method.Name;
                        if (name.StartsWith("get_", StringComparison.Ordinal) || name.StartsWith("set_", StringComparison.Ordinal))
                        {
                            m_propertyName = name.Substring(4);
                        }
                    }
                }
                return m_propertyName;
            }
        }

        public object InputValue
        {
            get
            {
                object retVal = null;
                // Only accessor calls qualify. For set_Frequency the first argument is the
                // incoming value, while an ordinary method call yields null even when it has
                // arguments.
                if (PropertyName.Length > 0 && Parameter != null && Parameter.Length > 0)
                    retVal = Parameter[0];

                return retVal;
            }
        }

        public object PropertyValue
        {
            get
            {
                object returnValue = null;
                // Reads the value straight from Target through the reflection cache. Inside a
                // setter interception this is whatever the target holds at that moment, which need
                // not equal InputValue.
                if (Target != null && PropertyName.Length > 0)
                {
                    PropertyItem pi = ReflectionCache.GetPropertyItem(Target.GetType(), PropertyName);
                    if (pi != null)
                        returnValue = pi.GetValue(Target);
                }

                return returnValue;
            }
        }

        #endregion

        #region ---< method, event >---

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public string[] GetRuntimeParameterGroup(object component)
        {
            List<string> list = new List<string>();

            if (component == null)
                return list.ToArray();

            // Only read/write properties are considered. A property with no ParameterState, or
            // whose proxy cannot be found, is omitted just like one whose mode is ApplyMode.None.
            PropertyInfo[] rwProps = ReflectionCache.GetReadWriteProperties(component.GetType());
            if (rwProps == null)
                return list.ToArray();

            foreach (PropertyInfo pi in rwProps)
            {
                ParameterState ps = FindParameterState(component, pi.Name);
                if (ps != null && ps.SettingMode != ApplyMode.None)
                {
                    list.Add(pi.Name);
                }
            }
            return list.ToArray();
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroupRuntimeMode(object component, string pattern, ApplyMode mode)
        {
            // "A||B" splits into "A", "" and "B", and the empty piece is skipped. Each piece is an
            // exact property name passed to SetRuntimeMode, not a regular expression, and a null
            // pattern throws at Split.
            string[] patterns = pattern.Split(new char[] { '|' });
            foreach (string pat in patterns)
            {
                if (String.IsNullOrEmpty(pat))
                    continue;
                SetRuntimeMode(component, pat, mode);
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetRuntimeMode(object component, string propertyName, ApplyMode mode)
        {
            // Like the other single-property setters here, this does nothing when
            // FindParameterState returns null, meaning no proxy or no state for that name.
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.SettingMode = mode;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public ApplyMode GetSettingMode(object component, string propertyName)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                return ps.SettingMode;
            }

            // None is also the answer when no proxy or state exists, so callers cannot tell an
            // unset mode from a missing state.
            return ApplyMode.None;
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public string[] GetReadOnlyGroup(object component)
        {
            List<string> list = new List<string>();
            if (component == null)
                return list.ToArray();

            // Picks every cached property without a setter; unlike GetRuntimeParameterGroup, it
            // consults no ParameterState.
            var readOnlyProperties = from pi in ReflectionCache.GetProperties(component.GetType())
                                     where !pi.CanWrite
                                     select pi;

            if (readOnlyProperties == null)
                return list.ToArray();

            foreach (PropertyInfo pi in readOnlyProperties)
                list.Add(pi.Name);

            return list.ToArray();
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroupReadOnly(object component, Func<PropertyInfo, bool> func, bool value)
        {
            // true sets the ReadOnly bit on matching properties, and false clears it through
            // ResetGroupBit. Both paths create states that do not exist yet.
            if (value)
                SetGroupBit(component, func, ParameterBits.ReadOnly, value);
            else
                ResetGroupBit(component, func, ParameterBits.ReadOnly);
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroupReadOnly(object component, string pattern, bool value)
        {
            // Regex.IsMatch is unanchored, so the pattern "Freq" also matches "StartFreq" and
            // "FreqSpan"; "^Freq$" selects only the exact name.
            SetGroupReadOnly(component, pi => Regex.IsMatch(pi.Name, pattern), value);
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetReadOnly(object component, string propertyName, bool value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.IsReadOnly = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public bool GetReadOnly(object component, string propertyName)
        {
            bool retVal = false;

            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                // false is also returned when no proxy or state exists.
                retVal = ps.IsReadOnly;
            }

            return retVal;
        }




        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetDefaultValue(object component, string propertyName, object value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.DefaultValue = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetScpiNodeNameAttribute(object component, string propertyName, ScpiNodeNameAttribute value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.ScpiNodeNameAttribute = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetScpiQueryRange(object component, string propertyName, double minValue, double maxValue)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                // Replaces any earlier range for the property with an attribute carrying only the
                // minimum and maximum.
                ps.ScpiQueryRangeAttribute = new ScpiQueryRangeAttribute(minValue, maxValue);
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetScpiQueryRange(object component, string propertyName, double minValue, double maxValue, double stepValue)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                // Same replacement as the two-bound overload, with a step value added to the new
                // attribute.
                ps.ScpiQueryRangeAttribute = new ScpiQueryRangeAttribute(minValue, maxValue, stepValue);
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGrayOut(object component, string propertyName, bool value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.GrayOut = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroupVisible(object component, Func<PropertyInfo, bool> func, bool value)
        {
            // Both true and false go through SetBit on the Browsable bit, unlike SetGroupReadOnly,
            // which clears through ResetBit.
            SetGroupBit(component, func, ParameterBits.Browsable, value);
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroupVisible(object component, string pattern, bool value)
        {
            SetGroupBit(component, pi => Regex.IsMatch(pi.Name, pattern), ParameterBits.Browsable, value);
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetVisible(object component, string propertyName, bool value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.Visible = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetDefaultString(object component, string propertyName, string value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.DefaultString = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetConverter(object component, string propertyName, TypeConverter value)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.Converter = value;
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetEditor(object component, string propertyName, object editor)
        {
            ParameterState ps = FindParameterState(component, propertyName);
            if (ps != null)
            {
                ps.Editor = editor;
            }
        }

        /// <summary>
        /// <param name="func">Func<PropertyInfo, bool></param>
        /// ParameterState에 IsRestrict를 Setting 할 때 사용
        /// Method를 표현하는 PropertyInfo와 그에 대한 조건(특정 PropertyName 조건) bool function을 param으로 받아
        /// 조건에 해당하는 PropertyInfo에 대해 IsRestrict=true setting 수행(AddData)
        /// Component가 IProxyTargetProvider가 아닌 경우 아무런 일도 수행하지 않는다.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroup(object component, Func<PropertyInfo, bool> func, Type key, object stateValue)
        {
            if (func == null)
                throw new ArgumentNullException("func");

            // A component that is not a proxy is resolved through this context's interceptor; if
            // nothing resolves, no state is written.
            IProxyTargetProvider proxy = FindProxy(component);
            if (proxy != null)
            {
                // Properties come from component.GetType(), so the predicate sees the members of
                // the object exactly as it was passed in.
                IEnumerable<PropertyInfo> query = ReflectionCache.GetProperties(component.GetType()).Where(func);
                Dictionary<string, ParameterState> dictionary = Note.Instance.GetParameterStateDictionary(proxy);
                ParameterState ps = null;
                foreach (PropertyInfo pi in query)
                {
                    // Missing states are created and registered in Note's per-proxy dictionary, so
                    // later FindParameterState calls for these names find them.
                    if (!dictionary.TryGetValue(pi.Name, out ps))
                    {
                        ps = new ParameterState(pi);
                        dictionary.Add(pi.Name, ps);
                    }
                    ps.SetData(key, stateValue);
                }
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetGroup(object component, string pattern, Type key, object stateValue)
        {
            SetGroup(component, pi => Regex.IsMatch(pi.Name, pattern), key, stateValue);
        }

        /// <summary>
        /// <param name="func">Func<PropertyInfo, bool></param>
        /// <param name="bit">ParameterBits</param>
        /// <param name="value">bool</param>
        /// IsRestrict를 제외한 SetGroup을 위한 Function
        /// 해당 bit에 대해 조건에 맞는 PropertyInfo들에 value setting 수행
        /// </summary>
        private void SetGroupBit(object component, Func<PropertyInfo, bool> func, ParameterBits bit, bool value)
        {
            IProxyTargetProvider propertyTargetProvider = FindProxy(component);
            if (propertyTargetProvider != null)
            {
                // Candidate properties are taken from the resolved provider's type rather than
                // from the type of the component passed in.
                IEnumerable<PropertyInfo> query = ReflectionCache.GetProperties(propertyTargetProvider.GetType()).Where(func);
                Dictionary<string, ParameterState> dictionary = Note.Instance.GetParameterStateDictionary(propertyTargetProvider);
                ParameterState ps = null;
                foreach (PropertyInfo pi in query)
                {
                    if (!dictionary.TryGetValue(pi.Name, out ps))
                    {
                        ps = new ParameterState(pi);
                        dictionary.Add(pi.Name, ps);
                    }
                    ps.SetBit(bit, value);
                }
            }
        }

        /// <summary>
        /// <param name="func">Func<PropertyInfo, bool></param>
        /// <param name="bit">ParameterBits</param>
        /// IsRestrict를 제외한 SetGroup을 위한 Function
        /// setGroup의 반대 개념
        /// 해당 bit에 대해 조건에 맞는 PropertyInfo들에 ClearBit 수행
        /// </summary>
        private void ResetGroupBit(object component, Func<PropertyInfo, bool> func, ParameterBits bit)
        {
            IProxyTargetProvider propertyTargetProvider = FindProxy(component);
            if (propertyTargetProvider != null)
            {
                IEnumerable<PropertyInfo> query = ReflectionCache.GetProperties(propertyTargetProvider.GetType()).Where(func);
                Dictionary<string, ParameterState> dictionary = Note.Instance.GetParameterStateDictionary(propertyTargetProvider);
                ParameterState ps = null;
                foreach (PropertyInfo pi in query)
                {
                    if (!dictionary.TryGetValue(pi.Name, out ps))
                    {
                        ps = new ParameterState(pi);
                        dictionary.Add(pi.Name, ps);
                    }
                    // Unlike ResetGroup, a state that did not exist is created first and then has
                    // the bit cleared.
                    ps.ResetBit(bit);
                }
            }
        }

        /// <summary>
        /// <param name="func">Func<PropertyInfo, bool></param>
        /// ParameterState에 원하는 Data를 Remove 할 때 사용
        /// Method를 표현하는 PropertyInfo와 그에 대한 조건(특정 PropertyName 조건) bool function을 param으로 받아
        /// 조건에 해당하는 PropertyInfo의 data를 Remove
        /// Component가 IProxyTargetProvider가 아닌 경우 아무런 일도 수행하지 않는다.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [Obsolete]
        internal void ResetGroup(object component, Func<PropertyInfo, bool> func, Type key)
        {
            if (func == null)
                throw new ArgumentNullException("func");

            IProxyTargetProvider propertyTargetProvider = FindProxy(component);
            if (propertyTargetProvider != null)
            {
                IEnumerable<PropertyInfo> query = ReflectionCache.GetProperties(propertyTargetProvider.GetType()).Where(func);
                Dictionary<string, ParameterState> dictionary = Note.Instance.GetParameterStateDictionary(propertyTargetProvider);
                ParameterState ps = null;
                foreach (PropertyInfo pi in query)
                {
                    // Only states that already exist are changed; none are created here.
                    ps = null;
                    if (dictionary.TryGetValue(pi.Name, out ps))
                    {
                        ps.Remove(key);
                    }
                }
            }
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        [Obsolete]
        internal void ResetGroup(object component, string pattern, Type key)
        {
            ResetGroup(component, pi => Regex.IsMatch(pi.Name, pattern), key);
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public IProxyTargetProvider FindProxy(object component)
        {
            // A component that is itself a proxy is returned as is. Otherwise this context's
            // interceptor maps it to its proxy. The result is null when Proxy is not an
            // IProxyTargetProvider or its interceptor is not an InterceptorBase.
            IProxyTargetProvider provider = component as IProxyTargetProvider;
            if (provider == null)
            {
                IProxyTargetProvider proxy = Proxy as IProxyTargetProvider;
                if (proxy != null)
                {
                    InterceptorBase interceptor = proxy.GetInterceptor() as InterceptorBase;
                    if (interceptor != null)
                    {
                        provider = interceptor.GetProxy(component) as IProxyTargetProvider;
                    }
                }
            }
            return provider;
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public object FindCurrentTarget(object component, Type expectedType)
        {
            object retVal = component;
            // Unwraps a proxy to its real target, so the type test runs on the target object.
            IProxyTargetProvider proxyTargetProvider = component as IProxyTargetProvider;
            if (proxyTargetProvider != null)
                retVal = proxyTargetProvider.GetProxyTarget();

            if (retVal == null)
                return retVal;

            // Climbs parents until it reaches an object assignable to expectedType. If neither the
            // target nor any ancestor matches, the walk passes the root and returns null.
            for (;;)
            {
                if (expectedType.IsAssignableFrom(retVal.GetType()))
                {
                    break;
                }
                retVal = FindParentTarget(retVal);
                if (retVal == null)
                    break;
            }
            return retVal;
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public object Parent(object child)
        {
            return FindParentTarget(child);
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public object FindParentTarget(object component)
        {
            object retVal = null;
            IProxyTargetProvider proxy = FindProxy(component);
            if (proxy != null)
            {
                InterceptorBase interceptor = proxy.GetInterceptor() as InterceptorBase;
                ProxyInfo pi = proxy.ProxyContext as ProxyInfo;
                // The interceptor's root target has no parent, so null is returned for it.
                if (pi != null && !Object.ReferenceEquals(component, interceptor.RootTarget))
                {
                    // Parent links are filled lazily: when ParentProxy is missing, RecursSetParent
                    // is asked to set the links before ParentProxy is read again.
                    if (pi.ParentProxy == null)
                    {
                        interceptor.RecursSetParent();
                    }
                    IProxyTargetProvider parentBridgeProxy = pi.ParentProxy;
                    if (parentBridgeProxy != null)
                        retVal = parentBridgeProxy.GetProxyTarget();
                }
            }

            return retVal;
        }

        /// <summary>
        /// <param name="settings">Object</param>
        /// <param name="propertyName">string</param>
        /// 해당 Setting 객체의 Parameter State에 값을 setting하기 위한 처리를 위해
        /// Note를 거쳐 Setting 객체의 Proxy를 찾아 callback references(IProxyTargetProvider)를 리턴한다.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public ParameterState FindParameterState(object settings, string propertyName)
        {
            // Goes through FindProxy, so a plain component works as long as this context's
            // interceptor can map it.
            object find = FindProxy(settings) as object;
            ParameterState retVal = null;

            if (find != null)
                retVal = Note.Instance.GetParameterState(find, propertyName);

            return retVal;
        }

        /// <summary>
        /// <param name="settings">Object</param>
        /// <param name="key">String</param> Type of Component's member.
        /// <param name="value">Object</param>
        /// Interceptor의 Framework 내 IProxyTargetProvider가 Component를 감싼 형태의
        /// Proxy의 ProxyInfo에 Note member 변수인 ComponentDictionary에 key, value state를 저장한다.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public void SetComponentState(object settings, string key, object value)
        {
            IProxyTargetProvider find = FindProxy(settings);
            if (find != null)
            {
                ProxyInfo pi = find.ProxyContext as ProxyInfo;
                if (pi != null)
                {
                    // The dictionary is created on the first write, and an existing key is
                    // overwritten.
                    if (pi.ComponentDictionary == null)
                    {
                        pi.ComponentDictionary = new Dictionary<string, object>();
                    }
                    pi.ComponentDictionary[key] = value;
                }
            }
        }


        /// <summary>
        /// <param name="settings">Object</param>
        /// <param name="key">String</param> Type of Component's member.
        /// Interceptor의 Framework 내 IProxyTargetProvider가 Component를 감싼 형태의
        /// Proxy의 ProxyInfo의 Note member 변수인 ComponentDictionary에 key에 해당하는 value Object를 리턴한다.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public object GetComponentState(object settings, string key)
        {
            object retVal = null;
            IProxyTargetProvider find = FindProxy(settings);
            if (find != null)
            {
                ProxyInfo pi = find.ProxyContext as ProxyInfo;
                if (pi != null)
                {
                    if (pi.ComponentDictionary != null)
                    {
                        // A missing key and a stored null both come back as null.
                        pi.ComponentDictionary.TryGetValue(key, out retVal);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Interceptor의 Framework 내 IProxyTargetProvider가 Component를 감싼 형태의
        /// Proxy의 MethodContext로 부터 Project 객체를 리턴한다.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public object FindProject()
        {
            object retVal = null;

            var _proxy = m_proxy as IProxyTargetProvider;

            if (_proxy != null)
            {
                // Only an AppInterceptor supplies SettingsProvider; any other interceptor, or no
                // proxy, gives null.
                var interceptor = _proxy.GetInterceptor() as AppInterceptor;
                if (interceptor != null)
                    retVal = interceptor.SettingsProvider;
            }

            return retVal;
        }

        /// <summary>
        /// Project에 대한 Xpath를 만들어주는 메서드이다.
        /// </summary>
        /// <returns>Settings에 대한 Xpath</returns>
        /// <remarks>
        /// <para>Project에 대한 Xpath를 만들어주는 메서드이다.</para>
        /// <para>proxy-context로부터 거슬러올라가면서 PropertyInfo를 조회한 후 propertyName을 채워줍니다.</para>
        /// </remarks>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public string MakePropertyPath()
        {
            // A recalled context keeps its saved path. A freshly built path is not stored back, so
            // it is rebuilt on each call.
            if (PropertyPath != null)
                return PropertyPath;

            LinkedList<MyTuple<Object, ProxyInfo>> tupleList = new LinkedList<MyTuple<object, ProxyInfo>>();

            IProxyTargetProvider current = Proxy as IProxyTargetProvider;
            if (current == null)
                return null;

            // Walks ParentProxy upward and adds each level at the front, so the list runs from the
            // root down to this context's own target.
            while (current != null)
            {
                ProxyInfo pi = current.ProxyContext as ProxyInfo;
                tupleList.AddFirst(new MyTuple<Object, ProxyInfo>(current.GetProxyTarget(), pi));
                current = pi.ParentProxy;
            }

            StringBuilder sb = new StringBuilder();
            // Each parent and child pair adds the child's property name. For example, root, then
            // list item 2 of Sweeps, then Repeat, with PropertyName "Count", gives
            // "Sweeps[2].Repeat.Count".
            for (LinkedListNode<MyTuple<object, ProxyInfo>> node = tupleList.First; node.Next != null; node = node.Next)
            {
                var target = node.Value.Item1;
                var child = node.Next.Value.Item1;
                var childProxyInfo = node.Next.Value.Item2;
                // When ProxyInfo does not yet record which parent property holds the child,
                // AssignPropertyInfo finds it by reference and stores it for later calls.
                if (childProxyInfo.PropertyInfo == null)
                {
                    AssignPropertyInfo(target, child, childProxyInfo);
                }
                PropertyInfo pi = childProxyInfo.PropertyInfo;
                sb.Append(pi.Name);

                // The index is found by reference identity, not by Equals; if the child is not
                // found, the segment is written without brackets.
                if (typeof(System.Collections.IList).IsAssignableFrom(pi.PropertyType))
                {
                    int index = -1;
                    System.Collections.IList list = pi.GetValue(target, null) as System.Collections.IList;
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (Object.ReferenceEquals(list[i], child))
                            {
                                index = i;
                                break;
                            }
                        }
                    }
                    if (index >= 0)
                    {
                        sb.Append('[');
                        sb.Append(index);
                        sb.Append(']');
                    }
                }
                sb.Append('.');
            }
            // Accessor calls end with the property name and other calls with the method name.
            // Activate reads this last segment as the member to bind.
            if (PropertyName.Length > 0)
            {
                sb.Append(PropertyName);
            }
            else if (Method != null)
            {
                sb.Append(Method.Name);
            }
            return sb.ToString();
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        private static void AssignPropertyInfo(object parent, object child, ProxyInfo childInfo)
        {
            // Matches by reference identity: either a property whose current value is the child,
            // or a list property that contains it.
            foreach (PropertyInfo pi in ReflectionCache.GetProperties(parent.GetType()))
            {
                if (pi.PropertyType.IsAssignableFrom(child.GetType()))
                {
                    object currentValue = pi.GetValue(parent, null);
                    if (Object.ReferenceEquals(currentValue, child))
                    {
                        childInfo.PropertyInfo = pi;
                        break;
                    }
                }
                if (typeof(System.Collections.IList).IsAssignableFrom(pi.PropertyType))
                {
                    System.Collections.IList list = pi.GetValue(parent, null) as System.Collections.IList;
                    // A list is searched only when its first element is a non-null class instance
                    // other than string. Lists of value types or strings, and lists whose first
                    // item is null, are skipped.
                    if (list != null && list.Count > 0)
                    {
                        object item = list[0];
                        if (item != null && item.GetType().IsClass && item.GetType() != typeof(string))
                        {
                            foreach (object lItem in list)
                            {
                                if (Object.ReferenceEquals(lItem, child))
                                {
                                    childInfo.PropertyInfo = pi;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// root의 parameterName에 해당하는 Property 값을 전소한다.
        /// </summary>
        /// <param name="root">property를 찾을 객체</param>
        /// <param name="propertyNames">root로 부터 property까지 이은 경로(.) Ex) Sweep.Repeat</param>
        /// <returns>property의 값</returns>
        /// <remarks>
        /// <para>root의 parameterName에 해당하는 Property 값을 전소한다.</para>
        /// <para>Ex) root.Parameter[0].Name = "root"</para>
        /// <para>  parseProperty(root, "Parameter[0].Name") = "root"</para>
        /// <para>  parseProperty(root, "Parameter[1].Name") = null</para>
        /// <para>  parseProperty(root, "Parameter.Count") = 1</para>
        /// </remarks>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        private static object ParsePropertyValue(object root, string[] propertyNames)
        {
            // With no path segments the result is the root itself.
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            object retVal = root;
            if (propertyNames != null && propertyNames.Length > 0)
            {
                object current = root;
                for (int i = 0; i < propertyNames.Length; i++)
                {
                    String propertyName = propertyNames[i];

                    // A segment ending in ']' is a list access. "Items[3]" gives indexStart 5,
                    // index text "3" and list property name "Items".
                    if (propertyName.LastIndexOf(']') == propertyName.Length - 1)
                    {
                        int indexStart = propertyName.LastIndexOf('[');
                        // An indexStart of 0 means no name before the bracket, as in "[3]", and -1
                        // means there is no '['; both give null.
                        if (indexStart <= 0)
                        {
                            return null;
                        }
                        string indexStr = propertyName.Substring(indexStart + 1, propertyName.Length - indexStart - 2);
                        int index = -1;
                        // Non-numeric text such as "Items[x]" throws FormatException, the index
                        // stays -1 and the result is null. A signed value such as "-1" parses, but
                        // it is rejected by the check below.
                        try
                        {
                            index = Int32.Parse(indexStr, NumberStyles.Integer, null);
                        }
                        catch (FormatException)
                        {
                            // ignore
                        }
                        if (index < 0)
                        {
                            return null;
                        }
                        String subPropertyName = propertyName.Substring(0, indexStart);
                        PropertyItem listPi = ReflectionCache.GetPropertyItem(current.GetType(), subPropertyName);
                        if (listPi == null)
                            return null;
                        // A property that exists but does not hold an IList also ends the walk
                        // with null.
                        System.Collections.IList list = listPi.GetValue(current) as System.Collections.IList;
                        if (list == null)
                            return null;

                        current = list[index];
                        continue;
                    }
                    else
                    {
                        // A plain segment reads the named property through the reflection cache;
                        // an unknown name ends the walk with null.
                        PropertyItem pi = ReflectionCache.GetPropertyItem(current.GetType(), propertyName);
                        if (pi == null)
                            return null;

                        current = pi.GetValue(current);
                    }
                }
                retVal = current;
            }

            return retVal;
        }

        void IXmlSaveRecall.Save(XElementContext xContext)
        {
            xContext.Write<Int32>("ActionFlags", (Int32)ActionFlags);

            // Uses a recalled PropertyPath when present, otherwise builds one from the proxy
            // chain.
            string propertyPath = MakePropertyPath();

            xContext.Write("PropertyPath", propertyPath);

            // No Parameters element is written for a null or empty argument list, so Recall leaves
            // Parameter untouched in that case.
            if (Parameter == null || Parameter.Length == 0)
                return;

            XElementContext ctx = new XElementContext("Parameters", xContext.Settings);
            xContext.Add(ctx);
            for (int i = 0; i < Parameter.Length; i++)
            {
                // Each value is written with its type so ParseWithType can rebuild it; Activate's
                // UpdateEnums later turns Int32 arguments back into enums when the bound parameter
                // is an enum.
                ctx.WriteWithType(Parameter[i]);
            }
        }

        void IXmlSaveRecall.Recall(XElementContext xContext)
        {
            // Missing values default to zero flags and an empty path. An empty path is non-null,
            // so MakePropertyPath would return it unchanged.
            ActionFlags = (ActionFlags)xContext.Read<int>("ActionFlags", 0);
            PropertyPath = xContext.Read<String>("PropertyPath", String.Empty);


            XElementContext ctx = xContext.ReadChild("Parameters") as XElementContext;
            if (ctx == null)
                return;

            // The array is sized from ListCount; if fewer child nodes exist, the loop stops early
            // and the remaining slots stay null.
            object[] array = new object[ctx.ListCount];
            XElementContext child = ctx.FirstNode as XElementContext;
            for (int i = 0; i < array.Length; i++)
            {
                if (child == null)
                    break;

                array[i] = child.ParseWithType();
                child = child.NextNode as XElementContext;
            }
            Parameter = array;
        }

        /// <summary>
        /// Activates this MethodContext.
        /// </summary>
        /// <param name="currentContext">The MethodContext to be associated with this MethodContext.</param>
        /// <returns><c>false</c> if target activation fails, otherwise <c>true</c>.</returns>
        /// <remarks>
        /// propertyPath에 따라 target들을 생성한 후 마지막에 methodInfo를 채워줍니다. 
        /// </remarks>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public bool Activate(MethodContext currentContext)
        {
            // Needs a path from Recall or an earlier assignment. The live currentContext supplies
            // the interceptor whose RootTarget anchors the path.
            if (PropertyPath == null)
                return false;

            IProxyTargetProvider proxy = currentContext.Proxy as IProxyTargetProvider;
            if (proxy == null)
                return false;

            InterceptorBase interceptor = proxy.GetInterceptor() as InterceptorBase;
            if (interceptor == null)
                return false;

            // "Sweeps[2].Repeat.Count" gives the member "Count" and the parent path "Sweeps[2]",
            // "Repeat". A single segment such as "Reset" resolves against RootTarget itself.
            string[] splited = PropertyPath.Split(new char[] { '.' });
            string methodName = splited[splited.Length - 1];
            String[] propertyNames = splited.Take(splited.Length - 1).ToArray();

            object root = ParsePropertyValue(interceptor.RootTarget, propertyNames);
            if (root == null)
                return false;

            // Method matching below compares argument counts, so null becomes an empty array.
            if (Parameter == null)
                Parameter = TypeItem.emptyObjects;

            Type type = root.GetType();
            // A property with this name takes precedence over methods.
            PropertyInfo pi = ReflectionCache.GetProperty(type, methodName);
            if (pi != null)
            {
                // Binding to the setter makes PropertyName and InputValue treat the replayed call
                // as a property assignment, with Parameter[0] as the value.
                m_method = pi.GetSetMethod();
                m_target = root;
                m_proxy = currentContext.FindProxy(root);
                if (pi.PropertyType.IsEnum)
                {
                    // A setter takes one argument, so only Parameter[0] is checked against the
                    // property's enum type.
                    Type[] parameterTypes = new Type[] { pi.PropertyType };
                    UpdateEnums(parameterTypes);
                }
            }
            else
            {
                MethodInfo[] methods = ReflectionCache.GetMethods(type);
                MethodInfo method = null;
                Type[] parameterTypes = null;
                // The first method with the same name and argument count wins. Parameter types are
                // not compared, so overloads with equal counts resolve by their order in the
                // cached array.
                foreach (MethodInfo mi in methods)
                {
                    if (mi.Name != methodName)
                        continue;

                    ParameterInfo[] methodParameter = mi.GetParameters();
                    if (methodParameter.Length != Parameter.Length)
                        continue;

                    method = mi;
                    parameterTypes = methodParameter.Select(pi1 => pi1.ParameterType).ToArray();
                    break;
                }
                if (method == null)
                    return false;

                m_method = method;
                m_target = root;
                m_proxy = currentContext.FindProxy(root);
                UpdateEnums(parameterTypes);
            }

            // Merges rather than replaces, so flags restored from XML are kept alongside the live
            // context's flags.
            ActionFlags |= currentContext.ActionFlags;

            return true;
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        private void UpdateEnums(Type[] parameterTypes)
        {
            for (int j = 0; j < parameterTypes.Length; j++)
            {
                if (parameterTypes[j].IsEnum)
                {
                    // Only Int32 arguments are converted. For example, 2 for an enum parameter
                    // becomes the enum member whose numeric value is 2. The inner loop does not
                    // stop at a match, so the last matching entry in GetEnumValues' array wins.
                    if (Parameter[j] != null && Parameter[j] is Int32)
                    {
                        Enum[] enumValues = Function.GetEnumValues(parameterTypes[j]);
                        for (int i = 0; i < enumValues.Length; i++)
                        {
                            if ((Int32)Parameter[j] == Convert.ToInt32(enumValues[i], CultureInfo.InvariantCulture))
                            {
                                Parameter[j] = enumValues[i];
                            }
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            string tName = (Target == null) ? "null" : Target.GetType().ToString();
            string mName = (Method == null) ? "null" : Method.Name;
            StringBuilder sb = new StringBuilder();
            // Arguments 5 and null render as "{5,null}"; a null Parameter array renders as an
            // empty string.
            if (Parameter != null)
            {
                sb.Append('{');
                for (int i = 0; i < Parameter.Length; i++)
                {
                    if (Parameter[i] == null)
                        sb.Append("null");
                    else
                        sb.Append(Parameter[i].ToString());
                    if (i != Parameter.Length - 1)
                        sb.Append(',');
                }
                sb.Append('}');
            }

            string retVal = String.Format(CultureInfo.InvariantCulture, "Target = {0}, MethodName = {1}, PropertyPath = {2}, Parameters = {3}", tName, mName, PropertyPath, sb.ToString());
            return retVal;
        }

        #endregion

        #region ---< variables >---

        /// <summary>
        /// Set by the constructor and rebound by Activate; the public properties expose them
        /// read-only.
        /// </summary>
        private object m_target;
        private MethodInfo m_method;
        private object m_proxy;
        /// <summary>
        /// Backing field for ReturnValue, so its setter can also raise IsReturnValueModified.
        /// </summary>
        private object m_returnValue;

        #endregion
    }
}
