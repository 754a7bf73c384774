/*
 * Keeps per-property ParameterState records for components that implement IProxyTargetProvider.
 * They are stored in the PropertyDictionary of the provider's ProxyInfo context and reached
 * through one shared Note instance. Any other component has no state, so lookups on it return null
 * or false.
 */
namespace Agilent.SS.Framework
{
    using Agilent.SS.Framework.DynamicProxy;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class Note
    {
        protected Note()
        {
        }

        public static Note Instance
        {
            get
            {
                return Singleton<Note>.Instance;
            }
        }

        /// <summary>
        /// The property name is only checked for null; the result depends on the component alone.
        /// </summary>
        public bool Contains(object component, string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            if (component is IProxyTargetProvider)
            {
                return true;
            }
            return false;
        }

        public ParameterState GetParameterState(object component, string propertyName)
        {
            IProxyTargetProvider provider = component as IProxyTargetProvider;
            if (provider == null)
            {
                return null;
            }
            ProxyInfo proxyContext = provider.ProxyContext as ProxyInfo;
            Dictionary<string, ParameterState> propertyDictionary = proxyContext.PropertyDictionary;
            ParameterState state;
            // States are created lazily on first request and stored, so later calls for the same
            // name return the same instance. A name with no matching property on the proxy
            // target's type throws ArgumentOutOfRangeException.
            if (!propertyDictionary.TryGetValue(propertyName, out state))
            {
                object proxyTarget = provider.GetProxyTarget();
                PropertyInfo property = ReflectionCache.GetProperty(proxyTarget.GetType(), propertyName);
                if (property == null)
                {
                    throw new ArgumentOutOfRangeException("propertyName");
                }
                state = new ParameterState(property);
                propertyDictionary[propertyName] = state;
            }
            return state;
        }

        internal Dictionary<string, ParameterState> GetParameterStateDictionary(object component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            Dictionary<string, ParameterState> dictionary = null;
            IProxyTargetProvider provider = component as IProxyTargetProvider;
            if (provider != null)
            {
                ProxyInfo proxyContext = provider.ProxyContext as ProxyInfo;
                // The live dictionary is returned, so changes callers make to it affect later
                // GetParameterState lookups. Non-providers give null.
                dictionary = proxyContext.PropertyDictionary;
            }
            return dictionary;
        }
    }
}
