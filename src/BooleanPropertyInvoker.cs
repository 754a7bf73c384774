/*
 * Reads and writes a bool property of T through the base class's getter and setter delegates,
 * converting it to and from bool.TrueString and bool.FalseString.
 */
namespace Agilent.SS.Framework
{
    using System.Reflection;

    internal class BooleanPropertyInvoker<T> : PropertyInvoker<T, bool>
    {
        public BooleanPropertyInvoker(PropertyInfo propertyInfo) :
            base(propertyInfo)
        {
        }

        public override string NonDefault(object target)
        {
            bool actual = this.getDelegate((T)target);
            // Returns null when the value equals DefaultValue; any other value yields its text.
            if (actual == this.DefaultValue)
            {
                return null;
            }

            return actual ? bool.TrueString : bool.FalseString;
        }

        public override string ValueToString(object target)
        {
            return this.getDelegate((T)target) ? bool.TrueString : bool.FalseString;
        }

        public override void StringToValue(object target, string text)
        {
            try
            {
                // The match is exact and case-sensitive, so "true" or null leaves the property
                // unchanged, as does any exception from the setter.
                if (text == bool.TrueString)
                {
                    this.setDelegate((T)target, true);
                }
                else if (text == bool.FalseString)
                {
                    this.setDelegate((T)target, false);
                }
            }
            catch
            {
            }
        }
    }
}
