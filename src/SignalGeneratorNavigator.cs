/*
 * Holds a signal generator's settings as a flat set of properties arranged for a property grid.
 * Each getter returns a private field and each setter writes it back. The numbered category
 * constants group the properties into eight sections, and System.ComponentModel attributes give
 * each one a category, display name, default and converter. No setter talks to an instrument or
 * raises a change notification. The only setter that alters its input is NoiseBandFactor, which
 * clamps it to the range 1.0 to 2.0. Field initializers supply the starting values, and the
 * constructors only pass their address arguments on to the base class.
 */
using System;
using System.ComponentModel;
using Agilent.SS.Framework;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Subclass of SignalGenerator in which nearly every public setting overrides a base member.
    /// AlcLoopBandwidth and the internal InstrumentOptions are declared here without override, so
    /// code that holds this object through a SignalGenerator reference cannot reach them.
    /// </summary>
    public class SignalGeneratorNavigator : SignalGenerator
    {
        /// <summary>
        /// Category names carry a numeric prefix because a property grid sorts categories
        /// alphabetically, and the prefixes keep the sections in 1-to-8 order. Renaming one without
        /// keeping its number moves that section elsewhere in the grid.
        /// </summary>
        const string categoryConfig = "1. Configuration";
        const string categoryBasic = "2. Basic";
        const string categoryIQ = "3. I/Q";
        const string categoryAlc = "4. ALC";
        const string categoryArb = "5. Dual ARB";
        const string categoryMarker = "6. Dual ARB Marker Utilities";
        const string categoryTrig = "7. Dual ARB Trigger";
        const string categoryNoise = "8. Real-time Noise Setup";

        /// <summary>
        /// Created eagerly, so the InstrumentOptions getter returns this instance until a caller
        /// assigns a different one through the internal setter.
        /// </summary>
        private InstrumentOptions instrumentOptions = new InstrumentOptions();
        /// <summary>
        /// Field initializers, not the DefaultValue attributes, set the starting values. A
        /// DefaultValue attribute only tells a property grid which value counts as default for
        /// display and reset. Fields with no initializer, like this one, start at zero, false or
        /// the enum member numbered zero.
        /// </summary>
        private InstrumentModelNumber instrumentModelNumber;
        /// <summary>
        /// 6e9 is repeated in DefaultValue on Frequency, as are amplitude -30.00, sampleClock
        /// 100e6, runtimeScaling 70.0, iqModulationAttenuation 6.0, referenceFrequency 10e6,
        /// externalDelayTime 0.001 and the three noise values of 1.0. If one copy changes without
        /// the other, a fresh object shows that property as modified.
        /// </summary>
        private double frequency = 6e9;
        private double amplitude = -30.00;
        /// <summary>
        /// Kept as text rather than a number, so the accessors store and return whatever string
        /// they are given without parsing. The DBmConverter attached to the property handles
        /// display and editing.
        /// </summary>
        private string relativeAmplitude = "0";
        private string basebandChannelAssignment = "1";
        /// <summary>
        /// Starts enabled, matching DefaultValue(true) on RFOutputEnabled. alcEnabled below also
        /// starts true.
        /// </summary>
        private bool rfOutputEnabled = true;
        private bool iqAdjustmentsEnabled;
        private double iOffset;
        private double qOffset;
        private double iqGainBalance;
        private double quadratureAngleAdjustment;
        private IQTimingSkewPath iqTimingSkewPath;
        private IQCorrectionOptimizedPath iqCorrectionOptimizedPath;
        private double iqSkew;
        private double iqDelay;
        private bool alcEnabled = true;
        private AlcLoopBandwidth alcLoopBandwidth;
        /// <summary>
        /// The namespace is spelled out so that the name reads as the enum type, not as the
        /// PowerSearchReference property declared in this same class.
        /// </summary>
        private PowerSearchReference powerSearchReference = Agilent.SS.Framework.PowerSearchReference.Fixed;
        private RFDuringPowerSearch rfDuringPowerSearch;
        private double sampleClock = 100e6;
        private VcoClock vcoClock;
        /// <summary>
        /// The starting value 70.0 is shown through PercentConverter on RuntimeScaling. The field
        /// stores the converted double and never rescales it.
        /// </summary>
        private double runtimeScaling = 70.0;
        private IQModFilter iqModFilter;
        private IQOutputFilter iqOutputFilter;
        private IQModulationAttenuationMode iqModulationAttenuationMode;
        /// <summary>
        /// Starting modulation attenuation. It is stored separately from
        /// iqModulationAttenuationMode, and nothing here links the two.
        /// </summary>
        private double iqModulationAttenuation = 6.0;
        private bool highCrestEnabled;
        /// <summary>
        /// Needs no namespace prefix because no member of this class is named Reference; the
        /// property that uses it is ArbReference.
        /// </summary>
        private Reference arbReference = Reference.Internal;
        private double referenceFrequency = 10e6;
        /// <summary>
        /// The three routing settings share the MarkerRouting enum, so only the field name records
        /// which function a marker is routed to: pulse or RF blanking, ALC hold, or alternate
        /// amplitude.
        /// </summary>
        private MarkerRouting markerRoutingPulse;
        private MarkerRouting markerRoutingAlcHold;
        private MarkerRouting markerRoutingAlternateAmplitude;
        /// <summary>
        /// The four marker polarities are separate fields with no array behind them, so each has
        /// its own property and setting one never touches another.
        /// </summary>
        private Polarity marker1Polarity;
        private Polarity marker2Polarity;
        private Polarity marker3Polarity;
        private Polarity marker4Polarity;
        private TriggerType triggerType;
        private TriggerSource triggerSource;
        private ExternalSource externalSource;
        /// <summary>
        /// Unlike the four marker polarities, the external trigger polarity is given an explicit
        /// starting value, Polarity.Negative, which matches its property's DefaultValue.
        /// </summary>
        private Polarity externalSourcePolarity = Polarity.Negative;
        private bool externalDelayEnabled;
        private double externalDelayTime = 0.001;
        private Continuous continuous;
        /// <summary>
        /// Qualified for the same reason as powerSearchReference: SingleTrigger is also the name of
        /// a property in this class. gated below is qualified the same way.
        /// </summary>
        private SingleTrigger singleTrigger = Agilent.SS.Framework.SingleTrigger.BufferedTrigger;
        private SegmentAdvance segmentAdvance;
        private Gated gated = Agilent.SS.Framework.Gated.ActiveHigh;
        /// <summary>
        /// Backs the RealtimeAwgnEnabled property. The field and property names differ, so search
        /// for both when tracing this setting.
        /// </summary>
        private bool realtimeNoiseEnabled;
        private double carrierToNoiseRatio;
        private double carrierBandwidth = 1.0;
        /// <summary>
        /// Kept within 1.0 to 2.0 by the NoiseBandFactor setter. This initializer sits at the lower
        /// bound and bypasses the setter.
        /// </summary>
        private double noiseBandFactor = 1.0;
        private double noiseBandwidth = 1.0;

        /// <summary>
        /// Chains to the address constructor with string.Empty, so all three constructors end in a
        /// base-class constructor and none sets fields here. C# runs these field initializers
        /// before the base constructor, so a virtual property read during base construction already
        /// sees the starting values.
        /// </summary>
        public SignalGeneratorNavigator()
            : this(string.Empty)
        { }

        #region Constructors and Destructor
        /// <summary>
        /// Creates a SignalGeneratorNavigator object communicating with an instrument
        /// at the location identified by the given address.  Communication with the
        /// instrument is not initiated during construction, but must be initiated
        /// explicitly either by setting Online to True or by calling the Connect()
        /// method.
        /// </summary>
        /// <param name="address">The VISA resource string.  eg."TCPIP0::10.1.1.2::inst0::INSTR"</param>
        public SignalGeneratorNavigator(string address)
            : base(address)
        { }

        /// <summary>
        /// Creates a SignalGeneratorNavigator object communicating with an instrument
        /// at the location identified by the given address.  Communication with the instrument
        /// is initiated during construction.  If Online is set to false, Dispose() will be called
        /// prior to return from the constructor.  If Online is set to true, communication with the
        /// instrument is initiated and the corresponding logical device is created prior to return.
        /// </summary>
        /// <param name="gpibBoardNumber">GPIB board number</param>
        /// <param name="gpibAddress">GPIB address of the instrument</param>
        public SignalGeneratorNavigator(int gpibBoardNumber, int gpibAddress)
            : base(gpibBoardNumber, gpibAddress)
        { }

        #endregion
        /// <summary>
        /// Instrument Option Properties
        /// </summary>
        internal InstrumentOptions InstrumentOptions
        {
            get
            {
                return this.instrumentOptions;
            }
            set
            {
                // Replaces the object created by the field initializer outright, with nothing
                // merged or validated.
                this.instrumentOptions = value;
            }
        }

        /// <summary>
        /// Configuration
        /// </summary>
        [Category(categoryConfig)]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(InstrumentModelNumber.E4438C)]
        [DisplayName("Instrument Model Number")]
        [RtfDescription("SignalGeneratorInstrumentModelNumberDescr")]
        public override InstrumentModelNumber InstrumentModelNumber
        {
            get
            {
                return this.instrumentModelNumber;
            }
            set
            {
                // RefreshProperties.All on this property makes a property grid re-read every
                // property after a change, so any displayed value that depends on the model is
                // redrawn. The setter itself only stores the value.
                this.instrumentModelNumber = value;
            }
        }

        #region Basic
        /// <summary>
        /// Basic frequency
        /// </summary>
        [Category(categoryBasic)]
        [RtfDescription("SignalGeneratorFrequencyDescr")]
        [DefaultValue(6e9)]
        [Position(1), TypeConverter(typeof(SGFrequencyConverter))]
        public override double Frequency
        {
            get
            {
                return this.frequency;
            }
            set
            {
                // Stored as given, with no range check or unit conversion. Whatever
                // SGFrequencyConverter parsed from the grid is kept exactly.
                this.frequency = value;
            }
        }
        /// <summary>
        /// Basic amplitude
        /// </summary>
        [Category(categoryBasic)]
        [RtfDescription("SignalGeneratorAmplitudeDescr")]
        [TypeConverter(typeof(DBmConverter))]
        [DefaultValue(-30.00)]
        [Position(2)]
        public override double Amplitude
        {
            get
            {
                return this.amplitude;
            }
            set
            {
                // Stored unchanged, including positive values or NaN. This class enforces no
                // amplitude limit.
                this.amplitude = value;
            }
        }
        /// <summary>
        /// RelativeAmplitude uses SRDescription where most properties here use RtfDescription. Like
        /// BasebandChannelAssignment, it has no DisplayName, so the grid shows the property name as
        /// written.
        /// </summary>
        [Category(categoryBasic)]
        [DefaultValue("-30")]
        [Position(3)]
        [TypeConverter(typeof(DBmConverter))]
        [SRDescription("SignalGeneratorAmplitudeDescr")]
        public override string RelativeAmplitude 
        {
            get
            {
                return this.relativeAmplitude;
            }
            set
            {
                this.relativeAmplitude = value;
            }
        }
        [Category(categoryBasic)]
        [DefaultValue("1")]
        [Position(2)]
        [SRDescription("Baseband Channel Assignment")]
        public override string BasebandChannelAssignment
        {
            get
            {
                return this.basebandChannelAssignment;
            }
            // Any string is accepted, including zero or negative numbers.
            set
            {
                this.basebandChannelAssignment = value;
            }
        }

        /// <summary>
        /// Basic RF output
        /// </summary>
        [Category(categoryBasic)]
        [DefaultValue(true)]
        [Position(3)]
        [RtfDescription("SignalGeneratorRFOutputDescr")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [DisplayName("RF Output")]
        public override bool RFOutputEnabled
        {
            get
            {
                return this.rfOutputEnabled;
            }
            set
            {
                // BoolOnOffDescConverter only shapes how the flag is shown and edited in the grid;
                // the stored value is a plain bool.
                this.rfOutputEnabled = value;
            }
        }
        #endregion

        #region IQ Params

        /// <summary>
        /// IQ Adjustments
        /// </summary>
        [Category(categoryIQ)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(false)]
        [Position(1)]
        [RtfDescription("SignalGeneratorI/QAdjustmentsDescr")]
        [DisplayName("I/Q Adjustments")]
        public override bool IQAdjustmentsEnabled
        {
            get
            {
                return this.iqAdjustmentsEnabled;
            }
            set
            {
                // This flag does not gate the offsets, gain balance, angle, skew or delay below.
                // Each keeps and returns its own value whether adjustments are on or off, and
                // RefreshProperties.All only asks the grid to redraw.
                this.iqAdjustmentsEnabled = value;
            }
        }

        /// <summary>
        /// I offset
        /// </summary>
        [Category(categoryIQ)]
        [TypeConverter(typeof(PercentConverter))]
        [RtfDescription("SignalGeneratorIOffsetDescr")]
        [DefaultValue(0.0)]
        [Position(2)]
        [DisplayName("I Offset")]
        public override double IOffset
        {
            get
            {
                return this.iOffset;
            }
            set
            {
                // Accepts any double. PercentConverter governs how the value appears, and QOffset
                // below follows the same pattern with its own field.
                this.iOffset = value;
            }
        }
        /// <summary>
        /// Q offset
        /// </summary>
        [Category(categoryIQ)]
        [TypeConverter(typeof(PercentConverter))]
        [RtfDescription("SignalGeneratorQOffsetDescr")]
        [DefaultValue(0.0)]
        [Position(3)]
        [DisplayName("Q Offset")]
        public override double QOffset
        {
            get
            {
                return this.qOffset;
            }
            set
            {
                this.qOffset = value;
            }
        }


        [Category(categoryIQ)]
        [TypeConverter(typeof(DBConverter<Digit.D3>))]
        [RtfDescription("SignalGeneratorI/QGainBalanceDescr")]
        [DefaultValue(0.0)]
        [Position(4)]
        [DisplayName("I/Q Gain Balance")]
        public override double IQGainBalance
        {
            get
            {
                return this.iqGainBalance;
            }
            set
            {
                // Stored unchecked, with no bound on the gain balance value.
                this.iqGainBalance = value;
            }
        }

        [Category(categoryIQ)]
        [DisplayName("Quadrature Angle Adjustment")]
        [RtfDescription("SignalGeneratorQuadratureAngleAdjustmentDescr")]
        [TypeConverter(typeof(DegreeConverter<Digit.D3>))]
        [DefaultValue(0.0)]
        [Position(5)]
        public override double QuadratureAngleAdjustment
        {
            get
            {
                return this.quadratureAngleAdjustment;
            }
            set
            {
                // Independent of iqGainBalance; changing the angle leaves the other I/Q
                // corrections as they were.
                this.quadratureAngleAdjustment = value;
            }
        }

        /// <summary>
        /// I/Q Timing Skew Path
        /// </summary>
        [Category(categoryIQ)]
        [DefaultValue(IQTimingSkewPath.RF)]
        [RtfDescription("SignalGeneratorI/QTimingSkewPathDescr")]
        [Position(6)]
        [DisplayName("I/Q Timing Skew Path")]
        public override IQTimingSkewPath IQTimingSkewPath
        {
            // This property has no TypeConverter, and neither does IQCorrectionOptimizedPath, so
            // the grid uses default enum conversion and shows member names as written.
            get
            {
                return this.iqTimingSkewPath;
            }
            set
            {
                this.iqTimingSkewPath = value;
            }
        }
        /// <summary>
        /// I/Q Correction Optimized Path
        /// </summary>
        [RtfDescription("SignalGeneratorI/QCorrectionOptimizationPathDescr")]
        [Category(categoryIQ)]
        [DefaultValue(IQCorrectionOptimizedPath.RFOutput)]
        [DisplayName("I/Q Correction Optimized Path")]
        [Position(7)]
        public override IQCorrectionOptimizedPath IQCorrectionOptimizedPath
        {
            get
            {
                return this.iqCorrectionOptimizedPath;
            }
            set
            {
                this.iqCorrectionOptimizedPath = value;
            }
        }
        /// <summary>
        /// I/Q Skew
        /// </summary>
        [Category(categoryIQ)]
        [TypeConverter(typeof(SGShortTimeConverter))]
        [RtfDescription("SignalGeneratorI/QSkewDescr")]
        [DefaultValue(0.0)]
        [Position(8)]
        [DisplayName("I/Q Skew")]
        public override double IQSkew
        {
            get
            {
                return this.iqSkew;
            }
            set
            {
                // IQSkew and IQDelay are separate fields. Setting one never alters the other, and
                // both use SGShortTimeConverter for display.
                this.iqSkew = value;
            }
        }
        /// <summary>
        /// IQDelay
        /// </summary>
        [Category(categoryIQ)]
        [TypeConverter(typeof(SGShortTimeConverter))]
        [RtfDescription("SignalGeneratorI/QDelayDescr")]
        [DefaultValue(0.0)]
        [DisplayName("I/Q Delay")]
        [Position(9)]
        public override double IQDelay
        {
            get
            {
                return this.iqDelay;
            }
            set
            {
                this.iqDelay = value;
            }
        }
        #endregion

        #region ALC Params
        /// <summary>
        /// ALC On Off
        /// </summary>
        [Category(categoryAlc)]
        [DefaultValue(true)]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RtfDescription("SignalGeneratorALCDescr")]
        [DisplayName("ALC")]
        [Position(1)]
        public override bool AlcEnabled
        {
            get
            {
                return this.alcEnabled;
            }
            set
            {
                // Turning ALC off leaves AlcLoopBandwidth and the power search settings stored as
                // they were. RefreshProperties.All here only makes the grid redraw.
                this.alcEnabled = value;
            }
        }
        /// <summary>
        /// Alc Loop Bandwidth
        /// </summary>
        [Category(categoryAlc)]
        [DefaultValue(AlcLoopBandwidth.BwAuto)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorALCBandwidthDescr")]
        [DisplayName("ALC Bandwidth")]
        [Position(2)]
        public AlcLoopBandwidth AlcLoopBandwidth
        {
            // Declared without override, unlike its neighbours, so it is reachable only through a
            // SignalGeneratorNavigator reference.
            get
            {
                return this.alcLoopBandwidth;
            }
            set
            {
                this.alcLoopBandwidth = value;
            }
        }

        /// <summary>
        /// Power serach reference
        /// </summary>
        [Category(categoryAlc)]
        [DefaultValue(PowerSearchReference.Fixed)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorPowerSearchReferenceDescr")]
        [DisplayName("Power Search Reference")]
        [Position(7)]
        public override PowerSearchReference PowerSearchReference
        {
            get
            {
                return this.powerSearchReference;
            }
            set
            {
                // Stored independently of AlcEnabled; nothing here resets it when ALC is switched.
                this.powerSearchReference = value;
            }
        }
        /// <summary>
        /// RF During Power Search
        /// </summary>
        [Category(categoryAlc)]
        [DefaultValue(RFDuringPowerSearch.Normal)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorRFDuringPowerSearchDescr")]
        [DisplayName("RF During Power Search")]
        [Position(8)]
        public override RFDuringPowerSearch RFDuringPowerSearch
        {
            get
            {
                return this.rfDuringPowerSearch;
            }
            set
            {
                this.rfDuringPowerSearch = value;
            }
        }
        #endregion

        #region ARB Reference Params
        /// <summary>
        /// Sample Clock
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(100e6)]
        [RtfDescription("SignalGeneratorARBSampleClockDescr")]
        [TypeConverter(typeof(SampleRateConverter))]
        [DisplayName("ARB Sample Clock")]
        [Position(1)]
        public override double SampleClock
        {
            get
            {
                return this.sampleClock;
            }
            set
            {
                // Nothing here ties the sample clock to VcoClock, ArbReference or
                // ReferenceFrequency; each ARB setting is stored on its own.
                this.sampleClock = value;
            }
        }
        /// <summary>
        /// Has no TypeConverter, so the grid lists VcoClock's enum member names with default enum
        /// conversion.
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(VcoClock.Internal)]
        [RtfDescription("SignalGeneratorVCOClockDescr")]
        [DisplayName("VCO Clock")]
        [Position(1)]
        public override VcoClock VcoClock
        {
            get
            {
                return this.vcoClock;
            }
            set
            {
                this.vcoClock = value;
            }
        }
        /// <summary>
        /// Run time scaleing
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(70.0)]
        [TypeConverter(typeof(PercentConverter))]
        [RtfDescription("SignalGeneratorWaveformRuntimeScalingDescr")]
        [DisplayName("Waveform Runtime Scaling")]
        [Position(2)]
        public override double RuntimeScaling
        {
            get
            {
                return this.runtimeScaling;
            }
            set
            {
                this.runtimeScaling = value;
            }
        }
        /// <summary>
        /// I Q Mod filter
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(IQModFilter.Auto)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorI/QModulationFilterDescr")]
        [DisplayName("I/Q Modulation Filter")]
        [Position(3)]
        public override IQModFilter IQModFilter
        {
            get
            {
                return this.iqModFilter;
            }
            set
            {
                // The filter selections for modulation and output are separate fields, and neither
                // setter looks at the other.
                this.iqModFilter = value;
            }
        }
        /// <summary>
        /// I Q Output Filter
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(IQOutputFilter.Auto)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorI/QOutputFilterDescr")]
        [DisplayName("I/Q Output Filter")]
        [Position(4)]
        public override IQOutputFilter IQOutputFilter
        {
            get
            {
                return this.iqOutputFilter;
            }
            set
            {
                this.iqOutputFilter = value;
            }
        }
        /// <summary>
        /// I Q Modulation attenuation mode
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(IQModulationAttenuationMode.Auto)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorModulationAttenuationModeDescr")]
        [DisplayName("Modulation Attenuation Mode")]
        [Position(5)]
        public override IQModulationAttenuationMode IQModulationAttenuationMode
        {
            get
            {
                return this.iqModulationAttenuationMode;
            }
            set
            {
                // Changing the mode leaves iqModulationAttenuation untouched; the stored
                // attenuation survives any mode switch.
                this.iqModulationAttenuationMode = value;
            }
        }
        /// <summary>
        /// I Q Modulation Attentuation
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(6.0)]
        [TypeConverter(typeof(DBConverter))]
        [RtfDescription("SignalGeneratorModulationAttenuationDescr")]
        [DisplayName("Modulation Attenuation")]
        [Position(6)]
        public override double IQModulationAttenuation
        {
            get
            {
                return this.iqModulationAttenuation;
            }
            set
            {
                // Any double is kept. DBConverter only controls how it is shown.
                this.iqModulationAttenuation = value;
            }
        }
        /// <summary>
        /// High Crest Mode
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(false)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RtfDescription("SignalGeneratorHighCrestModeDescr")]
        [DisplayName("High Crest Mode")]
        [Position(7)]
        public override bool HighCrestEnabled
        {
            get
            {
                return this.highCrestEnabled;
            }
            set
            {
                this.highCrestEnabled = value;
            }
        }
        /// <summary>
        /// RefreshProperties.All makes the grid redraw every property when the reference source
        /// changes. The setter does not touch referenceFrequency.
        /// </summary>
        [Category(categoryArb)]
        [DefaultValue(Reference.Internal)]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorARBReferenceDescr")]
        [DisplayName("ARB Reference")]
        [Position(15)]
        public override Reference ArbReference
        {
            get
            {
                return this.arbReference;
            }
            set
            {
                this.arbReference = value;
            }
        }
        [Category(categoryArb)]
        [DefaultValue(10e6)]
        [RtfDescription("SignalGeneratorReferenceFrequencyDescr")]
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [DisplayName("Reference Frequency")]
        [Position(16)]
        public override double ReferenceFrequency
        {
            get
            {
                return this.referenceFrequency;
            }
            set
            {
                // Kept whatever ArbReference holds, so a value entered earlier stays stored when
                // the reference source changes.
                this.referenceFrequency = value;
            }
        }
        #endregion 

        #region Dual ARB Marker Utilities
        [Category(categoryMarker)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorPulse/RFBlankingDescr")]
        [DisplayName("Pulse/RF Blanking")]
        [DefaultValue(MarkerRouting.None)]
        [Position(8)]
        public override MarkerRouting MarkerRoutingPulse
        {
            get
            {
                return this.markerRoutingPulse;
            }
            set
            {
                // Stores the routing choice only; two routing properties may hold the same marker,
                // because nothing here compares them.
                this.markerRoutingPulse = value;
            }
        }
        /// <summary>
        /// MarkerRoutingAlcHold
        /// </summary>
        [Category(categoryMarker)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DefaultValue(MarkerRouting.None)]
        [RtfDescription("SignalGeneratorALCHoldDescr")]
        [DisplayName("ALC Hold")]
        [Position(9)]
        public override MarkerRouting MarkerRoutingAlcHold
        {
            get
            {
                return this.markerRoutingAlcHold;
            }
            set
            {
                this.markerRoutingAlcHold = value;
            }
        }
        /// <summary>
        /// MarkerRoutingAlternateAmplitude
        /// </summary>
        [Category(categoryMarker)]
        [DefaultValue(MarkerRouting.None)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorAlternateAmplitudeDescr")]
        [DisplayName("Alternate Amplitude")]
        [Position(10)]
        public override MarkerRouting MarkerRoutingAlternateAmplitude
        {
            get
            {
                return this.markerRoutingAlternateAmplitude;
            }
            set
            {
                this.markerRoutingAlternateAmplitude = value;
            }
        }
        /// <summary>
        /// Marker1 Polarity
        /// </summary>
        [Category(categoryMarker)]
        [DefaultValue(Polarity.Positive)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorMarker1PolarityDescr")]
        [DisplayName("Marker1 Polarity")]
        [Position(11)]
        public override Polarity Marker1Polarity
        {
            // Each MarkerN polarity getter returns only its own field, so setting Marker1Polarity
            // leaves markers 2 to 4 as they were.
            get
            {
                return this.marker1Polarity;
            }
            set
            {
                this.marker1Polarity = value;
            }
        }
        /// <summary>
        /// Marker2 Polarity
        /// </summary>
        [Category(categoryMarker)]
        [DefaultValue(Polarity.Positive)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorMarker2PolarityDescr")]
        [DisplayName("Marker2 Polarity")]
        [Position(12)]
        public override Polarity Marker2Polarity
        {
            get
            {
                return this.marker2Polarity;
            }
            set
            {
                this.marker2Polarity = value;
            }
        }
        /// <summary>
        /// Marker3 Polarity
        /// </summary>
        [Category(categoryMarker)]
        [DefaultValue(Polarity.Positive)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorMarker3PolarityDescr")]
        [DisplayName("Marker3 Polarity")]
        [Position(13)]
        public override Polarity Marker3Polarity
        {
            get
            {
                return this.marker3Polarity;
            }
            set
            {
                this.marker3Polarity = value;
            }
        }
        /// <summary>
        /// Marker4 Polarity
        /// </summary>
        [Category(categoryMarker)]
        [DefaultValue(Polarity.Positive)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorMarker4PolarityDescr")]
        [DisplayName("Marker4 Polarity")]
        [Position(14)]
        public override Polarity Marker4Polarity
        {
            get
            {
                return this.marker4Polarity;
            }
            set
            {
                this.marker4Polarity = value;
            }
        }
        #endregion
        #region Dual ARB Trig
        /// <summary>
        /// Trigger type
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(TriggerType.Continuous)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorTriggerTypeDescr")]
        [DisplayName("Trigger Type")]
        [Position(1)]
        public override TriggerType TriggerType
        {
            get
            {
                return this.triggerType;
            }
            set
            {
                // Trigger type, source and the Continuous, SingleTrigger, SegmentAdvance and Gated
                // modes are stored side by side. Choosing a type does not reset or hide the others
                // here.
                this.triggerType = value;
            }
        }
        [Category(categoryTrig)]
        [DefaultValue(TriggerSource.External)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorTriggerSourceDescr")]
        [DisplayName("Trigger Source")]
        [Position(2)]
        public override TriggerSource TriggerSource
        {
            get
            {
                return this.triggerSource;
            }
            set
            {
                this.triggerSource = value;
            }
        }
        /// <summary>
        /// External Source
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(ExternalSource.PatternTriggerIn1)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorExternalSourceDescr")]
        [DisplayName("External Source")]
        [Position(3)]
        public override ExternalSource ExternalSource
        {
            get
            {
                return this.externalSource;
            }
            set
            {
                // Kept even when TriggerSource is not external; the source and its external input
                // are stored independently.
                this.externalSource = value;
            }
        }

        /// <summary>
        /// External Polarity
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(Polarity.Negative)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorExternalPolarityDescr")]
        [DisplayName("External Polarity")]
        [Position(4)]
        public override Polarity ExternalPolarity
        {
            get
            {
                // Returns externalSourcePolarity; the property is named ExternalPolarity while the
                // field keeps the longer name.
                return this.externalSourcePolarity;
            }
            set
            {
                this.externalSourcePolarity = value;
            }
        }

        /// <summary>
        /// External Delay Enabled
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(false)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RtfDescription("SignalGeneratorExternalDelayDescr")]
        [DisplayName("External Delay")]
        [Position(5)]
        public override bool ExternalDelayEnabled
        {
            get
            {
                return this.externalDelayEnabled;
            }
            set
            {
                // Turning the delay off keeps externalDelayTime, so turning it back on restores
                // the earlier delay.
                this.externalDelayEnabled = value;
            }
        }

        /// <summary>
        /// ExternalDelayTime
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(0.001)]
        [TypeConverter(typeof(SGShortTimeConverter<Digit.D9>))]
        [RtfDescription("SignalGeneratorExternalDelayTimeDescr")]
        [DisplayName("External Delay Time")]
        [Position(6)]
        public override double ExternalDelayTime
        {
            get
            {
                return this.externalDelayTime;
            }
            set
            {
                // Accepts any double, including zero or negative values. The converter on the
                // property only shapes display.
                this.externalDelayTime = value;
            }
        }
        /// <summary>
        /// Continuous
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(Continuous.FreeRun)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorContinuousDescr")]
        [DisplayName("Continuous")]
        [Position(7)]
        public override Continuous Continuous
        {
            get
            {
                return this.continuous;
            }
            set
            {
                this.continuous = value;
            }
        }

        /// <summary>
        /// Single trigger mode
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(SingleTrigger.BufferedTrigger)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorSingleDescr")]
        [DisplayName("Single")]
        [Position(8)]
        public override SingleTrigger SingleTrigger
        {
            get
            {
                return this.singleTrigger;
            }
            set
            {
                // Starts as BufferedTrigger through the field initializer, matching the
                // attribute's default.
                this.singleTrigger = value;
            }
        }
        /// <summary>
        /// Segment advance
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(SegmentAdvance.Continuous)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorSegmentAdvanceDescr")]
        [DisplayName("Segment Advance")]
        [Position(9)]
        public override SegmentAdvance SegmentAdvance
        {
            get
            {
                return this.segmentAdvance;
            }
            set
            {
                // Stored without reference to TriggerType, like every trigger mode in this
                // section.
                this.segmentAdvance = value;
            }
        }
        /// <summary>
        /// Gated
        /// </summary>
        [Category(categoryTrig)]
        [DefaultValue(Gated.ActiveHigh)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorGatedDescr")]
        [DisplayName("Gated")]
        [Position(10)]
        public override Gated Gated
        {
            get
            {
                return this.gated;
            }
            set
            {
                this.gated = value;
            }
        }
        #endregion
        #region Noise Parms
        /// <summary>
        /// On off real time noise
        /// </summary>
        [Category(categoryNoise)]
        [DefaultValue(false)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RtfDescription("SignalGeneratorReal-timeNoiseDescr")]
        [DisplayName("Real-time Noise")]
        [Position(1)]
        public override bool RealtimeAwgnEnabled
        {
            get
            {
                return this.realtimeNoiseEnabled;
            }
            set
            {
                this.realtimeNoiseEnabled = value;
            }
        }
        /// <summary>
        /// Carrier to noise
        /// </summary>
        [Category(categoryNoise)]
        [DefaultValue(0.0)]
        [TypeConverter(typeof(DBConverter))]
        [RtfDescription("SignalGeneratorCarriertoNoiseRatioDescr")]
        [DisplayName("Carrier to Noise Ratio")]
        [Position(2)]
        public override double CarrierToNoiseRatio
        {
            get
            {
                return this.carrierToNoiseRatio;
            }
            set
            {
                // Stored independently of the enable flag and of the bandwidth settings below.
                this.carrierToNoiseRatio = value;
            }
        }
        /// <summary>
        /// Carrier Bandwidth
        /// </summary>
        [Category(categoryNoise)]
        [DefaultValue(1.0)]
        [TypeConverter(typeof(SGFrequencyConverter))]
        [RtfDescription("SignalGeneratorCarrierBandwidthDescr")]
        [DisplayName("Carrier Bandwidth")]
        [Position(3)]
        public override double CarrierBandwidth
        {
            get
            {
                return this.carrierBandwidth;
            }
            set
            {
                // Not derived from NoiseBandwidth or NoiseBandFactor. Each of the three is stored
                // separately, and none is recomputed when another changes.
                this.carrierBandwidth = value;
            }
        }
        /// <summary>
        /// Noise Bandwidth Factor
        /// </summary>
        [Category(categoryNoise)]
        [DefaultValue(1.0)]
        [RtfDescription("SignalGeneratorNoiseBandwidthFactorDescr")]
        [DisplayName("Noise Bandwidth Factor")]
        [Position(4)]
        public override double NoiseBandFactor
        {
            // When set through the property, this returns a value from 1.0 to 2.0 (or NaN, see
            // below). It has no TypeConverter, so the grid shows a plain double.
            get
            {
                return this.noiseBandFactor;
            }
            set
            {
                // Upper bound first: 2.5 becomes 2.0 here and then passes the lower check
                // unchanged.
                if (value > 2.0) value = 2.0;
                // Lower bound: 0.3 becomes 1.0, and 1.5 passes both checks untouched. NaN fails
                // both comparisons, so it reaches the field as NaN.
                if (value < 1.0) value = 1.0;
                this.noiseBandFactor = value;
            }
        }

        /// <summary>
        /// Noise Bandwidth
        /// </summary>
        [Category(categoryNoise)]
        [DefaultValue(1.0)]
        [TypeConverter(typeof(SGFrequencyConverter))]
        [RtfDescription("SignalGeneratorNoiseBandwidthDescr")]
        [DisplayName("Noise Bandwidth")]
        [Position(5)]
        public override double NoiseBandwidth
        {
            get
            {
                return this.noiseBandwidth;
            }
            set
            {
                // Unlike the factor above, this value has no clamp, so any double, including zero
                // or negative, is stored.
                this.noiseBandwidth = value;
            }
        }
        #endregion
    }
}
