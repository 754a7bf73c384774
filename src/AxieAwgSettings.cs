using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Summary description for AxieAwgSettings.
    /// </summary>
    public class AxieAwgSettings : AxieAwg
    {


        public override string GetOptions()
        {
            string options = Query("*OPT?");
            return options;
        }


        private HardwareResource hardwareresource = new HardwareResource();
        /// <summary>
        /// Maximum value of Differential Offset-1
        /// </summary>
        public double maxDiffOffset1 = 10000.0;
        /// <summary>
        /// Minimum value of Differential Offset-1
        /// </summary>
        public double minDiffOffset1 = -10000.0;
        /// <summary>
        /// Maximum value of Differential Offset-2
        /// </summary>
        public double maxDiffOffset2 = 10000.0;
        /// <summary>
        /// Minimum value of Differential Offset-2
        /// </summary>
        public double minDiffOffset2 = -10000.0;

        private const string categoryConfig = "1. Configuration";
        private const string categoryBasic = "2. Basic";
        private const string categoryCh1Output = "3. Channel 1 Settings ";
        private const string categoryCh2Output = "4. Channel 2 Settings ";

        private InstrumentModelNumber instrumentModelNumber = InstrumentModelNumber.M8190A;
        //basic Settings
        private bool instrumentCoupleEnabled = true;
        private AxieAwgActiveChannel activeChannel = AxieAwgActiveChannel.Ch1;
        private AxieAwgReferenceSource reference_clock = AxieAwgReferenceSource.External; //OCLK
        private double referencefrequency = 10000000;
        private double InternalSamplRate = 1000000000; //INT: Sample rate
        private double m_ExternalFrequencyRaster = 1000000000;

        private AxieAwgChannelClockSource m_FrequencyRasterSource1 = AxieAwgChannelClockSource.Internal;
        private AxieAwgChannelClockSource m_FrequencyRasterSource2 = AxieAwgChannelClockSource.Internal;
        private AxieAwgChannelClockSource m_Sample_Clock_Out = AxieAwgChannelClockSource.Internal;
        private bool Channel1outputstatus = true;
        private bool Channel2outputstatus = true;
        private bool Channel1Compoutputstatus = false;
        private bool Channel2Compoutputstatus = false;

        private AxieAwgOutputRoute Channel1outroute = AxieAwgOutputRoute.Direct;
        private AxieAwgOutputRoute Channel2outroute = AxieAwgOutputRoute.Direct;
        private AxieAwgOutputMode Channel1mode = AxieAwgOutputMode.Direct;
        private AxieAwgOutputMode Channel2mode = AxieAwgOutputMode.Direct;


        private AxieAwgOutputDirectMode Channel1DirectOutputmode = AxieAwgOutputDirectMode.Bits14;

        private AxieAwgOutputDirectMode Channel2DirectOutputmode = AxieAwgOutputDirectMode.Bits14;

        private AxieAwgOutputDacWidth Channel1DacMode = AxieAwgOutputDacWidth.WPRecision;
        private AxieAwgOutputDacWidth Channel2DacMode = AxieAwgOutputDacWidth.WPRecision;

        private AxieAwgDacFormat Dac1Format1 = AxieAwgDacFormat.NRZ;
        private AxieAwgDacFormat Dac2Format2 = AxieAwgDacFormat.NRZ;

        private double m_Dac1Voltage1 = 0.7;
        private double m_Dac1Voltage2 = 0.7;

        private double m_Dac1VoltageOffset1 = 0.0;
        private double m_Dac1VoltageOffset2 = 0.0;

        private double m_Output1DiffOffset1 = 0.0;
        private double m_Output1DiffOffset2 = 0.0;

        private double m_FineDelay1 = 0.0;
        private double m_FineDelay2 = 0.0;

        private double m_CoarseDelay1 = 0.0;
        private double m_CoarseDelay2 = 0.0;

        private bool m_Arm1ReducedNoiseFloor1 = true;
        private bool m_Arm1ReducedNoiseFloor2 = true;


        private double m_carrier1Scale = 2.82843;
        private double m_carrier2Scale = 2.82843;


        private double carrier1Frequency = 1.5e9;
        private double carrier2Frequency = 1.5e9;


        private double chskew = 0;


        private double m_Marker1SampleVoltageAmplitude = 0.5;
        private double m_Marker2SampleVoltageAmplitude = 0.5;

        private double m_Marker1SampleVoltageOffset = 0.25;
        private double m_Marker2SampleVoltageOffset = 0.25;

        private double m_Marker1SyncVoltageAmplitude = 0.5;
        private double m_Marker2SyncVoltageAmplitude = 0.5;

        private double m_Marker1SyncVoltageOffset = 0.25;
        private double m_Marker2SyncVoltageOffset = 0.25;

        /// <summary>
        /// defines property of Interpolation mode at Channel 1
        /// </summary>
        private InterpolatedMode m_Ch1InterpolatedMode = InterpolatedMode.INTx3;
        /// <summary>
        /// defines property of Interpolation mode at Channel 2
        /// </summary>
        private InterpolatedMode m_Ch2InterpolatedMode = InterpolatedMode.INTx3;


        /// <summary>
        /// Initializes a new instance of the <see cref="AxieAwgSettings"/> class.
        /// </summary>
        public AxieAwgSettings()
            : this(string.Empty)
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AxieAwgSettings"/> class.
        /// </summary>
        /// <param name="address">The address.</param>
        public AxieAwgSettings(string address)
            : base(address)
        {
            // Instances default to not throwing exceptions and to closing automatically.
            this.CanThrowException = false;
            this.AutoClose = true;
        }
        /// <summary>
        /// function to create session to AWG instrumnet
        /// </summary>
        /// <param name="resource">pass resource name</param>
        public override void CreateSession(HardwareResource resource)
        {
            // The base session has to exist before the resource is updated. The offset range is
            // queried only when a connection has been made.
            base.CreateSession(resource);
            hardwareresource = resource;
            hardwareresource.UpdateConnection(this);
            if (HardwareResource.Connected)
                QueryRange();
        }
        /// <summary>
        ///  function to create session to AWG instrumnet
        /// </summary>
        /// <param name="address">pass address</param>
        public override void CreateSession(string address)
        {
            base.CreateSession(address);
            HardwareResource.Address = address;
            // Unlike the overload above, this one updates the shared HardwareResource property and
            // does not update the local hardwareresource field.
            HardwareResource.UpdateConnection(this);
            if (HardwareResource.Connected)
                QueryRange();
        }
        /// <summary>
        /// function to query range of Differential offset
        /// </summary>
        private void QueryRange()
        {
            // A limit is replaced only when the instrument reply parses as a number. Otherwise the
            // default of plus or minus 10000 stays in place.
            double val = 0.0;
            // for channel 1
            if (double.TryParse(Query(":OUTP1:DIOF? MIN"), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                minDiffOffset1 = val;
            }
            if (double.TryParse(Query(":OUTP1:DIOF? MAX"), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                maxDiffOffset1 = val;
            }
            // for channel 2
            if (double.TryParse(Query(":OUTP2:DIOF? MIN"), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                minDiffOffset2 = val;
            }
            if (double.TryParse(Query(":OUTP2:DIOF? MAX"), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                maxDiffOffset2 = val;
            }
        }
        /// <summary>
        /// Gets or sets the instrument model number.
        /// </summary>
        /// <value>The instrument model number.</value>
        [GrayOut(true)]
        [Category(AxieAwgSettings.categoryConfig)]
        [System.ComponentModel.DefaultValue(InstrumentModelNumber.M8190A)]
        [RtfDescription("ArbitaryWaveGeneratorDescr")]
        [System.ComponentModel.DisplayName("Instrument Model Number")]
        public override InstrumentModelNumber InstrumentModelNumber
        {
            get { return instrumentModelNumber; }
            // The setter ignores the value, so the model number always stays M8190A.
            set
            {
            }
        }

        /// <summary>
        ///Sets the state of the channelcoupling is on or off.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [System.ComponentModel.DefaultValue(true)]
        [Position(10)]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        [Category(AxieAwgSettings.categoryBasic)]
        [DisplayName("Instrument Couple State")]
        [RtfDescription("AWGChannelCouplingDescr")]
        public override bool InstrumentCoupleState
        {
            get { return instrumentCoupleEnabled; }
            set { instrumentCoupleEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the active channel.
        /// </summary>
        /// <value>The active channel.</value>
        [Category(AxieAwgSettings.categoryBasic)]
        [TypeConverter(typeof(EnumDescConverter))]
        [Position(10)]
        [RtfDescription("AWGActiveChannel")]
        [DisplayName("Active Channel")]
        [System.ComponentModel.DefaultValue(AxieAwgActiveChannel.Ch1)]
        public override AxieAwgActiveChannel ActiveChannel
        {
            get { return activeChannel; }
            set { activeChannel = value; }
        }

        /// <summary>
        /// Gets or sets the reference source.
        /// </summary>
        /// <value>The reference source.</value>

        [DisplayName("Reference clock source")]
        [Category(AxieAwgSettings.categoryBasic)]
        [Position(10)]
        [RtfDescription("AWGReferenceSourceDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override AxieAwgReferenceSource ReferenceSource
        {
            get { return reference_clock; }
            set { reference_clock = value; }

        }

        /// <summary>
        /// Gets or sets the reference frequency.
        /// </summary>
        /// <value>The reference frequency.</value>
        [Category(AxieAwgSettings.categoryBasic)]
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [Position(12)]
        [RtfDescription("AWGReferenceFrequencyDescr")]
        [System.ComponentModel.DefaultValue(1e7)]
        [DisplayName("Reference Frequency")]
        public override double ReferenceFrequency
        {
            get { return referencefrequency; }
            set { referencefrequency = value; }
        }

        /// <summary>
        ///Sets the internal frequency raster
        /// </summary>
        /// <value>The Internal frequency raster.</value>
        [Category(AxieAwgSettings.categoryBasic)]
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [System.ComponentModel.DefaultValue(1e9)]
        [Position(20)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Internal Sample Rate")]
        [RtfDescription("AWGInternalSampleRateDescr")]
        public override double FrequencyRaster
        {
            get { return InternalSamplRate; }
            set
            {
                InternalSamplRate = value;
            }

        }
        /// <summary>
        /// Sets the external frequency raster
        /// </summary>
        /// <value>The External frequency raster.</value>
        [Category(AxieAwgSettings.categoryBasic)]
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [Position(25)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("External Sample Rate")]
        [RtfDescription("AWGExternalFrequencyRasterDescr")]
        public override double ExternalFrequencyRaster
        {
            get { return m_ExternalFrequencyRaster; }
            set
            {
                m_ExternalFrequencyRaster = value;
            }

        }
        /// <summary>
        /// Gets or sets the frequency raster source1.
        /// </summary>
        /// <value>The frequency raster source1.</value>

        [Category(categoryCh1Output)]
        [Position(10)]
        [RtfDescription("AWGClockSource1Descr")]
        [DisplayName("Clock Source")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override AxieAwgChannelClockSource FrequencyRasterSource1
        {
            get { return m_FrequencyRasterSource1; }
            set
            {
                m_FrequencyRasterSource1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the frequency raster source2.
        /// </summary>
        /// <value>The frequency raster source2.</value>
        [Category(categoryCh2Output)]
        [Position(110)]
        [RtfDescription("AWGClockSource1Descr")]
        [DisplayName("Clock Source")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override AxieAwgChannelClockSource FrequencyRasterSource2
        {
            get { return m_FrequencyRasterSource2; }
            set
            {
                m_FrequencyRasterSource2 = value;
            }
        }
        /// <summary>
        /// Gets or sets the output sample clock source.
        /// </summary>
        /// <value>The output sample clock source.</value>
        [Category(categoryBasic)]
        [Position(130)]
        [RtfDescription("AWGOutputSampleClockSourceDescr")]
        [DisplayName("Sample Clock Out Source")]
        public override AxieAwgChannelClockSource OutputSampleClockSource
        {
            get { return m_Sample_Clock_Out; }
            set
            {
                m_Sample_Clock_Out = value;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether output1 enabled.
        /// </summary>
        /// <value><c>true</c> if output1 enabled; otherwise, <c>false</c>.</value>

        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(5)]
        [RtfDescription("AWGOutPutEnableDescr")]
        [DisplayName("Output State")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        public override bool Output1Enabled
        {
            get { return Channel1outputstatus; }
            set
            {
                Channel1outputstatus = value;

            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether output2 enabled.
        /// </summary>
        /// <value><c>true</c> if output2 enabled; otherwise, <c>false</c>.</value>
        [Category(categoryCh2Output)]
        [Position(105)]
        [RtfDescription("AWGOutPutEnableDescr")]
        [DisplayName("Output State")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        public override bool Output2Enabled
        {
            get { return Channel2outputstatus; }
            set
            {
                Channel2outputstatus = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [output1 complement enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [output1 complement enabled]; otherwise, <c>false</c>.
        /// </value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(120)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [RtfDescription("AWGOutPutComplementEnableDescr")]
        [DisplayName("Complement Output State")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        public override bool Output1ComplementEnabled
        {
            get { return Channel1Compoutputstatus; }
            set
            {
                Channel1Compoutputstatus = value;

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [output2 complement enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [output2 complement enabled]; otherwise, <c>false</c>.
        /// </value>
        [Category(categoryCh2Output)]
        [Position(220)]
        [RtfDescription("AWGOutPutComplementEnableDescr")]
        [DisplayName("Complement Output State")]
        [TypeConverter(typeof(BoolOnOffDescConverter))]
        public override bool Output2ComplementEnabled
        {
            get { return Channel2Compoutputstatus; }
            set
            {
                Channel2Compoutputstatus = value;
            }
        }
        /// <summary>
        /// Gets or sets the output1 route.
        /// </summary>
        /// <value>The output1 route.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(25)]
        [RtfDescription("AWGOutputRouteDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Output Route")]
        [System.ComponentModel.Description("Double-click or use the drop-down menu to select the channel 1 output route. ")]
        public override AxieAwgOutputRoute Output1Route
        {
            get { return Channel1outroute; }
            set { Channel1outroute = value; }
        }

        /// <summary>
        /// Gets or sets the output2 route.
        /// </summary>
        /// <value>The output2 route.</value>
        [Category(categoryCh2Output)]
        [Position(125)]
        [RtfDescription("AWGOutputRouteDescr")]
        [DisplayName("Output Route")]
        public override AxieAwgOutputRoute Output2Route
        {
            get { return Channel2outroute; }
            set { Channel2outroute = value; }
        }

        /// <summary>
        /// Sets the channel1 mode.
        /// </summary>
        /// <value>The mode.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(30)]
        [RtfDescription("AWGChOutputModeDescr")]
        [DisplayName("Output Mode")]
        public virtual AxieAwgOutputMode Ch1OutputMode
        {
            get { return Channel1mode; }
            set 
            {
                Channel1mode = value;
                // Channel 1 and channel 2 output modes are kept equal. Each setter writes its own
                // field before it calls the other setter, so when the other setter checks back,
                // the values already match and the mutual calls stop after one round.
                if (Channel1mode != Ch2OutputMode) //If it's different then wait and set it before the DoCouplings is dummping
                        Ch2OutputMode = value;
            }
        }
        /// <summary>
        /// Sets the channel2 mode.
        /// </summary>
        /// <value>The mode.</value>
        [Category(categoryCh2Output)]
        [Position(130)]
        [RtfDescription("AWGChOutputModeDescr")]
        [DisplayName("Output Mode")]
        public virtual AxieAwgOutputMode Ch2OutputMode
        {
            get { return Channel2mode; }
            set { Channel2mode = value;
            // This is the other half of the coupling with Ch1OutputMode. Its field must be
            // assigned before the comparison, or the two setters would call each other without
            // end.
            if (Channel2mode != Ch1OutputMode) //If it's different then wait and set it before the DoCouplings is dummping
                        Ch1OutputMode = value;
            }
        }
        /// <summary>
        /// Sets the channel1  direct output mode.
        /// </summary>
        /// <value>The mode.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(35)]
        [RtfDescription("AWGChDirectOutputModeDescr")]
        [DisplayName("Direct Mode")]
        public virtual AxieAwgOutputDirectMode Ch1DirectOutputMode
        {
            get { return Channel1DirectOutputmode; }
            set
            {
                Channel1DirectOutputmode = value;
                // The direct mode decides the DAC width of both channels at once. Bits14 selects
                // WPRecision, and every other mode selects WSPeed.
                if(Channel1DirectOutputmode == AxieAwgOutputDirectMode.Bits14) 
                {
                    Trace1DWidth = AxieAwgOutputDacWidth.WPRecision;
                    Trace2DWidth = AxieAwgOutputDacWidth.WPRecision;
                }
                else
                {
                    Trace1DWidth = AxieAwgOutputDacWidth.WSPeed;
                    Trace2DWidth = AxieAwgOutputDacWidth.WSPeed;
                }
             // The direct mode is mirrored onto channel 2. Because the field was set before this
             // check, the return call from Ch2DirectOutputMode finds the two equal and stops.
             if (Ch2DirectOutputMode != value) //If it's different then wait and set it before the DoCouplings is dumping
                        Ch2DirectOutputMode = value;
            }

        }
        /// <summary>
        /// Sets the channel2 direct output mode.
        /// </summary>
        /// <value>The mode.</value>
        [Category(categoryCh2Output)]
        [Position(135)]
        [RtfDescription("AWGChDirectOutputModeDescr")]
        [DisplayName("Direct Mode")]
        public virtual AxieAwgOutputDirectMode Ch2DirectOutputMode
        {
            get { return Channel2DirectOutputmode; }
            set
            {

                Channel2DirectOutputmode = value;
                if(Channel2DirectOutputmode == AxieAwgOutputDirectMode.Bits14) 
                {
                    Trace1DWidth = AxieAwgOutputDacWidth.WPRecision;
                    Trace2DWidth = AxieAwgOutputDacWidth.WPRecision;
                }
                else
                {
                    Trace1DWidth = AxieAwgOutputDacWidth.WSPeed;
                    Trace2DWidth = AxieAwgOutputDacWidth.WSPeed;
                }
             // This mirrors Ch1DirectOutputMode. Both setters overwrite both trace widths, so
             // whichever runs last decides the width.
             if (Ch1DirectOutputMode != value) //If it's different then wait and set it before the DoCouplings is dumping
                        Ch1DirectOutputMode = value;
            }
        }

        /// <summary>
        /// Sets the waveform output mode. 
        /// </summary>
        /// <value>The mode.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override AxieAwgOutputDacWidth Trace1DWidth
        {
            get { return Channel1DacMode; }
            set
            {
                Channel1DacMode = value;

            }

        }

        /// <summary>
        /// Sets the waveform output mode. 
        /// </summary>
        /// <value>The mode.</value>
        [System.ComponentModel.Description("Use this command or query to set or get channel 2 waveform output mode. ")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override AxieAwgOutputDacWidth Trace2DWidth
        {
            get { return Channel2DacMode; }
            set
            {
                Channel2DacMode = value;

            }
        }
        /// <summary>
        /// Gets or sets the format of the dac1.
        /// </summary>
        /// <value>The format of the dac1.</value>    
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(60)]
        [RtfDescription("AWGDacFormatDescr")]
        [DisplayName("DAC Format")]
        public override AxieAwgDacFormat Dac1Format
        {
            get { return Dac1Format1; }
            set { Dac1Format1 = value; }
        }
        /// <summary>
        /// Gets or sets the format of the dac2.
        /// </summary>
        /// <value>The format of the dac2.</value>
        [Category(categoryCh2Output)]
        [Position(160)]
        [RtfDescription("AWGDacFormatDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("DAC Format")]
        public override AxieAwgDacFormat Dac2Format
        {
            get { return Dac2Format2; }
            set { Dac2Format2 = value; }
        }



        /// <summary>
        /// Gets or sets the dac1 voltage.
        /// </summary>
        /// <value>The dac1 voltage.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(70)]
        [RtfDescription("AWGDacVoltageDescr")]
        [TypeConverter(typeof(VoltageConverter))]
        [DisplayName("DAC Voltage")]
        public override double Dac1Voltage
        {
            get { return m_Dac1Voltage1; }
            set { m_Dac1Voltage1 = value; }
        }

        /// <summary>
        /// Gets or sets the dac2 voltage.
        /// </summary>
        /// <value>The dac2 voltage.</value>
        [Category(categoryCh2Output)]
        [Position(170)]
        [RtfDescription("AWGDacVoltageDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [DisplayName("DAC Voltage")]
        public override double Dac2Voltage
        {
            get { return m_Dac1Voltage2; }
            set { m_Dac1Voltage2 = value; }
        }



        /// <summary>
        /// Gets or sets the dac1 voltage offset.
        /// </summary>
        /// <value>The dac1 voltage offset.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(80)]
        [RtfDescription("AWGDacVoltageOffsetDescr")]
        [TypeConverter(typeof(VoltageConverter))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("DAC Voltage Offset")]
        public override double Dac1VoltageOffset
        {
            get { return m_Dac1VoltageOffset1; }
            set { m_Dac1VoltageOffset1 = value; }
        }

        /// <summary>
        /// Gets or sets the dac2 voltage offset.
        /// </summary>
        /// <value>The dac2 voltage offset.</value>
        [Category(categoryCh2Output)]
        [Position(180)]
        [RtfDescription("AWGDacVoltageOffsetDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [DisplayName("DAC Voltage offset")]
        public override double Dac2VoltageOffset
        {
            get { return m_Dac1VoltageOffset2; }
            set { m_Dac1VoltageOffset2 = value; }
        }





        /// <summary>
        /// Gets or sets the output1 diff offset.
        /// </summary>
        /// <value>The output1 diff offset.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(90)]
        [RtfDescription("AWGDacVoltageDiffOffsetDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Differential offset ")]

        public override double Output1DiffOffset
        {
            get { return m_Output1DiffOffset1; }
            set { m_Output1DiffOffset1 = value; }
        }
        /// <summary>
        /// Gets or sets the output2 diff offset.
        /// </summary>
        /// <value>The output2 diff offset.</value>
        [Category(categoryCh2Output)]
        [Position(190)]
        [RtfDescription("AWGDacVoltageDiffOffsetDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Differential offset ")]
        public override double Output2DiffOffset
        {
            get { return m_Output1DiffOffset2; }
            set { m_Output1DiffOffset2 = value; }
        }



        /// <summary>
        /// Gets or sets the fine delay for the channel 1.
        /// </summary>
        /// <value>The arm delay1.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(102)]
        [RtfDescription("AWGArmDelayDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(SGShortTimeConverter))]
        [DisplayName("Fine Delay ")]

        public override double ArmDelay1
        {
            get
            {
                return m_FineDelay1;
            }
            set
            {
                m_FineDelay1 = value;
            }
        }
        /// <summary>
        ///Gets or sets the fine delay for the channel 2.
        /// </summary>
        /// <value>The arm delay2.</value>
        [Category(categoryCh2Output)]
        [Position(202)]
        [RtfDescription("AWGArmDelayDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(SGShortTimeConverter))]
        [DisplayName("Fine Delay ")]
        public override double ArmDelay2
        {
            get { return m_FineDelay2; }
            set { m_FineDelay2 = value; }
        }
        /// <summary>
        /// Gets or sets the coarse delay for the channel 1.
        /// </summary>
        /// <value>The arm coarse delay1.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(100)]
        [RtfDescription("AWGArmCourseDelayDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        [TypeConverter(typeof(SGShortTimeConverter))]
        [DisplayName("Coarse Delay ")]
        public override double ArmCoarseDelay1
        {
            get { return m_CoarseDelay1; }
            set { m_CoarseDelay1 = value; }
        }
        /// <summary>
        ///Gets or sets the coarse delay for the channel 2.
        /// </summary>
        /// <value>The arm coarse delay2.</value>
        [Category(categoryCh2Output)]
        [Position(200)]
        [RtfDescription("AWGArmCourseDelayDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        [TypeConverter(typeof(SGShortTimeConverter))]
        [DisplayName("Coarse Delay ")]
        public override double ArmCoarseDelay2
        {
            get { return m_CoarseDelay2; }
            set { m_CoarseDelay2 = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [arm1 enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [arm1 enabled]; otherwise, <c>false</c>.
        /// </value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(130)]
        [RtfDescription("AWGReducedNoiseFloorDescr")]
        [DisplayName("Reduced Noise Floor")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override bool Arm1ReducedNoiseFloor
        {
            get { return m_Arm1ReducedNoiseFloor1; }
            set { m_Arm1ReducedNoiseFloor1 = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [arm2 enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [arm2 enabled]; otherwise, <c>false</c>.
        /// </value>
        [Category(categoryCh2Output)]
        [Position(230)]
        [RtfDescription("AWGReducedNoiseFloorDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Reduced Noise Floor")]
        public override bool Arm2ReducedNoiseFloor
        {
            get { return m_Arm1ReducedNoiseFloor2; }
            set { m_Arm1ReducedNoiseFloor2 = value; }
        }
        /// <summary>
        /// Gets or sets the carrier1 scale.
        /// </summary>
        /// <value>The carrier1 scale.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Position(140)]
        [System.ComponentModel.DefaultValue(2.82843)]
        [DisplayName("Carrier Scale")]
        [RtfDescription("AWGCarrierScaleDescr")]
        public override double CarrierScale1
        {
            get { return m_carrier1Scale; }
            set
            {
                // The scale is clamped to the range 0 to 2.82843, which is the default value and
                // about 2 times the square root of 2.
                if (value > 2.82843)
                    value = 2.82843;

                if (value < 0)
                    value = 0;
                m_carrier1Scale = value;
            }
        }

        /// <summary>
        /// Gets or sets the carrier2 scale.
        /// </summary>
        /// <value>The carrier2 scale.</value>
        [Category(categoryCh2Output)]
        [System.ComponentModel.DefaultValue(2.82843)]
        [Position(240)]
        [RtfDescription("AWGCarrierScaleDescr")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Carrier Scale")]
        public override double CarrierScale2
        {
            get { return m_carrier2Scale; }
            set
            {
                if (value > 2.82843)
                    value = 2.82843;

                if (value < 0)
                    value = 0;
                m_carrier2Scale = value;
            }
        }
        /// <summary>
        /// Gets or sets the carrier1 frequency.
        /// </summary>
        /// <value>The carrier1 frequency.</value>
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Category(AxieAwgSettings.categoryCh1Output)]
        [RtfDescription("AWGCarrierFrequencyDescr")]
        [DisplayName("Carrier Frequency")]
        [Position(140)]
        [System.ComponentModel.DefaultValue((1.5e9))]
        public override double Carrier1Frequency
        {
            get { return carrier1Frequency; }
            set
            {
                // The frequency is clamped to the range 0 to 12 GHz. DoCouplings applies the same
                // limits again.
                if (value < 0)
                    value = 0;
                else if (value > 12000000000)
                    value = 12000000000;
                carrier1Frequency = value;
            }
        }

        /// <summary>
        /// Gets or sets the carrier2 frequency.
        /// </summary>
        /// <value>The carrier2 frequency.</value>
        [Category(categoryCh2Output)]
        [TypeConverter(typeof(SGArbReferenceFrequencyConverter))]
        [System.ComponentModel.DefaultValue((1.5e9))]
        [Position(240)]
        [RtfDescription("AWGCarrierFrequencyDescr")]
        [DisplayName("Carrier Frequency")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override double Carrier2Frequency
        {
            get { return carrier2Frequency; }
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > 12000000000)
                    value = 12000000000;
                carrier2Frequency = value;
            }
        }


        /// <summary>
        /// Gets or sets the channel skew.
        /// </summary>
        /// <value>The channel skew.</value>
        [Position(80)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("I/Q Skew")]
        [RtfDescription("AWGIQSkewDescr")]
        [Category(AxieAwgSettings.categoryBasic)]
        [Description("Gets or sets the I/Q skew of AWG")]
        public virtual double ChannelSkew
        {
            get { return chskew; }
            set
            {
                chskew = value;
            }
        }
        /// <summary>
        /// Splits the channel skew into coarse and fine delays. The lagging channel gets all the
        /// delay and the other channel is zeroed. The coarse delay is written to the driver first
        /// and read back, and the fine delay makes up whatever the coarse step could not reach.
        /// </summary>
        internal void ApplyChannelSkew(AxieAwg driver)
        {
            AxieAwgSettings settings = this;
            // A sign test follows, so the magnitude is taken first. A skew of exactly zero goes
            // down the non-negative branch, and all four delays end up zero.
            double skew = Math.Abs(settings.ChannelSkew);
            if (settings.ChannelSkew >= 0)
            {
                driver.ArmCoarseDelay1 = 0;
                settings.ArmCoarseDelay1 = 0;
                driver.ArmCoarseDelay2 = skew;
                // Reads back from the driver and does not copy the requested skew, because the
                // driver may hold a different value than the one written.
                settings.ArmCoarseDelay2 = driver.ArmCoarseDelay2;
                // This is the remainder left after the driver has applied the coarse delay. A
                // positive remainder means the coarse value fell short, so channel 2 gets the
                // extra fine delay. A negative remainder means the coarse value overshot, so
                // channel 1 is delayed by the excess instead.
                double temp = skew - settings.ArmCoarseDelay2;
                if (temp >= 0)
                {
                    driver.ArmDelay1 = 0;
                    settings.ArmDelay1 = 0;
                    driver.ArmDelay2 = temp;
                    settings.ArmDelay2 = driver.ArmDelay2;
                }
                else
                {
                    driver.ArmDelay2 = 0;
                    settings.ArmDelay2 = 0;
                    driver.ArmDelay1 = -temp;
                    settings.ArmDelay1 = driver.ArmDelay1;
                }
            }
            else
            {
                driver.ArmCoarseDelay2 = 0;
                settings.ArmCoarseDelay2 = 0;
                driver.ArmCoarseDelay1 = skew;
                settings.ArmCoarseDelay1 = driver.ArmCoarseDelay1;
                // This mirrors the positive branch with the channels swapped. A positive remainder
                // adds fine delay to channel 1, and an overshoot moves the excess onto channel 2.
                double temp = skew - settings.ArmCoarseDelay1;
                if (temp >= 0)
                {
                    driver.ArmDelay2 = 0;
                    settings.ArmDelay2 = 0;
                    driver.ArmDelay1 = temp;
                    settings.ArmDelay1 = driver.ArmDelay1;
                }
                else
                {
                    driver.ArmDelay1 = 0;
                    settings.ArmDelay1 = 0;
                    driver.ArmDelay2 = -temp;
                    settings.ArmDelay2 = driver.ArmDelay2;
                }
            }
            // Recomputes the skew from the delays the driver actually accepted, so the stored
            // value matches the hardware even when a requested delay was rounded or limited.
            // Positive skew means channel 2 lags channel 1. For example, with coarse delays 0 and
            // 30e-12 and fine delays 0 and 2e-12, the skew becomes 30e-12 + 2e-12 - 0 - 0 =
            // 32e-12.
            settings.ChannelSkew = settings.ArmCoarseDelay2 + settings.ArmDelay2 - settings.ArmCoarseDelay1 - settings.ArmDelay1;
        }

        /// <summary>
        /// Gets or sets the marker1 sample voltage amplitude.
        /// </summary>
        /// <value>The marker1 sample voltage amplitude.</value>
        [Category(categoryCh1Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [Position(230)]
        [DisplayName("Sample Marker Amplitude")]
        [RtfDescription("AWGSampleMarkerAmpDescr")]
        public override double Marker1SampleVoltageAmplitude
        {
            get { return m_Marker1SampleVoltageAmplitude; }
            set { m_Marker1SampleVoltageAmplitude = value; }
        }
        /// <summary>
        /// Gets or sets the marker2 sample voltage amplitude.
        /// </summary>
        /// <value>The marker2 sample voltage amplitude.</value>
        [Category(categoryCh2Output)]
        [Position(300)]
        [RtfDescription("AWGSampleMarkerAmpDescr")]
        [TypeConverter(typeof(VoltageConverter))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Sample Marker Amplitude")]
        public override double Marker2SampleVoltageAmplitude
        {
            get { return m_Marker2SampleVoltageAmplitude; }
            set { m_Marker2SampleVoltageAmplitude = value; }
        }



        /// <summary>
        /// Gets or sets the marker1 sample voltage offset.
        /// </summary>
        /// <value>The marker1 sample voltage offset.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [DisplayName("Sample Marker Offset")]
        [Position(235)]
        [RtfDescription("AWGSampleMarkerAmpoffDescr")]
        public override double Marker1SampleVoltageOffset
        {
            get { return m_Marker1SampleVoltageOffset; }
            set { m_Marker1SampleVoltageOffset = value; }
        }
        /// <summary>
        /// Gets or sets the marker2 sample voltage offset.
        /// </summary>
        /// <value>The marker2 sample voltage offset.</value>
        [Category(categoryCh2Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [Position(305)]
        [RtfDescription("AWGSampleMarkerAmpoffDescr")]
        [DisplayName("Sample Marker Offset")]
        public override double Marker2SampleVoltageOffset
        {
            get { return m_Marker2SampleVoltageOffset; }
            set { m_Marker2SampleVoltageOffset = value; }
        }


        /// <summary>
        /// Gets or sets the marker1 sync voltage amplitude.
        /// </summary>
        /// <value>The marker1 sync voltage amplitude.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [Position(240)]
        [RtfDescription("AWGSyncMarkerAmpDescr")]
        [DisplayName("Sync Marker Amplitude")]
        public override double Marker1SyncVoltageAmplitude
        {
            get { return m_Marker1SyncVoltageAmplitude; }
            set { m_Marker1SyncVoltageAmplitude = value; }
        }
        /// <summary>
        /// Gets or sets the marker2 sync voltage amplitude.
        /// </summary>
        /// <value>The marker2 sync voltage amplitude.</value>
        [Category(categoryCh2Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [Position(310)]
        [RtfDescription("AWGSyncMarkerAmpDescr")]
        [DisplayName("Sync Marker Amplitude")]
        public override double Marker2SyncVoltageAmplitude
        {
            get { return m_Marker2SyncVoltageAmplitude; }
            set { m_Marker2SyncVoltageAmplitude = value; }
        }




        /// <summary>
        /// Gets or sets the marker1 sync voltage offset.
        /// </summary>
        /// <value>The marker1 sync voltage offset.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [Position(245)]
        [RtfDescription("AWGSyncMarkerAmpoffDescr")]
        [DisplayName("Sync Marker Offset")]
        public override double Marker1SyncVoltageOffset
        {
            get { return m_Marker1SyncVoltageOffset; }
            set { m_Marker1SyncVoltageOffset = value; }
        }
        /// <summary>
        /// Gets or sets the marker2 sync voltage offset.
        /// </summary>
        /// <value>The marker2 sync voltage offset.</value>
        [Category(categoryCh2Output)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(VoltageConverter))]
        [Position(315)]
        [RtfDescription("AWGSyncMarkerAmpoffDescr")]
        [DisplayName("Sync Marker Offset")]
        public override double Marker2SyncVoltageOffset
        {
            get { return m_Marker2SyncVoltageOffset; }
            set { m_Marker2SyncVoltageOffset = value; }
        }

        /// <summary>
        /// Downloads the specified pc file name.
        /// </summary>
        /// <param name="pcFileName">Name of the pc file.</param>
        /// <returns><c>false</c> if no address is set; otherwise, <c>true</c>.</returns>
        public virtual bool Download(string pcFileName)
        {
            // Returns false when there is no address. A new driver object is opened just for the
            // download and is always disposed, even if the download throws.
            if (string.IsNullOrEmpty(Address)) return false;
            AxieAwg awg = new AxieAwg(Address);
            try
            {
                // The active channel is kept by this object only; the new driver needs it to pick
                // the traces and channels it starts.
                awg.ActiveChannel = ActiveChannel;
                awg.Download(pcFileName, "SignalStudio");
                return true;
            }
            finally
            {
                if (awg != null) awg.Dispose();
            }
        }

        /// <summary>
        /// Determines whether valid channel [the specified channel].
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>
        /// 	<c>true</c> if valid channel [the specified channel]; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsValidChannel(int channel)
        {
            // Only channels 1 and 2 are valid, and zero and negative numbers are rejected.
            return ((channel > 0) && (channel <= 2));
        }




        /// <summary>
        /// returns if the 8190a is on interpolated mode return its interpolation value, 
        /// else return direct output mode of it.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public virtual AxieAwgOutputDacWidth GetWaveformDacWidth(int channel)
        {
            // WPRecision is the result for channel numbers outside 1 and 2.
            AxieAwgOutputDacWidth res = AxieAwgOutputDacWidth.WPRecision;
            if (IsValidChannel(channel))
            {
                if (channel == 1)
                    res = Trace1DWidth;
                else
                    res = Trace2DWidth;
            }
            return res;
        }
        /// <summary>
        /// Convert from M8190A Mode to IM8190A Mode
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public virtual InterpolatedMode ConvertToInterpolatedMode(AxieAwgOutputDacWidth width)
        {
            // Any width that is not an interpolated one, including the direct widths, maps to
            // INTx3.
            InterpolatedMode res = InterpolatedMode.INTx3;
            if (width == AxieAwgOutputDacWidth.INTX3)
            {
                res = InterpolatedMode.INTx3;
            }
            else if (width == AxieAwgOutputDacWidth.INTX12)
            {
                res = InterpolatedMode.INTx12;
            }
            else if (width == AxieAwgOutputDacWidth.INTX24)
            {
                res = InterpolatedMode.INTx24;
            }
            else if (width == AxieAwgOutputDacWidth.INTX48)
            {
                res = InterpolatedMode.INTx48;
            }
            else
            { //default
                res = InterpolatedMode.INTx3;
            }
            return res;
        }
        /// <summary>
        /// Convert from IM8190A Mode to M8190A Mode
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        private AxieAwgOutputDacWidth ConvertDacWidth(InterpolatedMode mode)
        {
            // An InterpolatedMode value that is not listed maps to INTX3.
            AxieAwgOutputDacWidth res = AxieAwgOutputDacWidth.INTX3;
            if (mode == InterpolatedMode.INTx3)
                res = AxieAwgOutputDacWidth.INTX3;
            else if (mode == InterpolatedMode.INTx12)
                res = AxieAwgOutputDacWidth.INTX12;
            else if (mode == InterpolatedMode.INTx24)
                res = AxieAwgOutputDacWidth.INTX24;
            else if (mode == InterpolatedMode.INTx48)
                res = AxieAwgOutputDacWidth.INTX48;

            return res;
        }

        /// <summary>
        /// GEts the Interpolated output mode setting, by passing channel
        /// if 8190a is set to direct mode then Default(INTx3) interpolation is options is returned
        /// </summary>
        /// <param name="channel"></param>
        protected InterpolatedMode GetInterpolatedOutputMode(int channel)
        {
            AxieAwgOutputDacWidth m8190aMode = GetWaveformDacWidth(channel);
            InterpolatedMode res = ConvertToInterpolatedMode(m8190aMode);
            return res;
        }

        /// <summary>
        /// Sets the Interpolated Output Mode
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="channel"></param>
        public virtual void SetInterpolatedOutputMode(InterpolatedMode mode, int channel)
        {
            if (IsValidChannel(channel))
            {
                SetWaveformDacWidth(ConvertDacWidth(mode), channel);
            }
        }
        /// <summary>
        /// Sets the waveform output mode if the 8190a to interpolateds mode
        /// if the mode is WSpeed or WRecision (Directmode) nothing will e done.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="channel"></param>
        public virtual void SetWaveformDacWidth(AxieAwgOutputDacWidth width, int channel)
        {
            // The direct widths cannot be set through the interpolated path. Passing WPRecision or
            // WSPeed leaves both channels unchanged.
            if (width == AxieAwgOutputDacWidth.WPRecision || width == AxieAwgOutputDacWidth.WSPeed)
            {
                // Direct mode
                return;
            }
            AxieAwgOutputDacWidth temp = GetWaveformDacWidth(channel);
            if (channel == 1)
            {
                // The trace width is written only when it differs from the current one. This also
                // means any channel number other than 1 writes channel 2.
                if (width != GetWaveformDacWidth(1))
                    Trace1DWidth = width;
            }
            else
            {
                if (width != GetWaveformDacWidth(2))
                    Trace2DWidth = width;
            }
        }



        /// <summary>
        /// Gets or sets the interpolated mode1.
        /// </summary>
        /// <value>The interpolated mode.</value>
        [Category(AxieAwgSettings.categoryCh1Output)]
        [Position(40)]
        [RtfDescription("AWGInterpolatedModeDescr")]
        [DisplayName("Interpolated Mode")]
        public virtual InterpolatedMode InterpolatedMode1
        {
            get
            {
                // The getter does not return the stored field. It rebuilds it from Trace1DWidth,
                // so a direct width such as WPRecision or WSPeed reads back as INTx3.
                m_Ch1InterpolatedMode = GetInterpolatedOutputMode(1);
                return m_Ch1InterpolatedMode;
            }
            set
            {
                m_Ch1InterpolatedMode = value;
                SetInterpolatedOutputMode(value, 1);
                // Interpolated modes are coupled across the channels in the same way. The setter
                // writes the trace width through SetInterpolatedOutputMode before the comparison,
                // so the getter of InterpolatedMode2 reads the updated width.
                if (m_Ch1InterpolatedMode != InterpolatedMode2) //If it's different then wait and set it before the DoCouplings is dumping
                        InterpolatedMode2 = value;
            }
        }
        /// <summary>
        /// Gets or sets the interpolated mode2.
        /// </summary>
        /// <value>The interpolated mode.</value>
        [Category(categoryCh2Output)]
        [Position(140)]
        [RtfDescription("AWGInterpolatedModeDescr")]
        [DisplayName("Interpolated Mode")]
        public virtual InterpolatedMode InterpolatedMode2
        {
            get
            {
                // The value is rebuilt from Trace2DWidth on every read. Any value stored earlier
                // is replaced by the mode derived from the current width.
                m_Ch2InterpolatedMode = GetInterpolatedOutputMode(2);
                return m_Ch2InterpolatedMode;
            }
            set
            {
                m_Ch2InterpolatedMode = value;
                SetInterpolatedOutputMode(value, 2);
                if (m_Ch2InterpolatedMode != InterpolatedMode1) //If it's different then wait and set it before the DoCouplings is dumping
                        InterpolatedMode1 = value;
            }
        }
       
       
        /// <summary>
        /// validates the sample rate at method calling
        /// </summary>
        /// <Param name="mode">Output AWG Mode</Param>
        /// <Param name="channel">Output Channel</Param> 
        public virtual void ValidateSampleRate(AxieAwgOutputMode mode, int channel)
        {
            // The sample rate is read from the clock source of the chosen channel. Any channel
            // number other than 1 uses the channel 2 source.
            AxieAwgChannelClockSource clock = (channel == 1) ? this.FrequencyRasterSource1 : this.FrequencyRasterSource2;
            double sampleRate = (clock == AxieAwgChannelClockSource.Internal) ? this.FrequencyRaster : this.ExternalFrequencyRaster;
            // The allowed range is 1 GHz to 7.2 GHz inclusive. Outside it, the method throws an
            // exception, and the message gives the rate scaled to MHz or GHz. For example, 500e6
            // is shown as "500 MHz".
            if (sampleRate < (double)1e9 || sampleRate > (double)7.2e9)
            {
                string msgClock = (clock == AxieAwgChannelClockSource.Internal) ? "Internal" : "External";
                string msgUnit = " MHz";
                if (sampleRate < (double)1e9)
                {
                    sampleRate = sampleRate / (double)1e6;
                    msgUnit = " MHz";
                }
                else
                {
                    sampleRate = sampleRate / (double)1e9;
                    msgUnit = " GHz";
                }
                msgClock += " sample rate: " + Convert.ToString(sampleRate, CultureInfo.InvariantCulture) + msgUnit;
                msgClock += " is not valid for interpolated mode.";
                msgClock += " Valid range for interpolated mode (INTx3, INTx12, INTx24 or INTx48) is 1.0 to 7.2 GHz.";
                throw new ApplicationException(msgClock);
            }
        }
        /// <summary>
        /// Gets the freq multiplier.
        /// </summary>
        /// <param name="m8190AMode">The mode.</param>
        /// <returns></returns>
        public virtual int GetFreqMultiplier(AxieAwgOutputDacWidth m8190AMode)
        {
            // Direct widths and any unlisted width keep a multiplier of 1. Interpolated widths
            // return their factor, so INTX12 returns 12.
            int multiplier = 1;
            switch (m8190AMode)
            {
                case AxieAwgOutputDacWidth.WSPeed:
                case AxieAwgOutputDacWidth.WPRecision:
                    multiplier = 1;
                    break;
                case AxieAwgOutputDacWidth.INTX3:
                    multiplier = 3;
                    break;
                case AxieAwgOutputDacWidth.INTX12:
                    multiplier = 12;
                    break;
                case AxieAwgOutputDacWidth.INTX24:
                    multiplier = 24;
                    break;
                case AxieAwgOutputDacWidth.INTX48:
                    multiplier = 48;
                    break;
            }
            return multiplier;
        }

        /// <summary>
        /// This method is called to inforce parameter coupling in the object model.
        /// </summary>
        public override void DoCouplings(MethodContext context)
        {
            // The carrier frequencies are clamped to the range 0 to 12 GHz, and the DAC amplitudes
            // to 0.1 to 0.7 V, each time the couplings run.
            Carrier1Frequency = Function.Clip(Carrier1Frequency, 0.0, 12e9, 0.01);
            Carrier2Frequency = Function.Clip(Carrier2Frequency, 0.0, 12e9, 0.01);
            Dac1Voltage = Function.Clip(Dac1Voltage, 0.1, 0.7, 0.01);
            Dac2Voltage = Function.Clip(Dac2Voltage, 0.1, 0.7, 0.01);

            // In interpolated mode, the direct-mode fields are read-only and the interpolated
            // fields are editable. The flags are reversed otherwise. If either channel is
            // interpolated, both channels are treated as interpolated.
            if (Ch1OutputMode == AxieAwgOutputMode.Interpolated || Ch2OutputMode == AxieAwgOutputMode.Interpolated)
            {
                context.SetReadOnly(this, "Ch1DirectOutputMode", true);
                context.SetReadOnly(this, "Ch2DirectOutputMode", true);
                context.SetReadOnly(this, "InterpolatedMode1", false);
                context.SetReadOnly(this, "InterpolatedMode2", false);
            }
            else
            {
                context.SetReadOnly(this, "Ch1DirectOutputMode", false);
                context.SetReadOnly(this, "Ch2DirectOutputMode", false);
                context.SetReadOnly(this, "InterpolatedMode1", true);
                context.SetReadOnly(this, "InterpolatedMode2", true);
            }
        }


        /// <summary>
        /// Updates the settings based upon the instrument model.
        /// this method is mostly used when user intended to sync with instrument once opening up awg window
        /// == most frequently used in SignalStudio Client==
        /// on the lieu of semantic, the methodology followed to sync is:
        /// a)User pull the model.
        /// b)In very next moment(aka sequentially) user sets every property from that model to the AWG dailog.
        /// </summary>
        public virtual void UpdateInstrumentToMode(AxieAwg model)
        {
            AxieAwg m = model;
            if (model == null)
                return;
            AxieAwgSettings instAwg = this;
            // The current operation is aborted before any setting is copied from the model.
            instAwg.Abort();
            instAwg.InstrumentCoupleState = m.InstrumentCoupleState;
            instAwg.ActiveChannel = m.ActiveChannel;
            instAwg.FrequencyRasterSource1 = m.FrequencyRasterSource1;
            instAwg.FrequencyRasterSource2 = m.FrequencyRasterSource2;

            instAwg.ReferenceFrequency = m.ReferenceFrequency;
            instAwg.ReferenceSource = m.ReferenceSource;
            // The DAC width of the model picks the output mode. If either trace is WPRecision,
            // both channels go direct 14-bit. Otherwise, if either is WSPeed, both go direct
            // 12-bit. Only when neither applies does the interpolated branch run.
            if (m.Trace1DWidth == AxieAwgOutputDacWidth.WPRecision || m.Trace2DWidth == AxieAwgOutputDacWidth.WPRecision)
            {
                instAwg.Ch1OutputMode = AxieAwgOutputMode.Direct;
                instAwg.Ch1DirectOutputMode = AxieAwgOutputDirectMode.Bits14;
                instAwg.Ch2OutputMode = AxieAwgOutputMode.Direct;
                instAwg.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits14;
            }
            else if (m.Trace1DWidth == AxieAwgOutputDacWidth.WSPeed || m.Trace2DWidth == AxieAwgOutputDacWidth.WSPeed)
            {
                instAwg.Ch1OutputMode = AxieAwgOutputMode.Direct;
                instAwg.Ch1DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
                instAwg.Ch2OutputMode = AxieAwgOutputMode.Direct;
                instAwg.Ch2DirectOutputMode = AxieAwgOutputDirectMode.Bits12;
            }
            else
            {
                // Carrier scale and frequency are copied only in the interpolated branch. In
                // direct mode, the current values are kept.
                instAwg.Ch1OutputMode = AxieAwgOutputMode.Interpolated;
                instAwg.Ch2OutputMode = AxieAwgOutputMode.Interpolated;
                instAwg.InterpolatedMode1 =  ConvertToInterpolatedMode(m.Trace1DWidth);
                instAwg.InterpolatedMode2 = ConvertToInterpolatedMode(m.Trace2DWidth);
                 instAwg.CarrierScale1 = m.CarrierScale1;
                 instAwg.CarrierScale2 = m.CarrierScale2;
                 instAwg.Carrier1Frequency = m.Carrier1Frequency;
                 instAwg.Carrier2Frequency = m.Carrier2Frequency;
            }

            instAwg.Output1Route = m.Output1Route;
            instAwg.Output2Route = m.Output2Route;

            instAwg.Output1Enabled = m.Output1Enabled;
            instAwg.Output2Enabled = m.Output2Enabled;
           
                // The DAC format, amplitude and offset are read from the instrument and not copied
                // from the model. The command prefix follows the route of each channel, and an
                // unknown route keeps the previous prefix.
                string dacroute = ":DAC";
                switch (m.Output1Route)
                {
                    case AxieAwgOutputRoute.Direct:
                        dacroute = ":DAC";
                        break;
                    case AxieAwgOutputRoute.AC:
                        dacroute = ":AC";
                        break;
                    case AxieAwgOutputRoute.DC:
                        dacroute = ":DC";
                        break;
                }
                string formatString = Query(dacroute + "1:FORM?");
                // The reply is matched by prefix, and "DNRZ" has to be tested before "NRZ". If the
                // reply matches none of the prefixes, the current format is kept.
                if (formatString.StartsWith("DNRZ"))
                    instAwg.Dac1Format = AxieAwgDacFormat.DNRZ;
                else if (formatString.StartsWith("DOUB"))
                    instAwg.Dac1Format = AxieAwgDacFormat.Doublet;
                else if (formatString.StartsWith("NRZ"))
                    instAwg.Dac1Format = AxieAwgDacFormat.NRZ;
                else if (formatString.StartsWith("RZ"))
                    instAwg.Dac1Format = AxieAwgDacFormat.RZ;

                instAwg.Dac1Voltage =  QueryNumber(dacroute + "1:VOLTage:AMPLitude?");
                instAwg.Dac1VoltageOffset = QueryNumber(dacroute + "1:VOLT:OFFS?");

                switch (m.Output2Route)
                {
                    case AxieAwgOutputRoute.Direct:
                        dacroute = ":DAC";
                        break;
                    case AxieAwgOutputRoute.AC:
                        dacroute = ":AC";
                        break;
                    case AxieAwgOutputRoute.DC:
                        dacroute = ":DC";
                        break;
                }

                formatString = Query(dacroute + "2:FORM?");
                if (formatString.StartsWith("DNRZ"))
                    instAwg.Dac2Format = AxieAwgDacFormat.DNRZ;
                else if (formatString.StartsWith("DOUB"))
                    instAwg.Dac2Format = AxieAwgDacFormat.Doublet;
                else if (formatString.StartsWith("NRZ"))
                    instAwg.Dac2Format = AxieAwgDacFormat.NRZ;
                else if (formatString.StartsWith("RZ"))
                    instAwg.Dac2Format = AxieAwgDacFormat.RZ;
                instAwg.Dac2Voltage = QueryNumber(dacroute + "2:VOLTage:AMPLitude?");
                instAwg.Dac2VoltageOffset = QueryNumber(dacroute + "2:VOLT:OFFS?");

            instAwg.Output1ComplementEnabled = m.Output1ComplementEnabled;
            instAwg.Output2ComplementEnabled = m.Output2ComplementEnabled;
            instAwg.Output1DiffOffset = m.Output1DiffOffset;
            instAwg.Output2DiffOffset = m.Output2DiffOffset;
           
            instAwg.Arm1ReducedNoiseFloor = m.Arm1ReducedNoiseFloor;
            instAwg.Arm2ReducedNoiseFloor = m.Arm2ReducedNoiseFloor;

            // The delays are copied as they are and are not run through ApplyChannelSkew, so
            // ChannelSkew is not updated here.
            instAwg.ArmDelay1 = m.ArmDelay1;
            instAwg.ArmCoarseDelay1 = m.ArmCoarseDelay1;
            instAwg.ArmDelay2 = m.ArmDelay2;
            instAwg.ArmCoarseDelay2 = m.ArmCoarseDelay2;

            instAwg.Marker1SampleVoltageAmplitude = m.Marker1SampleVoltageAmplitude;
            instAwg.Marker2SampleVoltageAmplitude = m.Marker2SampleVoltageAmplitude;
            instAwg.Marker1SampleVoltageOffset = m.Marker1SampleVoltageOffset;
            instAwg.Marker2SampleVoltageOffset = m.Marker2SampleVoltageOffset;
            instAwg.Marker1SyncVoltageAmplitude = m.Marker1SyncVoltageAmplitude;
            instAwg.Marker2SyncVoltageAmplitude = m.Marker2SyncVoltageAmplitude;
            instAwg.Marker1SyncVoltageOffset = m.Marker1SyncVoltageOffset;
            instAwg.Marker2SyncVoltageOffset = m.Marker2SyncVoltageOffset;
            instAwg.FrequencyRaster = m.FrequencyRaster;
            instAwg.ExternalFrequencyRaster = m.ExternalFrequencyRaster;
            instAwg.OutputSampleClockSource =  m.OutputSampleClockSource;
        }
        #region Private Classes
        /// <summary>
        /// Channel Converter class
        /// implemented ExpandableObjectConverter
        /// </summary>
        class ChannelConverter : ExpandableObjectConverter
        {
            /// <summary>
            /// The object converter from the expandable object to a string.
            /// </summary>
            /// <param name="context"></param>
            /// <param name="culture"></param>
            /// <param name="value"></param>
            /// <param name="destinationType"></param>
            /// <returns>Returns converter object of Expandable object to a string</returns>
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // An empty string is always returned, so the expandable property shows no text
                // summary in the grid.
                return "";
            }
        }
        #endregion

    }
}
