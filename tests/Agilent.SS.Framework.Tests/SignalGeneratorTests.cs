/*
 * Drives SignalGenerator against a local ScpiServer that records each received command and holds
 * instrument values and files. It also checks SignalGeneratorSettings offline. Start builds and
 * starts a server for one model with preset entries, and every test disposes it through using.
 * Offline settings are changed through the proxy from Proxy, whose Couplings provider runs
 * DoCouplings after each change. The tests then read the unproxied object to see the clipped
 * values.
 */
namespace Agilent.SS.Framework.Tests
{
    using System;
    using System.Globalization;
    using System.Linq;
    using InstrumentStandIn;
    using Xunit;

    /// <summary>Signal generator driver against the instrument stand-in, and its offline settings.
    /// Settings couplings run through proxies, so the class shares the proxy collection.</summary>
    [Collection("DynamicProxy")]
    public class SignalGeneratorTests
    {
        /// <summary>
        /// Each entry goes to InstrumentSettings.Set before the server starts, so values such as
        /// ":SOURce:FREQuency MIN = 1e5" are in place when a driver connects. The caller owns the
        /// returned, running server and disposes it.
        /// </summary>
        internal static ScpiServer Start(string model, params string[] entries)
        {
            var settings = new InstrumentSettings { Model = model };
            foreach (var e in entries)
            {
                settings.Set(e);
            }

            var server = new ScpiServer(settings);
            server.Start();
            return server;
        }

        /// <summary>Runs the settings' couplings after each change made through the proxy, as a project does.</summary>
        private sealed class Couplings : SettingProviderBase
        {
            /// <summary>
            /// Casts the changed target to Settings and lets it recompute its dependent values for
            /// that one change.
            /// </summary>
            protected override void OnSettingChanged(MethodContext context)
            {
                ((Settings)context.Target).DoCouplings(context);
            }
        }

        /// <summary>
        /// Returns a proxy over settings. Writes through it reach the same settings object, which
        /// the tests read directly.
        /// </summary>
        private static SignalGeneratorSettings Proxy(SignalGeneratorSettings settings)
        {
            var interceptor = new AppInterceptor { SettingsProvider = new Couplings() };
            return (SignalGeneratorSettings)interceptor.GetProxy(settings);
        }

        [Fact]
        public void Properties_SendTheCommandFormOfTheModelAndReadBack()
        {
            using (var server = Start("N5182B"))
            using (var sg = new SignalGenerator(server.VisaAddress))
            {
                sg.Frequency = 1.5e9;
                sg.Amplitude = -12.5;
                sg.RFOutputEnabled = true;
                sg.TriggerType = TriggerType.Single;
                // The N5182B has no skew path setting, so nothing is sent for it, as the
                // DoesNotContain check below confirms.
                sg.IQTimingSkewPath = IQTimingSkewPath.BB; // ESG/PSG only
                Assert.Equal(InstrumentModelNumber.N5182B, sg.InstrumentModelNumber);
                Assert.Equal(1.5e9, sg.Frequency);
                Assert.Equal(-12.5, sg.Amplitude);
                Assert.True(sg.RFOutputEnabled);
                Assert.Equal(TriggerType.Single, sg.TriggerType);
                // The frequency goes out in full integer form: 1.5e9 is sent as 1500000000.
                Assert.Contains(":SOURce:FREQuency 1500000000", server.Received);
                Assert.DoesNotContain(server.Received, c => c.Contains("SKEW:PATH"));
            }

            using (var server = Start("E8267D"))
            using (var sg = new SignalGenerator(server.VisaAddress))
            {
                // On the E8267D the skew path is accepted. Choosing a fixed 40 MHz modulation
                // filter first switches automatic selection off, then stores 40000000 Hz.
                sg.IQTimingSkewPath = IQTimingSkewPath.BB;
                sg.IQModFilter = IQModFilter.Bw40MHz;
                Assert.Equal(IQTimingSkewPath.BB, sg.IQTimingSkewPath);
                Assert.Contains(":SOUR:RAD:ARB:IQ:MOD:FILTER:AUTO OFF", server.Received);
                Assert.Equal("40000000", server.GetValue(":SOUR:RAD:ARB:IQ:MOD:FILTER"));
                // Setting the same value twice still reads back Auto.
                sg.IQOutputFilter = IQOutputFilter.Auto;
                sg.IQOutputFilter = IQOutputFilter.Auto;
                Assert.Equal(IQOutputFilter.Auto, sg.IQOutputFilter);
            }

            using (var server = Start("M9383B"))
            using (var sg = new SignalGenerator(server.VisaAddress) { BasebandChannelAssignment = "2" })
            {
                sg.Amplitude = -5;
                Assert.Equal(-5, sg.Amplitude);
                Assert.Contains(":SOURce:RF2:POWer -5", server.Received);
            }
        }

