namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Converter class for read only property.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ReadOnlyConverter : TypeConverter
    {
        /// <summary>
        /// Shared instance.
        /// </summary>
        public static readonly ReadOnlyConverter Instance = new ReadOnlyConverter();

        /// <summary>
        /// Instance name.
        /// </summary>
        private string name;

        /// <summary>
        /// Initializes the <see cref="ReadOnlyConverter"/> class.
        /// </summary>
        public ReadOnlyConverter()
            : this("N/A")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyConverter"/> class.
        /// </summary>
        /// <param name="text">Text.</param>
        public ReadOnlyConverter(string text)
        {
            // A null display text is refused, so ConvertTo never returns null.
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            
            this.name = text;
        }

        /// <summary>
        /// Checks whether the converter can convert the specified object type to another type.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="sourceType">Source type.</param>
        /// <returns>True or false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Refusing every source type keeps property grids from editing the value.
            return false;
        }

        /// <summary>
        /// Checks whether the converter can convert the current object to a specified object type.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="destinationType">Destination type.</param>
        /// <returns>True or false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Any destination type is claimed, but ConvertTo always returns the fixed display
            // string whatever it is asked for.
            return true;
        }

        /// <summary>
        /// Converts current object to a specified object type.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="culture">CultureInfo.</param>
        /// <param name="value">Value.</param>
        /// <param name="destinationType">Destination type.</param>
        /// <returns>Value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // The value itself is never shown; the fixed text, "N/A" by default, appears in its
            // place.
            return this.name;
        }

        /// <summary>
        /// Converts an object type to current object type.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="culture">CultureInfo.</param>
        /// <param name="value">Value.</param>
        /// <returns>Value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return null;
        }
    }
}
