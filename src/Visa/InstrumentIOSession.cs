using System;
using System.Text;

namespace Agilent.SS.Framework.Visa
{
	/// <summary>
	/// Encapsulates the scpi string based communication with a measurement instrument.
	/// </summary>
	public abstract class InstrumentIOSession : IDisposable
	{
		/// <summary>
		/// Implementations decide connection state; Query and QueryArray do no checks of their own.
		/// </summary>
		public abstract bool IsConnected { get; }

		public abstract int TimeoutInMs { get; set; }

		public abstract bool Connect();


		/// <summary>
		/// writes a string to the measurement instrument. An exception raised if the write fails.
		/// </summary>
		/// <param name="text">the string that is send to the instrument (instrument bus)</param>
		public abstract void WriteLine(string text);

		/// <summary>
		/// Reads a string from the measurement instrument.
		/// </summary>
		/// <returns>string with answer from measurement instrument</returns>
		public abstract string ReadLine();

		/// <summary>
		/// reads a string like #xxxxxxyyyyyyyyy from the measurement instrument. The characters are
		/// attained as the three first ones with 0 text prepended and the rest...the rest. code can be 
		/// moved to a delegate and only interface here reused and virtual: char -> T. if not it must be virtual method again
		/// </summary>
		/// <param name="command"></param>
		/// <param name="data"></param>
		public abstract void ReadIEEEBlock(string command, out char[] data);
		public abstract void ReadIEEEBlock(string command, out byte[] data);

		/// <summary>
		/// Closes the communication with measurement instrument.
		/// </summary>
		public abstract void Close();

		public abstract void WriteBlock(string command, byte[] data);

		public abstract void WriteManyBlocksStart(string command, byte[] data, int totalBytes);
		public abstract void WriteManyBlocks(byte[] data);
		public abstract void WriteManyBlocksEnd();

		public virtual string Query(string command)
		{
			WriteLine(command);
			return ReadLine();
		}

		/// <summary>
		/// Reads a binary block and maps each byte to the char of the same code; a missing block
		/// gives an empty string.
		/// </summary>
		public virtual string QueryArray(string command)
		{
			byte[] data = null;
			ReadIEEEBlock(command, out data);
			if (data == null)
				data = new byte[0];

			StringBuilder sb = new StringBuilder(data.Length);
			foreach (byte b in data)
				sb.Append((char)b);
			return sb.ToString();
		}


		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes whether disposing or not; there is no finalizer here, so it only runs through
		/// Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Close();
		}
		#endregion
	}
}
