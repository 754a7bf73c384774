/*
 * Builds multi-digit integers from Digit type arguments, most significant first, so a constant
 * like 12 can be passed as a type argument. Each form multiplies the value of its leading digits
 * by ten and adds the last digit, reusing the next smaller form. Digit.Negative is accepted only
 * as the leading argument, where it negates the value of the rest; anywhere else, reading Value
 * throws NotSupportedException.
 */
using System;

namespace Agilent.SS.Framework
{
    public class IntegerProvider<T1> : IntegerProvider where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                var t1 = new T1();
                return t1.Value;
            }
        }
    }

    public class IntegerProvider<T2, T1> : IntegerProvider where T2 : Digit, new() where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                // The last digit is checked first, so a Negative there throws even if T2 is also
                // Negative.
                if (typeof(T1) == typeof(Digit.Negative))
                    throw new NotSupportedException("T1 should not be Digit.Negative");
                else if (typeof(T2) == typeof(Digit.Negative))
                {
                    // IntegerProvider<Negative, D5> gives -5.
                    var t1 = new T1();
                    return -t1.Value;
                }
                var t2 = new T2();
                // IntegerProvider<D1, D2> gives 1 * 10 + 2 = 12.
                var value = t2.Value * 10;
                var t3 = new T1();
                return value + t3.Value;
            }
        }
    }

    public class IntegerProvider<T3, T2, T1> : IntegerProvider where T3 : Digit, new() where T2 : Digit, new() where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                if (typeof(T1) == typeof(Digit.Negative))
                    throw new NotSupportedException("T1 should not be Digit.Negative");
                else if (typeof(T2) == typeof(Digit.Negative))
                    throw new NotSupportedException("T2 should not be Digit.Negative");
                else if (typeof(T3) == typeof(Digit.Negative))
                {
                    // A leading Negative negates the two-digit value: <Negative, D1, D2> gives
                    // -12.
                    var hundreds = new IntegerProvider<T2, T1>();
                    return -hundreds.Value;
                }
                // <D1, D2, D3> gives 12 * 10 + 3 = 123.
                var tens = new IntegerProvider<T3, T2>();
                var value = tens.Value * 10;
                var units = new T1();
                return value + units.Value;
            }
        }
    }

    public class IntegerProvider<T4, T3, T2, T1> : IntegerProvider where T4 : Digit, new() where T3 : Digit, new() where T2 : Digit, new() where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                if (typeof(T1) == typeof(Digit.Negative))
                    throw new NotSupportedException("T1 should not be Digit.Negative");
                else if (typeof(T2) == typeof(Digit.Negative))
                    throw new NotSupportedException("T2 should not be Digit.Negative");
                else if (typeof(T3) == typeof(Digit.Negative))
                    throw new NotSupportedException("T3 should not be Digit.Negative");
                else if (typeof(T4) == typeof(Digit.Negative))
                {
                    // <Negative, D1, D2, D3> gives -123.
                    var hundreds = new IntegerProvider<T3, T2, T1>();
                    return -hundreds.Value;
                }
                // <D1, D0, D0, D0> gives 100 * 10 + 0 = 1000.
                var tens = new IntegerProvider<T4, T3, T2>();
                var value = tens.Value * 10;
                var units = new T1();
                return value + units.Value;
            }
        }
    }
}
