/*
 * Wraps a native ICMP echo record in managed option and reply objects. A PingReply copies the
 * record's address and status and builds its PingOptions from the same record. It copies the
 * echoed data only when the status is Success.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace OpenNETCF.Net.NetworkInformation
{
	public class PingOptions
	{
		bool dontFragment;
		public int Ttl
		{
			get { return ttl; }
			set { ttl = value; }
		}
		public bool DontFragment 
		{
			get { return dontFragment; }
			set { dontFragment = value; }
		}
		/// <summary>
		/// Parameterless construction keeps this TTL of 128.
		/// </summary>
		int ttl = 128;
		public PingOptions()
		{
		}

		internal PingOptions( IcmpEchoReply reply )
		{
			ttl = reply.ttl;
			// Only bit 0x02 of the reply flags sets DontFragment; the other bits are ignored.
			dontFragment = ( reply.flags & 0x02 ) > 0;
		}
		
		public PingOptions(int ttl, bool dontFragment)
		{
			// A zero or negative TTL is rejected here; the other two constructors do no such
			// check.
			if (ttl <= 0)
			{
				throw new ArgumentOutOfRangeException("ttl");
			}
			this.ttl = ttl;
			this.dontFragment = dontFragment;
		}
	}

	public class PingReply 
	{
		IPAddress address;
		byte[] buffer;
		IPStatus ipStatus;
		long rtt;
		PingOptions options;

		public PingOptions Options
		{
			get { return options; }
		}

		public IPAddress Address
        {
			get { return address; }
		}

        public byte[] Buffer
        {
			get { return buffer; }
		}

        public long RoundTripTime
        {
			get { return rtt; }
		}

        public IPStatus Status
        {
			get { return ipStatus; }
		}

		internal PingReply( IcmpEchoReply reply )
        {
			address = new IPAddress( reply.address );
			ipStatus = (IPStatus)reply.status;
			options = new PingOptions( reply );

			// On any other status RoundTripTime stays 0 and Buffer is empty, never null.
			if( ipStatus == IPStatus.Success )
			{
				rtt = (long)reply.roundTripTime;
				buffer = new byte[ reply.dataSize ];
				Marshal.Copy( reply.data, buffer, 0, (int)reply.dataSize );
			}
			else
			{
				buffer = new byte[0];
			}
		}
	}
}
