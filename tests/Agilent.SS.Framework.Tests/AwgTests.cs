using System;
using System.IO;
using System.Linq;
using Agilent.SS.Framework;
using InstrumentStandIn;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    public class AwgTests
    {
        /// <summary>
        /// Runs once before the first test of the class; the value goes into a shared singleton,
        /// not into per-test state.
        /// </summary>
        static AwgTests()
        {
            GlobalSettings.Instance["PingEnabled"] = false;
        }

        /// <summary>An AWG stand-in; the trace widths answer as after power-on.</summary>
        private static ScpiServer Start(string model, params string[] entries)
        {
            var settings = new InstrumentSettings { Model = model };
            // Entries use a "key=value" text form; these defaults come first, so an entry a test
            // passes for the same key is applied after them.
            settings.Set(":TRAC1:DWID=WPR");
            settings.Set(":TRAC2:DWID=WPR");
            settings.Set(":INST:COUP:STAT=0");
            foreach (var e in entries)
            {
                settings.Set(e);
            }

            var server = new ScpiServer(settings);
            // The caller owns the started server and disposes it through a using block.
            server.Start();
            return server;
        }

        /// <summary>Commands get no reply: a query on the same connection makes sure the stand-in has run them.</summary>
        private static void Sync(Instrument instrument)
        {
            instrument.Query("*OPC?");
        }

        private static string TempFile(byte[] data)
        {
            // GetTempFileName creates an empty file with a unique name, and WriteAllBytes
            // overwrites it; the caller has to delete it.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        private static byte[] Pattern(int length)
        {
            // Byte i is i*7 truncated to 8 bits, so index 37 gives 259 mod 256 = 3; because the
            // values vary, a dropped or reordered chunk shows up in a byte comparison.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
        }

        [Fact]
        public void AxieAwgPropertiesAndChannelControlUseTheInstrument()
        {
            // The ":ARM:DEL1 MAX=1e-8" entry is what the arm-delay readback below depends on.
            using (var server = Start("M8190A", "licenses=DUC, SEQ", ":ARM:DEL1 MAX=1e-8"))
            using (var awg = new AxieAwg(server.VisaAddress))
            {
                awg.Carrier1Frequency = 1e9 + 0.25;
                Sync(awg);
                Assert.Equal("1000000000,0.25", server.GetValue(":CARR1:FREQ"));
                Assert.Equal(1e9 + 0.25, awg.Carrier1Frequency);
                awg.ReferenceSource = AxieAwgReferenceSource.External;
                Assert.Equal(AxieAwgReferenceSource.External, awg.ReferenceSource);
                awg.Trace2DWidth = AxieAwgOutputDacWidth.INTX24;
                Assert.Equal(AxieAwgOutputDacWidth.INTX24, awg.Trace2DWidth);
                awg.Output2Enabled = true;
                Assert.True(awg.Output2Enabled);
                awg.Dac1Voltage = 0.5;
                Assert.Equal(0.5, awg.Dac1Voltage);
                // Writing 1 reads back as 1e-8, the configured maximum, not as the value written.
                awg.ArmDelay1 = 1;
                Assert.Equal(1e-8, awg.ArmDelay1);
                // The licence entry "DUC, SEQ" comes back without the space.
                Assert.Equal("DUC,SEQ", awg.GetExternalOptions());
                Assert.Equal(InstrumentModelNumber.M8190A, awg.InstrumentModelNumber);
                // M8195A maps to the M8190A model number, an unknown string maps to NA, and M8190B
                // is not accepted as an AXIe AWG.
                Assert.Equal(InstrumentModelNumber.M8190A, AxieAwg.GetInstrumentType("M8195A"));
                Assert.Equal(InstrumentModelNumber.NA, AxieAwg.GetInstrumentType("X1"));
                Assert.False(AxieAwg.IsAxieAwg("M8190B"));

                awg.Abort(2);
                Sync(awg);
                // Received ends with the *OPC? that Sync sent, so the entry before it is the abort
                // command.
                Assert.Equal(":ABOR2", server.Received.Reverse().Skip(1).First());
                // The pre-check leaves trace 2 at WPR again, although INTX24 was set on it above.
                Assert.True(awg.PreCheckBeforeDownload(awg));
                Sync(awg);
                Assert.Equal("WPR", server.GetValue(":TRAC2:DWID"));
            }
        }

        [Fact]
        public void ConfigurationIsPushedToAndPulledFromTheInstrument()
        {
            using (var server = Start("M8190A"))
            using (var awg = new AxieAwg(server.VisaAddress))
            {
                var model = new AxieAwgSettings();
                model.Ch1OutputMode = AxieAwgOutputMode.Interpolated;
                model.Trace1DWidth = AxieAwgOutputDacWidth.INTX12;
                model.Trace2DWidth = AxieAwgOutputDacWidth.INTX48;
                model.Carrier2Frequency = 2e9;
                model.Output1Route = AxieAwgOutputRoute.DC;
                model.Output1ComplementEnabled = true;
                model.Dac1Format = AxieAwgDacFormat.RZ;
                model.Dac1Voltage = 0.4;
                model.FrequencyRaster = 2e9;
                // Pushes the offline model; after Sync, four of the pushed values are checked as
                // raw SCPI strings.
                awg.UpdateModelToInstrument(model);
                Sync(awg);
                Assert.Equal("INTX12", server.GetValue(":TRAC1:DWID"));
                Assert.Equal("INTX48", server.GetValue(":TRAC2:DWID"));
                Assert.Equal("1", server.GetValue(":OUTP1:COMP"));
                Assert.Equal("RZ", server.GetValue(":DC1:FORM"));

                var back = new AxieAwgSettings();
                // Pulls the instrument state into a fresh model.
                awg.UpdateModelFromInstrument(back);
                Assert.Equal(AxieAwgOutputMode.Interpolated, back.Ch1OutputMode);
                using (var second = Start("M8190A"))
                using (var awg2 = new AxieAwg(second.VisaAddress))
                {
                    awg2.UpdateModelToInstrument(back);
                    Sync(awg2);
                    Assert.Equal("INTX48", second.GetValue(":TRAC2:DWID"));
                }

                Assert.Equal(2e9, back.Carrier2Frequency);
                Assert.Equal(AxieAwgOutputRoute.DC, back.Output1Route);
                Assert.Equal(AxieAwgDacFormat.RZ, back.Dac1Format);
                Assert.Equal(0.4, back.Dac1Voltage);
                Assert.Equal(2e9, back.FrequencyRaster);

                // A settings object bound to the first server copies state from the awg;
                // Ch2OutputMode reads Interpolated even though only Ch1OutputMode was set.
                using (var dialog = new AxieAwgSettings(server.VisaAddress))
                {
                    dialog.UpdateInstrumentToMode(awg);
                    Assert.Equal(AxieAwgOutputMode.Interpolated, dialog.Ch2OutputMode);
                    Assert.Equal(AxieAwgDacFormat.RZ, dialog.Dac1Format);
                    Assert.Equal(0.4, dialog.Dac1Voltage);
                    Assert.Equal(2e9, dialog.Carrier2Frequency);
                }
            }
        }

        [Fact]
        public void UpdateIgnoresOtherModelsAndRefusesSlowDoublet()
        {
            var model = new AxieAwgSettings();
            using (var server = Start("N5182B"))
            using (var sg = new AxieAwg(server.VisaAddress))
            {
                // An N5182B is not an AXIe AWG, so the update sends no abort and no trace
                // commands.
                sg.UpdateModelToInstrument(model);
                Sync(sg);
                Assert.DoesNotContain(server.Received, c => c.StartsWith(":ABOR") || c.StartsWith(":TRAC"));
            }

            model.Dac2Format = AxieAwgDacFormat.Doublet;
            model.FrequencyRaster = 0.5e9;
            using (var server = Start("M8190A"))
            using (var awg = new AxieAwg(server.VisaAddress))
            {
                Assert.Throws<ApplicationException>(() => awg.UpdateModelToInstrument(model));
                Sync(awg);
                Assert.Null(server.GetValue(":DAC2:FORM"));
            }
        }

        [Fact]
        public void WaveformFileIsStreamedImportedAndStarted()
        {
            byte[] data = Pattern(200000);
            string file = TempFile(data);
            try
            {
                using (var server = Start("M8190A"))
                {
                    using (var awg = new AxieAwg(server.VisaAddress))
                    {
                        // With both channels active, the same data lands in trace 1 and trace 2;
                        // the given file name is not left behind as a file, and channel 2 is
                        // started.
                        awg.ActiveChannel = AxieAwgActiveChannel.Both;
                        Assert.True(awg.Download(file, "wave.bin"));
                        Sync(awg);
                    }

                    // The awg was disposed above, so these checks run after its connection is
                    // closed.
                    Assert.Equal(data, server.TraceData(1));
                    Assert.Equal(data, server.TraceData(2));
                    Assert.Null(server.GetFile("wave.bin"));
                    Assert.Contains(":INIT:IMM2", server.Received);

                    // Clears the log so that the INIT checks below only see the settings-based
                    // download.
                    server.ClearReceived();
                    using (var settings = new AxieAwgSettings(server.VisaAddress) { ActiveChannel = AxieAwgActiveChannel.Ch2 })
                    {
                        // With only Ch2 active, the trace 2 file name ends in SignalStudio, and
                        // only channel 2 is initiated.
                        Assert.True(settings.Download(file));
                    }

                    Assert.EndsWith("SignalStudio", server.TraceFile(2));
                    Assert.Contains(":INIT:IMM2", server.Received);
                    Assert.DoesNotContain(":INIT:IMM1", server.Received);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DownloadThrowsWhenTheImportFails()
        {
            string file = TempFile(Pattern(4000));
            try
            {
                // The memory=1000 entry makes the import of the 4000-byte file fail; the message
                // has to contain "Failed to play", and no :INIT may be sent.
                using (var server = Start("M8190A", "memory=1000"))
                using (var awg = new AxieAwg(server.VisaAddress))
                {
                    var e = Assert.Throws<Exception>(() => awg.Download(file, "big.bin"));
                    Assert.Contains("Failed to play", e.Message);
                    Assert.DoesNotContain(server.Received, c => c.StartsWith(":INIT"));
                }

                using (var server = Start("M8195A", "memory=1000"))
                using (var m = new M8195(server.VisaAddress))
                {
                    Assert.Throws<Exception>(() => m.Download(file, "big.bin"));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WaveformFromMemoryIsDownloadedAndPlayed()
        {
            // 100 IQ points: the first has I=2 and the rest I=1, all with Q=0; the trace is 4
            // bytes per point, so 400 bytes, and the first point encodes as 7F FF 00 00.
            var iq = Enumerable.Range(0, 100).Select(i => new Complex(i == 0 ? 2 : 1, 0)).ToArray();
            using (var server = Start("M8190A"))
            using (var awg = new AxieAwg(server.VisaAddress))
            {
                awg.Download("mem.bin", iq);
                Sync(awg);
                byte[] trace = server.TraceData(1);
                Assert.Equal(400, trace.Length);
                Assert.Equal(new byte[] { 0x7F, 0xFF, 0, 0 }, trace.Take(4).ToArray());
                // 59 points throw ArgumentOutOfRangeException, where 100 points were accepted.
                Assert.Throws<ArgumentOutOfRangeException>(() => awg.Download("short.bin", iq.Take(59).ToArray()));
            }
        }

        [Fact]
        public void OfflineSettingsCoupleChannelsAndClampValues()
        {
            // Offline model with no instrument behind it.
            var s = new AxieAwgSettings();
            s.Ch1OutputMode = AxieAwgOutputMode.Interpolated;
            Assert.Equal(AxieAwgOutputMode.Interpolated, s.Ch2OutputMode);
            s.InterpolatedMode2 = InterpolatedMode.INTx24;
            Assert.Equal(AxieAwgOutputDacWidth.INTX24, s.GetWaveformDacWidth(1));
            Assert.Equal(24, s.GetFreqMultiplier(s.Trace2DWidth));
            // Setting channel 2's direct mode to Bits12 also moves the trace 1 width to WSPeed.
            s.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
            Assert.Equal(AxieAwgOutputDacWidth.WSPeed, s.Trace1DWidth);

            s.Carrier1Frequency = 13e9;
            s.Dac2Voltage = 0.054;
            // DoCouplings clamps the values: a 13 GHz carrier becomes 12 GHz, and a DAC voltage of
            // 0.054 becomes 0.1.
            s.DoCouplings(new MethodContext());
            Assert.Equal(12e9, s.Carrier1Frequency);
            Assert.Equal(0.1, s.Dac2Voltage);

            // A 0.5 GHz raster fails validation for interpolated mode, with a message that names
            // 500 MHz.
            s.FrequencyRaster = 0.5e9;
            var e = Assert.Throws<ApplicationException>(() => s.ValidateSampleRate(AxieAwgOutputMode.Interpolated, 1));
            Assert.Contains("500 MHz", e.Message);
        }

        [Fact]
        public void M8195PropertiesAndDownload()
        {
            byte[] data = Pattern(1000);
            string file = TempFile(data);
            try
            {
                using (var server = Start("M8195A"))
                using (var m = new M8195(server.VisaAddress))
                {
                    m.CarrierFrequency = 2e9;
                    Assert.Equal(2e9, m.CarrierFrequency);
                    m.ReferenceSource = AxieAwgReferenceSource.External;
                    Assert.Equal(AxieAwgReferenceSource.External, m.ReferenceSource);
                    m.OutputState = true;
                    Assert.True(m.OutputState);

                    Assert.True(m.Download(file, "w195.bin"));
                    Sync(m);
                    // The download leaves the import resolution at TIM.
                    Assert.Equal("TIM", server.GetValue(":TRAC:IMP:RES"));
                    Assert.Equal(data, server.TraceData(1));
                    Assert.Null(server.GetFile("w195.bin"));
                    // The INIT for channel 1 is third from the end of the log; the last entry is
                    // Sync's *OPC?.
                    Assert.Equal(":INIT:IMM1", server.Received.Reverse().Skip(2).First());
                }
            }
            finally
            {
                File.Delete(file);
            }

            // M8195 couplings clamp a 70 GHz rate to 65 GHz, a divider of 3 to 2, and an
            // oversampling ratio of 0 to 1.
            var s = new M8195Settings();
            s.SampleRate = 70e9;
            s.SampleRateDivider = 3;
            s.OversamplingRatio = 0;
            s.DoCouplings(new MethodContext());
            Assert.Equal(65e9, s.SampleRate);
            Assert.Equal(2, s.SampleRateDivider);
            Assert.Equal(1, s.OversamplingRatio);
        }
    }
}
