using System;
using System.Runtime.Serialization;

namespace Agilent.SS.Framework
{
    /// <summary>The exception that is thrown when the object is invalid, for example, null.</summary>
    [Serializable]
    public class InvalidObjectException : Exception
    {
        /// <summary>Creates an instance.</summary>
        public InvalidObjectException()
            : base("The object is invalid.")
        { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The error message.</param>
        public InvalidObjectException(string message) : base(message) { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidObjectException(string message, Exception innerException) : base(message, innerException) { }


        /// <summary>Creates an instance.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected InvalidObjectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
