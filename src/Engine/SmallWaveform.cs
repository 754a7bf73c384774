/*
 * Keeps waveform samples and marker bytes in memory and writes them to files or hands them to an
 * export service. SmallByteBuffer is a byte store that flags itself as changed on any write.
 * SmallWaveform holds Complex samples and, when CreateMarkerByteBuffer is called, a
 * SmallByteBuffer of equal length for markers. Export resolves the output path, then either passes
 * the waveform to a registered ExportServiceBase (secure) or writes scaled samples and then
 * markers in chunks. PlaySmallWaveform64 builds a secure waveform, exports it to a temporary file,
 * downloads that file to the AWG and deletes it.
 */
using System;
using System.IO;
using System.Linq;

namespace Agilent.SS.Framework.Engine
{
    public class SmallByteBuffer : ByteBuffer
    {
        /// <summary>
        /// Backing store; every long index is cast to int before use.
        /// </summary>
        private SpannedArray<byte> array;
        /// <summary>
        /// Set to true by the indexer setter and both Write overloads; nothing in this class sets
        /// it back to false.
        /// </summary>
        private bool changed;


        public override long Length
        {
            get { return this.array.Length; }
        }

        public override byte this[long index]
        {
            get
            {
                return this.array[(int)index];
            }
            set
            {
                this.changed = true;
                this.array[(int)index] = value;
            }
        }

        public override bool Changed
        {
            get { return changed; }
        }

        public SmallByteBuffer(int numberOfBytes)
        {
            this.array = new SpannedArray<byte>(numberOfBytes);
        }

        /// <summary>
        /// Copies into a new array, so changing the result leaves the buffer untouched.
        /// </summary>
        public byte[] ToArray()
        {
            var a = new byte[this.array.Length];
            this.array.CopyTo(a);
            return a;
        }

        public override void Read(long index, byte[] data)
        {
            this.Check(index, data);
            // The count is clamped to the bytes left after index, e.g. length 10, index 8, data of
            // 4 copies 2 bytes and leaves data[2..3] as they were.
            this.array.CopyTo(data, (int)index, 0, Math.Min(this.array.Length - (int)index, data.Length));
            return;
        }

        public override void Write(long index, byte[] data)
        {
            this.Check(index, data);
            this.changed = true;
            // Bytes of data that would fall past the end of the buffer are dropped rather than
            // growing it.
            this.array.CopyFrom(data, 0, (int)index, Math.Min(this.array.Length - (int)index, data.Length));
            return;
        }

        public override void Read(long index, SpannedArray<byte> data)
        {
            this.Check(index, data);
            this.array.CopyTo(data, (int)index, 0, Math.Min(this.array.Length - (int)index, data.Length));
            return;
        }

        public override void Write(long index, SpannedArray<byte> data)
        {
            this.Check(index, data);
            this.changed = true;
            // Copies from data into this buffer; clamped the same way as the array overload.
            data.CopyTo(this.array, 0, (int)index, Math.Min(this.array.Length - (int)index, data.Length));
            return;
        }

        /// <summary>
        /// Index must be below Length, so a zero-length buffer rejects every call; the index is
        /// tested before data, so a bad index with null data reports the index.
        /// </summary>
        private void Check(long index, System.Collections.Generic.IList<byte> data)
        {
            if (!(index < this.array.Length))
                throw new ArgumentOutOfRangeException("index");
            if (data == null)
                throw new ArgumentNullException("data");
        }
    }

    public class SmallWaveform : Waveform
    {
        SpannedArray<Complex> array;
        /// <summary>
        /// Stays null until CreateMarkerByteBuffer runs; MarkerArray and Export skip markers while
        /// it is null.
        /// </summary>
        SmallByteBuffer markerBuffer;

        public override Complex this[long index]
        {
            get { return this.array[(int)index]; }
            set { this.array[(int)index] = value; }
        }

