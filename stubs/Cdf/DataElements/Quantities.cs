// Stand-in for outside code (the host framework's data elements): accuracies, step providers and
// quantity elements (a double in a default unit of a [UnitList] enum). Written from this
// library's calls.
using System;
using System.Collections;
using System.Linq;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>How many digits a value is shown with.</summary>
    public interface IAccuracy
    {
    }

    public abstract class Accuracy : IAccuracy
    {
        protected Accuracy(int fixedDigits)
        {
            FixedDigits = fixedDigits;
        }

        /// <summary>Digits after the decimal point.</summary>
        public int FixedDigits { get; private set; }
    }

    public class Precision : Accuracy
    {
        public Precision(int significantDigits, int fixedDigits)
            : base(fixedDigits)
        {
            SignificantDigits = significantDigits;
        }

        public int SignificantDigits { get; private set; }
    }

    /// <summary>A fixed number of digits after the decimal point.</summary>
    public class FixedAccuracy : Precision
    {
        public FixedAccuracy(int fixedDigits)
            : base(15, fixedDigits)
        {
        }
    }

    public class ComplexAccuracy : Precision
    {
        public ComplexAccuracy(int significantDigits, int fixedDigits)
            : base(significantDigits, fixedDigits)
        {
        }
    }

    public static class AccuracyFactory
    {
        public static Accuracy Fixed(int fixedDigits)
        {
            return new FixedAccuracy(fixedDigits);
        }
    }

    /// <summary>Steps a value up or down (knob and arrow keys).</summary>
    public interface INumericStepProvider
    {
        double GetNextValue(double currentValue, int stepCount);
    }

    public interface INumericStepProvider<T>
    {
        T GetNextValue(T currentValue, int stepCount);
    }

    /// <summary>Steps in equal increments.</summary>
    public class LinearSequenceProvider : INumericStepProvider, INumericStepProvider<double>
    {
        public LinearSequenceProvider(double step)
        {
            StepValue = step;
        }

        public double StepValue { get; private set; }

        public double GetNextValue(double currentValue, int stepCount)
        {
            return currentValue + stepCount * StepValue;
        }
    }

    /// <summary>
    /// A double held in its default unit; a value given in another unit of the same [UnitList]
    /// enum is turned into the default unit with ConvertFrom, and printed with ConvertTo.
    /// </summary>
    public abstract class QuantityDataElement : DoubleDataElement
    {
        private IDictionary stepProviders;

        protected QuantityDataElement(double defaultValue, Enum defaultUnit, Accuracy accuracy)
            : base(defaultValue, accuracy)
        {
            DefaultUnit = defaultUnit;
        }

        protected QuantityDataElement(double defaultValue, Enum defaultUnit, Accuracy accuracy, NumericConstraint min, NumericConstraint max)
            : base(defaultValue, accuracy, min, max)
        {
            DefaultUnit = defaultUnit;
        }

        internal Enum DefaultUnit { get; private set; }

        /// <summary>Step provider used when no unit-specific one is set.</summary>
        public INumericStepProvider StepProvider { get; set; }

        /// <summary>Value given in sourceUnit, in the default unit.</summary>
        public abstract double ConvertFrom(double value, Enum sourceUnit);

        /// <summary>Value in the default unit, expressed in targetUnit.</summary>
        public abstract double ConvertTo(double value, Enum targetUnit);

        public abstract IAccuracy GetAccuracy(Enum targetUnit);

        /// <summary>Returns unit when it is a value of unitType; throws otherwise.</summary>
        public static Enum ValidateUnit(Enum unit, Type unitType)
        {
            if (unit == null || unit.GetType() != unitType)
                throw new ArgumentException("Unit " + unit + " is not a " + unitType.Name, "unit");
            return unit;
        }

        /// <summary>Unit (Enum) → step provider.</summary>
        protected void SetStepProviders(IDictionary providers)
        {
            stepProviders = providers;
        }

        internal INumericStepProvider GetStepProvider(Enum unit)
        {
            INumericStepProvider provider = stepProviders == null ? null : stepProviders[unit] as INumericStepProvider;
            return provider ?? StepProvider;
        }
    }

    /// <summary>A quantity whose unit enum has one unit, or units that only relabel the number.</summary>
    public class FixedUnitDataElement : QuantityDataElement
    {
        public FixedUnitDataElement(double value, Type unitEnum, Accuracy accuracy)
            : base(value, (Enum)Enum.GetValues(unitEnum).GetValue(0), accuracy)
        {
        }

        public override double ConvertFrom(double value, Enum sourceUnit)
        {
            ValidateUnit(sourceUnit, DefaultUnit.GetType());
            return value;
        }

        public override double ConvertTo(double value, Enum targetUnit)
        {
            ValidateUnit(targetUnit, DefaultUnit.GetType());
            return value;
        }

        public override IAccuracy GetAccuracy(Enum targetUnit)
        {
            return Accuracy;
        }
    }

    /// <summary>A frequency in Hz (SI prefixes allowed).</summary>
    public class FrequencyDataElement : FixedUnitDataElement
    {
        [UnitList]
        internal enum HertzUnit
        {
            [GuiName("Hz")]
            [ScpiName("HZ")]
            Hz,
        }

        public FrequencyDataElement(double value, Accuracy accuracy)
            : base(value, typeof(HertzUnit), accuracy)
        {
        }
    }

    /// <summary>A time in seconds (SI prefixes allowed).</summary>
    public class TimeDataElement : FixedUnitDataElement
    {
        [UnitList]
        internal enum SecondUnit
        {
            [GuiName("s")]
            [ScpiName("S")]
            s,
        }

        public TimeDataElement(double value, Accuracy accuracy)
            : base(value, typeof(SecondUnit), accuracy)
        {
        }
    }
}
