/*
 * Holds every editable signal-generator parameter shown in a property grid, and keeps those
 * values, their choices and their visibility consistent with the selected instrument model. Each
 * setting is a backing field behind an override whose attributes give the grid its category,
 * order, default value and converter; the category strings double as the keys for showing or
 * locking whole groups. CreateSession or InitializeRange loads instrumentOptions and
 * instrumentRange for a connected unit. DoCouplings takes a MethodContext, applies model presets,
 * clips numeric values against instrumentRange, restricts enum choices and copies multi-baseband
 * trigger settings to sibling generators. It then calls GuiCouplings, which sets read-only,
 * visibility and converter state from the corrected values.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Threading;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Contains parameters to be passed to the SignalGenerator methods and parameter behavior logic
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class SignalGeneratorSettings : SignalGenerator
	{
	    /// <summary>
	    /// The leading number in each category name sets its place when the grid sorts categories
	    /// by name. IsCategoryStartsWith compares a property's Category against these whole strings
	    /// by ordinal prefix, so editing a constant moves every property that uses it to a new
	    /// group.
	    /// </summary>
	    private const string categoryConfig = "1. Configuration";
	    /// <summary>
	    /// GuiCouplings shows this group only when the model is in the isAlc, isPxi, isEsg, isVxt
	    /// or isM9383B set.
	    /// </summary>
	    private const string categoryBasic = "2. Basic";
        /// <summary>
        /// GuiCouplings shows the I/Q group only for the isN51, isPxi or isM9383B models.
        /// </summary>
        private const string categoryIQ = "3. I/Q";
	    /// <summary>
	    /// GuiCouplings shows the ALC group only for isAlc models or M9383B.
	    /// </summary>
	    private const string categoryAlc = "4. ALC";
	    /// <summary>
	    /// The baseband group is hidden whenever the realtime application is on, and otherwise
	    /// shown only for isN51 models.
	    /// </summary>
	    private const string categoryBaseband = "5. Baseband";
	    /// <summary>
	    /// Shares the "6." prefix with categoryAux, but the groups stay separate because the prefix
	    /// test uses the whole string. The marker group shows only with the realtime application
	    /// off.
	    /// </summary>
	    private const string categoryMarker = "6. Dual ARB Marker Utilities";
	    /// <summary>
	    /// One category holds two trigger sets, split by property name: names starting with "IQ"
	    /// appear only with the realtime application on, and the others appear only with it off.
	    /// </summary>
	    private const string categoryTrig = "7. Trigger";
	    /// <summary>
	    /// Split by the "IQ" name prefix in the same way as the trigger category, so
	    /// RealtimeAwgnEnabled and IQRealtimeAwgnEnabled never appear together.
	    /// </summary>
	    private const string categoryNoise = "8. Real-time AWGN Setup";
        /// <summary>
        /// The AUX group is visible only while RealtimeApplicationEnabled is true.
        /// </summary>
        private const string categoryAux = "6. AUX IO Global Controls";
        /// <summary>
        /// DoCouplings shows this group only when SupportDemod is true. It shares the "8." prefix
        /// with categoryNoise, but the groups are kept apart by the full string.
        /// </summary>
        private const string categoryDemodConfig = "8. Demodulation Configuration";

		/// <summary>
		///  constructor for SignalGeneratorSettings.
		/// </summary>
        public SignalGeneratorSettings()
            : this(String.Empty)
		{
            // The chained address constructor has already made these assignments. This constructor
            // repeats them and then turns SupportDemod off, so the demodulation group starts
            // hidden.
            this.CanThrowException = false;
		    this.AutoClose = true;
		    // Starting false keeps IQSignalToNoiseRatioFormat and IQEbNo hidden in GuiCouplings
		    // until SnrFormatCoupling reports that the format is supported.
		    this.isSnrFormatAvailable = false;
            this.DCCalibrationEnabled = true;
            // Matches the grid default "1". For M9383B, DoCouplings later parses this string and
            // keeps it at "1" or "2".
            this.BasebandChannelAssignment = "1";

            // A false value hides the whole Demodulation Configuration group at the next
            // DoCouplings.
            this.SupportDemod = false;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="SignalGeneratorSettings"/> class.
		/// </summary>
        /// <param name="address">  The address (example "TCPIP0::10.130.63.101::inst0::INSTR" or "GPIB1::19::INSTR")</param>
        public SignalGeneratorSettings(string address)
            :base(address)
		{
            // The same base flags are set by all three constructors, so every instance starts with
            // them whichever way it is built.
            this.CanThrowException = false;
            this.AutoClose = true;
            this.isSnrFormatAvailable = false;

            // Setting this here makes the stored value agree with the grid's DefaultValue(true).
            // Without it, the field would default to false.
            this.DCCalibrationEnabled = true;
            this.BasebandChannelAssignment = "1";
        }

		/// <summary>
		/// In GPIB situation, initializes a new instance of the <see cref="SignalGeneratorSettings"/> class.
		/// </summary>
		/// <param name="gpibBoardNumber">The GPIB board number</param>
		/// <param name="gpibAddress">The GPIB address</param>
        public SignalGeneratorSettings(int gpibBoardNumber, int gpibAddress)
            : base(gpibBoardNumber, gpibAddress)
		{
		    // This constructor does not assign DCCalibrationEnabled, so dcCalibrationEnabled keeps
		    // the field default of false, while the attribute default is true.
		    this.BasebandChannelAssignment = "1";
            this.CanThrowException = false;
            this.AutoClose = true;
		    this.isSnrFormatAvailable = false;

		}


        /// <summary>
        /// Starts as a fresh InstrumentOptions so that GuiCouplings can query HasHEC, HasAltPower,
        /// FwVersion and IsOptionInstalled before any connection. CreateSession and InitializeRange
        /// replace it with options built from the hardware resource.
        /// </summary>
        private InstrumentOptions instrumentOptions = new InstrumentOptions();

        /// <summary>
        /// Creates the session.
        /// </summary>
        /// <param name="resource">Hardware resource.</param>
        public override void CreateSession(HardwareResource resource)
        {
            // The base session is created before options and ranges are read, so both see the
            // resource in the state that call leaves it.
            base.CreateSession(resource);
            // The options are rebuilt on each session. Later DoCouplings calls read them to decide
            // the M9420A port choices, VCO and reference lock state, and the firmware-gated
            // visibility.
            instrumentOptions = InstrumentOptionsFactory.BuildOptions(resource);
            // This updates the shared instrumentRange, which every clip in DoCouplings reads.
            instrumentRange.SetRangeOnConnected(this);
        }

        /// <summary>
        /// Lets another SignalGenerator connection supply the ranges. Options are rebuilt only when
        /// that connection's hardware resource reports Connected, and otherwise the previous
        /// instrumentOptions stay. SetRangeOnConnected runs in both cases.
        /// </summary>
        public virtual void InitializeRange(SignalGenerator connection)
        {
            if (connection.HardwareResource.Connected)
            {
                instrumentOptions = InstrumentOptionsFactory.BuildOptions(connection.HardwareResource);
            }
            instrumentRange.SetRangeOnConnected(connection);
        }
        /// <summary>
        /// Holds the per-model numeric limits and port lists read by DoCouplings. SetValuesByType
        /// reloads it when the model changes, and the M9410A branch overwrites Min_RF_FREQ and
        /// Max_RF_FREQ in place from the selected port.
        /// </summary>
        private InstrumentRange instrumentRange = new InstrumentRange();
        
        // Configuration

        /// <summary>
        /// Instrument model number.
        /// </summary>
        /// <value>
        /// The instrument model number.
        /// </value>
        /// <seealso cref="InstrumentModelNumber"/>
        [RefreshProperties(RefreshProperties.All)]
        [System.ComponentModel.DefaultValue(InstrumentModelNumber.N5182B)]
        [RtfDescription("SignalGeneratorInstrumentModelNumberDescr")]
        [GrayOut(true)]
        [Category(categoryConfig)]
        [DisplayName("Instrument Model Number")]
        public override InstrumentModelNumber InstrumentModelNumber
        {
            // A change to this value seen by DoCouplings reloads instrumentRange, and the model
            // flags in GuiCouplings then decide which groups appear. RefreshProperties.All makes
            // the grid requery every property after an edit, which is needed because visibility
            // depends on the model.
            get { return instrumentModelNumber; }
            set { instrumentModelNumber = value; }
        }
        /// <summary>
        /// Matches the DefaultValue attribute. N5182B is also the only model for which DoCouplings
        /// leaves RealtimeApplicationEnabled unchanged.
        /// </summary>
        private InstrumentModelNumber instrumentModelNumber = InstrumentModelNumber.N5182B;

        #region DCCalibrationEnabled
        /// <summary>
        /// Enables or turns off DC calibration before each measurement.
        /// </summary>
        /// <value>
        /// <c>true</c> if DCCalibrationEnabled; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(true)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Position(40)]
        [Category(categoryConfig)]
        [DisplayName("Perform DC I/Q Calibration")]
        [Description("Enables or disables DC calibration.")]
        public override bool DCCalibrationEnabled
        {
            // GuiCouplings shows this only for N5182B, N5182A, E8267D, E4438C and M9383B.
            get { return this.dcCalibrationEnabled; }
            set { this.dcCalibrationEnabled = value; }
        }
        /// <summary>
        /// Has no initializer. The value comes from the constructor used, as set out above.
        /// </summary>
        private bool dcCalibrationEnabled;
        #endregion
        #region BasebandChannelAssignment
        /// <summary>
        /// assign baseband channels for MBBG.
        /// </summary>
        /// <value>
        /// The assigned baseband channel.
        /// </value>
        [DisplayName("Baseband Channel Assignment")] 
        [DefaultValue("1")]
        [Browsable(true)]
        [RtfDescription("BasebandChannelAssignment")] 
        [Position(60)]
        [Category(categoryConfig)]
        public override string BasebandChannelAssignment
        {
            // Stored as free text. It is visible only for M9383B, and for that model DoCouplings
            // rewrites it to "1" or "2" on every pass.
            get { return this.basebandChannelAssignment; }
            set { this.basebandChannelAssignment = value; }
        }
        /// <summary>
        /// This is null until a constructor assigns "1".
        /// </summary>
        private string basebandChannelAssignment;
        #endregion

        //basic
		#region Frequency
		[RtfDescription("SignalGeneratorFrequencyDescr")]
		[Position(10)]
		[DefaultValue(6.0E+09)]
		[Category(categoryBasic)]
        [TypeConverter(typeof(SGFrequencyConverter))]
        public override double Frequency
		{
            // DoCouplings clips this to the instrumentRange RF limits at a 0.01 step argument.
            // With the realtime application on, it then raises the value to at least 5e6, so 1e6
            // becomes 5e6.
            get { return frequency; }
            set { frequency = value; }
		}
		/// <summary>
		/// Hertz; 6E+9 equals the DefaultValue(6.0E+09) above, so a fresh instance shows as
		/// unmodified in the grid.
		/// </summary>
		private double frequency = 6E+9;
        #endregion
        #region Amplitude
		/// <summary>
		/// The value is in dBm, according to DBmConverter. DoCouplings clips it between
		/// Min_RF_AMPTD and Max_RF_AMPTD from instrumentRange.
		/// </summary>
		[RtfDescription("SignalGeneratorAmplitudeDescr")]
        [TypeConverter(typeof(DBmConverter))]
        [DefaultValue(-10.0)]
		[Category(categoryBasic)]
		[Position(20)]		
		public override double Amplitude
		{
            get { return amplitude; }
            set { amplitude = value; }
		}
		/// <summary>
		/// This matches DefaultValue(-10.0). It is set before any range is known, so it is only
		/// clipped at the first DoCouplings.
		/// </summary>
		private double amplitude = -10;
        #endregion
        #region RFOutputEnabled
        /// <summary>
        /// Enables or disables the RF output.
        /// </summary>
        /// <value>
        /// <c>true</c> if the RF output is on; otherwise, <c>false</c>.
        /// </value>
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Position(30)]
        [Category(categoryBasic)]
        [DefaultValue(true)]
        [RtfDescription("SignalGeneratorRFOutputDescr")]
        [DisplayName("RF Output")]
        public override bool RFOutputEnabled
        {
            // This is a plain on/off value. Nothing in DoCouplings or GuiCouplings changes or
            // locks it.
            get { return this.rfOutputEnabled; }
            set { this.rfOutputEnabled = value; }
        }
        private bool rfOutputEnabled = true;
        #endregion
        #region RfOutputPort
        /// <summary>
        /// Gets or sets the rf output port type.
        /// </summary>
        /// <value>
        /// The rf output port.
        /// </value>
        [DefaultValue(RfOutputPortType.RFO)]
        [Category(categoryBasic)]
        [Position(60)]
        [DisplayName("RF Output Port")]
        [RtfDescription("SignalGeneratorRFOutputPortDescr")]
        public override RfOutputPortType RfOutputPort
        {
            // This is visible only for isEsg models, E6640A and E6650A. It has the same Position
            // and display name as the two Vxt port properties, and only one of the three is shown
            // for any given model.
            get { return this.rfOutputPortType; }
            set { this.rfOutputPortType = value; }
        }
        private RfOutputPortType rfOutputPortType = RfOutputPortType.RFO;
        #endregion
        #region HdRfOutputPort
        /// <summary>
        /// Gets or sets the hd rf output port type.
        /// </summary>
        /// <value>
        /// The hd rf output port type.
        /// </value>
        [DisplayName("Half Duplex - RF Output Port")]
        [RtfDescription("SignalGeneratorHdRFOutputPortDescr")]
        [Position(70)]
        [Category(categoryBasic)]
        [DefaultValue(HdRfOutputPortType.RFIO4)]
        public override HdRfOutputPortType HdRfOutputPort
        {
            // Shown under the same isEsg condition as RfOutputPort.
            get { return this.hdRfOutputPortType; }
            set { this.hdRfOutputPortType = value; }
        }
        private HdRfOutputPortType hdRfOutputPortType = HdRfOutputPortType.RFIO4;
        #endregion
        #region RfOutputPort
        /// <summary>
        /// Gets or sets the rf output port type.
        /// </summary>
        /// <value>
        /// The rf output port.
        /// </value>
        [Category(categoryBasic)]
        [Position(60)]
        [RtfDescription("SignalGeneratorRFOutputPortVxtDescr")]
        [DisplayName("RF Output Port")]
        [DefaultValue(RfOutputPortTypeVxt.RFO)]
        public override RfOutputPortTypeVxt RfOutputPortVxt
        {
            // This is visible only for M9420A. For that model, DoCouplings narrows its choices by
            // the installed options: RFO alone, RFO with RFHD when HDX is installed, RFO with RFFD
            // when FDX is installed, or all three when both are installed.
            get { return this.rfOutputPortVxt; }
            set { this.rfOutputPortVxt = value; }
        }
        private RfOutputPortTypeVxt rfOutputPortVxt = RfOutputPortTypeVxt.RFO;
        #endregion
        #region RfOutputPortVxt2
        /// <summary>
        /// Gets or sets the rf output port type.
        /// </summary>
        /// <value>
        /// The rf output port.
        /// </value>
        [Category(categoryBasic)]
        [DisplayName("RF Output Port")]
        [Position(60)]
        [DefaultValue("RFO")]
        [RtfDescription("SignalGeneratorRFOutputPortVxt2Descr")]
        [TypeConverter(typeof(StringChoiceTypeConverter))]
        public override string RfOutputPortVxt2
        {
            // This is visible only for M9410A. Its drop-down list comes from the
            // StringChoiceTypeConverter that DoCouplings builds from
            // instrumentRange.RfOutputPortVxt2, because the attribute-created converter lists only
            // an empty string. The chosen string also selects the RF frequency limits.
            get { return this.rfOutputPortVxt2; }
            set { this.rfOutputPortVxt2 = value; }
        }
        /// <summary>
        /// Matches DefaultValue("RFO"). If the M9410A port list has no "RFO" entry, the
        /// frequency-limit loop in DoCouplings finds no match for it.
        /// </summary>
        private string rfOutputPortVxt2 = "RFO";
        #endregion

        // I/Q
        #region InternalChannelCorrection
        /// <summary>
        /// Performs internal channel correction.
        /// </summary>
        /// <value>
        /// <c>true</c> if internal channel correction; <c>false</c> if external channel correction
        /// </value>
        [DisplayName("Internal Channel Correction")]
        [Category(categoryIQ)]
        [Position(5)]
        [RtfDescription("SignalGeneratorInternalChannelCorrectionDescr")]
        [DefaultValue(false)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RefreshProperties(RefreshProperties.All)]
         public override bool InternalChannelCorrection
        {
            // This is visible for N5182B and M9383B, and for M9383B it is relabeled "RF Flatness
            // Correction". DoCouplings sets it to true when the model changes to M9383B.
            get { return internalChannelCorrection; }
            set { internalChannelCorrection = value; }
        }
        bool internalChannelCorrection = false;
         #endregion
        #region IQAdjustmentsEnabled
        /// <summary>
        /// Enables or disables i/q adjustments.
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [Category(categoryIQ)]
        [DisplayName("I/Q Adjustments")]
        [Position(10)]
        [RtfDescription("SignalGeneratorI/QAdjustmentsDescr")]
        [DefaultValue(false)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public override bool IQAdjustmentsEnabled
        {
            // When this is false, GuiCouplings makes IOffset, QOffset, IQGainBalance,
            // QuadratureAngleAdjustment, IQTimingSkewPath, IQSkew and IQDelay read-only.
            // RefreshProperties.All lets the grid show that change at once.
            get { return iqAdjustmentsEnabled; }
            set { iqAdjustmentsEnabled = value; }
        }
        bool iqAdjustmentsEnabled = false;
       #endregion
        #region IOffset
        /// <summary>
        /// I offset.
        /// </summary>
        /// <value>
        /// The I offset.
        /// <para>Range:-50.000 % to 50.000 %</para>
        /// </value>
        [Position(20)]
        [Category(categoryIQ)]
        [DisplayName("I Offset")]
        [RtfDescription("SignalGeneratorIOffsetDescr")]
        [TypeConverter(typeof(PercentConverter<Digit.D3>))]
        [DefaultValue(0.0)]
        public override double IOffset
        {
            // Percent value. DoCouplings clips it between instrumentRange.Min_IQOffset and
            // Max_IQOffset with a 0.025 step argument.
            get { return this.iOffset; }
            set { this.iOffset = value; }
        }
        private double iOffset = 0.0;
        #endregion
        #region QOffset
        /// <summary>
        /// Q offset.
        /// </summary>
        /// <value>
        /// The Q offset.
        /// <para>Range:-50.000 % to 50.000 %</para>
        /// </value>
        [TypeConverter(typeof(PercentConverter<Digit.D3>))]
        [Position(30)]
        [DefaultValue(0.0)]
        [Category(categoryIQ)]
        [DisplayName("Q Offset")]
        [RtfDescription("SignalGeneratorQOffsetDescr")]
        public override double QOffset
        {
            // DoCouplings clips this to the same Min_IQOffset and Max_IQOffset pair as IOffset.
            get { return this.qOffset; }
            set { this.qOffset = value; }
        }
        private double qOffset = 0.0;
        #endregion
        #region IQGainBalance
        /// <summary>
        /// I/Q gain balance.
        /// </summary>
        /// <value>
        /// The I Q gain balance.
        /// <para>Range:-0.6 dB to 0.6 dB</para>
        /// </value>
        [TypeConverter(typeof(DBConverter<Digit.D3>))]
        [RtfDescription("SignalGeneratorI/QGainBalanceDescr")]
        [Category(categoryIQ)]
        [DisplayName("I/Q Gain Balance")]
        [Position(40)]
        [DefaultValue(0.0)]
        public override double IQGainBalance
        {
            // The setter stores the value unchecked. DoCouplings later clips it between
            // Min_IQ_GAIN_BALANCE and Max_IQ_GAIN_BALANCE, passing no step argument.
            get { return this.iqGainBalance; }
            set { 
                this.iqGainBalance = value; 
            }
        }
        private double iqGainBalance = 0.0;
        #endregion
        #region QuadratureAngleAdjustment
        /// <summary>
        /// Quadrature angle adjustment.
        /// </summary>
        /// <value>
        /// The quadrature angle adjustment.
        /// <para>Range:-5ｰ to +5</para>
        /// </value>
        [TypeConverter(typeof(DegreeConverter<Digit.D2>))]
        [Category(categoryIQ)]
        [RtfDescription("SignalGeneratorQuadratureAngleAdjustmentDescr")]
        [DisplayName("Quadrature Angle Adjustment")]
        [Position(50)]
        [DefaultValue(0.0)]
        public override double QuadratureAngleAdjustment
        {
            // Degrees. DoCouplings clips it to the instrumentRange quadrature limits with a 0.01
            // step argument.
            get { return this.quadratureAngleAdjustment; }
            set { this.quadratureAngleAdjustment = value; }
        }
        private double quadratureAngleAdjustment = 0.0;
        #endregion
        #region IQTimingSkewPath
        /// <summary>
        /// Gets or sets the IQ timing skew path type.
        /// </summary>
        /// <value>
        /// The iq timing skew path type.
        /// </value>
        [DefaultValue(IQTimingSkewPath.RF)]
        [Position(60)]
        [Category(categoryIQ)]
        [RtfDescription("SignalGeneratorI/QTimingSkewPathDescr")]
        [DisplayName("I/Q Timing Skew Path")]
        public override IQTimingSkewPath IQTimingSkewPath
        {
            // GuiCouplings sets this property's read-only state twice: first from
            // IQAdjustmentsEnabled, then from isE82. It is also hidden whenever the realtime
            // application is on.
            get { return iqTimingSkewPath; }
            set { iqTimingSkewPath = value; }
        }
        private IQTimingSkewPath iqTimingSkewPath = IQTimingSkewPath.RF;
        #endregion
        #region IQCorrectionOptimizedPath
         /// <summary>
        /// Gets or sets the IQ correction optimized path type.
        /// </summary>
        /// <value>
        /// The iq correction optimized path type.
        /// </value>
        [RtfDescription("SignalGeneratorI/QCorrectionOptimizedPathDescr")]
        [DefaultValue(IQCorrectionOptimizedPath.RFOutput)]
        [Category(categoryIQ)]
        [DisplayName("I/Q Correction Optimized Path")]
        [Position(70)]
        public override IQCorrectionOptimizedPath IQCorrectionOptimizedPath
        {
            // GuiCouplings makes this read-only for isE82 models and hides it for M9381A.
            get { return iqCorrectionOptimizedPath; }
            set { iqCorrectionOptimizedPath = value; }
        }
        private IQCorrectionOptimizedPath iqCorrectionOptimizedPath = IQCorrectionOptimizedPath.RFOutput;
        #endregion

        #region IQSkew
        /// <summary>
        /// I/Q skew.
        /// </summary>
        /// <value>
        /// The I/Q skew.
        /// <para>Range:-500.00 ps to 500.00 ps</para>
        /// </value>
        [Position(80)]
        [RtfDescription("SignalGeneratorI/QSkewDescr")]
        [TypeConverter(typeof(SGShortTimeConverter))]
        [DisplayName("I/Q Skew")]
        [Category(categoryIQ)]
        [DefaultValue(0.0)]
        public override double IQSkew
        {
            // DoCouplings clips this between Min_IQ_TimingSkew and Max_IQ_TimingSkew.
            get { return this.iqSkew; }
            set { this.iqSkew = value; }
        }
        double iqSkew = 0.0;
        #endregion
        #region IQDelay
        /// <summary>
        /// I/Q delay.
        /// </summary>
        /// <value>
        /// The I/Q delay.
        /// <para> Range:-100 ms to 100 ms</para>
        /// </value>
        [Position(90)]
        [Category(categoryIQ)]
        [RtfDescription("SignalGeneratorI/QDelayDescr")]
        [TypeConverter(typeof(SGShortTimeConverter))]
        [DefaultValue(0.0)]
        [DisplayName("I/Q Delay")]
        public override double IQDelay
        {
            // DoCouplings clips this between Min_IQ_DELAY and Max_IQ_DELAY.
            get { return this.iqDelay; }
            set { this.iqDelay = value; }
        }
        double iqDelay = 0.0;
        #endregion
        #region IQSwap
        /// <summary>
        /// Swap I/Q
        /// </summary>
        /// <value>
        /// <c>true</c> if I/Q swapped; otherwise, <c>false</c>.
        /// </value>
        [Position(100)]
        [RtfDescription("SignalGeneratorI/QSwap")]
        [DefaultValue(false)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("Swap I/Q")]
        [Category(categoryIQ)]
        public override bool IQSwap
        {
            // Shown only for M9383B.
            get { return iqSwap; }
            set { iqSwap = value; }
        }
        bool iqSwap = false;
        #endregion

        #region OptimizeDynamicRangeWithOBW
        /// <summary>
        /// Gets or sets a value indicating whether [optimize dynamic range with OBW].
        /// </summary>
        [Category(categoryIQ)]
        [RtfDescription("SignalGeneratorOptimizeDynamicRangeWithOBW")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(true)]
        [DisplayName("Optimize Dynamic Range with OBW")]
        [Position(110)]
        public override bool OptimizeDynamicRangeWithOBW
        {
            // Shown only for M9383B. It is a plain flag that no coupling writes.
            get { return optimizeDynamicRangeWithOBW; }
            set { optimizeDynamicRangeWithOBW = value; }
        }
        bool optimizeDynamicRangeWithOBW = true;
        #endregion

        // ALC
        #region AlcAuto
        /// <summary>
        /// Enables or disables automatic ALC availability calculations in Auto Level Control mode for M9383B.
        /// </summary>
        /// <value>
        /// <c>true</c> if automatic available; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(true)]
        [DisplayName("ALC Auto")]
        [RtfDescription("SignalGeneratorALCAutoDescr")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Category(categoryAlc)]
        [Position(5)]
        public override bool AlcAuto
        {
            // This is visible only for M9383B. While it is true for that model, DoCouplings forces
            // AlcEnabled off, PowerSearchAuto on and AlcBandwidth to VerySlow, and GuiCouplings
            // makes all three read-only.
            get { return alcAuto; }
            set { alcAuto = value; }
        }
        bool alcAuto = true;
        #endregion
        #region AlcEnabled
        /// <summary>
        /// Enables or disables use of leveled ALC circuits (auto level control).
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [Position(10)]
        [Category(categoryAlc)]
        [DefaultValue(true)]
        [RtfDescription("SignalGeneratorALCDescr")]
        [DisplayName("ALC")]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        public override bool AlcEnabled
        {
            // When ALC is on, GuiCouplings makes PowerSearchReference and RFDuringPowerSearch
            // read-only. For M9381A, ALC on is also what shows AlcHoldMode.
            get { return alcEnabled; }
            set { alcEnabled = value; }
        }
        bool alcEnabled = true;
        #endregion
        #region AlcHoldMode
        /// <summary>
        /// Gets or sets the ALC hold mode.
        /// </summary>
        /// <value>
        /// The ALC hold mode.
        /// </value>
        [Position(15)]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("ALC Hold Mode")]
        [Category(categoryAlc)]
        [DefaultValue(AlcHoldMode.TrackOnMarker)]
        [RtfDescription("M9381AlcHoldModeDesc")]
        [TypeConverter(typeof(EnumDescConverter))]
        public override AlcHoldMode AlcHoldMode
        {
            // Visible only for M9381A with ALC on and the realtime application off.
            get { return alcHoldMode; }
            set { alcHoldMode = value; }
        }
        AlcHoldMode alcHoldMode = AlcHoldMode.TrackOnMarker;
        #endregion
        #region AlcTriggerSource
        /// <summary>
        /// Gets or sets the ALC trigger source bus.
        /// </summary>
        /// <value>
        /// The ALC trigger source bus.
        /// </value>
        [Category(categoryAlc)]
        [RefreshProperties(RefreshProperties.All)]
        [RtfDescription("M9381AlcTrggierSourceDesc")]
        [DisplayName("ALC Trigger Source Bus")]
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(14)]
        [DefaultValue(AlcTriggerSource.Auto)]
        public override AlcTriggerSource AlcTriggerSource
        {
            // Position 14 puts this property ahead of AlcHoldMode at 15 in the grid. It is visible
            // only for M9381A with the realtime application off.
            get { return alcTriggerSource; }
            set { alcTriggerSource = value; }
        }
        AlcTriggerSource alcTriggerSource = AlcTriggerSource.Auto;
        #endregion
        #region AlcBandwidth
        /// <summary>
        /// Controls ALC.
        /// <seealso cref="Agilent.SS.Framework.AlcBandwidth"/>
        /// </summary>
        [Category(categoryAlc)]
        [DefaultValue(AlcBandwidth.BwAuto)]
        [RtfDescription("SignalGeneratorALCBandwidthDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("ALC Bandwidth")]
        [Position(20)]
        public override AlcBandwidth AlcBandwidth
        {
            // DoCouplings limits the choices by model. E8267D, E4438C, N5182B and M9383B each get
            // their own list, and every other model gets only BwAuto. It is read-only unless the
            // model is isE82 or N5182B, or M9383B with AlcAuto off.
            get { return alcLoopBandwidth; }
            set { alcLoopBandwidth = value; }
        }
        AlcBandwidth alcLoopBandwidth = AlcBandwidth.BwAuto;
        #endregion

        #region PowerSearchReference
        /// <summary>
        /// Get or set the power search reference.
        /// </summary>
        /// <value>The power search reference.</value>
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorPowerSearchReferenceDescr")]
        [Category(categoryAlc)]
        [DisplayName("Power Search Reference")]
        [Position(30)]
        [DefaultValue(PowerSearchReference.Fixed)]
        public override PowerSearchReference PowerSearchReference
        {
            // This is read-only unless the model is isN51, and it is also read-only while ALC is
            // on. It is hidden for M9383B.
            get { return powerSearchReference; }
            set { powerSearchReference = value; }
        }
        private PowerSearchReference powerSearchReference = PowerSearchReference.Fixed;
        #endregion
        #region RFDuringPowerSearch
        /// <summary>
        /// Get or set the RF level during power search.
        /// </summary>
        /// <value>The RF level during power search.</value>
        [DefaultValue(RFDuringPowerSearch.Normal)]
        [Category(categoryAlc)]
        [Position(40)]
        [DisplayName("RF During Power Search")]
        [RtfDescription("SignalGeneratorRFDuringPowerSearchDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        public override RFDuringPowerSearch RFDuringPowerSearch
        {
            // This is read-only while ALC is on or when the model is neither isN51 nor isPxi. It
            // is hidden for M9381A, M9383B and the ESG/VXT models.
            get { return rfDuringPowerSearch; }
            set { rfDuringPowerSearch = value; }
        }
        private RFDuringPowerSearch rfDuringPowerSearch = RFDuringPowerSearch.Normal;
        #endregion

        #region PowerSearchAuto
        /// <summary>
        /// Enables or disables automatic power search mode for the M9383B.
        /// </summary>
        /// <value>
        /// <c>true</c> if powerSearchAuto; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Power Search Auto")]
        [RtfDescription("SignalGeneratorPowerSearchAuto")]
        [DefaultValue(true)]
        [Category(categoryAlc)]
        [Position(110)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public override bool PowerSearchAuto
        {
            // This is visible only for M9383B, where it is locked on while AlcAuto is true.
            get { return powerSearchAuto; }
            set { powerSearchAuto = value; }
        }
        bool powerSearchAuto = true;
        #endregion

        // baseband
        //Modulation Source for ARB
        #region SampleClock (Waveform Clock)
        /// <summary>
        /// Sample clock.
        /// </summary>
        /// <value>
        /// The sample clock.
        /// <para>Range:250th to 100.000 MHZ</para>
        /// </value>
        [TypeConverter(typeof(SampleRateConverter))]
        [RtfDescription("SignalGeneratorARBSampleClockDescr")]
        [DisplayName("Sample Clock")]
        [Position(10)]
        [DefaultValue(1.0E+08)]
        [Category(categoryBaseband)]
        public override double SampleClock
        {
            // Hertz. DoCouplings clips it to the instrumentRange sample-clock limits, and a
            // clipped value above 50e6 forces NoiseBandFactor to 1. GuiCouplings hides it when the
            // realtime application is on; otherwise it shows it and applies SetGrayOut.
            get { return sampleClock; }
            set { sampleClock = value; }
        }
        /// <summary>
        /// At 1E+8 this default is above 50e6, so DoCouplings sets NoiseBandFactor to 1 until the
        /// sample clock is lowered.
        /// </summary>
        private double sampleClock = 1E+8; //Hz
        #endregion
        #region VcoClock (​VCO Reference)
        /// <summary>
        /// VCO reference clock.
        /// </summary>
        [DisplayName("VCO Clock")]
        [RtfDescription("SignalGeneratorVCOClockDescr")]
        [DefaultValue(VcoClock.Internal)]
        [Category(categoryBaseband)]
        [Position(20)]
        public override VcoClock VcoClock
        {
            // This is read-only unless instrumentOptions reports HEC. It is explicitly shown for
            // M9381A and the ESG/VXT models.
            get { return vcoClock; }
            set { vcoClock = value; }
        }
        private VcoClock vcoClock = VcoClock.Internal;
        #endregion
        #region RuntimeScaling
        /// <summary>
        /// Waveform runtime scaling.
        /// </summary>
        /// <value>
        /// The runtime scaling.
        /// <para>Range:1 to 100 %</para>
        /// </value>
        [Category(categoryBaseband)]
        [Position(30)]
        [TypeConverter(typeof(PercentConverter))]
        [DisplayName("Waveform Runtime Scaling")]
        [DefaultValue(70.0)]
        [RtfDescription("SignalGeneratorWaveformRuntimeScalingDescr")]
        public override double RuntimeScaling
        {
            // Percent value, clipped to 1..100. For E6640A, M9420A, M9410A and E6650A, DoCouplings
            // writes 70 into the backing field on every pass, and GuiCouplings makes it read-only
            // for the ESG/VXT models, so those models stay at 70.
            get { return runtimeScaling; }
            set { runtimeScaling = value; }
        }
        private double runtimeScaling = 70;
        #endregion
        #region IQModFilter
        /// <summary>
        /// Gets or sets the IQ modulation filter type.
        /// </summary>
        /// <value>
        /// The iq modulation filter type.
        /// </value>
        [Position(40)]
        [RtfDescription("SignalGeneratorI/QModulationFilterDescr")]
        [DefaultValue(IQModFilter.Auto)]
        [TypeConverter(typeof(EnumDescConverter))]
        [Category(categoryBaseband)]
        [DisplayName("I/Q Modulation Filter")]
        public override IQModFilter IQModFilter
        {
            // Read-only unless the model is isE82.
            get { return iqModFilter; }
            set { iqModFilter = value; }
        }
        IQModFilter iqModFilter = IQModFilter.Auto;
        #endregion
        #region IQOutputFilter
        /// <summary>
        /// Gets or sets the IQ output filter type.
        /// </summary>
        /// <value>
        /// The iq output filter type.
        /// </value>
        [Category(categoryBaseband)]
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(50)]
        [DefaultValue(IQOutputFilter.Auto)]
        [RtfDescription("SignalGeneratorI/QOutputFilterDescr")]
        [DisplayName("I/Q Output Filter")]
        public override IQOutputFilter IQOutputFilter
        {
            // Read-only unless the model is isE82, the same rule as IQModFilter.
            get { return iqOutputFilter; }
            set { iqOutputFilter = value; }
        }
        IQOutputFilter iqOutputFilter = IQOutputFilter.Auto;
        #endregion
        #region IQModulationAttenuationMode
        /// <summary>
        /// Gets or sets the IQ modulation attenuation mode type.
        /// </summary>
        /// <value>
        /// The IQ attenuation mode.
        /// </value>
        [Category(categoryBaseband)]
        [Position(60)]
        [DefaultValue(IQModulationAttenuationMode.Auto)]
        [RtfDescription("SignalGeneratorModulationAttenuationModeDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("Modulation Attenuation Mode")]
        public override IQModulationAttenuationMode IQModulationAttenuationMode
        {
            // While this is Auto, IQModulationAttenuation is read-only. Both properties are
            // visible only for isN51 models with the realtime application off.
            get { return iqModulationAttenuationMode; }
            set { iqModulationAttenuationMode = value; }
        }
        IQModulationAttenuationMode iqModulationAttenuationMode = IQModulationAttenuationMode.Auto;
        #endregion
        #region IQModulationAttenuation
        /// <summary>
        /// Modulation attenuation.
        /// </summary>
        [DefaultValue(6.0)]
        [Position(70)]
        [Category(categoryBaseband)]
        [RtfDescription("SignalGeneratorModulationAttenuationDescr")]
        [TypeConverter(typeof(DBConverter))]
        [DisplayName("Modulation Attenuation")]
        public override double IQModulationAttenuation
        {
            // DoCouplings clips this between Min_ATT_VALUE and Max_ATT_VALUE with a 0.01 step
            // argument.
            get { return iqModulationAttenuation; }
            set { iqModulationAttenuation = value; }
        }
        double iqModulationAttenuation = 6.0;
        #endregion
        #region HighCrestEnabled
        /// <summary>
        /// GuiCouplings makes this read-only for every model except isE82.
        /// </summary>
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RtfDescription("SignalGeneratorHighCrestModeDescr")]
        [Category(categoryBaseband)]
        [DisplayName("High Crest Mode")]
        [Position(80)]
        [DefaultValue(false)]
        public override bool HighCrestEnabled
        {
            get { return highCrestEnabled; }
            set { highCrestEnabled = value; }
        }
        bool highCrestEnabled = false;
        #endregion
        #region ArbReference
        /// <summary>
        /// ReferenceFrequency's lock state depends on this value, which is why this property
        /// refreshes the grid. The property itself is read-only when HEC is present or the model is
        /// not isE82.
        /// </summary>
        [DefaultValue(Reference.Internal)]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("ARB Reference")]
        [Position(90)]
        [Category(categoryBaseband)]
        [RtfDescription("SignalGeneratorARBReferenceDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        public override Reference ArbReference
        {
            get { return arbReference; }
            set { arbReference = value; }
        }
        private Reference arbReference = Reference.Internal;

        #endregion
        #region ReferenceFrequency
        /// <summary>
        /// RF ReferenceFrequency clock output.
        /// </summary>
        /// <value>
        /// The RF ReferenceFrequency clock output.
        /// <para>Range:250000.0HZ to 100.000 MHZ</para>
        /// </value>
        [Category(categoryBaseband)]
        [DefaultValue(1.0E+07)]
        [DisplayName("Reference Frequency")]
        [Position(100)]
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [RtfDescription("SignalGeneratorReferenceFrequencyDescr")]
        public override double ReferenceFrequency
        {
            // Editable only when there is no HEC, the model is isE82 and ArbReference is not
            // Internal; for example, E4438C without HEC and with Internal stays read-only.
            // DoCouplings clips the value to 0.25e6..100e6.
            get { return referenceFrequency; }
            set { referenceFrequency = value; }
        }
        /// <summary>
        /// 10E+6 is 1.0E+07, so the field matches its DefaultValue attribute.
        /// </summary>
        private double referenceFrequency = 10E+6;
        #endregion


        //Filter

        #region ModulationFilterEnabled
        /// <summary>
        /// modulation filter enabled.
        /// Options - ON, OFF.
        /// </summary>
        [Browsable(false)]
        public override bool ModulationFilterEnabled
        {
            // Browsable(false) keeps this out of the grid. No coupling reads or writes it.
            get { return this.modulationFilterEnabled; }
            set { this.modulationFilterEnabled = value; }
        }
        private bool modulationFilterEnabled = false;
        #endregion
        #region ModulationFilterType
        /// <summary>
        /// modulation filter type.
        /// Options - NONE, GAUSSIAN, RAISEDCOSINE, ROOTNYQUIST, EASECONLOWPASS, IQFILTER1, IQFILTER2, RC2.
        /// </summary>
        [Browsable(false)]
        public override ModulationFilter ModulationFilterType
        {
            // Hidden from the grid, like the other modulation filter settings. The stored value is
            // passed on unchanged.
            get { return this.modulationFilter; }
            set { modulationFilter = value; }
        }
        /// <summary>
        /// RootNyquist is used until something assigns another filter.
        /// </summary>
        private ModulationFilter modulationFilter = ModulationFilter.RootNyquist;
        #endregion
        #region ModulationFilterFactor
        /// <summary>
        /// alpha filter parameter 0.0001 - 1.0.
        /// </summary>
        [Browsable(false)]
        public override double ModulationFilterFactor
        {
            // The setter does not check the range stated in the summary, and DoCouplings does not
            // clip this value.
            get { return this.modulationFilterFactor; }
            set { modulationFilterFactor = value; }
        }
        /// <summary>
        /// 0.35 is the factor used until it is reassigned.
        /// </summary>
        private double modulationFilterFactor = 0.35;
        #endregion

        #region MarkerRoutingPulse
        /// <summary>
        /// Pulse / RF Blanking.
        /// </summary>
        /// <value>
        /// <see cref="Agilent.SS.Framework.MarkerRouting"/>.
        /// </value>
        [DisplayName("Pulse/RF Blanking")]
        [RtfDescription("SignalGeneratorPulse/RFBlankingDescr")]
        [DefaultValue(MarkerRouting.None)]
        [Category(categoryMarker)]
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(10)]
        public override MarkerRouting MarkerRoutingPulse
        {
            // No coupling changes this. It appears wherever the marker group is shown.
            get { return this.markerRoutingPulse; }
            set { this.markerRoutingPulse = value; }
        }
        private MarkerRouting markerRoutingPulse = MarkerRouting.None;

		/// <summary>
		/// controlType.ALC_HOLD.
		/// </summary>
		/// <value>
		/// <see cref="Agilent.SS.Framework.MarkerRouting"/>.
		/// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(20)]
        [DefaultValue(MarkerRouting.None)]
        [RtfDescription("SignalGeneratorALCHoldDescr")]
        [DisplayName("ALC Hold")]
        [Category(categoryMarker)]
        public override MarkerRouting MarkerRoutingAlcHold
        {
            // Hidden for M9381A.
            get { return this.markerRoutingAlcHold; }
            set { this.markerRoutingAlcHold = value; }
        }
        private MarkerRouting markerRoutingAlcHold = MarkerRouting.None;

        /// <summary>
        /// controlType.ALTERNATE_AMPLITUDE.
        /// </summary>
        /// <value>
        /// <see cref="Agilent.SS.Framework.MarkerRouting"/>.
        /// </value>
        [Position(30)]
        [Category(categoryMarker)]
        [DefaultValue(MarkerRouting.None)]
        [RtfDescription("SignalGeneratorAlternateAmplitudeDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("Alternate Amplitude")]
        public override MarkerRouting MarkerRoutingAlternateAmplitude
        {
            // This is read-only unless instrumentOptions reports HasAltPower. It is hidden for
            // M9383B, M9381A and the ESG/VXT models.
            get { return this.markerRoutingAlternateAmplitude; }
            set { this.markerRoutingAlternateAmplitude = value; }
        }
        private MarkerRouting markerRoutingAlternateAmplitude = MarkerRouting.None;

        #endregion
        #region Marker1Polarity
        /// <summary>
        /// Marker 1 polarity.
        /// </summary>
        /// <value>
        /// <see cref="Agilent.SS.Framework.Polarity"/>.
        /// </value>
        [Category(categoryMarker)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("Marker1 Polarity")]
        [Position(40)]
        [DefaultValue(Polarity.Positive)]
        [RtfDescription("SignalGeneratorMarker1PolarityDescr")]
        public override Polarity Marker1Polarity
        {
            // All four marker polarities follow the same rule: they are hidden for M9383B and
            // otherwise appear with the marker group.
            get { return this.marker1Polarity; }
            set { this.marker1Polarity = value; }
        }
        private Polarity marker1Polarity = Polarity.Positive;
        #endregion
        #region Marker2Polarity
        /// <summary>
        /// Marker 2 polarity.
        /// </summary>
        /// <value>
        /// <see cref="Agilent.SS.Framework.Polarity"/>.
        /// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [Category(categoryMarker)]
        [DisplayName("Marker2 Polarity")]
        [Position(50)]
        [DefaultValue(Polarity.Positive)]
        [RtfDescription("SignalGeneratorMarker2PolarityDescr")]
        public override Polarity Marker2Polarity
        {
            get { return this.marker2Polarity; }
            set { this.marker2Polarity = value; }
        }
        private Polarity marker2Polarity = Polarity.Positive;
        #endregion
        #region Marker3Polarity
        /// <summary>
        /// Marker 3 polarity.
        /// </summary>
        /// <value>
        /// <see cref="Agilent.SS.Framework.Polarity"/>.
        /// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("Marker3 Polarity")]
        [Category(categoryMarker)]
        [Position(60)]
        [DefaultValue(Polarity.Positive)]
        [RtfDescription("SignalGeneratorMarker3PolarityDescr")]
        public override Polarity Marker3Polarity
        {
            get { return this.marker3Polarity; }
            set { this.marker3Polarity = value; }
        }
        private Polarity marker3Polarity = Polarity.Positive;
        #endregion
        #region Marker4Polarity
        /// <summary>
        /// Marker 4 polarity.
        /// </summary>
        /// <value>
        /// <see cref="Agilent.SS.Framework.Polarity"/>.
        /// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorMarker4PolarityDescr")]
        [DisplayName("Marker4 Polarity")]
        [DefaultValue(Polarity.Positive)]
        [Category(categoryMarker)]
        [Position(70)]
        public override Polarity Marker4Polarity
        {
            get { return this.marker4Polarity; }
            set { this.marker4Polarity = value; }
        }
        private Polarity marker4Polarity = Polarity.Positive;
        #endregion

        #region TriggerType
        //Marker
        /// <summary>
        /// Gets or sets the trigger type.
        /// </summary>
        /// <value>
        /// The trigger type.
        /// </value>
        [DefaultValue(TriggerType.Continuous)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("Trigger Type")]
        [RtfDescription("SignalGeneratorTriggerTypeDescr")]
        [Category(categoryTrig)]
        [Position(10)]
        public override TriggerType TriggerType
        {
            // DoCouplings restricts the choices by model. When this is Single,
            // WaveformRepeatInSingleTrigger becomes visible on N5182B or N5182A with qualifying
            // firmware.
            get { return this.triggerType; }
            set { this.triggerType = value; }
        }
        private TriggerType triggerType = TriggerType.Continuous;
        #endregion
		#region TriggerSource
        /// <summary>
        /// Gets or sets the trigger source.
        /// </summary>
		///	<value>
		///	The trigger source.
		///	</value>
        [Category(categoryTrig)]
        [RtfDescription("SignalGeneratorTriggerSourceDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("Trigger Source")]
        [Position(20)]
        [DefaultValue(TriggerSource.External)]
        public override TriggerSource TriggerSource
        {
            // The choices depend on the model. DoCouplings also sets this to Immediate when the
            // model changes to M9383B, and to External2 for an M9410A multi-baseband master.
            get { return this.triggerSource; }
            set { this.triggerSource = value; }
        }
        private TriggerSource triggerSource = TriggerSource.External;
		#endregion
        #region externalSource
        /// <summary>
        /// Gets or sets the external source.
        /// </summary>
        /// <value>
        /// The external source.
        /// </value>
        [DisplayName("External Source")]
        [RtfDescription("SignalGeneratorExternalSourceDescr")]
        [Category(categoryTrig)]
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(30)]
        [DefaultValue(ExternalSource.PatternTriggerIn1)]
        public override ExternalSource ExternalSource
        {
            // This shares Position 30 and the display name with PxieExternalSource. This one shows
            // for isAlc models with the realtime application off, and the PXIe one shows for
            // M9381A.
            get { return this.externalSource; }
            set { this.externalSource = value; }
        }
        private ExternalSource externalSource = ExternalSource.PatternTriggerIn1;
        #endregion
        #region pxieExternalSource
        /// <summary>
        /// Gets or sets the PXIE external source.
        /// </summary>
        /// <value>
        /// The PXIE external source.
        /// </value>
        [DisplayName("External Source")]
        [TypeConverter(typeof(EnumDescConverter))]
        [Category(categoryTrig)]
        [Position(30)]
        [DefaultValue(PxieExternalSource.PXI0)]
        [RtfDescription("M9381ExternalSourceDesc")]
        public override PxieExternalSource PxieExternalSource
        {
            // Visible only for M9381A with the realtime application off.
            get { return this.pxieExternalSource; }
            set { this.pxieExternalSource = value; }
        }
        private PxieExternalSource pxieExternalSource = PxieExternalSource.PXI0;
        #endregion
		#region externalPolarity
        /// <summary>
		/// Gets or sets the external polarity.
        /// </summary>
		/// <value>
		/// The external polarity.
		/// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [Category(categoryTrig)]
        [DisplayName("External Polarity")]
        [Position(40)]
        [DefaultValue(Polarity.Negative)]
        [RtfDescription("SignalGeneratorExternalPolarityDescr")]
        public override Polarity ExternalPolarity
        {
            // The default is Negative, unlike IQExternalPolarity. A multi-baseband master sets its
            // siblings to Negative when it is an M9410A, and to Positive otherwise.
            get { return this.externalSourcePolarity; }
            set { this.externalSourcePolarity = value; }
        }
        private Polarity externalSourcePolarity = Polarity.Negative;
        #endregion
        #region externalDelayEnabled
        /// <summary>
        /// Gets or sets a value indicating whether [external delay enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [external delay enabled]; otherwise, <c>false</c>.
        /// </value>
        [Position(50)]
        [Category(categoryTrig)]
        [DisplayName("External Delay")]
        [DefaultValue(false)]
        [RtfDescription("SignalGeneratorExternalDelayDescr")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        public override bool ExternalDelayEnabled
        {
            // When this is false, ExternalDelayTime is read-only. For M9381A this flag is hidden,
            // and ExternalDelayTime is made editable regardless.
            get { return this.externalDelayEnabled; }
            set { this.externalDelayEnabled = value; }
        }
        bool externalDelayEnabled = false;
        #endregion

		#region externalDelayTime
        /// <summary>
		/// Gets or sets the external delay time.
        /// </summary>
		/// <value>
		/// The external delay time.
		/// </value>
        [Category(categoryTrig)]
        [DisplayName("External Delay Time")]
        [Position(60)]
        [DefaultValue(0.001)]
        [RtfDescription("SignalGeneratorExternalDelayTimeDescr")]
        [TypeConverter(typeof(SGShortTimeConverter<Digit.D9>))]
        public override double ExternalDelayTime
        {
            // DoCouplings clips this between Min_TrigDelayTime and Max_TrigDelayTime. The 1E-3
            // default below is in seconds.
            get { return this.externalDelayTime; }
            set { this.externalDelayTime = value; }
        }
        private double externalDelayTime = 1E-3;
        #endregion
		#region continuous
		/// <summary>
		/// Gets or sets the continuous.
		/// </summary>
		/// <value>
		/// The continuous.
		/// </value>
        [DisplayName("Continuous")]
        [Category(categoryTrig)]
        [Position(70)]
        [DefaultValue(Continuous.FreeRun)]
        [RtfDescription("SignalGeneratorContinuousDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        public override Continuous Continuous
        {
            // The choices are set per model. For M9383B they are not restricted and the property
            // is hidden. A multi-baseband master forces FreeRun (M9410A) or TriggerAndRun (other
            // models).
            get { return this.continuous; }
            set { this.continuous = value; }
        }
        private Continuous continuous = Continuous.FreeRun;
        #endregion
        #region TriggerPulseGeneration
        /// <summary>
        /// Gets or sets a value indicating whether [trigger pulse generation].
        /// </summary>
        /// <value>
        /// true: pulse output (default); false: sticky output
        /// </value>
        [Category(categoryTrig)]
        [DisplayName("Trigger Pulse Generation")]
        [Position(80)]
        [DefaultValue(true)]
        [RtfDescription("M9381TriggerPulseGenerationDescr")]
        public override bool TriggerPulseGeneration
        {
            // Visible only for M9381A with the realtime application off.
            get { return this.triggerPulseGeneration; }
            set { this.triggerPulseGeneration = value; }
        }
        private bool triggerPulseGeneration = true;

        #endregion
        #region singleTrigger
        /// <summary>
        /// Gets or sets the single trigger.
        /// </summary>
        /// <value>
        /// The single trigger.
        /// </value>
        [Position(80)]
        [Category(categoryTrig)]
        [DisplayName("Single")]
        [DefaultValue(SingleTrigger.BufferedTrigger)]
        [RtfDescription("SignalGeneratorSingleDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        public override SingleTrigger SingleTrigger
        {
            // This shares Position 80 with TriggerPulseGeneration. It is hidden for M9383B and
            // M9381A.
            get { return this.singleTrigger; }
            set { this.singleTrigger = value; }
        }
        private SingleTrigger singleTrigger = SingleTrigger.BufferedTrigger;
        #endregion

        #region SegmentAdvance
        /// <summary>
        /// Gets or sets the segment advance.
        /// </summary>
        /// <value>
        /// The segment advance.
        /// </value>
        [Position(90)]
        [Category(categoryTrig)]
        [DisplayName("Segment Advance")]
        [TypeConverter(typeof(EnumDescConverter))]
        [DefaultValue(SegmentAdvance.Continuous)]
        [RtfDescription("SignalGeneratorSegmentAdvanceDescr")]
        public override SegmentAdvance SegmentAdvance
        {
            // Hidden for M9383B and M9381A.
            get { return this.segmentAdvance; }
            set { this.segmentAdvance = value; }
        }
        private SegmentAdvance segmentAdvance = SegmentAdvance.Continuous;
        #endregion
        #region gated
        /// <summary>
        /// Gets or sets the gated.
        /// </summary>
        /// <value>
        /// The gated.
        /// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [Category(categoryTrig)]
        [DisplayName("Gated")]
        [Position(100)]
        [DefaultValue(Gated.ActiveHigh)]
        [RtfDescription("SignalGeneratorGatedDescr")]
        public override Gated Gated
        {
            // Hidden for M9383B, M9381A and the ESG/VXT models.
            get { return this.gated; }
            set { this.gated = value; }
        }
        Gated gated = Gated.ActiveHigh;
        #endregion
        #region waveformRepeatInSingleTrigger
        /// <summary>
        /// Gets or sets the waveform repeat in single trigger.
        /// </summary>
        [DisplayName("Waveform Repeat in Single Trigger")]
        [RtfDescription("SignalGeneratorWaveformRepeatInSingleTriggerDesc")]
        [Category(categoryTrig)]
        [Position(110)]
        [DefaultValue(1)]
        public override int WaveformRepeatInSingleTrigger
        {
            get
            {
                // DoCouplings clips this to 1..65535 with a step argument of 1.
                return waveformRepeatInSingleTrigger;
            }
            set
            {
                // The setter accepts any int, including 0 or negative values, until DoCouplings
                // clips it.
                waveformRepeatInSingleTrigger = value;
            }
        }
        int waveformRepeatInSingleTrigger = 1;
        #endregion
        #region multiBbgSync
        /// <summary>
        /// Enables or disables the MBBG sync mode 
        /// </summary>
        /// <value>
        /// Off, Master, Slave1-3
        /// <para> Default value: Off </para>
        /// </value>
        [Browsable(false)]
        [Category(categoryTrig)]
        [DisplayName("Multi BBG Sync")]
        [Position(110)]
        [DefaultValue(MultiBbgSync.Off)]
        public override MultiBbgSync MultiBbgSync
        {
            // This never appears in the grid. When it is Master, DoCouplings rewrites the trigger
            // settings on this generator and on every sibling generator.
            get { return multBbgSync; }
            set { multBbgSync = value; }
        }
        MultiBbgSync multBbgSync = MultiBbgSync.Off;
        #endregion


        #region ExternalTermination
        /// <summary>
        /// Specifies the high(50) or low(1M).
        /// N5172B, N5182B and N5182A etc
        /// </summary>
        [DisplayName("External Termination")]
        [Category(categoryTrig)]
        [RtfDescription("ExternalTermination")]
        [Position(35)]
        [DefaultValue(ExternalTermination.High)]
        public override ExternalTermination ExternalTermination
        {
            // Shown only for M9383B.
            get { return this.externalTermination; }
            set { externalTermination = value; }
        }
        ExternalTermination externalTermination = ExternalTermination.High;

        /// <summary>
        /// Used to set the external Level.
        /// </summary>
        [Category(categoryTrig)]
        [RtfDescription("ExternalLevel")]
        [DisplayName("External Level")]
        [Position(36)]
        [DefaultValue(0.5)]
        public override double ExternalLevel
        {
            // Shown only for M9383B and clipped to -3.5..3.5 by DoCouplings.
            get { return this.externalLevel; }
            set { this.externalLevel = value; }
        }
        private double externalLevel = 0.5;
        #endregion

        #region ExternalHoldOffTime
        /// <summary>
        /// Specifies the external hold off time.
        /// N5172B, N5182B and N5182A etc
        /// </summary>
        [DefaultValue(0.001)]
        [RtfDescription("ExternalHoldOffTime")]
        [Category(categoryTrig)]
        [DisplayName("External Hold Off Time")]
        [Position(120)]
        [TypeConverter(typeof(SGShortTimeConverter<Digit.D9>))]
        public override double ExternalHoldOffTime
        {
            // Shown only for M9383B. DoCouplings clips it to 4e-9..10 seconds.
            get { return this.externalHoldOffTime; }
            set { this.externalHoldOffTime = value; }
        }
        private double externalHoldOffTime = 1E-3;

        #endregion

        #region RealtimeIQ
        #region RealtimeAwgnEnabled
        /// <summary>
        /// ARB AWGN enabled.
        /// Options - ON, OFF.
        /// </summary>
        [Position(10)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [DisplayName("Real-time Noise")]
        [Category(categoryNoise)]
        [DefaultValue(false)]
        [RtfDescription("SignalGeneratorReal-timeNoiseDescr")]
        public override bool RealtimeAwgnEnabled
        {
            // The name does not start with "IQ", so this belongs to the non-realtime noise group.
            // That group shows only for isAlc models with the realtime application off.
            get { return this.realtimeNoiseEnabled; }
            set { this.realtimeNoiseEnabled = value; }
        }
        private bool realtimeNoiseEnabled = false;
        #endregion
        #region CarrierToNoiseRatio
        /// <summary>
        /// Carrier to noise ratio.
        /// </summary>
        [DisplayName("Carrier to Noise Ratio")]
        [Position(20)]
        [Category(categoryNoise)]
        [DefaultValue(0.0)]
        [RtfDescription("SignalGeneratorCarriertoNoiseRatioDescr")]
        [TypeConverter(typeof(DBConverter))]
        public override double CarrierToNoiseRatio
        {
            // dB. DoCouplings clips it to -100..100 with a 0.01 step argument.
            get { return this.carrierToNoiseRatio; }
            set { this.carrierToNoiseRatio = value; }
        }
        private double carrierToNoiseRatio = 0.0; //dB
        #endregion
        #region IQExternalDelayTime
        /// <summary>
        /// Sets IQ ext delay.
        /// </summary>
        [TypeConverter(typeof(SGShortTimeConverter<Digit.D9>))]
        [RtfDescription("SignalGeneratorExternalDelayTimeDescr1")]
        [Category(categoryTrig)]
        [DefaultValue(0.0)]
        [DisplayName("External Delay Time")]
        [Position(40)]
        public override double IQExternalDelayTime
        {
            // The "IQ" name prefix puts this in the realtime trigger group. While IQContinuous is
            // FreeRun, GuiCouplings replaces its converter with ReadOnlyConverter.Instance.
            // DoCouplings clips it to the IQ trigger delay limits.
            get { return iqExternalDelayTime; }
            set { this.iqExternalDelayTime = value; }
        }
        /// <summary>
        /// No initializer, so this starts at 0.0, matching DefaultValue(0.0).
        /// </summary>
        double iqExternalDelayTime;
        #endregion
        #region  CarrierBandwidth
        /// <summary>
        /// Carrier bandwidth of ARBRuntime option.
        /// </summary>
        [Position(30)]
        [Category(categoryNoise)]
        [RtfDescription("SignalGeneratorCarrierBandwidthDescr")]
        [DisplayName("Carrier Bandwidth")]
        [DefaultValue(1.0)]
        [TypeConverter(typeof(SGFrequencyConverter))]
        public override double CarrierBandwidth
        {
            // Hertz. DoCouplings clips it between Min_CarrierBW and Max_CarrierBW with a step
            // argument of 1.0.
            get { return this.carrierBandwidth; }
            set { this.carrierBandwidth = value; }
        }//HZ
        private double carrierBandwidth = 1.0; //HZ
        #endregion
        #region NoiseBandFactor
        /// <summary>
        /// Factor of noise bandwidth.
        /// When sample clock > 50MHz, it must be equal to 1.
        /// </summary>
        [Category(categoryNoise)]
        [DisplayName("Noise Bandwidth Factor")]
        [Position(40)]
        [DefaultValue(1.0)]
        [RtfDescription("SignalGeneratorNoiseBandwidthFactorDescr")]
        public override double NoiseBandFactor
        {
            // This is read-only unless the model is isE82. DoCouplings clips it to 1..2 again and
            // forces 1 when the clipped SampleClock is above 50e6.
            get { return this.noiseBandFactor; }
            set
            {
                // The setter clamps the value itself, so 2.5 is stored as 2 and 0.3 as 1. A value
                // outside 1..2 is never stored, even before DoCouplings runs.
                if (value > 2) value = 2;
                if (value < 1) value = 1;
                this.noiseBandFactor = value;
            }
        }
        private double noiseBandFactor = 1.0;
        #endregion
        #region NoiseBandwidth
        /// <summary>
        /// Sets noise bandwidth.
        /// The value is NoiseBandFactor * CarrierBandwidth.
        /// </summary>
        [TypeConverter(typeof(SGFrequencyConverter))]
        [Position(50)]
        [RtfDescription("SignalGeneratorNoiseBandwidthDescr")]
        [DisplayName("Noise Bandwidth")]
        [Category(categoryNoise)]
        [DefaultValue(1.0)]
        public override double NoiseBandwidth
        {
            // The setter stores the given value as is. DoCouplings only clips it between
            // Min_NoiseBW and Max_NoiseBW, and GuiCouplings makes it read-only for isE82 models.
            get { return this.noiseBandwidth; }
            set { this.noiseBandwidth = value; }
        }
        private double noiseBandwidth = 1.0; //HZ
        #endregion
        #endregion        

        #region RealtimeIQ_AUX
        #region AuxOperatingMode
        /// <summary>
        /// Gets or sets the operating mode.
        /// </summary>
        /// <value>
        /// The AUX operating mode.
        /// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [Category(categoryAux)]
        [DisplayName("Operating Mode")]
        [Position(10)]
        [DefaultValue(AuxOperatingMode.Multiplexed)]
        [RtfDescription("SignalGeneratorOperatingModeDescr")]
        public override AuxOperatingMode AuxOperatingMode
        {
            // When this is Dedicated, DoCouplings writes FreeRun straight into auxInputStrobe and
            // GuiCouplings locks AuxInputStrobe.
            get { return auxOperatingMode; }
            set { auxOperatingMode = value; }
        }
        AuxOperatingMode auxOperatingMode = AuxOperatingMode.Multiplexed;
        #endregion
        #region AuxInputStrobe
        /// <summary>
        /// Gets or sets the input strobe.
        /// </summary>
        /// <value>
        /// The AUX input strobe.
        /// </value>
        [Position(20)]
        [Category(categoryAux)]
        [DisplayName("Input Strobe")]
        [RtfDescription("SignalGeneratorInputStrobeDescr")]
        [DefaultValue(AuxInputStrobe.FreeRun)]
        [TypeConverter(typeof(EnumDescConverter))]
        public override AuxInputStrobe AuxInputStrobe
        {
            // Read-only in Dedicated mode, where its backing field is kept at FreeRun.
            get { return auxInputStrobe; }
            set { auxInputStrobe = value; }
        }
        AuxInputStrobe auxInputStrobe = AuxInputStrobe.FreeRun;
        #endregion
        #region InputStrobePolarity
        /// <summary>
        /// Gets or sets the input strobe polarity.
        /// </summary>
        /// <value>
        /// The input strobe polarity.
        /// </value>
        [RtfDescription("SignalGeneratorInputStrobePolarityDescr")]
        [Category(categoryAux)]
        [DisplayName("Input Strobe Polarity")]
        [Position(30)]
        [DefaultValue(Polarity.Positive)]
        [TypeConverter(typeof(EnumDescConverter))]
        public override Polarity InputStrobePolarity
        {
            // Appears only with the AUX group, that is, while the realtime application is on.
            get { return inputStrobePolarity; }
            set { inputStrobePolarity = value; }
        }
        Polarity inputStrobePolarity = Polarity.Positive;
        #endregion
        #region OutputStrobePolarity
        /// <summary>
        /// Gets or sets the output strobe polarity.
        /// </summary>
        /// <value>
        /// The output strobe polarity.
        /// </value>
        [RtfDescription("SignalGeneratorOutputStrobePolarityDescr")]
        [Category(categoryAux)]
        [DisplayName("Output Strobe Polarity")]
        [Position(40)]
        [DefaultValue(Polarity.Positive)]
        [TypeConverter(typeof(EnumDescConverter))]
        public override Polarity OutputStrobePolarity
        {
            // Appears under the same condition as InputStrobePolarity.
            get { return outputStrobePolarity; }
            set { outputStrobePolarity = value; }
        }
        Polarity outputStrobePolarity = Polarity.Positive;
        #endregion
        #endregion
        #region IQContinuous
        /// <summary>
        /// Gets or sets the continuous.
        /// </summary>
        /// <value>
        /// The continuous.
        /// </value>
        [DefaultValue(Continuous.FreeRun)]
        [DisplayName("Trigger Type")]
        [Position(10)]
        [Category(categoryTrig)]
        [TypeConverter(typeof(RTContinuousConverter))]
        [RtfDescription("SignalGeneratorTriggerTypeDescr1")]
        public override Continuous IQContinuous
        {
            // RTContinuousConverter offers only FreeRun and TriggerAndRun, and the setter rejects
            // ResetAndRun. While the value is FreeRun, GuiCouplings gives the IQ trigger source,
            // source, polarity and delay properties a read-only converter.
            get { return iqContinuous; }
            set
            {
                // Any caller, including DoCouplings, must assign only FreeRun or TriggerAndRun
                // here. ResetAndRun throws ArgumentOutOfRangeException, and the stored value stays
                // unchanged.
                if (value == Continuous.ResetAndRun) throw new ArgumentOutOfRangeException("value");
                iqContinuous = value;
            }
        }
        Continuous iqContinuous = Continuous.FreeRun;
        #endregion
        #region IQTriggerSource
        /// <summary>
        /// Gets or sets the trigger source.
        /// </summary>
        /// <value>
        /// The trigger source.
        /// </value>
        [Category(categoryTrig)]
        [DisplayName("Trigger Source")]
        [Position(10)]
        [DefaultValue(TriggerSource.External)]
        [RtfDescription("SignalGeneratorTriggerSourceDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        public override TriggerSource IQTriggerSource
        {
            // Shown only with the realtime application on. A multi-baseband master on a non-M9410A
            // model sets this to External on its siblings.
            get { return iqTriggerSource; }
            set { iqTriggerSource = value; }
        }
        TriggerSource iqTriggerSource = TriggerSource.External;
        #endregion
        #region IQExternalSource
        /// <summary>
        /// Gets or sets the external source.
        /// </summary>
        /// <value>
        /// The external source.
        /// </value>
        [Category(categoryTrig)]
        [TypeConverter(typeof(EnumDescConverter))]
        [DisplayName("External Source")]
        [Position(20)]
        [DefaultValue(ExternalSource.PatternTriggerIn1)]
        [RtfDescription("SignalGeneratorExternalSourceDescr")]
        public override ExternalSource IQExternalSource
        {
            // Belongs to the realtime trigger group and is read-only while IQContinuous is
            // FreeRun.
            get { return iqExternalSource; }
            set { iqExternalSource = value; }
        }
        ExternalSource iqExternalSource = ExternalSource.PatternTriggerIn1;
        #endregion
        #region IQExternalPolarity
        /// <summary>
        /// Gets or sets the external polarity.
        /// </summary>
        /// <value>
        /// The external polarity.
        /// </value>
        [TypeConverter(typeof(EnumDescConverter))]
        [DefaultValue(Polarity.Positive)]
        [Category(categoryTrig)]
        [Position(30)]
        [DisplayName("External Polarity")]
        [RtfDescription("SignalGeneratorExternalPolarityDescr")]
        public override Polarity IQExternalPolarity
        {
            // The default is Positive, unlike ExternalPolarity, which defaults to Negative.
            get { return iqExternalSourcePolarity; }
            set { iqExternalSourcePolarity = value; }
        }
        Polarity iqExternalSourcePolarity = Polarity.Positive;
        #endregion

        //Test layer applications
        #region _IQRealtimeSnrFormat
        SNRFormat _iqRealtimeSnrFormat = SNRFormat.SNR;
        #endregion
        #region RealtimeAwgnEnabled
        /// <summary>
        /// ARB AWGN enabled.
        /// Options - ON, OFF.
        /// </summary>
        [DisplayName("Real-time AWGN")]
        [DefaultValue(false)]
        [Position(10)]
        [RtfDescription("SignalGeneratorReal-timeAWGNDescr")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Category(categoryNoise)]
        public override bool IQRealtimeAwgnEnabled
        {
            // The "IQ" name prefix places this in the realtime noise group, which shows only with
            // the realtime application on.
            get { return iqRealtimeAwgnEnabled; }
            set { iqRealtimeAwgnEnabled = value; }
        }
        bool iqRealtimeAwgnEnabled = false;
        #endregion
        #region RealtimeIQSignalToNoiseRatioFormat
        /// <summary>
        /// This chooses whether IQEbNo or IQSignalToNoiseRatio is shown. Both it and the choice
        /// apply only when isSnrFormatAvailable is true and the realtime application is on;
        /// otherwise GuiCouplings hides it and IQEbNo.
        /// </summary>
        [DisplayName("Signal to Noise Ratio Format")]
        [Position(11)]
        [DefaultValue(SNRFormat.SNR)]
        [TypeConverter(typeof(EnumDescConverter))]
        [RtfDescription("SignalGeneratorSNRFormat")]
        [Category(categoryNoise)]
        public override SNRFormat IQSignalToNoiseRatioFormat
        {
            get
            {
                // The backing field is _iqRealtimeSnrFormat, declared above the region.
                return _iqRealtimeSnrFormat;
            }
            set
            {
                _iqRealtimeSnrFormat = value;
            }
        }
        #endregion
        #region RealtimeEbNo
        /// <summary>
        /// This reads and writes iqSignalToNoiseRatio, the same field as IQSignalToNoiseRatio, so
        /// the two properties show one stored number under different labels. Setting Eb/No to 12
        /// also makes IQSignalToNoiseRatio read 12.
        /// </summary>
        [DefaultValue(0.0)]
        [Category(categoryNoise)]
        [Position(12)]
        [RtfDescription("SignalGeneratorEbnoDescr")]
        [TypeConverter(typeof(DBConverter))]
        [DisplayName("Eb/No")]
        public override double IQEbNo
        {
            get { return iqSignalToNoiseRatio; }
            set { this.iqSignalToNoiseRatio = value; }
        }
        #endregion
        #region RealtimeIQSignalToNoiseRatio
        /// <summary>
        /// Sets signal to noise ratio.
        /// </summary>
        [RtfDescription("SignalGeneratorSignaltoNoiseRatioDescr")]
        [DisplayName("Signal to Noise Ratio")]
        [Position(20)]
        [DefaultValue(0.0)]
        [Category(categoryNoise)]
        [TypeConverter(typeof(DBConverter))]
        public override double IQSignalToNoiseRatio
        {
            // DoCouplings clips this field to -100..100 twice, once through each of the two
            // properties that share it.
            get { return iqSignalToNoiseRatio; }
            set { this.iqSignalToNoiseRatio = value; }
        }
        double iqSignalToNoiseRatio = 0.0; //dB
        #endregion
        #region IQFlatNoiseBandwidth
        /// <summary>
        /// vector signal generator option 015
        /// </summary>
        [Position(50)]
        [Category(categoryNoise)]
        [DisplayName("Flat Noise Bandwidth")]
        [DefaultValue(1.0)]
        [RtfDescription("SignalGeneratorFlatNoiseBandwidthDescr")]
        [TypeConverter(typeof(SGFrequencyConverter))]
        public override double IQFlatNoiseBandwidth
        {
            // Hertz. DoCouplings clips it to 1..160e6 with a step argument of 1.0.
            get { return iqFlatNoiseBandwidth; }
            set { iqFlatNoiseBandwidth = value; }
        }
        double iqFlatNoiseBandwidth = 1.0; //HZ
        #endregion
        #region IQIntegrationBandwidthAutoManual
        /// <summary>
        /// Sets ARB AWGN bandwidth auto or manual.
        /// Default Auto.
        /// </summary>
        [DisplayName("Integration Bandwidth")]
        [DefaultValue(AutoManual.Auto)]
        [RtfDescription("SignalGeneratorIntegrationBandwidthDescr")]
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(30)]
        [Category(categoryNoise)]
        public override AutoManual IQIntegrationBandwidthAutoManual
        {
            // While this is Auto, GuiCouplings makes IQIntegrationBandwidth read-only.
            get { return iqIntegrationBandwidthAutoManual; }
            set { iqIntegrationBandwidthAutoManual = value; }
        }
        AutoManual iqIntegrationBandwidthAutoManual = AutoManual.Auto;
        #endregion
        #region IQIntegrationBandwidth
        /// <summary>
        /// Sets ARB AWGN bandwidth.
        /// Read-only while IQIntegrationBandwidthAutoManual is Auto.
        /// </summary>
        [TypeConverter(typeof(SGFrequencyConverter))]
        [RtfDescription("SignalGeneratorIntegrationBandwidthDescr1")]
        [DisplayName("Integration Bandwidth")]
        [DefaultValue(1.0)]
        [Category(categoryNoise)]
        [Position(40)]
        public override double IQIntegrationBandwidth
        {
            // DoCouplings clips this to 1..200e6 Hz, even while it is read-only.
            get { return iqIntegrationBandwidth; }
            set { iqIntegrationBandwidth = value; }
        }
        double iqIntegrationBandwidth = 1.0; //HZ
        #endregion
        #region ModulationEnabled
        /// <summary>
        /// enable/disable modulation of the signal generator.
        /// </summary>
        [DefaultValue(true)]
        [Browsable(false)]
        public override bool ModulationEnabled
        {
            // Hidden twice: Browsable(false) keeps it out of the grid, and GuiCouplings also sets
            // it invisible.
            get { return modulationEnabled; }
            set { modulationEnabled = value; }
        }
        bool modulationEnabled = true;
        #endregion

        #region SupportDemod
        /// <summary>
        /// Gets or sets a value indicating whether [support demod].
        /// </summary>
        /// <value><c>true</c> if [support demod]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [XmlIgnore()]
        public virtual bool SupportDemod
        {
            // XmlIgnore keeps XmlSerializer from saving or loading this, so a deserialized
            // instance gets the value assigned at construction. DoCouplings uses it to show or
            // hide the demodulation group.
            get { return supportDemod; }
            set { supportDemod = value; }
        }
        bool supportDemod = false;
        #endregion
        #region DemodEnabled
        /// <summary>
        /// <para> Specifies whether internal demodulation will be on or off.</para>
        /// </summary>
        [DisplayName("Demodulation Enabled")]
        [Position(10)]
        [DefaultValue(false)]
        [Category(categoryDemodConfig)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [RtfDescription("DemodEnabledDescr")]
        public virtual bool DemodEnabled
        {
            // Part of the demodulation group, which is visible only while SupportDemod is true.
            get { return demodEnabled; }
            set { demodEnabled = value; }
        }
        bool demodEnabled = false;
        #endregion
        #region RfInputPortVxt2
        /// <summary>
        /// Gets or sets the rf input port type.
        /// </summary>
        /// <value>
        /// The rf input port.
        /// </value>
        [DisplayName("RF Input Port")]
        [DefaultValue("RFIN")]
        [Position(20)]
        [TypeConverter(typeof(StringChoiceTypeConverter))]
        [Category(categoryDemodConfig)]
        [RtfDescription("RFInputPortVxt2Descr")]
        public virtual string RfInputPortVxt2
        {
            // For M9410A, the choices come from instrumentRange.RfInputPortVxt2 through the
            // converter DoCouplings installs.
            get { return this.rfInputPortVxt2; }
            set { this.rfInputPortVxt2 = value; }
        }
        private string rfInputPortVxt2 = "RFIN";
        #endregion
        #region ReceiverLevel
        /// <summary>
        /// Monitor power level of input signal.
        /// </summary>
        [TypeConverter(typeof(DBmConverter))]
        [Position(30)]
        [DefaultValue(2.0)]
        [Category(categoryDemodConfig)]
        [RtfDescription("ReceiverLevelDescr")]
        public virtual double ReceiverLevel
        {

            // DoCouplings clips this to -100..100 only when the model is M9410A. For other models,
            // any value is kept.
            get { return receiverLevel; }
            set { receiverLevel = value; }
        }
        private double receiverLevel = 2;
        #endregion

        /// <summary>
        /// Applies the parameter couplings and limits, then updates the GUI state.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void DoCouplings(MethodContext context)
        {
            // This reloads instrumentRange only when this object's model property changed to a
            // different value. It runs first so that every clip below uses the new model's limits.
            if (context.Target == this && context.PropertyName == "InstrumentModelNumber" && !this.InstrumentModelNumber.Equals(context.OldValue))
                instrumentRange.SetValuesByType(this.InstrumentModelNumber);
            // The M9383B presets apply only on the change into that model. Later edits to
            // TriggerSource or InternalChannelCorrection therefore survive later passes.
            if (context.Target == this && context.PropertyName == "InstrumentModelNumber" && !this.InstrumentModelNumber.Equals(context.OldValue) && this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
            {
                this.TriggerSource = TriggerSource.Immediate;
                InternalChannelCorrection = true;
            }

            // The demodulation group is shown or hidden from SupportDemod on every pass, whatever
            // the model.
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryDemodConfig), SupportDemod);

            //interlock Model diffrence
            if (this.InstrumentModelNumber == InstrumentModelNumber.M9410A)
            {
                // Both port converters are rebuilt from instrumentRange on every M9410A pass, so
                // their drop-down lists follow the current range tables.
                context.FindParameterState(this, "RfOutputPortVxt2").Converter = new StringChoiceTypeConverter(instrumentRange.RfOutputPortVxt2);
                context.FindParameterState(this, "RfInputPortVxt2").Converter = new StringChoiceTypeConverter(instrumentRange.RfInputPortVxt2);
                // Finds the chosen output port in the port list and copies the matching RF limits.
                // If RfOutputPortVxt2 equals the entry at index 1, the limits come from index 1 of
                // the Vxt2 arrays; with no match, the limits stay as they were.
                for (int i = 0; i < instrumentRange.RfOutputPortVxt2.Length; i++)
                {
                    if (this.RfOutputPortVxt2 == instrumentRange.RfOutputPortVxt2[i])
                    {
                        instrumentRange.Min_RF_FREQ = instrumentRange.Min_RF_FREQ_Vxt2[i];
                        instrumentRange.Max_RF_FREQ = instrumentRange.Max_RF_FREQ_Vxt2[i];
                    }
                }
                // ReceiverLevel is bounded here, inside the M9410A branch only.
                ReceiverLevel = Function.Clip(ReceiverLevel, -100.0d, 100.0d);
            }
            // The realtime application stays enabled only for N5182B. For any other model it is
            // switched off before the frequency and visibility rules below read it.
            if (this.InstrumentModelNumber != InstrumentModelNumber.N5182B)
                this.RealtimeApplicationEnabled = false;

            // The 5e6 floor is applied after the range clip, so with the realtime application on
            // it wins over a lower Min_RF_FREQ: a 1e6 value ends at 5e6.
            this.Frequency = Function.Clip(this.Frequency, instrumentRange.Min_RF_FREQ, instrumentRange.Max_RF_FREQ, 0.01);
            if (this.RealtimeApplicationEnabled)
                this.Frequency = Math.Max(this.Frequency, 5e6);

            // Each of the following numeric settings is read, passed to Function.Clip with limits
            // from instrumentRange or fixed constants, and written back through its own setter.
            this.Amplitude = Function.Clip(this.Amplitude, instrumentRange.Min_RF_AMPTD, instrumentRange.Max_RF_AMPTD, 0.01);
            this.IQGainBalance = Function.Clip(this.IQGainBalance, instrumentRange.Min_IQ_GAIN_BALANCE, instrumentRange.Max_IQ_GAIN_BALANCE);
            this.IOffset = Function.Clip(this.IOffset, instrumentRange.Min_IQOffset, instrumentRange.Max_IQOffset, 0.025);
            this.QOffset = Function.Clip(this.QOffset, instrumentRange.Min_IQOffset, instrumentRange.Max_IQOffset, 0.025);
            this.IQSkew = Function.Clip(this.IQSkew, instrumentRange.Min_IQ_TimingSkew, instrumentRange.Max_IQ_TimingSkew);
            this.IQDelay = Function.Clip(this.IQDelay, instrumentRange.Min_IQ_DELAY, instrumentRange.Max_IQ_DELAY);
            this.ExternalDelayTime = Function.Clip(this.ExternalDelayTime, instrumentRange.Min_TrigDelayTime, instrumentRange.Max_TrigDelayTime);
            this.CarrierBandwidth = Function.Clip(this.CarrierBandwidth, instrumentRange.Min_CarrierBW, instrumentRange.Max_CarrierBW, 1.0);
            this.NoiseBandwidth = Function.Clip(this.NoiseBandwidth, instrumentRange.Min_NoiseBW, instrumentRange.Max_NoiseBW, 1);
            this.SampleClock = Function.Clip(this.SampleClock, instrumentRange.Min_SampleClock, instrumentRange.Max_SampleClock, 0.001);
            this.QuadratureAngleAdjustment = Function.Clip(this.QuadratureAngleAdjustment, instrumentRange.Min_QuadratureAngleAdjustment, instrumentRange.Max_QuadratureAngleAdjustment, 0.01);
            // The limits here are fixed constants rather than range values. For ESG/VXT models the
            // backing field is reset to 70 further down anyway.
            this.RuntimeScaling = Function.Clip(this.RuntimeScaling, 1.0, 100.0, 1.0);
            this.IQModulationAttenuation = Function.Clip(this.IQModulationAttenuation, instrumentRange.Min_ATT_VALUE, instrumentRange.Max_ATT_VALUE, 0.01);
            this.CarrierToNoiseRatio = Function.Clip(this.CarrierToNoiseRatio, -100.0, 100.0, 0.01);
            // Repeats the 1..2 bound that the NoiseBandFactor setter already enforces.
            this.NoiseBandFactor = Function.Clip(this.NoiseBandFactor, 1.0, 2.0, 1.0);
            this.ReferenceFrequency = Function.Clip(this.ReferenceFrequency, 0.25e6, 100e6, 0.1);
            // This test runs after SampleClock has been clipped, so it uses the clipped clock.
            // With the 1e8 default, the factor becomes 1.
            if (this.SampleClock > 50e6)
            {
                this.NoiseBandFactor = 1;
            }
            this.IQExternalDelayTime = Function.Clip(this.IQExternalDelayTime, instrumentRange.Min_IQTrigDelayTime, instrumentRange.Max_IQTrigDelayTime);
            this.IQSignalToNoiseRatio = Function.Clip(this.IQSignalToNoiseRatio, -100.0, 100.0);
            // IQEbNo and IQSignalToNoiseRatio share a field, so this clips the same stored value
            // again.
            this.IQEbNo = Function.Clip(this.IQEbNo, -100.0, 100.0);
            this.IQFlatNoiseBandwidth = Function.Clip(this.IQFlatNoiseBandwidth, 1.0, 160e6, 1.0);
            this.IQIntegrationBandwidth = Function.Clip(this.IQIntegrationBandwidth, 1.0, 200e6, 1.0);
            ExternalLevel = Function.Clip(ExternalLevel, -3.5, 3.5);
            ExternalHoldOffTime = Function.Clip(ExternalHoldOffTime, 4e-9, 10.0);
            // Writes the backing field directly, so Dedicated mode always leaves the strobe at
            // FreeRun, whatever was selected.
            if (this.AuxOperatingMode == AuxOperatingMode.Dedicated) auxInputStrobe = AuxInputStrobe.FreeRun;

            // As a multi-baseband master, this generator sets its own trigger mode and pushes
            // matching trigger settings to every other SignalGeneratorSettings item in the parent
            // AppSettings.
            if (this.MultiBbgSync == MultiBbgSync.Master)
            {
                if (this.InstrumentModelNumber == InstrumentModelNumber.M9410A)//Specific setting for m9410a
                {
                    // M9410A master: free-running trigger from External2. The IQContinuous value
                    // FreeRun is one of the two values its setter accepts.
                    this.Continuous = Continuous.FreeRun;
                    this.IQContinuous = Continuous.FreeRun;
                    this.TriggerSource = TriggerSource.External2;
                    // If the parent is missing or is not an AppSettings, no sibling is changed and
                    // only this generator is updated.
                    AppSettings app = context.Parent(this) as AppSettings;
                    if (app != null)
                    {
                        foreach (Settings it in app.Items)
                        {
                            SignalGeneratorSettings sg = it as SignalGeneratorSettings;
                            // Skips items that are not generators, and skips this generator so the
                            // master is not treated as its own sibling.
                            if (sg == null || sg == this) continue;
                            sg.Continuous = Continuous.FreeRun;
                            sg.TriggerSource = TriggerSource.External2;
                            sg.ExternalPolarity = Polarity.Negative;
                            sg.ExternalSource = ExternalSource.PatternTriggerIn1;
                            sg.ExternalDelayEnabled = false;
                            // For M9410A, the siblings' trigger groups are explicitly made
                            // editable. The other branch locks them.
                            context.SetGroupReadOnly(sg, pi => IsCategoryStartsWith(pi, categoryTrig), false);
                        }
                    }
                }
                else//Commen Settings for N5182A, N5182B
                {
                    // On non-M9410A masters, both trigger modes become TriggerAndRun, which is
                    // also valid for the IQContinuous setter.
                    this.Continuous = Continuous.TriggerAndRun;
                    this.IQContinuous = Continuous.TriggerAndRun;
                    AppSettings app = context.Parent(this) as AppSettings;
                    if (app != null)
                    {
                        foreach (Settings it in app.Items)
                        {
                            SignalGeneratorSettings sg = it as SignalGeneratorSettings;
                            if (sg == null || sg == this) continue;
                            sg.Continuous = Continuous.TriggerAndRun;
                            sg.IQContinuous = Continuous.TriggerAndRun;
                            // Siblings are set to take an External trigger with Positive polarity,
                            // with no delay.
                            sg.IQTriggerSource = TriggerSource.External;
                            sg.TriggerSource = TriggerSource.External;
                            sg.ExternalPolarity = Polarity.Positive;
                            sg.ExternalSource = ExternalSource.PatternTriggerIn1;
                            sg.ExternalDelayEnabled = false;
                            // Locks each sibling's whole trigger group, so the values set above
                            // cannot be edited on those generators.
                            context.SetGroupReadOnly(sg, pi => IsCategoryStartsWith(pi, categoryTrig), true);
                        }
                    }
                }
            }

            // Narrows the AlcBandwidth choices per model. Any model not listed gets only BwAuto.
            if (this.InstrumentModelNumber == InstrumentModelNumber.E8267D)
                context.SetValidEnums(this, "AlcBandwidth", AlcBandwidth.BwAuto, AlcBandwidth.Bw100Hz, AlcBandwidth.Bw1kHz, AlcBandwidth.Bw10kHz, AlcBandwidth.Bw100kHz);
            else if (this.InstrumentModelNumber == InstrumentModelNumber.E4438C)
                context.SetValidEnums(this, "AlcBandwidth", AlcBandwidth.BwAuto, AlcBandwidth.Bw100Hz, AlcBandwidth.Bw1kHz, AlcBandwidth.Bw10kHz);
            else if (this.InstrumentModelNumber == InstrumentModelNumber.N5182B)
                context.SetValidEnums(this, "AlcBandwidth", AlcBandwidth.BwAuto, AlcBandwidth.Bw200Hz, AlcBandwidth.Bw2kHz, AlcBandwidth.Bw20kHz);
            else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                context.SetValidEnums(this, "AlcBandwidth", AlcBandwidth.VerySlow, AlcBandwidth.Slow, AlcBandwidth.Medium, AlcBandwidth.Fast);
            else
                context.SetValidEnums(this, "AlcBandwidth", AlcBandwidth.BwAuto);

            // Reads the backing field instrumentModelNumber directly, which holds the same value
            // as InstrumentModelNumber.
            if (instrumentModelNumber == InstrumentModelNumber.M9381A)
            {
                // M9381A gets two trigger types, two sources and two Continuous modes.
                context.SetValidEnums(this, "TriggerType", TriggerType.Continuous, TriggerType.Single);
                context.SetValidEnums(this, "TriggerSource", TriggerSource.External, TriggerSource.Bus);
                context.SetValidEnums(this, "Continuous", Continuous.FreeRun, Continuous.TriggerAndRun);
            }
            else if (instrumentModelNumber == InstrumentModelNumber.E6640A || instrumentModelNumber == InstrumentModelNumber.M9420A || instrumentModelNumber == InstrumentModelNumber.M9410A || instrumentModelNumber == InstrumentModelNumber.E6650A)
            {
                // E6640A, M9420A, M9410A and E6650A share three trigger types and all three
                // Continuous modes. Only the sources differ, and M9410A adds External1.
                context.SetValidEnums(this, "TriggerType", TriggerType.Continuous, TriggerType.Single, TriggerType.SegmentAdvance);
                if (instrumentModelNumber == InstrumentModelNumber.M9410A)
                    context.SetValidEnums(this, "TriggerSource", TriggerSource.TriggerKey, TriggerSource.Bus, TriggerSource.External2, TriggerSource.External1);
                else
                    context.SetValidEnums(this, "TriggerSource", TriggerSource.External2, TriggerSource.Bus, TriggerSource.TriggerKey);
                context.SetValidEnums(this, "Continuous", Continuous.FreeRun, Continuous.TriggerAndRun, Continuous.ResetAndRun);
            }
            else if (instrumentModelNumber == InstrumentModelNumber.M9383B)
            {
                // For M9383B, Continuous is not restricted here; GuiCouplings hides it instead.
                context.SetValidEnums(this, "TriggerType", TriggerType.Continuous, TriggerType.Single);
                context.SetValidEnums(this, "TriggerSource", TriggerSource.Immediate, TriggerSource.TriggerKey, TriggerSource.Bus, TriggerSource.External);
            }
            else
            {
                // Any model not matched above gets the widest trigger type list, including Gated.
                context.SetValidEnums(this, "TriggerType", TriggerType.Continuous, TriggerType.Single, TriggerType.Gated, TriggerType.SegmentAdvance);
                context.SetValidEnums(this, "TriggerSource", TriggerSource.External, TriggerSource.Bus, TriggerSource.TriggerKey);
                context.SetValidEnums(this, "Continuous", Continuous.FreeRun, Continuous.TriggerAndRun, Continuous.ResetAndRun);
            }
            if (instrumentModelNumber == InstrumentModelNumber.M9420A)
            {
                // The output port choices grow with the installed options. With both FDX and HDX,
                // all three ports are offered; with neither, only RFO.
                if (instrumentOptions.IsOptionInstalled("FDX") && instrumentOptions.IsOptionInstalled("HDX"))
                    context.SetValidEnums(this, "RfOutputPortVxt", RfOutputPortTypeVxt.RFO, RfOutputPortTypeVxt.RFHD, RfOutputPortTypeVxt.RFFD);
                else if (instrumentOptions.IsOptionInstalled("HDX"))
                    context.SetValidEnums(this, "RfOutputPortVxt", RfOutputPortTypeVxt.RFO, RfOutputPortTypeVxt.RFHD);
                else if (instrumentOptions.IsOptionInstalled("FDX"))
                    context.SetValidEnums(this, "RfOutputPortVxt", RfOutputPortTypeVxt.RFO, RfOutputPortTypeVxt.RFFD);
                else
                    context.SetValidEnums(this, "RfOutputPortVxt", RfOutputPortTypeVxt.RFO);
            }


            // Clipped here for every model, even when the property is hidden.
            WaveformRepeatInSingleTrigger = Function.Clip(WaveformRepeatInSingleTrigger, 1, 65535, 1);


            if (instrumentModelNumber == InstrumentModelNumber.E6640A || this.InstrumentModelNumber == InstrumentModelNumber.M9420A
                || instrumentModelNumber == InstrumentModelNumber.M9410A || instrumentModelNumber == InstrumentModelNumber.E6650A)
            {
                // Writes the backing field directly, so these four models hold runtime scaling at
                // 70 after every pass.
                runtimeScaling = 70.0;
            }

            if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
            {
                int baseband;
                // The assignment is normalized to "1" or "2": "3" becomes "2", "0" becomes "1",
                // and null or non-numeric text such as "x" fails int.TryParse and becomes "1".
                if (int.TryParse(BasebandChannelAssignment, out baseband))
                {
                    BasebandChannelAssignment = Function.Clip(baseband, 1, 2).ToString();
                }
                else
                {
                    BasebandChannelAssignment = "1";
                }
                // While AlcAuto is on, the dependent ALC values are forced on every pass, and
                // GuiCouplings locks the same three properties.
                if (this.AlcAuto)
                {
                    AlcEnabled = false;
                    PowerSearchAuto = true;
                    this.AlcBandwidth = AlcBandwidth.VerySlow;
                }
            }
            // Runs last so that read-only and visibility choices see the values after all the
            // corrections above.
            GuiCouplings(context);
        }

        /// <summary>
        /// Sets read-only, visibility, display name and converter state from the model flags and
        /// the current values. Later calls repeat some properties (AlcBandwidth, RuntimeScaling,
        /// VcoClock, the marker and trigger items) so that model-specific blocks come after the
        /// general rules.
        /// </summary>
        private void GuiCouplings(MethodContext context)
        {
            //Baseband
            bool isN51 = this.InstrumentModelNumber == InstrumentModelNumber.N5182A ||
                this.InstrumentModelNumber == InstrumentModelNumber.N5182B ||
                this.InstrumentModelNumber == InstrumentModelNumber.E4438C ||
                this.InstrumentModelNumber == InstrumentModelNumber.E8267D;
            // isE82 is a subset of isN51, so isE82 models also pass every isN51 check.
            bool isE82   = this.InstrumentModelNumber == InstrumentModelNumber.E4438C || this.InstrumentModelNumber == InstrumentModelNumber.E8267D;
            bool isN5106 = this.InstrumentModelNumber == InstrumentModelNumber.N5106A;
            // isAlc covers the isN51 models plus E6607A and controls the ALC, noise and
            // external-source visibility.
            bool isAlc   = isN51 || instrumentModelNumber == InstrumentModelNumber.E6607A;

            bool isPxi   = this.InstrumentModelNumber == InstrumentModelNumber.M9381A;
            bool isEsg   = this.InstrumentModelNumber == InstrumentModelNumber.E6640A || this.InstrumentModelNumber == InstrumentModelNumber.E6650A;
            bool isVxt   = this.InstrumentModelNumber == InstrumentModelNumber.M9420A || instrumentModelNumber == InstrumentModelNumber.M9410A;
            bool isM9383B = this.InstrumentModelNumber == InstrumentModelNumber.M9383B;
            // The I/Q correction values are editable only while IQAdjustmentsEnabled is true.
            context.SetGroupReadOnly(this, "IOffset|QOffset|IQGainBalance|QuadratureAngleAdjustment|IQTimingSkewPath|IQSkew|IQDelay", !IQAdjustmentsEnabled);
            // For example, N5182B with ALC off is editable, but with ALC on it is locked.
            context.SetGroupReadOnly(this, "PowerSearchReference|RFDuringPowerSearch", this.AlcEnabled || !(isN51 || isPxi));
            // Together with the next line, this makes NoiseBandwidth editable only outside isE82,
            // and NoiseBandFactor editable only inside it.
            context.SetGroupReadOnly(this, "IQCorrectionOptimizedPath|NoiseBandwidth", isE82);
            context.SetGroupReadOnly(this, "IQTimingSkewPath|IQModFilter|IQOutputFilter|HighCrestEnabled|NoiseBandFactor", !isE82);
            // This is repeated at the end of this method, where M9383B's lock follows AlcAuto
            // instead.
            context.SetReadOnly(this, "AlcBandwidth", !isE82 && instrumentModelNumber != InstrumentModelNumber.N5182B && !isM9383B);
            context.SetReadOnly(this, "PowerSearchReference", !isN51);

            bool hasHEC = instrumentOptions.HasHEC;
            bool ReferenceFrequencyFlag = this.ArbReference == Reference.Internal;
            context.SetReadOnly(this, "VcoClock", !hasHEC);
            context.SetReadOnly(this, "ArbReference", hasHEC || !isE82);
            // For an isE82 model without HEC, ReferenceFrequency is locked exactly when
            // ArbReference is Internal. Every other case is locked.
            context.SetReadOnly(this, "ReferenceFrequency", (!hasHEC && isE82) ? ReferenceFrequencyFlag : true);
            //Marker

            bool hasAlt = instrumentOptions.HasAltPower;
            context.SetReadOnly(this, "MarkerRoutingAlternateAmplitude", !hasAlt);
            // The same property is reset to editable in the M9381A block below.
            context.SetReadOnly(this, "ExternalDelayTime", !this.ExternalDelayEnabled);
            bool isAuto = this.IQModulationAttenuationMode == IQModulationAttenuationMode.Auto;
            context.SetReadOnly(this, "IQModulationAttenuation", isAuto);

            // A model outside every flag set, such as any not named in these flags, has the Basic
            // group hidden.
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryBasic), (isAlc || isPxi || isEsg || isVxt || isM9383B));
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryAlc), isAlc || isM9383B);
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryIQ), isN51 || isPxi || isM9383B);

            context.SetVisible(this, "RfOutputPort", isEsg);
            context.SetVisible(this, "HdRfOutputPort", isEsg);
            context.SetVisible(this, "RfOutputPortVxt", this.InstrumentModelNumber == InstrumentModelNumber.M9420A);
            context.SetVisible(this, "RfOutputPortVxt2", this.InstrumentModelNumber == InstrumentModelNumber.M9410A);
            // These three and the baseband group are hidden whenever the realtime application is
            // on; otherwise they follow isN51.
            context.SetVisible(this, "IQModulationAttenuationMode", RealtimeApplicationEnabled ? false : isN51);
            context.SetVisible(this, "IQModulationAttenuation", RealtimeApplicationEnabled ? false : isN51);
            context.SetVisible(this, "IQTimingSkewPath", RealtimeApplicationEnabled ? false : isN51);
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryBaseband), RealtimeApplicationEnabled ? false : isN51);
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryMarker), !RealtimeApplicationEnabled && ((isN51 || isPxi || isEsg || isVxt || isM9383B)));
            context.SetGroupVisible(this, pi => IsCategoryStartsWith(pi, categoryAux), RealtimeApplicationEnabled);
            // The match on "IQ" is ordinal and case-sensitive, so only names beginning with those
            // exact capitals move to the realtime trigger group.
            context.SetGroupVisible(this, pi => !pi.Name.StartsWith("IQ", StringComparison.Ordinal) && IsCategoryStartsWith(pi, categoryTrig), !RealtimeApplicationEnabled && (isAlc || isEsg || isVxt || isM9383B));
            context.SetGroupVisible(this, pi => pi.Name.StartsWith("IQ", StringComparison.Ordinal) && IsCategoryStartsWith(pi, categoryTrig), RealtimeApplicationEnabled);
            // The non-IQ noise settings appear only with the realtime application off and an isAlc
            // model; the IQ ones appear only with it on.
            context.SetGroupVisible(this, pi => !pi.Name.StartsWith("IQ", StringComparison.Ordinal) && IsCategoryStartsWith(pi, categoryNoise), RealtimeApplicationEnabled ? false : isAlc);
            context.SetGroupVisible(this, pi => pi.Name.StartsWith("IQ", StringComparison.Ordinal) && IsCategoryStartsWith(pi, categoryNoise), RealtimeApplicationEnabled);
            context.SetReadOnly(this, "IQIntegrationBandwidth", IQIntegrationBandwidthAutoManual == AutoManual.Auto);
            // FreeRun needs no trigger details, so these four IQ trigger settings get a read-only
            // converter. Any other mode passes null for each of them.
            foreach (var pn in new[] { "IQTriggerSource", "IQExternalSource", "IQExternalPolarity", "IQExternalDelayTime" })
            {
                context.SetConverter(this, pn, (IQContinuous == Continuous.FreeRun) ? ReadOnlyConverter.Instance : null);
            }
            context.SetReadOnly(this, "AuxInputStrobe", this.AuxOperatingMode == AuxOperatingMode.Dedicated);
            context.SetVisible(this, "BasebandChannelAssignment", isM9383B);
            // With the realtime application off, SampleClock is shown and SetGrayOut is applied.
            // With it on, the property is hidden.
            context.SetVisible(this, "SampleClock", !RealtimeApplicationEnabled);
            context.SetGrayOut(this, "SampleClock", !RealtimeApplicationEnabled);
            // Shows the repeat count only for a Single trigger type on N5182B with firmware 130 or
            // later, or on N5182A with firmware 186 or later. A FwVersion of 0 also passes, so
            // N5182B at 120 is hidden but at 0 is shown.
            context.SetVisible(this, "WaveformRepeatInSingleTrigger", this.TriggerType == TriggerType.Single &&
                ((this.InstrumentModelNumber == InstrumentModelNumber.N5182B && (instrumentOptions.FwVersion >= 130 || instrumentOptions.FwVersion == 0))
                || (this.InstrumentModelNumber == InstrumentModelNumber.N5182A && (instrumentOptions.FwVersion >= 186 || instrumentOptions.FwVersion == 0)))
                );
            context.SetVisible(this, "ExternalSource", RealtimeApplicationEnabled ? false : isAlc);
            context.SetVisible(this, "PxieExternalSource", RealtimeApplicationEnabled ? false : isPxi);
            context.SetVisible(this, "AlcHoldMode", !RealtimeApplicationEnabled && isPxi && this.AlcEnabled);
            context.SetVisible(this, "AlcTriggerSource", RealtimeApplicationEnabled ? false : isPxi);
            context.SetVisible(this, "TriggerPulseGeneration", RealtimeApplicationEnabled ? false : isPxi);
            // MarkerRoutingAlcHold is hidden for M9381A, which has its own ALC hold mode and
            // trigger source settings.
            context.SetVisible(this, "MarkerRoutingAlcHold", !isPxi);
            context.SetVisible(this, "RFDuringPowerSearch", !isPxi && !isM9383B);
            context.SetVisible(this, "PowerSearchReference", !isM9383B);
            context.SetVisible(this, "MarkerRoutingAlternateAmplitude", !isM9383B);
            context.SetVisible(this, "Marker1Polarity", !isM9383B);
            context.SetVisible(this, "Marker2Polarity", !isM9383B);
            context.SetVisible(this, "Marker3Polarity", !isM9383B);
            context.SetVisible(this, "Marker4Polarity", !isM9383B);
            // The four trigger-mode properties from here on are hidden for M9383B, which uses
            // TriggerType and TriggerSource only.
            context.SetVisible(this, "Continuous", !isM9383B);
            context.SetVisible(this, "SingleTrigger", !isM9383B);
            context.SetVisible(this, "SegmentAdvance", !isM9383B);
            context.SetVisible(this, "Gated", !isM9383B);
            // M9381A adjustments come after the general rules above. They show the whole non-IQ
            // trigger group, then hide the items that model does not use.
            if (isPxi)
            {
                context.SetVisible(this, "AlcEnabled", true);
                context.SetVisible(this, "VcoClock", true);
                context.SetVisible(this, "RuntimeScaling", true);
                context.SetVisible(this, "MarkerRoutingAlternateAmplitude", false);
                context.SetVisible(this, "IQCorrectionOptimizedPath", false);
                context.SetGroupVisible(this, pi => !pi.Name.StartsWith("IQ", StringComparison.Ordinal) && IsCategoryStartsWith(pi, categoryTrig), true);
                context.SetVisible(this, "SingleTrigger", false);
                context.SetVisible(this, "SegmentAdvance", false);
                context.SetVisible(this, "Gated", false);
                context.SetVisible(this, "WaveformRepeatInSingleTrigger", false);
                context.SetVisible(this, "ExternalSource", false);
                context.SetVisible(this, "ExternalDelayEnabled", false);
                // ExternalDelayEnabled is hidden for M9381A, so the delay time is made editable
                // regardless of that flag.
                context.SetReadOnly(this, "ExternalDelayTime", false);
            }
            if (isM9383B)
            {
                context.SetVisible(this, "RuntimeScaling", true);
            }
            // ESG/VXT models show RuntimeScaling but lock it, matching the fixed 70 set in
            // DoCouplings.
            if (isEsg || isVxt)
            {
                context.SetVisible(this, "Gated", false);
                context.SetVisible(this, "VcoClock", true);
                context.SetVisible(this, "RuntimeScaling", true);
                context.SetReadOnly(this, "RuntimeScaling", true);
                context.SetVisible(this, "MarkerRoutingAlternateAmplitude", false);
                 context.SetVisible(this, "RFDuringPowerSearch", false);
            }
            else
            {
                // Every other model can edit RuntimeScaling. DoCouplings keeps it within 1..100.
                context.SetReadOnly(this, "RuntimeScaling", false);
            }

            // Eb/No and the SNR format are hidden by default and shown again only below, when the
            // format is available and the realtime application is on.
            context.SetVisible(this, "IQEbNo", false);
            context.SetVisible(this, "IQSignalToNoiseRatioFormat", false);
            if (this.isSnrFormatAvailable && RealtimeApplicationEnabled)
            {
                // Only one of the two labels for the shared SNR value is shown, chosen by the
                // format.
                context.SetVisible(this, "IQEbNo", this.IQSignalToNoiseRatioFormat == SNRFormat.EBNO);
                context.SetVisible(this, "IQSignalToNoiseRatio", this.IQSignalToNoiseRatioFormat == SNRFormat.SNR);
            }

            context.SetVisible(this, "ModulationEnabled", false);
            // These four models show the DC calibration switch. The next line adds M9383B.
            if (this.InstrumentModelNumber == InstrumentModelNumber.N5182B || this.InstrumentModelNumber == InstrumentModelNumber.N5182A || this.InstrumentModelNumber == InstrumentModelNumber.E8267D || this.InstrumentModelNumber == InstrumentModelNumber.E4438C)
                context.SetVisible(this, "DCCalibrationEnabled", true);
            else
                context.SetVisible(this, "DCCalibrationEnabled", false);
           if(isM9383B) context.SetVisible(this,"DCCalibrationEnabled",true);

           // Shown for N5182B and M9383B only.
           context.SetVisible(this, "InternalChannelCorrection", (this.InstrumentModelNumber == InstrumentModelNumber.N5182B||instrumentModelNumber==InstrumentModelNumber.M9383B) ? true : false);
           // The same property is relabeled for M9383B on every pass, and the label switches back
           // when the model changes.
           context.FindParameterState(this, "InternalChannelCorrection").DisplayName = isM9383B ? "RF Flatness Correction" : "Internal Channel Correction";
           context.SetVisible(this, "IQSwap", isM9383B);
           context.SetVisible(this, "OptimizeDynamicRangeWithOBW", isM9383B);
           context.SetVisible(this, "PowerSearchAuto", isM9383B);
           context.SetVisible(this, "ExternalTermination", isM9383B);
           context.SetVisible(this, "ExternalLevel", isM9383B);
           context.SetVisible(this, "ExternalHoldOffTime", isM9383B);
           context.SetVisible(this, "AlcAuto", isM9383B);
           if (isM9383B)
           {
               // With AlcAuto on, these three properties hold values forced by DoCouplings, so
               // they are locked.
               context.SetReadOnly(this, "AlcEnabled", AlcAuto);
               context.SetReadOnly(this, "AlcBandwidth", AlcAuto);
               context.SetReadOnly(this, "PowerSearchAuto", AlcAuto);
           }
           else
           {
               context.SetReadOnly(this, "AlcEnabled", false);
               // The same rule as the earlier AlcBandwidth call: editable only for isE82 models
               // and N5182B.
               context.SetReadOnly(this, "AlcBandwidth", !isE82 && instrumentModelNumber != InstrumentModelNumber.N5182B);
               context.SetReadOnly(this, "PowerSearchAuto", false);
               
           }
        }

        /// <summary>
        /// Written by SnrFormatCoupling and reset to false by every constructor. GuiCouplings shows
        /// the SNR format choice only while this is true and the realtime application is on.
        /// </summary>
        [Browsable(false)]
        public virtual bool isSnrFormatAvailable { get; set; }
        /// <summary>
        /// Snrs the format coupling.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="hasSnrFormat">if set to <c>true</c> [has SNR format].</param>
        public virtual void SnrFormatCoupling(MethodContext context, bool hasSnrFormat)
        {
            // Returns early with the realtime application off, leaving isSnrFormatAvailable and
            // visibility as they are.
            if (!this.RealtimeApplicationEnabled) return;

            if (hasSnrFormat)
            {
                // Records support so that later GuiCouplings passes repeat these visibility
                // choices instead of hiding the format.
                isSnrFormatAvailable = true;
                context.SetVisible(this, "IQSignalToNoiseRatioFormat", true);
                context.SetVisible(this, "IQEbNo", this.IQSignalToNoiseRatioFormat == SNRFormat.EBNO);
                context.SetVisible(this, "IQSignalToNoiseRatio", this.IQSignalToNoiseRatioFormat == SNRFormat.SNR);
            }
            else
            {
                // Clearing the flag makes later GuiCouplings passes keep Eb/No and the format
                // hidden. IQSignalToNoiseRatio's visibility is left unchanged.
                isSnrFormatAvailable = false;
                context.SetVisible(this, "IQEbNo", false);
                context.SetVisible(this, "IQSignalToNoiseRatioFormat", false);
            }
        }

        /// <summary>
        /// This function checks the beginning of parameter category only
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsCategoryStartsWith(PropertyInfo pi, string name)
        {
            // A property without a CategoryAttribute never matches, so it is left out of every
            // group call that uses this test.
            CategoryAttribute cat = pi.CustomAttribute<CategoryAttribute>();
            if (cat == null) return false;
            // Ordinal, case-sensitive prefix test against the whole category constant, such as "3.
            // I/Q".
            return cat.Category != null && cat.Category.StartsWith(name, StringComparison.Ordinal);
        }
        /// <summary>
        /// Drop-down for IQContinuous that offers only FreeRun and TriggerAndRun, the two values
        /// its setter accepts.
        /// </summary>
        class RTContinuousConverter : EnumDescConverter
        {
            /// <summary>
            /// The Type constructor lets the grid create the converter from the TypeConverter
            /// attribute, passing the property's type to EnumDescConverter.
            /// </summary>
            public RTContinuousConverter(Type t)
                : base(t)
            {
            }
            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // The list is fixed and does not depend on the context, the model or the current
                // value.
                var values = new[] { Continuous.FreeRun, Continuous.TriggerAndRun };
                return new TypeConverter.StandardValuesCollection(values);
            }
        }
        /// <summary>
        /// Converter for string input
        /// </summary>
        public class StringChoiceTypeConverter : TypeConverter
        {
            // Set up the values we will return in the list
            public string[] s = new string[] { "" };

            /// <summary>
            /// Initializes a new instance of the <see cref="StringChoiceTypeConverter"/> class.
            /// </summary>
            public StringChoiceTypeConverter() { }

            /// <summary>
            /// Initializes a new instance of the <see cref="T:StringChoiceTypeConverter"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            public StringChoiceTypeConverter(string[] name)
            {
                // Copies the given array element by element, so later changes to the caller's
                // array do not alter the list. A null array throws at name.Length.
                s = new string[name.Length];
                for (int i = 0; i < name.Length; i++)
                {
                    s[i] = name[i];
                }
            }
            /// <summary>
            /// Returns whether this object supports a standard set of values that can be picked from a list.
            /// </summary>
            /// <param name="context">A type descriptor through which additional context can be provided.</param>
            /// <returns>true if <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues"></see> should be called to find a common set of values the object supports; otherwise, false.</returns>
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                // true means show a combobox
                return true;
            }
            /// <summary>
            /// Returns whether the collection of standard values returned from <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues"></see> is an exclusive list.
            /// </summary>
            /// <param name="context">A type descriptor through which additional context can be provided.</param>
            /// <returns>true if the collection returned from <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues"></see> is an exhaustive list of possible values; false if other values are possible.</returns>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // true will limit to list. false will show the list, but allow free-form entry
                return true;
            }

            /// <summary>
            /// Returns a collection of standard values for the data type this validator is designed for when provided with a format context.
            /// </summary>
            /// <param name="context">A type descriptor through which additional context can be provided.</param>
            /// <returns>
            /// A collection that holds a standard set of valid values, or a null reference (Nothing in Visual Basic) if the data type does not support a standard set of values.
            /// </returns>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // Send the list
                return new StandardValuesCollection(s);
            }
            /// <summary>
            /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
            /// </summary>
            /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
            /// <param name="sourceType">A <see cref="T:System.Type"></see> that represents the type you want to convert from.</param>
            /// <returns>
            /// true if this converter can perform the conversion; otherwise, false.
            /// </returns>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // Claims every source type. ConvertFrom then handles only strings and passes other
                // values to the base TypeConverter, which reports that it cannot convert them.
                return true;
            }
            /// <summary>
            /// Returns whether this converter can convert the object to the specified type, using the specified context.
            /// </summary>
            /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
            /// <param name="destinationType">A <see cref="T:System.Type"></see> that represents the type you want to convert to.</param>
            /// <returns>
            /// true if this converter can perform the conversion; otherwise, false.
            /// </returns>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                // Claims every destination type. ConvertTo returns strings as they are and leaves
                // any other case to the base.
                return true;
            }
            /// <summary>
            /// Converts the given object to the type of this converter, using the specified context and culture information.
            /// </summary>
            /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
            /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
            /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
            /// <returns>
            /// An <see cref="T:System.Object"></see> that represents the converted value.
            /// </returns>
            /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                // String input is returned unchanged. It is not checked against the choice list;
                // only the grid's exclusive drop-down limits the values.
                string v = value as string;
                if (v != null)
                {
                    return v;
                }

                // Non-string input, including null, is handled by the base TypeConverter.
                return base.ConvertFrom(context, culture, value);
            }
            /// <summary>
            /// Converts the given value object to the specified type, using the specified context and culture information.
            /// </summary>
            /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
            /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"></see>. If null is passed, the current culture is assumed.</param>
            /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
            /// <param name="destinationType">The <see cref="T:System.Type"></see> to convert the value parameter to.</param>
            /// <returns>
            /// An <see cref="T:System.Object"></see> that represents the converted value.
            /// </returns>
            /// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null.</exception>
            /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // A string value bound for a string destination is returned unchanged by either
                // branch below.
                string v = value as string;
                if (value is string && destinationType == typeof(string))
                {
                    return value;
                }
                else if (v != null && destinationType == typeof(string))
                {
                    return v;
                }
                // Non-string values, and any destination type other than string, go to the base
                // TypeConverter conversion.
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
	}
}
