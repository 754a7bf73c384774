/*
 * Exercises the waveform engine: in-memory and disk-backed waveforms with their peak, RMS, markers
 * and exported bytes; the DataSource stream classes; WaveformSetup editing; CdfData unit text; and
 * downloads through FileDownloader and AxieAwg to ScpiServer instances. The constructor gives each
 * test a unique temporary directory and a running N5182B server, and Dispose stops the server and
 * deletes the directory. xUnit creates a new instance for each test, so these are never shared.
 * Tests that register an ExportServiceBase in GlobalSettings remove it again by registering null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.SS.Framework;
using Agilent.SS.Framework.Engine;
using InstrumentStandIn;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    /// <summary>Waveform storage and export, data streams, and file download to the instrument stand-in.</summary>
    public class WaveformEngineTests : IDisposable
    {
        /// <summary>
        /// The powers are 0.25, 0.25, 0.125 and 0, summing to 0.625, and the peak magnitude is 0.5.
        /// </summary>
        private static readonly Complex[] Samples = { new Complex(0.5, 0), new Complex(0, -0.5), new Complex(0.25, 0.25), new Complex(0, 0) };

        // Scaled by ExtraScaling / peak = 2: big-endian int16 I then Q.
        private static readonly byte[] SampleBytes = { 0x7F, 0xFF, 0, 0, 0, 0, 0x80, 0x01, 0x3F, 0xFF, 0x3F, 0xFF, 0, 0, 0, 0 };

        /// <summary>
        /// A new GUID per test instance keeps directories from different tests apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "wfm-test-" + Guid.NewGuid().ToString("N"));
        private readonly ScpiServer server;

        /// <summary>A host's export service for secure waveforms; this one writes the plain form.</summary>
        private class PlainExportService : ExportServiceBase
        {
            /// <summary>
            /// Clears IsSecure only around the plain Export to OutputFileName, then sets it back to
            /// true.
            /// </summary>
            public override void Export(Waveform waveform)
            {
                waveform.IsSecure = false;
                waveform.Export(waveform.OutputFileName);
                waveform.IsSecure = true;
            }
        }

        public WaveformEngineTests()
        {
            Directory.CreateDirectory(this.dir);
            this.server = new ScpiServer(new InstrumentSettings { Model = "N5182B" });
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Stop();
            Directory.Delete(this.dir, true);
        }

        [Fact]
        public void SmallAndLargeWaveformsGivePeakRmsAndExportedBytes()
        {
            // With free memory read for real, the program's factory keeps 4 samples in RAM.
            Waveform small = Waveform.CreateWaveform(4);
            Assert.IsType<SmallWaveform>(small);
            // Both waveform forms go through the same checks and must give identical results.
            foreach (Waveform w in new[] { small, new LargeWaveform(4) })
            {
                using (w)
                {
                    w.IsSecure = false;
                    w.WriteBlock(0, Samples);
                    // Through the sample cache (under 16 samples the large form had no room for one).
                    Assert.Equal(Samples[2], w[2]);
                    string file = Path.Combine(this.dir, w.GetType().Name + ".wfm");
                    // An older, longer file of the same name is replaced whole.
                    File.WriteAllBytes(file, new byte[64]);
                    w.Export(file);
                    Assert.Equal(0.5, w.PeakValue);
                    // Mean power is 0.625 / 4 = 0.15625, so RMS is about 0.3953, doubled by the
                    // scaling to about 0.7906.
                    Assert.Equal(Math.Sqrt(0.625 / 4) * 2, w.Rms, 12);
                    Assert.Equal(SampleBytes, File.ReadAllBytes(file));
                }
            }

            using (var w = new SmallWaveform(4) { IsSecure = false })
            {
                w.WriteBlock(0, Samples);
                // MarkerBits is indexed [plane][sample]. Plane 0 on sample 1 sets bit 0, value 1.
                // Plane 2 on sample 2 sets bit 2, value 4. Both land in the marker file written
                // beside the export.
                w.MarkerBits[0][1] = 1;
                w.MarkerBits[2][2] = 1;
                string file = Path.Combine(this.dir, "marked.wfm");
                w.Export(file);
                Assert.Equal(new byte[] { 0, 1, 4, 0 }, File.ReadAllBytes(w.OutputMarkerFileName));
                // RMS of the samples with marker 1 set: only (0, -0.5).
                Assert.Equal(0.5 * 2, w.CalculateRms(0), 12);
                // Marker 2 is set on no sample: no power, not NaN.
                Assert.Equal(0.0, w.CalculateRms(1));
            }
        }

        [Fact]
        public void LargeWaveformKeepsMarkersWhenTheWindowMoves()
        {
            // Markers sit at both ends of 600000 samples. Reading at sample 0 after writing at
            // 599999 moves the window, and both markers must survive the move.
            using (var w = new LargeWaveform(600000))
            {
                w.MarkerBits[0][0] = 1;
                w.MarkerBits[1][599999] = 1;
                var marker = new byte[1];
                w.ReadMarkers(0, marker);
                Assert.Equal(1, marker[0]);
                Assert.Equal(1, w.MarkerBits[1][599999]);
            }
        }

        [Fact]
        public void DataSourcesCombineReplaceInsertAndConvert()
        {
            var file = new DataSourceFile(new MemoryStream(new byte[] { 9, 8 }), true);
            // With weights {2,1}, two bytes come from the block and then one from the file,
            // repeating. Each source wraps at its end, giving 1,2 | 9 | 3,1 | 8 | 2,3 | 9. The
            // file source built with true wraps, while the one built with false below throws
            // EndOfStreamException at its end.
            var combined = new DataSourceCombiner(new DataSource[] { new DataSourceBlock(new byte[] { 1, 2, 3 }), file }, new[] { 2, 1 });
            Assert.Equal(new byte[] { 1, 2, 9, 3, 1, 8, 2, 3, 9 }, combined.GetByte(9).ToArray());
            // Reset restarts both sources, so the output begins again at 1,2,9.
            combined.Reset();
            Assert.Equal(new byte[] { 1, 2, 9 }, combined.GetByte(3).ToArray());

            // Replace overwrites the first byte with 7, and the block wraps back to 1 at the
            // fourth byte. Insert puts 7 ahead of 1,2,3.
            Assert.Equal(new byte[] { 7, 2, 3, 1 }, new DataSourceReplace(new DataSourceBlock(new byte[] { 1, 2, 3 }), new byte[] { 7 }).GetByte(4));
            Assert.Equal(new byte[] { 7, 1, 2, 3 }, new DataSourceInsert(new DataSourceBlock(new byte[] { 1, 2, 3 }), new byte[] { 7 }).GetByte(4));
            Assert.Throws<EndOfStreamException>(() => new DataSourceFile(new MemoryStream(new byte[2]), false).GetByte(3));

            // With period 3, each period is one inserted byte followed by two data bytes: AA 1 2
            // AA 3 4. Remove strips the inserted bytes again.
            var insert = new DataInsert(new byte[] { 0xAA }, 3);
            byte[] framed = insert.Insert(new byte[] { 1, 2, 3, 4 }).ToArray();
            Assert.Equal(new byte[] { 0xAA, 1, 2, 0xAA, 3, 4 }, framed);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, insert.Remove(framed));

            // 0xA5 is 10100101, emitted most significant bit first. The source then wraps, giving
            // 1,0 for the last two bits.
            var bits = new DataSourceByteToBit(new DataSourceBlock(new byte[] { 0xA5 }));
            Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 1, 0, 1, 1, 0 }, bits.GetByte(10).ToArray());
            // Eight bits pack back into 0xA5, and the bit source wraps to produce a second 0xA5.
            var bytes = new DataSourceBitToByte(new DataSourceBlock(new byte[] { 1, 0, 1, 0, 0, 1, 0, 1 }));
            Assert.Equal(new byte[] { 0xA5, 0xA5 }, bytes.GetByte(2));
        }

        [Fact]
        public void WaveformSetupEditsCarriersSegmentsAndClipsImpairments()
        {
            var setup = new WaveformSetup();
            // AddCarrier returns the new carrier's index, 0. The duplicate is appended at 1 with
            // the same offset. An invalid index or a non-carrier type yields -1.
            int first = setup.AddCarrier(typeof(Carrier));
            setup.Carrier[first].FrequencyOffset = 1e6;
            int copy = setup.DuplicateCarrier(first);
            Assert.Equal(1, copy);
            Assert.Equal(1e6, setup.Carrier[copy].FrequencyOffset);
            Assert.Equal(-1, setup.DuplicateCarrier(5));
            Assert.Equal(-1, setup.AddCarrier(typeof(Sequence)));
            setup.RemoveCarrier(0);
            Assert.Single(setup.Carrier);

            // The value is rounded to three decimals: -1.23456 becomes -1.235.
            setup.IQGainBalance = -1.23456;
            Assert.Equal(-1.235, setup.IQGainBalance, 12);

            // AddSegment returns the new segment's index, and the segment is a WaveformSetup.
            Assert.Equal(0, setup.Sequence.AddSegment());
            Assert.IsType<WaveformSetup>(setup.Sequence.Segments[0]);
        }

        [Fact]
        public void CdfDataFormatsAndParsesUnitText()
        {
            CdfData cdf = CdfData.Instance;
            // The last argument sets the number of decimals shown.
            Assert.Equal("1.500 MHz", cdf.FrequencyToString(1.5e6, 3));
            Assert.Equal("250.5 µs", cdf.TimeToString(250.5e-6, 1));
            Assert.Equal("-10.25 dBm", cdf.DBmToString(-10.25, 2));
            double v;
            // Parsing accepts bare multiplier letters (k, u), the partial unit "gh", and "dB" for
            // a dBm value.
            Assert.True(cdf.StringToFrequency("10k", 0, out v));
            Assert.Equal(10e3, v);
            Assert.True(cdf.StringToFrequency("2.5 gh", 0, out v));
            Assert.Equal(2.5e9, v);
            Assert.True(cdf.StringToTime("5u", 0, out v));
            Assert.Equal(5e-6, v, 15);
            Assert.True(cdf.StringToDBm("-10dB", 0, out v));
            Assert.Equal(-10, v);
        }

        /// <summary>The caller's secure export: here the sample bytes of the waveform, unencrypted.</summary>
        private class PlainExport : ExportServiceBase
        {
            /// <summary>
            /// Reads every sample, converts it at 4 bytes per sample with scaling 1, and writes the
            /// result to OutputFileName.
            /// </summary>
            public override void Export(Waveform waveform)
            {
                var data = new Complex[waveform.Length];
                waveform.ReadBlock(0, data);
                var bytes = new byte[data.Length * 4];
                Function.ComplexArrayToWaveform(data, 0, bytes, 0, data.Length, 1);
                File.WriteAllBytes(waveform.OutputFileName, bytes);
            }
        }

        [Fact]
        public void PlaySmallWaveform64ExportsSecurelyAndDownloadsToTheAwg()
        {
            // The M8190A server is set up with both traces at WPR data width and channel coupling
            // off before it starts.
            var awgSettings = new InstrumentSettings { Model = "M8190A" };
            awgSettings.Set(":TRAC1:DWID=WPR");
            awgSettings.Set(":TRAC2:DWID=WPR");
            awgSettings.Set(":INST:COUP:STAT=0");
            var awgServer = new ScpiServer(awgSettings);
            awgServer.Start();
            // The export service is registered globally, and the finally block registers null so
            // later tests do not use it.
            GlobalSettings.Instance.AddService(typeof(ExportServiceBase), new PlainExport());
            try
            {
                using (var awg = new AxieAwg(awgServer.VisaAddress))
                {
                    SmallWaveform.PlaySmallWaveform64("play", new[] { new Complex(0.5, 0), new Complex(0, -0.5) }, new byte[2], awg, "lic", 1e9);
                    // *OPC? waits until the server has handled all data sent, before the AWG is
                    // disposed.
                    awg.Query("*OPC?");
                }

                // With scaling 1, 0.5 becomes 0x3FFF and -0.5 becomes 0xC001, half the full-scale
                // values in SampleBytes.
                Assert.Equal(new byte[] { 0x3F, 0xFF, 0, 0, 0, 0, 0xC0, 0x01 }, awgServer.TraceData(1));
            }
            finally
            {
                GlobalSettings.Instance.AddService(typeof(ExportServiceBase), null);
                awgServer.Stop();
            }
        }

        private SignalGenerator Connect()
        {
            // UpdateConnection reads the connected model and sets Family; an N5182B gives MxgB.
            var resource = new HardwareResource { Address = this.server.VisaAddress };
            var sg = new SignalGenerator(resource);
            resource.UpdateConnection(sg);
            Assert.Equal(HardwareFamily.MxgB, resource.Family);
            return sg;
        }

        [Fact]
        public void FileDownloaderSendsWaveformBitFileAndStreamAndSkipsCachedItems()
        {
            var downloader = new FileDownloader();
            var progress = new List<double>();
            // The handler records each reported percentage and returns true.
            downloader.DownloadProgressReport += (s, e) => { progress.Add(e.percentage); return true; };
            using (SignalGenerator sg = this.Connect())
            using (var w = new SmallWaveform(4) { WaveformName = "tone", IsSecure = false })
            {
                w.WriteBlock(0, Samples);
                w.MarkerBits[0][1] = 1;
                string exported = Path.Combine(this.dir, "tone.wfm");
                w.Export(exported);
                // The item is built from the exported waveform. SelectedAfterDownload makes the
                // instrument select "tone" afterwards, as the selected file name query confirms.
                DownloadItem item = w.CreateDownloadItem(sg);
                item.SelectedAfterDownload = true;
                downloader.Download(sg, item);
                Assert.True(File.Exists(exported));
                Assert.Equal(SampleBytes, this.server.GetFile("WFM1:tone"));
                // Only plane 0 is set, on sample 1, so the marker file is 0,1,0,0.
                Assert.Equal(new byte[] { 0, 1, 0, 0 }, this.server.GetFile("MKR1:tone"));
                Assert.Equal("tone", sg.QuerySelectedFileName());
                // A progress of 1.0 is reported by the end of the download.
                Assert.Contains(1.0, progress);

                // A secure waveform goes out through the export service that the host registers.
                GlobalSettings.Instance.AddService(typeof(ExportServiceBase), new PlainExportService());
                using (var secure = new SmallWaveform(4) { WaveformName = "sec" })
                {
                    secure.WriteBlock(0, Samples);
                    DownloadItem secureItem = secure.CreateDownloadItem(sg);
                    secureItem.Initialize();
                    Assert.True(secureItem.Download(sg, downloader));
                    sg.Query("*OPC?"); // the stand-in has handled everything sent before
                    Assert.Equal(SampleBytes, this.server.GetFile("SWFM1:sec"));

                    // With FTP transfer on and no FTP server at the instrument, the download fails.
                    GlobalSettings.Instance["FtpTransferEnabled"] = true;
                    // The finally block turns FTP transfer off again even if the assertion fails.
                    try { Assert.False(secureItem.Download(sg, downloader)); }
                    finally { GlobalSettings.Instance["FtpTransferEnabled"] = false; }
                }

                GlobalSettings.Instance.AddService(typeof(ExportServiceBase), null);

                // A bit file of '0'/'1' text, packed 8 bits a byte, with the bit count in the header.
                string bitFile = Path.Combine(this.dir, "pattern");
                // Ten bits 1010010111: the first eight pack into 0xA5, and the remaining 11 are
                // padded with zeros to 0xC0. The header carries the count, 10.
                File.WriteAllText(bitFile, "1010010111");
                var bitItem = new BitFileDownloadItem(BitFileFormat.OneZeroText, bitFile, 0);
                downloader.Download(sg, bitItem);
                sg.Query("*OPC?"); // the stand-in has handled everything sent before
                Assert.Equal(new byte[] { 0xA5, 0xC0 }, this.server.GetFile("pattern"));
                Assert.Contains(this.server.Received, c => c.StartsWith(":MEM:DATA:BIT 'pattern',10,#", StringComparison.Ordinal));

                // Raw bits over 2 MiB go out in chunks under one block header.
                var raw = new byte[(2 << 20) + 3];
                // (2 << 20) + 3 = 2097155 bytes, and the bit count is given as the byte count × 8.
                new Random(5).NextBytes(raw);
                string rawFile = Path.Combine(this.dir, "raw");
                File.WriteAllBytes(rawFile, raw);
                downloader.Download(sg, new BitFileDownloadItem(BitFileFormat.RawBit, rawFile, raw.Length * 8L));
                sg.Query("*OPC?");
                Assert.Equal(raw, this.server.GetFile("raw"));

                // Unchanged file and unchanged stream content: nothing is sent again.
                var data = Encoding.ASCII.GetBytes("stream data");
                using (var streamItem = new BytesDownloadItem("WFM1:blob", data))
                {
                    downloader.Download(sg, streamItem);
                    sg.Query("*OPC?");
                    // Commands received so far are counted, and the ones after this point must
                    // contain no DATA.
                    int sent = this.server.Received.Count;
                    downloader.Download(sg, new BitFileDownloadItem(BitFileFormat.OneZeroText, bitFile, 0));
                    downloader.Download(sg, new BytesDownloadItem("WFM1:blob", data));
                    sg.Query("*OPC?");
                    Assert.DoesNotContain(this.server.Received.Skip(sent), c => c.Contains(":DATA"));

                    // A forced download of the same item sends the stream from its start again.
                    this.server.PutFile("WFM1:blob", new byte[0]);
                    // The server's file was emptied so a resend shows. The true flag forces the
                    // download although the content is unchanged.
                    downloader.Download(sg, streamItem, true);
                    sg.Query("*OPC?");
                    Assert.Equal(data, this.server.GetFile("WFM1:blob"));
                }

                // An empty string means the downloader recorded no error.
                Assert.Equal(string.Empty, downloader.CheckError());
            }
        }

        [Fact]
        public void FileDownloaderRefusesAFileThatDoesNotFit()
        {
            // With 1000 bytes of memory, the 4000-byte file does not fit. Download throws
            // InvalidOperationException mentioning space, and nothing is stored on the server.
            this.server.Settings.MemoryBytes = 1000;
            string pcFile = Path.Combine(this.dir, "big.wfm");
            File.WriteAllBytes(pcFile, new byte[4000]);
            using (SignalGenerator sg = this.Connect())
            {
                var ex = Assert.Throws<InvalidOperationException>(() => new FileDownloader().Download(sg, new DownloadItem("WFM", pcFile)));
                Assert.Contains("space", ex.Message);
            }

            Assert.Null(this.server.GetFile("WFM1:big.wfm"));
        }
    }
}
