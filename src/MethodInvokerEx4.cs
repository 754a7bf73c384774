namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with four parameters and return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="T1">Type of second argument.</typeparam>
    /// <typeparam name="T2">Type of third argument.</typeparam>
    /// <typeparam name="T3">Type of fourth argument.</typeparam>
    /// <typeparam name="TResult">Type of return value.</typeparam>
    internal class MethodInvokerEx4<T, T0, T1, T2, T3, TResult> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private MyFunc<T, T0, T1, T2, T3, TResult> func;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvokerEx4(MethodInfo method)
        {
            // MyFunc supplies the target plus four parameters and the result, and the method must
            // match them exactly.
            this.func = (MyFunc<T, T0, T1, T2, T3, TResult>)Delegate.CreateDelegate(typeof(MyFunc<T, T0, T1, T2, T3, TResult>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args needs at least four elements, read in parameter order.
            return this.func.Invoke((T)target, (T0)args[0], (T1)args[1], (T2)args[2], (T3)args[3]);
        }
    }
}
