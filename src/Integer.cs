/*
 * Encodes a small integer as generic type arguments, one Digit type per decimal place with the
 * most significant first, and reads it back through Value. Each arity builds on the one below it:
 * the last argument is the units digit, and the rest, read as a shorter Integer, is multiplied by
 * ten. Digit.Negative is accepted only in the leading position, where it negates the remaining
 * digits; anywhere else Value throws NotSupportedException. The base class returns 0.
 */
using System;

namespace Agilent.SS.Framework
{
    public class Integer : IValueProvider<int>
    {
        public virtual int Value
        {
            get { return 0; }
        }
    }

    public class Integer<T1> : Integer
        where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                T1 digit = new T1();
                return digit.Value;                
            }
        }
    }

    public class Integer<T2, T1> : Integer
        where T2 : Digit, new()
        where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                if (typeof(T1) == typeof(Digit.Negative))
                    throw new NotSupportedException("T1 should not be Digit.Negative");

                // When the leading argument is Negative, Integer<Digit.Negative, T1> yields minus
                // T1's value, so T2 is not read as a tens digit.
                if (typeof(T2) == typeof(Digit.Negative))
                {
                    T1 digit = new T1();
                    return -digit.Value;
                }
                else
                {
                    T2 digit2 = new T2();
                    // Example: digit values 4 and 2 give 4 * 10 + 2 = 42.
                    int v2 = digit2.Value * 10;

                    T1 digit1 = new T1();
                    return v2 + digit1.Value;
                }
            }
        }
    }

    public class Integer<T3, T2, T1> : Integer
        where T3 : Digit, new()
        where T2 : Digit, new()
        where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                if (typeof(T1) == typeof(Digit.Negative))
                    throw new NotSupportedException("T1 should not be Digit.Negative");

                if (typeof(T2) == typeof(Digit.Negative))
                    throw new NotSupportedException("T2 should not be Digit.Negative");

                if (typeof(T3) == typeof(Digit.Negative))
                    return -(new Integer<T2, T1>()).Value;
                else
                {
                    // Recurses on the leading pair: digit values 1, 2 and 3 give (1 * 10 + 2) * 10
                    // + 3 = 123.
                    int v2 = (new Integer<T3, T2>()).Value * 10;

                    T1 digit1 = new T1();
                    return v2 + digit1.Value;
                }
            }
        }
    }

    public class Integer<T4, T3, T2, T1> : Integer
        where T4 : Digit, new()
        where T3 : Digit, new()
        where T2 : Digit, new()
        where T1 : Digit, new()
    {
        public override int Value
        {
            get
            {
                if (typeof(T1) == typeof(Digit.Negative))
                    throw new NotSupportedException("T1 should not be Digit.Negative");

                if (typeof(T2) == typeof(Digit.Negative))
                    throw new NotSupportedException("T2 should not be Digit.Negative");

                if (typeof(T3) == typeof(Digit.Negative))
                    throw new NotSupportedException("T3 should not be Digit.Negative");

                // A leading Negative negates the three-digit value of T3, T2, T1, and the checks
                // above ensure none of those is Negative.
                if (typeof(T4) == typeof(Digit.Negative))
                    return -(new Integer<T3, T2, T1>()).Value;
                else
                {
                    int v2 = (new Integer<T4, T3, T2>()).Value * 10;

                    T1 digit1 = new T1();
                    return v2 + digit1.Value;
                }
            }
        }
    }
}
