/*
 * Compile-time integer constants: each nested class overrides Value with a fixed number, so a type
 * argument such as Digit.D2 can carry a precision into a converter's constructor. Every nested
 * class derives from Digit, which satisfies the Digit constraint of the generic IntegerProvider
 * forms, where the values D0 to D9 combine into multi-digit numbers.
 */
namespace Agilent.SS.Framework
{
    /// <summary>
    /// Digit itself inherits Value from IntegerProvider and so yields 0, the same as D0.
    /// </summary>
    public class Digit : IntegerProvider
    {
        public class D1 : Digit
        {
            public override int Value
            {
                get { return 1; }
            }
        }

        public class D2 : Digit
        {
            public override int Value
            {
                get { return 2; }
            }
        }

        public class D3 : Digit
        {
            public override int Value
            {
                get { return 3; }
            }
        }

        public class D4 : Digit
        {
            public override int Value
            {
                get { return 4; }
            }
        }

        public class D5 : Digit
        {
            public override int Value
            {
                get { return 5; }
            }
        }

        public class D6 : Digit
        {
            public override int Value
            {
                get { return 6; }
            }
        }

        public class D7 : Digit
        {
            public override int Value
            {
                get { return 7; }
            }
        }

        public class D8 : Digit
        {
            public override int Value
            {
                get { return 8; }
            }
        }

        public class D9 : Digit
        {
            public override int Value
            {
                get { return 9; }
            }
        }

        /// <summary>
        /// D10 to D16 exceed a single digit, so inside a multi-digit IntegerProvider they add to
        /// the place above instead of filling one: IntegerProvider&lt;D1, D12&gt; gives 10 + 12 =
        /// 22.
        /// </summary>
        public class D10 : Digit
        {
            public override int Value
            {
                get { return 10; }
            }
        }

        public class D11 : Digit
        {
            public override int Value
            {
                get { return 11; }
            }
        }

        public class D12 : Digit
        {
            public override int Value
            {
                get { return 12; }
            }
        }

        public class D13 : Digit
        {
            public override int Value
            {
                get { return 13; }
            }
        }

        public class D14 : Digit
        {
            public override int Value
            {
                get { return 14; }
            }
        }

        public class D15 : Digit
        {
            public override int Value
            {
                get { return 15; }
            }
        }

        public class D16 : Digit
        {
            public override int Value
            {
                get { return 16; }
            }
        }

        /// <summary>
        /// Explicit zero, the default decimal count for several converters.
        /// </summary>
        public class D0 : Digit
        {
            public override int Value
            {
                get { return 0; }
            }
        }

        /// <summary>
        /// -1 used directly means unformatted output in ClipDoubleConverter; as the leading
        /// argument of a multi-digit IntegerProvider it negates the remaining digits.
        /// </summary>
        public class Negative : Digit
        {
            public override int Value
            {
                get { return -1; }
            }
        }
    }
}