        [Fact]
        public void Download_StoresWaveformWithRmsHeaderThenMarkersOfItsLength()
        {
            // The samples alternate between (1,0) and (0,-0.5), so mean power is (1 + 0.25) / 2 =
            // 0.625 and the header RMS is sqrt(0.625), about 0.7906, checked to 4 decimals.
            var wave = Enumerable.Range(0, 100).Select(i => i % 2 == 0 ? new Complex(1, 0) : new Complex(0, -0.5)).ToArray();
            using (var server = Start("N5182B"))
            using (var sg = new SignalGenerator(server.VisaAddress))
            {
                sg.Download("Tone(1)", wave);
                Assert.Equal(100, sg.QueryWaveformPoints("Tone(1)"));
                Assert.Equal("Tone(1)", sg.QuerySelectedFileName());
                Assert.Equal(server.GetFile("WFM1:Tone(1)"), sg.QueryFileBytes("Tone(1)"));
                // The RMS is the last space-separated token of the single header command for
                // 'WFM1:Tone(1)'.
                string header = server.Received.Single(c => c.StartsWith(":SOURce:RADio:ARB:HEADER:RMS 'WFM1:Tone(1)', ", StringComparison.Ordinal));
                Assert.Equal(Math.Sqrt(0.625), double.Parse(header.Substring(header.LastIndexOf(' ') + 1), CultureInfo.InvariantCulture), 4);

                // Eight appended bytes are two more IQ points at 4 bytes each, so 100 points
                // become 102.
                sg.DownloadAppend("Tone(1)", new byte[8]);
                Assert.Equal(102, sg.QueryWaveformPoints("WFM1:Tone(1)"));

                // Bit planes of the selected waveform: plane i gives bit i, padded to its 102 points.
                sg.DownloadMarkerBits(new byte[] { 1, 0, 1 }, null, new byte[] { 1, 1 });
                byte[] markers = sg.QueryFileBytes("MKR1:Tone(1)");
                Assert.Equal(102, markers.Length);
                // Point 0 has planes 0 and 2 set, 1 + 4 = 5. Point 1 has only plane 2, giving 4.
                // Point 2 has only plane 0, giving 1. Point 3 has none, giving 0. The null plane
                // adds no bits.
                Assert.Equal(new byte[] { 5, 4, 1, 0 }, markers.Take(4));
            }
        }

        [Fact]
        public void Actions_SendTheirCommandsOnlyWithAnAddress()
        {
            using (var server = Start("N5182B"))
            using (var sg = new SignalGenerator(server.VisaAddress))
            {
                sg.Preset();
                sg.Local();
                sg.DoPowerSearchOnce();
                sg.ExecuteDCCalibration();
                // Preset, power search and DC calibration are each followed by *OPC?; the
                // go-to-local command is not.
                Assert.Equal(new[] { ":SYSTEM:PRESET", "*OPC?", "SYSTEM:COMM:GTL", ":POWer:ALC:SEARch ONCE", "*OPC?", ":CAL:IQ:DC", "*OPC?" }, server.Received);
            }

            // Without an address, Preset and DC calibration return silently, but Download throws
            // InstrumentConnectionException.
            using (var sg = new SignalGenerator())
            {
                sg.Preset();
                sg.ExecuteDCCalibration();
                Assert.Throws<InstrumentConnectionException>(() => sg.Download("W", new byte[240]));
            }
        }

        [Fact]
        public void Download_RejectsShortWaveformsAndMarkersWithoutWaveform()
        {
            using (var server = Start("N5182B"))
            using (var sg = new SignalGenerator(server.VisaAddress))
            {
                // 236 bytes are 59 IQ points at 4 bytes each, which is rejected as too short.
                Assert.Throws<ArgumentOutOfRangeException>(() => sg.Download("W", new byte[236]));
                // No waveform has been downloaded, so a marker download has nothing to attach to
                // and throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => sg.DownloadMarker(new byte[10]));
                Assert.Throws<ArgumentOutOfRangeException>(() => sg.DownloadMarkerBits("W", null, null));
                // None of the rejected calls sent a DATA command to the server.
                Assert.DoesNotContain(server.Received, c => c.Contains("DATA"));
            }
        }

