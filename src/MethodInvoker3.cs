namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with three parameters, no return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="T1">Type of second argument.</typeparam>
    /// <typeparam name="T2">Type of third argument.</typeparam>
    internal class MethodInvoker3<T, T0, T1, T2> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Action<T, T0, T1, T2> action;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvoker3(MethodInfo method)
        {
            // The method must be an instance method of T with parameters exactly T0, T1 and T2.
            this.action = (Action<T, T0, T1, T2>)Delegate.CreateDelegate(typeof(Action<T, T0, T1, T2>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args needs at least three elements; only the array form is overridden for this
            // arity.
            this.action.Invoke((T)target, (T0)args[0], (T1)args[1], (T2)args[2]);
            return null;
        }
    }
}
