/*
 * Formats doubles with a unit suffix chosen by magnitude and parses text back, accepting suffixed
 * numbers and expressions. ConvertTo picks the largest suffix not above the magnitude, widens
 * FixedPrecision by that suffix's power of ten and remembers the value. ConvertFrom tries a
 * suffix-aware decimal parse, then the shared Parser, and falls back to that remembered value.
 * Subclasses set Suffixes and FixedPrecision in their constructors.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Agilent.SS.Framework
{
    [Obfuscation(Exclude = true)]
    public class ClipDoubleConverter : DoubleConverter
    {
        /// <summary>
        /// Kept sorted by ascending Multiplier, which both the first-match search in ConvertFrom
        /// and the largest-fit search in ConvertTo rely on.
        /// </summary>
        private Suffix[] suffixes;
        public Suffix[] Suffixes
        {
            get { return this.suffixes; }
            set
            {
                // Null or empty assignments are ignored. The first suffix as listed, before
                // sorting, becomes the zero suffix.
                if (value != null && value.Length > 0)
                {
                    this.SuffixForZero = value[0];
                    this.suffixes = value.OrderBy(suffix => suffix.Multiplier).ToArray();
                }
            }
        }

        /// <summary>
        /// Without it zero would get the smallest multiplier, since no positive multiplier is at
        /// most 0.
        /// </summary>
        public Suffix SuffixForZero { get; set; }

        /// <summary>
        /// Decimals at base-unit resolution; any negative value gives unformatted invariant output.
        /// </summary>
        public int FixedPrecision { get; set; }

        public bool IntegerStyleFormatting { get; set; }

        public bool PostDecimalDigitGrouping { get; set; }

        /// <summary>
        /// Last double formatted by ConvertTo, returned by ConvertFrom when the input can't be
        /// parsed.
        /// </summary>
        private double validValue;

        public ClipDoubleConverter()
        {
            this.FixedPrecision = -1;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object ret = null;

            // A plain numeric parse is tried only when there are no suffixes; its exceptions are
            // swallowed so the later paths still run.
            if (suffixes == null || suffixes.Length == 0)
            {
                try
                {
                    ret = base.ConvertFrom(context, culture, value);
                }
                catch { }
            }

            var s = value as string;
            if (ret == null && s != null)
            {
                if (suffixes != null && suffixes.Length > 0)
                {
                    var options = RegexOptions.None;
                    // Try to find a match without restrictions and on case sensitive.
                    var suffix = suffixes.FirstOrDefault(x => Regex.IsMatch(s, x.Pattern, options));
                    if (suffix == null)
                    {
                        // Try to get a match on case insensitive.
                        options = RegexOptions.IgnoreCase;
                        suffix = suffixes.FirstOrDefault(x => Regex.IsMatch(s, x.Pattern, options));
                    }

                    if (suffix != null)
                    {
                        var match = Regex.Match(s, suffix.Pattern, options);
                        var index = s.LastIndexOf(match.Value, StringComparison.Ordinal);
                        // The number part is everything before the last occurrence of the matched
                        // text, plus that occurrence's first character.
                        var float_part = s.Substring(0, index + 1);
                        try
                        {
                            // A parse failure leaves ret null for the expression path below.
                            var num = decimal.Parse(float_part, NumberStyles.Number, NumberFormatInfo.InvariantInfo) * Convert.ToDecimal(suffix.Multiplier);
                            ret = Convert.ToDouble(num);
                        }
                        catch
                        {
                        }
                        // Rewrites the input as an expression with the same multiplier, so the
                        // Parser can evaluate a number part that isn't a plain decimal.
                        s = "1.0" + "*(" + float_part + ")*" + suffix.Multiplier.ToString(CultureInfo.InvariantCulture);
                    }
                }

                if (ret == null)
                {
                    try
                    {
                        var value2 = Singleton<Parser>.Instance.Compute(s);
                        if (value2 != null)
                            ret = Convert.ToDouble(value2, NumberFormatInfo.InvariantInfo);
                    }
                    catch
                    {
                    }
                }
            }

            if (ret == null)
                ret = validValue;

            return ret;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            object ret = value;
            // A double always becomes a string here, whatever destinationType is; other values go
            // to the base converter.
            if (value != null && value is double)
            {
                validValue = (double)value;
                if (this.Suffixes == null || this.Suffixes.Length == 0)
                {
                    ret = FormatValue(validValue, this.FixedPrecision, this.PostDecimalDigitGrouping);
                }
                else
                {
                    // Largest multiplier not above the magnitude: 2.5e6 among Hz to GHz gives MHz;
                    // smaller magnitudes fall back to the smallest suffix.
                    var suffix = this.Suffixes.LastOrDefault(item => Math.Abs(validValue) >= item.Multiplier);
                    if (suffix == null)
                    {
                        suffix = this.Suffixes.First();
                    }
                    if (validValue == 0 && this.SuffixForZero != null)
                    {
                        suffix = this.SuffixForZero;
                    }

                    #region Calc fixedPrecision
                    int fixedPrecision;
                    if (this.FixedPrecision < 0)
                    {
                        fixedPrecision = -1;
                    }
                    else
                    {
                        // Log10 is rounded to an integer. FixedPrecision 0 with MHz gives six
                        // decimals, keeping 1 Hz resolution.
                        var pow10 = Convert.ToInt32(Math.Log10(suffix.Multiplier));
                        fixedPrecision = this.FixedPrecision + pow10;
                        if (fixedPrecision < 0)
                        {
                            // A suffix finer than the resolution floors the value to
                            // FixedPrecision decimals instead, and validValue keeps the floored
                            // value: with 3 decimals and nV, 5e-9 shows as zero nV.
                            var tempPre = Math.Pow(10, this.FixedPrecision);
                            validValue = Math.Floor(validValue * tempPre) / tempPre;
                            fixedPrecision = 0;
                        }
                    }
                    #endregion

                    #region Format
                    var str = FormatValue(validValue / suffix.Multiplier, fixedPrecision, this.PostDecimalDigitGrouping);
                    ret = str + " " + suffix.Text;
                    #endregion
                }
            }
            else
            {
                ret = base.ConvertTo(context, culture, value, destinationType);
            }
            return ret;
        }

        static string FormatValue(double value, int fixedPrecision, bool postDecimalDigitGrouping)
        {
            string format;

            if (fixedPrecision < 0)
            {
                format = value.ToString(NumberFormatInfo.InvariantInfo);
            }
            else
            {
                if (postDecimalDigitGrouping)
                {
                    var sb = new StringBuilder("{0:0.");
                    // Spaces split the fraction into groups of three without a trailing separator:
                    // 7 digits gives 0.000 000 0.
                    for (int i = 0; i < fixedPrecision; i++)
                    {
                        sb.Append('0');
                        if ((i + 1) % 3 == 0 && i != fixedPrecision - 1)
                            sb.Append(' ');
                    }
                    sb.Append('}');
                    format = sb.ToString();
                }
                else
                {
                    format = "{0:0." + new string('0', fixedPrecision) + "}";
                }
            }
            return string.Format(NumberFormatInfo.InvariantInfo, format, value);
        }
    }
}
