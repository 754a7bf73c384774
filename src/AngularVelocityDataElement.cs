/*
 * Defines an angular velocity quantity whose conversion table gives each unit's amount per radian
 * per second. The base constructor fills the shared static table through CreateUnitConversions
 * when it finds the table null, and converts values by ratios of the table's entries.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class AngularVelocityDataElement : SignalSolutionQuantityDataElement<AngularVelocityUnit>
    {
        /// <summary>
        /// Shared by every instance. It is private, so subclasses reach it only through
        /// UnitConversions.
        /// </summary>
        private static Dictionary<AngularVelocityUnit, double> s_unitConversions;

        protected override Dictionary<AngularVelocityUnit, double> CreateUnitConversions()
        {
            var retDictionary = new Dictionary<AngularVelocityUnit, double>();
            retDictionary.Add(AngularVelocityUnit.RadiansPerSecond, 1);
            // 1 / (pi / 180) is about 57.2958, so with radians per second as default, ConvertTo(2,
            // DegreesPerSecond) gives 2 × 57.2958 / 1 ≈ 114.59.
            retDictionary.Add(AngularVelocityUnit.DegreesPerSecond, 1 / 0.01745329251994329576923690768489);

            return retDictionary;
        }

        protected override Dictionary<AngularVelocityUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }
        public AngularVelocityDataElement(double defaultValue, AngularVelocityUnit defaultUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, defaultUnit, accuracy, minConstraint, maxConstraint)
        { }

        public AngularVelocityDataElement(double defaultValue, AngularVelocityUnit defaultUnit, Accuracy accuracy)
            : base(defaultValue, defaultUnit, accuracy)
        { }
    }
}
