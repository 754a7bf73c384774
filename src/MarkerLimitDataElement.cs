/*
 * Stores a marker limit as an integer that can be shown and edited as an integer, as a percentage
 * of a min–max range, or in dB relative to that range. ConvertFrom turns a value in one of these
 * units into the stored integer, and ConvertTo turns the integer back. GetAccuracy picks the
 * accuracy for each unit. The range-taking constructors register one step provider per unit
 * through SetStepProviders. The dB provider, MarkerLimitdBStepProvider, gets the same min and max
 * constraints, so its dB steps land on whole integer limits.
 */
using System;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using System.Collections.Specialized;

namespace Agilent.SS.Framework
{
    #region MarkerLimitDataElement
    public class MarkerLimitDataElement : QuantityDataElement
    {
        #region Private Member Variables
        

        /// <summary>
        /// Absolute bounds used by ConvertFrom, ConvertTo and the dB stepper. In the seven-argument
        /// constructor they can differ from the constraints given to the base.
        /// </summary>
        private NumericConstraint m_maxValue;
        private NumericConstraint m_minValue;

        /// <summary>
        /// Returned by GetAccuracy for the percentage and dB units. Their FixedDigits also set the
        /// step size for those units.
        /// </summary>
        private Accuracy m_percentAccuracy;
        private Accuracy m_dBAccuracy;

        #endregion

        #region Public Functions

        /// <summary>
        /// This overload has no range, so it leaves the limits and steppers unset, and percent or
        /// dB conversions in ConvertFrom and ConvertTo would dereference null limits.
        /// </summary>
        public MarkerLimitDataElement(double defaultValue, Accuracy percentAccuracy, Accuracy dBAccuracy)
            : base(defaultValue, MarkerLimitUnitsEnum.Integer, new FixedAccuracy(0))
        {
            m_percentAccuracy = percentAccuracy;
            m_dBAccuracy = dBAccuracy;
        }

       

        /// <summary>
        /// Construct a new marker limit data element
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="percentAccuracy">Percentage accuracy</param>
        /// <param name="dBAccuracy">dB/dBm accuracy</param>
        /// <param name="minValue">Minimum integer value</param>
        /// <param name="maxValue">Maximum integer value</param>
        public MarkerLimitDataElement(double defaultValue, Accuracy percentAccuracy, Accuracy dBAccuracy,int minValue, int maxValue)
            : base(defaultValue, MarkerLimitUnitsEnum.Integer, new FixedAccuracy(0), new NumericConstraint(minValue), new NumericConstraint(maxValue))
        {
            // New constraint objects are built here, separate from the ones passed to the base
            // constructor.
            m_maxValue = new NumericConstraint(maxValue);
            m_minValue = new NumericConstraint(minValue);

            m_percentAccuracy = percentAccuracy;
            m_dBAccuracy = dBAccuracy;

            // Integer steps by 1. Percentage steps by 10^-FixedDigits, so FixedDigits 2 gives
            // 0.01. dB wraps a linear stepper of 10^-FixedDigits in MarkerLimitdBStepProvider.
            ListDictionary unitSteppers = new ListDictionary();
            unitSteppers.Add(MarkerLimitUnitsEnum.Integer, new LinearSequenceProvider(1));
            unitSteppers.Add(MarkerLimitUnitsEnum.dB, new MarkerLimitdBStepProvider(m_minValue, m_maxValue, new LinearSequenceProvider(Math.Pow(10, -1.0 * m_dBAccuracy.FixedDigits))));
            unitSteppers.Add(MarkerLimitUnitsEnum.Percentage, new LinearSequenceProvider(Math.Pow(10, -1.0 * m_percentAccuracy.FixedDigits)));

            base.SetStepProviders(unitSteppers);

        }

        



        /// <summary>
        /// Construct a new marker limit data element
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="percentAccuracy">Percentage accuracy</param>
        /// <param name="dBAccuracy">dB/dBm accuracy</param>
        /// <param name="absoluteMinValue">Minimum integer value</param>
        /// <param name="absoluteMaxValue">Maximum integer value</param>
        public MarkerLimitDataElement(double defaultValue, Accuracy percentAccuracy, Accuracy dBAccuracy, NumericConstraint absoluteMinValue, NumericConstraint absoluteMaxValue)
            : base(defaultValue, MarkerLimitUnitsEnum.Integer, new FixedAccuracy(0), absoluteMinValue, absoluteMaxValue)
        {
            // Here the same constraint instances are shared with the base element.
            m_maxValue = absoluteMaxValue;
            m_minValue = absoluteMinValue;

            m_percentAccuracy = percentAccuracy;
            m_dBAccuracy = dBAccuracy;

            ListDictionary unitSteppers = new ListDictionary();
            unitSteppers.Add(MarkerLimitUnitsEnum.Integer, new LinearSequenceProvider(1));
            unitSteppers.Add(MarkerLimitUnitsEnum.dB, new MarkerLimitdBStepProvider(m_minValue, m_maxValue, new LinearSequenceProvider(Math.Pow(10, -1.0 * m_dBAccuracy.FixedDigits))));
            unitSteppers.Add(MarkerLimitUnitsEnum.Percentage, new LinearSequenceProvider(Math.Pow(10, -1.0 * m_percentAccuracy.FixedDigits)));

            base.SetStepProviders(unitSteppers);

        }



