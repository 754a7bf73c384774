/*
 * Converts strings to 32-bit signed integers through a chain of fallbacks. The standard
 * Int32Converter is tried first. Next comes the shared Parser's Compute result, clamped into the
 * int range. Last comes the most recent value this converter formatted. ConvertTo stores each
 * non-null value it formats in validValue, so a later entry that cannot be read gives back that
 * value instead of an error.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Provides a type converter to convert 32 bit signed integer values to and from string representations.
    /// Clip by valid range.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public class ClipInt32Converter : Int32Converter
    {
        /// <summary>
        /// Starts at zero and stays there until ConvertTo has run with a non-null value.
        /// </summary>
        private int validValue;
       
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object result = null;
            try
            {
                result = base.ConvertFrom(context, culture, value);
            }
            catch
            {
            }

            if (result == null) // if value is like 2.0MHz
            {
                object v = null;
                try
                {
                    v = Singleton<Parser>.Instance.Compute(value as string);
                }
                catch
                {
                }
                
                if (v != null)
				{
                    if (v is int) // if value is like 1MHz
                    {
                        result = v;
                    }
                    else if (v is long)
                    {
                        long num = (long)v;
                        // A long or double outside the int range is clamped rather than rejected:
                        // for example 3000000000 becomes Int32.MaxValue (2147483647), and
                        // -3000000000 becomes Int32.MinValue.
                        if (num > Int32.MaxValue) result = Int32.MaxValue;
                        else if (num < Int32.MinValue) result = Int32.MinValue;
                        else result = Convert.ToInt32(num);
                    }
                    else if (v is double)
                    {
                        double num = (double)v;
                        if (num > Int32.MaxValue) result = Int32.MaxValue;
                        else if (num < Int32.MinValue) result = Int32.MinValue;
                        else result = Convert.ToInt32(num);
                    }
                } 
            }

            // Reached when Compute threw, returned null, or returned a type other than int, long
            // or double.
            if(result == null) result = this.validValue;

            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            try
            {
                if (value != null) this.validValue = (int)value;

                return base.ConvertTo(context, culture, value, destinationType);
            }
            catch
            {
                // A value that is not an int, or that the base cannot format, shows as an empty
                // string instead of throwing; validValue then keeps its previous value.
                return string.Empty;
            }
        }
    }
}
