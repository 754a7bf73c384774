/*
 * Converts between a double and its text with a "bit/s" unit through CdfData.Instance. Parsing and
 * formatting both receive the integer from a fresh T as an extra argument, and the non-generic
 * class fixes T to Integer<Digit.D0>.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Agilent.Cdf.Api;

namespace  Agilent.SS.Framework
{
    public class BitRateConverter<T> : BaseDoubleConverter where T : Integer, new()
    {
        [global::Agilent.Cdf.Api.UI.UnitList]
        enum Unit
        {
            [global::Agilent.Cdf.Api.UI.GuiName("bit/s")]//ie, bps
            Percent,
        }

        /// <summary>
        /// Holds the last double that ConvertTo formatted. ConvertFrom returns it when parsing
        /// fails, so bad input falls back to the value shown last, or to 0 before any ConvertTo.
        /// </summary>
        double validValue;

        override public object ConvertFrom(ITypeDescriptorContext context,
           CultureInfo culture, object value)
        {
            string sValue = value as string;
            double parsedValue;

            CdfData dataBase = CdfData.Instance;
            string valueString = sValue;
            bool convertResult;
            T digit = new T();

            convertResult = dataBase.SimpleStringToUnit<Unit>(valueString, digit.Value, out parsedValue);

            if (convertResult)
                return parsedValue;
            else
                return validValue;
        }

        override public object ConvertTo(ITypeDescriptorContext context,
               CultureInfo culture, object value, Type destinationType)
        {
            // Only doubles are formatted here, and any other value goes to the base converter.
            if ((value is double) && (value != null))
            {
                validValue = (double)value;
                CdfData dataBase = CdfData.Instance;
                T digit = new T();
                return dataBase.SimpleUnitToString<Unit>(validValue, digit.Value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class BitRateConverter : BitRateConverter<Integer<Digit.D0>>
    {
    }
}
