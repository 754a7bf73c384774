using System;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Provides extension methods for <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <typeparam name="T">An object that specifies the type of service object to get.</typeparam>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>
        /// A service object of type <typeparamref name="T"/>.
        /// -or-
        /// null if there is no service object of type <typeparamref name="T"/>.
        /// </returns>
        public static T Request<T>(this IServiceProvider serviceProvider) where T : class
        {
            // Returns null, not an exception, when the service is missing or has another type.
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
            return serviceProvider.GetService(typeof(T)) as T;
        }
    }
}
