using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Agilent.SS.Framework.Visa
{
	/// <summary>
	/// A class that implements the text based communication with measurement instruments via LAN.
	/// </summary>
	public class LanIOSession : InstrumentIOSession
	{
		private string m_hostNameOrIP = "";
		private int m_port = -1;
		private bool m_isConnected = false;
		private TcpClient m_tcpClient = null;
		private StreamWriter m_scpiOut = null;
		private StreamReader m_scpiIn = null;

		/// <summary>
		/// Gets a boolean indicating if the instrument is currently connected.
		/// </summary>
		public override bool IsConnected
		{
			get { return this.m_isConnected; }
		}

		/// <summary>
		/// Gets or sets the timeout of the TCP 
		/// </summary>
		public override int TimeoutInMs
		{
			get
			{
				if (m_tcpClient != null)
				{
					return m_tcpClient.ReceiveTimeout;
				}
				return -1;
			}
			set
			{
				if (m_tcpClient != null)
				{
					m_tcpClient.ReceiveTimeout = value;
					m_tcpClient.SendTimeout = value;
				}
			}
		}

		/// <summary>
		/// Constructor of the class.
		/// </summary>
		/// <param name="hostNameOrIP">the host name or IP address of the instrument to communicate with</param>
		/// <param name="port">the TCP port number that can be independent for individual instruments. Usally there's a default port with well defined port number.</param>
		public LanIOSession(string hostNameOrIP, int port)
		{
			m_hostNameOrIP = hostNameOrIP;
			m_port = port;
		}

		/// <summary>
		/// Creates a TCP connection and opens the communication with the instrument.
		/// </summary>
		/// <returns>true if the connection could be established, false if connect fails.</returns>
		public override bool Connect()
		{
			if (string.IsNullOrEmpty(m_hostNameOrIP))
				return false;

			if (!m_isConnected)
			{
				// With the PingEnabled setting (default true) the host must answer a ping before
				// connecting; a null address leaves the session disconnected.
				System.Net.IPAddress ipAddr = GlobalSettings.Parse("PingEnabled", true) ? VisaServices.PingAndParse(m_hostNameOrIP) : VisaServices.GetIPAddress(m_hostNameOrIP);

				if (ipAddr != null)
				{
					try
					{
						// Any failure in connecting or stream creation is swallowed; the caller
						// sees only false.
						m_tcpClient = new TcpClient();
						m_tcpClient.Connect(ipAddr, m_port);

						m_scpiOut = new StreamWriter(m_tcpClient.GetStream(), Encoding.ASCII);
						m_scpiIn = new StreamReader(m_tcpClient.GetStream(), Encoding.ASCII);

						// AutoFlush makes each WriteLine reach the socket at once, so a following
						// read does not wait on unsent text.
						m_scpiOut.AutoFlush = true;

						m_isConnected = true;
					}
					catch
					{
						m_isConnected = false;
						Close();
					}
				}
			}
			return m_isConnected;
		}

		/// <summary>
		/// writes a string to the measurement instrument. An exception is thrown if the write fails.
		/// </summary>
		/// <param name="text">the string that is send to the instrument (instrument bus)</param>
		public override void WriteLine(string text)
		{
			if (m_isConnected)
			{
				// Each line ends with "\n\r", in that order.
				m_scpiOut.Write(text + "\n\r");
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to write to TCP/IP connection " + m_hostNameOrIP);
			}
		}

		/// <summary>
		/// Reads a string from the measurement instrument.
		/// </summary>
		/// <returns>string with answer from measurement instrument</returns>
		public override string ReadLine()
		{
			if (m_isConnected)
			{
				string ret = m_scpiIn.ReadLine();
				return ret;
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to read from TCP/IP connection " + m_hostNameOrIP);
			}
		}

		/// <summary>
		/// Closes the communication with measurement instrument.
		/// </summary>
		public override void Close()
		{
			// Safe to call repeatedly or before Connect; every member is checked for null.
			if (m_scpiIn != null)
				m_scpiIn.Close();
			if (m_scpiOut != null)
				m_scpiOut.Close();
			if (m_tcpClient != null)
				m_tcpClient.Close();
			m_tcpClient = null;

			m_isConnected = false;
		}

		#region block
		public override void WriteBlock(string command, byte[] data)
		{
			// Binary data goes straight to the base stream, bypassing the writer's text encoding.
			Stream outStream = this.m_scpiOut.BaseStream;

			int numberOfData, numberOfDigits;

			numberOfData = data.Length;
			// Digit count of the length: 1500 bytes gives 4, giving header "#41500"; zero bytes
			// gives "#10".
			numberOfDigits = (int)Math.Log10(Math.Max(1, numberOfData)) + 1;

			string heading = command + "#" + numberOfDigits + numberOfData;
			byte[] buffer = Encoding.ASCII.GetBytes(heading);

			outStream.Write(buffer, 0, buffer.Length);
			outStream.Write(data, 0, data.Length);
			// A zero byte and a line end close the block after the data.
			outStream.WriteByte(0); //write delimiter
			WriteLine(" ");
		}

		/// <summary>
		/// Header declares totalBytes up front; the bytes sent by the later WriteManyBlocks calls
		/// must add up to it.
		/// </summary>
		public override void WriteManyBlocksStart(string command, byte[] data, int totalBytes)
		{
			Stream outStream = this.m_scpiOut.BaseStream;

			int numberOfDigits = (int)Math.Log10(Math.Max(1, totalBytes)) + 1;
			string heading = command + "#" + numberOfDigits + totalBytes;
			byte[] buffer = Encoding.ASCII.GetBytes(heading);

			outStream.Write(buffer, 0, buffer.Length);
			outStream.Write(data, 0, data.Length);
		}

		public override void WriteManyBlocks(byte[] data)
		{
			Stream outStream = this.m_scpiOut.BaseStream;

			outStream.Write(data, 0, data.Length);
		}

		public override void WriteManyBlocksEnd()
		{
			Stream outStream = this.m_scpiOut.BaseStream;

			outStream.WriteByte(0); //write delimiter
			WriteLine(" ");
		}

		public override void ReadIEEEBlock(string command, out char[] data)
		{
			// The command is sent before the connection check, so a closed session throws from
			// WriteLine.
			WriteLine(command);

			data = null;

			if (m_isConnected)
			{
				// structURE: #xnnnnnnnnnda
				// x: number of decimal indicating length of 'nnnnnnnnn'
				// nnnnnnnnn: data length, n is numeric char
				// d: starting raw data
				// a: ending raw data
				int nextChar = m_scpiIn.BaseStream.ReadByte();
				// Anything but a block header discards buffered input and returns null data.
				if (nextChar != '#')
				{
					// reset buffer
					m_scpiIn.DiscardBufferedData();
					return;
				}

				// Header digits are ASCII; subtracting 48 turns '0'..'9' into 0..9, e.g. "#3100"
				// gives len 100.
				int digits = m_scpiIn.BaseStream.ReadByte() - 48;
				int len = 0;
				for (int i = 0; i < digits; i++)
				{
					len *= 10;
					len += (m_scpiIn.BaseStream.ReadByte() - 48);
				}
				data = new char[len];
				if (len == 0)
					m_scpiIn.ReadLine(); //to discard buffer
				else
				{
					// Read through the StreamReader, unlike the header bytes read from the base
					// stream beneath it.
					m_scpiIn.ReadBlock(data, 0, len);
					// discard last line
					m_scpiIn.ReadLine();
				}
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to read from TCP/IP connection " + m_hostNameOrIP);
			}
		}

		public override void ReadIEEEBlock(string command, out byte[] data)
		{
			WriteLine(command);

			data = null;

			if (m_isConnected)
			{
				// structURE: #xnnnnnnnnnda
				// x: number of decimal indicating length of 'nnnnnnnnn'
				// nnnnnnnnn: data length, n is numeric char
				// d: starting raw data
				// a: ending raw data
				int nextChar = m_scpiIn.BaseStream.ReadByte();
				if (nextChar != '#')
				{
					// reset buffer; the rest of a non-block reply is read off so the next query
					// gets its own reply
					m_scpiIn.DiscardBufferedData();
					if (nextChar >= 0 && nextChar != '\n')
						m_scpiIn.ReadLine();
					return;
				}

				int digits = m_scpiIn.BaseStream.ReadByte() - 48;
				int len = 0;
				for (int i = 0; i < digits; i++)
				{
					len *= 10;
					len += (m_scpiIn.BaseStream.ReadByte() - 48);
				}
				data = new byte[len];
				if (len == 0)
					m_scpiIn.ReadLine(); //to discard buffer
				else
				{
					int readTotal = 0, readSize;
					int restOfLen = len;

					while (restOfLen > 0)
					{
						// Read may return fewer bytes than asked, so loop until the length is
						// filled or the stream ends.
						readSize = m_scpiIn.BaseStream.Read(data, readTotal, restOfLen);
						if (readSize <= 0)
							break;

						restOfLen -= readSize;
						readTotal += readSize;
					}

					// discard last line
					m_scpiIn.ReadLine();
				}
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to read from TCP/IP connection " + m_hostNameOrIP);
			}
		}
		#endregion

		#region Impl
		/// <summary>
		/// file write utility method with IEEE488 block support
		/// </summary>
		protected static void WriteBinary(Stream stream, byte[] data, int segmentLength, bool end)
		{
			try
			{
				// seqmentLength는 최소 1k
				segmentLength = Math.Max(1024, segmentLength);

				int total = data.Length;
				// E.g. 2500 bytes in 1024-byte segments gives 2 full writes and a 452-byte rest.
				int count = (int)Math.Floor((double)total / segmentLength);

				// calculates the reminder
				int rest = total - (count * segmentLength); // reminder count = modular
				int offset = 0;

				for (int i = 0; i < count; i++)
				{
					stream.Write(data, offset, segmentLength);
					offset += segmentLength;
				}

				// write rest
				if (rest > 0)
				{
					stream.Write(data, offset, rest);
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				// write terminator
				if (end) stream.WriteByte(0);
			}
		}
		#endregion
	}
}
