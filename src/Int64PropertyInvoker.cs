namespace Agilent.SS.Framework
{
    using System;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Invokes a Int64 property (fast for .NET 2.0 or later).
    /// </summary>
    /// <typeparam name="T">Type of target.</typeparam>
    internal class Int64PropertyInvoker<T> : PropertyInvoker<T, long>
    {
        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="propertyInfo"><see cref="PropertyInfo"/> instance.</param>
        public Int64PropertyInvoker(PropertyInfo propertyInfo)
            : base(propertyInfo)
        {
        }

        /// <summary>
        /// Gets a text value of non-default value if this property has a value different from its default value.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <returns>Text if this property has a value different from its default value. null if default value.</returns>
        public override string NonDefault(object target)
        {
            // Returns null when the value equals DefaultValue, otherwise the value as text.
            long actual = this.getDelegate((T)target);

            // Formatting uses the current culture.
            return actual == this.DefaultValue ? null : actual.ToString();
        }

        /// <summary>
        /// Converts property value to string.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <returns>String.</returns>
        public override string ValueToString(object target)
        {
            return this.getDelegate((T)target).ToString();
        }

        /// <summary>
        /// Converts string to property value and set it.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="text">Text.</param>
        public override void StringToValue(object target, string text)
        {
            try
            {
                // Out-of-range, malformed or null text is swallowed and leaves the property
                // unchanged.
                this.setDelegate((T)target, long.Parse(text, NumberStyles.Integer, null));
            }
            catch
            {
            }
        }
    }
}
