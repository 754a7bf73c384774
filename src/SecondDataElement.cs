/*
 * Defines a time quantity with a single Second unit, which both constructors fix as the default,
 * so the base conversions return values unchanged.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class SecondDataElement : SignalSolutionQuantityDataElement<SecondUnit>
    {
        /// <summary>
        /// Shared by all instances and subclasses; filled by the base constructor when it finds it
        /// null.
        /// </summary>
        protected static Dictionary<SecondUnit, double> s_unitConversions;

        protected override Dictionary<SecondUnit, double> CreateUnitConversions()
        {
            Dictionary<SecondUnit, double> retDictionary = new Dictionary<SecondUnit, double>();
            // The lone entry; any other SecondUnit value that reaches the base lookup has no entry
            // and fails.
            retDictionary.Add(SecondUnit.Second, 1);
            return retDictionary;
        }
        protected override Dictionary<SecondUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        public SecondDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, SecondUnit.Second, accuracy, minConstraint, maxConstraint)
        { }

        public SecondDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, SecondUnit.Second, accuracy)
        { }
    }
}