        [Fact]
        public void GetInstrumentType_MapsModelStrings()
        {
            // Related models map to one family member: N5172B to N5182B, M9383A to M9381A and
            // E6607C to E6607A. Matching is case-sensitive, so lowercase m8195a gives NA, and an
            // empty string also gives NA.
            Assert.Equal(InstrumentModelNumber.N5182B, SignalGenerator.GetInstrumentType("N5172B"));
            Assert.Equal(InstrumentModelNumber.M9381A, SignalGenerator.GetInstrumentType("M9383A"));
            Assert.Equal(InstrumentModelNumber.E6607A, SignalGenerator.GetInstrumentType("E6607C"));
            Assert.Equal(InstrumentModelNumber.M8195A, SignalGenerator.GetInstrumentType("M8195A"));
            Assert.Equal(InstrumentModelNumber.NA, SignalGenerator.GetInstrumentType("m8195a"));
            Assert.Equal(InstrumentModelNumber.NA, UpConvertor.GetInstrumentType(string.Empty));
        }

        [Fact]
        public void DoCouplings_ClipsToTheLimitsOfTheChosenModel()
        {
            var sg = new SignalGeneratorSettings();
            var proxy = Proxy(sg);
            proxy.Frequency = 9e9;
            // The default model caps frequency at 6 GHz, so 9e9 is clipped.
            Assert.Equal(6e9, sg.Frequency);

            proxy.InstrumentModelNumber = InstrumentModelNumber.E8267D;
            proxy.Frequency = 20e9;
            // The E8267D allows 20 GHz, so the value is kept.
            Assert.Equal(20e9, sg.Frequency);

            proxy.InstrumentModelNumber = InstrumentModelNumber.N5182B;
            // Changing the model also runs the couplings on the stored frequency, clipping 20e9
            // back to 6e9.
            Assert.Equal(6e9, sg.Frequency);
        }

        [Fact]
        public void InitializeRange_TakesTheLimitsOfTheConnectedInstrument()
        {
            // The server answers MIN and MAX queries with these limits, and InitializeRange asks
            // for them, as the received ":SOURce:FREQuency? MAX" shows.
            using (var server = Start("N5182B", ":SOURce:FREQuency MIN = 1e5", ":SOURce:FREQuency MAX = 3e9", ":SOURce:POWer MIN = -110", ":SOURce:POWer MAX = 20",
                ":SOURce:RADio:ARB:SCLock:RATE MIN = 1e3", ":SOURce:RADio:ARB:SCLock:RATE MAX = 150e6"))
            using (var live = new SignalGenerator(server.VisaAddress))
            {
                var sg = new SignalGeneratorSettings();
                sg.InitializeRange(live);
                var proxy = Proxy(sg);
                proxy.Frequency = 5e9;
                proxy.Amplitude = 25;
                proxy.SampleClock = 100e6;
                // Within the queried limits, 5e9 is clipped to the 3e9 maximum and 25 dBm to 20.
                // 100e6 lies inside 1e3..150e6 and is kept.
                Assert.Equal(3e9, sg.Frequency);
                Assert.Equal(20, sg.Amplitude);
                Assert.Equal(100e6, sg.SampleClock);
                Assert.Contains(":SOURce:FREQuency? MAX", server.Received);
            }
        }

        [Fact]
        public void Navigator_KeepsItsValuesThroughTheSignalGeneratorMembersWithoutInstrument()
        {
            // The navigator is used through its SignalGenerator type. Its members keep their
            // values with no instrument attached, and NoiseBandFactor starts at 1.0.
            SignalGenerator sg = new SignalGeneratorNavigator();
            Assert.Equal(1.0, sg.NoiseBandFactor);
            sg.BasebandChannelAssignment = "2";
            sg.RelativeAmplitude = "-20";
            sg.ExternalPolarity = Polarity.Positive;
            sg.RealtimeAwgnEnabled = true;
            Assert.Equal("2", sg.BasebandChannelAssignment);
            Assert.Equal("-20", sg.RelativeAmplitude);
            Assert.Equal(Polarity.Positive, sg.ExternalPolarity);
            Assert.True(sg.RealtimeAwgnEnabled);
        }

        [Fact]
        public void IQContinuous_RefusesResetAndRunAndStaysSettable()
        {
            var sg = new SignalGeneratorSettings();
            // ResetAndRun is refused with ArgumentOutOfRangeException, while TriggerAndRun is
            // accepted and reads back.
            Assert.Throws<ArgumentOutOfRangeException>(() => sg.IQContinuous = Continuous.ResetAndRun);
            sg.IQContinuous = Continuous.TriggerAndRun;
            Assert.Equal(Continuous.TriggerAndRun, sg.IQContinuous);
        }
    }
}
