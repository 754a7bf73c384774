// Stand-in for outside code (the host's SCPI engine): SCPI parameters. Each one parses its
// argument text into its data element and formats the element as a response. Written from this
// library's calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>Value of the optional MINimum|MAXimum|DEFault argument of a query.</summary>
    public enum QueryParameterValue
    {
        Actual = 0,
        Current = 0,
        Now = 0,
        [ScpiName("DEFault")]
        Default = 0,
        [ScpiName("MINimum")]
        Minimum = 1,
        [ScpiName("MAXimum")]
        Maximum = 2,
        Max = 2,
    }

    public enum NondecimalBase
    {
        Hex = 16,
        Hexadecimal = 16,
        Binary = 2,
        Octal = 8,
    }

    /// <summary>The session of the request, as an element of a plain-delegate action.</summary>
    public class SessionIdDataElement : DataElement
    {
        public static readonly SessionIdDataElement Instance = new SessionIdDataElement();

        private SessionIdDataElement()
            : base(null)
        {
        }
    }

    public abstract class ScpiParameter
    {
        private readonly DataElement element;

        protected ScpiParameter(DataElement element)
        {
            this.element = element;
        }

        public virtual DataElement DataElement
        {
            get { return element; }
        }

        /// <summary>An optional argument may be left out; its element then returns to its initial value.</summary>
        public bool IsOptional { get; set; }

        /// <summary>Kept for compatibility; the stand-in always separates query arguments with a space.</summary>
        public void SetUseNoncompliantQueryFormatSeparator(bool value)
        {
            UseNoncompliantQueryFormatSeparator = value;
        }

        internal bool UseNoncompliantQueryFormatSeparator { get; private set; }

        /// <summary>Parses one argument into the element; throws InstrumentException on bad data.</summary>
        internal abstract void Parse(string text);

        internal abstract string Format();

        internal virtual void ResetToInitial()
        {
            if (DataElement != null)
                DataElement.Reset();
        }

        /// <summary>The parameter the engine uses for an element of a given kind.</summary>
        internal static ScpiParameter For(DataElement element)
        {
            if (element is IntDataElement)
                return new ScpiNumericParameter<int>((IntDataElement)element);
            if (element is DoubleDataElement)
                return new ScpiNumericParameter<double>((DoubleDataElement)element);
            if (element is StringDataElement)
                return new StringParameter((StringDataElement)element);
            if (element is BooleanDataElement)
                return new BooleanParameter((BooleanDataElement)element);
            if (element is EnumDataElement)
                return new EnumParameter((EnumDataElement)element);
            if (element is NondecimalDataElement)
                return new NondecimalParameter((NondecimalDataElement)element, NondecimalBase.Hex);
            if (element is ListDataElement)
                return new BlockParameter((ListDataElement)element);
            throw new NotSupportedException("No SCPI parameter for " + element);
        }

        internal static InstrumentException Error(ScpiStatusNumber number, string detail)
        {
            return new InstrumentException(number, StatusSystem.GetText(number) + (detail == null ? "" : "; " + detail));
        }
    }

    /// <summary>A decimal number (NR1/NR3); also accepts #H, #Q and #B numbers.</summary>
    public class DecimalNumericParameter : ScpiParameter
    {
        protected DecimalNumericParameter(DataElement element)
            : base(element)
        {
        }

        /// <summary>Writes "+" in front of positive numbers.</summary>
        public bool AlwaysAddSignPrefix { get; set; }

        /// <summary>Accepts DEFault (the initial value) as a value.</summary>
        public bool DefaultEnabled { get; set; }

        internal NumericConstraint MinConstraint
        {
            get
            {
                IntDataElement i = DataElement as IntDataElement;
                return i != null ? i.MinConstraint : ((DoubleDataElement)DataElement).MinConstraint;
            }
        }

        internal NumericConstraint MaxConstraint
        {
            get
            {
                IntDataElement i = DataElement as IntDataElement;
                return i != null ? i.MaxConstraint : ((DoubleDataElement)DataElement).MaxConstraint;
            }
        }

        internal override void Parse(string text)
        {
            double value;
            string upper = text.ToUpperInvariant();
            if (upper == "MIN" || upper == "MINIMUM")
                value = RequireLimit(MinConstraint, NumericConstraint.Min);
            else if (upper == "MAX" || upper == "MAXIMUM")
                value = RequireLimit(MaxConstraint, NumericConstraint.Max);
            else if ((upper == "DEF" || upper == "DEFAULT") && DefaultEnabled)
                value = Convert.ToDouble(DataElement.InitialValue, CultureInfo.InvariantCulture);
            else
                value = ScpiSyntax.ParseNumber(text, DataElement as QuantityDataElement);
            if (value < MinConstraint.Value || value > MaxConstraint.Value)
                throw Error(ScpiStatusNumber.SETTING_OUT_OF_RANGE, text);
            if (DataElement is IntDataElement)
                AccessorHelper.SetValue(DataElement, (int)Math.Round(value, MidpointRounding.AwayFromZero));
            else
                AccessorHelper.SetValue(DataElement, value);
        }

        private static double RequireLimit(NumericConstraint limit, NumericConstraint unbounded)
        {
            if (limit == unbounded)
                throw Error(ScpiStatusNumber.IllegalParameterValue, "no limit");
            return limit.Value;
        }

        internal override string Format()
        {
            object value = AccessorHelper.GetValue(DataElement);
            string text = value is int
                ? ((int)value).ToString(CultureInfo.InvariantCulture)
                : ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (AlwaysAddSignPrefix && !text.StartsWith("-", StringComparison.Ordinal))
                text = "+" + text;
            return text;
        }
    }

    public class ScpiNumericParameter : DecimalNumericParameter
    {
        public ScpiNumericParameter(IScpiDouble element)
            : base((DataElement)element)
        {
        }
    }

    /// <summary>A number held in an IntDataElement (T = int) or a DoubleDataElement (T = double).</summary>
    public class ScpiNumericParameter<T> : DecimalNumericParameter
    {
        public ScpiNumericParameter(IScpiSetting element)
            : base((DataElement)element)
        {
        }

        /// <summary>
        /// A query answering the element, with an optional MINimum|MAXimum|DEFault argument that
        /// answers the limits or the initial value instead.
        /// </summary>
        public ScpiQuery CreateMinMaxQuery()
        {
            EnumParameter which = new EnumParameter(new EnumDataElement(QueryParameterValue.Actual)) { IsOptional = true };
            QueryUIAction action = new QueryUIAction((data, session) =>
            {
                QueryParameterValue value = (QueryParameterValue)AccessorHelper.GetValue(which.DataElement);
                if (value == QueryParameterValue.Maximum)
                    AccessorHelper.SetValue(DataElement, MaxConstraint.Value);
                else if (value == QueryParameterValue.Minimum)
                    AccessorHelper.SetValue(DataElement, MinConstraint.Value);
            });
            return new ScpiQuery(new ScpiParameter[] { which }, action, this);
        }
    }

    /// <summary>A keyword naming an enum value: its ScpiName (short or long form) or its name.</summary>
    public class EnumParameter : ScpiParameter
    {
        public EnumParameter(EnumDataElement element)
            : base(element)
        {
        }

        internal override void Parse(string text)
        {
            Type type = ((EnumDataElement)DataElement).EnumType;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                ScpiNameAttribute name = (ScpiNameAttribute)Attribute.GetCustomAttribute(field, typeof(ScpiNameAttribute));
                bool match = name != null
                    ? string.Equals(text, name.ShortForm, StringComparison.OrdinalIgnoreCase) || string.Equals(text, name.LongForm, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(text, field.Name, StringComparison.OrdinalIgnoreCase);
                if (match)
                {
                    AccessorHelper.SetValue(DataElement, field.GetValue(null));
                    return;
                }
            }
            throw Error(ScpiStatusNumber.IllegalParameterValue, text);
        }

        internal override string Format()
        {
            Enum value = (Enum)AccessorHelper.GetValue(DataElement);
            FieldInfo field = value.GetType().GetField(value.ToString());
            ScpiNameAttribute name = field == null ? null : (ScpiNameAttribute)Attribute.GetCustomAttribute(field, typeof(ScpiNameAttribute));
            return name != null ? name.ShortForm : value.ToString().ToUpperInvariant();
        }
    }

    public class ScpiEnumParameter<TEnum> : EnumParameter
    {
        public ScpiEnumParameter(EnumDataElement element)
            : base(element)
        {
        }
    }

    /// <summary>A number written in a non-decimal base (#H1F, #B101, #Q17); a decimal number is accepted too.</summary>
    public class NondecimalParameter : ScpiParameter
    {
        private readonly NondecimalBase numberBase;

        public NondecimalParameter(NondecimalDataElement element, NondecimalBase numberBase)
            : base(element)
        {
            this.numberBase = numberBase;
        }

        internal override void Parse(string text)
        {
            NondecimalDataElement element = (NondecimalDataElement)DataElement;
            if (element.ElementType == typeof(byte))
            {
                if (!text.StartsWith("#H", StringComparison.OrdinalIgnoreCase) || text.Length % 2 != 0)
                    throw Error(ScpiStatusNumber.DataTypeError, text);
                byte[] bytes = new byte[(text.Length - 2) / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = byte.Parse(text.Substring(2 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                AccessorHelper.SetValue(element, new NondecimalValue(bytes));
                return;
            }
            ulong bits = ScpiSyntax.ParseWhole(text);
            AccessorHelper.SetValue(element, element.ElementType == typeof(ulong) ? new NondecimalValue(bits) : new NondecimalValue(unchecked((long)bits)));
        }

        internal override string Format()
        {
            NondecimalValue value = (NondecimalValue)AccessorHelper.GetValue(DataElement);
            byte[] bytes = value.ToArray();
            object number = value.ToValueType();
            ulong bits = number is long ? unchecked((ulong)(long)number) : number is ulong ? (ulong)number : 0;
            switch (numberBase)
            {
                case NondecimalBase.Binary:
                    return "#B" + Convert.ToString(unchecked((long)bits), 2);
                case NondecimalBase.Octal:
                    return "#Q" + Convert.ToString(unchecked((long)bits), 8);
                default:
                    return number is byte[] ? "#H" + BitConverter.ToString(bytes).Replace("-", "") : "#H" + bits.ToString("X", CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>A quoted string ("text" or 'text', doubled quotes inside); answered in double quotes.</summary>
    public class StringParameter : ScpiParameter
    {
        public StringParameter(StringDataElement element)
            : base(element)
        {
        }

        internal override void Parse(string text)
        {
            if (text.Length < 2 || (text[0] != '"' && text[0] != '\'') || text[text.Length - 1] != text[0])
                throw Error(ScpiStatusNumber.InvalidStringData, text);
            string quote = text.Substring(0, 1);
            string value = text.Substring(1, text.Length - 2).Replace(quote + quote, quote);
            StringDataElement element = (StringDataElement)DataElement;
            if (value.Length < element.MinLength || value.Length > element.MaxLength)
                throw Error(ScpiStatusNumber.SETTING_OUT_OF_RANGE, "string length");
            AccessorHelper.SetValue(element, value);
        }

        internal override string Format()
        {
            return "\"" + ((string)AccessorHelper.GetValue(DataElement)).Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>ON|OFF|1|0; answered 1 or 0.</summary>
    public class BooleanParameter : ScpiParameter
    {
        public BooleanParameter(BooleanDataElement element)
            : base(element)
        {
        }

        internal override void Parse(string text)
        {
            bool value;
            if (string.Equals(text, "ON", StringComparison.OrdinalIgnoreCase))
                value = true;
            else if (string.Equals(text, "OFF", StringComparison.OrdinalIgnoreCase))
                value = false;
            else
                value = Math.Round(ScpiSyntax.ParseNumber(text, null)) != 0;
            AccessorHelper.SetValue(DataElement, value);
        }

        internal override string Format()
        {
            return (bool)AccessorHelper.GetValue(DataElement) ? "1" : "0";
        }
    }

    /// <summary>An array of bytes as a definite-length block #&lt;n&gt;&lt;length&gt;&lt;bytes&gt; (or #0 to the end).</summary>
    public class BlockParameter : ScpiParameter
    {
        public BlockParameter(ListDataElement element)
            : base(element)
        {
        }

        internal override void Parse(string text)
        {
            ListDataElement element = (ListDataElement)DataElement;
            if (element.ElementType != typeof(byte))
                throw Error(ScpiStatusNumber.DataTypeError, "only byte blocks");
            string data = ScpiSyntax.BlockData(text);
            if (data == null)
                throw Error(ScpiStatusNumber.BlockDataError, null);
            AccessorHelper.SetValue(element, new ListValue(ScpiSyntax.Latin1.GetBytes(data)));
        }

        internal override string Format()
        {
            ListValue value = (ListValue)AccessorHelper.GetValue(DataElement);
            Array array = value == null ? null : value.ToArray();
            byte[] bytes = array as byte[] ?? (array == null ? new byte[0] : array.Cast<object>().Select(o => Convert.ToByte(o, CultureInfo.InvariantCulture)).ToArray());
            string length = bytes.Length.ToString(CultureInfo.InvariantCulture);
            return "#" + length.Length + length + ScpiSyntax.Latin1.GetString(bytes);
        }
    }

    /// <summary>One of several alternatives: the first that parses the argument takes it.</summary>
    public class CompositeParameter : ScpiParameter
    {
        private readonly ScpiParameter[] alternatives;
        private ScpiParameter last;

        public CompositeParameter(params ScpiParameter[] alternatives)
            : base(null)
        {
            this.alternatives = alternatives;
            last = alternatives[0];
        }

        /// <summary>When set, DataElement is that of the alternative parsed last.</summary>
        public bool TracksLastParse { get; set; }

        public override DataElement DataElement
        {
            get { return TracksLastParse ? last.DataElement : alternatives[0].DataElement; }
        }

        internal override void Parse(string text)
        {
            InstrumentException first = null;
            foreach (ScpiParameter alternative in alternatives)
            {
                try
                {
                    alternative.Parse(text);
                    last = alternative;
                    return;
                }
                catch (InstrumentException ex)
                {
                    first = first ?? ex;
                }
            }
            throw first;
        }

        internal override string Format()
        {
            return last.Format();
        }

        internal override void ResetToInitial()
        {
            foreach (ScpiParameter alternative in alternatives)
                alternative.ResetToInitial();
        }
    }

    /// <summary>Lexical pieces of SCPI program data.</summary>
    internal static class ScpiSyntax
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>A decimal number, or #H/#Q/#B; with a unit suffix for quantity elements.</summary>
        internal static double ParseNumber(string text, QuantityDataElement quantity)
        {
            if (text.StartsWith("#", StringComparison.Ordinal))
                return unchecked((long)ParseWhole(text));
            int end = 0;
            while (end < text.Length && ("+-.0123456789Ee".IndexOf(text[end]) >= 0))
            {
                // An 'E' starts an exponent only when a digit or sign follows it.
                if ((text[end] == 'E' || text[end] == 'e') && !(end + 1 < text.Length && ("+-0123456789".IndexOf(text[end + 1]) >= 0)))
                    break;
                end++;
            }
            double value;
            if (!double.TryParse(text.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw ScpiParameter.Error(ScpiStatusNumber.DataTypeError, text);
            string suffix = text.Substring(end).Trim();
            if (suffix.Length == 0)
                return value;
            if (quantity == null)
                throw ScpiParameter.Error(ScpiStatusNumber.DataTypeError, "suffix not allowed: " + suffix);
            return ApplyUnit(value, suffix, quantity);
        }

        private static double ApplyUnit(double value, string suffix, QuantityDataElement quantity)
        {
            string upper = suffix.ToUpperInvariant();
            Type unitType = quantity.DefaultUnit.GetType();
            foreach (FieldInfo field in unitType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.IsLiteral))
            {
                ScpiNameAttribute name = (ScpiNameAttribute)Attribute.GetCustomAttribute(field, typeof(ScpiNameAttribute));
                string[] forms = name == null ? new[] { field.Name.ToUpperInvariant() } : new[] { name.ShortForm.ToUpperInvariant(), name.LongForm.ToUpperInvariant() };
                bool prefixAllowed = field.GetCustomAttributes(typeof(PrefixNotAllowedAttribute), false).Length == 0;
                foreach (string form in forms)
                {
                    double factor = 0;
                    if (upper == form)
                        factor = 1;
                    else if (prefixAllowed && upper.EndsWith(form, StringComparison.Ordinal))
                        factor = Prefix(upper.Substring(0, upper.Length - form.Length), form);
                    if (factor != 0)
                        return quantity.ConvertFrom(value * factor, (Enum)field.GetValue(null));
                }
            }
            throw ScpiParameter.Error(ScpiStatusNumber.DataTypeError, "unknown unit: " + suffix);
        }

        /// <summary>SCPI prefixes: M is milli, MA mega (but MHZ is megahertz).</summary>
        private static double Prefix(string prefix, string unit)
        {
            switch (prefix)
            {
                case "EX": return 1e18;
                case "PE": return 1e15;
                case "T": return 1e12;
                case "G": return 1e9;
                case "MA": return 1e6;
                case "K": return 1e3;
                case "M": return unit == "HZ" ? 1e6 : 1e-3;
                case "U": return 1e-6;
                case "N": return 1e-9;
                case "P": return 1e-12;
                case "F": return 1e-15;
                default: return 0;
            }
        }

        /// <summary>#Hhex, #Qoctal, #Bbinary or a decimal whole number, as 64 bits.</summary>
        internal static ulong ParseWhole(string text)
        {
            try
            {
                if (text.StartsWith("#H", StringComparison.OrdinalIgnoreCase))
                    return ulong.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (text.StartsWith("#Q", StringComparison.OrdinalIgnoreCase))
                    return Convert.ToUInt64(text.Substring(2), 8);
                if (text.StartsWith("#B", StringComparison.OrdinalIgnoreCase))
                    return Convert.ToUInt64(text.Substring(2), 2);
                long value;
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    return unchecked((ulong)value);
                return ulong.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                throw ScpiParameter.Error(ScpiStatusNumber.DataTypeError, text);
            }
        }

        /// <summary>The data of a block argument, or null when the text is no complete block.</summary>
        internal static string BlockData(string text)
        {
            if (text.Length < 2 || text[0] != '#' || !char.IsDigit(text[1]))
                return null;
            int digits = text[1] - '0';
            if (digits == 0)
                return text.Substring(2);
            int length;
            if (text.Length < 2 + digits || !int.TryParse(text.Substring(2, digits), NumberStyles.None, CultureInfo.InvariantCulture, out length))
                return null;
            if (text.Length != 2 + digits + length)
                return null;
            return text.Substring(2 + digits);
        }
    }
}
