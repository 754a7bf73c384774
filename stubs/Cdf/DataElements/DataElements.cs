// Stand-in for outside code (the host framework's data elements): value holders that the SCPI
// engine stand-in fills from parsed arguments and reads for replies. Written from this library's
// calls; only the members it uses, plus the internal access the engine stand-in needs.
using System;
using System.Collections;
using System.Globalization;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>Marker for anything a SCPI parameter can be built on.</summary>
    public interface IScpiSetting
    {
    }

    /// <summary>Marker for an integer setting.</summary>
    public interface IScpiInt32 : IScpiSetting
    {
    }

    /// <summary>Marker for a floating-point setting.</summary>
    public interface IScpiDouble : IScpiSetting
    {
    }

    /// <summary>
    /// A typed value holder. The value is set and read through AccessorHelper; the initial value
    /// is kept so an omitted optional argument can be reset to it.
    /// </summary>
    public abstract class DataElement : IScpiSetting
    {
        private object current;

        protected DataElement(object initialValue)
        {
            InitialValue = initialValue;
            current = initialValue;
        }

        internal object InitialValue { get; private set; }

        internal object Current
        {
            get { return current; }
            set { current = Coerce(value); }
        }

        /// <summary>Converts a value to the element's stored type; throws when it cannot.</summary>
        internal virtual object Coerce(object value)
        {
            return value;
        }

        internal void Reset()
        {
            current = InitialValue;
        }
    }

    /// <summary>
    /// A limit of a numeric element. <see cref="Min"/> and <see cref="Max"/> stand for "no limit".
    /// </summary>
    public class NumericConstraint
    {
        public static readonly NumericConstraint Min = new NumericConstraint(double.MinValue);
        public static readonly NumericConstraint Max = new NumericConstraint(double.MaxValue);

        public NumericConstraint(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }

        public static explicit operator NumericConstraint(double value)
        {
            return new NumericConstraint(value);
        }

        public static explicit operator int(NumericConstraint constraint)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, constraint.Value));
        }

        public static explicit operator double(NumericConstraint constraint)
        {
            return constraint.Value;
        }

        /// <summary>A numeric element's current value used as a limit.</summary>
        public static implicit operator NumericConstraint(DoubleDataElement element)
        {
            return new NumericConstraint((double)element.Current);
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class IntDataElement : DataElement, IScpiInt32
    {
        public IntDataElement(int value)
            : this(value, NumericConstraint.Min, NumericConstraint.Max)
        {
        }

        public IntDataElement(int value, NumericConstraint min, NumericConstraint max)
            : base(value)
        {
            MinConstraint = min ?? NumericConstraint.Min;
            MaxConstraint = max ?? NumericConstraint.Max;
        }

        internal NumericConstraint MinConstraint { get; private set; }

        internal NumericConstraint MaxConstraint { get; private set; }

        internal int MinValue { get { return (int)MinConstraint; } }

        internal int MaxValue { get { return (int)MaxConstraint; } }

        internal override object Coerce(object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    public class DoubleDataElement : DataElement, IScpiDouble
    {
        public DoubleDataElement(double value, Accuracy accuracy)
            : this(value, accuracy, NumericConstraint.Min, NumericConstraint.Max)
        {
        }

        public DoubleDataElement(double value, Accuracy accuracy, NumericConstraint min, NumericConstraint max)
            : base(value)
        {
            Accuracy = accuracy;
            MinConstraint = min ?? NumericConstraint.Min;
            MaxConstraint = max ?? NumericConstraint.Max;
        }

        /// <summary>Digits used when the value is printed.</summary>
        public Accuracy Accuracy { get; private set; }

        internal NumericConstraint MinConstraint { get; private set; }

        internal NumericConstraint MaxConstraint { get; private set; }

        internal override object Coerce(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    public class StringDataElement : DataElement
    {
        public StringDataElement(string value)
            : this(value, 0, int.MaxValue)
        {
        }

        public StringDataElement(string value, int minLength, int maxLength)
            : base(value ?? string.Empty)
        {
            MinLength = minLength;
            MaxLength = maxLength;
        }

        internal int MinLength { get; private set; }

        internal int MaxLength { get; private set; }

        internal override object Coerce(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class BooleanDataElement : DataElement
    {
        public BooleanDataElement(bool value)
            : base(value)
        {
        }

        internal override object Coerce(object value)
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Holds one value of the enum type of its initial value.</summary>
    public class EnumDataElement : DataElement
    {
        public EnumDataElement(Enum value)
            : base(value)
        {
            EnumType = value.GetType();
        }

        internal Type EnumType { get; private set; }

        internal override object Coerce(object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (value.GetType() == EnumType)
                return value;
            string text = value as string;
            if (text != null)
                return Enum.Parse(EnumType, text, true);
            return Enum.ToObject(EnumType, value);
        }
    }

    /// <summary>A whole number shown in a non-decimal base: a long, a ulong, or a byte array.</summary>
    public class NondecimalValue
    {
        private readonly object value;

        public NondecimalValue(long value)
        {
            this.value = value;
        }

        public NondecimalValue(ulong value)
        {
            this.value = value;
        }

        public NondecimalValue(Array value)
        {
            byte[] bytes = new byte[value == null ? 0 : value.Length];
            if (value != null)
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = Convert.ToByte(value.GetValue(i), CultureInfo.InvariantCulture);
            this.value = bytes;
        }

        internal Type ElementType
        {
            get { return value is byte[] ? typeof(byte) : value.GetType(); }
        }

        /// <summary>The boxed long or ulong (a byte array for array values).</summary>
        public object ToValueType()
        {
            return value;
        }

        /// <summary>The bytes: the array given, or the big-endian bytes of the number.</summary>
        public byte[] ToArray()
        {
            byte[] bytes = value as byte[];
            if (bytes != null)
                return (byte[])bytes.Clone();
            ulong v = value is long ? unchecked((ulong)(long)value) : (ulong)value;
            bytes = BitConverter.GetBytes(v);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public override string ToString()
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class NondecimalDataElement : DataElement
    {
        public NondecimalDataElement(NondecimalValue value)
            : base(value)
        {
            ElementType = value.ElementType;
        }

        /// <summary>typeof(long), typeof(ulong) or typeof(byte) for byte arrays.</summary>
        public Type ElementType { get; private set; }

        internal override object Coerce(object value)
        {
            NondecimalValue nv = value as NondecimalValue;
            if (nv != null)
                return nv;
            if (value is long)
                return new NondecimalValue((long)value);
            if (value is ulong)
                return new NondecimalValue((ulong)value);
            if (value is Array)
                return new NondecimalValue((Array)value);
            throw new InvalidCastException("Not a non-decimal value: " + value);
        }
    }

    /// <summary>An array of values of one value type.</summary>
    public class ListValue
    {
        private readonly Array values;

        public ListValue(Array values)
        {
            this.values = values;
        }

        public Array ToArray()
        {
            return values;
        }
    }

    public class ListDataElement : DataElement
    {
        public ListDataElement(Array values)
            : base(new ListValue(values))
        {
            ElementType = values.GetType().GetElementType();
        }

        internal Type ElementType { get; private set; }

        internal override object Coerce(object value)
        {
            ListValue lv = value as ListValue;
            if (lv != null)
                return lv;
            Array array = value as Array;
            if (array != null)
                return new ListValue(array);
            throw new InvalidCastException("Not a list value: " + value);
        }
    }

    /// <summary>
    /// The numeric suffix of a SCPI keyword (RADio&lt;n&gt;). The range and the current suffix
    /// live in the wrapped integer element.
    /// </summary>
    public class NumericSuffixDataElement : DataElement
    {
        public NumericSuffixDataElement(IntDataElement value)
            : base(null)
        {
            InternalValue = value;
        }

        /// <summary>The wrapped integer element (read by reflection in this library).</summary>
        public IScpiInt32 InternalValue { get; private set; }

        internal IntDataElement Inner
        {
            get { return (IntDataElement)InternalValue; }
        }

        internal int MinValue
        {
            get { return Inner.MinValue; }
        }

        public int MaxValue
        {
            get { return Inner.MaxValue; }
        }
    }
}

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    using Agilent.Cdf.Api.UI;

    /// <summary>Reads and writes the values of data elements.</summary>
    public static class AccessorHelper
    {
        public static object GetValue(DataElement element)
        {
            return element.Current;
        }

        public static TValue GetValue<TElement, TValue>(TElement element) where TElement : DataElement
        {
            return (TValue)element.Current;
        }

        public static void SetValue<TElement, TValue>(TElement element, TValue value) where TElement : DataElement
        {
            element.Current = value;
        }
    }
}
