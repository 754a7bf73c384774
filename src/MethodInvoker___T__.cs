namespace Agilent.SS.Framework
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Invokes a method with no parameter, no return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    internal class MethodInvoker0<T> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Action<T> action;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvoker0(MethodInfo method)
        {
            // An open-instance delegate; the method must be an instance method of T taking no
            // arguments, or binding throws.
            this.action = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args is ignored, so any array, even null, is accepted.
            this.action.Invoke((T)target);
            return null;
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target)
        {
            // Always returns null, since the method has no result.
            this.action.Invoke((T)target);
            return null;
        }
    }

    /// <summary>
    /// Invokes a method with no parameter, but return value via a delegate with no reflection.
    /// </summary>
    /// <typeparam name="T">Type of target object.</typeparam>
    /// <typeparam name="TResult">Type of return value.</typeparam>
    internal class MethodInvokerEx0<T, TResult> : InvokerBase
    {
        /// <summary>
        /// Delegation instance.
        /// </summary>
        private Func<T, TResult> func;

        /// <summary>
        /// Initializes delegation.
        /// </summary>
        /// <param name="method">Method.</param>
        public MethodInvokerEx0(MethodInfo method)
        {
            // The method must return exactly TResult; a mismatch makes CreateDelegate throw here
            // rather than at call time.
            this.func = (Func<T, TResult>)Delegate.CreateDelegate(typeof(Func<T, TResult>), null, method);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target, object[] args)
        {
            // args is ignored; a value-type result is boxed.
            return this.func.Invoke((T)target);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <returns>Return value.</returns>
        public override object Invoke(object target)
        {
            return this.func.Invoke((T)target);
        }
    }
}
