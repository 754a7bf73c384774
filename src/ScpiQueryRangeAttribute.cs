using System;

namespace Agilent.SS.Framework
{
    /// <summary>Represents the query range with its min, max and/or step values. If null, indicates no range.</summary>
    [System.AttributeUsage(AttributeTargets.Property)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public sealed class ScpiQueryRangeAttribute : Attribute
    {
        private double minValue;
        private double maxValue;
        /// <summary>
        /// Stays 0 when the two-argument constructor is used, so a zero step means no step was
        /// given.
        /// </summary>
        private double stepValue;

        /// <summary>Gets the min value of the scpi query range.</summary>
        public double MinValue
        {
            get { return this.minValue; }
            private set { this.minValue = value; }
        }

        /// <summary>Gets the max value of the scpi query range.</summary>
        public double MaxValue
        {
            get { return this.maxValue; }
            private set { this.maxValue = value; }
        }

        /// <summary>Gets the step value of the scpi query range.</summary>
        public double StepValue
        {
            get { return this.stepValue; }
            private set { this.stepValue = value; }
        }

        /// <summary>Creates an instance.</summary>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        public ScpiQueryRangeAttribute(double minValue, double maxValue)
        {
            // Min and max are stored as passed; nothing checks that min is not greater than max.
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }

        /// <summary>Creates an instance.</summary>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        /// <param name="stepValue">The step value.</param>
        public ScpiQueryRangeAttribute(double minValue, double maxValue, double stepValue) :
            this(minValue, maxValue)
        {
            // Runs after the chained constructor has already stored min and max.
            this.StepValue = stepValue;
        }
    }
}
