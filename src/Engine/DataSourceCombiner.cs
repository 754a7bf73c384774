using System;
using System.Linq;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Combines two or more data sources and get the result data stream.
    /// </summary>
    public class DataSourceCombiner : DataSource
    {
        /// <summary>
        /// Sources are taken in turn: lengthArray[i] bytes from source i, then the next, wrapping
        /// round to the first.
        /// </summary>
        private DataSource[] sourceArray;
        private int[] lengthArray;
        private Fifo<byte>[] fifo;
        private byte[] bufByte = new byte[0];
        private int ixSwitch;

        /// <summary>
        /// Constructs a data source combiner and initializes the data sources to combine.
        /// </summary>
        /// <param name="sources">Source data source to combine</param>
        /// <param name="lengths">Lengths got from each source to combine</param>
        public DataSourceCombiner(DataSource[] sources, int[] lengths)
        {
            if (sources == null)
                throw new ArgumentNullException("sources");
            if (lengths == null)
                throw new ArgumentNullException("lengths");
            if (sources.Length != lengths.Length)
                throw new ArgumentOutOfRangeException("lengths", "sources and lengths are not match");
            sourceArray = sources;
            lengthArray = lengths;
            fifo = new Fifo<byte>[sources.Length];
            for (int i = 0; i < fifo.Length; i++)
            {
                // Two spare slots keep a full chunk below the FIFO's grow threshold of capacity
                // minus one.
                fifo[i] = new Fifo<byte>(lengths[i] + 2);
            }
        }

        /// <summary>
        /// Reset all data source, repeat the data from the beginning.
        /// </summary>
        protected override void DoReset()
        {
            for (int i = 0; i < sourceArray.Length; i++)
            {
                sourceArray[i].Reset();
                fifo[i].Clear();
                // The turn goes back to the first source, so output after a reset repeats from the
                // start.
                ixSwitch = 0;
            }
        }

        /// <summary>
        /// Get byte data.
        /// </summary>
        /// <param name="outputLength">Length to be get.</param>
        /// <returns>Required length of acquired data.</returns>
        protected override byte[] DoGetByte(int outputLength)
        {
            if (bufByte.Length != outputLength)
                bufByte = new byte[outputLength];
            int ix = 0;
            while (ix < outputLength)
            {
                // A fresh chunk is fetched only when the current source's queue is empty, so each
                // chunk is emitted whole before the turn moves on.
                if (fifo[ixSwitch].Count == 0)
                    fifo[ixSwitch].Write(sourceArray[ixSwitch].GetByte(lengthArray[ixSwitch]));
                bufByte[ix] = fifo[ixSwitch].Read();
                // The turn passes only after the chunk is fully drained; a request may stop midway
                // and the next call resumes in the same chunk.
                if (fifo[ixSwitch].Count == 0)
                    ixSwitch = (ixSwitch + 1) % fifo.Length;
                ix++;
            }
            return bufByte;
        }
    }
}
