/*
 * Converts between packed bytes and an expanded form with eight output entries per input byte,
 * delegating the element work to Function. One output buffer is kept per direction, so a result
 * stays valid only until the next call in that same direction.
 */
using System;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Summary description for DataConverter.
    /// </summary>
    public class DataConverter
    {
        #region data cache
        private byte[] bufByteToBit = new byte[0];
        private byte[] bufBitToByte = new byte[0];
        #endregion

        public DataConverter()
        {
        }

        public byte[] ByteToBit(byte[] input)
        {
            if (input == null) throw new ArgumentNullException("input");
            // Eight entries per input byte, e.g. 3 bytes give 24.
            int bitLen = input.Length << 3;
            if (bufByteToBit.Length != bitLen)
            {
                bufByteToBit = new byte[bitLen];
            }

            Function.ByteToBitConvert(input, bufByteToBit);

            return bufByteToBit;
        }

        public byte[] BitToByte(byte[] input)
        {
            if (input == null) throw new ArgumentNullException("input");
            int byteLen = input.Length >> 3;

            // Shifting back reveals a length that is not a multiple of 8: 20 gives 2, and 2*8=16
            // differs from 20, so it throws.
            if ((byteLen << 3) != input.Length)
                throw new ArgumentOutOfRangeException("input", "the length of input should be devided by 8 exactly");

            if (bufBitToByte.Length != byteLen)
            {
                bufBitToByte = new byte[byteLen];
            }

            Function.BitToByteConvert(input, bufBitToByte);

            return bufBitToByte;
        }
    }
}
