using System;

namespace Agilent.SS.Framework.Engine
{
	#region DataSource

	/// <summary>
	/// Summary description for DataSource.
	/// </summary>
	public abstract class DataSource
	{
		protected int m_index;

		protected abstract void DoReset();
		protected abstract byte[] DoGetByte(int outputLength);

		private int m_length = 1;
		public int Length
		{
			get {return m_length;}
			set {m_length = value;}
		}

		public int Index
		{
			get {return m_index;}
		}

		protected DataSource(){}

		public void Reset()
		{
			m_index = 0;
			DoReset();
		}

		public byte[] GetByte(int outputLength)
		{
			if(outputLength<0) throw new ArgumentOutOfRangeException("outputLength");
			// Index advances before the derived class produces data, so it counts requested bytes
			// even if generation throws.
			m_index += outputLength;
			return DoGetByte(outputLength);
		}

		public byte[] GetByte()
		{
			return GetByte(m_length);
		}
	}
	#endregion

	#region DataSourceReplace

	/// <summary>
	/// modify some bytes of the data in a DataSource;
	/// </summary>
	public class DataSourceReplace:DataSource
	{
		DataSource dataSource;
		byte[] replaceData;

		#region data cache
		private byte[] bufByte = new byte[0];		
		#endregion

		public DataSourceReplace(DataSource source, byte[] data)
		{
			this.dataSource = source;
			this.replaceData = data;
		}

		protected override void DoReset()
		{
			dataSource.Reset();
		}

		protected override byte[] DoGetByte(int outputLength)
		{
			if(bufByte.Length!=outputLength)
			{
				bufByte = new byte[outputLength];
			}
			if(replaceData.Length > bufByte.Length)
			{
				throw new ArgumentOutOfRangeException("outputLength", 
				                            "length of source data must be greater than that of replace data");
			}
			// The buffer allocated above is used only for the length check and is then replaced by
			// the inner source's own buffer, into which the replacement bytes are written.
			bufByte = dataSource.GetByte(outputLength);
			Array.Copy(replaceData, 0, bufByte, 0, replaceData.Length);
			return bufByte;
		}
	}
	#endregion 
	
	#region DataSourceInsert
	/// <summary>
	/// insert some bytes into a DataSource. 
	/// </summary>
	public class DataSourceInsert:DataSource
	{
		DataSource dataSource;
		byte[] insertData;
		#region data cache
		private byte[] bufByte = new byte[0];		
		#endregion

		public DataSourceInsert(DataSource source, byte[] data)
		{
			this.dataSource = source;
			this.insertData = data;
		}

		protected override void DoReset()
		{
			dataSource.Reset();
		}

		protected override byte[] DoGetByte(int outputLength)
		{
			if(bufByte.Length!=outputLength)
			{
				bufByte = new byte[outputLength];
			}
			if(insertData.Length > bufByte.Length)
			{
				throw new ArgumentException("Length of source data must be greater than that of insert data.");	
			}
			// The inserted bytes open every call, and the inner source fills only the rest of the
			// length, e.g. 10 requested with 4 inserted reads 6 from the inner source.
			Array.Copy(insertData, 0, bufByte, 0, insertData.Length);
			int dataSourceLen = bufByte.Length - insertData.Length;
			Array.Copy(dataSource.GetByte(dataSourceLen), 0, 
				bufByte, insertData.Length, dataSourceLen);
			return bufByte;
		}
	}
	#endregion 

	#region DataSourceFile
	/// <summary>
	/// Summary description for DataSourceFile.
	/// </summary>
	public class DataSourceFile:DataSource, IDisposable
	{
        private System.IO.Stream fs = null;
		private long ixFile;
		private string fileName;
		public string FileName
		{
			get { return fileName; }
			private set { fileName = value; }
		}
		private bool repeated = false;
		private bool ownsStream = false;
		#region data cache
		private byte[] bufByte = new byte[0];		
		#endregion
		
		/// <param name="repeated">specify if the file will be played repeatedly when meet EOF</param>
		/// <exception cref="System.ArgumentNullException">path is null</exception>
		/// <exception cref="System.IO.FileNotFoundException">the file cannot be found</exception>
		/// <exception cref="System.ArgumentException">
		///  path is not a valid file path.  
		///  path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc.
		///  file mode is invalid
		///  file access is invalid
		///  file share is invalid
		/// </exception>
		public DataSourceFile(string path, bool repeated)
		{
			if (path == null) throw new ArgumentNullException("path");
			
			fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			this.repeated = repeated;
			ownsStream = true;
			FileName = path;
		}

