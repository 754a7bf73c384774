/*
 * Validates and couples the settings of a wideband source made of an AXIe AWG and a PSG
 * up-converter, and decides which of their properties the user interface shows, grays out or
 * locks. DoCouplings runs each pass in a fixed order: visibility and DUC channel rules,
 * output-mode forcing, coupling of paired channel values by the setter named in context.Method,
 * derivation of the frequency raster from SampleClock, delay and range clamping, and then
 * read-only and gray-out flags. Later steps read values that earlier steps have already written,
 * so moving a block can change the results. The up-converter limits and power-search rules come
 * last and touch only UpConverterSettings.
 */
using System;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Signal generator settings that own one AxieAwgSettings and one PsgUpConvertorSettings and
    /// keep them consistent through DoCouplings.
    /// </summary>
    public class WidebandSourceSettings : SignalGeneratorSettings
    {
        private bool _useSoft12BitDUC;

        /// <summary>
        /// When true, DoCouplings forces both AWG channels to direct output with 12-bit direct
        /// mode, locks those modes and leaves the carrier frequencies editable.
        /// </summary>
        public virtual bool UseSoft12BitDuc
        {
            get { return _useSoft12BitDUC; }
            set { _useSoft12BitDUC = value; }
        }

        private bool _isDUC;

        /// <summary>
        /// Controls whether ActiveChannel is shown and whether the two channel output modes are
        /// grayed out; when false, both output modes are grayed out.
        /// </summary>
        public virtual bool IsDuc
        {
            get { return _isDUC; }
            set { _isDUC = value; }
        }

        /// <summary>
        /// Created by the constructor; DoCouplings dereferences it without a null check, so it must
        /// not be set to null before couplings run.
        /// </summary>
        public virtual AxieAwgSettings AxieAwgSettings
        {
            get; set;
        }

        /// <summary>
        /// Also dereferenced unguarded in DoCouplings, including its HardwareResource.Options.
        /// </summary>
        public virtual PsgUpConvertorSettings UpConverterSettings
        {
            get; set;
        }

        /// <summary>
        ///     Default constructor
        /// </summary>
        public WidebandSourceSettings()
        {
            // Both nested settings objects are built here so that DoCouplings can read them on a
            // freshly constructed instance; the up-converter starts with model E8267D.
            UpConverterSettings = new PsgUpConvertorSettings();
            UpConverterSettings.InstrumentModelNumber = Agilent.SS.Framework.InstrumentModelNumber.E8267D;
            AxieAwgSettings = new AxieAwgSettings();
            UseSoft12BitDuc = false;
        }

        /// <summary>
        ///     Synchronizes the settings object to perform any changes resulting from user configuration of the settings
        ///     This gets called immediately before the InitializeAndApply
        /// </summary>
        /// <param name="context"></param>
        public override void DoCouplings(MethodContext context)
        {
            // Trace widths and channel skew are always hidden, and ActiveChannel is shown only in
            // DUC mode. The whole method must be rerun after any user change, because it repairs
            // values and recomputes flags from the current state instead of tracking what changed.
            context.SetVisible(AxieAwgSettings, "ChannelSkew", false);
            context.SetVisible(AxieAwgSettings, "Trace1DWidth", false);
            context.SetVisible(AxieAwgSettings, "Trace2DWidth", false);
            context.SetVisible(AxieAwgSettings, "ActiveChannel", IsDuc);

            if (IsDuc)
            {
                // ActiveChannel stays editable when the AWG is disconnected or reports option
                // "002"; a connected AWG without that option is pinned to Ch1 and locked.
                if (AxieAwgSettings.HardwareResource.Connected)
                {
                    if (AxieAwgSettings.HardwareResource.Options.Contains("002"))
                    {
                        context.SetReadOnly(AxieAwgSettings, "ActiveChannel", false);
                    }
                    else
                    {
                        AxieAwgSettings.ActiveChannel = AxieAwgActiveChannel.Ch1;
                        context.SetReadOnly(AxieAwgSettings, "ActiveChannel", true);
                    }
                }
                else
                {
                    context.SetReadOnly(AxieAwgSettings, "ActiveChannel", false);
                }
            }
            // FrequencyRaster is always grayed out because it is derived from SampleClock further
            // down, not entered.
            context.SetGrayOut(AxieAwgSettings, "FrequencyRaster", true);
            context.SetGrayOut(AxieAwgSettings, "Ch1OutputMode", !IsDuc);
            context.SetGrayOut(AxieAwgSettings, "Ch2OutputMode", !IsDuc);
            if (UseSoft12BitDuc)
            {
                // Forcing direct 12-bit mode here, before the raster is derived, makes the
                // interpolated checks below take the direct branch and gives the raster the 125
                // MHz to 12 GHz range.
                AxieAwgSettings.Ch1OutputMode = AxieAwgOutputMode.Direct;
                AxieAwgSettings.Ch2OutputMode = AxieAwgOutputMode.Direct;
                AxieAwgSettings.Ch1DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
                AxieAwgSettings.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
            }
            // In interpolated mode the direct-mode fields are ungrayed, otherwise the
            // interpolated-mode fields are; these calls only clear gray-out and never set it.
            if (AxieAwgSettings.Ch1OutputMode == AxieAwgOutputMode.Interpolated || AxieAwgSettings.Ch2OutputMode == AxieAwgOutputMode.Interpolated)
            {
                context.SetGrayOut(AxieAwgSettings, "Ch1DirectOutputMode", false);
                context.SetGrayOut(AxieAwgSettings, "Ch2DirectOutputMode", false);
            }
            else
            {
                context.SetGrayOut(AxieAwgSettings, "InterpolatedMode1", false);
                context.SetGrayOut(AxieAwgSettings, "InterpolatedMode2", false);
            }
            // With instrument coupling on, whichever of the three clock sources was just set
            // (named by context.Method) is copied to the other two, so all sources stay equal.
            // Turning coupling on makes source 1 the reference.
            if (AxieAwgSettings.InstrumentCoupleState)
            {

                if (context.Method != null && context.Method.Name == "set_FrequencyRasterSource1")
                {
                    AxieAwgSettings.FrequencyRasterSource2 = AxieAwgSettings.FrequencyRasterSource1;
                    AxieAwgSettings.OutputSampleClockSource = AxieAwgSettings.FrequencyRasterSource1;
                }
                if (context.Method != null && context.Method.Name == "set_FrequencyRasterSource2")
                {
                    AxieAwgSettings.FrequencyRasterSource1 = AxieAwgSettings.FrequencyRasterSource2;
                    AxieAwgSettings.OutputSampleClockSource = AxieAwgSettings.FrequencyRasterSource1;
                }
                if (context.Method != null && context.Method.Name == "set_OutputSampleClockSource")
                {
                    AxieAwgSettings.FrequencyRasterSource2 = AxieAwgSettings.OutputSampleClockSource;
                    AxieAwgSettings.FrequencyRasterSource1 = AxieAwgSettings.FrequencyRasterSource2;
                }
                if (context.Method != null && context.Method.Name == "set_InstrumentCoupleState")
                {
                    AxieAwgSettings.FrequencyRasterSource2 = AxieAwgSettings.FrequencyRasterSource1;
                    AxieAwgSettings.OutputSampleClockSource = AxieAwgSettings.FrequencyRasterSource1;
                }
            }
                                
            // Interpolated modes are paired when coupling is on or both raster sources already
            // match. A change of mode 2 copies to mode 1, and any other listed trigger copies mode
            // 1 to mode 2.
            if(AxieAwgSettings.InstrumentCoupleState || AxieAwgSettings.FrequencyRasterSource1 == AxieAwgSettings.FrequencyRasterSource2)
            {
                 if (context.Method != null && context.Method.Name == "set_InterpolatedMode1")
                {
                    AxieAwgSettings.InterpolatedMode2 = AxieAwgSettings.InterpolatedMode1;
                }
                if (context.Method != null && context.Method.Name == "set_InterpolatedMode2")
                {
                    AxieAwgSettings.InterpolatedMode1 = AxieAwgSettings.InterpolatedMode2;
                }
                if (context.Method != null && (context.Method.Name == "set_InstrumentCoupleState" || context.Method.Name == "set_FrequencyRasterSource1" || context.Method.Name == "set_FrequencyRasterSource2"))
                {
                    AxieAwgSettings.InterpolatedMode2 = AxieAwgSettings.InterpolatedMode1;
                }                
            }
            int freqMultiplier;
            
            // Interpolated output multiplies the raster: with SampleClock 1.5e9 and a multiplier
            // of 4 from GetFreqMultiplier, FrequencyRaster becomes 6e9. The multiplier is always
            // taken from Trace1DWidth, even when only channel 2 is interpolated.
            if (AxieAwgSettings.Ch1OutputMode == AxieAwgOutputMode.Interpolated || AxieAwgSettings.Ch2OutputMode == AxieAwgOutputMode.Interpolated)
            {                
                freqMultiplier = AxieAwgSettings.GetFreqMultiplier(AxieAwgSettings.Trace1DWidth);
                AxieAwgSettings.FrequencyRaster = SampleClock * freqMultiplier;
            }
            else
            {
                AxieAwgSettings.FrequencyRaster = SampleClock;
            }
            // Negative delays are raised to zero; coarse delays are then capped at 10 ns.
            if (AxieAwgSettings.ArmDelay1 < 0)
                AxieAwgSettings.ArmDelay1 = 0;
            if (AxieAwgSettings.ArmDelay2 < 0)
                AxieAwgSettings.ArmDelay2 = 0;
            
            if (AxieAwgSettings.ArmCoarseDelay1 < 0)
                AxieAwgSettings.ArmCoarseDelay1 = 0;
            if (AxieAwgSettings.ArmCoarseDelay2 < 0)
                AxieAwgSettings.ArmCoarseDelay2 = 0;

            if (AxieAwgSettings.ArmCoarseDelay1 > 10E-9)
                AxieAwgSettings.ArmCoarseDelay1 = 10E-9;
            if (AxieAwgSettings.ArmCoarseDelay2 > 10E-9)
                AxieAwgSettings.ArmCoarseDelay2 = 10E-9;

            double maxFineDelay = 0;
            double FineDelayResolution = 0;
            // The fine-delay limit and coarse step depend on the channel clock: the internal
            // raster or the external one, chosen by source 1. This uses the raster computed above,
            // before it is clipped further down. At exactly 6.25e9 the first band applies, and at
            // exactly 2.5e9 the middle band applies.
            double freq = (AxieAwgSettings.FrequencyRasterSource1 == AxieAwgChannelClockSource.Internal) ? AxieAwgSettings.FrequencyRaster : AxieAwgSettings.ExternalFrequencyRaster;
            if (freq >= 6.25E9)
            {
                maxFineDelay = 30E-12;
                FineDelayResolution = 10;
            }
            else if (freq < 6.25E9 && freq >= 2.5E9)
            {
                maxFineDelay = 60E-12;
                FineDelayResolution = 20;
            }
            else
            {
                maxFineDelay = 150E-12;
                FineDelayResolution = 50;
            }

            // Fine delay is capped at the band maximum, for example 30e-12 at 7e9.
            if (AxieAwgSettings.ArmDelay1 > maxFineDelay)
            {
                AxieAwgSettings.ArmDelay1 = maxFineDelay;
            }

            // The coarse delay is snapped to a multiple of the resolution in picoseconds. Example
            // with resolution 10: 5.437e-9 becomes 5437 ps, divided by 10 gives 543.7, which
            // rounds to 544, so the result is 5440 ps, or 5.44e-9. Math.Round uses banker's
            // rounding, so 543.5 would become 544 and 542.5 would become 542.
            AxieAwgSettings.ArmCoarseDelay1 = Math.Round((AxieAwgSettings.ArmCoarseDelay1 * 1E12) / (FineDelayResolution)) * FineDelayResolution / 1E12;
            // Fine delay is rounded to 0.01 ps: 12.3456e-12 times 1e14 is 1234.56, which rounds to
            // 1235, giving 12.35e-12.
            AxieAwgSettings.ArmDelay1 = Math.Round(AxieAwgSettings.ArmDelay1 * 1E14) / 1E14;

            // Channel 2 repeats the banding with its own clock source; freq, maxFineDelay and
            // FineDelayResolution are reused and overwritten.
            freq = (AxieAwgSettings.FrequencyRasterSource2 == AxieAwgChannelClockSource.Internal) ? AxieAwgSettings.FrequencyRaster : AxieAwgSettings.ExternalFrequencyRaster;
            if (freq >= 6.25E9)
            {
                maxFineDelay = 30E-12;
                FineDelayResolution = 10;
            }
            else if (freq < 6.25E9 && freq >= 2.5E9)
            {
                maxFineDelay = 60E-12;
                FineDelayResolution = 20;
            }
            else
            {
                maxFineDelay = 150E-12;
                FineDelayResolution = 50;
            }

            if (AxieAwgSettings.ArmDelay2 > maxFineDelay)
            {
                AxieAwgSettings.ArmDelay2 = maxFineDelay;
            }

            AxieAwgSettings.ArmCoarseDelay2 = Math.Round((AxieAwgSettings.ArmCoarseDelay2 * 1E12) / (FineDelayResolution)) * FineDelayResolution / 1E12;
            AxieAwgSettings.ArmDelay2 = Math.Round(AxieAwgSettings.ArmDelay2 * 1E14) / 1E14;

            // Reference frequency is clipped to the 1 MHz to 200 MHz range.
            AxieAwgSettings.ReferenceFrequency = Function.Clip(AxieAwgSettings.ReferenceFrequency, 1E6, 200E6, 0.01);
            if (AxieAwgSettings.Ch1OutputMode == AxieAwgOutputMode.Interpolated || AxieAwgSettings.Ch2OutputMode == AxieAwgOutputMode.Interpolated)
            {
                // Interpolated mode limits both rasters to 1 to 7.2 GHz. Direct mode limits them
                // to 125 MHz up to either 12 GHz or 8 GHz, and only Ch1DirectOutputMode decides
                // which upper limit applies.
                AxieAwgSettings.FrequencyRaster = Function.Clip(AxieAwgSettings.FrequencyRaster, 1E9, 7.2E9, 0.01);
                AxieAwgSettings.ExternalFrequencyRaster = Function.Clip(AxieAwgSettings.ExternalFrequencyRaster, 1E9, 7.2E9, 0.01);
            }            
            else
            {                
                if (AxieAwgSettings.Ch1DirectOutputMode == AxieAwgOutputDirectMode.Bits12)
                {
                    AxieAwgSettings.FrequencyRaster = Function.Clip(AxieAwgSettings.FrequencyRaster, 125E6, 12E9, 0.01);
                    AxieAwgSettings.ExternalFrequencyRaster = Function.Clip(AxieAwgSettings.ExternalFrequencyRaster, 125E6, 12E9, 0.01);
                }
                else
                {
                    AxieAwgSettings.FrequencyRaster = Function.Clip(AxieAwgSettings.FrequencyRaster, 125E6, 8.0E9, 0.01);
                    AxieAwgSettings.ExternalFrequencyRaster = Function.Clip(AxieAwgSettings.ExternalFrequencyRaster, 125E6, 8.0E9, 0.01);
                }
            }
            
            //StateCouple 1 and 2
            AxieAwgSettings.Carrier1Frequency = Function.Clip(AxieAwgSettings.Carrier1Frequency, 0, 12.0E+9, 0.01);
            // Carrier 2 gets the same 0 to 12 GHz bound as carrier 1 above.
            AxieAwgSettings.Carrier2Frequency = Function.Clip(AxieAwgSettings.Carrier2Frequency, 0, 12.0E+9, 0.01);

            // Carrier scales are rounded to five decimals: 0.1234567 becomes 0.12346.
            AxieAwgSettings.CarrierScale1 = Math.Round(AxieAwgSettings.CarrierScale1 * 100000) / 100000;
            AxieAwgSettings.CarrierScale2 = Math.Round(AxieAwgSettings.CarrierScale2 * 100000) / 100000;

            //StateCouple 3 and 4
            if (AxieAwgSettings.Output1Route == AxieAwgOutputRoute.Direct)
            {
                // The output route sets the amplitude range and whether the offset can be edited.
                // Direct allows 0.1 to 0.7 with an offset of ±0.02, and DC allows 0.15 to 1.
                AxieAwgSettings.Dac1Voltage = Function.Clip(AxieAwgSettings.Dac1Voltage, 0.1, 0.7, 0.001);
                AxieAwgSettings.Dac1VoltageOffset = Function.Clip(AxieAwgSettings.Dac1VoltageOffset, -0.02, 0.02, 0.001);
                context.SetGrayOut(AxieAwgSettings, "Dac1VoltageOffset", false);
            }
            else if (AxieAwgSettings.Output1Route == AxieAwgOutputRoute.DC)
            {
                AxieAwgSettings.Dac1Voltage = Function.Clip(AxieAwgSettings.Dac1Voltage, 0.15, 1, 0.001);
                // The lowest DC offset depends on the amplitude just clipped: with Dac1Voltage 0.5
                // the offset range is -0.75 to 1. The amplitude must therefore be clipped before
                // the offset.
                AxieAwgSettings.Dac1VoltageOffset = Function.Clip(AxieAwgSettings.Dac1VoltageOffset, (AxieAwgSettings.Dac1Voltage / 2) - 1, 1, 0.001);
                context.SetGrayOut(AxieAwgSettings, "Dac1VoltageOffset", false);
            }
            else
            {                
                // Any other route allows 0.2 to 2 and grays out the offset, leaving its value
                // untouched.
                AxieAwgSettings.Dac1Voltage = Function.Clip(AxieAwgSettings.Dac1Voltage, 0.2, 2, 0.001);
                context.SetGrayOut(AxieAwgSettings, "Dac1VoltageOffset", true);
            }

            if (AxieAwgSettings.Output2Route == AxieAwgOutputRoute.Direct)
            {
                // Channel 2 uses the same route-dependent ranges as channel 1.
                AxieAwgSettings.Dac2Voltage = Function.Clip(AxieAwgSettings.Dac2Voltage, 0.1, 0.7, 0.001);
                AxieAwgSettings.Dac2VoltageOffset = Function.Clip(AxieAwgSettings.Dac2VoltageOffset, -0.02, 0.02, 0.001);
                context.SetGrayOut(AxieAwgSettings, "Dac2VoltageOffset", false);
            }
            else if (AxieAwgSettings.Output2Route == AxieAwgOutputRoute.DC)
            {
                AxieAwgSettings.Dac2Voltage = Function.Clip(AxieAwgSettings.Dac2Voltage, 0.15, 1, 0.001);
                AxieAwgSettings.Dac2VoltageOffset = Function.Clip(AxieAwgSettings.Dac2VoltageOffset, (AxieAwgSettings.Dac2Voltage / 2) - 1, 1, 0.001);
                context.SetGrayOut(AxieAwgSettings, "Dac2VoltageOffset", false);
            }
            else
            {
                AxieAwgSettings.Dac2Voltage = Function.Clip(AxieAwgSettings.Dac2Voltage, 0.2, 2, 0.001);
                context.SetGrayOut(AxieAwgSettings, "Dac2VoltageOffset", true);
            }
            // Marker amplitudes are clipped first because the offset limits below are derived from
            // them.
            AxieAwgSettings.Marker1SampleVoltageAmplitude = Function.Clip(AxieAwgSettings.Marker1SampleVoltageAmplitude, 0, 1.5, 0.01);
            AxieAwgSettings.Marker2SampleVoltageAmplitude = Function.Clip(AxieAwgSettings.Marker2SampleVoltageAmplitude, 0, 1.5, 0.01);
            AxieAwgSettings.Marker2SyncVoltageAmplitude = Function.Clip(AxieAwgSettings.Marker2SyncVoltageAmplitude, 0, 1.5, 0.01);
            AxieAwgSettings.Marker1SyncVoltageAmplitude = Function.Clip(AxieAwgSettings.Marker1SyncVoltageAmplitude, 0, 1.5, 0.01);
            // The offset window narrows as amplitude grows: with amplitude 1.0 it is 0 to 1.25,
            // and with 1.5 it is 0.25 to 1.0.
            AxieAwgSettings.Marker1SyncVoltageOffset = Function.Clip(AxieAwgSettings.Marker1SyncVoltageOffset, (AxieAwgSettings.Marker1SyncVoltageAmplitude / 2) - 0.5, 1.75 - (AxieAwgSettings.Marker1SyncVoltageAmplitude / 2), 0.01);
            AxieAwgSettings.Marker2SyncVoltageOffset = Function.Clip(AxieAwgSettings.Marker2SyncVoltageOffset, (AxieAwgSettings.Marker2SyncVoltageAmplitude / 2) - 0.5, 1.75 - (AxieAwgSettings.Marker2SyncVoltageAmplitude / 2), 0.01);
            AxieAwgSettings.Marker1SampleVoltageOffset = Function.Clip(AxieAwgSettings.Marker1SampleVoltageOffset, (AxieAwgSettings.Marker1SampleVoltageAmplitude / 2) - 0.5, 1.75 - (AxieAwgSettings.Marker1SampleVoltageAmplitude / 2), 0.01);
            AxieAwgSettings.Marker2SampleVoltageOffset = Function.Clip(AxieAwgSettings.Marker2SampleVoltageOffset, (AxieAwgSettings.Marker2SampleVoltageAmplitude / 2) - 0.5, 1.75 - (AxieAwgSettings.Marker2SampleVoltageAmplitude / 2), 0.01);
            // Differential offsets are bounded by limits stored on AxieAwgSettings itself, with no
            // resolution argument.
            AxieAwgSettings.Output1DiffOffset = Function.Clip(AxieAwgSettings.Output1DiffOffset, AxieAwgSettings.minDiffOffset1, AxieAwgSettings.maxDiffOffset1);
            AxieAwgSettings.Output2DiffOffset = Function.Clip(AxieAwgSettings.Output2DiffOffset, AxieAwgSettings.minDiffOffset2, AxieAwgSettings.maxDiffOffset2);


            // InstrumentCoupleState is always locked here, although its setter still drives the
            // couplings above.
            context.SetReadOnly(AxieAwgSettings, "InstrumentCoupleState", true);

            //Soft 12 Bit DUC
            if (UseSoft12BitDuc)
            {
                // Soft 12-bit DUC needs direct output on both channels; the modes were already
                // set before the raster was derived, so the clamps above used direct mode.
                AxieAwgSettings.Ch1OutputMode = AxieAwgOutputMode.Direct;
                AxieAwgSettings.Ch2OutputMode = AxieAwgOutputMode.Direct;
                context.SetReadOnly(AxieAwgSettings, "Ch1OutputMode", true);
                context.SetReadOnly(AxieAwgSettings, "Ch2OutputMode", true);
            }

            // This check runs after the soft-DUC forcing above, so with UseSoft12BitDuc the direct
            // branch is always taken.
            if (AxieAwgSettings.Ch1OutputMode == AxieAwgOutputMode.Interpolated || AxieAwgSettings.Ch2OutputMode == AxieAwgOutputMode.Interpolated)
            {
                context.SetReadOnly(AxieAwgSettings, "Ch1DirectOutputMode", true);
                context.SetReadOnly(AxieAwgSettings, "Ch2DirectOutputMode", true);
                context.SetReadOnly(AxieAwgSettings, "InterpolatedMode1", false);
                context.SetReadOnly(AxieAwgSettings, "InterpolatedMode2", false);

                // In interpolated mode the carrier scales and frequencies are editable.
                context.SetReadOnly(AxieAwgSettings, "CarrierScale1", false);
                context.SetReadOnly(AxieAwgSettings, "CarrierScale2", false);
                context.SetReadOnly(AxieAwgSettings, "Carrier1Frequency", false);
                context.SetReadOnly(AxieAwgSettings, "Carrier2Frequency", false);
                
            }
            else
            {
                context.SetReadOnly(AxieAwgSettings, "Ch1DirectOutputMode", false);
                context.SetReadOnly(AxieAwgSettings, "Ch2DirectOutputMode", false);
                context.SetReadOnly(AxieAwgSettings, "InterpolatedMode1", true);
                context.SetReadOnly(AxieAwgSettings, "InterpolatedMode2", true);

                
                // In direct mode the carrier scales are always locked.
                context.SetReadOnly(AxieAwgSettings, "CarrierScale1", true);
                context.SetReadOnly(AxieAwgSettings, "CarrierScale2", true);

                // Carrier frequencies are paired only in direct mode with both coupling and soft
                // DUC on. The value from the setter named in context.Method is copied to the other
                // carrier after both were clipped above.
                if (AxieAwgSettings.InstrumentCoupleState && UseSoft12BitDuc)
                {
                   if (context.Method != null && context.Method.Name == "set_Carrier1Frequency")
                    {
                        AxieAwgSettings.Carrier2Frequency = AxieAwgSettings.Carrier1Frequency;
                    }
                   if (context.Method != null && context.Method.Name == "set_Carrier2Frequency")
                   {
                       AxieAwgSettings.Carrier1Frequency = AxieAwgSettings.Carrier2Frequency;
                   }  
                }
                // Carrier frequencies are editable in direct mode only with soft DUC.
                context.SetReadOnly(AxieAwgSettings, "Carrier1Frequency", !UseSoft12BitDuc);
                context.SetReadOnly(AxieAwgSettings, "Carrier2Frequency", !UseSoft12BitDuc);

                if(UseSoft12BitDuc)
                {
                    // This repeats the 12-bit forcing, so the direct modes stay 12-bit even if
                    // something above changed them; they are then locked.
                    AxieAwgSettings.Ch1DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
                    AxieAwgSettings.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
                }
                
                context.SetReadOnly(AxieAwgSettings, "Ch1DirectOutputMode", UseSoft12BitDuc);
                context.SetReadOnly(AxieAwgSettings, "Ch2DirectOutputMode", UseSoft12BitDuc);

                // Interpolated-mode fields are hidden while soft DUC is on.
                context.SetVisible(AxieAwgSettings, "InterpolatedMode1", !UseSoft12BitDuc);
                context.SetVisible(AxieAwgSettings, "InterpolatedMode2", !UseSoft12BitDuc);
            }

            // The complement option can be changed only when the output uses the DC route.
            if (AxieAwgSettings.Output1Route == AxieAwgOutputRoute.DC)
            {
                context.SetReadOnly(AxieAwgSettings, "Output1ComplementEnabled", false);
            }
            else
            {
                context.SetReadOnly(AxieAwgSettings, "Output1ComplementEnabled", true);
            }

            if (AxieAwgSettings.Output2Route == AxieAwgOutputRoute.DC)
            {
                context.SetReadOnly(AxieAwgSettings, "Output2ComplementEnabled", false);
            }
            else
            {
                context.SetReadOnly(AxieAwgSettings, "Output2ComplementEnabled", true);
            }

            // Reduced noise floor locks both delay fields of that channel; their values are still
            // clamped above.
            if (AxieAwgSettings.Arm1ReducedNoiseFloor)
            {
                context.SetReadOnly(AxieAwgSettings, "ArmCoarseDelay1", true);
                context.SetReadOnly(AxieAwgSettings, "ArmDelay1", true);
            }
            else
            {
                context.SetReadOnly(AxieAwgSettings, "ArmCoarseDelay1", false);
                context.SetReadOnly(AxieAwgSettings, "ArmDelay1", false);
            }

            if (AxieAwgSettings.Arm2ReducedNoiseFloor)
            {
                context.SetReadOnly(AxieAwgSettings, "ArmCoarseDelay2", true);
                context.SetReadOnly(AxieAwgSettings, "ArmDelay2", true);
            }
            else
            {
                context.SetReadOnly(AxieAwgSettings, "ArmCoarseDelay2", false);
                context.SetReadOnly(AxieAwgSettings, "ArmDelay2", false);
            }

            
            
            // The up-converter hides IQ adjustment and modulation switches and always grays out
            // IQPath.
            context.SetVisible(UpConverterSettings, "IQAdjustmentsEnabled", false);
            context.SetVisible(UpConverterSettings, "ModulationEnabled", false);
            context.SetGrayOut(UpConverterSettings, "IQPath", true);
            // The frequency limit defaults to 44e9 when none of the checked options is present.
            // The first matching option wins, checked in the order 513, 520, 532, 544.
            double limit = 44e9;

            if (UpConverterSettings.HardwareResource.Options.Contains("513"))
                limit = 13e9;
            else if (UpConverterSettings.HardwareResource.Options.Contains("520"))
                limit = 20e9;
            else if (UpConverterSettings.HardwareResource.Options.Contains("532"))
                limit = 31.8e9;
            else if (UpConverterSettings.HardwareResource.Options.Contains("544"))
                limit = 44e9;

            // Frequency is clipped between 250 kHz and the option-based limit; amplitude is
            // clipped to -136 to 25.
            UpConverterSettings.Frequency = Function.Clip(UpConverterSettings.Frequency, 250e3, limit, 0.01);            
            UpConverterSettings.Amplitude = Function.Clip(UpConverterSettings.Amplitude, -136, 25, 0.01);
            UpConverterSettings.WideIOffset = Function.Clip(UpConverterSettings.WideIOffset, -1, 1, 0.001);
            UpConverterSettings.WideQOffset = Function.Clip(UpConverterSettings.WideQOffset, -1, 1, 0.001);
            UpConverterSettings.WideQuadratureAngleAdjustment = Function.Clip(UpConverterSettings.WideQuadratureAngleAdjustment, -10, 10, 0.01);
            UpConverterSettings.PowerSearchManualLevel = Function.Clip(UpConverterSettings.PowerSearchManualLevel, 0, 1.414, 0.01);

            // These three clips pass no resolution argument, unlike those above.
            UpConverterSettings.MixerLevel = Function.Clip(UpConverterSettings.MixerLevel, 0, 26.23);
            UpConverterSettings.IQInputBandwidth = Function.Clip(UpConverterSettings.IQInputBandwidth, 0, 4e9);
            UpConverterSettings.IQInputIFFrequency = Function.Clip(UpConverterSettings.IQInputIFFrequency, -2e9, 1.5e9);

            // The three wide IQ adjustments are locked or unlocked together, following
            // WidedIQAdjustmentsEnabled.
            if(UpConverterSettings.WidedIQAdjustmentsEnabled)
            {
                context.SetGroupReadOnly(UpConverterSettings, "WideIOffset|WideQOffset|WideQuadratureAngleAdjustment",  false);
            }
            else
                context.SetGroupReadOnly(UpConverterSettings, "WideIOffset|WideQOffset|WideQuadratureAngleAdjustment", true);

            //Power Search Manual Level
            if (UpConverterSettings.AlcEnabled)
            {
                // With ALC enabled, all power-search fields are grayed out; otherwise they are
                // ungrayed.
                context.SetGrayOut(UpConverterSettings, "RFDuringPowerSearch", true);
                context.SetGrayOut(UpConverterSettings, "PowerSearchMode", true);
                context.SetGrayOut(UpConverterSettings, "PowerSearchManualLevel", true);
                context.SetGrayOut(UpConverterSettings, "PowerSearchReference", true);
            }
            else
            {
                context.SetGrayOut(UpConverterSettings, "RFDuringPowerSearch", false);
                context.SetGrayOut(UpConverterSettings, "PowerSearchMode", false);                
                context.SetGrayOut(UpConverterSettings, "PowerSearchManualLevel", false);
                context.SetGrayOut(UpConverterSettings, "PowerSearchReference", false);
            }
            // PowerSearchManualLevel gray-out is set again after the ALC block, so for this field
            // the reference choice decides last: it stays enabled only for Manual or Rms.
            if (UpConverterSettings.PowerSearchReference == Agilent.SS.Framework.PowerSearchReference.Manual || UpConverterSettings.PowerSearchReference == Agilent.SS.Framework.PowerSearchReference.Rms)
                context.SetGrayOut(UpConverterSettings, "PowerSearchManualLevel", false);
            else
                context.SetGrayOut(UpConverterSettings, "PowerSearchManualLevel", true);

            // With ALC on and a Manual reference, Auto search mode becomes Manual. A level that is
            // zero or below is set to 0.35; because the level was already clipped to at least 0,
            // only exactly 0 reaches this.
            if (UpConverterSettings.AlcEnabled)
            {
                if (UpConverterSettings.PowerSearchReference == Agilent.SS.Framework.PowerSearchReference.Manual)
                {
                    if (UpConverterSettings.PowerSearchMode == PowerSearchMode.Auto)
                    {
                        UpConverterSettings.PowerSearchMode = PowerSearchMode.Manual;
                    }
                    if (UpConverterSettings.PowerSearchManualLevel <= 0)
                        UpConverterSettings.PowerSearchManualLevel = 0.35;
                }
            }
        }

    }
}
