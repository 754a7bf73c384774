/*
 * Wraps a two-channel arbitrary waveform generator as a SCPI instrument: each property getter
 * sends a query and maps the reply, either a number or a keyword prefix, to a .NET value, and each
 * setter sends the matching command, so most property reads and writes reach the instrument
 * directly. ActiveChannel is the exception: it lives only in a field. UpdateModelToInstrument and
 * UpdateModelFromInstrument copy a whole AxieAwgSettings object to or from the instrument through
 * these properties, in a fixed order. The Download overloads store waveform data as a file in the
 * instrument's mass memory, deleting any file of the same name first. They then call
 * SelectWaveform, which aborts the selected channels, imports the file into trace memory, checks
 * the error queue, starts playback and deletes the file again. ActiveChannel and
 * InstrumentCoupleState decide which channels these steps touch, so ActiveChannel needs setting
 * before a waveform is selected.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Axie AWG(Arbitrary Waveform Generator).
    /// </summary>
    public class AxieAwg : ScpiInstrument
    {
        #region Constructors

        /// <summary>
        /// Constructs an instrument with the specified address.
        /// </summary>
        /// <param name="address">An instrument address (example: "GPIB0::1::INSTR" or 
        /// "TCPIP0::127.0.0.1::hislip0,4880::INSTR" or "PXI11::0-0]::INSTR").</param>
        public AxieAwg(string address)
            : base(address) 
        {
        }

        /// <summary>
        /// Constructs an instrument with the specified hardware resource.
        /// </summary>
        /// <param name="resource">An instance of hardware resource connection.</param>
        public AxieAwg(HardwareResource resource)
            : base(resource)
        { 
        }

        /// <summary>
        /// Constructs an instrument with the specified GPIB board number and primary address.
        /// </summary>
        /// <param name="gpibBoardNumber">The number of the GPIB board that controls the instrument.</param>
        /// <param name="gpibAddress">The instrument GPIB primary address.</param>
        public AxieAwg(int gpibBoardNumber, int gpibAddress)
            : base(gpibBoardNumber, gpibAddress) 
        {
        }

        /// <summary>
        /// Constructs an instrument with the specified InstrumentIOSession object.
        /// </summary>
        /// <param name="session">An instrument session resource.</param>
        public AxieAwg(Agilent.SS.Framework.Visa.InstrumentIOSession session)
            : base(session) 
        {
        }

        #endregion

        #region Overrides

    	/// <summary>
        /// Changes the instrument time out period.
        /// </summary>
        public override int TimeOutInMS
        {
            get { return base.TimeOutInMS; }
            set { base.TimeOutInMS = 6000; }
        }

        /// <summary>
        /// Gets the external options of Axie AWG.
        /// </summary>
        /// <returns>The external options of the instrument.</returns>
        public override string GetExternalOptions()
        {
            // Stays empty for any model not matched below, so callers get an empty string rather
            // than null.
            string extOptions = string.Empty;
            string model = GetModel();
            // The M8195A uses the same commands as the M8190A
            if (model.StartsWith("M8190", StringComparison.Ordinal) ||
                model.StartsWith("M8195", StringComparison.Ordinal))
            {
                // The reply's surrounding double quotes are trimmed and every space is removed, so
                // a quoted reply 12G, 14B becomes 12G,14B. Trim with a char array strips only
                // those characters at the two ends, never inside the text.
                extOptions = Query(":SYSTem:LICense:EXTended:LIST?").Trim(new char[] { '"' }).Replace(" ", "");
            }
            return extOptions;
        }
        #endregion

        #region Properties


        /// <summary>
        /// Returns the second comma-separated field of the *IDN? reply, trimmed; a reply
        /// maker,M8190A,serial,firmware gives M8190A. A null or empty reply gives an empty string,
        /// and a non-empty reply with no comma makes the [1] index throw IndexOutOfRangeException.
        /// </summary>
        public virtual string GetModelInstrument()
        {
            string idn = Query("*IDN?");
            if (idn != null && idn.Length > 0)
            {
                string apf = idn.Split(',')[1].Trim();
                return apf;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets this instruments model number from Axie AWG.
        /// </summary>
        [DefaultValue(InstrumentModelNumber.M8190A)]
        [Category("1. Configuration")]
        public virtual InstrumentModelNumber InstrumentModelNumber
        {
            get
            {
                // Queries the model on every read and maps it through GetInstrumentType, so the
                // value follows the connected hardware rather than any stored state.
                string model = GetModel();
                return GetInstrumentType(model);
            }
            set
            {
                // Do nothing
            }
        }


        /// <summary>
        /// Gets the instance's InstrumentModelNumber for the specified model string.
        /// It returns InstrumentModelNumber.NA if the specified model number is invalid.
        /// </summary>
        /// <param name="model">Instrument model string</param>
        /// <returns>The instance's <see cref="InstrumentModelNumber">InstrumentModelNumber</see>.</returns>
        public static InstrumentModelNumber GetInstrumentType(string model)
        {
            // Null or empty maps to NA. Exactly M8190A, or any string starting with M8195, maps to
            // the M8190A member, which is the same rule IsAxieAwg uses, so both families share one
            // enum value and one command set.
            if (string.IsNullOrEmpty(model))
                return InstrumentModelNumber.NA;
            else if (model == "M8190A" || model.StartsWith("M8195", StringComparison.Ordinal))
                return InstrumentModelNumber.M8190A;
            else
            {
                InstrumentModelNumber model2 = InstrumentModelNumber.NA;
                try
                {
                    // Any other string is tried as an enum member name; Enum.Parse here is
                    // case-sensitive and throws ArgumentException for an unknown name, which is
                    // caught so the result stays NA.
                    model2 = (InstrumentModelNumber)Enum.Parse(typeof(InstrumentModelNumber), model);
                }
                catch (ArgumentException) { }
                return model2;
            }
        }

        #endregion

        #region Configuration

        private const string categoryConfig = "1. Configuration";


        #endregion Configuration

        #region Channel Control

        public virtual void Abort()
        {
            // Aborts both channels with one command each; callers use this when ActiveChannel is
            // Both.
            Send(":ABOR1");
            Send(":ABOR2");
        }

        public virtual void Abort(int channel)
        {
            // Only channels 1 and 2 are recognised; any other number sends nothing and returns
            // without error.
            if(channel == 1)
                Send(":ABOR1");
            else if(channel == 2)
                Send(":ABOR2");

        }
        #endregion

        #region Carrier1/Carrier2

        /// <summary>
        /// CARRier1 | CARRier2:FREQuency
        /// </summary>
        /// <example>
        /// SCPI FREQuency:CW|FIXed <frequency>,<frac>|DEF|MAX|MIN|INF|NINF?
        /// Sets the instrument frequency. You can specify the frequency in Hz(default), kHz, MHz, or GHz;
        /// for example, 250 MHz. Depending on the instrument model number and output option,
        /// you can set the following standard frequencies:
        /// 9 kHz– range depends on installed options.
        /// Specifying exact numbers rather than the word MAX for <frequency> will prevent
        /// possible rounding errors with large numbers.
        /// </example>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Carrier1Frequency
        {
            get 
            {
                // The reply holds an integer Hz part and a fractional part separated by a comma.
                // Both are parsed with invariant culture and added, so 1000000000,0.25 gives
                // 1000000000.25.
                string response = Query(":CARR1:FREQ?");
                string[] temp = response.Split(',');
                double freq = 0;
                if (temp.Length > 0)
                {
                    try
                    {
                        double fraction = 0;
                        fraction = double.Parse(temp[1], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo);
                        freq = double.Parse(temp[0], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo) + fraction;
                    }
                    catch (Exception e)
                    {
                        // A parse failure becomes InstrumentConnectionException only when
                        // CanThrowException is set; otherwise the getter returns 0.
                        if (CanThrowException)
                            throw new InstrumentConnectionException(e.Message, e);
                    }
                }
                return freq; 
            }
            set
            {
                // Splits the value into an integer part and a fraction. Convert.ToInt64 rounds to
                // the nearest integer rather than truncating, so 1000.25 sends 1000,0.25 while
                // 1000.75 sends 1001,-0.25. A value with no fraction is sent as a single number.
                long integerPart = System.Convert.ToInt64(value);
                double fraction = value - integerPart;
                if (fraction == 0)
                    Send(":CARR1:FREQ " + value.ToString(NumberFormatInfo.InvariantInfo));
                else
                    Send(":CARR1:FREQ " + integerPart + "," + fraction.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        /// <summary>
        /// CARRier1 | CARRier2:FREQuency
        /// </summary>
        /// <example>
        /// SCPI FREQuency:CW|FIXed <frequency>,<frac>|DEF|MAX|MIN|INF|NINF?
        /// Sets the instrument frequency. You can specify the frequency in Hz(default), kHz, MHz, or GHz;
        /// for example, 250 MHz. Depending on the instrument model number and output option,
        /// you can set the following standard frequencies:
        /// 9 kHz– range depends on installed options.
        /// Specifying exact numbers rather than the word MAX for <frequency> will prevent
        /// possible rounding errors with large numbers.
        /// </example>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Carrier2Frequency
        {
            get 
            {
                // Same comma-split parsing and error handling as Carrier1Frequency, for carrier 2.
                string response = Query(":CARR2:FREQ?");
                string[] temp = response.Split(',');
                double freq = 0;
                if (temp.Length > 0)
                {
                    try
                    {
                        double fraction = 0;
                        fraction = double.Parse(temp[1], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo);
                        freq = double.Parse(temp[0], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo) + fraction;
                    }
                    catch (Exception e)
                    {
                        if (CanThrowException)
                            throw new InstrumentConnectionException(e.Message, e);
                    }
                }
                return freq;
            }
            set
            {
                // Same integer and fraction split as the carrier 1 setter, including the rounding
                // of Convert.ToInt64.
                long integerPart = System.Convert.ToInt64(value);
                double fraction = value - integerPart;
                if (fraction == 0)
                    Send(":CARR2:FREQ " + value.ToString(NumberFormatInfo.InvariantInfo));
                else
                    Send(":CARR2:FREQ " + integerPart + "," + fraction.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        #endregion Carrier1/Carrier2



		#region Instrument Channel Coupling

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool InstrumentCoupleState
        {
            get
            {
                // Only a numeric reply of exactly 1 reads as true; 0 or any other number reads as
                // false.
                double result = QueryNumber(":INST:COUP:STAT?");
                return result == 1.0d;
            }
            set
            {
                Send(":INST:COUP:STAT " + (value == true ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgActiveChannel ActiveChannel
        {
            // Held only in m_activeChannel and never sent to or read from the instrument.
            // SelectWaveform and UpdateModelToInstrument use it to choose which channels to abort,
            // clear, import and start.
            get { return m_activeChannel; }
            set { m_activeChannel = value; }
        }

        #endregion Instrument Channel Coupling

        #region Connectors / Source Connections / Reference Oscillator

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgReferenceSource ReferenceSource
        {
            get
            {
                // Maps the reply by prefix (EXT, INT, AXI); an unrecognised reply falls back to
                // External.
                string refSource = Query(":ROSC:SOUR?");
                if (refSource.StartsWith("EXT"))
                {
                    return AxieAwgReferenceSource.External;
                }
                else if (refSource.StartsWith("INT"))
                {
                    return AxieAwgReferenceSource.Internal;
                }
                else if (refSource.StartsWith("AXI"))
                {
                    return AxieAwgReferenceSource.Axi;
                }
                return AxieAwgReferenceSource.External;

            }
            set
            {
                // A value outside the three named sources sends nothing.
                if (value == AxieAwgReferenceSource.Axi)
                {
                    Send(":ROSC:SOUR AXI");
                }
                else if (value == AxieAwgReferenceSource.External)
                {
                    Send(":ROSC:SOUR EXT");
                }
                else if (value == AxieAwgReferenceSource.Internal)
                {
                    Send(":ROSC:SOUR INT");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DefaultValue(1e7)]
        public virtual double ReferenceFrequency
        {
            get
            {
                double referenceFrequency = QueryNumber(":ROSC:FREQ?");
                return referenceFrequency;
            }
            set
            {
                SendNumber(":ROSC:FREQ ", value);
            }
        }

        /// <summary>
        /// Gets or sets the internal frequency raster in Hertz.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double FrequencyRaster
        {
            get
            {
                // Read back by UpdateModelFromInstrument and written by UpdateModelToInstrument
                // only after the DAC formats have been sent.
                double freqRaster = QueryNumber("FREQuency:RASTer?");
                return freqRaster;
            }
            set
            {
                SendNumber("FREQuency:RASTer ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double ExternalFrequencyRaster
        {
            get
            {
                // Queries the value of the current standard used for external sample clock.
                // Key SCPI Command :FREQuency:RASTer:EXTernal
                double extFreqRaster = QueryNumber("FREQuency:RASTer:EXTernal?");
                return extFreqRaster;
            }
            set
            {
                // Sets the sample rate for external sample clock input. 
                // Key SCPI Command :FREQuency:RASTer:EXTernal
                SendNumber("FREQuency:RASTer:EXTernal ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgChannelClockSource FrequencyRasterSource1
        {
            get
            {
                // Only the EXT and INT prefixes are recognised; any other reply reads as Internal.
                string source1 = Query(":FREQuency:RASTer:SOURce1?");
                if (source1.StartsWith("EXT"))
                {
                    return AxieAwgChannelClockSource.External;
                }
                else if (source1.StartsWith("INT"))
                {
                    return AxieAwgChannelClockSource.Internal;
                }
                return AxieAwgChannelClockSource.Internal;
            }
            set
            {
                // A value other than Internal or External sends nothing.
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    Send(":FREQuency:RASTer:SOURce1 INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    Send(":FREQuency:RASTer:SOURce1 EXT");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgChannelClockSource FrequencyRasterSource2
        {
            get
            {
                // Same EXT/INT prefix mapping as FrequencyRasterSource1, defaulting to Internal.
                string source2 = Query(":FREQuency:RASTer:SOURce2?");
                if (source2.StartsWith("EXT"))
                {
                    return AxieAwgChannelClockSource.External;
                }
                else if (source2.StartsWith("INT"))
                {
                    return AxieAwgChannelClockSource.Internal;
                }
                return AxieAwgChannelClockSource.Internal;
            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    Send(":FREQuency:RASTer:SOURce2 INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    Send(":FREQuency:RASTer:SOURce2 EXT");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgChannelClockSource OutputSampleClockSource
        {
            get
            {
                // Reads the sample-clock output source with the same EXT/INT prefix mapping,
                // defaulting to Internal.
                string response = Query(":OUTP:SCLK:SOUR?");
                if (response.StartsWith("EXT"))
                {
                    return AxieAwgChannelClockSource.External;
                }
                else if (response.StartsWith("INT"))
                {
                    return AxieAwgChannelClockSource.Internal;
                }
                return AxieAwgChannelClockSource.Internal;
            }
            set
            {
                if (value == AxieAwgChannelClockSource.Internal)
                {
                    Send(":OUTP:SCLK:SOUR INT");
                }
                else if (value == AxieAwgChannelClockSource.External)
                {
                    Send(":OUTP:SCLK:SOUR EXT");
                }
            }
        }


        #endregion Connectors / Source Connections / Reference Oscillator

        #region Output

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool Output1Enabled
        {
            get
            {
                // True only when the numeric reply equals 1.
                double result = QueryNumber(":OUTP1?");
                return result == 1.0d;
            }
            set
            {
                Send(":OUTP1 " + (value == true ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool Output2Enabled
        {
            get
            {
                // Same 1-means-on rule as Output1Enabled.
                double result = QueryNumber(":OUTP2?");
                return result == 1.0d;
            }
            set
            {
                Send(":OUTP2 " + (value == true ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool Output1ComplementEnabled
        {
            get
            {
                // The complement state is written by UpdateModelToInstrument only after the route,
                // because it depends on the route read back.
                double result = QueryNumber(":OUTP1:COMPlement?");
                return result == 1.0d;
            }
            set
            {
                Send(":OUTP1:COMPlement " + (value == true ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool Output2ComplementEnabled
        {
            get
            {
                double result = QueryNumber(":OUTP2:COMPlement?");
                return result == 1.0d;
            }
            set
            {
                Send(":OUTP2:COMPlement " + (value == true ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgOutputRoute Output1Route
        {
            get
            {
                // The instrument keyword DAC maps to Direct, and AC and DC map by prefix. Any
                // other reply reads as Direct. The route also selects the command prefix for DAC
                // format, amplitude and offset in both model update methods.
                string outputRoute = Query(":OUTPut1:ROUTe?");
                if (outputRoute.StartsWith("DAC"))
                {
                    return AxieAwgOutputRoute.Direct;
                }
                else if (outputRoute.StartsWith("AC"))
                {
                    return AxieAwgOutputRoute.AC;
                }
                else if (outputRoute.StartsWith("DC"))
                {
                    return AxieAwgOutputRoute.DC;
                }
                return AxieAwgOutputRoute.Direct;
            }
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                {
                    // Direct is written as the keyword DAC, the same word that
                    // UpdateModelToInstrument uses as its :DAC command prefix.
                    Send(":OUTPut1:ROUTe DAC");
                }
                else if (value == AxieAwgOutputRoute.AC)
                {
                    Send(":OUTPut1:ROUTe AC");
                }
                else if (value == AxieAwgOutputRoute.DC)
                {
                    Send(":OUTPut1:ROUTe DC");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgOutputRoute Output2Route
        {
            get
            {
                // Same DAC/AC/DC prefix mapping as Output1Route, defaulting to Direct.
                string outputRoute = Query(":OUTPut2:ROUTe?");
                if (outputRoute.StartsWith("DAC"))
                {
                    return AxieAwgOutputRoute.Direct;
                }
                else if (outputRoute.StartsWith("AC"))
                {
                    return AxieAwgOutputRoute.AC;
                }
                else if (outputRoute.StartsWith("DC"))
                {
                    return AxieAwgOutputRoute.DC;
                }
                return AxieAwgOutputRoute.Direct;
            }
            set
            {
                if (value == AxieAwgOutputRoute.Direct)
                {
                    Send(":OUTPut2:ROUTe DAC");
                }
                else if (value == AxieAwgOutputRoute.AC)
                {
                    Send(":OUTPut2:ROUTe AC");
                }
                else if (value == AxieAwgOutputRoute.DC)
                {
                    Send(":OUTPut2:ROUTe DC");
                }
            }
        }



        #endregion Output

        #region Channel DAC Parameters

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgDacFormat Dac1Format
        {
            get
            {
                // Prefixes are tested in the order DNRZ, DOUB, NRZ, RZ. StartsWith keeps NRZ from
                // matching DNRZ and RZ from matching NRZ, and an unknown reply reads as DNRZ. This
                // always queries the DAC subsystem, unlike UpdateModelFromInstrument, which
                // queries the AC or DC subsystem when that route is set.
                string dac1Format = Query("DAC1:FORM?");
                if (dac1Format.StartsWith("DNRZ"))
                {
                    return AxieAwgDacFormat.DNRZ;
                }
                else if (dac1Format.StartsWith("DOUB"))
                {
                    return AxieAwgDacFormat.Doublet;
                }
                else if (dac1Format.StartsWith("NRZ"))
                {
                    return AxieAwgDacFormat.NRZ;
                }
                else if (dac1Format.StartsWith("RZ"))
                {
                    return AxieAwgDacFormat.RZ;
                }
                return AxieAwgDacFormat.DNRZ;
            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                {
                    Send("DAC1:FORM DNRZ");
                }
                else if (value == AxieAwgDacFormat.Doublet)
                {
                    // Doublet is sent as the long keyword DOUBlet; the getter recognises it by the
                    // DOUB prefix.
                    Send("DAC1:FORM DOUBlet");
                }
                else if (value == AxieAwgDacFormat.NRZ)
                {
                    Send("DAC1:FORM NRZ");
                }
                else if (value == AxieAwgDacFormat.RZ)
                {
                    Send("DAC1:FORM RZ");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgDacFormat Dac2Format
        {
            get
            {
                // Same prefix order and DNRZ fallback as Dac1Format.
                string dac2Format = Query("DAC2:FORM?");
                if (dac2Format.StartsWith("DNRZ"))
                {
                    return AxieAwgDacFormat.DNRZ;
                }
                else if (dac2Format.StartsWith("DOUB"))
                {
                    return AxieAwgDacFormat.Doublet;
                }
                else if (dac2Format.StartsWith("NRZ"))
                {
                    return AxieAwgDacFormat.NRZ;
                }
                else if (dac2Format.StartsWith("RZ"))
                {
                    return AxieAwgDacFormat.RZ;
                }
                return AxieAwgDacFormat.DNRZ;
            }
            set
            {
                if (value == AxieAwgDacFormat.DNRZ)
                {
                    Send("DAC2:FORM DNRZ");
                }
                else if (value == AxieAwgDacFormat.Doublet)
                {
                    Send("DAC2:FORM DOUBlet");
                }
                else if (value == AxieAwgDacFormat.NRZ)
                {
                    Send("DAC2:FORM NRZ");
                }
                else if (value == AxieAwgDacFormat.RZ)
                {
                    Send("DAC2:FORM RZ");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Dac1Voltage
        {
            get
            {
                // Always addresses the DAC subsystem. The model update methods do not use this
                // property; they send or query the amplitude under the prefix of the current
                // route.
                double result = QueryNumber(":DAC1:VOLTage:AMPLitude?");
                return result;
            }
            set
            {
                SendNumber(":DAC1:VOLTage:AMPLitude ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Dac2Voltage
        {
            get
            {
                double result = QueryNumber(":DAC2:VOLTage:AMPLitude?");
                return result;
            }
            set
            {
                SendNumber(":DAC2:VOLTage:AMPLitude ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Dac1VoltageOffset
        {
            get
            {
                // Like Dac1Voltage, fixed to the DAC subsystem; the model update methods use
                // route-dependent commands instead.
                double result = QueryNumber(":DAC1:VOLT:OFFS?");
                return result;
            }
            set
            {
                SendNumber(":DAC1:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Dac2VoltageOffset
        {
            get
            {
                double result = QueryNumber(":DAC2:VOLT:OFFS?");
                return result;
            }
            set
            {
                SendNumber(":DAC2:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Output1DiffOffset
        {
            get
            {
                // Differential offset, copied in both directions by the model update methods after
                // the DAC format, amplitude and offset.
                double result = QueryNumber(":OUTP1:DIOF?");
                return result;
            }
            set
            {
                SendNumber(":OUTP1:DIOF ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Output2DiffOffset
        {
            get
            {
                double result = QueryNumber(":OUTP2:DIOF?");
                return result;
            }
            set
            {
                SendNumber(":OUTP2:DIOF ", value);
            }
        }

        #endregion Channel DAC Parameters
        #region Channel Arming

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double ArmDelay1
        {
            get
            {
                double result = QueryNumber(":ARM:DEL1?");
                return result;
            }
            set
            {
                // Before writing, the setter queries the instrument's maximum and clamps only from
                // above. A requested 5e-9 with a maximum of 3e-9 sends 3e-9, while a value below
                // the minimum is sent unchanged. Each write therefore costs an extra query.
                double max = QueryNumber(":ARM:DEL1? MAX");
                if (value > max)
                    value = max;
                SendNumber(":ARM:DEL1 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double ArmDelay2
        {
            get
            {
                double result = QueryNumber(":ARM:DEL2?");
                return result;
            }
            set
            {
                // Same upper clamp against the queried maximum as ArmDelay1.
                double max = QueryNumber(":ARM:DEL2? MAX");
                if (value > max)
                    value = max;
                SendNumber(":ARM:DEL2 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double ArmCoarseDelay1
        {
            get
            {
                double result = QueryNumber(":ARM:CDEL1?");
                return result;
            }
            set
            {
                // Coarse delay uses the same query-then-clamp step, against its own maximum.
                double max = QueryNumber(":ARM:CDEL1? MAX");
                if (value > max)
                    value = max;
                SendNumber(":ARM:CDEL1 ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double ArmCoarseDelay2
        {
            get
            {
                double result = QueryNumber(":ARM:CDEL2?");
                return result;
            }
            set
            {
                // Same clamp for the channel 2 coarse delay.
                double max = QueryNumber(":ARM:CDEL2? MAX");
                if (value > max)
                    value = max;
                SendNumber(":ARM:CDEL2 ", value);
            }
        }

        #endregion Channel Arming

        #region Carrier1/Carrier2 Scale

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double CarrierScale1
        {
            get
            {
                // UpdateModelToInstrument writes this only when channel 1 is not in direct mode,
                // and UpdateModelFromInstrument reads it only for an interpolated width.
                double result = QueryNumber(":CARR1:SCAL?");
                return result;
            }
            set
            { 
                SendNumber(":CARR1:SCAL ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double CarrierScale2
        {
            get
            {
                double result = QueryNumber(":CARR2:SCAL?");
                return result;
            }
            set
            { 
                SendNumber(":CARR2:SCAL ", value);
            }
        }

        #endregion Carrier1/2 Scale

        #region Trace1DWidth/Trace2DWidth

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgOutputDacWidth Trace1DWidth
        {
            get
            {
                // Matches the reply by prefix in the order WPR, WSP, INTX3, INTX12, INTX24,
                // INTX48; INTX12 does not start with INTX3, so the short name cannot capture the
                // longer ones. An unknown reply reads as WPRecision. WPRecision and WSPeed count
                // as direct modes and the INTX values as interpolated ones, which decides how
                // SelectWaveform imports and how UpdateModelFromInstrument sets the output mode.
                string traceWidth = Query(":TRAC1:DWID?");
                if (traceWidth.StartsWith("WPR"))
                {
                    return AxieAwgOutputDacWidth.WPRecision;
                }
                else if (traceWidth.StartsWith("WSP"))
                {
                    return AxieAwgOutputDacWidth.WSPeed;
                }
                else if (traceWidth.StartsWith("INTX3"))
                {
                    return AxieAwgOutputDacWidth.INTX3;
                }
                else if (traceWidth.StartsWith("INTX12"))
                {
                    return AxieAwgOutputDacWidth.INTX12;
                }
                else if (traceWidth.StartsWith("INTX24"))
                {
                    return AxieAwgOutputDacWidth.INTX24;
                }
                else if (traceWidth.StartsWith("INTX48"))
                {
                    return AxieAwgOutputDacWidth.INTX48;
                }
                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                // A value outside the six named widths sends nothing.
                if (value == AxieAwgOutputDacWidth.WPRecision)
                {
                    Send(":TRAC1:DWID WPRecision");
                }
                else if (value == AxieAwgOutputDacWidth.WSPeed)
                {
                    Send(":TRAC1:DWID WSPeed");
                }
                else if (value == AxieAwgOutputDacWidth.INTX3)
                {
                    Send(":TRAC1:DWID INTX3");
                }
                else if (value == AxieAwgOutputDacWidth.INTX12)
                {
                    Send(":TRAC1:DWID INTX12");
                }
                else if (value == AxieAwgOutputDacWidth.INTX24)
                {
                    Send(":TRAC1:DWID INTX24");
                }
                else if (value == AxieAwgOutputDacWidth.INTX48)
                {
                    Send(":TRAC1:DWID INTX48");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgOutputDacWidth Trace2DWidth
        {
            get
            {
                // Same prefix order and WPRecision fallback as Trace1DWidth.
                string traceWidth = Query(":TRAC2:DWID?");
                if (traceWidth.StartsWith("WPR"))
                {
                    return AxieAwgOutputDacWidth.WPRecision;
                }
                else if (traceWidth.StartsWith("WSP"))
                {
                    return AxieAwgOutputDacWidth.WSPeed;
                }
                else if (traceWidth.StartsWith("INTX3"))
                {
                    return AxieAwgOutputDacWidth.INTX3;
                }
                else if (traceWidth.StartsWith("INTX12"))
                {
                    return AxieAwgOutputDacWidth.INTX12;
                }
                else if (traceWidth.StartsWith("INTX24"))
                {
                    return AxieAwgOutputDacWidth.INTX24;
                }
                else if (traceWidth.StartsWith("INTX48"))
                {
                    return AxieAwgOutputDacWidth.INTX48;
                }
                return AxieAwgOutputDacWidth.WPRecision;
            }
            set
            {
                if (value == AxieAwgOutputDacWidth.WPRecision)
                {
                    Send(":TRAC2:DWID WPRecision");
                }
                else if (value == AxieAwgOutputDacWidth.WSPeed)
                {
                    Send(":TRAC2:DWID WSPeed");
                }
                else if (value == AxieAwgOutputDacWidth.INTX3)
                {
                    Send(":TRAC2:DWID INTX3");
                }
                else if (value == AxieAwgOutputDacWidth.INTX12)
                {
                    Send(":TRAC2:DWID INTX12");
                }
                else if (value == AxieAwgOutputDacWidth.INTX24)
                {
                    Send(":TRAC2:DWID INTX24");
                }
                else if (value == AxieAwgOutputDacWidth.INTX48)
                {
                    Send(":TRAC2:DWID INTX48");
                }
            }
        }
        //        :TRACe<n>:DWIDth       
        //        :TRACe<n>:DWIDth?       
        //INT x3       
        //Choose WPR in INT x3 / INT x12 range;       
        //INT x12       
        //Choose WPR in INT x3 / INT x12 range;       
        //INT x24       
        //Choose WPR in INT x24 / INT x48 range;       
        //INT x48       
        //Choose WPR in INT x24 / INT x48 range;        
        //Sets or queries the output DAC mode of the channel. Maximum WPRecision is 14 bits. Maximum 
        //WSPeed is 12 bits.The x3 and x12 modes are for INTERPOLATION ON; the x24 and x48 modes 
        //are for INTERPOLATION OFF

        #endregion Trace1DWidth/Trace2DWidth

        #region Channel Control Modules

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool Arm1ReducedNoiseFloor
        {
            get
            {
                // When this is on, UpdateModelToInstrument skips writing this channel's fine and
                // coarse arm delays.
                double result = QueryNumber(":ARM:RNO1?");
                return result == 1.0d;
            }
            set
            {
                Send(":ARM:RNO1 " + (value == true ? "ON" : "OFF"));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool Arm2ReducedNoiseFloor
        {
            get
            {
                // Same 1-means-on rule; it controls whether the channel 2 delays are written.
                double result = QueryNumber(":ARM:RNO2?");
                return result == 1.0d;
            }
            set
            {
                Send(":ARM:RNO2 " + (value == true ? "ON" : "OFF"));
            }
        }

        #endregion Channel Control Modules

        #region Markers

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker1SampleVoltageAmplitude
        {
            get
            {
                // Marker levels are independent of route and mode and are written last by
                // UpdateModelToInstrument.
                double result = QueryNumber(":MARK1:SAMP:VOLT:AMPL?");
                return result;
            }
            set
            {
                SendNumber(":MARK1:SAMP:VOLT:AMPL ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker2SampleVoltageAmplitude
        {
            get
            {
                double result = QueryNumber(":MARK2:SAMP:VOLT:AMPL?");
                return result;
            }
            set
            {
                SendNumber(":MARK2:SAMP:VOLT:AMPL ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker1SampleVoltageOffset
        {
            get
            {
                double result = QueryNumber(":MARK1:SAMP:VOLT:OFFS?");
                return result;
            }
            set
            {
                SendNumber(":MARK1:SAMP:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker2SampleVoltageOffset
        {
            get
            {
                double result = QueryNumber(":MARK2:SAMP:VOLT:OFFS?");
                return result;
            }
            set
            {
                SendNumber(":MARK2:SAMP:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker1SyncVoltageAmplitude
        {
            get
            {
                double result = QueryNumber(":MARK1:SYNC:VOLT:AMPL?");
                return result;
            }
            set
            {
                SendNumber(":MARK1:SYNC:VOLT:AMPL ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker2SyncVoltageAmplitude
        {
            get
            {
                double result = QueryNumber(":MARK2:SYNC:VOLT:AMPL?");
                return result;
            }
            set
            {
                SendNumber(":MARK2:SYNC:VOLT:AMPL ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker1SyncVoltageOffset
        {
            get
            {
                double result = QueryNumber(":MARK1:SYNC:VOLT:OFFS?");
                return result;
            }
            set
            {
                SendNumber(":MARK1:SYNC:VOLT:OFFS ", value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Marker2SyncVoltageOffset
        {
            get
            {
                double result = QueryNumber(":MARK2:SYNC:VOLT:OFFS?");
                return result;
            }
            set
            {
                SendNumber(":MARK2:SYNC:VOLT:OFFS ", value);
            }
        }


        #endregion Markers

        public static bool IsAxieAwg(string modelNumber)
        {
            // Same model rule as GetInstrumentType: exactly M8190A or any M8195 prefix. A null
            // modelNumber fails the equality test and then throws NullReferenceException at
            // StartsWith.
            return modelNumber == "M8190A" || modelNumber.StartsWith("M8195", StringComparison.Ordinal);
        }

        /// <summary>
        /// Pushes each field of an AxieAwgSettings object to the instrument through the properties
        /// above. It connects first if needed and returns silently when the connected model fails
        /// IsAxieAwg. The selected channels are aborted before anything is written. The order of
        /// writes is clock and reference, then trace widths and carriers, then routes and outputs,
        /// then DAC format, amplitude and offset under the route prefix, and the frequency raster
        /// only after those. A settings conflict throws partway through, leaving the earlier writes
        /// in place.
        /// </summary>
        public virtual void UpdateModelToInstrument(AxieAwgSettings model)
        {
            // The cast can fail only for a null argument, so null returns without touching the
            // instrument.
            AxieAwgSettings m = model as AxieAwgSettings;
            if (m == null)
                return;
            // Refreshes the connection so HardwareResource.ModelNumber is available for the model
            // check that follows.
            if (!this.HardwareResource.Connected)
                this.HardwareResource.UpdateConnection(this);
            AxieAwg aw = this as AxieAwg;
            // A model outside IsAxieAwg is left untouched, and no exception is raised.
            bool isAxieAwg = AxieAwg.IsAxieAwg(this.HardwareResource.ModelNumber);
            if (!isAxieAwg)
                return;
            // stop and turn off everything
            if (model.ActiveChannel == AxieAwgActiveChannel.Both)
                aw.Abort();
            else if (model.ActiveChannel == AxieAwgActiveChannel.Ch1)
                aw.Abort(1);
            else if (model.ActiveChannel == AxieAwgActiveChannel.Ch2)
                aw.Abort(2);
            // Coupling and the active channel are set before any channel-specific write;
            // ActiveChannel only updates the local field.
            aw.InstrumentCoupleState = m.InstrumentCoupleState;
            aw.ActiveChannel = m.ActiveChannel;
            aw.FrequencyRasterSource1 = m.FrequencyRasterSource1;
            aw.FrequencyRasterSource2 = m.FrequencyRasterSource2;
            aw.ReferenceFrequency = m.ReferenceFrequency;
            aw.ReferenceSource = m.ReferenceSource;
            aw.ExternalFrequencyRaster = m.ExternalFrequencyRaster;
            aw.OutputSampleClockSource = m.OutputSampleClockSource;
            // Trace Mode and Carrier
            if (m.Ch1OutputMode == AxieAwgOutputMode.Direct)
            {
                // In direct mode the model's direct mode becomes a DAC width (Bits14 to
                // WPRecision, Bits12 to WSPeed), and no carrier settings are sent. Any other
                // direct mode value makes OutputDirectModeToOutputDacWidth throw here.
                aw.Trace1DWidth = OutputDirectModeToOutputDacWidth(m.Ch1DirectOutputMode);
                aw.Trace2DWidth = OutputDirectModeToOutputDacWidth(m.Ch1DirectOutputMode);
            }
            else
            {
                // IQ
                aw.Trace1DWidth = m.Trace1DWidth;
                // Carrier frequency and scale are sent only in this non-direct branch, and the
                // trace width comes straight from the model.
                aw.Carrier1Frequency = m.Carrier1Frequency;
                aw.CarrierScale1 = m.CarrierScale1;
            }
            // Channel 2 is handled after channel 1, so the trace 2 width written in this block is
            // the one left on the instrument.
            if (m.Ch2OutputMode == AxieAwgOutputMode.Direct)
            {
                aw.Trace2DWidth = OutputDirectModeToOutputDacWidth(m.Ch2DirectOutputMode);
            }
            else
            {
                // IQ
                aw.Trace2DWidth = m.Trace2DWidth;
                aw.Carrier2Frequency = m.Carrier2Frequency;
                aw.CarrierScale2 = m.CarrierScale2;
            }
            // Routes are written before the complement choice below, which reads them back from
            // the instrument.
            aw.Output1Route = m.Output1Route;
            aw.Output2Route = m.Output2Route;
            aw.Output1Enabled = m.Output1Enabled;
            aw.Output2Enabled = m.Output2Enabled;
            // aw.Output1Route queries the instrument, so the complement follows the route actually
            // set. The model's complement flag is sent only for a DC route; for Direct or AC the
            // complement is switched off.
            if (aw.Output1Route == AxieAwgOutputRoute.DC)
                aw.Output1ComplementEnabled = m.Output1ComplementEnabled;
            else
                aw.Output1ComplementEnabled = false;
            if (aw.Output2Route == AxieAwgOutputRoute.DC)
                aw.Output2ComplementEnabled = m.Output2ComplementEnabled;
            else
                aw.Output2ComplementEnabled = false;
            // Doublet and RZ need a raster of at least 1e9, so a model raster of 8e8 with
            // Dac1Format RZ throws ApplicationException. The check uses the model's raster because
            // the instrument's raster is written only near the end. Everything sent above stays
            // applied.
            if (m.FrequencyRaster < 1e9 && (m.Dac1Format == AxieAwgDacFormat.Doublet | m.Dac1Format == AxieAwgDacFormat.RZ))
            {
                string ms = "Settings conflict: DAC Format Mode " + m.Dac1Format.ToString() + " is not allowed below 1GSa/s.";
                throw new ApplicationException(ms);
            }
            if (m.FrequencyRaster < 1e9 && (m.Dac2Format == AxieAwgDacFormat.Doublet | m.Dac2Format == AxieAwgDacFormat.RZ))
            {
                string ms = "Settings conflict: DAC Format Mode " + m.Dac2Format.ToString() + " is not allowed below 1GSa/s.";
                throw new ApplicationException(ms);
            }
            // NRZ and :DAC are the defaults used when the format or route matches no case.
            string strDef = (" NRZ");
            string strModeDac = (":DAC");
            // Builds the format keyword with its leading space, so an AC route with RZ format
            // produces :AC1:FORM RZ.
            switch (m.Dac1Format)
            {
                case AxieAwgDacFormat.DNRZ:
                    strDef = " DNRZ";
                    break;
                case AxieAwgDacFormat.NRZ:
                    strDef = " NRZ";
                    break;
                case AxieAwgDacFormat.RZ:
                    strDef = " RZ";
                    break;
                case AxieAwgDacFormat.Doublet:
                    strDef = " DOUBlet";
                    break;
            }
            // The route picks the subsystem for format, amplitude and offset: Direct uses :DAC, AC
            // uses :AC and DC uses :DC, each joined to the channel digit as in :DC1.
            switch (m.Output1Route)
            {
                case AxieAwgOutputRoute.Direct:
                    strModeDac = ":DAC";
                    break;
                case AxieAwgOutputRoute.AC:
                    strModeDac = ":AC";
                    break;
                case AxieAwgOutputRoute.DC:
                    strModeDac = ":DC";
                    break;
            }
            // block for firmware bug in 8190
            aw.Send(strModeDac + "1:FORM" + strDef);
            // Amplitude and offset go to the same route subsystem as the format; an AC route sends
            // the amplitude under :AC1:VOLTage:AMPLitude.
            aw.SendNumber(strModeDac + "1:VOLTage:AMPLitude ", m.Dac1Voltage);
            aw.SendNumber(strModeDac + "1:VOLT:OFFS ", m.Dac1VoltageOffset);
            // strDef and strModeDac are reused for channel 2. Each switch overwrites them for
            // every defined enum value, so only an undefined value would carry channel 1's text
            // over.
            switch (m.Dac2Format)
            {
                case AxieAwgDacFormat.DNRZ:
                    strDef = " DNRZ";
                    break;
                case AxieAwgDacFormat.NRZ:
                    strDef = " NRZ";
                    break;
                case AxieAwgDacFormat.RZ:
                    strDef = " RZ";
                    break;
                case AxieAwgDacFormat.Doublet:
                    strDef = " DOUBlet";
                    break;
            }
            switch (m.Output2Route)
            {
                case AxieAwgOutputRoute.Direct:
                    strModeDac = ":DAC";
                    break;
                case AxieAwgOutputRoute.AC:
                    strModeDac = ":AC";
                    break;
                case AxieAwgOutputRoute.DC:
                    strModeDac = ":DC";
                    break;
            }
            // block for firmware bug in 8190
            aw.Send(strModeDac + "2:FORM" + strDef);
            aw.SendNumber(strModeDac + "2:VOLTage:AMPLitude ", m.Dac2Voltage);
            aw.SendNumber(strModeDac + "2:VOLT:OFFS ", m.Dac2VoltageOffset);
            // end firmware workaround
            aw.Output1DiffOffset = m.Output1DiffOffset;
            aw.Output2DiffOffset = m.Output2DiffOffset;
            aw.Arm1ReducedNoiseFloor = m.Arm1ReducedNoiseFloor;
            aw.Arm2ReducedNoiseFloor = m.Arm2ReducedNoiseFloor;
            // Written after the DAC formats, which is why the conflict check above tests the
            // model's raster rather than the instrument's.
            aw.FrequencyRaster = m.FrequencyRaster;
            // Do the standard delays as possible
            if (!m.Arm1ReducedNoiseFloor & !m.Arm2ReducedNoiseFloor)
            {
                // With reduced noise floor off on both channels, all four delays are written, fine
                // before coarse for each channel.
                aw.ArmDelay1 = m.ArmDelay1;
                aw.ArmCoarseDelay1 = m.ArmCoarseDelay1;
                aw.ArmDelay2 = m.ArmDelay2;
                aw.ArmCoarseDelay2 = m.ArmCoarseDelay2;
            }
            else
            {
                // A channel with reduced noise floor on keeps whatever delays the instrument
                // already has. Only the other channel's delays are written, each clamped by its
                // setter to the instrument's maximum.
                if (!m.Arm1ReducedNoiseFloor)
                {
                    aw.ArmDelay1 = m.ArmDelay1;
                    aw.ArmCoarseDelay1 = m.ArmCoarseDelay1;
                }
                if (!m.Arm2ReducedNoiseFloor)
                {
                    aw.ArmDelay2 = m.ArmDelay2;
                    aw.ArmCoarseDelay2 = m.ArmCoarseDelay2;
                }
            }
            // Marker amplitudes and offsets for both sample and sync markers are copied last, with
            // no dependence on the settings above.
            aw.Marker1SampleVoltageAmplitude = m.Marker1SampleVoltageAmplitude;
            aw.Marker2SampleVoltageAmplitude = m.Marker2SampleVoltageAmplitude;
            aw.Marker1SampleVoltageOffset = m.Marker1SampleVoltageOffset;
            aw.Marker2SampleVoltageOffset = m.Marker2SampleVoltageOffset;
            aw.Marker1SyncVoltageAmplitude = m.Marker1SyncVoltageAmplitude;
            aw.Marker2SyncVoltageAmplitude = m.Marker2SyncVoltageAmplitude;
            aw.Marker1SyncVoltageOffset = m.Marker1SyncVoltageOffset;
            aw.Marker2SyncVoltageOffset = m.Marker2SyncVoltageOffset;
        }

        /// <summary>
        /// Reads the instrument back into an AxieAwgSettings object, the reverse of
        /// UpdateModelToInstrument, with the same null, connection and model checks. Each property
        /// read is a live query. The trace width decides each channel's mode: WPRecision gives
        /// Direct with Bits14, WSPeed gives Direct with Bits12, and an INTX width gives
        /// Interpolated with the matching InterpolatedMode plus carrier frequency and scale. Fields
        /// a branch does not read keep their previous values in the model.
        /// </summary>
        public virtual void UpdateModelFromInstrument(AxieAwgSettings model)
        {
            AxieAwgSettings m = model as AxieAwgSettings;
            if (m == null)
                return;
            if (!this.HardwareResource.Connected)
                this.HardwareResource.UpdateConnection(this);
            AxieAwg aw = this as AxieAwg;
            bool isAxieAwg = AxieAwg.IsAxieAwg(this.HardwareResource.ModelNumber);
            if (!isAxieAwg)
                return;
            m.InstrumentCoupleState = aw.InstrumentCoupleState;
            // Copies the local ActiveChannel field, not an instrument reading.
            m.ActiveChannel = aw.ActiveChannel;
            m.FrequencyRasterSource1 = aw.FrequencyRasterSource1;
            m.FrequencyRasterSource2 = aw.FrequencyRasterSource2;
            m.ReferenceFrequency = aw.ReferenceFrequency;
            m.ReferenceSource = aw.ReferenceSource;
            m.ExternalFrequencyRaster = aw.ExternalFrequencyRaster;
            m.OutputSampleClockSource = aw.OutputSampleClockSource;
            // Trace Mode and Carrier
            m.Trace1DWidth = aw.Trace1DWidth;
            if (m.Trace1DWidth == AxieAwgOutputDacWidth.WPRecision)
            {
                m.Ch1DirectOutputMode = AxieAwgOutputDirectMode.Bits14;
                m.Ch1OutputMode = AxieAwgOutputMode.Direct;
            }
            else if (m.Trace1DWidth == AxieAwgOutputDacWidth.WSPeed)
            {
                m.Ch1DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
                m.Ch1OutputMode = AxieAwgOutputMode.Direct;
            }
            else
            {
                m.Ch1OutputMode = AxieAwgOutputMode.Interpolated;
                m.Carrier1Frequency = aw.Carrier1Frequency;
                m.CarrierScale1 = aw.CarrierScale1;
                // Maps each INTX width to the InterpolatedMode of the same factor; the two direct
                // widths were handled above, so each remaining defined width has a case.
                switch (m.Trace1DWidth)
                {
                    case AxieAwgOutputDacWidth.INTX3:
                        m.InterpolatedMode1 = InterpolatedMode.INTx3;
                        break;
                    case AxieAwgOutputDacWidth.INTX12:
                        m.InterpolatedMode1 = InterpolatedMode.INTx12;
                        break;
                    case AxieAwgOutputDacWidth.INTX24:
                        m.InterpolatedMode1 = InterpolatedMode.INTx24;
                        break;
                    case AxieAwgOutputDacWidth.INTX48:
                        m.InterpolatedMode1 = InterpolatedMode.INTx48;
                        break;
                }
            }
            m.Trace2DWidth = aw.Trace2DWidth;
            if (m.Trace2DWidth == AxieAwgOutputDacWidth.WPRecision)
            {
                m.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits14;
                m.Ch2OutputMode = AxieAwgOutputMode.Direct;
            }
            else if (m.Trace2DWidth == AxieAwgOutputDacWidth.WSPeed)
            {
                m.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
                m.Ch2OutputMode = AxieAwgOutputMode.Direct;
            }
            else
            {
                m.Ch2OutputMode = AxieAwgOutputMode.Interpolated;
                m.Carrier2Frequency = aw.Carrier2Frequency;
                m.CarrierScale2 = aw.CarrierScale2;
                switch (m.Trace2DWidth)
                {
                    case AxieAwgOutputDacWidth.INTX3:
                        m.InterpolatedMode2 = InterpolatedMode.INTx3;
                        break;
                    case AxieAwgOutputDacWidth.INTX12:
                        m.InterpolatedMode2 = InterpolatedMode.INTx12;
                        break;
                    case AxieAwgOutputDacWidth.INTX24:
                        m.InterpolatedMode2 = InterpolatedMode.INTx24;
                        break;
                    case AxieAwgOutputDacWidth.INTX48:
                        m.InterpolatedMode2 = InterpolatedMode.INTx48;
                        break;
                }
            }
            m.Output1Route = aw.Output1Route;
            m.Output2Route = aw.Output2Route;
            m.Output1Enabled = aw.Output1Enabled;
            m.Output2Enabled = aw.Output2Enabled;
            // Complement states are read as reported for any route, whereas the write path forces
            // them off unless the route is DC.
            m.Output1ComplementEnabled = aw.Output1ComplementEnabled;
            m.Output2ComplementEnabled = aw.Output2ComplementEnabled;
            // Format, amplitude and offset are queried from the subsystem of the route now set,
            // with the same :DAC, :AC and :DC prefixes the write path uses. Reading Output1Route
            // here sends another query.
            string strSetMode = (":DAC");
            switch (aw.Output1Route)
            {
                case AxieAwgOutputRoute.Direct:
                    strSetMode = ":DAC";
                    break;
                case AxieAwgOutputRoute.AC:
                    strSetMode = ":AC";
                    break;
                case AxieAwgOutputRoute.DC:
                    strSetMode = ":DC";
                    break;
            }
            string dacCood = aw.Query(strSetMode + "1:FORM?");
            // Later matches overwrite earlier ones, and the reply is upper-cased first. DNRZ
            // contains RZ, NRZ and DNRZ and ends as DNRZ; NRZ ends as NRZ; RZ stays RZ; a reply
            // containing DOUB ends as Doublet. A reply matching none leaves Dac1Format unchanged.
            if (dacCood.ToUpper().Contains("RZ"))
                m.Dac1Format = AxieAwgDacFormat.RZ;
            if (dacCood.ToUpper().Contains("NRZ"))
                m.Dac1Format = AxieAwgDacFormat.NRZ;
            if (dacCood.ToUpper().Contains("DNRZ"))
                m.Dac1Format = AxieAwgDacFormat.DNRZ;
            if (dacCood.ToUpper().Contains("DOUB"))
                m.Dac1Format = AxieAwgDacFormat.Doublet;
            // Parsed directly with invariant culture; a non-numeric reply throws FormatException
            // and stops the update with the fields above already filled.
            m.Dac1Voltage = double.Parse(aw.Query(strSetMode + "1:VOLTage:AMPLitude?"), CultureInfo.InvariantCulture);
            m.Dac1VoltageOffset = double.Parse(aw.Query(strSetMode + "1:VOLT:OFFS?"), CultureInfo.InvariantCulture);
            switch (aw.Output2Route)
            {
                case AxieAwgOutputRoute.Direct:
                    strSetMode = ":DAC";
                    break;
                case AxieAwgOutputRoute.AC:
                    strSetMode = ":AC";
                    break;
                case AxieAwgOutputRoute.DC:
                    strSetMode = ":DC";
                    break;
            }
            // Same Contains chain as channel 1, using the prefix for route 2.
            dacCood = aw.Query(strSetMode + "2:FORM?");
            if (dacCood.ToUpper().Contains("RZ"))
                m.Dac2Format = AxieAwgDacFormat.RZ;
            if (dacCood.ToUpper().Contains("NRZ"))
                m.Dac2Format = AxieAwgDacFormat.NRZ;
            if (dacCood.ToUpper().Contains("DNRZ"))
                m.Dac2Format = AxieAwgDacFormat.DNRZ;
            if (dacCood.ToUpper().Contains("DOUB"))
                m.Dac2Format = AxieAwgDacFormat.Doublet;
            m.Dac2Voltage = double.Parse(aw.Query(strSetMode + "2:VOLTage:AMPLitude?"), CultureInfo.InvariantCulture);
            m.Dac2VoltageOffset = double.Parse(aw.Query(strSetMode + "2:VOLT:OFFS?"), CultureInfo.InvariantCulture);
            m.Output1DiffOffset = aw.Output1DiffOffset;
            m.Output2DiffOffset = aw.Output2DiffOffset;
            m.Arm1ReducedNoiseFloor = aw.Arm1ReducedNoiseFloor;
            m.Arm2ReducedNoiseFloor = aw.Arm2ReducedNoiseFloor;
            m.FrequencyRaster = aw.FrequencyRaster;
            // Delays are read for both channels whatever the reduced noise floor flags say, unlike
            // the write path.
            m.ArmDelay1 = aw.ArmDelay1;
            m.ArmCoarseDelay1 = aw.ArmCoarseDelay1;
            m.ArmDelay2 = aw.ArmDelay2;
            m.ArmCoarseDelay2 = aw.ArmCoarseDelay2;
            m.Marker1SampleVoltageAmplitude = aw.Marker1SampleVoltageAmplitude;
            m.Marker2SampleVoltageAmplitude = aw.Marker2SampleVoltageAmplitude;
            m.Marker1SampleVoltageOffset = aw.Marker1SampleVoltageOffset;
            m.Marker2SampleVoltageOffset = aw.Marker2SampleVoltageOffset;
            m.Marker1SyncVoltageAmplitude = aw.Marker1SyncVoltageAmplitude;
            m.Marker2SyncVoltageAmplitude = aw.Marker2SyncVoltageAmplitude;
            m.Marker1SyncVoltageOffset = aw.Marker1SyncVoltageOffset;
            m.Marker2SyncVoltageOffset = aw.Marker2SyncVoltageOffset;
        }


        /// <summary>
        /// Bits12 maps to WSPeed and Bits14 to WPRecision. Any other value throws
        /// InvalidOperationException naming the value, which stops UpdateModelToInstrument midway
        /// for a direct-mode channel.
        /// </summary>
        public virtual AxieAwgOutputDacWidth OutputDirectModeToOutputDacWidth(AxieAwgOutputDirectMode mode)
        {
            if (mode == AxieAwgOutputDirectMode.Bits12)
                return AxieAwgOutputDacWidth.WSPeed;
            else if (mode == AxieAwgOutputDirectMode.Bits14)
                return AxieAwgOutputDacWidth.WPRecision;
            else
                throw new InvalidOperationException("Invalid M8190A Output Direct Mode value " + mode);
        }

        /// <summary>
        /// Writes raw waveform bytes as a file in the instrument's mass memory and can then play
        /// it. The 240-byte minimum matches the 60-sample message at 4 bytes per sample, which is
        /// the layout the Complex overload produces. A null or empty name or a null array is
        /// rejected before any instrument I/O.
        /// </summary>
        public virtual void Download(byte[] array, string waveformName, bool selectWaveform)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (array.Length < 240)
                throw new ArgumentOutOfRangeException("array", "The waveform must have a minimum of 60 samples");
            if (waveformName == null)
                throw new ArgumentNullException("waveformName");
            if (waveformName.Length == 0)
                throw new ArgumentOutOfRangeException("waveformName", "waveformName cannot be empty");

            string file = waveformName;
            if (!waveformName.Contains(":"))
            {
                file = string.Format(CultureInfo.InvariantCulture, @"{0}", waveformName);
            }
            // An empty path makes the catalog query and the delete act without a directory
            // argument; an existing file of the same name is removed, and the helper throws if it
            // is still listed.
            RemoveM8190AFiles(waveformName, "");
            // The file name is quoted and followed by a comma; SendBlock then adds the byte data
            // after this header.
            string downloadCmd = "MMEM:DATA \"" + file + "\",";
            SendBlock(downloadCmd, array);
            if (selectWaveform == true)
            {
                // SelectWaveform plays the file only once the model is known.
                if (!this.HardwareResource.Connected)
                    this.HardwareResource.UpdateConnection(this);
                // SelectWaveform returns false without playing for a model outside
                // ModelNumberInfo.IsAxieAwg; this overload ignores that result.
                SelectWaveform(this, file);
            }
        }


        /// <summary>
        /// Removes an existing waveform file with the same name from the M8190A before a new
        /// one is downloaded, because downloading over an existing file fails with the error
        /// "file already exist".
        /// </summary>
        private void RemoveM8190AFiles(string instFile, string instPath)
        {
            // An empty instPath queries the current directory's catalog; otherwise the quoted path
            // is added to both the catalog query and the delete command.
            string queryCmd = "MMEM:CAT?";
            string deleteCmd = ":MMEMory:DELete ";
            if (!string.IsNullOrEmpty(instPath))
            {
                queryCmd += " ";
                queryCmd += "\"" + instPath + "\"";
            }

            // The catalog is lower-cased and searched for a quote, the lower-cased name and a
            // comma, so the match ignores case. It relies on each entry starting with the quoted
            // name followed by a comma. For wave1 the search is for "wave1, which keeps wave10 and
            // mywave1 from matching.
            string filesInst = Query(queryCmd).ToLower();
            if (filesInst.Contains("\"" + instFile.ToLower() + ","))
            {
                deleteCmd = deleteCmd + "\"" + instFile + "\"";
                if (!string.IsNullOrEmpty(instPath))
                {
                    deleteCmd = deleteCmd + ",\"" + instPath + "\"";
                }
                Send(deleteCmd);
            }

            // The catalog is checked again whether or not a delete was sent, and a name still
            // listed throws, which stops the download.
            filesInst = Query(queryCmd).ToLower();
            if (filesInst.Contains("\"" + instFile.ToLower() + ","))
            {
                throw new Exception(string.Format(string.Format("The deletion of old waveform before downloading it again fails. It may due to the malfunction of M8190A. Please reboot M8190A. ", instFile)));
            }
        }



        /// <summary>
        /// Downloads waveform into the AWG and selects the waveform to be played.
        /// </summary>
        public virtual void Download(string waveformName, Complex[] waveform)
        {
            // Defaults to selecting and playing the waveform after the download.
            Download(waveformName, waveform, true);
        }

        /// <summary>
        /// Downloads waveform into the AWG and selects the waveform to be played.
        /// </summary>
        public virtual void Download(string waveformName, Complex[] waveform, bool selectWaveform)
        {
            if (waveform == null)
                throw new ArgumentNullException("waveform");
            // The samples are scaled by 1 divided by this maximum, so the waveform is normalised
            // to the largest value FindMax reports before conversion.
            double max = Instrument.FindMax(waveform);

            // Convert Complex to Int16
            byte[] array = new byte[waveform.Length << 2];

            // Each complex sample takes 4 bytes, since the shift by 2 multiplies the length by 4.
            // So 100 samples give a 400-byte array, and the byte overload's 60-sample minimum is
            // 240 bytes.
            Function.ComplexArrayToWaveform(waveform, 0, array, 0, waveform.Length, 1 / max);
            Download(array, waveformName, selectWaveform);
        }

        /// <summary>
        /// Downloads the file to instrument.
        /// </summary>
        /// <param name="pcFileName" >download file</param>
        /// <param name="instrumentFileName">file path in instrument</param>
        public virtual bool Download(string pcFileName, string instrumentFileName)
        {
            // Connects first so the model check below can read HardwareResource.ModelNumber.
            if (!this.HardwareResource.Connected)
                this.HardwareResource.UpdateConnection(this);

            // Only matching models get the file transfer. SelectWaveform is still called
            // afterwards for any model, and it returns false for the others. This method returns
            // true unless an exception is thrown.
            if (ModelNumberInfo.IsAxieAwg(this.HardwareResource.ModelNumber))
            {
                //open file
                using (FileStream inFile = File.OpenRead(pcFileName))
                {
                    //Max length of data is 150M, I/O Visa of NI9018 is not support so large array
                    byte[] iqbuffer = new byte[81920];
                    uint size = 0;//Length of current data
                    string commonHeadStr;
                    BinaryReader binaryReader = new BinaryReader(inFile);
                    bool first = true;
                    string fileName = instrumentFileName;
                    // All chunks go through this one session. WriteManyBlocksStart gets the
                    // header, the first chunk and the total file length, later chunks go through
                    // WriteManyBlocks, and WriteManyBlocksEnd is called once at the end.
                    Agilent.SS.Framework.Visa.InstrumentIOSession sgManyBlocked = CurrentSession();
                    // Deletes any existing file of that name; this overload throws only when a
                    // delete was sent and the name is still listed afterwards.
                    RemoveM8190AFiles((ScpiInstrument)this, fileName, "");
                    // Reads in 81920-byte chunks. A 200000-byte file sends 81920 bytes via Start,
                    // then 81920 via WriteManyBlocks, then 36160, a short chunk that ends the
                    // loop. A 163840-byte file ends when the position reaches the length after two
                    // full chunks.
                    while (inFile.Position != inFile.Length)
                    {
                        size = (uint)binaryReader.Read(iqbuffer, 0, 81920);
                        if (size == 0)
                        {
                            break;
                        }
                        commonHeadStr = "MMEM:DATA \"";
                        commonHeadStr += fileName + "\",";
                        if (size < 81920)
                        {
                            // A short read is copied into an array of its exact size, so stale
                            // bytes left from the previous chunk in the reused buffer are not
                            // sent. A short chunk is treated as the last one.
                            byte[] iqBuffer1 = new byte[size];
                            Buffer.BlockCopy(iqbuffer, 0, iqBuffer1, 0, iqBuffer1.Length);
                            if (first)
                            {
                                sgManyBlocked.WriteManyBlocksStart(commonHeadStr, iqBuffer1, (int)inFile.Length);
                                first = false;
                            }
                            else
                            {
                                sgManyBlocked.WriteManyBlocks(iqBuffer1);
                            }
                            break;
                        }
                        if (first)
                        {
                            sgManyBlocked.WriteManyBlocksStart(commonHeadStr, iqbuffer, (int)inFile.Length);
                            first = false;
                        }
                        else
                        {
                            sgManyBlocked.WriteManyBlocks(iqbuffer);
                        }
                    }
                    if (!first) //Only complete one time transmission job needs ending. 
                    {
                        sgManyBlocked.WriteManyBlocksEnd();
                    }
                    // Wait for download to finish.
                    sgManyBlocked.Query("*OPC?");
                    binaryReader.Close();
                }
            }
            // Also runs for an empty file, which sends no data block and no end call but still
            // waits on *OPC? first.
            SelectWaveform(this, instrumentFileName);
            return true;
        }

        /// <summary>
        /// Plays a file already in the instrument's mass memory. It aborts the selected channels,
        /// deletes their trace segments, clears status, imports the file, waits, checks errors,
        /// aborts again and starts playback, then deletes the file. Channel choice comes from the
        /// local ActiveChannel field, and the import style comes from trace 1's DAC width. A null
        /// sg or an unrecognised model returns false with no I/O.
        /// </summary>
        public virtual bool SelectWaveform(AxieAwg sg, string InstrumentFileName)
        {
            AxieAwg axieAwg = sg as AxieAwg;
            if (axieAwg != null && ModelNumberInfo.IsAxieAwg(sg.HardwareResource.ModelNumber))
            {
                // If ActiveChannel matches none of the three values, nothing is aborted or cleared
                // and, when uncoupled, nothing is started, though a direct-mode import is still
                // sent.
                bool ch1Selected = (axieAwg.ActiveChannel == AxieAwgActiveChannel.Ch1);
                bool ch2Selected = (axieAwg.ActiveChannel == AxieAwgActiveChannel.Ch2);
                bool bothSelected = (axieAwg.ActiveChannel == AxieAwgActiveChannel.Both);
                if (bothSelected)
                    axieAwg.Abort();
                else if (ch1Selected)
                    axieAwg.Abort(1);
                else if (ch2Selected)
                    axieAwg.Abort(2);

                if (ch1Selected || bothSelected)
                    axieAwg.Send(":TRACe1:DELete:ALL");
                if (ch2Selected || bothSelected)
                    axieAwg.Send(":TRACe2:DELete:ALL");

                // *CLS clears the status and error queue, so the GetErrors check after the import
                // sees only errors raised from here on.
                axieAwg.Send("*CLS");

                // get the current directory.
                string dir = axieAwg.Query(":MMEMory:CDIRectory?").Replace("\"", "");

                if (axieAwg.Trace1DWidth == AxieAwgOutputDacWidth.WPRecision || axieAwg.Trace1DWidth == AxieAwgOutputDacWidth.WSPeed)
                {
                    // SCPI //TRACe<n>:IQIMport path,Normalize | INDependent,BOTH | IONly | QONLy, ON | 
                    // OFF,<start address>
                    // Reads an I/Q data file (*.bin) into the specified trace buffer. The trace number must 
                    // be specified with the ":TRAC1:DATA" or ":TRAC2:DATA" keyword. The scale of exported I/Q 
                    // data can be normalized or independent. The respective I and Q data can also be "ONLY"
                    // exported. You can handle the path name with special characters like ".","/" and "\" by 
                    // writing it between single quotes like "'"<path>"'".For example,
                    // TRACE1:IQIMPORT  "C:/Program Files /AWG/Waveforms/Specturm_2.7GHz_BW_120MHz", 
                    // LINEAR, IONLY, LICENSED, INT, 1
                    axieAwg.Send(string.Format(":TRAC{0}:IQIM 1, \"{1}\\{2}\", LICensed, IONLY, ON, ALEN", 1, dir, InstrumentFileName));
                    // Both imports build the path the same way: the current directory with its
                    // quotes removed, a backslash, then the file name. A directory reply of
                    // C:\Wave and file wave1 give C:\Wave\wave1.
                    axieAwg.Send(string.Format(":TRAC{0}:IQIM 1, \"{1}\\{2}\", LICensed, QONLY, ON, ALEN", 2, dir, InstrumentFileName));
                }
                else
                {
                    // INTX - load one waveform per channel
                    if (ch1Selected || bothSelected)
                    {
                        // Each interpolated import is followed by its own *OPC? wait, with a
                        // timeout argument of 5000, before the next channel is loaded.
                        axieAwg.Send(string.Format(":TRAC{0}:IQIM 1, \"{1}\\{2}\", LICensed, BOTH, ON, ALEN", 1, dir, InstrumentFileName));
                        axieAwg.Query("*OPC?", 5000);
                    }
                    if (ch2Selected || bothSelected)
                    {
                        axieAwg.Send(string.Format(":TRAC{0}:IQIM 1, \"{1}\\{2}\", LICensed, BOTH, ON, ALEN", 2, dir, InstrumentFileName));
                        axieAwg.Query("*OPC?", 5000);
                    }
                }
                // A final *OPC? with a timeout argument of 400000 waits for any import still
                // running, including the direct-mode imports that had no wait of their own.
                axieAwg.Query("*OPC?", 400000);
                //Check Error
                string err = axieAwg.GetErrors();
                // Any error text that does not contain No error throws, naming the model and the
                // error, before playback starts. Whatever trace data loaded stays in place.
                if (!err.Contains("No error"))
                    throw new Exception(string.Format("Failed to play the waveform on {0}. {1}", sg.HardwareResource.ModelNumber, err));

                // Channels are aborted again after the import, using the same selection as at the
                // start.
                if (bothSelected)
                    axieAwg.Abort();
                else if (ch1Selected)
                    axieAwg.Abort(1);
                else if (ch2Selected)
                    axieAwg.Abort(2);

                string result;
                // When channels are coupled, a single :INIT:IMM1 is sent whatever the selection.
                // Otherwise each selected channel is initiated and waited on separately.
                if (axieAwg.InstrumentCoupleState)
                {
                    axieAwg.Send(":INIT:IMM1");
                    result = axieAwg.Query("*OPC?", 5000);
                }
                else
                {
                    if (ch1Selected || bothSelected)
                    {
                        axieAwg.Send(":INIT:IMM1");
                        result = axieAwg.Query("*OPC?", 5000);
                    }
                    if (ch2Selected || bothSelected)
                    {
                        axieAwg.Send(":INIT:IMM2");
                        result = axieAwg.Query("*OPC?", 5000);
                    }
                }

                // Delete the played waveform file so that another waveform can be downloaded (Needed for M8190).
                axieAwg.Send(string.Format(":MMEM:DEL \"{0}\\{1}\"", dir, InstrumentFileName));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same catalog search and delete as the single-instance overload, but sent through the
        /// given instrument. The second catalog check runs only when a delete was sent, so a
        /// missing file is not an error, and a name still listed afterwards throws.
        /// </summary>
        private void RemoveM8190AFiles(ScpiInstrument sg, string instFile, string instPath)
        {
            string queryCmd = "MMEM:CAT?";
            string deleteCmd = ":MMEMory:DELete ";
            if (!string.IsNullOrEmpty(instPath))
            {
                queryCmd += " ";
                queryCmd += "\"" + instPath + "\"";
            }

            string filesInst = sg.Query(queryCmd).ToLower();
            if (filesInst.Contains("\"" + instFile.ToLower() + ","))
            {
                deleteCmd = deleteCmd + "\"" + instFile + "\"";
                if (!string.IsNullOrEmpty(instPath))
                {
                    deleteCmd = deleteCmd + ",\"" + instPath + "\"";
                }
                sg.Send(deleteCmd);
                filesInst = sg.Query(queryCmd).ToLower();
                if (filesInst.Contains("\"" + instFile.ToLower() + ","))
                {
                    throw new Exception(string.Format("Fails to delete the existing waveform {0}. Please change the waveform name and download it again.", instFile));
                }
            }
        }

        /// <summary>
        /// Prepares for a download. It connects if needed and records the result in m_connected,
        /// aborts both channels, sets both function modes to arb, deletes all trace segments, and
        /// then sends *rst. It returns the recorded connection state. The commands go through sg
        /// cast to AxieAwg, so an sg of another type makes the first Send throw
        /// NullReferenceException.
        /// </summary>
        public virtual bool PreCheckBeforeDownload(ScpiInstrument sg)
        {
            AxieAwg axieAwg = sg as AxieAwg;

            if (!this.HardwareResource.Connected)
            {
                this.HardwareResource.UpdateConnection(this);
                // Stores whatever connection state UpdateConnection leaves; the else branch
                // records true without checking again.
                m_connected = this.HardwareResource.Connected;
            }
            else
                m_connected = true;

            axieAwg.Send(":ABORT1");
            axieAwg.Send(":ABORT2");

            axieAwg.Send(":func1:mode arb");
            axieAwg.Send(":func2:mode arb");

            //// Clean-up all waveforms.
            axieAwg.Send(":TRACE1:DEL:ALL");
            axieAwg.Send(":TRACE2:DEL:ALL");
            axieAwg.Send(":TRACE2:DEL:ALL");

            //// Reset the instrument prior to changing instrument settings
            axieAwg.Send("*rst");

            //// check if instrument is interpolation ON or OFF support
            bool isX12 = HardwareResource.Options.Contains("12G");
            bool isIntOff = HardwareResource.Options.Contains("14B");
            bool isDUC = HardwareResource.Options.Contains("DUC");

            return m_connected;
        }

        /// <summary>
        /// Last connection state recorded by PreCheckBeforeDownload and returned by it; no other
        /// member of this class reads it.
        /// </summary>
        private bool m_connected = false;

        /// <summary>
        /// Backing field of ActiveChannel, holding the channel choice only on the client side.
        /// </summary>
        private AxieAwgActiveChannel m_activeChannel;
    }

}