        /// <summary>
        /// The base element is limited by the relative bounds, while conversions and dB stepping
        /// work against the absolute bounds.
        /// </summary>
        public MarkerLimitDataElement(double defaultValue, Accuracy percentAccuracy, Accuracy dBAccuracy, NumericConstraint absoluteMinValue, NumericConstraint absoluteMaxValue, NumericConstraint relativeMinValue, NumericConstraint relativeMaxValue)
            : base(defaultValue, MarkerLimitUnitsEnum.Integer, new FixedAccuracy(0), relativeMinValue, relativeMaxValue)
        {
            m_maxValue = absoluteMaxValue;
            m_minValue = absoluteMinValue;

            m_percentAccuracy = percentAccuracy;
            m_dBAccuracy = dBAccuracy;

            ListDictionary unitSteppers = new ListDictionary();
            unitSteppers.Add(MarkerLimitUnitsEnum.Integer, new LinearSequenceProvider(1));
            unitSteppers.Add(MarkerLimitUnitsEnum.dB, new MarkerLimitdBStepProvider(m_minValue, m_maxValue, new LinearSequenceProvider(Math.Pow(10, -1.0 * m_dBAccuracy.FixedDigits))));
            unitSteppers.Add(MarkerLimitUnitsEnum.Percentage, new LinearSequenceProvider(Math.Pow(10, -1.0 * m_percentAccuracy.FixedDigits)));

            base.SetStepProviders(unitSteppers);

        }
        #endregion

      
      

        public override double ConvertFrom(double value, Enum sourceUnit)
        {
 	        if (!(sourceUnit is MarkerLimitUnitsEnum))
            {
                throw new InvalidCastException();
            }

            MarkerLimitUnitsEnum unit = (MarkerLimitUnitsEnum)sourceUnit;
            // Width of the absolute range, used by the percentage and dB formulas. For min -50 and
            // max 50 it is 100.
            double marginWidth =  m_maxValue.Value - m_minValue.Value;
           
            long val = -1;

            switch (unit)
            {
                case MarkerLimitUnitsEnum.Integer:
                    // The cast truncates toward zero, so 3.7 becomes 3.
                    val = (long)value;
                    break;
                case MarkerLimitUnitsEnum.Percentage:                   
                    // The percentage is scaled to the width, rounded and offset by min. With min
                    // -50 and max 50, 25% gives 25 - 50 = -25.
                    double percentMargin =  value * marginWidth / 100.0;
                    val = (long)(Math.Round(percentMargin, 0) + m_minValue.Value);
                    break;
                case MarkerLimitUnitsEnum.dB:
                    // With a negative min, 0 dB maps to max. With min -50 and max 50, -6 dB gives
                    // 10^-0.3 × 100 ≈ 50, and 50 - 50 = 0. With a min of zero or more, 0 dB maps
                    // to the midpoint. With min 0 and max 100, 0 dB gives 1 × 100 / 2 = 50.
                    if (m_minValue.Value < 0)
                    {
                        percentMargin = Math.Pow(10, value / 20.0) * marginWidth;
                        val = (long)(Math.Round(percentMargin, 0) + m_minValue.Value);                        
                    }
                    else
                    {
                        percentMargin = Math.Pow(10, value / 10.0) * marginWidth / 2.0;
                        val = (long)(Math.Round(percentMargin, 0) + m_minValue.Value);                        
                    }
                    break;
            }
            // The integer comes back as a double. A unit outside the three cases leaves the -1
            // start value.
            return val;
        }

        public override double ConvertTo(double value, Enum targetUnit)
        {
 	        if (!(targetUnit is MarkerLimitUnitsEnum))
            {
                throw new InvalidCastException();
            }

            MarkerLimitUnitsEnum unit = (MarkerLimitUnitsEnum)targetUnit;
            double marginWidth = m_maxValue.Value - m_minValue.Value;
                    
            double limitVal = 0;

            switch (unit)
            {
                case MarkerLimitUnitsEnum.Integer:
                    limitVal = value;
                    break;
                case MarkerLimitUnitsEnum.Percentage:                    
                    // This is the inverse of the percentage case in ConvertFrom. With min -50 and
                    // max 50, a value of -25 gives (-25 + 50) × 100 / 100 = 25.
                    limitVal = (value + -1 * (int)m_minValue) * 100.0 / marginWidth;
                    break;
                case MarkerLimitUnitsEnum.dB:
                    // This is the inverse of the dB case in ConvertFrom. A value equal to min
                    // gives Math.Log10(0), which is negative infinity. GetNextValue handles that
                    // value specially.
                    if (m_minValue.Value < 0)
                        limitVal = 20 * Math.Log10((value + -1.0 * m_minValue.Value) / marginWidth);
                    else
                        limitVal = 10 * Math.Log10(2 * (value + -1.0 * m_minValue.Value) / marginWidth);
                    break;
            }
            return limitVal;
        
        }

