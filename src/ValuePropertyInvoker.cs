/*
 * Sets a value-type property of T from text, choosing a parser by TProperty. Enums are parsed by
 * name, and a fixed set of numeric, bool, char and DateTime types use their own Parse methods.
 * Numeric parses pass a null format provider and so follow the current culture, while DateTime
 * uses the invariant culture. Reading, copying and NonDefault come unchanged from PropertyInvoker.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Invokes a value of property (fast for .NET 2.0 or later).
    /// </summary>
    /// <typeparam name="T">Type of target.</typeparam>
    /// <typeparam name="TProperty">Type of value.</typeparam>
    internal class ValuePropertyInvoker<T, TProperty> : PropertyInvoker<T, TProperty>
        where TProperty : struct
    {
        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="propertyInfo"><see cref="PropertyInfo"/> instance.</param>
        public ValuePropertyInvoker(PropertyInfo propertyInfo)
            : base(propertyInfo)
        {
        }

        /// <summary>
        /// Converts string to property value and set it.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="text">Text.</param>
        public override void StringToValue(object target, string text)
        {
            Type type = typeof(TProperty);

            if (type.IsEnum)
            {
                try
                {
                    // Parsing is case-sensitive and also accepts comma-separated flag names or a
                    // numeric string. For example, "3" sets the value 3 even if no member has that
                    // value.
                    var value = Enum.Parse(type, text, false);
                    if (value != null)
                    {
                        // Unboxes the parsed enum into TProperty before passing it to the setter.
                        this.setDelegate((T)target, (TProperty)value);
                    }
                }
                catch
                {
                }
            }
            else
            {
                // A type not listed below leaves the property unchanged.
                object value = default(TProperty);

                try
                {
                    if (type == typeof(double))
                    {
                        // Double allows exponents and thousands separators, so "1,234.5e2" under
                        // an English culture yields 123450.
                        value = double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, null);
                    }
                    else if (type == typeof(int))
                    {
                        // The Integer style allows only a sign and surrounding whitespace, so
                        // "1,000" or "1.0" throws and is ignored; the same holds for every integer
                        // type below.
                        value = int.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(bool))
                    {
                        // bool.Parse ignores case and surrounding whitespace, unlike the exact
                        // match in BooleanPropertyInvoker.
                        value = bool.Parse(text);
                    }
                    else if (type == typeof(long))
                    {
                        value = long.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(ulong))
                    {
                        value = ulong.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(uint))
                    {
                        value = uint.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(float))
                    {
                        // Float rejects thousands separators. Decimal's Number style accepts them
                        // but rejects exponents.
                        value = float.Parse(text, NumberStyles.Float, null);
                    }
                    else if (type == typeof(decimal))
                    {
                        value = decimal.Parse(text, NumberStyles.Number, null);
                    }
                    else if (type == typeof(byte))
                    {
                        value = byte.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(sbyte))
                    {
                        value = sbyte.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(short))
                    {
                        value = short.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(ushort))
                    {
                        value = ushort.Parse(text, NumberStyles.Integer, null);
                    }
                    else if (type == typeof(char))
                    {
                        // A char is given as its numeric code, so "65" gives 'A'. Only codes 0 to
                        // 255 fit, and "A" itself throws.
                        byte b = byte.Parse(text, NumberStyles.Integer, null);
                        value = (char)b;
                    }
                    else if (type ==  typeof(DateTime))
                    {
                        // The invariant culture reads numeric dates month first, regardless of the
                        // current culture.
                        value = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        return;
                    }

                    // Any exception from parsing, casting or a null setter is swallowed, leaving
                    // the property unchanged.
                    this.setDelegate((T)target, (TProperty)value);
                }
                catch
                {
                }
            }
        }
    }
}
