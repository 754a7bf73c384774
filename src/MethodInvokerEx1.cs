namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with one parameter and return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="TResult">Type of return value.</typeparam>
    internal class MethodInvokerEx1<T, T0, TResult> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Func<T, T0, TResult> func;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvokerEx1(MethodInfo method)
        {
            // The method must be an instance method of T taking T0 and returning TResult exactly.
            this.func = (Func<T, T0, TResult>)Delegate.CreateDelegate(typeof(Func<T, T0, TResult>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args needs at least one element; later ones are ignored.
            return this.func.Invoke((T)target, (T0)args[0]);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="arg">Argument.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object arg)
        {
            // The result is boxed when TResult is a value type.
            return this.func.Invoke((T)target, (T0)arg);
        }
    }
}
