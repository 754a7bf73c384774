/*
 * Lists VISA resource names for GPIB or TCPIP instruments by querying the default resource manager
 * with a VISA search pattern. Discover opens the resource manager and takes the first match from
 * FindRsrc. It walks the remaining matches with FindNext, then closes the find list before the
 * resource manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.SS.Framework.Visa;

namespace Agilent.SS.Framework.Visa
{
	/// <summary> Explores VISA interfaces to find SCPI instruments. </summary>
	public sealed class VisaDeviceExplorer
	{
		private VisaDeviceExplorer()
		{
		}

		private static string BufferToString( byte[] buffer )
		{
			// The name ends at the first zero byte in the buffer.
			int len = Array.IndexOf( buffer, (byte)0 );
			string bufStr = Encoding.ASCII.GetString( buffer, 0, len );
			return bufStr;
		}

		public static List<string> DiscoverGPIBResources()
		{
			return Discover( "GPIB?*INSTR" );
		}


		public static List<string> DiscoverLANResources()
		{
			return Discover( "TCPIP?*INSTR" );
		}

		private static List< String> Discover(String interfaceExpression)
		{
            int stat;
            List<string> visaAddrList = new List<string>();

            uint defaultRM;
            stat = NativeMethods.OpenDefaultRM(out defaultRM);
            VisaSession.CheckStatus(stat);
            // Any failure in this block is swallowed, so the caller gets the names gathered so
            // far, possibly none; only a failure to open the resource manager escapes.
            try
            {
                uint findList;
                uint found;
                byte[] buffer = new byte[256];
                stat = NativeMethods.FindRsrc(defaultRM, interfaceExpression, out findList, out found, buffer);
                VisaSession.CheckStatus(stat);

                // A count of zero means the buffer holds no name, so nothing is added.
                if (found != 0)
                    visaAddrList.Add(BufferToString(buffer));

                try
                {
                    // Starts at 1 because FindRsrc already supplied the first match; for example,
                    // found = 3 gives two FindNext calls.
                    for (int i = 1; i < found; i++)
                    {
                        stat = NativeMethods.FindNext(findList, buffer);
                        VisaSession.CheckStatus(stat);
                        visaAddrList.Add(BufferToString(buffer));
                    }
                }
                finally
                {
                    NativeMethods.Close(findList);
                }
            }
            catch { }
            finally
            {
                NativeMethods.Close(defaultRM);
            }
            return visaAddrList;
		}
		
	}
}
