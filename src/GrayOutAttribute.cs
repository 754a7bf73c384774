/*
 * Attribute for properties and fields that carries one boolean flag, false when applied without an
 * argument.
 */
using System;

namespace Agilent.SS.Framework
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public sealed class GrayOutAttribute : Attribute
    {
        private readonly bool value;

        public bool Value
        {
            get
            {
                return this.value;
            }
        }
        
        public GrayOutAttribute() : this(false)
        {
        }

        public GrayOutAttribute(bool value)
        {
            this.value = value;
        }

        /// <summary>
        /// Equality depends only on the flag, so two separately created instances with the same
        /// value compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            
            GrayOutAttribute attr = obj as GrayOutAttribute;
            return (attr != null) && (attr.value == value);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }   
    }
}
