/*
 * Stores a waveform's complex samples in a temporary file, 16 bytes per sample, so sample counts
 * too large for memory can still be built, measured and exported. Single-sample access through the
 * indexer goes through one write-back cache window of up to 512KB, which is reloaded starting at
 * any requested index that falls outside it. Block reads and writes first flush and invalidate
 * that window, then use the file stream directly. Export scales the samples by ExtraScaling over
 * the peak into a waveform file with 4 bytes per sample, and writes a marker file when a marker
 * buffer exists. Dispose closes the stream and removes the temporary file and its directory.
 */
using System;
using System.IO;
using System.Linq;

using IO = System.IO;

namespace Agilent.SS.Framework.Engine
{
	public class LargeWaveform : Waveform
	{
		#region Fields

		private string fileName;
		private FileStream stream;
		/// <summary>
		/// Holds cacheComplexLength samples copied from the file starting at sample cacheIndex;
		/// edits made through the indexer live only here until WriteCache runs.
		/// </summary>
		private byte[] cacheBytes;
		private int cacheComplexLength;
		/// <summary>
		/// A negative value means the window holds nothing to write back; the initial
		/// -cacheComplexLength makes the window [-N, 0), which contains no valid index, so the
		/// first indexer access always loads.
		/// </summary>
		private long cacheIndex;
		private LargeByteBuffer markerBuffer;

		#endregion Fields

		#region Constructors

