namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with one parameter, no return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    internal class MethodInvoker1<T, T0> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Action<T, T0> action;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvoker1(MethodInfo method)
        {
            // The method must be an instance method of T taking one T0 parameter.
            this.action = (Action<T, T0>)Delegate.CreateDelegate(typeof(Action<T, T0>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args must hold at least one element, or IndexOutOfRangeException is thrown; extra
            // elements are ignored.
            this.action.Invoke((T)target, (T0)args[0]);
            return null;
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="arg">Argument.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object arg)
        {
            // A null arg throws when T0 is a value type, because unboxing null fails.
            this.action.Invoke((T)target, (T0)arg);
            return null;
        }
    }
}
