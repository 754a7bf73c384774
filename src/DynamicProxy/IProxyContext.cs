/*
 * Lets code walk from a proxy to its parent proxy through a ProxyInfo context, which also carries
 * a PropertyInfo, a name-to-ParameterState map and a component map. GetParentProxy returns null
 * when the proxy is null, when its context is not a ProxyInfo, or when no parent was set.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Agilent.SS.Framework.DynamicProxy
{
    public static class ProxyTargetProviderExtensions
    {
        public static IProxyTargetProvider GetParentProxy(this IProxyTargetProvider proxy)
        {
            IProxyTargetProvider parentProxy = null;
            if (proxy != null)
            {
                // The `as` cast turns a context of any other type into null instead of throwing.
                ProxyInfo proxyInfo = proxy.ProxyContext as ProxyInfo;
                if (proxyInfo != null)
                {
                    parentProxy = proxyInfo.ParentProxy;
                }
            }
            return parentProxy;
        }
    }

    [Obfuscation(Exclude = true)]
    public class ProxyInfo
    {
        public IProxyTargetProvider ParentProxy { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
        /// <summary>
        /// Created in the constructor and privately settable, so it is never null;
        /// ComponentDictionary, by contrast, stays null until assigned.
        /// </summary>
        public Dictionary<string, ParameterState> PropertyDictionary { get; private set; }

        public ProxyInfo()
        {
            this.PropertyDictionary = new Dictionary<string, ParameterState>();
        }

        public Dictionary<string, object> ComponentDictionary { get; set; }
    }
}
