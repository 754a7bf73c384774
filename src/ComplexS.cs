using System;
using System.Linq;
using System.Globalization;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// A 16-bit complex (real and imaginary) signed integer.
    /// </summary>
    [Serializable]
    public struct ComplexS : IComparable, ICloneable
    {
        /// <summary>
        /// The real part of the complex signed integer.
        /// </summary>
        public short Real;

        /// <summary>
        /// The imaginary part of the complex signed integer.
        /// </summary>
        public short Imaginary;


        #region ICloneable Members

        object ICloneable.Clone()
        {
            return new ComplexS(this);
        }

        /// <summary>
        /// Orders by magnitude only, so (3,4) and (5,0) compare as 0 even though == reports them
        /// unequal. Null sorts first, and any type other than ComplexS, double or float throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Null is considered less than any instance.
            if (obj == null)
            {
                return 1;
            }

            // If the type of obj matches the type of the current instance, use regular compare methodology
            if (obj is ComplexS)
            {
                return this.Magnitude.CompareTo(((ComplexS)obj).Magnitude);
            }
            else if (obj is double)
            {
                return this.Magnitude.CompareTo((double)obj);
            }
            else if (obj is float)
            {
                return this.Magnitude.CompareTo((double)(float)obj);

            }
            else throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                "Type doesn't match in CompareTo(Object)."));

        }

        public static bool operator <(ComplexS left, ComplexS right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(ComplexS left, ComplexS right)
        {
            return left.CompareTo(right) > 0;
        }


        #endregion


        /// <summary>
        /// Returns a string representation of this complex number.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> of the form "(re + imi)".
        /// </returns>
        public override string ToString()
        {
            if (this.Imaginary >= 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "({0} + {1}i)", this.Real, this.Imaginary);
            }
            else
            {
                // -Imaginary is promoted to int, so -32768 prints as "- 32768i".
                return string.Format(CultureInfo.InvariantCulture, "({0} - {1}i)", this.Real, -this.Imaginary);
            }
        }


        #region Object Overrides

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal values give equal hashes. Swapped parts such as (1,2) and (2,1) collide.
            return this.Real.GetHashCode() ^ this.Imaginary.GetHashCode();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexS"/> struct.
        /// </summary>
        /// <param name="real">
        /// A 16-bit signed integer that is the value of the real part of the complex number.
        /// </param>
        /// <param name="imaginary">
        /// A 16-bit signed integer that is the value of the imaginary part of the complex number.
        /// </param>
        public ComplexS(short real, short imaginary)
        {
            this.Real = real;
            this.Imaginary = imaginary;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexS"/> struct.
        /// </summary>
        /// <param name="value">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        public ComplexS(ComplexS value)
        {
            this.Real = value.Real;
            this.Imaginary = value.Imaginary;
        }
        #endregion


        /// <summary>
        /// Gets the magnitude (or absolute value) of a complex number. This is the same
        /// as the length of a vector with the real number as the x-coordinate and 
        /// imaginary number as y-coordinate.
        /// </summary>
        public double Magnitude
        {
            get
            {
                return System.Math.Sqrt(
                    ((double)this.Real * (double)this.Real) + ((double)this.Imaginary * (double)this.Imaginary));
            }
        }


        /// <summary>
        /// Gets the squared magnitude (or squared absolute value) of a complex number.
        /// </summary>
        public double MagnitudeSquared
        {
            get
            {
                return ((double)this.Real * (double)this.Real) + ((double)this.Imaginary * (double)this.Imaginary);
            }

        }


        /// <summary>
        /// Gets the phase of a complex number. The phase is the angular part of the polar 
        /// representation and the counterclockwise angle in radians in the trigonometric model.
        /// </summary>
        public double Phase
        {
            get
            {
                return System.Math.Atan2(this.Imaginary, this.Real);
            }
        }


        /// <summary>
        /// Gets the conjugate of a complex number. A conjugate complex number has the same real 
        /// part and an imaginary part with the same numerical value but with the opposite sign.
        /// </summary>
        public ComplexS Conjugate
        {
            get
            {
                return new ComplexS(this.Real, (short)-this.Imaginary);
            }
        }


        /// <summary>
        /// Gets the (principal) square root of a complex number. 
        /// </summary>
        public ComplexS SquareRoot
        {
            get
            {
                ComplexS result = new ComplexS();
                double mag = System.Math.Sqrt(((double)this.Real * (double)this.Real) + ((double)this.Imaginary * (double)this.Imaginary));

                // Principal square root: re(sqrt(z)) >= 0.
                result.Real = (short)(System.Math.Sqrt(0.5 * (mag + (double)this.Real)));
                if (this.Imaginary >= 0)
                {
                    result.Imaginary = (short)System.Math.Sqrt(0.5 * (mag - (double)this.Real));
                }
                else
                {
                    result.Imaginary = (short)-(System.Math.Sqrt(0.5 * (mag - (double)this.Real)));
                }

                return result;
            }
        }


        #region Operator Overloads

        /// <summary>
        /// Casts a 16-bit signed integer as a <see cref="ComplexS"/> value.
        /// </summary>
        /// <param name="value">
        /// A 16-bit signed integer value of the complex number.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static explicit operator ComplexS(short value)
        {
            return new ComplexS(value, 0);
        }

        /// <summary>
        /// Determines whether a specified instance of is equal another specified instance of
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/>value.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// True if the two <see cref="ComplexS"/> objects are equal to each other; otherwise, false.
        /// </returns>
        public static bool operator ==(ComplexS left, ComplexS right)
        {
            return (left.Real == right.Real) && (left.Imaginary == right.Imaginary);
        }


        /// <summary>
        /// Determines whether a specified instance of is not equal another specified instance of.
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// True if the two <see cref="ComplexS"/> objects are not equal to each other; otherwise, false.
        /// </returns>
        public static bool operator !=(ComplexS left, ComplexS right)
        {
            return (left.Real != right.Real) || (!(left.Imaginary == right.Imaginary));
        }

        #endregion


        /// <summary>
        /// Determines whether two instance of this class are same or not
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
                 
            else if (obj is ComplexS)
            {
                ComplexS s = (ComplexS)obj;
                return this == s;
            }
            else return false;
        }

        #region Unary Arithmetic Operator Overloads

        /// <summary>
        /// Returns the value of a <see cref="ComplexS"/> number.
        /// </summary>
        /// <param name="value">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator +(ComplexS value)
        {
            return value;
        }


        /// <summary>
        /// Returns the value of a <see cref="ComplexS"/> number.
        /// </summary>
        /// <param name="value">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS Plus(ComplexS value)
        {
            return value;
        }


        #endregion


        #region Binary Arithmetic Operator Overloads

        /// <summary>
        /// Adds a complex number by a signed integer.
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <param name="right">
        /// A 16-bit signed integer value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator +(ComplexS left, short right)
        {
            // The sums are computed as int and cast back to short, which wraps in the default
            // unchecked context; for example, 32767 + 1 gives -32768.
            return new ComplexS((short)(left.Real + right), left.Imaginary);
        }


        /// <summary>
        /// Adds a complex number by a signed integer.
        /// </summary>
        /// <param name="left">
        /// A 16-bit signed integer.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator +(short left, ComplexS right)
        {
            return new ComplexS((short)(right.Real + left), right.Imaginary);
        }


        /// <summary>
        /// Returns the sum of two complex number.
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/>  value.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        ///A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator +(ComplexS left, ComplexS right)
        {
            return new ComplexS(
                (short)(left.Real + right.Real),
                (short)(left.Imaginary + right.Imaginary));
        }

        
        /// <summary>
        /// Returns the sum of two complex number.
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS Add(ComplexS left, ComplexS right)
        {
            return new ComplexS(
                (short)(left.Real + right.Real),
                (short)(left.Imaginary + right.Imaginary));
        }
              
        /// <summary>
        /// Returns the unary negation of a complex number.
        /// </summary>
        /// <param name="value">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator -(ComplexS value)
        {
            // Negating -32768 wraps back to -32768.
            return new ComplexS((short)-value.Real, (short)-value.Imaginary);
        }


        /// <summary>
        /// Returns the unary negation of a complex number.
        /// </summary>
        /// <param name="value">
        /// The <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS Negate(ComplexS value)
        {
            return new ComplexS((short)-value.Real, (short)-value.Imaginary);
        }


        /// <summary>
        /// Returns a <see cref="ComplexS"/> value that is the result of subtracting a signed integer value from a complex number value.
        /// </summary>
        /// <param name="left">
        /// A ComplexS value that is being subtracted.
        /// </param>
        /// <param name="right">
        /// A signed integer value that is being subtracted.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator -(ComplexS left, short right)
        {
            return new ComplexS((short)(left.Real - right), left.Imaginary);
        }


        /// <summary>
        /// Returns a <see cref="ComplexS"/> value that is the result of subtracting a signed integer value from a complex number value.
        /// </summary>
        /// <param name="left">
        /// A 16-bit signed integer that is being subtracted.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value that is being subtracted.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator -(short left, ComplexS right)
        {
            return new ComplexS((short)(left - right.Real), (short)-right.Imaginary);
        }


        /// <summary>
        /// Returns the result of subtracting a complex number value from another complex number value.
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value that is being subtracted.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS operator -(ComplexS left, ComplexS right)
        {
            return new ComplexS((short)(left.Real - right.Real), (short)(left.Imaginary - right.Imaginary));
        }


        /// <summary>
        /// Returns the result of subtracting a complex number value from another complex number value.
        /// </summary>
        /// <param name="left">
        /// A ComplexS value.
        /// </param>
        /// <param name="right">
        /// A ComplexS value that is being subtracted.
        /// </param>
        /// <returns>A ComplexS value.
        /// </returns>
        public static ComplexS Subtract(ComplexS left, ComplexS right)
        {
            return new ComplexS((short)(left.Real - right.Real), (short)(left.Imaginary - right.Imaginary));
        }


        /// <summary>
        /// Multiplies a complex number by a signed integer value.
        /// </summary>
        /// <param name="left">
        /// A complex number value.
        /// </param>
        /// <param name="right">
        /// A signed integer value.
        /// </param>
        /// <returns>
        /// The result of multiplying left and right together.
        /// </returns>
        public static ComplexS operator *(ComplexS left, short right)
        {
            return new ComplexS((short)(right * left.Real), (short)(right * left.Imaginary));
        }


        /// <summary>
        /// Multiplies a complex number by a signed integer value.
        /// </summary>
        /// <param name="left">
        /// A signed integer value.
        /// </param>
        /// <param name="right">
        /// A complex number value.
        /// </param>
        /// <returns>
        /// The result of multiplying left and right together.
        /// </returns>
        public static ComplexS operator *(short left, ComplexS right)
        {
            return new ComplexS((short)(left * right.Real), (short)(left * right.Imaginary));
        }


        /// <summary>
        /// Multiplies a a complex number by another complex number.
        /// </summary>
        /// <param name="left">
        /// A complex number value.
        /// </param>
        /// <param name="right">
        /// A complex number value.
        /// </param>
        /// <returns>
        /// The result of multiplying left and right together.
        /// </returns>
        public static ComplexS operator *(ComplexS left, ComplexS right)
        {
            // The products are computed as int and then truncated to short. For example,
            // (200,0)*(200,0) gives 40000, which wraps to -25536.
            return new ComplexS(
                (short)((left.Real * right.Real) - (left.Imaginary * right.Imaginary)),
                (short)((left.Real * right.Imaginary) + (left.Imaginary * right.Real)));
        }


        /// <summary>
        /// Multiplies a a complex number by another complex number.
        /// </summary>
        /// <param name="left">
        /// The first complex number value.
        /// </param>
        /// <param name="right">
        /// The second complex number value.
        /// </param>
        /// <returns>
        /// The result of multiplying left and right together.
        /// </returns>
        public static ComplexS Multiply(ComplexS left, ComplexS right)
        {
            return new ComplexS(
                (short)((left.Real * right.Real) - (left.Imaginary * right.Imaginary)),
                (short)((left.Real * right.Imaginary) + (left.Imaginary * right.Real)));
        }


        /// <summary>
        /// Divides a complex number by a signed integer value.
        /// </summary>
        /// <param name="left">
        /// A complex number value.
        /// </param>
        /// <param name="right">
        /// A signed integer value.
        /// </param>
        /// <returns>
        /// A complex number value.
        /// </returns>
        public static ComplexS operator /(ComplexS left, short right)
        {
            if (right == 0)
            {
                throw new DivideByZeroException();
            }

            // Integer division truncates toward zero, so (7,-7)/2 gives (3,-3).
            return new ComplexS((short)(left.Real / right), (short)(left.Imaginary / right));
        }
              

        /// <summary>
        /// Divides a complex number by another complex number value.
        /// </summary>
        /// <param name="left">
        /// A complex number value.
        /// </param>
        /// <param name="right">
        /// A complex number value.
        /// </param>
        /// <returns>
        /// A complex number value.
        /// </returns>
        public static ComplexS operator /(ComplexS left, ComplexS right)
        {
            // No zero check is made on right here, unlike the short overload. Example:
            // (10,5)/(1,2) has divisor 1/5, real (10+10)/5 = 4 and imaginary (5-20)/5 = -3, giving
            // (4,-3).
            double divisor = 1.0 / ((right.Real * right.Real) + (right.Imaginary * right.Imaginary));
            ComplexS result;
            result.Real = (short)(((left.Real * right.Real) + (left.Imaginary * right.Imaginary)) * divisor);
            result.Imaginary = (short)(((left.Imaginary * right.Real) - (left.Real * right.Imaginary)) * divisor);
            return result;
        }


        /// <summary>
        /// Divides a complex number by another complex number value.
        /// </summary>
        /// <param name="left">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <param name="right">
        /// A <see cref="ComplexS"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="ComplexS"/> value.
        /// </returns>
        public static ComplexS Divide(ComplexS left, ComplexS right)
        {
            double divisor = 1.0 / ((right.Real * right.Real) + (right.Imaginary * right.Imaginary));
            ComplexS result;
            result.Real = (short)(((left.Real * right.Real) + (left.Imaginary * right.Imaginary)) * divisor);
            result.Imaginary = (short)(((left.Imaginary * right.Real) - (left.Real * right.Imaginary)) * divisor);
            return result;
        }


        /// <summary>
        /// Raises a complex number to a specified power value.
        /// </summary>
        /// <param name="exponent">
        /// The power value.
        /// </param>
        /// <returns>
        /// A complex number value.
        /// </returns>
        public ComplexS Pow(double exponent)
        {
            ComplexS result;
            // Uses polar form, raising the magnitude to the power and multiplying the angle by it.
            // Example: (0,2).Pow(2) has magnitude 4 and angle pi, which gives (-4,0) after
            // truncation.
            double magnitude = System.Math.Pow(
               (double)(this.Real * this.Real + this.Imaginary * this.Imaginary), exponent * 0.5);
            double angle = System.Math.Atan2(this.Imaginary, this.Real) * exponent;
            result.Real = (short)(magnitude * System.Math.Cos(angle));
            result.Imaginary = (short)(magnitude * System.Math.Sin(angle));
            return result;
        }


        /// <summary>
        /// Raises a complex number to a specified power value.
        /// </summary>
        /// <param name="exponent">
        /// A complex number
        /// </param>
        /// <returns>
        /// A complex number
        /// </returns>
        public ComplexS Pow(ComplexS exponent)
        {
            double magnitudeSquared = this.Real * this.Real + this.Imaginary * this.Imaginary;
            double angle = System.Math.Atan2(this.Imaginary, this.Real);
            // Follows z^(a+bi) = |z|^a * e^(-b*arg z) at angle a*arg z + b*ln|z|, using half of
            // ln(|z|^2) in place of ln|z|.
            double magnitude = System.Math.Pow(magnitudeSquared, 0.5 * exponent.Real) * System.Math.Exp(-exponent.Imaginary * angle);
            double angleBeta = exponent.Real * angle + 0.5 * exponent.Imaginary * System.Math.Log(magnitudeSquared);
            return new ComplexS((short)(magnitude * System.Math.Cos(angleBeta)), (short)(magnitude * System.Math.Sin(angleBeta)));
        }


        #endregion

        /// <summary>
        /// Rotate counterclockwise.
        /// </summary>
        /// <param name="radian">The angle in radian.</param>
        /// <returns></returns>
        public ComplexS Rotate(double radian)
        {
            Complex source = new Complex(this.Real, this.Imaginary);
            Complex rotation = new Complex(System.Math.Cos(radian), System.Math.Sin(radian));

            source *= rotation;

            // Both parts are truncated toward zero after the rotation.
            return new ComplexS((short)source.Real, (short)source.Imaginary);
        }

        /// <summary>
        /// Normalize this complex so magnitude = 1;
        /// </summary>
        public void Normalize()
        {
            double mag = System.Math.Sqrt((this.Real * this.Real) + (this.Imaginary * this.Imaginary));

            if (mag == 0.0)
            {
                string util = string.Format(CultureInfo.InvariantCulture,
                   "Attempt to normalize complex number equal to zero.");
                throw new DivideByZeroException(util);
            }

            // The parts are truncated, so only unit-axis results survive intact; (0,5) becomes
            // (0,1) while (3,4) becomes (0,0).
            this.Real = (short)(this.Real / mag);
            this.Imaginary = (short)(this.Imaginary / mag);
        }


        /// <summary>
        /// Create a complex number from its <paramref name="magnitude"/>
        /// and <paramref name="phase"/>
        /// </summary>
        /// <param name="magnitude">Its magnitude</param>
        /// <param name="phase">Its phase</param>
        /// <returns></returns>
        public static ComplexS FromPolarCoordinates(double magnitude, double phase)
        {
            // Truncation clears tiny cosine residues, so magnitude 2 at phase pi/2 gives (0,2).
            return new ComplexS(
                (short)(System.Math.Cos(phase) * magnitude),
                (short)(System.Math.Sin(phase) * magnitude));
        }


        /// <summary>
        /// Gets a complex number equals to 0 + 0i.
        /// </summary>
        public static ComplexS Zero
        {
            get
            {
                return new ComplexS(0, 0);
            }
        }


        /// <summary>
        /// Gets a complex number equals to 0 + 1i.
        /// </summary>
        public static ComplexS I
        {
            get
            {
                return new ComplexS(0, 1);
            }
        }
    }
}
