/*
 * Defines a speed quantity whose conversion table gives each unit's amount per meter per second.
 * The base constructor fills the shared static table when it finds it null and converts by entry
 * ratios. The class also overrides the GUI title and unit list.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class SpeedDataElement : SignalSolutionQuantityDataElement<SpeedUnit>
    {
        protected static Dictionary<SpeedUnit, double> s_unitConversions;

        protected override Dictionary<SpeedUnit, double> CreateUnitConversions()
        {
            Dictionary<SpeedUnit, double> retDictionary = new Dictionary<SpeedUnit, double>();
            retDictionary.Add(SpeedUnit.FeetPerSecond, 1 * 3.280839895);
            // With KilometersPerHour as default, ConvertFrom(10, MetersPerSecond) = 10 × 3.6 / 1 =
            // 36, and ConvertTo(36, MilesPerHour) = 36 × 2.2369 / 3.6 ≈ 22.37.
            retDictionary.Add(SpeedUnit.KilometersPerHour, 1 * 3.6);
            retDictionary.Add(SpeedUnit.MetersPerSecond, 1);
            retDictionary.Add(SpeedUnit.MilesPerHour, 1 * 2.236936292);
            return retDictionary;
        }

        protected override Dictionary<SpeedUnit, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        public SpeedDataElement(double defaultValue,SpeedUnit defaultUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, defaultUnit, accuracy, minConstraint, maxConstraint)
        { }

        public SpeedDataElement(double defaultValue, SpeedUnit defaultUnit, Accuracy accuracy)
            : base(defaultValue, defaultUnit, accuracy)
        {       }

        public override string TerminatorTitleText
        {
            get { return "Speed"; }
        }
        public override string[] ValidUnits
        {
            get
            {
                // Reports only "m/s", though the table also holds feet per second, kilometers per
                // hour and miles per hour.
                return new[] {"m/s"};
            }
        }
    }
}
