/*
 * Holds up-converter settings as backing fields behind overridden UpConvertor properties, with
 * attributes that group, order and format each one for a property editor. The getters and setters
 * only read and write those fields, so nothing here checks ranges or talks to an instrument. Both
 * constructors end in the address constructor, which sets the base CanThrowException and AutoClose
 * flags. CreateSession and CreateConnect tie the object to a HardwareResource.
 * UpdateInstrumenttoMode copies another UpConvertor's settings into this one, forcing some values
 * and skipping others depending on the source's adjustment and ALC states.
 */
using System;
using System.ComponentModel;
using System.Runtime;
using System.Xml.Serialization;
using Agilent.SS.Framework;
using System.ServiceModel;


namespace Agilent.SS.Framework
    {
    public class PsgUpConvertorSettings : UpConvertor
        {

        #region top level categorys (tabs)
        /// <summary>
        /// Category names for the property tabs; the numeric prefixes make an alphabetical sort of
        /// the names come out in 1 to 4 order.
        /// </summary>
        private const string categoryConfig = "1. Configuration";
        private const string categoryBasic = "2. Basic";
        private const string catIQ = "3. I/Q";
        const string categoryAlc = "4. ALC";

        #endregion


        #region constructurs

        /// <summary>
        /// Chains to the address constructor with an empty address, so a default-built instance
        /// still gets CanThrowException false and AutoClose true.
        /// </summary>
        public PsgUpConvertorSettings()
            : this(String.Empty)
            {

            }
        /// <summary>
        /// Created by the field initializer before any constructor body runs, so CreateConnect has
        /// a resource to update even if CreateSession was never called; CreateSession replaces it
        /// with the caller's resource.
        /// </summary>
        HardwareResource hardwareresource = new HardwareResource();
        #endregion

        #region Properties


        /// <summary>
        /// Field initial values below are the defaults the editor sees; where a property carries a
        /// DefaultValue attribute, it must match the initializer here or the editor will treat a
        /// fresh instance as modified.
        /// </summary>
        private InstrumentModelNumber instrumentModelNumber = InstrumentModelNumber.E8267D;
        private double frequency = 2e9;
        private double amplitude = -10;
        private bool rfOutputEnabled = true;
        private IQPath m_IQPath = IQPath.Wide;
        private IQCorrectionOptimizedPath iqCorrectionOptimizedPath = IQCorrectionOptimizedPath.RFOutput;
        private bool m_WideIQEnabled = true;
        private bool m_WideIQAdjustmentsEnabled = true;
        private double m_WideIOffset = 0;
        private double m_WideQOffset = 0;
        private double m_WideQuadratureAngleAdjustment = 0;
        private bool m_MixerLevelAdjustEnabled = false;
        private double m_MixerLevel = 0;
        private double m_IQInputBandwidth = 0;
        private double m_IQInputIFFrequency = 0;
        private bool alcEnabled = true;
        private AlcBandwidth alcLoopBandwidth = AlcBandwidth.BwAuto;
        private PowerSearchReference powerSearchReference = PowerSearchReference.Fixed;
        private double m_PowerSearchManualLevel = 0;
        private PowerSearchMode m_PowerSearchMode = PowerSearchMode.Auto;
        private RFDuringPowerSearch rfDuringPowerSearch = RFDuringPowerSearch.Normal;
        private bool m_DCCalibrationEnabled = false;
        [Browsable(false)]
        private bool m_ModulationEnabled = true;

        /// <summary>
        /// Every instance passes through here, since the parameterless constructor chains to it;
        /// the address goes straight to the base class.
        /// </summary>
        public PsgUpConvertorSettings(string address)
            : base(address)
            {
            CanThrowException = false;
            AutoClose = true;
            }

        /// <summary>
        /// Order matters: the base session is created first, then the resource is kept for later
        /// CreateConnect calls, and only then is this object handed to the resource through
        /// UpdateConnection.
        /// </summary>
        public override void CreateSession(HardwareResource resource)
            {
            base.CreateSession(resource);
            hardwareresource = resource;
            hardwareresource.UpdateConnection(this);
            }
        

        /// <summary>
        /// Opens the base session from an address rather than a resource, then updates whichever
        /// resource is currently held (the initializer's default, or the last one given to
        /// CreateSession) and publishes it through the base HardwareResource property.
        /// </summary>
        public virtual void CreateConnect(string address)
            {
            base.CreateSession(address);
            hardwareresource.UpdateConnection(this);
            this.HardwareResource = hardwareresource;
            }
       
        /// <summary>
        /// RefreshProperties.All makes a property editor re-read every property after the model
        /// number changes.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [GrayOut(true)]
        [Category(categoryConfig)]
        [RtfDescription("SignalGeneratorInstrumentModelNumberDescr")]
        [DisplayName("Instrument Model Number")]
        [DefaultValue(InstrumentModelNumber.E8267D)]
        public override InstrumentModelNumber InstrumentModelNumber
        {
            get { return instrumentModelNumber; }
            set { instrumentModelNumber = value; }
        }


        /// <summary>
        /// Frequency in hertz; the default of 2e9 is 2 GHz and matches the field initializer.
        /// </summary>
        [TypeConverter(typeof(SGFrequencyConverter))]
        [DefaultValue(2.0e+9)]
        [Category(categoryBasic)]
        [Position(10)]
        [RtfDescription("SignalGeneratorFrequencyDescr")]
        public override double Frequency
            {
            get { return this.frequency; }
            // Stored as given; any limits are left to later code, not enforced here.
            set { this.frequency = value; }
            }
        /// <summary>
        /// Amplitude in dBm; the default is -10 dBm.
        /// </summary>
        [TypeConverter(typeof(DBmConverter))]
        [Category(categoryBasic)]
        [Position(20)]
        [RtfDescription("SignalGeneratorAmplitudeDescr")]
        [DefaultValue(-10d)]
        public override double Amplitude
            {
            get { return this.amplitude; }
            set { this.amplitude = value; }
            }
        [Category(categoryBasic)]
        [Position(30)]
        [DefaultValue(true)]
        [RtfDescription("SignalGeneratorRFOutputDescr")]
        [DisplayName("RF Output")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]


        public override bool RFOutputEnabled
            {
            get { return this.rfOutputEnabled; }
            set { this.rfOutputEnabled = value; }
            }
             /// <summary>
             /// IQPath is virtual rather than an override and has no DefaultValue, so an editor
             /// cannot tell whether Wide is its reset value; UpdateInstrumenttoMode always forces
             /// it back to Wide.
             /// </summary>
             [Description("Gets or sets the  External analog I/Q inputs mode.Default: Wide. Wide: Using the Wideband external I/Q inputs, up to 2 GHz RF modulation bandwidth is now easily realized.")]
        [DisplayName("I/Q Path")]
        [Category(catIQ)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual IQPath IQPath
        {
            get { return this.m_IQPath; }
            set { this.m_IQPath = value; }
        }
        /// <summary>
        /// Browsable(false) hides this property from the editor, but it is still a readable and
        /// writable member.
        /// </summary>
        [Category(catIQ)]
        [Position(70)]
        [RtfDescription("SignalGeneratorI/QCorrectionOptimizedPathDescr")]
        [DisplayName("I/Q Correction Optimized Path")]
        [DefaultValue(IQCorrectionOptimizedPath.RFOutput)]
        [Browsable(false)]
        public override IQCorrectionOptimizedPath IQCorrectionOptimizedPath
        {
            get { return this.iqCorrectionOptimizedPath; }
            set { this.iqCorrectionOptimizedPath = value; }
        }

        /// <summary>
        /// RefreshProperties.All causes the editor to re-query the other properties whenever the
        /// I/Q state is toggled.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Description("Double-click or use the drop-down menu to control the signal generator's I/Q state.")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [DisplayName("I/Q Enabled")]
        [Category("3. I/Q")]
        public override bool WideIQEnable
        {
            get { return this.m_WideIQEnabled; }
            set { this.m_WideIQEnabled = value; }
        }

        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Category(catIQ)]
        [Position(34)]
        [DefaultValue(true)]
        [DisplayName("I/Q Adjustments")]
        [Description("Double-click or use the drop-down menu to control the signal generator’s I/Q  Adjustment state.")]
        public override bool WidedIQAdjustmentsEnabled
        {
            get { return this.m_WideIQAdjustmentsEnabled; }
            set { this.m_WideIQAdjustmentsEnabled = value; }
        }
        /// <summary>
        /// The setter accepts any double; a value outside the stated -1 V to 1 V range is stored
        /// unchanged.
        /// </summary>
        [TypeConverter(typeof(VoltageConverter))]
        [Category(catIQ)]
        [Position(30)]
        [Description("Range: -1V to 1V  Enter a DC offset value to apply to the I signal before the I/Q modulator. Use this offset to remove imperfections in the in-phase signal or to introduce calibrated impairments.Set I/Q Adjustments to On to enable this parameter.")]
        [DisplayName("I Offset")]
        public override double WideIOffset
        {
            get { return this.m_WideIOffset; }
            set { this.m_WideIOffset = value; }
        }
        [TypeConverter(typeof(VoltageConverter))]
        [Category(catIQ)]
        [Position(32)]
        [Description("Range: -1V to 1V  Enter a DC offset value to apply to the I signal before the I/Q modulator. Use this offset to remove imperfections in the in-phase signal or to introduce calibrated impairments.Set I/Q Adjustments to On to enable this parameter.")]
        [DisplayName("Q Offset")]
        public override double WideQOffset
        {
            get { return this.m_WideQOffset; }
            set { this.m_WideQOffset = value; }
        }
        /// <summary>
        /// The DegreeConverter is given Digit.D2 as its type argument.
        /// </summary>
        [TypeConverter(typeof(DegreeConverter<Digit.D2>))]
        [Category(catIQ)]
        [Position(36)]
        [Description("Range: -10 to 10 degrees.  Enter a value to adjust the Q phase angle. When the quadrature skew is zero, the phase angle between the I and Q vectors is 90 degrees. Positive skew increases the angle from 90 degrees while negative skew decreases the angle from 90 degrees. Set I/Q Adjustments to On to enable this parameter.")]
        [DisplayName("Quadrature Angle Adjustment")]
        public override double WideQuadratureAngleAdjustment
        {
            get { return this.m_WideQuadratureAngleAdjustment; }
            set { this.m_WideQuadratureAngleAdjustment = value; }
        }
        [Description("Double-click or use the drop-down menu to control the signal generator's Mixer Level Adjust state.")]
        [DisplayName("Mixer Level Adjust")]
        [Position(50)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Category(catIQ)]
        [DefaultValue(false)]
        public override bool MixerLevelAdjustEnabled
        {
            get { return this.m_MixerLevelAdjustEnabled; }
            set { this.m_MixerLevelAdjustEnabled = value; }
        }
        /// <summary>
        /// Value in dB; the setter stores it whether or not MixerLevelAdjustEnabled is on.
        /// </summary>
        [Description("Range: 0 to 26.23 dB. Enter a value to set an adjustment (in dB) that offsets the drive level of the I/Q input into an internal mixer. This allows for optimizing the S/N ratio versus spurs.")]
        [TypeConverter(typeof(DBConverter))]
        [Category(catIQ)]
        [Position(60)]
        [DisplayName("Mixer Level")]
        [DefaultValue(0.0)]
        public override double MixerLevel
        {
            get { return this.m_MixerLevel; }
            set { this.m_MixerLevel = value; }
        }
        /// <summary>
        /// Value in hertz; 0 is the stored default and, per the description, means the bandwidth is
        /// ignored.
        /// </summary>
        [Description("Range: 0 to 4 GHz. Enter a value to inform the instrument about the wideband I/Q input bandwidth of the supplied signal as the extent in RF bandwidth from the lowest frequency component to the highest frequency component. If the value is 0 Hz, the system pays no attention to the bandwidth.")]
        [TypeConverter(typeof(SGFrequencyConverter))]
        [Category(catIQ)]
        [Position(70)]
        [DisplayName("I/Q Input Bandwidth")]
        [DefaultValue(0.0)]
        public override double IQInputBandwidth
        {
            get { return this.m_IQInputBandwidth; }
            set { this.m_IQInputBandwidth = value; }
        }
        /// <summary>
        /// Value in hertz and may be negative; a value of 0 leaves the input treated as baseband.
        /// </summary>
        [Description("Range: -2 GHz to 1.5 GHz. Enter a value to inform the instrument about any frequency offset applied to the signal supplied on the wideband I/Q input. If the value is 0 Hz, then the signal is assumed to be baseband.")]
        [TypeConverter(typeof(SGFrequencyConverter))]
        [Category(catIQ)]
        [Position(80)]
        [DisplayName("I/Q Input IF Frequency")]
        [DefaultValue(0.0)]
        public override double IQInputIFFrequency
        {
            get { return this.m_IQInputIFFrequency; }
            set { this.m_IQInputIFFrequency = value; }
        }

        /// <summary>
        /// Toggling ALC makes the editor refresh all properties; UpdateInstrumenttoMode uses the
        /// source's ALC state to choose between copying the bandwidth and copying the power search
        /// settings.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Position(10)]
        [DefaultValue(true)]
        [RtfDescription("SignalGeneratorALCDescr")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [DisplayName("ALC")]
        [Category(categoryAlc)]
        public override bool AlcEnabled
        {
            get { return this.alcEnabled; }
            set { this.alcEnabled = value; }
        }
        [Position(20)]
        [Category(categoryAlc)]
        [DefaultValue(AlcBandwidth.BwAuto)]
        [RtfDescription("SignalGeneratorALCBandwidthDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("ALC Bandwidth")]
        public override AlcBandwidth AlcBandwidth
        {
            get { return this.alcLoopBandwidth; }
            set { this.alcLoopBandwidth = value; }
        }

        /// <summary>
        /// Reference used when ALC is off; UpdateInstrumenttoMode never stores Rms here, turning it
        /// into Manual.
        /// </summary>
        [Position(30)]
        [Category(categoryAlc)]
        [GrayOut(true)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DefaultValue(PowerSearchReference.Fixed)]
        [RtfDescription("SignalGeneratorPowerSearchReferenceDescr")]
        [DisplayName("Power Search Reference")]
        public override PowerSearchReference PowerSearchReference
        {
            get { return this.powerSearchReference; }
            set { this.powerSearchReference = value; }
        }

        /// <summary>
        /// Uses a voltage converter; UpdateInstrumenttoMode copies it only when the source's
        /// reference is Manual.
        /// </summary>
        [Position(40)]
        [Category(categoryAlc)]
        [GrayOut(true)]
        [TypeConverter(typeof(VoltageConverter))]
        [DefaultValue(0.0)]
        [RtfDescription("SignalGeneratorPowerSearchManualLevelDescr")]
        [DisplayName("Power Search Manual Level")]
        public override double PowerSearchManualLevel
        {
            get { return this.m_PowerSearchManualLevel; }
            set { this.m_PowerSearchManualLevel = value; }
        }

        [Position(40)]
        [Category(categoryAlc)]
        [GrayOut(true)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DefaultValue(PowerSearchMode.Auto)]
        [RtfDescription("SignalGeneratorPowerSearchModeDescr")]
        [DisplayName("Power Search Mode")]
        public override PowerSearchMode PowerSearchMode
        {
            get { return this.m_PowerSearchMode; }
            set { this.m_PowerSearchMode = value; }
        }
        [Position(40)]
        [Category(categoryAlc)]
        [GrayOut(true)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DefaultValue(RFDuringPowerSearch.Normal)]
        [RtfDescription("SignalGeneratorRFDuringPowerSearchDescr")]
        [DisplayName("RF During Power Search")]
        public override RFDuringPowerSearch RFDuringPowerSearch
        {
            get { return this.rfDuringPowerSearch; }
            set { this.rfDuringPowerSearch = value; }
        }

        /// <summary>
        /// Shown under the Basic tab at position 30, although its description concerns I/Q DC
        /// calibration.
        /// </summary>
        [DefaultValue(false)]
        [Description("Double-click or use the drop-down menu to control the I/Q DC Calibration function.")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [DisplayName("DC  Calibration Enabled")]
        [Category(categoryBasic)]
        [Position(30)]
        public virtual bool DCCalibrationEnabled
        {
            get { return this.m_DCCalibrationEnabled; }
            set { this.m_DCCalibrationEnabled = value; }
        }

        /// <summary>
        /// Carries no editor attributes, and UpdateInstrumenttoMode does not copy it, so it keeps
        /// its own value.
        /// </summary>
        public override bool ModulationEnabled
        {
            get { return this.m_ModulationEnabled; }
            set { this.m_ModulationEnabled = value; }
        }

        #endregion
        /// <summary>
        /// Copies settings from another up-converter through this object's virtual properties, so
        /// overriding setters in derived classes also run; a null source returns with nothing
        /// changed.
        /// </summary>
        public virtual void UpdateInstrumenttoMode(UpConvertor psg)
            {
            if (psg == null) return ;
       
              this.Frequency = psg.Frequency;
              this.Amplitude = psg.Amplitude;

              // Forced to Wide and the base IQAdjustmentsEnabled forced off, whatever the source
              // holds; neither is read from psg.
              this.IQPath = IQPath.Wide;
              this.IQAdjustmentsEnabled = false;
              // Offsets and skew are copied only when the source has adjustments on; otherwise
              // this object keeps its current offsets while the flag below is still set to false.
              if (psg.WidedIQAdjustmentsEnabled)
                  {
                  this.WideIOffset = psg.WideIOffset;
                  this.WideQOffset = psg.WideQOffset;
                  this.WideQuadratureAngleAdjustment = psg.WideQuadratureAngleAdjustment;
                  }
              this.WidedIQAdjustmentsEnabled = psg.WidedIQAdjustmentsEnabled;
              this.WideIQEnable = psg.WideIQEnable;
              this.MixerLevelAdjustEnabled = psg.MixerLevelAdjustEnabled;
              this.MixerLevel = psg.MixerLevel;
              this.IQInputBandwidth = psg.IQInputBandwidth;
              this.IQInputIFFrequency = psg.IQInputIFFrequency;

              // The ALC flag is always copied, but the settings that follow depend on it: with ALC
              // on only AlcBandwidth is copied, and the power search mode, reference and level
              // keep their current values.
              this.AlcEnabled = psg.AlcEnabled;
            
              if (psg.AlcEnabled)
                  {
                  this.AlcBandwidth = psg.AlcBandwidth;
                  }
              else
                  {
                  this.PowerSearchMode = psg.PowerSearchMode;
                  // Rms maps to Manual. For example, a source with reference Rms and manual level
                  // 0.5 leaves this object at Manual with its previous level, because the level
                  // copy below tests the source's reference, which is Rms, not Manual.
                  if (psg.PowerSearchReference == PowerSearchReference.Rms)
                      {
                      this.PowerSearchReference = PowerSearchReference.Manual;
                      }
                  else
                      {
                      this.PowerSearchReference = psg.PowerSearchReference;
                      }
                  // A source with reference Manual and level 0.3 gives Manual and 0.3 here; with
                  // Fixed, the reference becomes Fixed and the level is left alone.
                  if (psg.PowerSearchReference == PowerSearchReference.Manual)
                      {
                      this.PowerSearchManualLevel = psg.PowerSearchManualLevel;
                      }
                  }
              // Copied last and regardless of the ALC branch, so the RF-during-search behaviour
              // and the RF output state always follow the source.
              this.RFDuringPowerSearch = psg.RFDuringPowerSearch;
              this.RFOutputEnabled = psg.RFOutputEnabled;
          
            }
        }
    }
