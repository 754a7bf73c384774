using System;
using System.Runtime.Serialization;

namespace Agilent.SS.Framework
{
    /// <summary>The exception that is thrown when failed to connect the instrument.</summary>
    [Serializable]
    public class InstrumentConnectionException : Exception
    {
        /// <summary>Creates an instance.</summary>
        public InstrumentConnectionException()
            : base("Timeout or failed to connect the instrument.")
        { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The error message.</param>
        public InstrumentConnectionException(string message) : base(message) { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InstrumentConnectionException(string message, Exception innerException) : base(message, innerException) { }


        /// <summary>Creates an instance.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected InstrumentConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
