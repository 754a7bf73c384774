/*
 * Holds the settings of one carrier: an on/off state, a frequency offset, initial phase, power,
 * oversampling ratio and sample-point count. Each value sits in a private field behind a virtual
 * property whose component-model attributes give its grid category, display name, default and
 * converter, plus a node name for State and FrequencyOffset. Three setters clamp their input
 * instead of throwing, so an out-of-range value is stored silently at the nearest limit. Every
 * field starts at the same value its DefaultValue attribute declares.
 */
using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Represents the settings of carrier in multicarrier waveform.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	[DisplayName("Carrier")]
	[DefaultProperty("State")]
	public class Carrier : Settings
	{
        #region categories

        /// <summary>
        /// Every property in the class uses this one category string, so they all appear together
        /// under a single group.
        /// </summary>
        const string catBasic = "1. Basic";

        #endregion

        #region Variables

        private bool state = true;
        private double initialPhase;
		private int oversamplingRatio = 2;
		private long samplePoints;

		#endregion

        #region Constructor

		/// <summary>Creates an instance.</summary>
		public Carrier()
		{
        }

        #endregion

        [ScpiNodeName("STATe")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Category(catBasic)]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(true)]
        [Position(10)]
        [RtfDescription("CarrierStateDescr")]
        public virtual bool State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        [Browsable(false)]
        [Category(catBasic)]
        [RtfDescription("CarrierFormatDescr")]
        [Position(20)]
        public virtual string Format
        {
            get { return "Format"; }
        }

        double frequencyOffset;
        [Category(catBasic)]
        [TypeConverter(typeof(FrequencyConverter))]
        [RefreshProperties(RefreshProperties.All)]
        [ScpiNodeName("FOFFset")]
        [DisplayName("Frequency Offset")]
        [DefaultValue(0.0)]
        [Position(40)]
        [RtfDescription("CarrierFrequencyOffsetDescr")]
        public virtual double FrequencyOffset
        {
            get { return frequencyOffset; }
            set { frequencyOffset = value; }
        }

        [DefaultValue(0.0)]
        [DisplayName("Initial Phase")]
        [RefreshProperties(RefreshProperties.All)]
        [Category(catBasic)]
        [Position(50)]
        [RtfDescription("CarrierInitialPhaseDescr")]
        public virtual double InitialPhase
        {
            get { return this.initialPhase; }
            set
            {
                // Clamps to 0..359 rather than wrapping: 400 is stored as 359, 360 also as 359,
                // and -10 as 0, so a phase of 360 never comes back as 0.
                if (value > 359) value = 359;
                if (value < 0) value = 0;
                this.initialPhase = value;
            }
        }

        double power;
        [Category(catBasic)]
        [Position(60)]
        [RtfDescription("CarrierPowerDescr")]
        [TypeConverter(typeof(DBConverter))]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(0.0)]
        public virtual double Power
        {
            get { return power; }
            set { power = value; }
        }

        [DefaultValue(2)]
        [DisplayName("Oversampling Ratio")]
        [Category(catBasic)]
        [RtfDescription("WaveformSetupOversamplingRatioDescr")]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(ClipInt32Converter))]
        [Position(70)]
        public virtual int OversamplingRatio
        {
            get { return oversamplingRatio; }
            set
            {
                // Limits the ratio to 1..20: 0 becomes 1 and 25 becomes 20; the field starts at 2,
                // matching DefaultValue(2).
                if (value < 1) value = 1;
                if (value > 20) value = 20;
                this.oversamplingRatio = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [RtfDescription("CarrierSamplePointsDescr")]
        [Category(catBasic)]
        [Position(80)]
        [DefaultValue(0L)]
        [DisplayName("Sample Points")]
        public virtual long SamplePoints
        {
            get { return samplePoints; }
            set
            {
                // Negative counts are stored as 0, which is also the default; there is no upper
                // bound.
                if (value < 0) value = 0;
                samplePoints = value;
            }
        }

        /// <summary>
        /// Converter used by FrequencyOffset; it adds unit suffixes on top of the conversion done
        /// by its base class.
        /// </summary>
        class FrequencyConverter
            : ClipDoubleConverter
        {
            #region Constructor

            public FrequencyConverter()
            {
                // Each suffix pairs a unit text with its factor in hertz, so kHz scales by 1E3 and
                // MHz by 1E6.
                this.Suffixes = new Suffix[]
                {
                    new Suffix("Hz", 1), new Suffix("MHz", 1E6), new Suffix("kHz", 1E3),
                };

                FixedPrecision = 0;
            }

            #endregion
        }
	}
}