		/// <summary>
		/// note: the stream passed in will not be closed here, because the stream object could be shared.
		/// fs.CanRead should be ture
		/// </summary>
		public DataSourceFile(System.IO.Stream stream, bool repeated)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			fs = stream;
			this.repeated = repeated;
		}

		protected override void DoReset()
		{
			ixFile = 0;
		}

		protected override byte[] DoGetByte(int outputLength)
		{
			if (bufByte.Length != outputLength)
			{
				bufByte = new byte[outputLength];
			}

			// Reads at the tracked position, not the stream's current position, so a shared stream
			// can be moved elsewhere between calls.
			if (ixFile + outputLength <= fs.Length)//stil have enough data in the file
			{
				fs.Seek(ixFile, System.IO.SeekOrigin.Begin);
				fs.Read(bufByte, 0, outputLength);
				ixFile += outputLength;
			}
			else//current read position exceeds the end of the file
			{
				if (repeated)
				{
					int offset = 0;
					int count = (int)(fs.Length - ixFile);//FileStream.Length: the length of the file in bytes
					int copyLength = bufByte.Length - offset;
					// Wraps to the start of the file as many times as needed; a request longer
					// than the file is filled with repeated copies.
					while (count < copyLength)
					{
						fs.Seek(ixFile, System.IO.SeekOrigin.Begin);
						fs.Read(bufByte, offset, count);
						ixFile = 0;
						offset += count;
						count = (int)(fs.Length - ixFile);
						copyLength = bufByte.Length - offset;
					}

					fs.Seek(ixFile, System.IO.SeekOrigin.Begin);
					fs.Read(bufByte, offset, copyLength);
					// The next read resumes after the bytes taken from the latest pass.
					ixFile = copyLength;
				}
				else//does not repeat
				{
                    // On reaching the end without repeating, the position rewinds to the start
                    // before the exception is thrown.
                    ixFile = 0;
					throw new System.IO.EndOfStreamException("end of the stream");
				}
			}
			return bufByte;
		}

