/*
 * Tests UpConvertor against a ScpiServer started by SignalGeneratorTests.Start with a model and
 * either an options string or preset "key = value" lines. The tests check the writes
 * UpdateModelToInstrument sends and the values UpdateInstrumenttoMode reads back. Other tests
 * check which power-search and calibration actions reach the instrument, and how
 * WidebandSourceSettings.DoCouplings clips and couples its up-converter and AWG parts. Each server
 * and up-converter is closed by its using block.
 */
namespace Agilent.SS.Framework.Tests
{
    using System.Linq;
    using Xunit;

    /// <summary>E8267D up-converter against the instrument stand-in, its settings and the wideband source settings.</summary>
    public class UpConvertorTests
    {
        [Fact]
        public void UpdateModelToInstrument_SendsOptionCommandsAndRfOutputLast()
        {
            // The string after the model gives the options the server reports.
            using (var server = SignalGeneratorTests.Start("E8267D", "options=520,602,UNW"))
            using (var up = new UpConvertor(server.VisaAddress))
            {
                // ALC is off here, so the settings' power-search reference goes out as a command.
                var settings = new PsgUpConvertorSettings { Frequency = 10e9, Amplitude = -5, AlcEnabled = false, PowerSearchReference = PowerSearchReference.Rms };
                up.UpdateModelToInstrument(settings);
                Assert.True(up.RFOutputEnabled);
                Assert.Equal(10e9, up.Frequency);

                var received = server.Received;
                Assert.Contains(":SOURce:PULM:STATe OFF", received);
                Assert.Contains(":SOURce:RADio:ARB:STATe OFF", received);
                Assert.Contains(":SOURce:RADio:ARB:MARKer:RFBLank OFF", received);
                // With ALC off, the RMS reference in the settings is sent as MAN.
                Assert.Contains(":SOUR:POWer:ALC:SEARch:REFerence MAN", received);
                // Queries are skipped when finding the last command, so this pins ":OUTP 1" as the
                // final write.
                Assert.Equal(":OUTP 1", received.Last(c => !c.EndsWith("?")));
            }
        }

        [Fact]
        public void UpdateInstrumenttoMode_ReadsALiveUpConvertor()
        {
            // Each preset is the value the server answers when the matching query arrives.
            using (var server = SignalGeneratorTests.Start("E8267D", ":SOURce:FREQuency = 12e9", ":SOURce:POWer = -3", ":SOUR:WDM:IQAD:STAT = 1",
                ":SOUR:WDM:IQAD:IOFF = 0.2", ":SOUR:POWer:ALC:STATe = 0", ":POWer:ALC:SEARch = 0", ":POWer:ALC:SEARch:SPAN = 1",
                ":SOUR:POWer:ALC:SEARch:REFerence = RMS", ":OUTP = 0"))
            using (var up = new UpConvertor(server.VisaAddress))
            {
                var settings = new PsgUpConvertorSettings();
                settings.UpdateInstrumenttoMode(up);
                Assert.Equal(12e9, settings.Frequency);
                Assert.Equal(-3, settings.Amplitude);
                Assert.True(settings.WidedIQAdjustmentsEnabled);
                Assert.Equal(0.2, settings.WideIOffset);
                Assert.False(settings.AlcEnabled);
                // Search state 0 with span 1 reads as Span mode, and the RMS reference answer
                // reads as Manual.
                Assert.Equal(PowerSearchMode.Span, settings.PowerSearchMode);
                Assert.Equal(PowerSearchReference.Manual, settings.PowerSearchReference);
                Assert.False(settings.RFOutputEnabled);
            }
        }

        [Fact]
        public void Actions_PowerSearchAndCalibrationSendOnlyWhereTheCodeAllows()
        {
            using (var server = SignalGeneratorTests.Start("E8267D"))
            using (var up = new UpConvertor(server.VisaAddress))
            {
                // With ALC on no search is sent. Only the second call, with ALC off, adds the
                // single ":SEARch ONCE" counted below.
                up.DoPowerSearch(new PsgUpConvertorSettings { AlcEnabled = true }, 0.5, 0.7);
                up.DoPowerSearch(new PsgUpConvertorSettings { AlcEnabled = false, PowerSearchReference = PowerSearchReference.Rms }, 0.5, 0.7);
                up.ExecuteDCCalibration(true);
                // The manual level is compared to six decimal places.
                Assert.Equal(0.35, up.PowerSearchManualLevel, 6);
                var received = server.Received;
                Assert.Equal(1, received.Count(c => c == ":SOUR:POWer:ALC:SEARch ONCE"));
                Assert.Contains(":CAL:WBIQ:DC", received);
                Assert.True(up.IsMatch(new PsgUpConvertorSettings(), up));
            }

            using (var server = SignalGeneratorTests.Start("M8190A"))
            using (var up = new UpConvertor(server.VisaAddress))
            {
                // For this model the full calibration sends no :CAL command at all.
                up.ExecuteFullCalibration(false);
                Assert.DoesNotContain(server.Received, c => c.StartsWith(":CAL"));
            }
        }

        [Fact]
        public void WidebandSourceDoCouplings_ClipsAndCouplesBothParts()
        {
            using (var server = SignalGeneratorTests.Start("E8267D", "options=520,602"))
            {
                var wb = new WidebandSourceSettings { SampleClock = 2e9 };
                // CreateConnect opens the settings' own connection to the server, which
                // DoCouplings can then use.
                wb.UpConverterSettings.CreateConnect(server.VisaAddress);
                wb.UpConverterSettings.Frequency = 30e9;
                wb.UpConverterSettings.PowerSearchReference = PowerSearchReference.Manual;
                wb.UpConverterSettings.PowerSearchMode = PowerSearchMode.Auto;
                wb.AxieAwgSettings.Dac1Voltage = 5;
                // DoCouplings clips 30e9 to 20e9 and turns Auto into Manual mode because the
                // reference is Manual. It copies the 2e9 sample clock to the AWG frequency raster
                // and brings the DAC voltage from 5 down to at most 2.
                wb.DoCouplings(new MethodContext());

                Assert.Equal(20e9, wb.UpConverterSettings.Frequency);
                Assert.Equal(PowerSearchMode.Manual, wb.UpConverterSettings.PowerSearchMode);
                Assert.Equal(0.35, wb.UpConverterSettings.PowerSearchManualLevel);
                Assert.Equal(2e9, wb.AxieAwgSettings.FrequencyRaster);
                Assert.True(wb.AxieAwgSettings.Dac1Voltage <= 2);
            }
        }
    }
}
