/*
 * Defines a sample-count quantity with a single Samples unit fixed by both constructors, so
 * conversions leave values unchanged; the shorter constructor also sets a step provider.
 */
using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    public class SamplesDataElement : SignalSolutionQuantityDataElement<SamplesUnitEnum>
    {
        protected static Dictionary<SamplesUnitEnum, double> s_unitConversions;

        protected override Dictionary<SamplesUnitEnum, double> CreateUnitConversions()
        {
            Dictionary<SamplesUnitEnum, double> retDictionary = new Dictionary<SamplesUnitEnum, double>();
            retDictionary.Add(SamplesUnitEnum.Samples, 1);
            return retDictionary;
        }
        protected override Dictionary<SamplesUnitEnum, double> UnitConversions
        {
            get { return s_unitConversions; }
            set { s_unitConversions = value; }
        }

        public SamplesDataElement(double defaultValue,Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, SamplesUnitEnum.Samples, accuracy, minConstraint, maxConstraint)
        { }

        public SamplesDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, SamplesUnitEnum.Samples, accuracy)
        {
            // Only this constructor installs a LinearSequenceProvider built with 1. The
            // constructor with constraints leaves StepProvider as the base constructor set it.
            this.StepProvider = new LinearSequenceProvider(1);
        }
    }
}