        public override IAccuracy GetAccuracy(Enum targetUnit)
        {
            if (!(targetUnit is MarkerLimitUnitsEnum))
            {
                throw new InvalidCastException();
            }

            switch ((MarkerLimitUnitsEnum)targetUnit)
            {
                case MarkerLimitUnitsEnum.Integer:
                    // The integer accuracy is the base Accuracy, which every constructor sets to
                    // FixedAccuracy(0).
                    return Accuracy;
                case MarkerLimitUnitsEnum.Percentage:
                    return m_percentAccuracy;
                case MarkerLimitUnitsEnum.dB:
                    return m_dBAccuracy;
                default:
                    return Accuracy;
            }
        }
    }
    
    #endregion

    #region MarkerLimitStepper
    /// <summary>
    /// Steps a dB-displayed marker limit so that each result is the dB image of a whole integer
    /// limit. It uses the same conversion formulas as MarkerLimitDataElement.
    /// </summary>
    public class MarkerLimitdBStepProvider : INumericStepProvider,
       INumericStepProvider<double>
    {
        private NumericConstraint m_maxValue;
        private NumericConstraint m_minValue;

        private LinearSequenceProvider m_dbStepper;
        private LinearSequenceProvider m_integerStepper;


        public MarkerLimitdBStepProvider(NumericConstraint absoluteMinValue, NumericConstraint absoluteMaxValue, LinearSequenceProvider dbStepper)
        {
            m_maxValue = absoluteMaxValue;
            m_minValue = absoluteMinValue;

            m_dbStepper = dbStepper;

            m_integerStepper = new LinearSequenceProvider(1);
        }
       

        /// <summary>
        /// First it tries an ordinary dB step and snaps the result to the nearest integer. If that
        /// snap just falls back to the current value, it steps by stepCount integers instead.
        /// </summary>
        public double GetNextValue(double currentValue, int stepCount)
        {     
            double dbVal;
            int val = 0;
            // The width is truncated to an int here, unlike the double width used in
            // MarkerLimitDataElement.
            int marginWidth = (int)(m_maxValue.Value - m_minValue.Value);
                
            

            // Negative infinity is the dB image of the minimum integer. Stepping down from it
            // stays there. Stepping up moves stepCount integers above min, so with min 0, max 100
            // and one step the result is 10·log10(2/100) ≈ -17 dB.
            if (currentValue == double.NegativeInfinity)
            {              
                if (stepCount < 0)
                {
                    return currentValue;
                }
                else
                {
                    val = (int)(m_minValue.Value + stepCount);
                    if (m_minValue.Value < 0)
                        dbVal = 20 * Math.Log10((val + -1.0 * m_minValue.Value)/ marginWidth);
                    else
                        dbVal = 10 * Math.Log10(2 * (val + -1.0 * m_minValue.Value) / marginWidth);

                    return dbVal;
                }
            }

            // This is a plain dB step, which the code below snaps to a whole integer.
            double nextVal = m_dbStepper.GetNextValue(currentValue, stepCount);

            double percentVal = 0;
            if (m_minValue.Value < 0)
            {
                percentVal = Math.Pow(10, nextVal / 20.0) * marginWidth;
                val = (int)(Math.Round(percentVal, 0) + m_minValue.Value);
            }
            else
            {
                percentVal = Math.Pow(10, nextVal / 10.0) * marginWidth / 2.0;
                val = (int)(Math.Round(percentVal, 0) + m_minValue.Value);
            }
            
            
            double mVal;
            if (m_minValue.Value < 0)
                mVal = 20 * Math.Log10((val + -1.0 * m_minValue.Value)/ marginWidth);
            else
                mVal = 10 * Math.Log10(2 * (val + -1.0 * m_minValue.Value) / marginWidth);

            // The snapped value is accepted only if it moved more than half a dB step away from
            // the current value. Near min, neighbouring integers are far apart in dB, so a small
            // dB step would snap back to the same integer.
            if(Math.Abs(mVal - currentValue)> m_dbStepper.StepValue / 2)
            {
                return mVal;
            }
             
           
            // In that fallback case the current dB value is converted back to its integer before
            // stepping.
            if (m_minValue.Value < 0)
            {
                percentVal = Math.Pow(10, currentValue/ 20.0) * marginWidth;
                val = (int)(Math.Round(percentVal, 0) + m_minValue.Value);
            }
            else
            {
                percentVal = Math.Pow(10, currentValue/ 10.0) * marginWidth / 2.0;
                val = (int)(Math.Round(percentVal, 0) + m_minValue.Value);
            }

            // Moves by stepCount whole integers, then converts the result to dB.
            val = val + stepCount;

            if (m_minValue.Value < 0)
                return 20 * Math.Log10((val + -1.0 * m_minValue.Value)/ marginWidth);
            else
                return 10 * Math.Log10(2 * (val + -1.0 * m_minValue.Value) / marginWidth);

        }
    }
    #endregion
}
