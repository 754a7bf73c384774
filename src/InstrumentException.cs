/*
 * Exception for instrument errors with the three usual constructors; the parameterless one passes
 * an empty message rather than null.
 */
using System;

namespace Agilent.SS.Framework
{
    public class InstrumentException : ApplicationException
    {
        public InstrumentException() : this(string.Empty)
        {
        }
        public InstrumentException(string message) : base(message)
        {
        }
        public InstrumentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
