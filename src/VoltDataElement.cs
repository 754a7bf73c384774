/*
 * Defines a voltage quantity with a single Volt unit, which both constructors fix as the default;
 * its one-entry table makes the base conversions return values unchanged for volts.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class VoltDataElement : SignalSolutionQuantityDataElement<VoltUnit>
    {
        /// <summary>
        /// Shared by all instances; null until the first constructor runs.
        /// </summary>
        protected static Dictionary<VoltUnit, double> s_unitConversions;

        protected override Dictionary<VoltUnit, double> CreateUnitConversions()
        {
            Dictionary<VoltUnit, double> retDictionary = new Dictionary<VoltUnit, double>();
            // Any other VoltUnit value reaching the base lookup has no entry and fails.
            retDictionary.Add(VoltUnit.Volt, 1);
            return retDictionary;
        }

        protected override Dictionary<VoltUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        public VoltDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, VoltUnit.Volt, accuracy, minConstraint, maxConstraint)
        { }

        public VoltDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, VoltUnit.Volt, accuracy)
        { }
    }
}
