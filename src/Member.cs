namespace Agilent.SS.Framework
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Member utility class.
    /// </summary>
    public sealed class Member
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="Member"/> class from being created.
        /// </summary>
        private Member()
        {
        }

        /// <summary>
        /// Gets member method.
        /// </summary>
        /// <typeparam name="TMethod">Method name.</typeparam>
        /// <param name="methodExpression">Expression of method.</param>
        /// <returns>MethodInfo.</returns>
        public static MethodInfo Method<TMethod>(Expression<Action<TMethod>> methodExpression)
        {
            // The lambda body must be a direct method call, such as x => x.Run(); any other body
            // throws InvalidCastException.
            return ((MethodCallExpression)methodExpression.Body).Method;
        }

        /// <summary>
        /// Gets member method.
        /// </summary>
        /// <typeparam name="TMethod">Method name.</typeparam>
        /// <typeparam name="TArg">Argument type.</typeparam>
        /// <param name="methodExpression">Expression of method.</param>
        /// <returns>MethodInfo.</returns>
        public static MethodInfo Method<TMethod, TArg>(Expression<Action<TMethod, TArg>> methodExpression)
        {
            // Only the call's MethodInfo is taken; the arguments in the expression are never
            // evaluated.
            return ((MethodCallExpression)methodExpression.Body).Method;
        }

        /// <summary>
        /// Gets member method.
        /// </summary>
        /// <typeparam name="T">Class name.</typeparam>
        /// <typeparam name="TArg">Argument type.</typeparam>
        /// <typeparam name="TMethod">Method name.</typeparam>
        /// <param name="methodExpression">Expression of method.</param>
        /// <returns>MethodInfo.</returns>
        public static MethodInfo Method<T, TArg, TMethod>(Expression<Func<T, TArg, TMethod>> methodExpression)
        {
            // For generic methods the MethodInfo is the closed form used in the expression.
            return ((MethodCallExpression)methodExpression.Body).Method;
        }

        /// <summary>
        /// Gets member method.
        /// </summary>
        /// <typeparam name="T">Class name.</typeparam>
        /// <typeparam name="TMethod">Method name.</typeparam>
        /// <param name="methodExpression">Expression of method.</param>
        /// <returns>MethodInfo.</returns>
        public static MethodInfo Method<T, TMethod>(Expression<Func<T, TMethod>> methodExpression)
        {
            // Member access, such as x => x.Name, is not a method call and throws
            // InvalidCastException here.
            return ((MethodCallExpression)methodExpression.Body).Method;
        }

        /// <summary>
        /// Gets member method.
        /// </summary>
        /// <typeparam name="TMethod">Method name.</typeparam>
        /// <param name="methodExpression">Expression of method.</param>
        /// <returns>MethodInfo.</returns>
        public static MethodInfo Method<TMethod>(Expression<Func<TMethod>> methodExpression)
        {
            // Works for static calls, such as () => Foo.Bar(), and for calls on captured
            // instances.
            return ((MethodCallExpression)methodExpression.Body).Method;
        }

        /// <summary>
        /// Gets a property name.
        /// </summary>
        /// <typeparam name="TProperty">Class name.</typeparam>
        /// <param name="propertyExpression">Expression of property.</param>
        /// <returns>Property name.</returns>
        public static string PropertyName<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // The body must be a member access; a value-type property boxed to object yields a
            // conversion node and throws InvalidCastException.
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }

        /// <summary>
        /// Gets a property name.
        /// </summary>
        /// <typeparam name="T">Class name.</typeparam>
        /// <typeparam name="TProperty">Property name.</typeparam>
        /// <param name="propertyExpression">Expression of property.</param>
        /// <returns>Property name.</returns>
        public static string PropertyName<T, TProperty>(Expression<Func<T, TProperty>> propertyExpression)
        {
            // Fields are accepted as well as properties, since only the member name is read.
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }

        /// <summary>
        /// Gets PropertyInfo.
        /// </summary>
        /// <typeparam name="TProperty">Class name.</typeparam>
        /// <param name="propertyExpression">Expression of property.</param>
        /// <returns>PropertyInfo.</returns>
        public static PropertyInfo Property<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // Returns null when the member is a field rather than a property.
            return ((MemberExpression)propertyExpression.Body).Member as PropertyInfo;
        }
    }
}
