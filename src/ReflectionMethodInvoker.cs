namespace Agilent.SS.Framework
{
    using System.Reflection;

    /// <summary>
    /// Invokes a method by reflection.
    /// </summary>
    internal class ReflectionMethodInvoker : InvokerBase
    {
        /// <summary>
        /// Method info.
        /// </summary>
        private MethodInfo method;

        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="method">Method.</param>
        public ReflectionMethodInvoker(MethodInfo method)
        {
            // Slow path that works for any signature, including static methods when target is
            // null.
            this.method = method;
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // Exceptions thrown by the method arrive wrapped in TargetInvocationException, unlike
            // the delegate-based invokers.
            return this.method.Invoke(target, args);
        }
    }
}
