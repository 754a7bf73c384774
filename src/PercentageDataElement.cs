/*
 * Defines a percentage quantity with a one-entry conversion table, and both constructors fix
 * Percentage as the default unit, so the base conversions return values unchanged for that unit.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class PercentageDataElement : SignalSolutionQuantityDataElement<PercentageUnit>
    {
        /// <summary>
        /// Shared by all instances and subclasses; null until the first constructor runs.
        /// </summary>
        protected static Dictionary<PercentageUnit, double> s_unitConversions;

        protected override Dictionary<PercentageUnit, double> CreateUnitConversions()
        {
            Dictionary<PercentageUnit, double> retDictionary = new Dictionary<PercentageUnit, double>();
            // The only entry; any other unit that reaches the base lookup has no entry and fails.
            retDictionary.Add(PercentageUnit.Percentage, 1);
            return retDictionary;
        }

        protected override Dictionary<PercentageUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        public PercentageDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, PercentageUnit.Percentage, accuracy, minConstraint, maxConstraint)
        { }

        public PercentageDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, PercentageUnit.Percentage, accuracy)
        { }
    }
}
