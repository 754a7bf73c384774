using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Principal;
using System.Net.NetworkInformation;
using Agilent.SS.Framework.Visa;
using OpenNETCF.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;


namespace Agilent.SS.Framework.Visa
{
	/// <summary>
	/// Summary description for VisaServices.
	/// </summary>
	public sealed class VisaServices
	{
		private VisaServices()
		{
		}

		/// <summary>
		/// Creates an InstrumentIOSession that corresponds to the specified VISA resource name.
		/// </summary>
		/// <param name="visaResourceName"></param>
		/// <returns></returns>
		public static InstrumentIOSession CreateSession(string visaResourceName)
		{
            // HiSLIP is checked before the plain LAN test because a HiSLIP name also starts with
            // TCPIP; GPIB, USB and HiSLIP all get a GpibIOSession.
            if (VisaServices.IsHislipVisaResource(visaResourceName))
            {
                return new GpibIOSession(visaResourceName);
            }
            else if (VisaServices.IsGpibVisaResource(visaResourceName))
            {
                return new GpibIOSession(visaResourceName);
            }
            else if (VisaServices.IsUsbVisaResource(visaResourceName))
            {
                return new GpibIOSession(visaResourceName);
            }
            else if (VisaServices.IsLanVisaResource(visaResourceName))
            {
                // Only raw LAN names reach here; the host and port come from the second and third
                // "::" fields.
                string hostNameOrIP = "";
                int port = -1;
                VisaServices.GetLanConnectionInfo(visaResourceName, out hostNameOrIP, out port);
                return new LanIOSession(hostNameOrIP, port);
            }
            else
            {
                // Unrecognised prefixes give null, so callers must check the result.
                return null;
            }
		}

		/// <summary>
		///  If using the socket server port number then use the following format.
		/// Example to create: VBScript
		/// mystr = "TCPIP0::" & "node" & "::port#::SOCKET"
		/// </summary>
		/// <param name="hostNameOrIP">host name or ip</param>
		/// <returns>string instance with the VISA resource name</returns>
		public static string CreateLanVisaResourceString(string hostNameOrIP)
        {
			return "TCPIP0::" + hostNameOrIP + "::INSTR";
		}

        /// <summary>
        /// If using the socket server port number then use the following format.
        /// Example to create: VBScript
        /// mystr = "TCPIP0::" & "node" & "::port#::SOCKET"
        /// </summary>
        /// <param name="hostNameOrIP">host name or ip</param>
        /// <param name="port"></param>
        /// <returns>string instance with the VISA resource name</returns>
		public static string CreateLanVisaResourceString(string hostNameOrIP, int port)
        {
			return "TCPIP0::" + hostNameOrIP + "::" + port + "::SOCKET";
        }

		public static string CreateGpibVisaResourceString(int boardIndex, int primaryAddress, int secondaryAddress)
        {
			string addr = "GPIB" + boardIndex + "::" + primaryAddress ;

			// Secondary address 0 is treated as none, so it is left out: (0, 7, 0) gives
			// "GPIB0::7::INSTR".
			if(secondaryAddress != 0)
            {
				addr = addr + "::" + secondaryAddress;
			}

			addr = addr + "::INSTR";
			return addr;
		}
		
		/// <summary>
		/// Determines whether the specified VISA resource name is of the specified type
		/// </summary>
		/// <param name="visaResourceName"></param>
		/// <returns></returns>
		private static bool IsResourceOfType(string type, string visaResourceName)
		{
			//  VISA addresses follow one of these forms (given MySmartInstrument as the instrument char array):
			// GPIB::1::INSTR
			// GPIB1::MySmartInstrument
			// USB::0x0957::0456::US1234456::INSTR
			// USB1::MySmartInstrument
			// TCPIP::MySmartInstrument::inst::INSTR
			// TCPIP0::MySmartInstrument::hislip0::INSTR
			// TCPIP0::MySmartInstrument::gpib0,5::INSTR

			string[] split = visaResourceName.Split(':');
			// Only the interface field before the first colon is tested, case-insensitively, so
			// "TCPIP0" matches "TCPIP".
			string theFirstEl = split[0];
			return theFirstEl.IndexOf(type, StringComparison.OrdinalIgnoreCase) != -1;
		}
		
		public static bool IsLanVisaResource(string visaResourceName)
        {
			return IsResourceOfType("TCPIP", visaResourceName);
		}
		
		public static bool IsHislipVisaResource(string visaResourceName)
        {
            if (IsLanVisaResource(visaResourceName))
            {
                // Lower-casing and dropping empty entries puts the third field at index 2, e.g.
                // "hislip0" in "TCPIP0::host::hislip0::INSTR".
                string[] visaParts = visaResourceName.ToLower().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (visaParts.Length >= 3)
                {
                    string thirdEl = visaParts[2];
                    
                    if (!string.IsNullOrEmpty(thirdEl))
                        return thirdEl.IndexOf("hislip".ToLower()) != -1;
                }

                // no hislip info, assume it's instr
                return IsResourceOfType("GPIB", visaResourceName);
                
            } 
            else
                return false;
		}
        