		public LargeWaveform(long numberOfSamples)
		{
			// The base constructor has already run, so the name uses the current WaveformName, and
			// GetTempWaveformFileName puts the file in its own new subdirectory, which Dispose
			// later deletes.
			this.fileName = Waveform.GetTempWaveformFileName(this.WaveformName + "_x");
			// Create the path if needed.
			StaticMethods.CreateDirectory(IO.Path.GetDirectoryName(this.fileName));
			this.stream = IO.File.Open(this.fileName, FileMode.Create, FileAccess.ReadWrite);
			this.Length = numberOfSamples;
			// Preallocates the whole file so every sample from 0 to Length-1 can be read or
			// written at byte offset index*16.
			this.stream.SetLength(numberOfSamples * 16);

			// Cache of up to 512KB, 16 bytes per complex sample.
			this.cacheBytes = new byte[(int)Math.Min(numberOfSamples * 16, 512 * 1024)];
			// For 1000 samples the buffer is 16000 bytes and holds all 1000 samples; for large
			// waveforms it is 524288 bytes, which is 32768 samples.
			this.cacheComplexLength = this.cacheBytes.Length / 16;
			this.cacheIndex = -this.cacheComplexLength;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Writes back the current window if it holds data, then loads a new window whose first
		/// sample is exactly index; near the end of the file Read can fill less than the buffer,
		/// and WriteCache writes back only samples below Length.
		/// </summary>
		private void UpdateCache(long index)
		{
			if (this.cacheIndex >= 0)
			{
				this.WriteCache();
			}
			this.stream.Position = index * 16;
			this.cacheIndex = index;
			this.stream.Read(this.cacheBytes, 0, this.cacheBytes.Length);
		}

		private void WriteCache()
		{
			this.stream.Position = this.cacheIndex * 16;
			// With Length 100000 and a 32768-sample window starting at 98304, (100000-98304)<<4 =
			// 27136 bytes are written rather than 524288.
			int length = (int)Math.Min(this.Length - this.cacheIndex << 4, this.cacheBytes.Length);
			this.stream.Write(this.cacheBytes, 0, length);
		}

		/// <summary>
		/// Both accessors reload when index falls outside [cacheIndex, cacheIndex +
		/// cacheComplexLength); because a window starts at the requested index, forward sequential
		/// access reloads once per window, while stepping back even one sample before the window
		/// reloads.
		/// </summary>
		public override Complex this[long index]
		{
			get
			{
				long endPosition = this.cacheIndex + this.cacheComplexLength;
				if (index < this.cacheIndex || index >= endPosition)
				{
					this.UpdateCache(index);
				}
				return this.GetCacheValue((int)(index - this.cacheIndex));
			}
			set
			{
				long endPosition = this.cacheIndex + this.cacheComplexLength;
				if (index < this.cacheIndex || index >= endPosition)
				{
					this.UpdateCache(index);
				}
				this.SetCacheValue((int)(index - this.cacheIndex), value);
			}
		}

		#region Complex/byte[] Methods

		/// <summary>
		/// Copies the 16 bytes at offset complexIndex*16 of the cache into the local Complex, four
		/// 4-byte words at a time; complexIndex 3 reads bytes 48 to 63. The indexer guarantees the
		/// index lies inside the window.
		/// </summary>
		private unsafe Complex GetCacheValue(int complexIndex)
		{
			// We could use Buffer.BlockCopy. However this is one time thing, as when we update cache we use Stream.Read.
			// And this is really frequently used method, so inline might worth more.
			Complex complex;
			byte* bytesOfComplex = (byte*)&complex;
			fixed (byte* pBytes = this.cacheBytes)
			{
				byte* start = pBytes + (complexIndex << 4);
				*(int*)(bytesOfComplex + 0) = *(int*)(start + 0);
				*(int*)(bytesOfComplex + 4) = *(int*)(start + 4);
				*(int*)(bytesOfComplex + 8) = *(int*)(start + 8);
				*(int*)(bytesOfComplex + 12) = *(int*)(start + 12);
			}

			return complex;
		}

		/// <summary>
		/// Mirror of GetCacheValue: the value's 16 bytes go into the cache slot, and the file stays
		/// unchanged until the window is written back.
		/// </summary>
		private unsafe void SetCacheValue(int complexIndex, Complex value)
		{
			byte* bytesOfComplex = (byte*)&value;
			fixed (byte* pBytes = this.cacheBytes)
			{
				byte* start = pBytes + (complexIndex << 4);
				*(int*)(start + 0) = *(int*)(bytesOfComplex + 0);
				*(int*)(start + 4) = *(int*)(bytesOfComplex + 4);
				*(int*)(start + 8) = *(int*)(bytesOfComplex + 8);
				*(int*)(start + 12) = *(int*)(bytesOfComplex + 12);
			}
		}

		/// <summary>
		/// Scratch buffer shared by block reads and writes; it is reallocated only when a call's
		/// array length differs from the previous call, so repeated same-sized blocks reuse it.
		/// </summary>
		private byte[] byteBuffer = new byte[0];

		public override void WriteBlock(long index, Complex[] data)
		{
			if (this.byteBuffer.Length != data.Length << 4) this.byteBuffer = new byte[data.Length << 4];

			// Flushing keeps indexer edits from being lost, and invalidating makes a later indexer
			// access reload and see the data written here.
			if (this.cacheIndex >= 0)
			{
				this.WriteCache();
				this.cacheIndex = -this.cacheComplexLength;
			}

			// Dotnet BitConvert.GetBytes(Double) is very slow. We use unsafe here.
			Function.Copy(data, 0, this.byteBuffer, 0, this.byteBuffer.Length);

			this.stream.Position = index << 4;
			this.stream.Write(this.byteBuffer, 0, this.byteBuffer.Length);
		}

		public override void ReadBlock(long index, Complex[] data)
		{
			if (this.byteBuffer.Length != data.Length << 4) this.byteBuffer = new byte[data.Length << 4];

			// Flushing first makes pending indexer edits visible to the direct file read below.
			if (this.cacheIndex >= 0)
			{
				this.WriteCache();
				this.cacheIndex = -this.cacheComplexLength;
			}

			this.stream.Position = index << 4;
			this.stream.Read(this.byteBuffer, 0, this.byteBuffer.Length);
			// Dotnet BitConvert.GetBytes(Double) is very slow. We use unsafe here.
			Function.Copy(this.byteBuffer, 0, data, 0, this.byteBuffer.Length);
		}

		#endregion Complex/byte[] Methods

		public override void Export(string outputFileName)
		{
			// Remember the export filename. If the inital export filename is empty or does not have directory, evaluate real export filename.
			string filename = outputFileName;
			// An empty name yields a temporary file named after WaveformName, and a bare name
			// without a slash or backslash goes into a new temporary subdirectory. A name with a
			// path separator is used as given.
			if (string.IsNullOrEmpty(outputFileName))
			{
				filename = Waveform.GetTempWaveformFileName(this.WaveformName);
			}
			else if (!outputFileName.Contains('/') && !outputFileName.Contains('\\'))
			{
				filename = Waveform.GetTempWaveformFileName(outputFileName);
			}

			this.OutputFileName = filename;

			// Create the path if needed.
			StaticMethods.CreateDirectory(IO.Path.GetDirectoryName(filename));

			// Secure waveforms are written by the ExportServiceBase registered in GlobalSettings;
			// if none is registered, nothing is written here.
			if (this.IsSecure)
			{
				// Encrypt and export it as secure waveform

				var exportInterface = Singleton<GlobalSettings>.Instance.Request<ExportServiceBase>();
				if (exportInterface != null)
				{
					exportInterface.Export(this);
				}
			}
			else
			{
				// If exporting only waveform file is requested

				// Let's hard-limit this value between 0 and 1.0
				if (this.ExtraScaling <= 0 || this.ExtraScaling > 1.0) this.ExtraScaling = 1.0;

				// Peak must be known before RMS, because the RMS passes divide by PeakValue; the
				// combined pass runs only when both values are negative, and otherwise each
				// missing value gets its own pass over the file.
				if (this.PeakValue < 0 && this.Rms < 0)
				{
					this.UpdatePeakValueAndRms();
				}

				if (this.PeakValue <= 0)
				{
					this.UpdatePeakValue();
				}

				if (this.Rms <= 0)
				{
					this.UpdateRms();
				}

				if (this.stream != null)
				{
					// Export waveform
					long length = this.Length;
					double scale = this.ExtraScaling / this.PeakValue;
					// Each segment covers up to 84984/4 = 21246 samples at 4 output bytes per
					// sample; for 50000 samples the loop writes 21246, 21246 and then 7508
					// samples, with the last segment reallocated to fit.
					byte[] byteSegment = new byte[(int)Math.Min(length << 2, 84984)];
					Complex[] data = new Complex[byteSegment.Length / 4];

					using (FileStream waveFile = IO.File.Create(this.OutputFileName))
					{
						long offset = 0;
						do
						{
							if (offset + byteSegment.Length / 4 > length)
							{
								byteSegment = new byte[length - offset << 2];
								data = new Complex[byteSegment.Length / 4];
							}

							this.ReadBlock(offset, data);

							Function.ComplexArrayToWaveform(data, 0, byteSegment, 0, byteSegment.Length / 4, scale);

							waveFile.Write(byteSegment, 0, byteSegment.Length);

							offset += byteSegment.Length / 4;
						} while (offset < length);
					}
				}

				if (this.markerBuffer != null)
				{
					// Export Marker
					long length = this.Length;
					// Markers take one byte per sample, so the chunk is cut to the remaining
					// sample count; for 50000 samples the first chunk already shrinks to 50000
					// bytes.
					byte[] byteSegment = new byte[(int)Math.Min(length << 2, 84984)];
					using (FileStream markerFile = IO.File.Create(this.OutputMarkerFileName))
					{
						long offset = 0;
						do
						{
							if (offset + byteSegment.Length > length) byteSegment = new byte[length - offset];

							this.markerBuffer.Read(offset, byteSegment);
							markerFile.Write(byteSegment, 0, byteSegment.Length);
							offset += byteSegment.Length;
						} while (offset < length);
					}
				}
			}
		}

		/// <summary>
		/// Scans the file in blocks of up to 5311 samples, keeping the largest absolute real or
		/// imaginary component as the peak and summing the power. For samples (3,4) and (0,0) with
		/// ExtraScaling 1, the peak is 4 and Rms is sqrt(25/2)/4 ≈ 0.884.
		/// </summary>
		private void UpdatePeakValueAndRms()
		{
			double peakValue = 0;
			double power = 0;
			long length = this.Length;
			Complex[] data = new Complex[(int)Math.Min(length, 5311)];
			long offset = 0;

			do
			{
				if (offset + data.Length > length)
				{
					data = new Complex[length - offset];
				}

				this.ReadBlock(offset, data);

				for (int i = 0; i < data.Length; i++)
				{
					Complex d = data[i];
					double re = d.Real < 0 ? -d.Real : d.Real;
					double im = d.Imaginary < 0 ? -d.Imaginary : d.Imaginary;
					peakValue = re > peakValue ? re : peakValue;
					peakValue = im > peakValue ? im : peakValue;
				}
				for (long i = 0; i < data.Length; i++)
				{
					Complex d = data[i];
					power += d.Real * d.Real + d.Imaginary * d.Imaginary;
				}

				offset += data.Length;
			} while (offset < length);

			this.PeakValue = peakValue;
			this.Rms = Math.Sqrt(power / this.Length) * this.ExtraScaling / this.PeakValue;

			// An all-zero waveform has peak 0; both values then fall back to 1, so later divisions
			// by PeakValue stay finite.
			if (this.PeakValue <= 0)
			{
				this.PeakValue = 1;
				this.Rms = 1;
			}

			// Keeps RMS within (0, 1]; any value outside that range becomes 1.
			if (this.Rms <= 0 || this.Rms > 1) this.Rms = 1;
		}

		/// <summary>
		/// Same block scan as UpdatePeakValueAndRms, without the power sum.
		/// </summary>
		private void UpdatePeakValue()
		{
			double peakValue = 0;
			long length = this.Length;
			Complex[] data = new Complex[(int)Math.Min(length, 5311)];
			long offset = 0;

			do
			{
				if (offset + data.Length > length)
				{
					data = new Complex[length - offset];
				}

				this.ReadBlock(offset, data);

				for (int i = 0; i < data.Length; i++)
				{
					Complex d = data[i];
					double re = d.Real < 0 ? -d.Real : d.Real;
					double im = d.Imaginary < 0 ? -d.Imaginary : d.Imaginary;
					peakValue = re > peakValue ? re : peakValue;
					peakValue = im > peakValue ? im : peakValue;
				}

				offset += data.Length;
			} while (offset < length);

			this.PeakValue = peakValue;

			if (this.PeakValue <= 0)
			{
				this.PeakValue = 1;
				this.Rms = 1;
			}
		}

		/// <summary>
		/// Divides by the current PeakValue, so it must run after the peak is known, as Export
		/// arranges.
		/// </summary>
		private void UpdateRms()
		{
			double power = 0;
			long length = this.Length;
			Complex[] data = new Complex[(int)Math.Min(length, 5311)];
			long offset = 0;

			do
			{
				if (offset + data.Length > length)
				{
					data = new Complex[length - offset];
				}

				this.ReadBlock(offset, data);

				for (long i = 0; i < data.Length; i++)
				{
					Complex d = data[i];
					power += d.Real * d.Real + d.Imaginary * d.Imaginary;
				}

				offset += data.Length;
			} while (offset < length);

			this.Rms = Math.Sqrt(power / this.Length) * this.ExtraScaling / this.PeakValue;

			if (this.Rms <= 0 || this.Rms > 1) this.Rms = 1;
		}

		/// <summary>
		/// Requires the sample file to be open. The marker file, one byte per sample, gets its own
		/// temporary subdirectory and is kept in markerBuffer so Export and Dispose can reach it.
		/// </summary>
		protected override ByteBuffer CreateMarkerByteBuffer()
		{
			if (this.stream == null) throw new InvalidOperationException();

			string markerFileName = Waveform.GetTempWaveformFileName(this.WaveformName + "_m");
			// Create the path if needed.
			StaticMethods.CreateDirectory(IO.Path.GetDirectoryName(markerFileName));
			this.markerBuffer = new LargeByteBuffer(markerFileName, this.Length);
			return this.markerBuffer;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (this.markerBuffer != null)
			{
				this.markerBuffer.Dispose();
				this.markerBuffer = null;
			}

			// The temporary directory was made for this file alone, so it is removed once the file
			// is deleted. An IOException from either delete is ignored, and the stream reference
			// is still cleared.
			if (this.stream != null)
			{
				this.stream.Close();

				try
				{
					IO.File.Delete(this.fileName);

					string dir = Path.GetDirectoryName(this.fileName);
					Directory.Delete(dir);
				}
				catch (IO.IOException)
				{
					// Ignore
				}

				this.stream = null;
			}
		}

		#endregion Methods
	}
}
