namespace Agilent.SS.Framework.Visa
{
	/// <summary>
	/// A class that encapsulate the scpi string based communication with measurement instruments via GPIB.
	/// The class's visibility is public.
	/// </summary>
	public class GpibIOSession : InstrumentIOSession
	{
		private string m_gpibVisaResourceName = "";
		private VisaSession m_gpibSession;

		/// <summary>
		/// Static, so one lock is shared by every GPIB session in the process and serialises all
		/// bus access.
		/// </summary>
		private static readonly object m_syncObject = new object();

		/// <summary>
		/// Gets a boolean indicating if the instrument is currently connected.
		/// </summary>
		public override bool IsConnected
		{
			get
			{
				return m_gpibSession != null ? m_gpibSession.IsOpen : false;
			}

		}

		/// <summary>
		/// Gets or sets the timeout of the VISA I/O session
		/// </summary>
		public override int TimeoutInMs
		{
			get
			{
				lock (m_syncObject)
				{
					if (m_gpibSession != null)
					{
						try
						{
							// Any error reading the timeout reports -1 instead.
							return (int)m_gpibSession.Timeout;
						}
						catch
						{

						}
					}
				}
				return -1;
			}
			set
			{
				lock (m_syncObject)
				{
					if (m_gpibSession != null)
					{
						try
						{
							m_gpibSession.Timeout = (uint)value;
						}
						catch
						{

						}
					}
				}
			}
		}

		/// <summary>
		/// Constructor of the class. Takes the name of the VISA resource as string (see class VisaResource for help).
		/// </summary>
		/// <param name="gpibVisaResourceName">Canonical name of the GPIB VISA resource for this instrument.</param>
		public GpibIOSession(string gpibVisaResourceName)
		{
			m_gpibVisaResourceName = gpibVisaResourceName;
			// The VISA session is created here but opened only by Connect.
			m_gpibSession = new VisaSession(gpibVisaResourceName);
		}

		/// <summary>
		/// Creates a VISA connection and opens the communication with the instrument.
		/// </summary>
		/// <returns>true if the connection could be established, false if connect fails.</returns>
		public override bool Connect()
		{
			if (m_gpibSession != null)
			{
				if (!IsConnected)
				{
					lock (m_syncObject)
					{
						try
						{
							// Open failures are swallowed; the result is read back through
							// IsConnected.
							m_gpibSession.Open();
						}
						catch
						{
						}
					}
				}
			}

			return IsConnected;
		}

		/// <summary>
		/// writes a string to the measurement instrument. An exception raised if the write fails.
		/// </summary>
		/// <param name="text">the string that is send to the instrument (instrument bus)</param>
		public override void WriteLine(string text)
		{
			// Throws when the session is not open, matching the LAN behaviour.
			if (m_gpibSession != null && IsConnected)
			{
				lock (m_syncObject)
				{
					m_gpibSession.Write(text);
				}
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to write to GPIB connection " + m_gpibVisaResourceName);
			}
		}

		/// <summary>
		/// Reads a string from the measurement instrument.
		/// </summary>
		/// <returns>string with answer from measurement instrument</returns>
		public override string ReadLine()
		{
			if (m_gpibSession != null && IsConnected)
			{
				lock (m_syncObject)
				{
					string ret = m_gpibSession.Read();
					return ret;
				}
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to read from GPIB connection " + m_gpibVisaResourceName);
			}
		}

		/// <summary>
		/// reads a string like #xxxxxxyyyyyyyyy from the measurement instrument. The characters are
		/// attained as the three first ones with 0 text prepended and the rest...the rest. code can be 
		/// moved to a delegate and only interface here reused and virtual: char -> T. if not it must be virtual method again
		/// </summary>
		/// <param name="command"></param>
		/// <param name="data"></param>
		public override void ReadIEEEBlock(string command, out char[] data)
		{
			if (m_gpibSession != null && IsConnected)
			{
				lock (m_syncObject)
				{
					// A null block yields null data rather than an empty array.
					byte[] arr = m_gpibSession.ReadIEEEBlock(command);
					if (arr == null)
					{
						data = null;
						return;
					}

					data = new char[arr.Length];
					for (int i = 0; i < arr.Length; i++)
					{
						// Each byte becomes the char of the same code.
						data[i] = (char)arr[i];
					}
				}

			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to read from GPIB connection " + m_gpibVisaResourceName);
			}
		}

		/// <summary>
		/// reads a string like #xxxxxxyyyyyyyyy from the measurement instrument. The characters are
		/// attained as the three first ones with 0 text prepended and the rest...the rest. code can be 
		/// moved to a delegate and only interface here reused and virtual: char -> T. if not it must be virtual method again
		/// </summary>
		/// <param name="command"></param>
		/// <param name="data"></param>
		public override void ReadIEEEBlock(string command, out byte[] data)
		{
			if (m_gpibSession != null && IsConnected)
			{
				lock (m_syncObject)
				{
					data = m_gpibSession.ReadIEEEBlock(command);
				}
			}
			else
			{
				throw new InstrumentConnectionException("An I/O error occurred while attempting to read from GPIB connection " + m_gpibVisaResourceName);
			}
		}

		/// <summary>
		/// Runs a plain text Query rather than a block read, holding the lock across the write and
		/// the read so no other session interleaves.
		/// </summary>
		public override string QueryArray(string command)
		{
			// 한 연결당 전용으로 사용됨으로 다른 query와 다르게 구현함
			lock (m_syncObject)
			{
				return Query(command);
			}
		}

		/// <summary>
		/// Closes the communication with measurement instrument.
		/// </summary>
		public override void Close()
		{
			if (m_gpibSession != null)
			{
				lock (m_syncObject)
				{
					try
					{
						// Close errors are ignored so Dispose never throws from here.
						m_gpibSession.Close();
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Block writes take the lock but do not check the connection first.
		/// </summary>
		public override void WriteBlock(string command, byte[] data)
		{
			lock (m_syncObject)
			{
				m_gpibSession.WriteBlock(command, data);
			}
		}

		public override void WriteManyBlocksStart(string command, byte[] data, int totalBytes)
		{
			lock (m_syncObject)
			{
				m_gpibSession.WriteManyBlocksStart(command, data, totalBytes);
			}
		}

		public override void WriteManyBlocks(byte[] data)
		{
			lock (m_syncObject)
			{
				m_gpibSession.WriteManyBlocks(data);
			}
		}

		public override void WriteManyBlocksEnd()
		{
			lock (m_syncObject)
			{
				m_gpibSession.WriteManyBlocksEnd();
			}
		}
	}
}
