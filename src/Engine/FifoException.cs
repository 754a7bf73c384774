using System;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Thrown if attempt is made to push data into Fifo, and Fifo is out of space.
    /// </summary>
    public class FifoOutOfMaxLengthException : ApplicationException
    {
        /// <summary>
        /// Message-only constructor, which the callers fill in with details about the overflow.
        /// </summary>
        public FifoOutOfMaxLengthException(string message)
            : base(message)
        { }
    }

    /// <summary>
    ///  Thrown if the current read required is larger than current data length in the fifo.
    /// </summary>
    public class FifoReadOutOfRangeException : ApplicationException
    {
        /// <summary>
        /// Message-only constructor, used when a read asks for more data than the fifo currently
        /// holds.
        /// </summary>
        public FifoReadOutOfRangeException(string message)
            : base(message)
        { }
    }
}
