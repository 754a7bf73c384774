/*
 * Holds the settings for an M8195 signal generator, on top of the shared signal generator
 * settings. The constructor fills in defaults that match each property's DefaultValue attribute,
 * and the property attributes drive how each value is grouped, ordered and shown. CarrierFrequency
 * and OutputState keep no field of their own; they read and write the base Frequency and
 * RFOutputEnabled. DoCouplings is where values are brought into range and the visible properties
 * are picked.
 */
using System.ComponentModel;

namespace Agilent.SS.Framework
{
    public class M8195Settings : SignalGeneratorSettings
    {
        /// <summary>
        /// Every property here uses this category, so they all appear together in one group.
        /// </summary>
        protected const string catBasic = "1. Basic";

        /// <summary>
        /// Chains to the address constructor, so a settings object made with no address gets the
        /// same defaults.
        /// </summary>
        public M8195Settings() : this(string.Empty)
        {
        }

        public M8195Settings(string address) : base(address)
        {
            // CarrierFrequency writes through to Frequency, so this also sets the base frequency
            // to 1e9.
            CarrierFrequency = 1e9;
            CarrierScale = 0.7;
            Voltage = 0.5;
            OversamplingRatio = 100;
            ReferenceSource = AxieAwgReferenceSource.Internal;
            OutputState = true;
            SampleRate = 64e9;
            SampleRateDivider = 1;
            FirScale = 0.6;
            UseM8195FwDuc = false;
        }

        /// <summary>
        /// Overridden only to give Frequency a default of 1e9, which matches the CarrierFrequency
        /// default it stands behind.
        /// </summary>
        [System.ComponentModel.DefaultValue(1e9)] 
        public override double Frequency
        {
            get
            {
                return base.Frequency;
            }
            set
            {
                base.Frequency = value;
            }
        }
       
        private bool useFwDuc;
        [Position(0)]
        [Category(catBasic)]
        [DisplayName("Use FW DUC")]
        [DefaultValue(false)]
        public virtual bool UseM8195FwDuc
        {
            get { return useFwDuc; }
            set { useFwDuc = value; }
        }

        /// <summary>
        /// Gives the base Frequency a second name with its own display attributes and converter,
        /// and stores nothing of its own.
        /// </summary>
        [Position(10)]
        [DisplayName("Carrier Frequency")]
        [Category(catBasic)]
        [DefaultValue(1e9)]
        [RtfDescription("M8195CarrierFrequencyDescr")]
        [TypeConverter(typeof(FrequencyConverter<Digit.D0>))]
        public virtual double CarrierFrequency
        {
            get { return this.Frequency; }
            set { this.Frequency = value; }
        }

        private double carrierScale;
        [Position(11)]
        [RtfDescription("M8195CarrierScaleDescr")]
        [Category(catBasic)]
        [DisplayName("Carrier Scale")]
        [DefaultValue(0.7)]
        public virtual double CarrierScale
        {
            get { return carrierScale; }
            set { carrierScale = value; }
        }

        private double voltage;
        [Category(catBasic)]
        [TypeConverter(typeof(VoltageConverter))]
        [DefaultValue(0.5)]
        [DisplayName("Voltage")]
        [RtfDescription("M8195VoltageDescr")]
        [Position(20)]
        public virtual double Voltage
        {
            get { return voltage; }
            set { voltage = value; }
        }

        private int oversamplingRatio;
        [DisplayName("OSR for AWG")]
        [RtfDescription("M8195OSRDescr")]
        [DefaultValue(100)]
        [Category(catBasic)]
        [Position(30)]
        public virtual int OversamplingRatio
        {
            get { return oversamplingRatio; }
            set { oversamplingRatio = value; }
        }

        private AxieAwgReferenceSource referenceSource;
        [DefaultValue(AxieAwgReferenceSource.Internal)]
        [Position(40)]
        [RtfDescription("M8195ReferenceSourceDescr")]
        [DisplayName("Reference Source")]
        [Category(catBasic)]
        public virtual AxieAwgReferenceSource ReferenceSource
        {
            get { return referenceSource; }
            set { referenceSource = value; }
        }

        /// <summary>
        /// Like CarrierFrequency, this is another name for the base RFOutputEnabled flag, shown
        /// under this category.
        /// </summary>
        [Category(catBasic)]
        [RtfDescription("M8195RFOutputDescr")]
        [DisplayName("Output State")]
        [DefaultValue(true)]
        [Position(50)]
        public virtual bool OutputState
        {
            get { return this.RFOutputEnabled; }
            set { this.RFOutputEnabled = value; }
        }

        private double sampleRate;
        [TypeConverter(typeof(SampleRateConverter))]
        [DisplayName("Sample Rate")]
        [Position(60)]
        [RtfDescription("M8195SampleRateDescr")]
        [Category(catBasic)]
        [DefaultValue(64e9)]
        public virtual double SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }

        private int sampleRateDivider;
        [Position(70)]
        [Category(catBasic)]
        [DisplayName("Sample Rate Divider")]
        [RtfDescription("M8195SampleRateDividerDescr")]
        [DefaultValue(1)]
        public virtual int SampleRateDivider
        {
            get { return sampleRateDivider; }
            set { sampleRateDivider = value; }
        }

        private double firScale;
        [Category(catBasic)]
        [DefaultValue(0.6)]
        [DisplayName("FIR Scale")]
        [RtfDescription("M8195FirScaleDescr")]
        [Position(80)]
        public virtual double FirScale
        {
            get { return firScale; }
            set { firScale = value; }
        }

        /// <summary>
        /// Brings each setting into range and then chooses which properties are shown; the values
        /// written here are the ones that stay on the object afterward.
        /// </summary>
        public override void DoCouplings(MethodContext context)
        {
            // DC calibration is switched off every time couplings run, whatever it was set to
            // before.
            DCCalibrationEnabled = false;
            CarrierFrequency = Function.Clip(CarrierFrequency, 0, 32e9);
            // After this first limit the sample rate stays between 54e9 and 65e9, for example 70e9
            // becomes 65e9 and 10e9 becomes 54e9.
            SampleRate = Function.Clip(SampleRate, 54e9, 65e9);
            Voltage = Function.Clip(Voltage, 0.075, 1.0);
            OversamplingRatio = Function.Clip(OversamplingRatio, 1, 5000);
            CarrierScale = Function.Clip(CarrierScale, 0.0, 2.82843);
            SampleRate = Function.Clip(SampleRate, 1.0, 65e9);

            // A divider of 3 is changed to 2 before the 1 to 4 limit is applied, so 3 gives 2, 0
            // gives 1 and 7 gives 4.
            if (SampleRateDivider == 3) SampleRateDivider = 2;
            SampleRateDivider = Function.Clip(SampleRateDivider, 1, 4);
            FirScale = Function.Clip(FirScale, 0.1, 1.0);
            
            // Hides every property in the group first, so the SetVisible calls below control what
            // is shown.
            context.SetGroupVisible(this, "", false);
            context.SetVisible(this, "UseM8195FwDuc", true);
            context.SetVisible(this, "CarrierFrequency", true);
            // Carrier scale is shown only when the FW DUC option is on.
            context.SetVisible(this, "CarrierScale", UseM8195FwDuc);
            context.SetVisible(this, "Voltage", true);
            context.SetVisible(this, "OversamplingRatio", true);
            context.SetVisible(this, "ReferenceSource", true);
            context.SetVisible(this, "OutputState", true);

            context.SetVisible(this, "SampleRate", true);
            context.SetVisible(this, "SampleRateDivider", true);
            context.SetVisible(this, "FirScale", true);
        }
    }
}
