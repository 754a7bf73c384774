namespace Agilent.SS.Framework
{
    using System;
    using System.CodeDom;
    using System.ComponentModel;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Invokes a property (fast for .NET 2.0 or later).
    /// </summary>
    /// <typeparam name="T">Type of target whose property is invoked.</typeparam>
    /// <typeparam name="TProperty">Type of value to be set/get.</typeparam>
    internal class PropertyInvoker<T, TProperty> : PropertyInvoker
    {
        /// <summary>
        /// Action delegate.
        /// </summary>
        /// <param name="target">Target instance.</param>
        /// <param name="value">Value.</param>
        internal delegate void ActionDelegate(T target, TProperty value);

        /// <summary>
        /// Func delegate.
        /// </summary>
        /// <param name="target">Target instance.</param>
        /// <returns>Value.</returns>
        internal delegate TProperty FuncDelegate(T target);

        /// <summary>
        /// Function delegate to get.
        /// </summary>
        protected FuncDelegate getDelegate;

        /// <summary>
        /// Action delegate to set.
        /// </summary>
        protected ActionDelegate setDelegate;

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public TProperty DefaultValue { get; set; }

        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="propertyInfo"><see cref="PropertyInfo"/> instance.</param>
        public PropertyInvoker(PropertyInfo propertyInfo)
        {
            // Both accessors are looked up with nonPublic true, so private getters and setters are
            // bound too; a missing accessor leaves its delegate null.
            MethodInfo method;

            method = propertyInfo.GetGetMethod(true);
            if (method != null)
            {
                // An open-instance delegate with a null target takes the object as its first
                // argument, so one invoker serves every instance of T.
                this.getDelegate = Delegate.CreateDelegate(typeof(FuncDelegate), null, method) as FuncDelegate;
            }

            // A read-only property leaves setDelegate null, so SetValue, GetAndSet and
            // StringToValue then fail with a NullReferenceException.
            method = propertyInfo.GetSetMethod(true);
            if (method != null)
            {
                // The bind only succeeds when T is the declaring type and TProperty matches the
                // property type exactly; otherwise CreateDelegate throws.
                this.setDelegate = Delegate.CreateDelegate(typeof(ActionDelegate), null, method) as ActionDelegate;
            }
        }

        /// <summary>
        /// Invokes a setter.
        /// </summary>
        /// <param name="target">Target instance.</param>
        /// <param name="value">Value.</param>
        public override void SetValue(object target, object value)
        {
            // The casts throw InvalidCastException on a wrong target type, and unboxing null to a
            // value-type TProperty throws as well.
            this.setDelegate((T)target, (TProperty)value);
        }

        /// <summary>
        /// Invokes a getter.
        /// </summary>
        /// <param name="target">Target instance.</param>
        /// <returns>A value.</returns>
        public override object GetValue(object target)
        {
            // Value-type results are boxed here on every call.
            return this.getDelegate((T)target);
        }

        /// <summary>
        /// Copies a value to another object.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        public override void GetAndSet(object source, object target)
        {
            // The value is read from source before it is written to target, so source and target
            // may be the same object.
            this.setDelegate((T)target, this.getDelegate((T)source));
        }

        /// <summary>
        /// Initializes.
        /// </summary>
        /// <param name="defaultValue">Default value.</param>
        public override void Initialize(object defaultValue)
        {
            // A null default only casts when TProperty is a reference or nullable type.
            this.DefaultValue = (TProperty)defaultValue;
        }

        /// <summary>
        /// Returns the value as text, or null when it equals the default value.
        /// </summary>
        public override string NonDefault(object target)
        {
            TProperty actual = this.getDelegate((T)target);
            return System.Collections.Generic.EqualityComparer<TProperty>.Default.Equals(actual, this.DefaultValue) ? null : actual?.ToString();
        }

        /// <summary>
        /// Converts property value to string.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <returns>String.</returns>
        public override string ValueToString(object target)
        {
            // A null reference-type value yields an empty string, and ToString uses the current
            // culture.
            TProperty value = this.getDelegate((T)target);
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Converts string to property value and set it.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="text">Text.</param>
        public override void StringToValue(object target, string text)
        {
            // The base invoker has no text parser; subclasses for concrete value types override
            // this.
            throw new NotSupportedException();
        }
    }
}
