/*
 * Defines an angle quantity whose conversion table holds each unit's amount per radian. The base
 * constructor fills the shared static table when it finds it null and converts by ratios of
 * entries, so the default unit may be radians or degrees.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class DegreeDataElement : SignalSolutionQuantityDataElement<AngleUnit>
    {
        /// <summary>
        /// One table for this class and any subclass, set when the first instance finds it null.
        /// </summary>
        protected static Dictionary<AngleUnit, double> s_unitConversions;

        protected override Dictionary<AngleUnit, double> CreateUnitConversions()
        {
            Dictionary<AngleUnit, double> retDictionary = new Dictionary<AngleUnit, double>();
            retDictionary.Add(AngleUnit.Radian, 1);
            // About 57.2958 degrees per radian, so pi rad shows as 180 deg.
            retDictionary.Add(AngleUnit.Degree, 1 / 0.01745329251994329576923690768489);
            return retDictionary;
        }

        protected override Dictionary<AngleUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        /// <summary>
        /// With Degree as default, ConvertFrom(pi, Radian) returns pi × 57.2958 / 1 = 180.
        /// </summary>
        public DegreeDataElement(double defaultValue,AngleUnit defaultUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, defaultUnit, accuracy, minConstraint, maxConstraint)
        { }

        public DegreeDataElement(double defaultValue, AngleUnit defaultUnit, Accuracy accuracy)
            : base(defaultValue, defaultUnit, accuracy)
        { }
    }
}
