using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Agilent.SS.Framework
{
    /// <summary>The exception that is thrown version mismatch has occurred.</summary>
    [Serializable]
    public class VersionMismatchException : Exception
    {
        /// <summary>
        /// Not written by GetObjectData and not read by the serialization constructor, so it is
        /// lost when the exception is serialized.
        /// </summary>
        private VersionMatchResult matchResult;

        /// <summary>Creates an instance.</summary>
        public VersionMismatchException()
            : base("Version mismatch")
        { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The error message.</param>
        public VersionMismatchException(string message) : base(message) { }

        /// <summary>Creates an instance.</summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public VersionMismatchException(string message, Exception innerException) : base(message, innerException) { }


        /// <summary>Creates an instance.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected VersionMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }


        /// <summary>Gets the version match result.</summary>
        public VersionMatchResult VersionMatchResult
        {
            // Has a public setter, so whoever throws the exception has to fill it in; the
            // constructors leave it at its default.
            get { return this.matchResult; }
            set { this.matchResult = value; }
        }


        /// <summary>Sets the SerializationInfo with information about the exception.</summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, 
            StreamingContext context)
        {
            // Save base class state and invoke GetObjectData
            base.GetObjectData(info, context);
        }
    }
}
