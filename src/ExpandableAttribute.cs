using System;

namespace Agilent.SS.Framework
{
    /// <summary>Replace instance member with a ScpiNode expandable feature with the attribute.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [System.AttributeUsage(AttributeTargets.Property)]
    public sealed class ExpandableAttribute : Attribute
    {
        private bool expandable;

        /// <summary>Gets or sets whether the expandable is enabled.
        /// If enabled, the sub-trip will be treated as self object, which can be expanded or pass its children up one level.</summary>
        public bool Expandable
        {
            // Can only be set through the constructor, so the value is fixed once the attribute is
            // created.
            get { return this.expandable; }
            private set { this.expandable = value; }
        }

        /// <summary>Creates an instance.</summary>
        /// <param name="expandable">To enable or disable the expandable.</param>
        public ExpandableAttribute(bool expandable)
        {
            this.Expandable = expandable;
        }
    }
}
