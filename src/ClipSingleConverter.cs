/*
 * Float converter that falls back to the shared expression Parser for text the standard converter
 * rejects, and to the last formatted value when that also fails.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Agilent.SS.Framework
{
    [Obfuscation(Exclude = true)]
    public class ClipSingleConverter : SingleConverter
    {
        private float validValue;

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object ret = null;
            try
            {
                // Exceptions are swallowed so that expression input reaches the Parser.
                ret = base.ConvertFrom(context, culture, value);
            }
            catch { }
            if (ret == null)
            {
                try
                {
                    var value2 = Singleton<Parser>.Instance.Compute(value as string);
                    if (value2 != null)
                        ret = Convert.ToSingle(value2, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            // validValue is set only by ConvertTo, so it is 0 until a value has been formatted.
            if (ret == null)
                ret = validValue;

            return ret;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            try
            {
                // The unbox needs a boxed float; any exception here, including that cast failing,
                // yields an empty string.
                if (value != null)
                    validValue = (float)value;

                return base.ConvertTo(context, culture, value, destinationType);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
