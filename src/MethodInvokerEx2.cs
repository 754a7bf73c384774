namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with two parameters and return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="T1">Type of second argument.</typeparam>
    /// <typeparam name="TResult">Type of return value.</typeparam>
    internal class MethodInvokerEx2<T, T0, T1, TResult> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Func<T, T0, T1, TResult> func;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvokerEx2(MethodInfo method)
        {
            // The method must be an instance method of T taking T0 and T1 and returning TResult.
            this.func = (Func<T, T0, T1, TResult>)Delegate.CreateDelegate(typeof(Func<T, T0, T1, TResult>), null, method);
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
            return this.func.Invoke((T)target, (T0)args[0], (T1)args[1]);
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
            // The result is boxed when TResult is a value type.
            return this.func.Invoke((T)target, (T0)arg0, (T1)arg1);
        }
    }
}
