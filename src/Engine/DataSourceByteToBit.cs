using System;
using System.Linq;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Byte to Bit convert data source
    /// </summary>
    public class DataSourceByteToBit : DataSource
    {
        private DataSource dsByte;
        private DataConverter dc = new DataConverter();
        private Fifo<byte> fifo = new Fifo<byte>();
        private byte[] bitBuf = new byte[0];
        /// <summary>
        /// constructor with setup parameters
        /// </summary>
        /// <param name="dataSourceByte">data source of byte</param>
        public DataSourceByteToBit(DataSource dataSourceByte)
        {
            if (dataSourceByte == null)
                throw new ArgumentNullException("dataSourceByte");
            dsByte = dataSourceByte;
        }

        /// <summary>
        /// Required up bit data source
        /// </summary>
        /// <param name="outputLength">Length to be get.</param>
        /// <returns>Required length of bits</returns>
        protected override byte[] DoGetByte(int outputLength)
        {
            // The returned array is reused between calls; a caller that keeps it must copy it
            // before the next call.
            if (bitBuf.Length != outputLength)
            {
                bitBuf = new byte[outputLength];
            }
            // Only pulls enough whole bytes to cover the shortfall; for example 20 bits wanted
            // with 3 buffered needs ceil(17/8) = 3 bytes, and the 7 extra bits stay queued for the
            // next call.
            if (fifo.Count < bitBuf.Length)
            {
                fifo.Write(dc.ByteToBit(dsByte.GetByte((int)Math.Ceiling((bitBuf.Length - fifo.Count) / 8.0))));
            }
            fifo.Read(bitBuf);
            return bitBuf;
        }

        /// <summary>
        /// Reset the data source and repeat the data from the first byte.
        /// </summary>
        protected override void DoReset()
        {
            dsByte.Reset();
            // Leftover bits from the old position are dropped so output after a reset starts at
            // bit 0 of the first byte.
            fifo.Clear();
        }
    }
}
