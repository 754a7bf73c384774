/*
 * Wraps objects in generated proxies and handles their intercepted members through methods tagged
 * with MethodFilter patterns. Setters run between the PreInvoke and PostInvoke hooks, getters hand
 * back proxies instead of raw class-typed values, and arrays and lists are answered with cached
 * mirror collections whose elements are proxies. hashTarget caches one proxy per target and
 * hashArray one mirror per source collection, both under syncObject. After Add, Duplicate or
 * Remove calls the mirrors are refreshed from the target's collection properties. Clear walks the
 * graph from RootTarget, relinks each proxy to its parent, closes proxies it cannot reach and
 * evicts closed proxies and unreached mirrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Agilent.SS.Framework.DynamicProxy
{
    public class InterceptorBase
    {
        /// <summary>
        /// Start of the graph walk in Clear and RecursSetParent; it must be non-null by then,
        /// because GetProxy throws on a null target.
        /// </summary>
        object root;
        public object RootTarget
        {
            get { return root; }
            set { root = value; }
        }

        /// <summary>
        /// Maps each source array or list to the mirror built for it, so repeated reads reuse and
        /// update one mirror.
        /// </summary>
        protected Hashtable hashArray = new Hashtable();
        /// <summary>
        /// Maps each raw target object to its proxy, so a target cached here yields the same proxy
        /// on later calls until it is evicted.
        /// </summary>
        Hashtable hashTarget = new Hashtable();
        /// <summary>
        /// Guards both tables; lock is re-entrant for the owning thread, so nested calls such as
        /// GetProxy inside Clear do not block.
        /// </summary>
        object syncObject = new object();

        public InterceptorBase()
        {
        }

        /// <summary>
        /// Runs a property setter through the hooks. It does nothing for a closed proxy, and for a
        /// read-only property it only clears OldValue. PreInvoke can veto the write by setting
        /// PreCouplingsFailed, in which case OldValue is left as it is.
        /// </summary>
        [MethodFilter("^set_", EntryMode.Replace | EntryMode.Lock)]
        public void ReplaceSet(MethodContext context)
        {
            IProxyTargetProvider proxy = context.Proxy as IProxyTargetProvider;
            if (proxy != null && proxy.ProxyClosed) return;
            
            bool readOnly = context.GetReadOnly(context.Proxy, context.PropertyName);

            if (readOnly)
            {
                context.OldValue = null;
                return;
            }

            // Both flags are cleared before PreInvoke so the check below reflects only what
            // PreInvoke reports for this call.
            context.Handled = false;
            context.PreCouplingsFailed = false;
            this.PreInvoke(context);
            if (context.PreCouplingsFailed) return;

            const bool overwriteArray = false;

            // The first argument is sorted into plain value, proxy or list; an Array also counts
            // as an IList, so arrays reach the branch below through list.
            IProxyTargetProvider prox = context.Parameter[0] as IProxyTargetProvider;
            IList list = context.Parameter[0] as IList;
            Array array;
            if (prox == null && list == null)
            {
                // The whole parameter list goes on, so an indexer setter gets its index too.
                context.Method.Invoke(context.Target, context.Parameter);
                this.PostInvoke(context);
            }
            else if ((array = context.Parameter[0] as Array) != null)
            {
                // Only arrays of value types or strings are written through and followed by
                // PostInvoke; arrays of other element types leave the target unchanged here.
                Type et = array.GetType().GetElementType();
                if (et.IsValueType || et.Equals(typeof(string)))
                {
                    context.Method.Invoke(context.Target, new object[] { array });
                    this.PostInvoke(context);
                }
            }
            else if (overwriteArray)
            {
                object target = null;
                if (prox != null)
                {
                    target = prox.GetProxyTarget();
                }
                else if (list != null)
                {
                }
                if (target != null)
                {
                    context.Method.Invoke(context.Target, new object[] { target });
                    this.PostInvoke(context);
                }
            }

            context.OldValue = null;
        }

        /// <summary>
        /// Runs a property getter and decides what the caller sees: value types and strings pass
        /// through, arrays and lists come back as mirrors, and objects whose type IsMatch accepts
        /// come back as proxies parented to this proxy. A closed proxy just returns the raw result.
        /// </summary>
        [MethodFilter("^get_", EntryMode.Replace)]
        public object ReplaceGet(MethodContext context)
        {
            IProxyTargetProvider proxy = context.Proxy as IProxyTargetProvider;
            if (proxy != null && proxy.ProxyClosed) return context.Method.Invoke(context.Target, context.Parameter);

            object returnValue = context.Method.Invoke(context.Target, context.Parameter);
            Type returnType = context.Method.ReturnType;
            if (returnType.IsValueType || returnType.Equals(typeof(string)))
            {
                return returnValue as object;
            }

            // The runtime type is checked too, so a property declared as object that holds a boxed
            // int or a string is still returned as it is.
            if (returnValue != null)
            {
                returnType = returnValue.GetType();
                if (returnType.IsValueType || returnType.Equals(typeof(string))) return returnValue as object;
            }

            Array array = returnValue as Array;
            if (array != null)
            {
                return this.GetProxyArray(array, proxy);
            }

            IList list = returnValue as IList;
            if (list != null)
            {
                return this.GetProxyList(list, proxy);
            }
            else if (returnValue != null && returnType.IsClass && !returnType.Equals(typeof(string)) && this.IsMatch(returnType))
            {
                return this.GetProxy(returnValue, proxy);
            }
            return returnValue as object;
        }

        /// <summary>
        /// After an Add or Duplicate call on the target, re-syncs the mirror of each array and list
        /// property so new elements get proxies, then runs PostInvoke.
        /// </summary>
        [MethodFilter("^Add|^Duplicate", EntryMode.Post | EntryMode.Lock)]
        public void PostAdd(MethodContext context)
        {
            IProxyTargetProvider proxy = context.Proxy as IProxyTargetProvider;
            if (proxy != null && proxy.ProxyClosed) return;

            this.UpdateCollections(context);

            this.PostInvoke(context);
        }

        /// <summary>
        /// Same as PostAdd for Remove calls, so removed elements drop out of the mirrors before
        /// PostInvoke runs.
        /// </summary>
        [MethodFilter("^Remove", EntryMode.Post | EntryMode.Lock)]
        public void PostRemove(MethodContext context)
        {
            IProxyTargetProvider proxy = context.Proxy as IProxyTargetProvider;
            if (proxy != null && proxy.ProxyClosed) return;
            this.UpdateCollections(context);
            this.PostInvoke(context);
        }

        /// <summary>
        /// Methods marked with PostCallAttribute only get the PostInvoke hook, with no collection
        /// sync.
        /// </summary>
        [MethodFilter(typeof(PostCallAttribute), EntryMode.Post | EntryMode.Lock)]
        public void PostMethodInvoke(MethodContext context)
        {
            this.PostInvoke(context);
        }

        /// <summary>
        /// Reads each array or IList property of the target and refreshes its cached mirror; the
        /// returned mirrors are discarded, since only the update of hashArray matters here.
        /// </summary>
        void UpdateCollections(MethodContext context)
        {
            PropertyInfo[] infos = ReflectionCache.GetProperties(context.Target.GetType());
            for (int i = 0; i < infos.Length; i++)
            {
                PropertyInfo info = infos[i];
                if (info.PropertyType.IsArray)
                {
                    Array array = info.GetValue(context.Target, null) as Array;
                    if (array != null) this.GetProxyArray(array, context.Proxy as IProxyTargetProvider);
                }
                else if (typeof(IList).IsAssignableFrom(info.PropertyType))
                {
                    IList list = info.GetValue(context.Target, null) as IList;
                    if (list != null) this.GetProxyList(list, context.Proxy as IProxyTargetProvider);
                }
            }
        }

        /// <summary>
        /// Hook run before a setter; an override can set context.PreCouplingsFailed to stop the
        /// write and skip PostInvoke.
        /// </summary>
        protected virtual void PreInvoke(MethodContext context)
        {
            
        }

        /// <summary>
        /// Hook run after a setter, Add, Duplicate, Remove or PostCallAttribute call.
        /// </summary>
        protected virtual void PostInvoke(MethodContext context)
        { 
        }

        /// <summary>
        /// Returns the proxy for target and, when a parent is given, points its ProxyInfo at that
        /// parent; a proxy reached from several parents keeps the last one set, and a null parent
        /// leaves the link untouched.
        /// </summary>
        public IProxyTargetProvider GetProxy(object target, IProxyTargetProvider parent)
        {
            IProxyTargetProvider proxy = this.GetProxy(target) as IProxyTargetProvider;
            if (proxy != null && parent != null)
            {
                ProxyInfo info = proxy.ProxyContext as ProxyInfo;
                if (info != null) info.ParentProxy = parent;
            }
            return proxy;
        }

        /// <summary>
        /// Returns target itself if it already is a proxy; otherwise looks it up in hashTarget and
        /// on a miss creates one bound to this interceptor, gives it a fresh ProxyInfo and caches
        /// it. A created object that isn't an IProxyTargetProvider is returned uncached, so the
        /// next call creates another.
        /// </summary>
        public object GetProxy(object target)
        {
            if (target == null) throw new ArgumentNullException("target");

            object proxy = null;

            if (target is IProxyTargetProvider)
            {
                proxy = target;
            }
            else
            {
                lock (this.syncObject)
                {
                    proxy = this.hashTarget[target];
                    if (proxy == null)
                    {
                        proxy = ProxyGenerator.GetSingleton().CreateProxyInstance(target, this);
                        IProxyTargetProvider prox = proxy as IProxyTargetProvider;
                        if (prox != null)
                        {
                            prox.ProxyContext = new ProxyInfo();
                            this.hashTarget[target] = prox;
                        }
                        else
                        {
                        }
                    }
                }
            }

            return proxy;
        }

        /// <summary>
        /// Closes the target's proxy, detaches it from its parent and drops it from hashTarget.
        /// </summary>
        [Obsolete("Out of date.")]
        protected void Remove(object target)
        {
            if (target == null) throw new ArgumentNullException("target");

            IProxyTargetProvider proxy = this.hashTarget[target] as IProxyTargetProvider;
            if (proxy != null)
            {
                proxy.ProxyClosed = true;
                ProxyInfo info = proxy.ProxyContext as ProxyInfo;
                if (info != null) info.ParentProxy = null;
                this.hashTarget.Remove(target);
            }
        }

        /// <summary>
        /// Returns the array unchanged unless IsMatch accepts its element type. Otherwise the
        /// cached mirror is reused while its length matches and replaced when it differs, e.g. a
        /// source grown from 2 to 3 elements gets a new 3-slot mirror; each non-null element is
        /// replaced by its proxy.
        /// </summary>
        Array GetProxyArray(Array targetArray, IProxyTargetProvider parent)
        {
            Type type = targetArray.GetType();
            Type elementType = type.GetElementType();
            if (elementType != null && this.IsMatch(elementType))
            {
                lock (this.syncObject)
                {
                    Array proxyArray = this.hashArray[targetArray] as Array;
                    if (proxyArray == null || proxyArray.Length != targetArray.Length)
                    {
                        proxyArray = Array.CreateInstance(elementType, targetArray.Length);
                        this.hashArray[targetArray] = proxyArray;
                    }
                    for (int i = 0; i < targetArray.Length; i++)
                    {
                        object o = targetArray.GetValue(i);
                        if (o != null) proxyArray.SetValue(this.GetProxy(o, parent), i);
                    }

                    return proxyArray;
                }
            }
            else
            {
                return targetArray;
            }
        }

        /// <summary>
        /// Lists whose indexer type is a value type or string come back as they are, as does any
        /// list whose type can't be instantiated as an IList; otherwise a mirror of the same list
        /// type is cached per source list.
        /// </summary>
        protected virtual IList GetProxyList(IList targetList, IProxyTargetProvider parent)
        {
            PropertyInfo item = ReflectionCache.GetItemProperty(targetList.GetType());
            if (item != null && (item.PropertyType.IsValueType || item.PropertyType.Equals(typeof(string)))) return targetList;

            lock (this.syncObject)
            {
                IList proxyList = this.hashArray[targetList] as IList;
                if (proxyList == null)
                {
                    proxyList = ReflectionCache.CreateInstance(targetList.GetType()) as IList;
                    if (proxyList == null) return targetList;
                    this.hashArray[targetList] = proxyList;
                }

                // When the counts are equal, slots are updated in place and assigned only if they
                // differ; otherwise the list is rebuilt. A null element is kept as it is.
                if (proxyList.Count == targetList.Count)
                {
                    for (int i = 0; i < targetList.Count; i++)
                    {
                        object item2 = targetList[i];
                        if (item2 != null && this.IsMatch(item2.GetType()))
                        {
                            item2 = this.GetProxy(item2, parent);
                        }
                        if (proxyList[i] != item2) proxyList[i] = item2;
                    }
                }
                else
                {
                    proxyList.Clear();
                    for(int i =0; i<targetList.Count; i++)
                    {
                        object item2 = targetList[i];
                        if (item2 != null && this.IsMatch(item2.GetType()))
                        {
                            proxyList.Add(this.GetProxy(item2, parent));
                        }
                        else 
                        {
                            proxyList.Add(item2);
                        }
                    }
                }

                return proxyList;
            }
        }

        /// <summary>
        /// Value types, string and object are never proxied; any other type matches only if the
        /// generator can supply a proxy type for it.
        /// </summary>
        protected virtual bool IsMatch(Type memberType)
        {
            ProxyGenerator generator = ProxyGenerator.GetSingleton();
            if (memberType.IsValueType || memberType.Equals(typeof(string)) || memberType == typeof(object)) return false;
            return generator.GetProxyType(memberType) != null;
        }
        
        /// <summary>
        /// Prunes the caches in four steps under one lock: every parent link is cut, the walk from
        /// the root proxy rebuilds links and collects each collection it reaches, proxies left
        /// without a parent other than the root are closed, then closed proxies and unreached
        /// mirrors are evicted.
        /// </summary>
        public virtual void Clear()
        {
            lock (this.syncObject)
            {
                foreach (DictionaryEntry entry in this.hashTarget)
                {
                    // Every value in hashTarget was stored as an IProxyTargetProvider, so prov is
                    // not null here.
                    IProxyTargetProvider prov = entry.Value as IProxyTargetProvider;
                    ProxyInfo info = prov.ProxyContext as ProxyInfo;
                    if (info != null) info.ParentProxy = null;
                }

                ArrayList keepedObjList = new ArrayList();
                object proxy = this.GetProxy(this.RootTarget);
                RecursSetParent(proxy, null, keepedObjList);
                foreach (DictionaryEntry entry in this.hashTarget)
                {
                    IProxyTargetProvider prov = entry.Value as IProxyTargetProvider;
                    ProxyInfo info = prov.ProxyContext as ProxyInfo; 
                    
                    if (info == null)
                    {
                        prov.ProxyClosed = true;
                        continue;
                    }

                    // The walk gives the root proxy a null parent, so it is exempt; any other
                    // proxy still without a parent was not reached from the root.
                    if (info.ParentProxy == null && !object.ReferenceEquals(proxy, prov)) 
                    {
                        prov.ProxyClosed = true;
                    }
                }

                this.ClearClosedProxy();
                // Mirrors are matched by value, not by key, so a mirror survives only if the walk
                // reached it.
                this.ClearClosedArray(keepedObjList);
            }
        }

        /// <summary>
        /// Relinks parents from the root without collecting collections or closing anything.
        /// </summary>
        internal void RecursSetParent()
        {
            object proxy;
            lock (this.syncObject)
            {
                proxy = this.GetProxy(this.RootTarget);
                RecursSetParent(proxy, null, null);
            }
        }

        /// <summary>
        /// Starts a walk with an empty visited set.
        /// </summary>
        static void RecursSetParent(object proxy, IProxyTargetProvider parent, ArrayList keptArrayList)
        {
            RecursSetParent(proxy, parent, keptArrayList, new HashSet<object>());
        }

        /// <summary>
        /// Collections are transparent: each element is walked with the collection's parent, e.g.
        /// items of a root's list property get the root as parent. A proxy is visited once, so the
        /// first path to it sets its parent and cycles end; it then walks each property whose type
        /// is not a value type or string and itself has properties.
        /// </summary>
        private static void RecursSetParent(object proxy, IProxyTargetProvider parent, ArrayList keptArrayList, HashSet<object> visited)
        {
            ICollection col = proxy as ICollection;

            if (col != null)
            {
                // For Array
                if (proxy is Array && proxy.GetType().GetElementType().IsValueType) return;
                // Collections are not put in visited, so one reached twice is recorded twice; its
                // proxy elements then stop at the visited check.
                if (keptArrayList != null) keptArrayList.Add(proxy);
                foreach (object o in col) 
                    RecursSetParent(o, parent, keptArrayList, visited);
            }
            else
            {
                IProxyTargetProvider prov = proxy as IProxyTargetProvider;
                if (prov == null) return;
                ProxyInfo info = prov.ProxyContext as ProxyInfo;
                if (info == null) return;
                if (!visited.Add(proxy)) return;
                info.ParentProxy = parent;
                foreach (PropertyInfo pi in ReflectionCache.GetProperties(proxy.GetType()))
                {
                    if (pi.PropertyType.IsValueType || pi.PropertyType == typeof(string)) { }
                    else
                    {
                        PropertyInfo[] infos = ReflectionCache.GetProperties(pi.PropertyType);
                        if (infos.Length > 0)
                            RecursSetParent(pi.GetValue(proxy, null), prov, keptArrayList, visited);
                    }
                }
            }
        }

        /// <summary>
        /// Keys are gathered first and removed afterwards, because changing a Hashtable while
        /// enumerating it throws InvalidOperationException.
        /// </summary>
        void ClearClosedProxy()
        {
            ArrayList deprecated = new ArrayList();
            foreach (DictionaryEntry entry in this.hashTarget)
            {
                IProxyTargetProvider prov = entry.Value as IProxyTargetProvider;
                if (prov != null && prov.ProxyClosed)
                {
                    deprecated.Add(entry.Key);
                }
            }

            foreach (object o in deprecated) this.hashTarget.Remove(o);
        }

        /// <summary>
        /// Drops each hashArray entry whose mirror is not in keptArrayList; Contains compares with
        /// Equals.
        /// </summary>
        void ClearClosedArray(ArrayList keptArrayList)
        {
            
            ArrayList deprecated = new ArrayList();
            foreach (DictionaryEntry entry in this.hashArray)
            {
                IList list = entry.Value as IList;
                if (list != null && !keptArrayList.Contains(list))
                {
                    deprecated.Add(entry.Key);
                }
            }

            foreach (object o in deprecated) this.hashArray.Remove(o);
        }
    }
}
