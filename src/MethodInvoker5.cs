namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with five parameters, no return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="T0">Type of first argument.</typeparam>
    /// <typeparam name="T1">Type of second argument.</typeparam>
    /// <typeparam name="T2">Type of third argument.</typeparam>
    /// <typeparam name="T3">Type of fourth argument.</typeparam>
    /// <typeparam name="T4">Type of fifth argument.</typeparam>
    internal class MethodInvoker5<T, T0, T1, T2, T3, T4> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private MyAction<T, T0, T1, T2, T3, T4> action;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvoker5(MethodInfo method)
        {
            // MyAction supplies the target plus five parameters, and the method's parameters must
            // match T0 to T4 exactly.
            this.action = (MyAction<T, T0, T1, T2, T3, T4>)Delegate.CreateDelegate(typeof(MyAction<T, T0, T1, T2, T3, T4>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args needs at least five elements, read in parameter order.
            this.action.Invoke((T)target, (T0)args[0], (T1)args[1], (T2)args[2], (T3)args[3], (T4)args[4]);
            return null;
        }
    }
}
