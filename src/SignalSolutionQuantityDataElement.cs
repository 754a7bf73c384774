using System;
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    /// <summary> A SignalSolutionQuantityDataElement is a class supporting framework
    ///  that is the base of all other signal solution Quantity classes.  It takes 
    ///  a generic UnitType enum type that each derived class supplies.
    ///  It supports common functions for converting between various units of each
    ///  class type and also reports the precision of each unit from the
    ///  Significant and Fixed digits of the accuracy provided. </summary>
    public abstract class SignalSolutionQuantityDataElement<UnitType> : QuantityDataElement,  ISignalSolutionQuantityDataElement
    {
        protected UnitType m_defaultUnit;
        protected int m_fixedDigits;
        protected int m_significantDigits;


        protected abstract Dictionary<UnitType, double> CreateUnitConversions();  // Implemenetations populate the Table for the for the unit table for the requested type.
        protected abstract Dictionary<UnitType, double> UnitConversions { get; set; }

        /// <summary>
        /// Works on accuracy that is a Precision; other Accuracy types make the cast throw.
        /// </summary>
        protected SignalSolutionQuantityDataElement(double defaultValue, UnitType defaultUnit, Accuracy accuracy)
            : base(defaultValue, (Enum)(object)defaultUnit, accuracy)
        {
            m_defaultUnit = defaultUnit;
            m_fixedDigits = ((Precision)accuracy).FixedDigits;
            m_significantDigits = ((Precision)accuracy).SignificantDigits;

            // The table is static per derived type, so the first instance fills it and later ones
            // reuse it.
            if (UnitConversions == null)
                UnitConversions = CreateUnitConversions();  // Let the type specific version of this class populate the unit conversion table
        }
        
        protected SignalSolutionQuantityDataElement(double defaultValue, UnitType defaultUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, (Enum)(object)defaultUnit, accuracy, minConstraint, maxConstraint)
        {
            m_defaultUnit = defaultUnit;
            m_fixedDigits = ((Precision)accuracy).FixedDigits;
            m_significantDigits = ((Precision)accuracy).SignificantDigits;

            if (UnitConversions == null)
                UnitConversions = CreateUnitConversions();
        }
        /// <summary>
        /// Table values are units per base unit, so value * table[default] / table[source] gives
        /// the default unit; 3.6 km/h with default m/s gives 3.6 * 1 / 3.6 = 1.
        /// </summary>
        public override double ConvertFrom(double value, Enum sourceUnit)  // Convert the value to default unit type for the class
        {
            // A unit missing from the table throws KeyNotFoundException when used below.
            var unit = (UnitType)(object)QuantityDataElement.ValidateUnit(sourceUnit, typeof(UnitType));
            if (unit.Equals(m_defaultUnit))
                return value;
            else
                return value * UnitConversions[m_defaultUnit] / UnitConversions[unit];
        }
        /// <summary>
        /// Inverse of ConvertFrom; 1 m/s to km/h gives 1 * 3.6 / 1 = 3.6.
        /// </summary>
        public override double ConvertTo(double value, Enum targetUnit)  // Convert the value passed to the argument unit type
        {
            var unit = (UnitType)(object)QuantityDataElement.ValidateUnit(targetUnit, typeof(UnitType));
            if (unit.Equals(m_defaultUnit))
                return value;
            else
                return value * UnitConversions[unit] / UnitConversions[m_defaultUnit];
        }
        /// <summary>
        /// The same significant and fixed digits apply whatever the target unit.
        /// </summary>
        public override IAccuracy GetAccuracy(Enum targetUnit) // Returns the accuracy to use for updating the precision annunciator
        {
            return new ComplexAccuracy(m_significantDigits, m_fixedDigits);
        }


        #region ISignalSolutionQuantityDataElement implementation

        public virtual bool ShowOKButton
        {
            get { return false; }
        }
        public virtual bool ShowCancelButton
        {
            get { return false; }
        }
        public virtual string TerminatorTitleText
        {
            get { return "Quantity"; }
        }
        /// <summary>
        /// Empty by default; derived types list the unit strings the GUI offers.
        /// </summary>
        public virtual string[] ValidUnits // Return array of units supplied to this class used by GUI for user interaction.
        {
            get { return new string[0]; }
        }
        #endregion
    }
}
