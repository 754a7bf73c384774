/*
 * Fixed-value providers used as type arguments: the base forms return 0, false and an empty
 * string, and subclasses override Value to return other constants.
 */
namespace Agilent.SS.Framework
{
    public class IntegerProvider : IValueProvider<int>
    {
        public virtual int Value
        {
            get { return 0; }
        }
    }

    public class BoolState : IValueProvider<bool>
    {
        public virtual bool Value
        {
            get { return false; }
        }

        /// <summary>
        /// Nested toggles; StateOff returns false, the same as BoolState itself.
        /// </summary>
        public class StateOn : BoolState
        {
            public override bool Value
            {
                get { return true; }
            }
        }

        public class StateOff : BoolState
        {
            public override bool Value
            {
                get { return false; }
            }
        }
    }

    public class StringProvider : IValueProvider<string>
    {
        public virtual string Value
        {
            get {return string.Empty;}
        }
    }
}