        public SmallWaveform(int numberOfSamples)
        {
            this.array = new SpannedArray<Complex>(numberOfSamples);
            // Publishes the sample count to the base class so both agree on the waveform length.
            this.Length = this.array.Length;
        }

        public Complex[] SampleArray()
        {
            var a = new Complex[this.array.Length];
            this.array.CopyTo(a);
            return a;
        }

        /// <summary>
        /// Returns null, not an empty array, when no marker buffer has been created.
        /// </summary>
        public byte[] MarkerArray()
        {
            if (this.markerBuffer == null)
                return null;

            return this.markerBuffer.ToArray();
        }

        /// <summary>
        /// Fails once Dispose has cleared the samples; the marker buffer gets one byte per sample.
        /// </summary>
        protected override ByteBuffer CreateMarkerByteBuffer()
        {
            if (this.array == null)
                throw new InvalidOperationException();

            this.markerBuffer = new SmallByteBuffer(this.array.Length);
            return markerBuffer;
        }

        public override void WriteBlock(long index, Complex[] data)
        {
            this.Check(index, data);
            // Same clamping as SmallByteBuffer.Write: samples beyond the end are dropped.
            this.array.CopyFrom(data, 0, (int)index, Math.Min(this.array.Length - (int)index, data.Length));
            return;
        }

        public override void ReadBlock(long index, Complex[] data)
        {
            this.Check(index, data);
            this.array.CopyTo(data, (int)index, 0, Math.Min(this.array.Length - (int)index, data.Length));
            return;
        }

        private void Check(long index, Complex[] data)
        {
            if (!(index < this.array.Length))
                throw new ArgumentOutOfRangeException("index");
            if (data == null)
                throw new ArgumentNullException("data");
        }


        public override void Export(string outputFileName)
        {
            string outputfile = outputFileName;

            // A null or empty name becomes a temp path from WaveformName; a bare name without '/'
            // or '\' becomes a temp path from that name, e.g. "a.wfm"; any name with a separator
            // is used as given.
            if (string.IsNullOrEmpty(outputFileName))
            {
                outputfile = Waveform.GetTempWaveformFileName(this.WaveformName);
            }
            else if (!outputFileName.Contains('/') && !outputFileName.Contains('\\'))
            {
                outputfile = Waveform.GetTempWaveformFileName(outputFileName);
            }

            // Set before either branch because the export service receives this object and Dispose
            // uses the path to decide whether to delete a temp directory.
            this.OutputFileName = outputfile;
            // The directory must exist before either the export service or File.Create writes
            // the file.
            StaticMethods.CreateDirectory(Path.GetDirectoryName(outputfile));

            if (this.IsSecure)
            {
                // If no export service is registered, nothing is written and no error is raised.
                ExportServiceBase exportServiceBase = Singleton<GlobalSettings>.Instance.Request<ExportServiceBase>();

                if (exportServiceBase != null)
                {
                    exportServiceBase.Export(this);
                }
            }
            else
            {
                // Peak is the largest absolute real or imaginary part, e.g. samples (0.3,-0.8) and
                // (0.5,0.2) give 0.8.
                if (this.PeakValue <= 0)
                {
                    double peakValue = 0;

                    for (int i = 0; i < this.array.Length; i++)
                    {
                        var re = this.array[i].Real < 0 ? -this.array[i].Real : this.array[i].Real;
                        var im = this.array[i].Imaginary < 0 ? -this.array[i].Imaginary : this.array[i].Imaginary;
                        peakValue = re > peakValue ? re : peakValue;
                        peakValue = im > peakValue ? im : peakValue;
                    }

                    this.PeakValue = peakValue;
                }

                // An empty or all-zero waveform leaves the peak at 0; 1 keeps the later division
                // finite.
                if (this.PeakValue <= 0)
                    this.PeakValue = 1;

                // ExtraScaling must lie in (0, 1]; anything else is reset to 1.
                if (this.ExtraScaling <= 0 || this.ExtraScaling > 1)
                    this.ExtraScaling = 1;

                if (Rms <= 0)
                    Rms = Math.Sqrt(Function.GetPower(this.array)) * this.ExtraScaling / this.PeakValue;

                if (array != null)
                {
                    double scaling = this.ExtraScaling / this.PeakValue;
                    // Four bytes per sample, capped at 84984 bytes, i.e. at most 21246 samples per
                    // chunk.
                    var buffer = new byte[Math.Min(array.Length << 2, 84984)];

                    using (FileStream stream = File.Create(this.OutputFileName))
                    {
                        int resultIndex = 0;

                        do
                        {
                            // The last chunk shrinks the buffer to what remains, e.g. 30000
                            // samples: 21246 first, then 8754 samples in 35016 bytes.
                            if (resultIndex + (buffer.Length >> 2) > array.Length)
                                buffer = new byte[(array.Length - resultIndex) << 2];

                            Function.ComplexArrayToWaveform(array, resultIndex, buffer, 0, buffer.Length >> 2, scaling);
                            stream.Write(buffer, 0, buffer.Length);
                            resultIndex += buffer.Length >> 2;
                        } while (resultIndex < array.Length);
                    }
                }

                // Export marker file
                if (this.markerBuffer != null)
                {
                    // One byte per sample, at most 84984 per chunk, sized from the sample array so
                    // markers and samples cover the same length.
                    var markers = new byte[Math.Min(array.Length, 84984)];

                    using (FileStream stream = File.Create(this.OutputMarkerFileName))
                    {
                        int resultIndex = 0;

                        do
                        {
                            // Shrinks the last chunk exactly as the sample loop does.
                            if (resultIndex + markers.Length > array.Length)
                                markers = new byte[array.Length - resultIndex];

                            this.markerBuffer.Read(Convert.ToInt64(resultIndex), markers);
                            stream.Write(markers, 0, markers.Length);
                            resultIndex += markers.Length;
                        } while (resultIndex < array.Length);
                    }
                }
            }
        }

