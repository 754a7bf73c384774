using System.Collections.Generic;
using System.ServiceModel;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    #region WattDataElement
    /// <summary>
    /// Single-unit quantity element; the only conversion entry is Watt with factor 1, so values
    /// pass through unscaled.
    /// </summary>
    public class WattDataElement : SignalSolutionQuantityDataElement<WattUnit>
    {
        #region Protected Functions and Properties
        /// <summary>
        /// Static, so one table is shared by every WattDataElement instance; it is separate from
        /// the tables of the sibling element classes because each class declares its own field.
        /// </summary>
        protected static Dictionary<WattUnit, double> s_unitConversions;
        /// <summary>
        /// Builds the unit-to-factor table that the base class stores through UnitConversions.
        /// </summary>
        protected override Dictionary<WattUnit, double> CreateUnitConversions()
        {
            return new Dictionary<WattUnit, double>() { { WattUnit.Watt, 1 } };


        }

        /// <summary>
        /// Routes the base class's table to the per-class static field, so setting it on one
        /// instance replaces it for all instances of this class.
        /// </summary>
        protected override Dictionary<WattUnit, double> UnitConversions
        {
            get
            {

                return s_unitConversions;

            }
            set
            {
                s_unitConversions = value;
            }
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Create new quanitity data element with specified units
        /// </summary>
        /// <param name="defaultValue">Default  value</param>
        /// <param name="accuracy">Accuracy</param>
        /// <param name="minConstraint">Minimum value</param>
        /// <param name="maxConstraint">Maximum value</param>
        public WattDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, WattUnit.Watt, accuracy, minConstraint, maxConstraint) { }


        /// <summary>
        /// Create new quantity data element with specified units and accuracy
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Acccuracy</param>
        public WattDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, WattUnit.Watt, accuracy) { }
        #endregion
    }
    #endregion
    #region SampleRateDataElement
    /// <summary>
    /// Single-unit sample rate element; SamplesPerSecond is the only unit and its factor is 1.
    /// </summary>
    public class SampleRateDataElement : SignalSolutionQuantityDataElement<SampleRateUnit>
    {
        #region Protected Functions and Properties
        /// <summary>
        /// Shared by all SampleRateDataElement instances; distinct from the other classes' tables
        /// because it is declared here.
        /// </summary>
        protected static Dictionary<SampleRateUnit, double> s_unitConversions;
        protected override Dictionary<SampleRateUnit, double> CreateUnitConversions()
        {
            return new Dictionary<SampleRateUnit, double>() { { SampleRateUnit.SamplesPerSecond, 1 } };


        }

        /// <summary>
        /// Backs the base class's conversion table with the class-wide static field.
        /// </summary>
        protected override Dictionary<SampleRateUnit, double> UnitConversions
        {
            get
            {

                return s_unitConversions;

            }
            set
            {
                s_unitConversions = value;
            }
        }


        #endregion
        #region Public Functions


        /// <summary>
        /// Create new quantity data element with specified units
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Accuracy</param>
        /// <param name="minConstraint">Minimum value</param>
        /// <param name="maxConstraint">Maximum value</param>
        public SampleRateDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, SampleRateUnit.SamplesPerSecond, accuracy, minConstraint, maxConstraint) { }


        /// <summary>
        /// Create new quantity data element with specified units and accuracy
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Acccuracy</param>
        public SampleRateDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, SampleRateUnit.SamplesPerSecond, accuracy) { }
        #endregion
    }
    #endregion
    #region VrmsDataElement
    /// <summary>
    /// Single-unit RMS voltage element; Vrms is the only unit and its factor is 1.
    /// </summary>
    public class VrmsDataElement : SignalSolutionQuantityDataElement<VrmsUnit>
    {
        #region Protected Functions and Properties
        /// <summary>
        /// One table for every VrmsDataElement, kept apart from the other element types by being
        /// declared in this class.
        /// </summary>
        protected static Dictionary<VrmsUnit, double> s_unitConversions;
        protected override Dictionary<VrmsUnit, double> CreateUnitConversions()
        {
            return new Dictionary<VrmsUnit, double>() { { VrmsUnit.Vrms, 1 } };


        }

        /// <summary>
        /// Get and set go to the static field, so a set from any instance affects all of them.
        /// </summary>
        protected override Dictionary<VrmsUnit, double> UnitConversions
        {
            get
            {

                return s_unitConversions;

            }
            set
            {
                s_unitConversions = value;
            }
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Create new quantity data element with specified units
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Accuracy</param>
        /// <param name="minConstraint">Minimum value</param>
        /// <param name="maxConstraint">Maximum value</param>
        public VrmsDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, VrmsUnit.Vrms, accuracy, minConstraint, maxConstraint) { }


        /// <summary>
        /// Create new quantity data element with specified units and accuracy
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Acccuracy</param>
        public VrmsDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, VrmsUnit.Vrms, accuracy) { }
        #endregion
    }
    #endregion
    #region BitrateDataElement
    /// <summary>
    /// Single-unit bit rate element; BitrateUnit.Bitrate is the only unit and its factor is 1.
    /// </summary>
    public class BitrateDataElement : SignalSolutionQuantityDataElement<BitrateUnit>
    {
        #region Protected Functions and Properties
        /// <summary>
        /// Class-wide conversion table shared by all BitrateDataElement instances.
        /// </summary>
        protected static Dictionary<BitrateUnit, double> s_unitConversions;
        protected override Dictionary<BitrateUnit, double> CreateUnitConversions()
        {
            return new Dictionary<BitrateUnit, double>() { { BitrateUnit.Bitrate, 1 } };


        }

        /// <summary>
        /// Exposes the shared static table to the base class.
        /// </summary>
        protected override Dictionary<BitrateUnit, double> UnitConversions
        {
            get
            {

                return s_unitConversions;

            }
            set
            {
                s_unitConversions = value;
            }
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Create new quantity data element with specified units
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Accuracy</param>
        /// <param name="minConstraint">Minimum value</param>
        /// <param name="maxConstraint">Maximum value</param>
        public BitrateDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, BitrateUnit.Bitrate, accuracy, minConstraint, maxConstraint) { }


        /// <summary>
        /// Create new quantity data element with specified units and accuracy
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Acccuracy</param>
        public BitrateDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, BitrateUnit.Bitrate, accuracy) { }
        #endregion
    }
    #endregion
    #region WavelengthDataElement
    /// <summary>
    /// Single-unit wavelength element; WavelengthUnit.Wavelength is the only unit and its factor is
    /// 1.
    /// </summary>
    public class WavelengthDataElement : SignalSolutionQuantityDataElement<WavelengthUnit>
    {
        #region Protected Functions and Properties
        /// <summary>
        /// Class-wide conversion table shared by all WavelengthDataElement instances.
        /// </summary>
        protected static Dictionary<WavelengthUnit, double> s_unitConversions;
        protected override Dictionary<WavelengthUnit, double> CreateUnitConversions()
        {
            return new Dictionary<WavelengthUnit, double>() { { WavelengthUnit.Wavelength, 1 } };


        }

        /// <summary>
        /// Exposes the shared static table to the base class.
        /// </summary>
        protected override Dictionary<WavelengthUnit, double> UnitConversions
        {
            get
            {

                return s_unitConversions;

            }
            set
            {
                s_unitConversions = value;
            }
        }


        #endregion
        #region Public Functions


        /// <summary>
        /// Create new quantity data element with specified units
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Accuracy</param>
        /// <param name="minConstraint">Minimum value</param>
        /// <param name="maxConstraint">Maximum value</param>
        public WavelengthDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, WavelengthUnit.Wavelength, accuracy, minConstraint, maxConstraint) { }


        /// <summary>
        /// Create new quantity data element with specified units and accuracy
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Acccuracy</param>
        public WavelengthDataElement(double defaultValue, Accuracy accuracy)
            : base(defaultValue, WavelengthUnit.Wavelength, accuracy) { }
        #endregion
    }
    #endregion
}
