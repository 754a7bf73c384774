using System;
using System.Linq;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Bit To Byte convert data source
    /// </summary>
    public class DataSourceBitToByte : DataSource
    {
        // data source of bit
        private DataSource dsBit;
        private DataConverter dc = new DataConverter();

        /// <summary>
        /// constructor with setup parameters
        /// </summary>
        /// <param name="dataSourceBit">data source of bit</param>
        public DataSourceBitToByte(DataSource dataSourceBit)
        {
            if (dataSourceBit == null)
                throw new ArgumentNullException("dataSourceBit");
            dsBit = dataSourceBit;
        }
       
        /// <summary>
        /// Required up bit data source
        /// </summary>
        /// <param name="outputLength">Length to be get.</param>
        /// <returns>Required length of bytes</returns>
        protected override byte[] DoGetByte(int outputLength)
        {
            // Eight bits are read per output byte, so the count times 8 must still fit in an int.
            if (outputLength > (int.MaxValue >> 3))
                throw new ArgumentOutOfRangeException("outputLength");
            // Requests exactly 8 bits per byte, so no bits are carried between calls and no buffer
            // is needed.
            return dc.BitToByte(dsBit.GetByte(outputLength << 3));
        }

        /// <summary>
        /// Reset the data source and repeat the data from the first byte.
        /// </summary>
        protected override void DoReset()
        {
            dsBit.Reset();
        }
    }
}
