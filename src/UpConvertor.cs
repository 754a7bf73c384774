/*
 * Drives a signal generator over SCPI by exposing its settings as properties: each getter sends a
 * query and each setter sends a command, through the Query, QueryNumber, Send and SendNumber
 * members inherited from ScpiInstrument. The properties keep no values of their own, so every read
 * is a fresh round trip to the instrument. The model reported by GetModel is mapped by
 * GetInstrumentType, and Frequency and IQCorrectionOptimizedPath use that model to choose a
 * command variant. UpdateModelToInstrument writes a PsgUpConvertorSettings object to the
 * instrument in a fixed order and switches the RF output last. DoPowerSearch then runs a one-shot
 * ALC power search when ALC is off, and the two calibration methods start internal I/Q
 * calibrations.
 */
#region Using directive

using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

#endregion

namespace Agilent.SS.Framework
{
    [Obfuscation(Exclude = true)]
    public class UpConvertor : ScpiInstrument
    {
        const string categoryAlc = "4. ALC";

        #region .ctor

        /// <summary>
        /// The constructors only forward the connection description to ScpiInstrument: an address
        /// string, a hardware resource, a GPIB board and address pair, or an open I/O session. No
        /// extra setup happens here.
        /// </summary>
        public UpConvertor(string address)
            : base(address)
        {
        }

        public UpConvertor(HardwareResource resource)
            : base(resource)
        {
        }

        public UpConvertor(int gpibBoardNumber, int gpibAddress)
            : base(gpibBoardNumber, gpibAddress)
        {
        }

        public UpConvertor(Visa.InstrumentIOSession session)
            : base(session)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The getter asks the instrument for its model through GetModel on every access and maps
        /// the reply with GetInstrumentType. Frequency and IQCorrectionOptimizedPath read this
        /// property on each get and set.
        /// </summary>
        [DefaultValue(InstrumentModelNumber.E8267D)]
        public virtual InstrumentModelNumber InstrumentModelNumber
        {
            get
            {
                string model = GetModel();
                return GetInstrumentType(model);
            }
            set
            {
            }
        }

