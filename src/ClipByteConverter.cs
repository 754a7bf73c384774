namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Provides a type converter to convert 8 bit unsigned integer values to and from string representations.
    /// Clip by valid range.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public class ClipByteConverter : ByteConverter
    {
        /// <summary>
        /// Last value shown by ConvertTo, returned when input cannot be parsed.
        /// </summary>
        private byte validValue;

        /// <summary>
        /// Converts the given object to a 8 bit unsigned integer using current context.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Plain parsing goes first. If that fails, the text is evaluated as an expression by
            // the parser. Any other failure returns the last shown value rather than throwing.
            object ret = null;
            try
            {
                ret = base.ConvertFrom(context, culture, value);
            }
            catch
            {
            }

            if (ret == null)
            {
                try
                {
                    object v = Singleton<Parser>.Instance.Compute(value as string);
                    // Convert.ToByte throws outside 0–255, and the exception is swallowed, so
                    // out-of-range results fall back to the last shown value instead of being
                    // clipped.
                    if (v != null) ret = Convert.ToByte(v);
                }
                catch
                {
                }
            }

            if (ret == null) ret = this.validValue;

            return ret;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            try
            {
                // Throws for non-byte values; the catch then returns an empty string.
                if (value != null) this.validValue = (byte)value;

                return base.ConvertTo(context, culture, value, destinationType);
            }
            catch
            {
                return string.Empty;
            }
        }

    }
}
