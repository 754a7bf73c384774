/*
 * Defines the abstract complex-sample waveform that holds signal metadata such as peak, RMS,
 * scaling and security. At creation it picks in-memory (SmallWaveform) or file-backed
 * (LargeWaveform) storage from an estimate of free memory. Subclasses supply the indexer, marker
 * storage and export, while the base computes peak and RMS through the indexer and creates the
 * marker buffer lazily as four MarkerBit views. The nested download item sends a waveform to a
 * signal generator, either as an exported secure file or as streamed SCPI data blocks. Temporary
 * files live in per-process, per-call directories, and disposal also removes directories left by
 * processes that are no longer running.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using IO = System.IO;

namespace Agilent.SS.Framework.Engine
{
	public abstract class Waveform : IDisposable
	{
		#region Fields

		/// <summary>
		/// markerBits and byteBuffer are created together by PrepareMarkers; a null markerBits
		/// means no marker storage exists yet.
		/// </summary>
		private MarkerBit[] markerBits;
		private ByteBuffer byteBuffer;
		/// <summary>
		/// Counter that makes each temporary subdirectory name unique within the process; it is
		/// only changed under s_lock.
		/// </summary>
		private static int s_count;

		#endregion Fields

		#region Properties

		// To enable the "Modify Selection" action for arb waveform files, we need to allow the setting for name.
		public string WaveformName { get; set; }

		public string Comment { get; set; }
		public double Rms { get; set; }
		/// <summary>
		/// The constructor sets -1; Export and Download treat zero or below as not yet computed,
		/// and CalculateRms recomputes it when it is negative.
		/// </summary>
		public double PeakValue { get; set; }
		/// <summary>
		/// Extra gain applied on top of the peak normalization; LargeWaveform.Export forces it into
		/// (0, 1].
		/// </summary>
		public double ExtraScaling { get; set; }
		public string OutputFileName { get; protected set; }
		public bool IsSecure { get; set; }
		public string Feature { get; set; }
		public double BasebandFrequencyOffset { get; set; }

		/// <summary>
		/// The recommended RF occupied bandwidth when converts to a modulated RF signal.
		/// </summary>
		public double RFOccupiedBandwidth { get; set; }

		/// <summary>
		/// The designed signal frequency.
		/// </summary>
		public double DesignedSignalFrequency { get; set; }

		public SignalGeneratorSettings SignalGeneratorSettings { get; set; }

		public long Length { get; protected set; }

		/// <summary>
		/// Four bytes per sample: a 16-bit real and a 16-bit imaginary value, as DownloadWaveform
		/// sends them.
		/// </summary>
		public long ByteLength => this.Length << 2;

		/// <summary>
		/// Reading either marker property creates the marker storage on first use through
		/// CreateMarkerByteBuffer.
		/// </summary>
		public MarkerBit[] MarkerBits
		{
			get
			{
				if (this.markerBits == null)
				{
					this.PrepareMarkers();
				}

				return this.markerBits;
			}
		}

		public ByteBuffer MarkerBytes
		{
			get
			{
				if (this.byteBuffer == null)
				{
					this.PrepareMarkers();
				}

				return this.byteBuffer;
			}
		}

		/// <summary>
		/// Markers count as present only if the buffer exists and reports Changed, so merely
		/// reading MarkerBytes does not make a download send markers.
		/// </summary>
		public bool HasMarkers => this.byteBuffer != null && this.byteBuffer.Changed;

		public string OutputMarkerFileName
		{
			get
			{
				// Same directory and base name as the output file with a .mkr extension, so
				// "dir/a.bin" gives "dir/a.mkr".
				string outputMarkerFileName = IO.Path.Combine(IO.Path.GetDirectoryName(this.OutputFileName), IO.Path.GetFileNameWithoutExtension(this.OutputFileName) + ".mkr");
				return outputMarkerFileName;
			}
		}

		public static string TempWaveformPath
		{
			get
			{
				string path = StaticMethods.GetTempPath(@"Keysight\SignalStudioWaveform");
				return path;
			}
		}

		#endregion Properties

		#region Constructors

		protected Waveform()
		{
			this.WaveformName = "Untitled";
			this.Comment = string.Empty;
			this.ExtraScaling = 1.0;
			this.IsSecure = true;
			this.Feature = string.Empty;
			this.PeakValue = -1.0;
			this.OutputFileName = string.Empty;
			this.RFOccupiedBandwidth = -1;
			this.DesignedSignalFrequency = -1;
		}

		#endregion Constructors

		#region Methods

		// Creates a suitable subclass of Waveform to hold the specified number of samples.
		public static Waveform CreateWaveform(long numberOfSamples)
		{
			long memoryThreshold = 2 * 4 * 1024 * 1024;
			long samplesInMemory = FindSamplesInMemory();

			// When fewer than 8388608 samples would fit and the managed heap holds more than
			// 512MB, a collection is forced and the estimate is repeated, since freed memory can
			// raise it.
			if (samplesInMemory < memoryThreshold && GC.GetTotalMemory(false) > 512 * 1024 * 1024)
			{
				Function.GC();
				samplesInMemory = FindSamplesInMemory();
			}

			// Only counts strictly below the estimate go to memory; equal or larger counts go to a
			// file.
			if (numberOfSamples < samplesInMemory)
			{
				return new SmallWaveform(Convert.ToInt32(numberOfSamples));
			}
			else
			{
				return new LargeWaveform(numberOfSamples);
			}
		}

		// Samples: 17 bytes per sample for both SmallWaveform and LargeWaveform
		private static long FindSamplesInMemory()
		{
			long availableMemory = StaticMethods.AvailablePhysicalMemory();
			bool is64 = IntPtr.Size == 8;
			long max;

			// On 64-bit all available physical memory counts; in a 32-bit process the limit is
			// also int.MaxValue minus what the managed heap already uses.
			if (is64)
			{
				max = availableMemory;
			}
			else
			{
				long usedMemory = Math.Min(int.MaxValue, GC.GetTotalMemory(false));
				max = Math.Min(availableMemory, int.MaxValue - usedMemory);
			}

			long left = Math.Min(0, max - 1 * 1024 * 1024 * 1024);
			{
				// Keeps a quarter below 512MB, a third below 1GB and half otherwise; for 2GB that
				// is 1073741824 bytes, or 63161283 samples at 17 bytes each.
				if (max < 1 * 512 * 1024 * 1024)
				{
					left = max / 4;
				}
				else if (max < 1 * 1024 * 1024 * 1024)
				{
					left = max / 3;
				}
				else
				{
					left = max / 2;
				}
			}
			long samples = left / 17;
			// Caps the estimate at 0x7ffffff samples.
			if (samples > 0x7ffffff) samples = 0x7ffffff;
			return samples;
		}

		/// <summary>
		/// Each call reserves a new subdirectory named pid&lt;process id&gt;_&lt;counter&gt;, for
		/// example pid1234_7, under TempWaveformPath, and returns the path of shortName inside it.
		/// The directory is not created here, so callers must create it.
		/// </summary>
		public static string GetTempWaveformFileName(string shortName)
		{
			string waveformPath, dir, subDir;
			lock (s_lock)
			{
				subDir = string.Format(CultureInfo.InvariantCulture, "pid{0}_{1}", Process.GetCurrentProcess().Id, s_count++);
				dir = IO.Path.Combine(TempWaveformPath, subDir);
				waveformPath = IO.Path.Combine(dir, shortName);
			}

			return waveformPath;
		}

		public virtual DownloadItem CreateDownloadItem(SignalGenerator sg)
		{
			return new WaveformDownloadItem(this);
		}

		/// <summary>
		/// The peak is the largest absolute real or imaginary component, not the complex magnitude,
		/// matching LargeWaveform's block scans.
		/// </summary>
		public virtual double CalculatePeakValue()
		{
			double MAX = 0;
			for (long i = 0; i < this.Length; i++)
			{
				Complex d = this[i];
				double re = d.Real >= 0 ? d.Real : -d.Real;
				double im = d.Imaginary >= 0 ? d.Imaginary : -d.Imaginary;
				MAX = MAX < re ? re : MAX;
				MAX = MAX < im ? im : MAX;
			}
			this.PeakValue = MAX;
			return MAX;
		}

		public virtual double CalculateRms(int markerIndexFromZero)
		{
			return this.CalculateRms(markerIndexFromZero, 0, this.Length);
		}

		public virtual double CalculateRms(int markerIndexFromZero, long offset, long numberOfSamples)
		{
			if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset));
			// The range must lie inside the waveform and hold at least one sample.
			if (numberOfSamples <= 0 || offset + numberOfSamples > this.Length) throw new ArgumentOutOfRangeException(nameof(numberOfSamples));
			long endPosition = offset + numberOfSamples;
			double rms = 1;
			// Requires markers that were actually set and an index from 0 to 3; reading MarkerBits
			// here also ensures the markerBits field exists before the loop uses it.
			if (this.HasMarkers && markerIndexFromZero >= 0 && markerIndexFromZero < this.MarkerBits.Length) // Calculate the RMS of the signal only for a specific marker ON.
			{
				long New = 0;
				double D = 0;
				for (long i = offset; i < endPosition; i++)
				{
					if (this.markerBits[markerIndexFromZero][i] != 0)
					{
						Complex d = this[i];
						D = D + (d.Real * d.Real + d.Imaginary * d.Imaginary);
						New++;
					}
				}
				// With no marked samples D is 0 and the count becomes 1, giving an RMS of 0
				// instead of a division by zero.
				if (New <= 0) New = 1;
				rms = Math.Sqrt(D / New);
			}
			else
			{
				// Runs of 5 or more samples with power below 1e-9 are left out of the average,
				// while shorter runs still count. For powers 1, six zeros, 1, the total drops from
				// 7 to 1 at the second nonzero sample and ends at 2, so rms = sqrt(2/2) = 1.
				int zeroThresholdSamples = 5; // Always measure at least 5 consecutive samples to consider it not zero
				double totalPower = 0;
				long total = 0;
				int zeros = 0;

				for (long i = offset; i < endPosition; i++)
				{
					Complex d = this[i];
					double ampl2 = d.Real * d.Real + d.Imaginary * d.Imaginary;
					if (ampl2 < 1e-9)
					{
						zeros++;
					}
					else
					{
						if (zeros >= zeroThresholdSamples)
						{
							total = total - zeros;
						}
						zeros = 0;
						totalPower = totalPower + ampl2;
					}
					total++;
				}
				// A qualifying zero run at the end of the range is removed here, because no later
				// nonzero sample triggers its removal.
				if (zeros >= zeroThresholdSamples)
				{
					total = total - zeros;
				}
				if (total <= 0) total = 1;
				rms = Math.Sqrt(totalPower / total);
			}

			// Normalizes like the export: rms times ExtraScaling over the peak, computing the peak
			// first while it is still negative and using 1 for an all-zero waveform.
			if (this.PeakValue < 0) this.CalculatePeakValue();
			if (this.PeakValue == 0) this.PeakValue = 1;
			this.Rms = rms * (this.ExtraScaling / this.PeakValue);
			return this.Rms;
		}

		private void PrepareMarkers()
		{
			if (this.markerBits == null)
			{
				this.byteBuffer = this.CreateMarkerByteBuffer();
				// Four marker channels, each a MarkerBit view over the same byte buffer and
				// selected by its index 0 to 3.
				this.markerBits = new MarkerBit[4];
				for (int i = 0; i < this.markerBits.Length; i++)
				{
					this.markerBits[i] = new MarkerBit(this.byteBuffer, i);
				}
			}
		}

		public abstract Complex this[long index] { get; set; }

		/// <summary>
		/// Copies at most Length - index samples through the indexer; on reads, array entries past
		/// that count are left untouched.
		/// </summary>
		public virtual void WriteBlock(long index, Complex[] data)
		{
			int size = (int)Math.Min(this.Length - index, data.Length);
			for (int i = 0; i < size; i++) this[index + i] = data[i];
		}

		public virtual void ReadBlock(long index, Complex[] data)
		{
			int size = (int)Math.Min(this.Length - index, data.Length);
			for (int i = 0; i < size; i++) data[i] = this[index + i];
		}

		public virtual void WriteBlock(long index, SpannedArray<Complex> data)
		{
			int size = (int)Math.Min(this.Length - index, data.Length);
			for (int i = 0; i < size; i++) this[index + i] = data[i];
		}

		public virtual void ReadBlock(long index, SpannedArray<Complex> data)
		{
			int size = (int)Math.Min(this.Length - index, data.Length);
			for (int i = 0; i < size; i++) data[i] = this[index + i];
		}

		public abstract void Export(string outputFileName);

		protected abstract ByteBuffer CreateMarkerByteBuffer();

		/// <summary>
		/// Ensures the buffer exists first, so markers can be written or read before any marker
		/// property is touched.
		/// </summary>
		public void WriteMarkers(long index, byte[] byteMarkers)
		{
			if (this.markerBits == null) PrepareMarkers();
			this.byteBuffer.Write(index, byteMarkers);
		}

		public void ReadMarkers(long index, byte[] byteMarkers)
		{
			if (this.markerBits == null) PrepareMarkers();
			this.byteBuffer.Read(index, byteMarkers);
		}

		public void WriteMarkers(long index, SpannedArray<byte> byteMarkers)
		{
			if (this.markerBits == null) PrepareMarkers();
			this.byteBuffer.Write(index, byteMarkers);
		}

		public void ReadMarkers(long index, SpannedArray<byte> byteMarkers)
		{
			if (this.markerBits == null) PrepareMarkers();
			this.byteBuffer.Read(index, byteMarkers);
		}

		/// <summary>
		/// The marker buffer is disposed only on an explicit Dispose, but the temporary directory
		/// cleanup also runs from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.byteBuffer != null)
				{
					this.byteBuffer.Dispose();
					this.byteBuffer = null;
				}
			}

			this.DeleteTempDirectories();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Waveform()
		{
			this.Dispose(false);
		}

		protected void DeleteTempDirectories()
		{
			try
			{
				// Deletes only an output directory under the temporary waveform path; a
				// user-chosen export location is left alone.
				if (!string.IsNullOrEmpty(this.OutputFileName) && this.OutputFileName.StartsWith(TempWaveformPath, StringComparison.OrdinalIgnoreCase))
				{
					string thisDirectory = IO.Path.GetDirectoryName(this.OutputFileName);
					StaticMethods.Delete(thisDirectory);
				}

				// Try to delete other folders in the temp folder which are not in use
				Process[] processes = Process.GetProcesses();

				if (!Directory.Exists(Waveform.TempWaveformPath))
					return;

				string[] subDir = Directory.GetDirectories(Waveform.TempWaveformPath);
				foreach (var dir in subDir)
				{
					var directory = new DirectoryInfo(dir);
					int id1 = directory.Name.IndexOf('_');
					// Only names like pid<digits>_... qualify; an underscore before position 4
					// means no digits follow "pid".
					if (!directory.Name.StartsWith("pid", StringComparison.OrdinalIgnoreCase) || id1 < 4) continue;
					int pid = Function.ToInt32(directory.Name.Substring(3, id1 - 3), -1);

					if (pid <= 0) continue;
					// A directory whose process id matches no running process is deleted;
					// directories of live processes, including this one, are kept.
					if (processes.All(x => x.Id != pid))
						StaticMethods.Delete(dir);
				}
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (IOException)
			{
			}
			catch
			{
			}
		}

		#endregion Methods

		private static object s_lock = new object();

		private class WaveformDownloadItem : DownloadItem
		{
			/// <summary>
			/// Static, so all download items share the progress state, and it is reset at the start
			/// of each transfer.
			/// </summary>
			private static double lastReportPercentage = 0;
			private Waveform waveform;

			public override string PCFileName
			{
				get
				{
					return this.waveform.OutputFileName;
				}
				protected set
				{
					// Do nothing
				}
			}

			public WaveformDownloadItem(Waveform waveform)
			{
				this.waveform = waveform;
				// Secure waveforms are stored under the SWFM storage name, others under WFM.
				this.Msus = this.waveform.IsSecure ? "SWFM" : "WFM";
			}

			public override void Initialize()
			{
				this.UpdateInstrumentFileName(this.waveform.WaveformName);
				this.InstrumentFileNameOnly = false;
			}

			/// <summary>
			/// Decides by hardware family: Pxb accepts fewer than 5.12e8 samples, and Exm, Vxt,
			/// Vxt2 and Exf use their own check. Families other than None, Mxg, MxgB and Pxie
			/// always pass. For the rest, a non-secure waveform uses the base check, and a secure
			/// one needs 4 bytes per sample plus 2048 bytes free.
			/// </summary>
			public override bool HasEnoughDiskSpace(SignalGenerator signalGenerator)
			{
				if (signalGenerator.HardwareResource.Family == HardwareFamily.Pxb)
					return this.waveform.Length < 5.12e8;
				if (signalGenerator.HardwareResource.Family == HardwareFamily.Exm ||
					signalGenerator.HardwareResource.Family == HardwareFamily.Vxt ||
					signalGenerator.HardwareResource.Family == HardwareFamily.Vxt2 ||
					signalGenerator.HardwareResource.Family == HardwareFamily.Exf)
					return this.HasEnoughDiskSpace_EXM(this.waveform.Length, signalGenerator);
				if (signalGenerator.HardwareResource.Family != HardwareFamily.None &&
						signalGenerator.HardwareResource.Family != HardwareFamily.Mxg &&
						signalGenerator.HardwareResource.Family != HardwareFamily.MxgB &&
						signalGenerator.HardwareResource.Family != HardwareFamily.Pxie)
					return true;

				if (!this.waveform.IsSecure)
					return base.HasEnoughDiskSpace(signalGenerator);

				if (this.waveform.Length <= 2048)
					return true;
				if (string.IsNullOrEmpty(this.InstrumentFileName))
					return true;

				long sizeRequested = this.waveform.Length * 4;
				long sizeAvailable = signalGenerator.QueryArbFreeBytes();

				if (sizeAvailable > sizeRequested + 2048)
					return true;

				// When space is short, ARB playback is turned off, and if the file being replaced
				// is the currently selected one, its size counts as freed. For example, 1000000
				// samples need 4002048 bytes, so 3000000 free plus a selected 500000-point file
				// (2000000 bytes) is enough.
				string stateAnswer = signalGenerator.Query(":SOURce:RADio:ARB:STATe?");
				if (stateAnswer == "1") signalGenerator.Send(":SOURce:RADio:ARB:STATe OFF");

				string fullySelectedName = signalGenerator.QuerySelectedFileName();

				if (string.IsNullOrEmpty(fullySelectedName))
					return false;

				if (this.InstrumentFileName.EndsWith(fullySelectedName, StringComparison.OrdinalIgnoreCase))
				{
					long sizeSelected = signalGenerator.QueryWaveformPoints(fullySelectedName) * 4;
					return sizeAvailable + sizeSelected > sizeRequested + 2048;
				}

				return false;
			}

			public override bool NeedDownload(DownloadItem cachedItem)
			{
				return true;
			}

			public override bool Download(SignalGenerator signalGenerator, FileDownloader downloader)
			{
				// Peak and RMS must be valid first, because both export and streaming divide by
				// PeakValue.
				if (this.waveform.PeakValue <= 0)
				{
					this.waveform.CalculatePeakValue();
				}
				if (this.waveform.Rms <= 0)
				{
					this.waveform.CalculateRms(-1);
				}

				bool success = false;

				try
				{
					// A secure waveform is sent as its exported file; it is re-exported to a
					// temporary file named after WaveformName when the file is missing or its base
					// name differs from WaveformName.
					if (this.waveform.IsSecure)
					{
						// Set the exported filename to the default one if not existed under temp folder.
						if (!File.Exists(this.waveform.OutputFileName)
							|| IO.Path.GetFileNameWithoutExtension(this.waveform.OutputFileName) != this.waveform.WaveformName)
						{
							this.waveform.Export(string.Empty);
						}

						if (!File.Exists(this.waveform.OutputFileName)) return false;
						using (FileStream file = IO.File.Open(this.waveform.OutputFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							this.DoDownload(signalGenerator, file, this.InstrumentFileName, downloader);
						}
						success = true;
					}
					else
					{
						success = DownloadWaveform(signalGenerator, downloader);
						// Markers are sent only if the waveform transfer succeeded.
						success = success && DownloadMarkers(signalGenerator, downloader);
					}
				}
				catch (Exception ex)
				{
					Trace.Write(ex.Message);
					success = false;
				}
				finally
				{
					// Only a temp export is removed (with its directory); a file the user exported stays.
					if (IO.File.Exists(this.waveform.OutputFileName) && this.waveform.OutputFileName.StartsWith(TempWaveformPath, StringComparison.OrdinalIgnoreCase))
					{
						IO.File.Delete(this.waveform.OutputFileName);

						string dir = IO.Path.GetDirectoryName(this.waveform.OutputFileName);
						StaticMethods.Delete(dir);
					}
				}

				return success;
			}

			/// <summary>
			/// Sends the samples in blocks of up to 2MB (524288 samples); the first block uses
			/// :MEM:DATA and the rest use :MEM:DATA:APP, so the instrument appends them.
			/// </summary>
			private bool DownloadWaveform(SignalGenerator signalGenerator, FileDownloader downloader)
			{
				bool success = true;
				string instrumentFileName = this.InstrumentFileName;
				string beginPrefix = ":MEM:DATA '" + instrumentFileName + "',";
				string appendPrefix = ":MEM:DATA:APP '" + instrumentFileName + "',";

				int bytesPerBlock = 2 * 1024 * 1024;

				byte[] byteArray = new byte[(this.waveform.ByteLength < bytesPerBlock ? this.waveform.ByteLength : bytesPerBlock)];

				double scale = this.waveform.ExtraScaling / this.waveform.PeakValue;

				bool begin = true;

				long length = this.waveform.ByteLength;
				long count = 0;

				Sample sample = new Sample();

				lastReportPercentage = 0;

				do
				{
					string prefix = begin ? beginPrefix : appendPrefix;

					long l = length - count;
					byte[] data = byteArray.Length <= l ? byteArray : new byte[l];

					// count is in bytes, so count >> 2 is the first sample of this block and p is
					// one past its last; for a 3MB waveform the second block covers samples 524288
					// to 786431.
					long p = count + data.Length >> 2;
					int k = 0;

					for (long i = count >> 2; i < p; i++)
					{
						// Each component is scaled by ExtraScaling over the peak to the full
						// 16-bit range, so a component equal to the peak with ExtraScaling 1
						// becomes 32767; HighByte is stored before LowByte.
						sample.Value = (short)(this.waveform[i].Real * scale * 32767);
						data[k++] = sample.HighByte;
						data[k++] = sample.LowByte;

						sample.Value = (short)(this.waveform[i].Imaginary * scale * 32767);
						data[k++] = sample.HighByte;
						data[k++] = sample.LowByte;
					}

					count = count + data.Length;

					signalGenerator.SendBlock(prefix, data);

					if (downloader != null)
					{
						double progressPercentage = 1.0 * count / this.waveform.ByteLength;
						// Progress is reported only after it advances by more than 5%; a false
						// return from the handler marks the download canceled and stops sending.
						if ((progressPercentage - lastReportPercentage) > 0.05)
						{
							lastReportPercentage = progressPercentage;

							DownloadProgressReportEventArgs reportArgs = new DownloadProgressReportEventArgs(progressPercentage);

							// Check user cancellation
							if (downloader.OnDownloadProgressReport(this, reportArgs) == false)
							{
								downloader.CurrentDownloadCanceled = true;
								success = false;
								break;
							}
						}
					}

					begin = false;
				}
				while (count < this.waveform.ByteLength);

				return success;
			}

			private bool DownloadMarkers(SignalGenerator signalGenerator, FileDownloader downloader)
			{
				if (!this.waveform.HasMarkers)
					return true;

				// The marker file takes the part of the instrument name after its last colon and
				// is written as MKR1:<name>; without an instrument name nothing is sent and the
				// transfer fails.
				string filename = string.IsNullOrEmpty(this.InstrumentFileName) ? string.Empty : this.InstrumentFileName.Split(':').LastOrDefault();
				if (string.IsNullOrEmpty(filename)) return false;

				bool success = true;
				string markerFileName = "MKR1:" + filename;
				string beginPrefix = ":MEM:DATA '" + markerFileName + "',";
				string appendPrefix = ":MEM:DATA:APP '" + markerFileName + "',";

				const int bytesPerBlock = 2 * 1024 * 1024;

				// Uses the same block, append and progress scheme as DownloadWaveform, with marker
				// bytes read from MarkerBytes unchanged.
				long length = this.waveform.MarkerBytes.Length;
				byte[] data = new byte[(length < bytesPerBlock ? length : bytesPerBlock)];

				lastReportPercentage = 0;
				int readingPosition = 0;
				bool begin = true;

				do
				{
					string prefix = begin ? beginPrefix : appendPrefix;

					long l = length - readingPosition;
					byte[] byteMarkers = data.Length <= l ? data : new byte[l];

					this.waveform.MarkerBytes.Read(readingPosition, byteMarkers);
					readingPosition = readingPosition + byteMarkers.Length;

					signalGenerator.SendBlock(prefix, byteMarkers);

					if (downloader != null)
					{
						double progressPercentage = 1.0 * readingPosition / length;
						if ((progressPercentage - lastReportPercentage) > 0.05)
						{
							lastReportPercentage = progressPercentage;

							var reportArgs = new DownloadProgressReportEventArgs(progressPercentage);

							// Check user cancellation
							if (downloader.OnDownloadProgressReport(this, reportArgs) == false)
							{
								downloader.CurrentDownloadCanceled = true;
								success = false;
								break;
							}
						}
					}

					begin = false;
				}
				while (readingPosition < length);

				return success;
			}
		}
	}
}
