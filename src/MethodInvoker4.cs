namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with four parameters, no return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="T1">Type of second argument.</typeparam>
    /// <typeparam name="T2">Type of third argument.</typeparam>
    /// <typeparam name="T3">Type of fourth argument.</typeparam>
    internal class MethodInvoker4<T, T0, T1, T2, T3> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private MyAction<T, T0, T1, T2, T3> action;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvoker4(MethodInfo method)
        {
            // MyAction supplies the target plus four parameters, and the method's parameters must
            // match T0 to T3 exactly.
            this.action = (MyAction<T, T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(MyAction<T, T0, T1, T2, T3>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args needs at least four elements; a null for a value-type parameter throws on
            // unboxing.
            this.action.Invoke((T)target, (T0)args[0], (T1)args[1], (T2)args[2], (T3)args[3]);
            return null;
        }
    }
}
