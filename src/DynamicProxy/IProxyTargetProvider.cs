#region Using directives


#endregion

namespace Agilent.SS.Framework.DynamicProxy
{
    /// <summary>
    /// Provides the target and the interceptor for a dynamic proxy
    /// </summary>
    public interface IProxyTargetProvider
    {
        /// <summary>
        /// Returns a proxy target
        /// </summary>
        object GetProxyTarget();

        /// <summary>
        /// Returns an interceptor for the proxy target
        /// </summary>
        object GetInterceptor();

        /// <summary>
        /// Gets or sets whether or not the proxy is closed
        /// </summary>
        bool ProxyClosed { get; set; }

        /// <summary>
        /// Gets or sets the proxy context
        /// </summary>
        object ProxyContext { get; set; }
    }
}
