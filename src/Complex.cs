/*
 * Defines two value types for complex numbers: Complex with double parts and ComplexF with float
 * parts. Each carries its arithmetic as operators with named static twins (Add, Subtract,
 * Multiply, Divide, Negate, Plus), plus polar helpers and string parsing. Equality compares both
 * parts exactly, while ordering through CompareTo, < and > compares magnitudes only. Parse blanks
 * brackets and '*' in a char array and closes spaces after signs. It then picks a split index
 * between real and imaginary text (group separator, trailing sign or space) and hands it to
 * MakeComplex or MakeComplexF. Each struct has its own private parsing helpers, and they share no
 * state.
 */
using System;
using System.Globalization;

namespace Agilent.SS.Framework
{
    //
    // Summary:
    //     Represents a Complex.
    [Serializable]
    public struct Complex : IComparable, ICloneable
    {
        /// <summary>
        /// Summary: Construction of Complex numbers
        /// </summary>
        public  double Real;
        /// <summary>
        /// Both parts are plain public fields that callers may set directly; assigning a Complex
        /// copies both, and only in-place members such as Normalize change the instance they are
        /// called on.
        /// </summary>
        public  double Imaginary;

        //
        // Summary:
        //     Clones this instance.
        //
        // Remarks:
        //     Defined in  System.ICloneable.Clone in the ICloneable class.
        object  System.ICloneable.Clone()
        {
            // Boxes a fresh copy made with the copy constructor; the result must be unboxed as
            // Complex to be used.
            return new Complex(this);
        }
        /// <summary>
        /// Orders by magnitude only, so values with equal magnitude compare as 0 even when == says
        /// they differ, e.g. (3,4) and (5,0) both have magnitude 5. A null argument ranks below
        /// this value.
        /// </summary>
        public int  CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            if (obj is Complex)
            {
                // Both sides are reduced to their Magnitude and compared as doubles;
                // double.CompareTo treats NaN as smaller than any number.
                return (Magnitude).CompareTo(((Complex)obj).Magnitude);
            }
            if (obj is double)
            {
                // A plain double is taken as a magnitude to compare against, so
                // (3,4).CompareTo(5.0) returns 0 and a negative double ranks below any Complex
                // whose magnitude is not NaN.
                return (Magnitude).CompareTo((double)obj);
            }
            if (obj is float)
            {
                // A float is widened to double before the magnitude comparison.
                return (Magnitude).CompareTo((double)(float)obj);
            }
            // Any other type, including a boxed ComplexF or int, is rejected with
            // ArgumentException.
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Type doesn't match in CompareTo(Object).", new object[0]));
        }
        //
        // Summary:
        //     Defined the < Operator (Less than).
        //
        // Remarks:
        //     This defines a compare on the magnitude of the complex number.
        public  static  bool operator <(Complex left, Complex right)
        {
            // Boxes right to call CompareTo(object), so the ordering is by magnitude; neither <
            // nor > holds for (3,4) and (0,5).
            return left.CompareTo(right) < 0;
        }
        //
        // Summary:
        //     Defined the > Operator (Great than).
        //
        // Remarks:
        //     This defines a compare on the magnitude of the complex number.
        public static bool  operator >(Complex left, Complex right)
        {
            return left.CompareTo(right) > 0;
        }
        public override  string ToString()
        {
            // The sign of the imaginary part becomes the operator and its absolute value the
            // number, so (1,-2) prints as (1 - 2i). Text is formatted with the invariant culture,
            // so pass Parse a provider using '.' decimals, such as CultureInfo.InvariantCulture,
            // to read it back.
            if (Imaginary >= 0.0)
            {
                return string.Format(CultureInfo.InvariantCulture, "({0} + {1}i)", new object[] { Real, Imaginary });
            }
            return string.Format(CultureInfo.InvariantCulture, "({0} - {1}i)", new object[] { Real, -Imaginary });
        }
        public override int GetHashCode()
        {
            // Values equal under == hash the same two doubles and so get equal hashes; swapped
            // parts such as (1,2) and (2,1) also share a hash.
            return Real.GetHashCode() ^ Imaginary.GetHashCode();
        }
        //
        // Summary:
        //     Constructor.
        //
        // Parameters:
        //   real:
        //     Real part.
        //   imaginary:
        //     Imaginary part.
        public Complex(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }
        //
        // Summary:
        //     Copy constructor.
        //
        // Parameters:
        //   source:
        //     Value for Complex;
        public Complex(Complex source)
        {
            Real = source.Real;
            Imaginary = source.Imaginary;
        }
        //
        // Summary:
        //     Gets the magnitude.
        public  double Magnitude
        {
            get
            {
                // Square root of the same sum MagnitudeSquared returns, e.g. (3,4) gives 5;
                // CompareTo and the ordering operators rely on this value.
                return Math.Sqrt((Real * Real) + (Imaginary * Imaginary));
            }
        }
        //
        // Summary:
        //     Gets the magnitude squared.
        public double MagnitudeSquared
        {
            get
            {
                // Same sum as Magnitude without the square root; (3,4) gives 25.
                return (Real * Real) + (Imaginary * Imaginary);
            }
        }
        //
        // Summary:
        //     Gets the phase.
        public double Phase
        {
            get
            {
                // Math.Atan2 takes the imaginary part first and returns radians from -π to π, e.g.
                // (0,1) gives π/2, (-1,0) gives π and (0,0) gives 0.
                return Math.Atan2(Imaginary, Real);
            }
        }
        //
        // Summary:
        //     Gets the complex conjugate.
        public  Complex Conjugate
        {
            get
            {
                // Flips only the imaginary sign, so (3,4) becomes (3,-4); a value times its
                // conjugate has zero imaginary part and MagnitudeSquared as real part.
                return new Complex(Real, -Imaginary);
            }
        }
        //
        // Summary:
        //     Gets the square root.
        public  Complex SquareRoot
        {
            get
            {
                Complex complex;
                // Principal root from the half-angle identities: real part sqrt((|z|+a)/2),
                // imaginary part sqrt((|z|-a)/2). For (3,4), |z| is 5, giving sqrt(4)=2 and
                // sqrt(1)=1, so the root is (2,1).
                double d = Math.Sqrt((Real * Real) + (Imaginary * Imaginary));
                complex.Real = Math.Sqrt(0.5 * (d + Real));
                // The root's imaginary sign follows the input's, so the root of (3,-4) is (2,-1);
                // for (-4,0) the zero imaginary part counts as non-negative and the result is
                // (0,2).
                if (Imaginary >= 0.0)
                {
                    complex.Imaginary = Math.Sqrt(0.5 * (d - Real));
                }
                else
                {
                    complex.Imaginary = -Math.Sqrt(0.5 * (d - Real));
                }
                return complex;
            }
        }
        //
        // Summary:
        //     Defined the explicit double to Complex conversion.
        public static  explicit operator Complex(double value)
        {
            // Being explicit, the conversion needs a cast: (Complex)2.5 yields (2.5,0). Mixed
            // arithmetic with a double uses the dedicated operator overloads instead.
            return new Complex(value, 0.0);
        }
        //
        // Summary:
        //     Defined the == Operator (Comparison of value)
        public static bool  operator ==(Complex left, Complex right)
        {
            // Exact comparison of both parts with no tolerance; a NaN part makes the value unequal
            // to everything, itself included.
            return left.Real == right.Real && left.Imaginary == right.Imaginary;
        }
        //
        // Summary:
        //     Defined the != Operator ("Not" Comparison of value)
        public 
            static bool  operator !=(Complex left, Complex right)
        {
            // Written as the exact negation of ==, so for any pair exactly one of == and != holds,
            // NaN parts included.
            return left.Real != right.Real || !(left.Imaginary == right.Imaginary);        
        }
        //
        // Summary:
        //     Return a bool indicate whether Complex instance represents the same value as
        //     a specified object.
        public  override bool Equals(object obj)
        {
            // Only a boxed Complex can match; a boxed ComplexF or double with the same value
            // returns false. Because this goes through ==, a value with a NaN part is not Equal to
            // itself.
            if ((object)obj == null) return false;
            if (obj is Complex)
            {
                Complex right = (Complex)obj;
                return (this == right);
            }
            return false;
        }
        //
        // Summary:
        //     Return the value of this Complex instance.
        public  static Complex  operator +(Complex value)
        {
            // Unary plus returns the operand unchanged; Plus below is its named form.
            return value;
        }
        public  static Complex  Plus(Complex value)
        {
            return value;
        }
        //
        // Summary:
        //     Add two Complex value
        //
        public  static Complex  operator +(Complex left, double right)
        {
            // A double is added to the real part only, so (1,2) + 3 is (4,2); the next overload
            // gives the same with operands swapped.
            return new Complex(left.Real + right, left.Imaginary);
        }
        public  static Complex  operator +(double left, Complex right)
        {
            return new Complex(right.Real + left, right.Imaginary);
        }
        public  static Complex  operator +(Complex left, Complex right)
        {
            // Adds part by part; Add below repeats the same formula as a named method.
            return new Complex(left.Real + right.Real, left.Imaginary + right.Imaginary);
        }
        public static Complex  Add(Complex left, Complex right)
        {
            return new Complex(left.Real + right.Real, left.Imaginary + right.Imaginary);
        }
        //
        // Summary:
        //     Negates a specified Complex value.
        public  static Complex  operator -(Complex value)
        {
            // Negates both parts, so -(3,-4) is (-3,4); Negate below is the named form.
            return new Complex(-value.Real, -value.Imaginary);
        }
        public  static Complex  Negate(Complex value)
        {
            return new Complex(-value.Real, -value.Imaginary);
        }
        //
        // Summary:
        //     Subtracts a specified Complex value from another specified Complex value.
        //
        public  static Complex  operator -(Complex left, double right)
        {
            // Subtracting a double changes only the real part: (5,2) - 1 is (4,2).
            return new Complex(left.Real - right, left.Imaginary);
        }
        public  static Complex  operator -(double left, Complex right)
        {
            // With the double on the left the imaginary part is negated too: 5 - (1,2) is (4,-2).
            return new Complex(left - right.Real, -right.Imaginary);
        }
        public  static Complex  operator -(Complex left, Complex right)
        {
            // Part-by-part difference; Subtract below is the same formula as a named method.
            return new Complex(left.Real - right.Real, left.Imaginary - right.Imaginary);
        }
        public  static Complex  Subtract(Complex left, Complex right)
        {
            return new Complex(left.Real - right.Real, left.Imaginary - right.Imaginary);
        }
        //
        // Summary:
        //     Multiplies two specified Complex values.
        //
        public  static Complex  operator *(Complex left, double right)
        {
            // Scaling by a real number multiplies both parts, e.g. (1,-2) * 3 is (3,-6).
            return new Complex(right * left.Real, right * left.Imaginary);
        }
        public  static Complex  operator *(double left, Complex right)
        {
            return new Complex(left * right.Real, left * right.Imaginary);
        }
        public  static Complex  operator *(Complex left, Complex right)
        {
            // Uses (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for (1,2)*(3,4) that is (3-8, 4+6) =
            // (-5,10). Multiply below repeats it, and Rotate reaches this operator through *=.
            return new Complex((left.Real * right.Real) - (left.Imaginary * right.Imaginary), (left.Real * right.Imaginary) + (left.Imaginary * right.Real));
        }
        public  static Complex  Multiply(Complex left, Complex right)
        {
            return new Complex((left.Real * right.Real) - (left.Imaginary * right.Imaginary), (left.Real * right.Imaginary) + (left.Imaginary * right.Real));
        }
        //
        // Summary:
        //     Divide two Complex numbers.
        //
        public  static Complex  operator /(Complex left, double right)
        {
            // Only this real-divisor overload tests for zero and throws DivideByZeroException; the
            // Complex-divisor overloads have no such test.
            if (right == 0.0)
            {
                throw new DivideByZeroException();
            }
            return new Complex(left.Real / right, left.Imaginary / right);
        }
        public  static Complex  operator /(Complex left, Complex right)
        {
            // Multiplies left by the conjugate of right and scales by 1/|right|², with the
            // reciprocal computed once. For (1,0)/(0,1): num is 1, real is 1*0+0*1 = 0, imaginary
            // is 0*0-1*1 = -1, giving (0,-1). A zero divisor makes num infinite, giving NaN parts
            // rather than an exception.
            double num = 1.0 / ((right.Real * right.Real) + (right.Imaginary * right.Imaginary));
            // Declared without new; the struct is definitely assigned once both fields are set
            // below.
            Complex complex;
            complex.Real = ((left.Real * right.Real) + (left.Imaginary * right.Imaginary)) * num;
            complex.Imaginary = ((left.Imaginary * right.Real) - (left.Real * right.Imaginary)) * num;
            return complex;
        }
        public  static Complex  Divide(Complex left, Complex right)
        {
            // Named twin of the / operator with the identical formula.
            double num = 1.0 / ((right.Real * right.Real) + (right.Imaginary * right.Imaginary));
            Complex complex;
            complex.Real = ((left.Real * right.Real) + (left.Imaginary * right.Imaginary)) * num;
            complex.Imaginary = ((left.Imaginary * right.Real) - (left.Real * right.Imaginary)) * num;
            return complex;
        }
        //
        // Summary:
        //     Computes a Complex number raised to a specified power.
        public  Complex Pow(double exponent)
        {
            Complex complex;
            // De Moivre form: raising |z|² to exponent/2 gives |z|^exponent without a separate
            // square root, and the phase is multiplied by the exponent. For (0,1) squared, num is
            // 1 and the angle is π, giving -1 with a tiny rounding residue in the imaginary part.
            double num = Math.Pow((Real * Real) + (Imaginary * Imaginary), exponent * 0.5);
            // The phase from Atan2 lies in -π to π, so fractional exponents give the principal
            // value: (-1,0) to the 0.5 is about (0,1), not (0,-1).
            double angle = Math.Atan2(Imaginary, Real) * exponent;
            complex.Real = num * Math.Cos(angle);
            complex.Imaginary = num * Math.Sin(angle);
            return complex;
        }
        public  Complex Pow(Complex exponent)
        {
            // Computes z^w as exp(w·ln z) with w = a + bi: num holds r² and num2 the phase θ, so
            // the magnitude is r^a·e^(-bθ) and the angle is aθ + b·ln r, with ln r taken as half
            // of ln r².
            double num = (Real * Real) + (Imaginary * Imaginary);
            double num2 = Math.Atan2(Imaginary, Real);
            // For base (0,1) and exponent (2,0): num is 1, num2 is π/2, so num3 is 1 and num4 is
            // π, giving about (-1,0), the same as Pow(2.0).
            double num3 = Math.Pow(num, 0.5 * exponent.Real) * Math.Exp(-exponent.Imaginary * num2);
            double num4 = (exponent.Real * num2) + ((0.5 * exponent.Imaginary) * Math.Log(num));
            return new Complex(num3 * Math.Cos(num4), num3 * Math.Sin(num4));
        }
        //
        // Summary:
        //     Rotate a Complex.
        //
        // Parameters:
        //   radian:
        //     The amount of radian for this Complex  rotate.
        public  Complex Rotate(double radian)
        {
            // Multiplies by the unit number cos(radian) + i·sin(radian), which keeps the magnitude
            // and adds radian to the phase; (1,0) rotated by π/2 gives about (0,1). This instance
            // is left unchanged.
            Complex left = new Complex(Real, Imaginary);
            Complex right = new Complex(Math.Cos(radian), Math.Sin(radian));
            left *= right;
            return left;
        }
        //
        // Summary:
        //     Makes the magnitude of a Complex one (unit magnitude).
        public  void Normalize()
        {
            // Divides both parts by the magnitude in place, so (3,4) becomes (0.6,0.8). Because it
            // mutates the struct, calling it on a copy, such as a value returned from a property,
            // changes only that copy.
            double num = Math.Sqrt((Real * Real) + (Imaginary * Imaginary));
            // A zero magnitude is rejected before either part is changed, so the value is still
            // (0,0) when the exception is thrown.
            if (num == 0.0)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Attempt to normalize complex number equal to zero.", new object[0]);
                throw new DivideByZeroException(message);
            }
            Real /= num;
            Imaginary /= num;
        }
        //
        // Summary:
        //     Creates a Complex from a magnitude and a phase.
        //
        // Parameters:
        //   magnitude:
        //     The value to represent the magnitude in polar coordinates.
        //
        //   phase:
        //     The value to represent the phase in polar coordinates.
        public  static Complex  FromPolarCoordinates(double magnitude, double phase)
        {
            // Converts polar to rectangular form: magnitude 2 and phase π give (-2, about 0). A
            // negative magnitude is accepted and points the result the opposite way.
            return new Complex(Math.Cos(phase) * magnitude, Math.Sin(phase) * magnitude);
        }
        public  static  Complex 
              Parse(string s)
        {
            // Passing null makes the full overload use the current culture's number format.
            return Parse(s, null);
        }

        public  static  Complex 
               Parse(string s, IFormatProvider provider)
        {
            // Null input throws ArgumentNullException and an empty string throws FormatException
            // before any culture lookup.
            if (s == null) throw new ArgumentNullException("s");
            if (s.Length == 0) throw new FormatException("not a valid string for Complex to Parse");
            if (provider == null) provider = System.Globalization.NumberFormatInfo.CurrentInfo;

            // GetInstance pulls a NumberFormatInfo from the provider; its sign characters, group
            // separator and decimal separator drive every later step.
            NumberFormatInfo info = NumberFormatInfo.GetInstance(provider);

            // A mutable char array lets the helpers below blank and shift characters in place.
            char[] chars = s.ToCharArray();

            //1. replace 1.45e(-3.3 – 1.4e(-3.45i))   => 1.45e -3.3 – 1.4e -3.45i
            string charsReplace = @"()[]*";
            // Brackets and '*' become spaces, so (1+2i) turns into ' 1+2i '.
            Replace(chars, charsReplace.ToCharArray(), ' ');
            // Shifts the whole text left one place whenever it starts with a space, moving leading
            // spaces to the end. The outer loop caps this at chars.Length passes, so ' 1+2i '
            // becomes '1+2i  ' and all-space input stays all spaces.
            for (int i = 0; i < chars.Length;i++ )
            {
                if (chars[0] == ' ')
                {
                    for (int j = 1; j < chars.Length; j++) chars[j - 1] = chars[j];
                    chars[chars.Length - 1] = ' ';
                }
            }

            // Closes gaps after signs, so '1 - 2i' becomes '1 -2i ' and each sign sits next to its
            // number for the split search.
            RemoveSpacesAfterSignBeforeDigit(chars, info);

            // The first 'i' or 'j' marks the imaginary part; both letters are accepted.
            int ixIj = IndexOfAny(chars, new char[] { 'i', 'j' });
            // The culture's group separator, ',' under the invariant culture, is used as an
            // explicit divider between real and imaginary text.
            char numSeparator = info.NumberGroupSeparator[0];
            int ixSeperator = IndexOf(chars, numSeparator);
            // if there is an i or j in the string then there must be an imaginary part
            if (ixIj >= 0)
            {
                // A separator after position 0 and before the i/j splits there directly: under the
                // invariant culture '3,4i' has the separator at 1 and i at 3, giving (3,4).
                if (ixSeperator >= 1 && ixSeperator < ixIj)
                {
                    return MakeComplex(chars, ixSeperator, info, true);
                }
                // Otherwise the last '+' or '-' before the i/j that does not follow an exponent
                // marker is taken as the split, so "1e-3+2e-4i" splits at the '+'.
                ixSeperator = LastIndexOfAny(chars, new char[] { info.PositiveSign[0], info.NegativeSign[0] });
                // A sign right after 'e' or 'E' belongs to an exponent, so the search repeats in
                // the prefix before it. For '2-1e-3i' the last sign, at 4, follows 'e'; the next
                // one left, at 1, follows '2', so the result is (2,-0.001).
                while (ixSeperator > 0 && (chars[ixSeperator - 1] == 'e' || chars[ixSeperator - 1] == 'E'))
                    ixSeperator = LastIndexOfAny(SubCharArray(chars, 0, ixSeperator), new char[] { info.PositiveSign[0], info.NegativeSign[0] });
                // A sign found after the first i/j is not used as the split, and the text is then
                // treated as one imaginary number.
                if (ixSeperator > ixIj)
                    ixSeperator = -1;

                // Index 0 is excluded because a leading sign, as in '-2i', is the number's own
                // sign rather than a divider.
                if (ixSeperator > 0)
                {
                    // Make sure it did not catch a positive or negative in the mantissa of a number!

                    bool anyDigit = false;
                    // The split is accepted only when some ASCII digit precedes it; otherwise the
                    // text falls through to the single-imaginary case.
                    for (int i = 0; i < ixSeperator; i++)
                    {
                        if (IsDigit(chars[i]))
                            anyDigit = true;
                    }
                    if (anyDigit)
                    {
                        return MakeComplex(chars, ixSeperator, info, true);
                    }
                }
                // single number with j, so must be entirely imaginary
                Replace(chars, new char[] { 'i', 'j', numSeparator }, ' ');

                // A bare 'i' leaves nothing and means 1; a bare sign, as in '-i', becomes '-1',
                // giving (0,-1).
                string number = new string(chars).Trim();
                if (number.Length == 0)
                    number = "1";
                else if (number == info.NegativeSign || number == info.PositiveSign)
                    number += "1";

                // Leftover text that double.Parse cannot read, such as stray letters, surfaces as
                // its FormatException.
                return new Complex(0.0, double.Parse(number, info));
            }
            else
            {
                // no i or j is in the string so must be a phasor or scaler
                if (ixSeperator < 0) ixSeperator = IndexOf(chars, ' ');
                // Without i or j, the split falls back to the first space when no group separator
                // was found; with no split at all the whole text is one real number, so '5' gives
                // (5,0).
                if (ixSeperator < 0)
                {
                    string number = new string(chars);
                    return new Complex(double.Parse(number, info), 0.0);
                }
                else
                {
                    // The two numbers become the real and imaginary parts as written, with no
                    // polar conversion: '3 4' gives (3,4), and '(5)' reaches here through its
                    // trailing space and gives (5,0).
                    return MakeComplex(chars, ixSeperator, info, false);
                }
            }
        }

        /// <summary>
        /// Wherever a sign is followed by spaces, the rest of the array shifts left one place per
        /// pass until a non-space follows the sign, and freed slots at the end fill with spaces.
        /// Thus '- 3' becomes '-3 '. The array length never changes.
        /// </summary>
        private  static void RemoveSpacesAfterSignBeforeDigit(char[] c, NumberFormatInfo info)
        {
            // remove spaces after +,- symbols that are needed for positive values in scientific format.
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == info.NegativeSign[0] || c[i] == info.PositiveSign[0])
                {
                    int j = i + 1;
                    // j stays at the slot after the sign; each pass pulls the next character into
                    // it, so the loop ends once that slot holds a non-space.
                    while (j < c.Length && c[j] == ' ')
                    {
                        bool onlySpaces = true;
                        for (int k = j; k + 1 < c.Length; k++)
                        {
                            c[k] = c[k + 1];
                            if (c[k] != ' ')
                                onlySpaces = false;
                            c[k + 1] = ' ';
                        }
                        // When everything after the sign is blank a shift changes nothing, so this
                        // exit ends the loop for input such as '3 -  '.
                        if (onlySpaces)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites in place every occurrence of each old character with newValue; the caller's
        /// array is changed.
        /// </summary>
        private  static void Replace(char[] c, char[] oldValue, char newValue)
        {
            foreach (char i in oldValue)
            {
                for (int j = 0; j < c.Length; j++)
                    if (c[j] == i)
                        c[j] = newValue;
            }
        }

        /// <summary>
        /// Returns the first index holding any pattern character, or -1 when none occurs.
        /// </summary>
        private  static int IndexOfAny(char[] c, char[] pattern)
        {
            for (int i = 0; i < c.Length; i++)
            {
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (c[i] == pattern[j]) return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Scans from the end and returns the last index holding any pattern character, or -1.
        /// </summary>
        private  static int LastIndexOfAny(char[] c, char[] pattern)
        {
            for (int i = c.Length - 1; i >= 0; i--)
            {
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (c[i] == pattern[j]) return i;
                }
            }
            return -1;
        }
        private  static int IndexOf(char[] c, char pattern)
        {
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == pattern) return i;
            }
            return -1;
        }
        /// <summary>
        /// Accepts only ASCII 0 to 9, whatever the culture.
        /// </summary>
        private  static bool IsDigit(char c)
        {
            return ('0' <= c && c <= '9');
        }
        /// <summary>
        /// Splits c at ixSeperator into real and imaginary text and parses each with info;
        /// containsIJ decides whether empty imaginary text means 1, an 'i' with no coefficient, or
        /// 0.
        /// </summary>
        private  static Complex MakeComplex(char[] c, int ixSeperator, NumberFormatInfo info, bool containsIJ)
        {
            string numSep = "ij" + info.NumberGroupSeparator;
            // Blanks i, j and the group separator in the caller's array before splitting, so a
            // separator divider turns into a space while a sign divider stays as the imaginary
            // part's sign.
            Replace(c, numSep.ToCharArray(), ' ');
            char[] realPart = SubCharArray(c, 0, ixSeperator);
            char[] imagPart = SubCharArray(c, ixSeperator, c.Length - ixSeperator);
            string s = new string(realPart).Trim();
            // Empty real text means 0: under the invariant culture ',4' has the separator at 0
            // and, with no i or j, gives (0,4).
            if (s.Length == 0)
                s = "0";
            double real = double.Parse(s, info);
            // Blanking i/j can leave spaces right after a sign in the imaginary slice, so they are
            // closed up again before parsing.
            RemoveSpacesAfterSignBeforeDigit(imagPart, info);
            s = new string(imagPart).Trim();
            // Empty imaginary text gives 1 when an i or j was present, so '3,i' gives (3,1), and 0
            // otherwise, so '3,' gives (3,0).
            if (s.Length == 0)
            {
                if (containsIJ)
                    s = "1";
                else
                    s = "0";
            }
            else if (containsIJ && s == info.NegativeSign || s == info.PositiveSign)
            {
                // A lone sign stands for a unit coefficient, so '3-i' splits at 1 and its
                // imaginary text '-' becomes '-1', giving (3,-1).
                s += "1";
            }
            double imaginary = double.Parse(s, info);

            return new Complex(real, imaginary);
        }

        private  static char[] SubCharArray(char[] c, int index, int length)
        {
            // Copies length characters starting at index into a new array; the source is not
            // changed.
            char[] ch = new char[length];
            Array.Copy(c, index, ch, 0, length);
            return ch;
        }

        public  static Complex Zero
        {
            get
            {
                // Returns a new zero value on every read.
                return new Complex(0.0, 0.0);
            }
        }
        public  static Complex I
        {
            get
            {
                return new Complex(0.0, 1.0);
            }
        }
    }
    //
    // Summary:
    //     Represents a Complex with single precision.
    [Serializable]
    public struct ComplexF : IComparable, ICloneable
    {
        //
        // Summary:
        //     Construction
        public  float Real;
        /// <summary>
        /// Single-precision counterpart of Complex with the same members; most arithmetic runs in
        /// float, while square roots, angles and powers go through double and are cast back.
        /// </summary>
        public  float Imaginary;

        object System.ICloneable.Clone()
        {
            // Boxes a fresh copy made with the copy constructor.
            return new ComplexF(this);
        }

        /// <summary>
        /// Orders by magnitude as Complex does, but a boxed Complex is not accepted here and throws
        /// ArgumentException.
        /// </summary>
        public  int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            if (obj is ComplexF)
            {
                return ((float)(this).Magnitude).CompareTo(((ComplexF)obj).Magnitude);
            }
            if (obj is double)
            {
                // A double is compared against the float magnitude widened to double;
                // (3,4).CompareTo(5.0) returns 0 because 5 is exact in float.
                return ((double)(this).Magnitude).CompareTo((double)obj);
            }
            if (obj is float)
            {
                return ((float)(this).Magnitude).CompareTo((float)obj);
            }
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Type doesn't match in CompareTo(Object).", new object[0]));
       
        }

        /// <summary>
        /// Compares magnitudes through CompareTo, boxing right as Complex does.
        /// </summary>
        public  static bool  operator <(ComplexF left, ComplexF right)
        {
            return left.CompareTo(right) < 0;
        }
        public  static bool  operator >(ComplexF left, ComplexF right)
        {
            return left.CompareTo(right) > 0;
        }

        public override string ToString()
        {
            if (Imaginary >= 0.0)
            {
                // Same text layout as Complex.ToString, with float values formatted by the
                // invariant culture.
                return string.Format(CultureInfo.InvariantCulture, "({0} + {1}i)", Real, Imaginary);
            }
            return string.Format(CultureInfo.InvariantCulture, "({0} - {1}i)", Real, -Imaginary);
        }

        public override int GetHashCode()
        {
            return Real.GetHashCode() ^ Imaginary.GetHashCode();
        }

        //
        // Summary:
        //     Creates a complex with single precision.
        //
        // Parameters:
        //   real:
        //     The value as real part.
        //
        //   imaginary:
        //     The value as imaginary part.
        public ComplexF(float real, float imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }
        //
        // Summary:
        //     Copy constructor.
        //
        // Parameters:
        //   value:
        //     Complex to be copied.
        public ComplexF(ComplexF value)
        {
            Real = value.Real;
            Imaginary = value.Imaginary;
        }


        //
        // Summary:
        //     Gets the magnitude.
        public  float Magnitude
        {
            get
            {
                // The sum of squares is formed in float before widening, so parts of about 2e19 or
                // more already overflow: (2e19,0) has a Magnitude of infinity.
                return (float)Math.Sqrt((double)((Real * Real) + (Imaginary * Imaginary)));
            }
        }
        //
        // Summary:
        //     Gets the magnitude squared.
        public float MagnitudeSquared
        {
            get
            {
                // Stays in float throughout; (3,4) gives 25.
                return (Real * Real) + (Imaginary * Imaginary);
            }
        }
        //
        // Summary:
        //     Gets the phase.
        public float Phase
        {
            get
            {
                // Atan2 runs in double and is rounded to float, so the range is still -π to π.
                return (float)Math.Atan2((double)Imaginary, (double)Real);
            }
        }
        //
        // Summary:
        //     Gets the complex conjugate
        public ComplexF Conjugate
        {
            get
            {
                return new ComplexF(Real, -Imaginary);
            }
        }
        //
        // Summary:
        //     Gets the square root of the complex value.
        public ComplexF SquareRoot
        {
            get
            {
                ComplexF complexf;
                // Same half-angle method as Complex.SquareRoot, so (3,4) gives (2,1); the
                // magnitude sum is float but the square roots are taken in double.
                double num2 = Math.Sqrt((double)((Real * Real) + (Imaginary * Imaginary)));
                complexf.Real = (float)Math.Sqrt((double)(0.5 * (num2 + Real)));
                if (Imaginary >= 0.0)
                {
                    complexf.Imaginary = (float)Math.Sqrt((double)(0.5 * (num2 - Real)));
                }
                else
                {
                    complexf.Imaginary = -((float)Math.Sqrt((double)(0.5 * (num2 - Real))));
                }
                return complexf;
            }
        }

        //
        // Summary:
        //     Explicit cast of single precision value to ComplexF structure.
        //
        // Parameters:
        //   value:
        //     singe precision value.
        //
        // Returns:
        //     Returns a ComplexF structure with Real part assigned by the value and Imaginary
        //     part equals to 0.
        public static explicit operator ComplexF(float value)
        {
            // Needs a cast: (ComplexF)2.5f gives (2.5,0). No conversion between ComplexF and
            // Complex is defined in either struct.
            return new ComplexF(value, 0f);
        }
        public static bool operator ==(ComplexF left, ComplexF right)
        {
            // Exact float comparison of both parts, with the same NaN behavior as Complex.
            return (left.Real == right.Real) && (left.Imaginary == right.Imaginary);
        }

        public static bool operator !=(ComplexF left, ComplexF right)
        {
            return (left.Real != right.Real) || !(left.Imaginary == right.Imaginary);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed ComplexF matches; a Complex with equal parts returns false.
            if ((object)obj == null) return false;
            if (obj is ComplexF)
            {
                ComplexF right = (ComplexF)obj;
                return (this == right);
            }
            return false;
        }

        public static ComplexF  operator +(ComplexF value)
        {
            return value;
        }

        public static ComplexF  Plus(ComplexF value)
        {
            return value;
        }

        public static ComplexF operator +(ComplexF left, float right)
        {
            // Adding a float changes only the real part, in either operand order.
            return new ComplexF(left.Real + right, left.Imaginary);
        }

        public static ComplexF
          operator +(float left, ComplexF right)
        {
            return new ComplexF(right.Real + left, right.Imaginary);
        }

        public static ComplexF  operator +(ComplexF left, ComplexF right)
        {
            return new ComplexF(left.Real + right.Real, left.Imaginary + right.Imaginary);
        }

        public static ComplexF
               Add(ComplexF left, ComplexF right)
        {
            return new ComplexF(left.Real + right.Real, left.Imaginary + right.Imaginary);
        }

        public static ComplexF operator -(ComplexF value)
        {
            return new ComplexF(-value.Real, -value.Imaginary);
        }

        public static ComplexF Negate(ComplexF value)
        {
            return new ComplexF(-value.Real, -value.Imaginary);
        }

        public static ComplexF operator -(ComplexF left, float right)
        {
            return new ComplexF(left.Real - right, left.Imaginary);
        }

        public static ComplexF operator -(float left, ComplexF right)
        {
            // A float on the left negates the imaginary part too: 5f - (1,2) is (4,-2).
            return new ComplexF(left - right.Real, -right.Imaginary);
        }

        public static ComplexF operator -(ComplexF left, ComplexF right)
        {
            return new ComplexF(left.Real - right.Real, left.Imaginary - right.Imaginary);
        }

        public static ComplexF Subtract(ComplexF left, ComplexF right)
        {
            return new ComplexF(left.Real - right.Real, left.Imaginary - right.Imaginary);
        }

        public static ComplexF operator *(ComplexF left, float right)
        {
            return new ComplexF(right * left.Real, right * left.Imaginary);
        }

        public static ComplexF operator *(float left, ComplexF right)
        {
            return new ComplexF(left * right.Real, left * right.Imaginary);
        }

        public static ComplexF operator *(ComplexF left, ComplexF right)
        {
            // Same product formula as Complex, computed in float; Multiply repeats it.
            return new ComplexF((left.Real * right.Real) - (left.Imaginary * right.Imaginary), (left.Real * right.Imaginary) + (left.Imaginary * right.Real));
        }
        public static ComplexF
        Multiply(ComplexF left, ComplexF right)
        {
            return new ComplexF((left.Real * right.Real) - (left.Imaginary * right.Imaginary), (left.Real * right.Imaginary) + (left.Imaginary * right.Real));
        }

        public static ComplexF operator /(ComplexF left, float right)
        {
            // Only the float-divisor overload throws on zero; the ComplexF-divisor overloads have
            // no such test.
            if (right == 0f)
            {
                throw new DivideByZeroException();
            }
            return new ComplexF(left.Real / right, left.Imaginary / right);
        }
        public static ComplexF
              operator /(ComplexF left, ComplexF right)
        {
            // Conjugate method as in Complex, in float arithmetic; a zero divisor gives NaN parts
            // rather than an exception.
            float num = 1f / ((right.Real * right.Real) + (right.Imaginary * right.Imaginary));
            ComplexF complexf;
            complexf.Real = ((left.Real * right.Real) + (left.Imaginary * right.Imaginary)) * num;
            complexf.Imaginary = ((left.Imaginary * right.Real) - (left.Real * right.Imaginary)) * num;
            return complexf;
        }
        public static ComplexF Divide(ComplexF left, ComplexF right)
        {
            float num = 1f / ((right.Real * right.Real) + (right.Imaginary * right.Imaginary));
            ComplexF complexf;
            complexf.Real = ((left.Real * right.Real) + (left.Imaginary * right.Imaginary)) * num;
            complexf.Imaginary = ((left.Imaginary * right.Real) - (left.Real * right.Imaginary)) * num;
            return complexf;

        }

        public ComplexF Pow(float exponent)
        {
            ComplexF complexf;
            // Magnitude power and angle are computed in double from the float inputs and rounded
            // to float only at the end; exponent * 0.5 is evaluated in double.
            double num = Math.Pow((double)((Real * Real) + (Imaginary * Imaginary)), (double)(exponent * 0.5));
            double angle = Math.Atan2((double)Imaginary, (double)Real) * exponent;
            complexf.Real = (float)(num * Math.Cos(angle));
            complexf.Imaginary = (float)(num * Math.Sin(angle));
            return complexf;
        }

        public ComplexF
      Pow(ComplexF exponent)
        {
            // Same exp(w·ln z) method as Complex.Pow(Complex), with the squared magnitude summed
            // in float and the rest in double.
            double num = (Real * Real) + (Imaginary * Imaginary);
            double num2 = Math.Atan2((double)Imaginary, (double)Real);
            double num3 = Math.Pow(num, 0.5 * exponent.Real) * Math.Exp(-exponent.Imaginary * num2);
            double angle = (exponent.Real * num2) + ((0.5 * exponent.Imaginary) * Math.Log(num));
            return new ComplexF((float)(num3 * Math.Cos(angle)), (float)(num3 * Math.Sin(angle)));
        }

        public ComplexF Rotate(float radian)
        {
            ComplexF left = new ComplexF(Real, Imaginary);
            // The rotation factor's cosine and sine are rounded to float before multiplying, so
            // repeated rotations accumulate float rounding.
            ComplexF right = new ComplexF((float)Math.Cos((double)radian), (float)Math.Sin((double)radian));
            left *= right;
            return left;
        }

        public void Normalize()
        {
            // The magnitude is formed in float before the zero test, so a value like (1e-30,0),
            // whose square underflows to 0 in float, also throws here.
            float num = (float)Math.Sqrt((double)((Real * Real) + (Imaginary * Imaginary)));
            if (num == 0f)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Attempt to normalize complex number equal to zero.", new object[0]);
                throw new DivideByZeroException(message);
            }
            Real /= num;
            Imaginary /= num;
        }


        //
        // Summary:
        //     Returns a new ComplexF structure from a magnitude and a phase.
        //
        // Parameters:
        //   magnitude:
        //     The value to represent the magnitude in polar coordinates.
        //
        //   phase:
        //     The value to represent the phase in polar coordinates.
        //
        // Returns:
        //     Returns a new ComplexF structure.
        public static ComplexF
              FromPolarCoordinates(float magnitude, float phase)
        {
            // Polar to rectangular in double, with each part rounded to float.
            return new ComplexF((float)(Math.Cos((double)phase) * magnitude), (float)(Math.Sin((double)phase) * magnitude));
         }

        public static ComplexF
         Parse(string s)
        {
            // A null provider means the current culture, as in Complex.Parse.
            return Parse(s, null);
        }

        public static ComplexF
               Parse(string s, IFormatProvider provider)
        {
            // Same preconditions as Complex.Parse.
            if (s == null) throw new ArgumentNullException("s");
            if (s.Length == 0) throw new FormatException("not a valid string for ComplexF to Parse");
            if (provider == null) provider = System.Globalization.NumberFormatInfo.CurrentInfo;

            NumberFormatInfo info = NumberFormatInfo.GetInstance(provider);

            char[] chars = s.ToCharArray();

            //1. replace 1.45e(-3.3 – 1.4e(-3.45i))   => 1.45e -3.3 – 1.4e -3.45i
            string charsReplace = @"()[]*";
            // Same cleanup as Complex.Parse: brackets and '*' become spaces, then leading spaces
            // move to the end.
            Replace(chars, charsReplace.ToCharArray(), ' ');
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[0] == ' ')
                {
                    for (int j = 1; j < chars.Length; j++) chars[j - 1] = chars[j];
                    chars[chars.Length - 1] = ' ';
                }
            }

            // Sign gaps are closed before the i/j and separator are located.
            RemoveSpacesAfterSignBeforeDigit(chars, info);
            int ixIj = IndexOfAny(chars, new char[] { 'i', 'j' });
            char numSeparator = info.NumberGroupSeparator[0];
            int ixSeperator = IndexOf(chars, numSeparator);
            // if there is an i or j in the string then there must be an imaginary part
            if (ixIj >= 0)
            {
                // Split rules match Complex.Parse, so '3,4i' under the invariant culture gives
                // (3,4).
                if (ixSeperator >= 1 && ixSeperator < ixIj)
                {
                    return MakeComplexF(chars, ixSeperator, info, true);
                }
                ixSeperator = LastIndexOfAny(chars, new char[] { info.PositiveSign[0], info.NegativeSign[0] });
                // Exponent signs are skipped as in Complex.Parse, so '2-1e-3i' splits at 1.
                while (ixSeperator > 0 && (chars[ixSeperator - 1] == 'e' || chars[ixSeperator - 1] == 'E'))
                    ixSeperator = LastIndexOfAny(SubCharArray(chars, 0, ixSeperator), new char[] { info.PositiveSign[0], info.NegativeSign[0] });
                if (ixSeperator > ixIj)
                    ixSeperator = -1;

                if (ixSeperator > 0)
                {
                    // Make sure it did not catch a positive or negative in the mantissa of a number!

                    bool anyDigit = false;
                    for (int i = 0; i < ixSeperator; i++)
                    {
                        if (IsDigit(chars[i]))
                            anyDigit = true;
                    }
                    if (anyDigit)
                    {
                        return MakeComplexF(chars, ixSeperator, info, true);
                    }
                }
                // single number with j, so must be entirely imaginary
                Replace(chars, new char[] { 'i', 'j', numSeparator }, ' ');

                // Pure imaginary text: empty means 1 and a bare sign means plus or minus 1.
                string number = new string(chars).Trim();
                if (number.Length == 0)
                    number = "1";
                else if (number == info.NegativeSign || number == info.PositiveSign)
                    number += "1";

                // float.Parse reads the coefficient with info; leftover characters surface as its
                // FormatException.
                return new ComplexF(0.0f, float.Parse(number, info));
            }
            else
            {
                // no i or j is in the string so must be a phasor or scaler
                if (ixSeperator < 0) ixSeperator = IndexOf(chars, ' ');
                if (ixSeperator < 0)
                {
                    string number = new string(chars);
                    return new ComplexF(float.Parse(number, info), 0.0f);
                }
                else
                {
                    // Two numbers become the real and imaginary parts as written, with no polar
                    // conversion.
                    return MakeComplexF(chars, ixSeperator, info, false);
                }
            }
        }

        /// <summary>
        /// Same in-place sign-gap closing as Complex.RemoveSpacesAfterSignBeforeDigit.
        /// </summary>
        private static void RemoveSpacesAfterSignBeforeDigit(char[] c, NumberFormatInfo info)
        {
            // remove spaces after +,- symbols that are needed for positive values in scientific format.
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == info.NegativeSign[0] || c[i] == info.PositiveSign[0])
                {
                    int j = i + 1;
                    while (j < c.Length && c[j] == ' ')
                    {
                        bool onlySpaces = true;
                        for (int k = j; k + 1 < c.Length; k++)
                        {
                            c[k] = c[k + 1];
                            if (c[k] != ' ')
                                onlySpaces = false;
                            c[k + 1] = ' ';
                        }
                        if (onlySpaces)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same in-place replacement as the Complex helper; the caller's array is changed.
        /// </summary>
        private static void Replace(char[] c, char[] oldValue, char newValue)
        {
            foreach (char i in oldValue)
            {
                for (int j = 0; j < c.Length; j++)
                    if (c[j] == i)
                        c[j] = newValue;
            }
        }

        private static int IndexOfAny(char[] c, char[] pattern)
        {
            for (int i = 0; i < c.Length; i++)
            {
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (c[i] == pattern[j]) return i;
                }
            }
            return -1;
        }
        private static int LastIndexOfAny(char[] c, char[] pattern)
        {
            for (int i = c.Length - 1; i >= 0; i--)
            {
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (c[i] == pattern[j]) return i;
                }
            }
            return -1;
        }
        private static int IndexOf(char[] c, char pattern)
        {
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == pattern) return i;
            }
            return -1;
        }
        private static bool IsDigit(char c)
        {
            return ('0' <= c && c <= '9');
        }
        /// <summary>
        /// Float version of MakeComplex with the same split, empty-part and lone-sign rules.
        /// </summary>
        private static ComplexF MakeComplexF(char[] c, int ixSeperator, NumberFormatInfo info, bool containsIJ)
        {
            string numSep = "ij" + info.NumberGroupSeparator;
            Replace(c, numSep.ToCharArray(), ' ');
            char[] realPart = SubCharArray(c, 0, ixSeperator);
            char[] imagPart = SubCharArray(c, ixSeperator, c.Length - ixSeperator);
            string s = new string(realPart).Trim();
            if (s.Length == 0)
                s = "0";
            // Each part is parsed with float.Parse using info.
            float real = float.Parse(s, info);
            RemoveSpacesAfterSignBeforeDigit(imagPart, info);
            s = new string(imagPart).Trim();
            if (s.Length == 0)
            {
                if (containsIJ)
                    s = "1";
                else
                    s = "0";
            }
            else if (containsIJ && s == info.NegativeSign || s == info.PositiveSign)
            {
                s += "1";
            }
            float imaginary = float.Parse(s, info);

            return new ComplexF(real, imaginary);
        }

        private static char[] SubCharArray(char[] c, int index, int length)
        {
            char[] ch = new char[length];
            Array.Copy(c, index, ch, 0, length);
            return ch;
        }


        //
        // Summary:
        //     Represents a complex with zero.
        public static ComplexF Zero
        {
            get
            {
                // A new zero value on each read.
                return new ComplexF(0f, 0f);
            }
        }
        //
        // Summary:
        //     Represents an imaginary number.
        public static ComplexF I
        {
            get
            {
                return new ComplexF(0f, 1f);
            }
        }
    }


}
