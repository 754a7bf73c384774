using System;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>Replace instance member with a ScpiNode unit feature with the attribute.</summary>
    [System.AttributeUsage(AttributeTargets.Property)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public sealed class UnitDescriptionAttribute : Attribute
    {
        private object[] units;
        /// <summary>
        /// Null unless set, which leaves the returned unit unspecified.
        /// </summary>
        private object returnUnit;

        /// <summary>Gets the available unit descriptions that the source scpi node can accept.</summary>
        public object[] Units
        {
            get { return this.units; }
            private set { this.units = value; }
        }

        /// <summary>Gets or sets the unit of the number returned from scpi nodes.</summary>
        public object ReturnUnit
        {
            get { return this.returnUnit; }
            set { this.returnUnit = value; }
        }

        /// <summary>Creates an instance.</summary>
        /// <param name="units">The available unit descriptors.</param>
        public UnitDescriptionAttribute(params object[] units)
        {
            // Only a null array is rejected; an empty array is accepted and stored.
            if (units == null) throw new ArgumentNullException("units");
            this.Units = units;
        }
    }
}
