using System;
using System.Runtime.Serialization;

namespace Agilent.SS.Framework
{
    /// <summary>The exception that is thrown when there is no instrument connected.</summary>
    [Serializable]
    public class InstrumentNotConnectedException : Exception
    {
        /// <summary>Creates an instance.</summary>
        public InstrumentNotConnectedException()
            : base("The instrument is not connected.")
        { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The error message.</param>
        public InstrumentNotConnectedException(string message) : base(message) { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InstrumentNotConnectedException(string message, Exception innerException) : base(message, innerException) { }


        /// <summary>Creates an instance.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected InstrumentNotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
