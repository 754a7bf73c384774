namespace Agilent.SS.Framework
{
    using System;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Invokes a double property (fast for .NET 2.0 or later).
    /// </summary>
    /// <typeparam name="T">Type of target.</typeparam>
    internal class DoublePropertyInvoker<T> : PropertyInvoker<T, double>
    {
        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="propertyInfo"><see cref="PropertyInfo"/> instance.</param>
        public DoublePropertyInvoker(PropertyInfo propertyInfo)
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
            // Comparison is exact, so a value differing from the default by rounding noise still
            // counts as non-default.
            double actual = this.getDelegate((T)target);

            // ToString uses the current culture and default format, which may not round-trip
            // through StringToValue in another culture.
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
                // Bad, empty or null text is ignored and the property is left unchanged; the
                // current culture applies.
                this.setDelegate((T)target, double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, null));
            }
            catch
            {
            }
        }
    }
}
