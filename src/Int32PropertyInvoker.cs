namespace Agilent.SS.Framework
{
    using System;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Invokes a int property (fast for .NET 2.0 or later).
    /// </summary>
    /// <typeparam name="T">Type of target.</typeparam>
    internal class Int32PropertyInvoker<T> : PropertyInvoker<T, int>
    {
        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="propertyInfo"><see cref="PropertyInfo"/> instance.</param>
        public Int32PropertyInvoker(PropertyInfo propertyInfo)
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
            // A non-default value returns its text; equal to DefaultValue returns null.
            int actual = this.getDelegate((T)target);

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
                // Overflow, bad format and null text are all swallowed and leave the property
                // unchanged.
                this.setDelegate((T)target, int.Parse(text, NumberStyles.Integer, null));
            }
            catch
            {
            }
        }
    }
}