        /// <summary>
        /// Returns "" and -1 for a null or empty name; with three or more fields the port defaults
        /// to 5025 unless the third field is all digits.
        /// </summary>
        public static void GetLanConnectionInfo(string visaResourceName, out string hostNameOrIP, out int port)
		{
			hostNameOrIP = "";
			port = -1;

			if (string.IsNullOrEmpty(visaResourceName))
				return ;

			// Spaces are stripped first because the "::" separators are then turned into spaces
			// for splitting.
			string resourceWithoutSpaces = visaResourceName.Replace(" ",string.Empty);

			// remove the :: from the VISA id to make parsing easier
			string stringToSplit = resourceWithoutSpaces.Replace("::", " ");

			// tokenize ot get the host and port
            string[] split = stringToSplit.Split(new char[] { ' ' });

			if (split.Length >= 3)
			{
                hostNameOrIP = split[1];

                string portStr = split[2];
                // A non-numeric third field such as "inst0" or "INSTR" leaves the port at 5025.
                port = 5025;

                if (System.Text.RegularExpressions.Regex.IsMatch(portStr, @"^\d+$"))
                    port = Function.ToInt32(portStr, port);
            }
		}
		/// <summary>
		/// Determines whether the specified VISA resource name is GPIB type
		/// </summary>
		/// <param name="visaResourceName"></param>
		/// <returns></returns>
        public static bool IsGpibVisaResource(string visaResourceName)
        {
			return IsResourceOfType("GPIB", visaResourceName);
        }

        
		/// <summary>
		/// Determines whether the specified VISA resource name is USB type
		/// </summary>
		/// <param name="visaResourceName"></param>
		/// <returns></returns>
        public static bool IsUsbVisaResource(string visaResourceName)
        {
			return IsResourceOfType("USB",visaResourceName);
        }
		
		
		/// <summary>
		/// Returns true of the current Windows user has admin permissions
		/// </summary>
		public static bool HasAdminPermission()
        {
			// get the ID of the Windows user
			WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
			// The admin check depends on the role membership of the current process token.
			WindowsPrincipal nativeInstrumentIOSession = new WindowsPrincipal(windowsIdentity);

			// use the ID to find out if the user is an administrator
			return nativeInstrumentIOSession.IsInRole(WindowsBuiltInRole.Administrator);
		}

		public static IPAddress PingAndParse(string address)
        {
			IPAddress ipAddress = GetIPAddress(address);
			return PingIPAddress(ipAddress) ? ipAddress : null;
		}

		public static bool Ping(string address)
        {
			IPAddress ip = GetIPAddress(address);
			bool result = PingIPAddress(ip);
			return result;
		}
		
		/// <summary>
		/// Tries at most two echo requests with a 5 second timeout each; a null address returns
		/// false without sending.
		/// </summary>
		private static bool PingIPAddress(IPAddress serverIP)
        {
			bool pingRet = false;
			int pingRetryCount = 0;

			while(serverIP != null && pingRetryCount < 2)
            {
			    System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping ();
			    System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions ();
			    
			    // Use the default Ttl value which is 128
			    // but change the fragmentation behavior.
			    options.DontFragment = true;
			    
			    // A fixed 32-byte ASCII payload is sent.
			    string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
			    byte [] buffer = Encoding.ASCII.GetBytes (data);
			    int timeout = 5000;
			    System.Net.NetworkInformation.PingReply reply = pingSender.Send (serverIP, timeout, buffer, options);
			    
				if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
					pingRet = true;
					break;
				}
				else
                {
					pingRetryCount++;
					continue;
				}
			}
			return pingRet;
		}

        // take hostNameOrIP which may be an IP address, the name of a server or "localhost" and return the IP address
        public static IPAddress GetIPAddress(string hostNameOrIP)
        {
            // Only dotted four-part numbers skip DNS; anything else is resolved by name.
            bool hostnameIsIP = Regex.IsMatch(hostNameOrIP, @"^\d+\.\d+\.\d+\.\d+$");
            IPAddress result = null;

            try
            {
                if (!hostnameIsIP)
                {
                    IPHostEntry host = Dns.GetHostEntry(hostNameOrIP);
                    // Takes the first address but prefers the second if the first is IPv6 and
                    // another exists; lookup or parse failures return null.
                    result = host.AddressList[0];
                    if (result.AddressFamily == AddressFamily.InterNetworkV6 &&
                        host.AddressList.Length > 1)
                    {
                        result = host.AddressList[1];
                    }
                }

                else
                {
                    result = IPAddress.Parse(hostNameOrIP);
                }
            }
            catch { }

            return result;
        }

		private static string BufferToString( byte[] buffer )
		{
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

		/// <summary>
		/// Same search as VisaDeviceExplorer.Discover: errors are swallowed and partial results
		/// returned.
		/// </summary>
		private static List< String> Discover(String interfaceExpression)
		{
            int stat;
            List<string> visaAddrList = new List<string>();

            uint defaultRM;
            stat = NativeMethods.OpenDefaultRM( out defaultRM);
            VisaSession.CheckStatus(stat);
            try
            {
                uint findList;
                uint found;
                byte[] buffer = new byte[256];
                stat = NativeMethods.FindRsrc( defaultRM, interfaceExpression, out findList, out found, buffer);
                VisaSession.CheckStatus(stat);
                if (found != 0)
                    visaAddrList.Add(BufferToString(buffer));

                try
                {
                    for ( int i = 1; i < found; i++ )
                    {
                        stat = NativeMethods.FindNext( findList, buffer);
                        VisaSession.CheckStatus(stat);
                        visaAddrList.Add(BufferToString(buffer));
                    }
                }
                finally
                {
                    NativeMethods.Close( findList);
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
