using System;
using System.Linq;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Inserts or removes a fixed pattern to/from a byte array.
    /// </summary>
    public class DataInsert
    {
        private byte[] insertion;
        /// <summary>
        /// Each output period is the insertion followed by period minus insertion.Length input
        /// bytes.
        /// </summary>
        private int period;// > insertion.length
        private byte[] bufInsertOut = new byte[0];
        private byte[] bufRemoveOut = new byte[0];

        /// <summary>
        /// Constructs a DataInsert and initializes the pattern and position for inserting.
        /// </summary>
        /// <param name="insertion">Bytes to insert.</param>
        /// <param name="period">Period of insert.</param>
        public DataInsert(byte[] insertion, int period)
        {
            this.insertion = insertion;
            this.period = period;
        }

        /// <summary>
        /// Inserts a pattern into the byte array.
        /// </summary>
        /// <param name="input">Input byte array.</param>
        /// <returns>The byte array after insertion.</returns>
        public byte[] Insert(byte[] input)
        {
            int remainder;
            int subPeriod = period - insertion.Length;
            // Input must be an exact multiple of the payload per period; for example with period
            // 10 and a 2-byte insertion, 24 input bytes give 3 periods and 30 output bytes.
            int times = DivRem(input.Length, subPeriod, out remainder);
            if (remainder != 0)
            {
                throw new ArgumentException("Input length doesn't match in insert operation.");
            }
            int length = times * period;
            // The output array is reused between calls while the length stays the same; callers
            // must copy it before calling again.
            if (bufInsertOut.Length != length)
            {
                bufInsertOut = new byte[length];
            }
            int ixIntput = 0;
            int ixOutput = 0;
            for (int i = 0; i < times; i++)
            {
                Array.Copy(insertion, 0, bufInsertOut, ixOutput, insertion.Length);
                ixOutput += insertion.Length;
                Array.Copy(input, ixIntput, bufInsertOut, ixOutput, subPeriod);
                ixOutput += subPeriod;
                ixIntput += subPeriod;
            }

            return bufInsertOut;
        }

        /// <summary>
        /// Calculates the quotient of two 32-bit signed integers and returns the remainder by output parameter.
        /// </summary>
        /// <param name="a">The that specifies the dividend.</param>
        /// <param name="b">The that specifies the divisor.</param>
        /// <param name="result">When this method returns, contains the remainder of the division.</param>
        /// <returns>The quotient in the division.</returns>
        public static int DivRem(int a, int b, out int result)
        {
            result = a % b;
            return a / b;
        }

        /// <summary>
        /// Removes a pattern to the byte array.
        /// </summary>
        /// <param name="input">Input byte array.</param>
        /// <returns>The byte array after removal.</returns>
        public byte[] Remove(byte[] input)
        {
            int remainder;
            int subPeriod = period - insertion.Length;
            // Remove expects whole periods: 30 bytes with period 10 and a 2-byte insertion give 3
            // periods and 24 bytes of payload.
            int times = DivRem(input.Length, period,out remainder);
            if (remainder != 0)
            {
                throw new ArgumentException("Input length doesn't match in remove operation.");
            }
            int length = times * subPeriod;
            if (bufRemoveOut.Length != length)
            {
                bufRemoveOut = new byte[length];
            }
            int ixIntput = 0;
            int ixOutput = 0;
            for (int i = 0; i < times; i++)
            {
                // The leading insertion bytes of each period are skipped without being checked
                // against the pattern.
                ixIntput += insertion.Length;
                Array.Copy(input, ixIntput, bufRemoveOut, ixOutput, subPeriod);
                ixIntput += subPeriod;
                ixOutput += subPeriod;    
            }           
            return bufRemoveOut;
        }
    }
}
