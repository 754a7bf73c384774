/*
 * Boolean type converter that shows booleans as On and Off and parses text back, with a shared
 * Instance for reuse.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Agilent.SS.Framework
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BoolOnOffDescConverter : BooleanConverter
    {
        public static readonly BoolOnOffDescConverter Instance = new BoolOnOffDescConverter();

        public BoolOnOffDescConverter()
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only bool-to-string is handled here; other values or target types go to
            // BooleanConverter.
            if ((value is bool) && (destinationType == typeof(string)))
            {
                if ((bool)value)
                {
                    return "On";
                }
                else
                {
                    return "Off";
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = value as string;
            if (str != null)
            {
                // Any string other than on in some letter case parses to false rather than
                // failing; e.g. "on" gives true, while "Off", "True" and "" give false.
                if (culture == null) culture = CultureInfo.InvariantCulture;

                if (str.ToUpper(culture) == "ON")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
