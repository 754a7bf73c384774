/*
 * Defines a distance quantity whose conversion table stores each unit's amount per meter, deriving
 * inch, mile and yard from the foot factor. The base constructor builds the shared static table
 * when it finds it null, and every conversion divides one entry by another. The class also
 * overrides the GUI title and unit list.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class DistanceDataElement : SignalSolutionQuantityDataElement<DistanceUnit>
    {
        protected static Dictionary<DistanceUnit, double> s_unitConversions;

        protected override Dictionary<DistanceUnit, double> CreateUnitConversions()
        {
            var retDictionary = new Dictionary<DistanceUnit, double>();
            // Per meter: foot 3.2808, inch 3.2808 × 12 ≈ 39.37, mile 3.2808 / 5280 ≈ 0.000621,
            // yard 3.2808 / 3 ≈ 1.0936. Foot must be added first because the later entries read
            // it.
            retDictionary.Add(DistanceUnit.Foot, 1 * 3.280839895);
            retDictionary.Add(DistanceUnit.Inch, retDictionary[DistanceUnit.Foot] * 12);
            retDictionary.Add(DistanceUnit.Meter, 1);
            retDictionary.Add(DistanceUnit.Mile, retDictionary[DistanceUnit.Foot] * 1.0 / 5280);
            retDictionary.Add(DistanceUnit.Yard, retDictionary[DistanceUnit.Foot] * 1.0 / 3);
            return retDictionary;
        }
        protected override Dictionary<DistanceUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        /// <summary>
        /// With Meter as default, ConvertTo(1000, Mile) = 1000 × 0.000621 / 1 ≈ 0.621.
        /// </summary>
        public DistanceDataElement(double defaultValue,DistanceUnit defaultUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, defaultUnit, accuracy, minConstraint, maxConstraint)
        { }

        public DistanceDataElement(double defaultValue, DistanceUnit defaultUnit, Accuracy accuracy)
            : base(defaultValue, defaultUnit, accuracy)
        { }
        
        #region ISignalSolutionQuantityDataElement interface overrides

        public override string TerminatorTitleText
        {
            get { return "Distance"; }
        }
        /// <summary>
        /// Reports only "m", although the table also converts feet, inches, miles and yards.
        /// </summary>
        public override string[] ValidUnits
        {
            get
            {
                return new[] { "m" };
            }
        }
        #endregion
    }
}
