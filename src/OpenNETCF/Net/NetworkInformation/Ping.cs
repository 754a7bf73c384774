/*
 * Holds the data shapes for an echo request. IPOptions turns an optional PingOptions into
 * per-request IP settings, IcmpEchoReply lays out the fields of one reply, and PingException
 * carries a failure message with an optional inner exception.
 */
using System;
using System.Net.Sockets;

namespace OpenNETCF.Net.NetworkInformation
{
    internal struct IPOptions
    {
        internal const int IPOptionsSize = 8;
        internal const int DontFragmentFlag = 0x02;

        internal byte ttl;
        internal byte tos;
        internal byte flags;
        internal byte optionsSize;
        internal IntPtr optionsData;

        /// <summary>
        /// Starts from a TTL of 128, a type of service of 0, and no flags or option data. A null
        /// options keeps those defaults.
        /// </summary>
        internal IPOptions(PingOptions options)
        {
            ttl = 128;
            tos = 0;
            optionsSize = 0;
            flags = 0;
            optionsData = IntPtr.Zero;

            if (options != null)
            {
                ttl = (byte)options.Ttl;

                if (options.DontFragment)
                {
                    // Only the don't-fragment bit is ever set here; otherwise flags stays 0.
                    flags = IPOptions.DontFragmentFlag;
                }
            }

        }
    }

    internal class IcmpEchoReply
    {
        internal UInt32 address;
        internal UInt32 status;
        internal UInt32 roundTripTime;
        internal UInt16 dataSize;
        internal UInt16 reserved;
        internal IntPtr data = IntPtr.Zero;
        internal byte ttl;
        internal byte tos;
        internal byte flags;
        internal byte optionsSize;
        internal IntPtr optionsData = IntPtr.Zero;
    }

    public class PingException : Exception
    {
        public PingException(String message) : base(message) { ;}
        public PingException(String message, Exception innerException) : base(message, innerException) { ;}
    }
}
