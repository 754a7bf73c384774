/*
 * Serializable ArgumentException subtype with the four usual constructors. The message-only
 * overload passes an empty parameter name, and the parameterless one passes an empty message.
 */
using System;
using System.Security.Permissions;

namespace Agilent.SS.Framework
{
    [Serializable]
    public class MemberNotFoundException : ArgumentException
    {
        public MemberNotFoundException(string message, string paramName) : base(message, paramName) { }
        public MemberNotFoundException(string message) : base(message, string.Empty) { }
        public MemberNotFoundException() : base(string.Empty) { }
        public MemberNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
