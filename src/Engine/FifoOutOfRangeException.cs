/*
 * Exception that Fifo<T> throws while EnableException is true, when a write would grow the buffer
 * past its maximum length or a read asks for more elements than it holds; the parameterless form
 * uses a fixed message.
 */
#region Using directives

using System;
using System.Runtime.Serialization;

#endregion
namespace Agilent.SS.Framework.Engine
{
    [Serializable]
    public class FifoOutOfRangeException : Exception
    {
        public FifoOutOfRangeException()
            : base("FIFO out of range.")
        {
        }

        public FifoOutOfRangeException(string message)
            : base(message)
        {
        }

        public FifoOutOfRangeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FifoOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