		#region IDisposable members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize((object)this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(fs != null && ownsStream)
					fs.Close();
			}
			ixFile = 0;
		}

		/// <summary>
		/// finalizer
		/// </summary>
		~DataSourceFile()
		{
			Dispose(false);
		}
		#endregion 

		public void Close()
		{
			Dispose();
		}
	}
	#endregion

	#region DataSourcePN
	/// <summary>
	/// generate a pn sequence data source.
	/// </summary>
	public class DataSourcePN:DataSource
	{
		#region data state
		private StateBase state;
		private Fifo<byte> fifo = new Fifo<byte>();
		#endregion

		#region state
		abstract class StateBase
		{
			public PN pn;
			protected int n;
			protected int[] userSeed;
			protected int[] feedbackTaps;

			public abstract void Init();
			public int N
			{
				get { return n; }
			}
		}
		class StateDefault:StateBase
		{
			public StateDefault(int n)
			{
				this.n = n;
				this.pn = new PN(n);
			}
			public override void Init()
			{
				pn = new PN(n);
			}
		}

		class StateCustum:StateBase
		{
			public StateCustum(int n, int[] userSeed, int[] feedbackTaps)
			{
				this.n = n;
				this.userSeed = userSeed;
				this.feedbackTaps = feedbackTaps;
				pn = new PN(n, userSeed, feedbackTaps);
			}

			public override void Init()
			{
				pn = new PN(n, userSeed, feedbackTaps);
			}
		}
		#endregion

		#region data cache
		DataConverter dataConverter;
		private byte[] bufBit = new byte[0];
		#endregion

		public DataSourcePN() : this(9)
		{
		}

		public DataSourcePN(int n)
		{
			this.state = new StateDefault(n);
			dataConverter = new DataConverter();
		}

		public DataSourcePN(int n, int[] userSeed, int[] feedbackTaps)
		{
			this.state = new StateCustum(n, userSeed, feedbackTaps);
			dataConverter = new DataConverter();
		}

		protected override void DoReset()
		{
			state.Init();
			fifo.Clear();
		}

		protected override byte[] DoGetByte(int outputLength)
		{
			// outputLength << 3 must stay within int range, so requests of 2^28 bytes or more are
			// rejected.
			if((1<<28)-1 < outputLength)
				throw new ArgumentOutOfRangeException("outputLength");//PN will overflow when length > 0x10000000
			return dataConverter.BitToByte(GetBit(outputLength<<3));
		}

		public byte[] GetBit(int length)
		{
			if(bufBit.Length != length) bufBit = new byte[length];
			// GetBit advances the index by the bit count, and when it is called through DoGetByte
			// that adds to the byte count already added by GetByte.
			m_index += length;
			if(fifo.Count < length)
			{
				// Generates at least N bits at a time; bits left over stay in the fifo for later
				// calls.
				int toRead = Math.Max(state.N, length - fifo.Count);
				fifo.Write(state.pn.Generate(toRead));
			}
			fifo.Read(bufBit);
			return bufBit;
		}

		public byte[] GetBit()
		{
			return GetBit(Length);
		}

	}
	#endregion
	
	#region DataSourceBitPN
	/// <summary>
	/// usage: [0, length-1]
	/// </summary>
	public class DataSourceBitPN:DataSource
	{
		private DataSourcePN dsPN;
		public DataSourceBitPN() : this(9)
		{
		}

		public DataSourceBitPN(int n)
		{
			this.dsPN = new DataSourcePN(n);
		}

		public DataSourceBitPN(int n, int[] userSeed, int[] feedbackTaps)
		{
			this.dsPN = new DataSourcePN(n, userSeed, feedbackTaps);
		}

		protected override void DoReset()
		{
			dsPN.Reset();
		}

		/// <summary>
		/// Each output byte holds one bit, so outputLength counts bits.
		/// </summary>
		protected override byte[] DoGetByte(int outputLength)
		{
			return dsPN.GetBit(outputLength);
		}
	}
	#endregion

	#region DataSourceBlock
	/// <summary>
	/// retrieve data from a block; which you can repeatedly read all data.
	/// </summary>
	public class DataSourceBlock:DataSource
	{
		private byte[] data;
		private int ixData;
		#region data cache
		private byte[] bufByte = new byte[0];		
		#endregion

		public DataSourceBlock(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (data.Length == 0)
			{
				throw new ArgumentOutOfRangeException("data");
			}

			this.data = data;
		}

		protected override void DoReset()
		{
			ixData = 0;
		}

		protected override byte[] DoGetByte(int outputLength)
		{
			if(bufByte.Length != outputLength)
			{
				bufByte = new byte[outputLength];
			}

			int offset = 0;
			int copyLength = bufByte.Length - offset;
			int count = data.Length - ixData;
			while (count < copyLength)
			{
				Array.Copy(data, ixData, bufByte, offset, count);
				ixData = 0;
				offset += count;
				count = data.Length - ixData;
				copyLength = bufByte.Length - offset;
			}
			Array.Copy(data, ixData, bufByte, offset, copyLength);
			// The modulo wraps the position to 0 when a read ends exactly at the end of the block.
			ixData = (ixData + copyLength) % data.Length;

			return bufByte;
		}
	}
	#endregion 

	#region DataSourcePadding
	/// <summary>
	/// retrieve data from a block once, then continue with data from a padding data source.
	/// </summary>
	public class DataSourcePadding:DataSource
	{
		private byte[] data;
		private int ixData;
		private DataSource paddingData;
		#region data cache
		private byte[] bufByte = new byte[0];		
		#endregion

		/// <remarks>
		/// if pass a repeated block data source as the paddingData, you will get a padded repeated blocked data source which is quit useful in test.
		/// </remarks>
		public DataSourcePadding(byte[] data, DataSource paddingData)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (data.Length == 0)
			{
				throw new ArgumentOutOfRangeException("data", "the length of data must be greater than 0");
			}

			this.data = data;
			this.paddingData = paddingData;
		}

		protected override void DoReset()
		{
			ixData = 0;
			paddingData.Reset();
		}

		protected override byte[] DoGetByte(int outputLength)
		{
			if(bufByte.Length != outputLength)
			{
				bufByte = new byte[outputLength];
			}

			// The data block is played only once; after it, all output comes from paddingData
			// until Reset.
			int restData = data.Length - ixData;
			if(restData == 0)
			{
				// Once the data is used up, the padding source's own buffer is returned.
				bufByte = paddingData.GetByte(bufByte.Length);
			}
			else if(restData < bufByte.Length)
			{
				Array.Copy(data, ixData, bufByte, 0, restData);
				ixData += restData;

				int offset = restData;
				int count = bufByte.Length - restData;
				byte[] padding = paddingData.GetByte(count);
				Array.Copy(padding, 0, bufByte, offset, padding.Length);
			}
			else
			{
				Array.Copy(data, ixData, bufByte, 0, bufByte.Length);
				ixData += bufByte.Length;
			}

			return bufByte;
		}
	}
	#endregion 
}