        /// <summary>
        /// The base runs first; managed fields are cleared only when disposing, but the temp
        /// cleanup below runs on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (this.markerBuffer != null)
                {
                    this.markerBuffer.Dispose();
                    this.markerBuffer = null;
                }
                this.array = null;
            }

            // Only outputs under TempWaveformPath (case-insensitive) are removed, and the whole
            // containing directory is deleted; IOException is swallowed so disposal never fails on
            // it.
            if (!string.IsNullOrEmpty(this.OutputFileName) && this.OutputFileName.StartsWith(TempWaveformPath, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    string tempFileDir = Path.GetDirectoryName(this.OutputFileName);
                    StaticMethods.Delete(tempFileDir);
                }
                catch (IOException) { }
            }
        }

        public static void PlaySmallWaveform64(string waveformName, Complex[] waveform, byte[] marker, AxieAwg sg, string licString, double fs)
        {
            var sampleWaveform = new SmallWaveform(waveform.Length) { WaveformName = waveformName };
            sampleWaveform.WriteBlock(0, waveform);

            sampleWaveform.WriteMarkers(0, marker);

            // GetTempFileName returns a full path, so Export uses it unchanged instead of building
            // a temp name.
            string tempWaveformFile = Path.GetTempFileName();
            // Secure mode routes Export through the registered export service.
            sampleWaveform.IsSecure = true;
            sampleWaveform.Feature = licString;
            sampleWaveform.SignalGeneratorSettings = new SignalGeneratorSettings();
            sampleWaveform.SignalGeneratorSettings.SampleClock = fs;
            sampleWaveform.Export(tempWaveformFile);

            try
            {
                sg.Download(tempWaveformFile, "SignalStudioWaveform");
            }
            finally
            {
                // The temp file is deleted even when the download throws.
                File.Delete(tempWaveformFile);
            }
        }
    }
}
