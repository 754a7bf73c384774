namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with two parameters, no return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="T1">Type of second argument.</typeparam>
    internal class MethodInvoker2<T, T0, T1> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Action<T, T0, T1> action;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvoker2(MethodInfo method)
        {
            // The method must be an instance method of T with parameters exactly T0 and T1.
            this.action = (Action<T, T0, T1>)Delegate.CreateDelegate(typeof(Action<T, T0, T1>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args needs at least two elements, read in parameter order.
            this.action.Invoke((T)target, (T0)args[0], (T1)args[1]);
            return null;
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="arg0">Argument 0.</param>
        /// <param name="arg1">Argument 1.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object arg0, object arg1)
        {
            // Always returns null, since the method has no result.
            this.action.Invoke((T)target, (T0)arg0, (T1)arg1);
            return null;
        }
    }
}
