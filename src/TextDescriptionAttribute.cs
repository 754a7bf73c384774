/*
 * An attribute carrying a description string, compared by value: two instances are equal when
 * their Description values match, and the hash comes from the same string.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    [AttributeUsage(AttributeTargets.All)]
    [Obfuscation(Exclude=true)]
    public class TextDescriptionAttribute : Attribute
    {
        private string description;

        /// <summary>
        /// Equals and GetHashCode read this virtual property rather than the field, so an override
        /// in a derived class changes equality too.
        /// </summary>
        public virtual string Description
        {
            get { return DescriptionValue; }
        }

        /// <summary>
        /// Lets derived classes replace the stored text after construction.
        /// </summary>
        protected string DescriptionValue
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public TextDescriptionAttribute()
            : this(string.Empty)
        {
        }

        public TextDescriptionAttribute(string description)
        {
            this.description = description;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            TextDescriptionAttribute other = obj as TextDescriptionAttribute;
            if (other != null)
            {
                return other.Description == this.Description;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return this.Description.GetHashCode();
        }
    }
}
