// Stand-in for outside code (the host framework's GUI side): a GUI session with its status
// system, and the numeric parameter that shows a quantity as text in its unit (SI prefix, fixed
// digits) and reads such text back. Written from this library's calls (CdfData.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
    /// <summary>Collects the errors of a GUI session.</summary>
    public class GuiStatusSystem
    {
        private readonly List<string> errors = new List<string>();

        public IList<string> Errors
        {
            get { return errors; }
        }

        internal void Report(string message)
        {
            errors.Add(message);
        }
    }

    public class GuiSessionId : SessionId
    {
        public GuiSessionId(string name, GuiStatusSystem statusSystem)
            : base(name)
        {
            StatusSystem = statusSystem;
        }

        public GuiStatusSystem StatusSystem { get; private set; }
    }

    /// <summary>A request run by <see cref="GuiActions.Execute"/>.</summary>
    public abstract class GuiRequest
    {
        internal abstract void Run();
    }

    /// <summary>Reads the element's value into Response.</summary>
    public class ValueResponseRequest : GuiRequest
    {
        private readonly DoubleDataElement element;

        internal ValueResponseRequest(DoubleDataElement element)
        {
            this.element = element;
        }

        public object Response { get; private set; }

        internal override void Run()
        {
            Response = AccessorHelper.GetValue(element);
        }
    }

    /// <summary>Parses text into the element's value.</summary>
    public class ValueSetRequest : GuiRequest
    {
        private readonly NumericParameter parameter;
        private readonly string text;

        internal ValueSetRequest(NumericParameter parameter, string text)
        {
            this.parameter = parameter;
            this.text = text;
        }

        internal override void Run()
        {
            AccessorHelper.SetValue(parameter.Element, parameter.Parse(text));
        }
    }

    public static class GuiActions
    {
        /// <summary>
        /// Runs the requests in order; the first one that fails is reported to the session's
        /// status system and false is returned.
        /// </summary>
        public static bool Execute(this QueryUIAction action, GuiSessionId session, params GuiRequest[] requests)
        {
            foreach (GuiRequest request in requests)
            {
                try
                {
                    request.Run();
                }
                catch (FormatException ex)
                {
                    if (session != null && session.StatusSystem != null)
                        session.StatusSystem.Report(ex.Message);
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Shows a DoubleDataElement as "&lt;number&gt; &lt;prefix&gt;&lt;unit&gt;" with the element's fixed
    /// digits, e.g. "1.500 MHz", and reads text in the same form ("10kHz", "5µs", "-10dBm").
    /// </summary>
    public class NumericParameter
    {
        private static readonly string[] Prefixes = { "a", "f", "p", "n", "µ", "m", "", "k", "M", "G", "T", "P", "E" };

        public NumericParameter(DoubleDataElement element, GuiSessionId session)
        {
            Element = element;
            Session = session;
        }

        internal DoubleDataElement Element { get; private set; }

        public GuiSessionId Session { get; private set; }

        /// <summary>A value that is whole in the shown unit is written without decimals.</summary>
        public bool IntegerStyleFormatting { get; set; }

        /// <summary>Digits after the decimal point are grouped by three with spaces.</summary>
        public bool PostDecimalDigitGrouping { get; set; }

        public ValueResponseRequest CreateValueResponseRequest()
        {
            return new ValueResponseRequest(Element);
        }

        public ValueSetRequest CreateValueSetRequest(string text, bool userInput)
        {
            return new ValueSetRequest(this, text);
        }

        public string FormatResponse(ValueResponseRequest request)
        {
            double value = Convert.ToDouble(request.Response, CultureInfo.InvariantCulture);
            FieldInfo unit = UnitField();
            string unitName = unit == null ? string.Empty : GuiName(unit);
            int digits = Element.Accuracy == null ? 0 : Element.Accuracy.FixedDigits;
            QuantityDataElement quantity = Element as QuantityDataElement;
            if (quantity != null && unit != null)
                value = quantity.ConvertTo(value, (Enum)unit.GetValue(null));

            int exponent = 0;
            if (unit != null && PrefixAllowed(unit) && value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3) * 3;
                exponent = Math.Max(-18, Math.Min(18, exponent));
                // Rounding may carry into the next prefix, e.g. 999.9996 kHz with 3 digits.
                if (Math.Abs(Math.Round(value / Math.Pow(10, exponent), digits)) >= 1000 && exponent < 18)
                    exponent += 3;
            }
            double mantissa = Math.Round(value / Math.Pow(10, exponent), digits);
            bool whole = IntegerStyleFormatting && mantissa == Math.Floor(mantissa);
            string number = mantissa.ToString("F" + (whole ? 0 : digits), CultureInfo.InvariantCulture);
            if (PostDecimalDigitGrouping && number.Contains("."))
            {
                int point = number.IndexOf('.');
                var grouped = new StringBuilder(number.Substring(0, point + 1));
                for (int i = point + 1; i < number.Length; i++)
                {
                    if (i > point + 1 && (i - point - 1) % 3 == 0)
                        grouped.Append(' ');
                    grouped.Append(number[i]);
                }
                number = grouped.ToString();
            }
            string prefix = Prefixes[exponent / 3 + 6];
            return unitName.Length == 0 && prefix.Length == 0 ? number : number + " " + prefix + unitName;
        }

        /// <summary>A number with an optional SI prefix (case sensitive) and unit name.</summary>
        internal double Parse(string text)
        {
            string s = (text ?? string.Empty).Trim();
            int end = 0;
            while (end < s.Length && "+-.0123456789".IndexOf(s[end]) >= 0)
                end++;
            // An exponent: E or e followed by a digit or a sign and a digit.
            if (end < s.Length - 1 && (s[end] == 'e' || s[end] == 'E'))
            {
                int k = end + 1;
                if (s[k] == '+' || s[k] == '-') k++;
                if (k < s.Length && char.IsDigit(s[k]))
                {
                    while (k < s.Length && char.IsDigit(s[k])) k++;
                    end = k;
                }
            }
            double number;
            if (!double.TryParse(s.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                throw new FormatException("Invalid number: " + text);
            string suffix = s.Substring(end).Trim();
            if (suffix.Length == 0)
                return number;

            Type unitType = UnitField() == null ? null : UnitField().DeclaringType;
            if (unitType != null)
            {
                foreach (FieldInfo field in UnitFields(unitType))
                {
                    string name = GuiName(field);
                    if (!suffix.EndsWith(name, StringComparison.Ordinal))
                        continue;
                    string prefix = suffix.Substring(0, suffix.Length - name.Length).Trim();
                    if (prefix == "u") prefix = "µ";
                    int index = Array.IndexOf(Prefixes, prefix);
                    if (index < 0 || (prefix.Length > 0 && !PrefixAllowed(field)))
                        continue;
                    double value = number * Math.Pow(10, (index - 6) * 3);
                    QuantityDataElement quantity = Element as QuantityDataElement;
                    return quantity == null ? value : quantity.ConvertFrom(value, (Enum)field.GetValue(null));
                }
            }
            throw new FormatException("Invalid unit: " + text);
        }

        /// <summary>The default unit's enum field, or null for a plain number.</summary>
        private FieldInfo UnitField()
        {
            QuantityDataElement quantity = Element as QuantityDataElement;
            if (quantity == null || quantity.DefaultUnit == null)
                return null;
            Enum unit = quantity.DefaultUnit;
            return unit.GetType().GetField(unit.ToString(), BindingFlags.Public | BindingFlags.Static);
        }

        private static IEnumerable<FieldInfo> UnitFields(Type unitType)
        {
            // Longer names first, so "dBm" is tried before "dB".
            return unitType.GetFields(BindingFlags.Public | BindingFlags.Static).OrderByDescending(f => GuiName(f).Length);
        }

        private static string GuiName(FieldInfo field)
        {
            GuiNameAttribute name = (GuiNameAttribute)Attribute.GetCustomAttribute(field, typeof(GuiNameAttribute));
            return name == null ? field.Name : name.LongForm;
        }

        private static bool PrefixAllowed(FieldInfo field)
        {
            return !field.IsDefined(typeof(PrefixNotAllowedAttribute), false);
        }
    }
}