        /// <summary>
        /// Maps a model string to the enum in three stages: exact string matches, then ordinal
        /// prefix matches, then Enum.Parse by name. The order matters because the explicit tests
        /// run first, and some of them map two different strings to one enum value. Only strings
        /// that clear none of the stages end as NA.
        /// </summary>
        public static InstrumentModelNumber GetInstrumentType(string model)
        {
            // A null or empty model returns NA before any comparison, so the StartsWith calls
            // below never see null.
            if (string.IsNullOrEmpty(model))
                return InstrumentModelNumber.NA;
            if (model == "N5162A" || model == "N5182A")
                return InstrumentModelNumber.N5182A;
            if (model == "N5182B" || model == "N5172B")
                return InstrumentModelNumber.N5182B;
            if (model == "E4438C")
                return InstrumentModelNumber.E4438C;
            if (model == "E8267D")
                return InstrumentModelNumber.E8267D;
            // Prefix tests let a reported model that has any suffix after these five characters
            // map to the same enum value.
            if (model.StartsWith("E6607", StringComparison.Ordinal))
                return InstrumentModelNumber.E6607A;
            if (model.StartsWith("N5106", StringComparison.Ordinal))
                return InstrumentModelNumber.N5106A;
            if (model == "M9381A")
                return InstrumentModelNumber.M9381A;
            if (model == "M8190A")
                return InstrumentModelNumber.M8190A;
            // NA stays the result when Enum.Parse throws ArgumentException. Parsing is
            // case-sensitive here, so a lower-case spelling of a listed model ends as NA. A purely
            // numeric string is accepted by Enum.Parse and becomes that numeric enum value.
            InstrumentModelNumber returnValue = InstrumentModelNumber.NA;
            try
            {
                returnValue = (InstrumentModelNumber)Enum.Parse(typeof(InstrumentModelNumber), model, false);
            }
            catch (ArgumentException)
            {
            }
            return returnValue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when settings is non-null and its stored model number equals the one
        /// enum value tested below. The result depends only on that stored value; nothing is
        /// queried from the instrument.
        /// </summary>
        public virtual bool IsMatch(PsgUpConvertorSettings model, Instrument scpi)
        {
            PsgUpConvertorSettings settings = model;
            if (settings == null)
                return false;

            if (settings.InstrumentModelNumber == InstrumentModelNumber.E8267D)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the RF output off before modulation, using two separate commands. Frequency, power
        /// and ALC settings are left as they are.
        /// </summary>
        public virtual void Abort()
        {
            RFOutputEnabled = false;
            ModulationEnabled = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The instrument's numeric reply must be exactly 1.0 to read as true; any other number
        /// reads as false. The setter sends 1 or 0.
        /// </summary>
        [DefaultValue(true)]
        public virtual bool ModulationEnabled
        {
            get
            {
                bool returnValue = QueryNumber(":OUTPut:MODulation[:STATe]?") == 1.0;
                return returnValue;
            }
            set
            {
                SendNumber(":OUTPut:MODulation[:STATe]", value ? 1 : 0);
            }
        }

        /// <summary>
        /// One model takes its frequency through the CENTer sub-command and every other model takes
        /// the plain FREQuency command. Each get and set therefore first reads the model through
        /// InstrumentModelNumber.
        /// </summary>
        [DefaultValue(6e9)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double Frequency
        {
            get
            {
                double returnValue = 0.0;
                if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
                    returnValue = QueryNumber(":SOURce:FREQuency:CENTer?");
                else
                    returnValue = QueryNumber(":SOURce:FREQuency?");
                return returnValue;
            }
            set
            {
                if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
                    SendNumber(":SOURce:FREQuency:CENTer", value);
                else
                    SendNumber(":SOURce:FREQuency", value);
            }
        }

        /// <summary>
        /// The power value is passed through unchanged in both directions. No range check or unit
        /// conversion happens here.
        /// </summary>
        [DefaultValue(-30.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double Amplitude
        {
            get
            {
                double returnValue = QueryNumber(":SOURce:POWer?");
                return returnValue;
            }
            set
            {
                SendNumber(":SOURce:POWer", value);
            }
        }

        /// <summary>
        /// Uses the short form of the output command. As with the other boolean properties, only a
        /// reply of exactly 1.0 reads as enabled.
        /// </summary>
        [DefaultValue(true)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual bool RFOutputEnabled
        {
            get
            {
                bool returnValue = QueryNumber(":OUTP?") == 1.0;
                return returnValue;
            }
            set
            {
                SendNumber(":OUTP", value ? 1 : 0);
            }
        }

        /// <summary>
        /// For models where Instrument.IsEsgPsg is true, nothing is sent: the getter always reports
        /// RFOutput and the setter does nothing. For other models the reply is upper-cased with the
        /// invariant culture and mapped, and an unrecognised reply falls back to RFOutput.
        /// </summary>
        [DefaultValue(IQCorrectionOptimizedPath.RFOutput)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual IQCorrectionOptimizedPath IQCorrectionOptimizedPath
        {
            get
            {
                if (!Instrument.IsEsgPsg(InstrumentModelNumber))
                {
                    string returnValue = Query("SOUR:DM:CORR:OPT?");
                    switch (returnValue.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "RFO":
                            return IQCorrectionOptimizedPath.RFOutput;
                        case "EXT":
                            return IQCorrectionOptimizedPath.ExternalIQOutput;
                        default:
                            return IQCorrectionOptimizedPath.RFOutput;
                    }
                }
                else
                    return IQCorrectionOptimizedPath.RFOutput;
            }
            set
            {
                if (!Instrument.IsEsgPsg(InstrumentModelNumber))
                {
                    string v = "RF";
                    // ExternalIQOutput is sent as "EXT" and every other value as "RFO". For
                    // example, RFOutput produces the command "SOUR:DM:CORR:OPT RFO".
                    switch (value)
                    {
                        case IQCorrectionOptimizedPath.ExternalIQOutput:
                            v = "EXT";
                            break;
                        case IQCorrectionOptimizedPath.RFOutput:
                        default:
                            v = "RFO";
                            break;
                    }

                    string cmd = "SOUR:DM:CORR:OPT " + v;
                    Send(cmd);
                }
            }
        }

        #region ALC
        /// <summary>
        /// The getter compares a numeric reply with 1.0, while the setter sends the words ON or
        /// OFF.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [DefaultValue(true)]
        public virtual bool AlcEnabled
        {
            get
            {
                double alcState = QueryNumber(":SOUR:POWer:ALC:STATe?");
                return alcState == 1.0;
            }

            set
            {
                Send(":SOUR:POWer:ALC:STATe " + (value ? "ON" : "OFF"));
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [DefaultValue(AlcBandwidth.BwAuto)]
        public virtual AlcBandwidth AlcBandwidth
        {
            // The auto flag is checked first, and the numeric bandwidth is read only when auto is
            // off. A literal "AUTO" reply to the second query still maps to BwAuto.
            get
            {
                // AUTO
                double autostate = QueryNumber(":SOUR:POWer:ALC:BWIDth:AUTO?");
                if (autostate == 1.0)
                {
                    return AlcBandwidth.BwAuto;
                }
                else
                {
                    // 100, 200, 1K, 2K, 10K, 20K, 100K
                    string model = Query(":SOUR:POWer:ALC:BWIDth?");
                    if (model == "AUTO")
                        return AlcBandwidth.BwAuto;

                    // The reply is parsed as an invariant-culture integer, so "1000" gives Bw1kHz.
                    // An integer outside the seven listed values gives BwAuto. A reply that is not
                    // a plain integer string makes int.Parse throw FormatException, and that
                    // exception reaches the caller.
                    switch (int.Parse(model, CultureInfo.InvariantCulture))
                    {
                        case 100:
                            return AlcBandwidth.Bw100Hz;
                        case 1000:
                            return AlcBandwidth.Bw1kHz;
                        case 10000:
                            return AlcBandwidth.Bw10kHz;
                        case 100000:
                            return AlcBandwidth.Bw100kHz;
                        case 200:
                            return AlcBandwidth.Bw200Hz;
                        case 2000:
                            return AlcBandwidth.Bw2kHz;
                        case 20000:
                            return AlcBandwidth.Bw20kHz;
                    }
                    return AlcBandwidth.BwAuto;
                }
            }

            set
            {
                // BwAuto sends a single command. Any other value first turns auto off and then
                // writes the bandwidth in hertz. For example, Bw2kHz sends "AUTO OFF" followed by
                // ":SOUR:POWer:ALC:BWIDth 2000".
                if (value == AlcBandwidth.BwAuto)
                {
                    Send(":SOUR:POWer:ALC:BWIDth:AUTO ON");
                }
                else
                {
                    Send(":SOUR:POWer:ALC:BWIDth:AUTO OFF");
                    int v = 0;
                    switch (value)
                    {
                        case AlcBandwidth.Bw100Hz:
                            v = 100;
                            break;
                        case AlcBandwidth.Bw1kHz:
                            v = 1000;
                            break;
                        case AlcBandwidth.Bw10kHz:
                            v = 10000;
                            break;
                        case AlcBandwidth.Bw100kHz:
                            v = 100000;
                            break;
                        case AlcBandwidth.Bw200Hz:
                            v = 200;
                            break;
                        case AlcBandwidth.Bw2kHz:
                            v = 2000;
                            break;
                        case AlcBandwidth.Bw20kHz:
                            v = 20000;
                            break;
                        default:
                            v = 0;
                            break;
                    }

                    // A value with no mapping leaves v at 0. In that case auto is already off and
                    // no bandwidth command follows.
                    if (v > 0)
                        Send(":SOUR:POWer:ALC:BWIDth " + v);
                }
            }
        }

        [DefaultValue(PowerSearchReference.Fixed)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual PowerSearchReference PowerSearchReference
        {
            // Both the short and the long reply forms are accepted, compared case-sensitively. Any
            // other reply is read as Fixed.
            get
            {
                string value = Query(":SOUR:POWer:ALC:SEARch:REFerence?");
                switch (value)
                {
                    case "RMS":
                        return PowerSearchReference.Rms;
                    case "FIX":
                    case "FIXed":
                        return PowerSearchReference.Fixed;
                    case "MAN":
                    case "MANual":
                        return PowerSearchReference.Manual;
                    case "MOD":
                    case "MODulated":
                        return PowerSearchReference.Modulated;
                    default:
                        return PowerSearchReference.Fixed;
                }
            }

            set
            {
                string v;

                // Always writes the short form, and unknown enum values are written as "FIX".
                // Every write therefore reads back through one of the cases in the getter.
                switch (value)
                {
                    case PowerSearchReference.Rms:
                        v = "RMS";
                        break;
                    case PowerSearchReference.Fixed:
                        v = "FIX";
                        break;
                    case PowerSearchReference.Manual:
                        v = "MAN";
                        break;
                    case PowerSearchReference.Modulated:
                        v = "MOD";
                        break;
                    default:
                        v = "FIX";
                        break;
                }

                Send(":SOUR:POWer:ALC:SEARch:REFerence " + v);
            }
        }

        [DefaultValue(RFDuringPowerSearch.Normal)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual RFDuringPowerSearch RFDuringPowerSearch
        {
            get
            {
                // Only a reply of exactly "1" reads as Minimum; any other reply reads as Normal.
                // The setter turns protection ON for Minimum and OFF for every other value.
                string model = Query(":SOUR:POWer:PROT?");
                return model == "1" ? RFDuringPowerSearch.Minimum : RFDuringPowerSearch.Normal;
            }

            set
            {
                Send(":SOUR:POWer:PROT " + (value == RFDuringPowerSearch.Minimum ? "ON" : "OFF"));
            }
        }

        [DefaultValue(false)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual bool IQAdjustmentsEnabled
        {
            // This is the I/Q adjustment state of the standard modulator. UpdateModelToInstrument
            // turns it off before it configures the wideband path.
            get
            {
                bool returnValue = QueryNumber(":SOUR:DM:IQAD:STAT?") == 1;
                return returnValue;
            }
            set
            {
                SendNumber(":SOUR:DM:IQAD:STAT", value ? 1 : 0);
            }
        }

        [DefaultValue(true)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual bool WideIQEnable
        {
            get
            {
                // This property and the wideband properties after it all sit under the WDM
                // subsystem and pass their values through unchanged.
                bool returnValue = QueryNumber(":SOUR:WDM:STAT?") == 1;
                return returnValue;
            }
            set
            {
                SendNumber(":SOUR:WDM:STAT", value ? 1 : 0);
            }
        }

        [DefaultValue(false)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual bool WidedIQAdjustmentsEnabled
        {
            get
            {
                bool returnValue = QueryNumber(":SOUR:WDM:IQAD:STAT?") == 1;
                return returnValue;
            }
            set
            {
                SendNumber(":SOUR:WDM:IQAD:STAT", value ? 1 : 0);
            }
        }

        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double WideIOffset
        {
            get
            {
                return QueryNumber("SOUR:WDM:IQAD:IOFFset?");
            }
            set
            {
                SendNumber("SOUR:WDM:IQAD:IOFFset", value);
            }
        }

        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double WideQOffset
        {
            get
            {
                return QueryNumber("SOUR:WDM:IQAD:QOFFset?");
            }
            set
            {
                SendNumber("SOUR:WDM:IQAD:QOFFset", value);
            }
        }

        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double WideQuadratureAngleAdjustment
        {
            get
            {
                return QueryNumber("SOUR:WDM:IQAD:QSK?");
            }
            set
            {
                SendNumber("SOUR:WDM:IQAD:QSK", value);
            }
        }

        [DefaultValue(false)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual bool MixerLevelAdjustEnabled
        {
            get
            {
                bool returnValue = QueryNumber(":SOUR:WDM:MADJ:STAT?") == 1;
                return returnValue;
            }
            set
            {
                // The setter's command has no leading colon while the query does; both address the
                // same MADJ node.
                SendNumber("SOUR:WDM:MADJ:STAT", value ? 1 : 0);
            }
        }

        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double MixerLevel
        {
            get
            {
                return QueryNumber(":SOUR:WDM:MADJ?");
            }
            set
            {
                SendNumber("SOUR:WDM:MADJ", value);
            }
        }

        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double IQInputBandwidth
        {
            get
            {
                return QueryNumber(":SOUR:WDM:INP:BWID?");
            }
            set
            {
                SendNumber("SOUR:WDM:INP:BWID", value);
            }
        }

        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double IQInputIFFrequency
        {
            get
            {
                return QueryNumber(":SOUR:WDM:INP:IFFR?");
            }
            set
            {
                SendNumber("SOUR:WDM:INP:IFFR", value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual PowerSearchMode PowerSearchMode
        {
            // Replies that start with "AUTO" or "1" mean Auto. A reply starting with "0" leads to
            // a second query of the span flag, which separates Span from Manual. Any other reply
            // also reads as Auto.
            get
            {
                string returnValue = Query(":POWer:ALC:SEARch?");
                if (returnValue.StartsWith("AUTO") || returnValue.StartsWith("1"))
                {
                    return PowerSearchMode.Auto;
                }
                else if (returnValue.StartsWith("0"))
                {
                    string spanvalue = Query(":POWer:ALC:SEARch:SPAN?");
                    if (spanvalue != null && spanvalue.StartsWith("1"))
                        return PowerSearchMode.Span;
                    return PowerSearchMode.Manual;
                }
                return PowerSearchMode.Auto;
            }
            set
            {
                // Auto and Manual set the search state to 1 or 0. Span only sends the span flag
                // and does not change the search state itself.
                if (value == PowerSearchMode.Auto)
                {
                    Send(":POWer:ALC:SEARch 1");
                }
                else if (value == PowerSearchMode.Manual)
                {
                    Send(":POWer:ALC:SEARch 0");
                }
                else if (value == PowerSearchMode.Span)
                {
                    Send(":POWer:ALC:SEARch:SPAN 1");
                }
            }
        }

        /// <summary>
        /// This is the reference level used when the power-search reference is Manual.
        /// DoPowerSearch also writes it for the Fixed and Rms references.
        /// </summary>
        [DefaultValue(0.0)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual double PowerSearchManualLevel
        {
            get
            {
                return QueryNumber(":SOUR:POW:ALC:SEAR:REF:LEV?");
            }
            set
            {
                SendNumber(":SOUR:POW:ALC:SEAR:REF:LEV", value);
            }
        }
        #endregion

        /// <summary>
        /// Writes a settings object to the instrument, connecting first if needed. It returns
        /// without sending anything when settings is null. Frequency, amplitude and modulation-on
        /// are written first, and the path-specific setup follows. The ALC or power-search settings
        /// come next, and the RF output state is written last.
        /// </summary>
        public virtual void UpdateModelToInstrument(PsgUpConvertorSettings model)
        {
            PsgUpConvertorSettings settings = model;
            if (settings == null)
                return;

            if (!this.HardwareResource.Connected)
                this.HardwareResource.UpdateConnection(this);
            UpConvertor psgObj = this;
            if (settings.WidedIQAdjustmentsEnabled)
            {
                psgObj.WideIOffset = settings.WideIOffset;
                psgObj.WideQOffset = settings.WideQOffset;
                psgObj.WideQuadratureAngleAdjustment = settings.WideQuadratureAngleAdjustment;
            }
            psgObj.Frequency = settings.Frequency;
            psgObj.Amplitude = settings.Amplitude;
            psgObj.ModulationEnabled = true;

            // Only the wideband I/Q path needs extra setup here; for any other path this block
            // sends nothing.
            if (settings.IQPath == IQPath.Wide)
            {
                // Turns the standard digital modulation state off first. Pulse modulation and ARB
                // playback are then turned off only when the option list reports them, so no
                // command is sent for hardware that is absent.
                SendNumber(":SOUR:DM:STAT", 0.0);
                // Check the pulse modulator
                if (GetOptions().Contains("UNU") || GetOptions().Contains("UNW"))
                    Send(":SOURce:PULM:STATe OFF");

                // Check the frequency option present ?
                if (GetOptions().Contains("602"))
                    Send(":SOURce:RADio:ARB:STATe OFF");

                psgObj.IQAdjustmentsEnabled = false;

                if (settings.WidedIQAdjustmentsEnabled)
                {
                    psgObj.WideIOffset = settings.WideIOffset;
                    psgObj.WideQOffset = settings.WideQOffset;
                    psgObj.WideQuadratureAngleAdjustment = settings.WideQuadratureAngleAdjustment;
                }

                // The wideband adjustment state is written after the offsets, so the values are
                // already in place when the adjustments are switched on.
                psgObj.WidedIQAdjustmentsEnabled = settings.WidedIQAdjustmentsEnabled;

                psgObj.WideIQEnable = settings.WideIQEnable;
                psgObj.MixerLevelAdjustEnabled = settings.MixerLevelAdjustEnabled;
                psgObj.MixerLevel = settings.MixerLevel;
                psgObj.IQInputBandwidth = settings.IQInputBandwidth;
                psgObj.IQInputIFFrequency = settings.IQInputIFFrequency;
            }
            else
            {
            }

            // Clears RF blanking from ARB markers whenever the option list contains "602",
            // whichever I/Q path is in use.
            if (GetOptions().Contains("602"))
                psgObj.Send(":SOURce:RADio:ARB:MARKer:RFBLank OFF");

            psgObj.AlcEnabled = settings.AlcEnabled;

            // With ALC on, only the loop bandwidth is written. With ALC off, the power-search
            // mode, reference and level are written instead.
            if (settings.AlcEnabled)
            {
                psgObj.AlcBandwidth = settings.AlcBandwidth;
            }
            else
            {
                psgObj.PowerSearchMode = settings.PowerSearchMode;
                // An Rms reference is written as Manual, because its level is only known later.
                // DoPowerSearch computes that level and writes it.
                if (settings.PowerSearchReference == PowerSearchReference.Rms)
                {
                    psgObj.PowerSearchReference = PowerSearchReference.Manual;
                }
                else
                {
                    psgObj.PowerSearchReference = settings.PowerSearchReference;
                }

                // The level is written only for a Manual reference: a level of 0 or below is
                // replaced by 0.35, and an Rms reference writes no level here.
                if (settings.PowerSearchReference == PowerSearchReference.Manual)
                {
                    if (settings.PowerSearchManualLevel > 0.0)
                        psgObj.PowerSearchManualLevel = settings.PowerSearchManualLevel;
                    else
                        psgObj.PowerSearchManualLevel = 0.35;
                }
            }

            // The RF-during-search setting is written whether ALC is on or off.
            psgObj.RFDuringPowerSearch = settings.RFDuringPowerSearch;

            // *WAI makes the instrument finish every pending command before it acts on later ones.
            // Because of that, the RF output state below takes effect only after all the settings
            // above.
            psgObj.Send("*WAI;*IDN?");
            psgObj.RFOutputEnabled = settings.RFOutputEnabled;
        }

        /// <summary>
        /// Runs one power search and returns silently when settings is null, the address is empty,
        /// or ALC is enabled. The reference level is the product of rms and awgVutputVoltage, so
        /// rms 0.5 and awgVutputVoltage 0.7 give 0.35.
        /// </summary>
        public virtual void DoPowerSearch(PsgUpConvertorSettings model, double rms, double awgVutputVoltage)
        {
            PsgUpConvertorSettings settings = model;
            if (settings == null)
                return;

            if (!String.IsNullOrEmpty(this.Address))
            {
                double powerRms = rms * awgVutputVoltage;
                if (settings.AlcEnabled)
                    return;

                // ALC is turned off again before the search, even though UpdateModelToInstrument
                // already applied the ALC state from the same settings.
                Send(":SOURce:POWer:Alc OFF");

                // The stored manual level is replaced only for the Rms reference. A Modulated
                // reference leaves the level on the instrument untouched, because the condition
                // below skips the write.
                double manualValue = settings.PowerSearchManualLevel;
                if (settings.PowerSearchReference == PowerSearchReference.Rms)
                {
                    manualValue = powerRms;
                }

                // The reference level is written for Fixed, Manual and Rms; for Rms it is the
                // computed powerRms.
                if (settings.PowerSearchReference == PowerSearchReference.Fixed
                    || settings.PowerSearchReference == PowerSearchReference.Manual
                    || settings.PowerSearchReference == PowerSearchReference.Rms)
                {
                    PowerSearchManualLevel = manualValue;
                }

                // The *OPC? query before the search lets the level write finish first. The *OPC?
                // query after it blocks until the one-shot search has completed, so callers can
                // rely on the new power once the method returns.
                Query("*OPC?");
                Send(":SOUR:POWer:ALC:SEARch ONCE");
                Query("*OPC?");
            }
        }
        #endregion

        /// <summary>
        /// Requires a non-empty address and refreshes the connection. It sends a DC I/Q calibration
        /// only when ModelNumberInfo.IsSG accepts the model. Passing true for wb inserts "WB",
        /// giving ":CAL:WBIQ:DC"; false gives ":CAL:IQ:DC". The wait uses the two-argument Query
        /// overload with 40000.
        /// </summary>
        public virtual void ExecuteDCCalibration(bool wb)
        {
            if (!String.IsNullOrEmpty(this.Address))
            {
                this.HardwareResource.UpdateConnection(this);
                if (ModelNumberInfo.IsSG(this.HardwareResource.ModelNumber))
                {
                    Send(String.Format(":CAL:{0}IQ:DC", wb ? "WB" : ""));
                    Query("*OPC?", 40000);
                }
            }
        }

        /// <summary>
        /// Follows the same checks as ExecuteDCCalibration but starts the full I/Q calibration,
        /// which is ":CAL:WBIQ:FULL" or ":CAL:IQ:FULL". It then waits on *OPC? through the
        /// one-argument Query.
        /// </summary>
        public virtual void ExecuteFullCalibration(bool wb)
        {
            if (!String.IsNullOrEmpty(this.Address))
            {
                this.HardwareResource.UpdateConnection(this);
                if (ModelNumberInfo.IsSG(this.HardwareResource.ModelNumber))
                {
                    Send(String.Format(":CAL:{0}IQ:FULL", wb ? "WB" : ""));
                    Query("*OPC?");
                }
            }
        }
    }
}
