using System.Collections.Generic;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Quantity in dB or dBm. Both factors are 1, so switching units relabels the number without
    /// converting it.
    /// </summary>
    public class DbDbmDataElement : SignalSolutionQuantityDataElement<DbDbmUnitEnum>
    {
        #region Protected Functions and Properties
        /// <summary>
        /// Shared by all DbDbmDataElement instances.
        /// </summary>
        protected static Dictionary<DbDbmUnitEnum, double> s_unitConversions;
        protected override Dictionary<DbDbmUnitEnum, double> CreateUnitConversions()
        {
            return new Dictionary<DbDbmUnitEnum, double>() { { DbDbmUnitEnum.dB, 1 }, { DbDbmUnitEnum.dBm, 1} };

            
        }

        /// <summary>
        /// Backs the base class's table with the static field.
        /// </summary>
        protected override Dictionary<DbDbmUnitEnum, double> UnitConversions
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
        /// <param name="defaultUnit">Default unit</param>
        /// <param name="accuracy">Accuracy</param>
        /// <param name="minConstraint">Minimum value</param>
        /// <param name="maxConstraint">Maximum value</param>
        public DbDbmDataElement(double defaultValue, DbDbmUnitEnum defaultUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, defaultUnit, accuracy, minConstraint, maxConstraint) { }


        /// <summary>
        /// Create new quantity data element with specified units and accuracy
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="defaultUnit">Default units.  This should be of type DbDbmUnitEnum</param>
        /// <param name="accuracy">Acccuracy</param>
        public DbDbmDataElement(double defaultValue, DbDbmUnitEnum defaultUnit, Accuracy accuracy)
            : base(defaultValue, defaultUnit, accuracy) { }
        #endregion
    }
}
