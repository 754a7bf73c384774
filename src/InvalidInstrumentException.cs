using System;
using System.Runtime.Serialization;

namespace Agilent.SS.Framework
{
    /// <summary>The exception that is thrown when the instrument is invalid.</summary>
    [Serializable]
    public class InvalidInstrumentException : Exception
    {
        /// <summary>Creates an instance.</summary>
        public InvalidInstrumentException()
            : base("Invalid instrument.")
        { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The error message.</param>
        public InvalidInstrumentException(string message) : base(message) { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidInstrumentException(string message, Exception innerException) : base(message, innerException) { }


        /// <summary>Creates an instance.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected InvalidInstrumentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
