/*
 * Keeps the allowed minimum and maximum for each signal-generator setting, and a base class for
 * settings objects. The constructor loads one built-in table of defaults. SetValuesByType replaces
 * it with the table for a chosen model type. SetRangeOnConnected uses the connected instrument's
 * model string to pick one of three query routines, which overwrite the fields with the
 * instrument's own MIN/MAX replies. If the connection fails partway through a query, the fields
 * already assigned keep their new values and the rest keep their earlier ones. Settings gives each
 * instance a serial id, used as its hash code, and compares instances by reference.
 */
using System;
using System.CodeDom;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Value ranges of a signal generator.  Defaults are set per model and are replaced by the
    /// ranges queried from the instrument once it is connected.
    /// </summary>
    internal class InstrumentRange
    {
        ////////////////////////////////////////////
        //Define variable that needs to be checked//
        ////////////////////////////////////////////
        internal double Max_RF_FREQ = 6.0e9;  //Hz
        /// <summary>
        /// The constructor overwrites most of these initializers at once, and some values change.
        /// Max_ATT_VALUE becomes 50 instead of 110, and Max_SampleClock becomes 1e12 instead of
        /// 2e9. Fields the default table does not touch keep the values written here.
        /// </summary>
        internal double Min_RF_FREQ = 9.0e3;  //Hz
        internal double Max_RF_AMPTD =  30.0;  //dBm
        internal double Min_RF_AMPTD = -144.0;  //dBm
        /// <summary>
        /// No method in this class writes the relative-amplitude limits, so they always keep these
        /// initial values.
        /// </summary>
        internal double Max_RF_REL_AMPTD = 30.0;    //dBm
        internal double Min_RF_REL_AMPTD = -110.0;  //dBm
        internal double Max_IQ_GAIN_BALANCE = 1;
        internal double Min_IQ_GAIN_BALANCE = -1;
        /// <summary>
        /// Each model table sets this to 1000 or 100. None of the query routines changes it, so
        /// after connecting it still holds the table value.
        /// </summary>
        internal double StepMag_IQ_GAIN_BALANCE = 1000;
        internal double Max_IQ_TimingSkew = 500e-9; //s
        internal double Min_IQ_TimingSkew = -500e-9;//s
        internal double Max_IQ_DELAY = 250e-9;  //s
        internal double Min_IQ_DELAY = -250e-9; //s
        internal double Max_ATT_VALUE = 110;    //dB
        internal double Min_ATT_VALUE = 0;      //dB
        internal double Max_ALC_LEVEL = 30;    //dB
        internal double Min_ALC_LEVEL = -32;   //dB
        internal double Max_SampleClock = 2.0e9;  //Hz
        internal double Min_SampleClock = 100;  //Hz
        internal double Max_IQOffset = 20.0;  // %
        internal double Min_IQOffset = -20.0; // %
        internal double Max_TrigDelayTime = 41; //s
        internal double Min_TrigDelayTime = 5e-9;//s
        /// <summary>
        /// The default table leaves this unchanged. The other tables and the query routines
        /// overwrite it only where they assign it explicitly.
        /// </summary>
        internal double StepMag_TrigDelayTime = 125e6;
        /// <summary>
        /// Only the default initializer and one model table assign these two limits. Neither the
        /// query routines nor the other tables change them.
        /// </summary>
        internal double Max_BasebandChanne= 16;   //no unit
        internal double Min_BasebandChanne= 1;    //no unit
        internal double Max_CarrierBW = 200000000;
        internal double Min_CarrierBW = 1;
        internal double Max_NoiseBW = 160000000;
        internal double Min_NoiseBW = 1;
        internal double Max_IQTrigDelayTime = 41.0; //s
        internal double Min_IQTrigDelayTime = 0; //s
        internal double Max_QuadratureAngleAdjustment = 10; //deg
        internal double Min_QuadratureAngleAdjustment = -10; //deg
        /// <summary>
        /// These two port-name arrays run in parallel with the two frequency arrays below. A query
        /// on the matching instrument rebuilds all four from the port list the instrument reports.
        /// </summary>
        internal string[] RfOutputPortVxt2 = {"RFO", "RFHD"};
        internal string[] RfInputPortVxt2  = { "RFIN", "RFHD" };

        /// <summary>
        /// The two entries line up by index with the two default output port names. QueryRanges may
        /// reallocate both arrays to whatever length the instrument reports.
        /// </summary>
        internal double[] Min_RF_FREQ_Vxt2 = { 0.33e9, 0.33e9};
        internal double[] Max_RF_FREQ_Vxt2 = { 6.0e9, 6.0e9 };



        ////////////////////////////////////////////
        //Setting values in Instrument range class//
        ////////////////////////////////////////////
        internal InstrumentRange()
        {
            // The default table runs here so the limits are usable before any instrument is
            // connected or a model type is chosen.
            m_SetValuesForN5182B();
        }

        /// <summary>
        /// This table is also the fallback in SetValuesByType for model types that have no table of
        /// their own. It does not set StepMag_TrigDelayTime, which keeps its current value.
        /// </summary>
        private void m_SetValuesForN5182B()
        {
            Max_RF_FREQ = 6.0e9;  //Hz
            Min_RF_FREQ = 9.0e3;  //Hz
            Max_RF_AMPTD = 30.0;  //dBm
            Min_RF_AMPTD = -144.0;  //dBm
            Max_IQ_GAIN_BALANCE = 1;
            Min_IQ_GAIN_BALANCE = -1;
            StepMag_IQ_GAIN_BALANCE = 1000;
            Max_IQ_TimingSkew = 500e-9; //s
            Min_IQ_TimingSkew = -500e-9;//s
            Max_IQ_DELAY = 250e-9;  //s
            Min_IQ_DELAY = -250e-9; //s
            Max_ATT_VALUE = 50;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 30;    //dB
            Min_ALC_LEVEL = -32;   //dB
            Max_SampleClock = 1e12;  //Hz
            Min_SampleClock = 100;  //Hz
            Max_IQOffset = 20.0;  // %
            Min_IQOffset = -20.0; // %
            Max_TrigDelayTime = 41; //s
            Min_TrigDelayTime = 5e-9;//s
            Max_CarrierBW = 200000000;
            Min_CarrierBW = 1;
        }
        /// <summary>
        /// Each model table assigns only the fields it lists. Any field it leaves out keeps
        /// whatever an earlier table or query stored there.
        /// </summary>
        private void m_SetValuesForN5182A()
        {
            Max_RF_FREQ = 6.0e9;  //Hz
            Min_RF_FREQ = 1.0e5;  //Hz
            Max_RF_AMPTD = 25.0;  //dBm
            Min_RF_AMPTD = -144.0;  //dBm
            Max_IQ_GAIN_BALANCE = 1;
            Min_IQ_GAIN_BALANCE = -1;
            StepMag_IQ_GAIN_BALANCE = 1000;
            Max_IQ_TimingSkew = 800e-9; //s
            Min_IQ_TimingSkew = -800e-9;//s
            // Here the I/Q delay limit is ±1 s. The default table uses ±250e-9 s.
            Max_IQ_DELAY = 1;  //s
            Min_IQ_DELAY = -1; //s
            Max_ATT_VALUE = 110;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 30;    //dB
            Min_ALC_LEVEL = -32;   //dB
            Max_SampleClock = 125e6;  //Hz
            Min_SampleClock = 1000;  //Hz
            Max_IQOffset = 20.0;  // %
            Min_IQOffset = -20.0; // %
            Max_TrigDelayTime = 30; //s
            Min_TrigDelayTime = 8e-9;//s
            StepMag_TrigDelayTime = 125e6;
            Max_CarrierBW = 125000000;
            Min_CarrierBW = 1;
        }
        /// <summary>
        /// The switch in SetValuesByType never calls the table below this one. Only this one is
        /// reachable for its model type.
        /// </summary>
        private void m_SetValuesForE4438C()
        {
            Max_RF_FREQ = 6.0e9;  //Hz
            Min_RF_FREQ = 1.0e5;  //Hz
            Max_RF_AMPTD = 25.0;  //dBm
            Min_RF_AMPTD = -136.0;  //dBm
            Max_IQ_GAIN_BALANCE = 4;
            Min_IQ_GAIN_BALANCE = -4;
            StepMag_IQ_GAIN_BALANCE = 100;
            Max_IQ_TimingSkew = 20e-9; //s
            Min_IQ_TimingSkew = -20e-9;//s
            Max_IQ_DELAY = 1;  //s
            Min_IQ_DELAY = -1; //s
            Max_ATT_VALUE = 130;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 20;    //dB
            Min_ALC_LEVEL = -25;   //dB
            Max_SampleClock = 100e6;  //Hz
            Min_SampleClock = 1;  //Hz
            Max_IQOffset = 50.0;  // %
            Min_IQOffset = -50.0; // %
            Max_TrigDelayTime = 40; //s
            Min_TrigDelayTime = 1e-8;//s
            StepMag_TrigDelayTime = 1E8;
            Max_CarrierBW = 80000000;
            Min_CarrierBW = 1;
        }
        private void m_SetValuesForE4438C_UNB()
        {
            Max_RF_FREQ = 6.0e9;  //Hz
            Min_RF_FREQ = 1.0e5;  //Hz
            Max_RF_AMPTD = 25.0;  //dBm
            Min_RF_AMPTD = -136.0;  //dBm
            Max_IQ_GAIN_BALANCE = 4;
            Min_IQ_GAIN_BALANCE = -4;
            StepMag_IQ_GAIN_BALANCE = 100;
            Max_IQ_TimingSkew = 20e-9; //s
            Min_IQ_TimingSkew = -20e-9;//s
            Max_IQ_DELAY = 1;  //s
            Min_IQ_DELAY = -1; //s
            Max_ATT_VALUE = 130;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 25;    //dB
            Min_ALC_LEVEL = -20;   //dB
            Max_SampleClock = 100e6;  //Hz
            Min_SampleClock = 1;  //Hz
            Max_IQOffset = 50.0;  // %
            Min_IQOffset = -50.0; // %
            Max_TrigDelayTime = 40; //s
            Min_TrigDelayTime = 1e-8;//s
            StepMag_TrigDelayTime = 1E8;
            Max_CarrierBW = 80000000;
            Min_CarrierBW = 1;
        }
        /// <summary>
        /// This table matches the one above except for the frequency limits: 44e9 Hz at the top and
        /// 250e3 Hz at the bottom.
        /// </summary>
        private void m_SetValuesForE8267D()
        {
            Max_RF_FREQ = 44.0e9;  //Hz
            Min_RF_FREQ = 250.0e3;  //Hz
            Max_RF_AMPTD = 25.0;  //dBm
            Min_RF_AMPTD = -136.0;  //dBm
            Max_IQ_GAIN_BALANCE = 4;
            Min_IQ_GAIN_BALANCE = -4;
            StepMag_IQ_GAIN_BALANCE = 100;
            Max_IQ_TimingSkew = 20e-9; //s
            Min_IQ_TimingSkew = -20e-9;//s
            Max_IQ_DELAY = 1;  //s
            Min_IQ_DELAY = -1; //s
            Max_ATT_VALUE = 130;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 25;    //dB
            Min_ALC_LEVEL = -20;   //dB
            Max_SampleClock = 100e6;  //Hz
            Min_SampleClock = 1;  //Hz
            Max_IQOffset = 50.0;  // %
            Min_IQOffset = -50.0; // %
            Max_TrigDelayTime = 40; //s
            Min_TrigDelayTime = 1e-8;//s
            StepMag_TrigDelayTime = 1E8;
            Max_CarrierBW = 80000000;
            Min_CarrierBW = 1;
        }
        /// <summary>
        /// This is the only model table that also sets the baseband channel limits.
        /// </summary>
        private void m_SetValuesForN5106A()
        {
            Max_RF_FREQ = 6.0e9;  //Hz
            Min_RF_FREQ = 1.0e5;  //Hz
            Max_RF_AMPTD = 25.0;  //dBm
            Min_RF_AMPTD = -110.0;  //dBm
            Max_IQ_GAIN_BALANCE = 1;
            Min_IQ_GAIN_BALANCE = -1;
            StepMag_IQ_GAIN_BALANCE = 1000;
            Max_IQ_TimingSkew = 800e-9; //s
            Min_IQ_TimingSkew = -800e-9;//s
            Max_IQ_DELAY = 1;  //s
            Min_IQ_DELAY = -1; //s
            Max_ATT_VALUE = 110;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 30;    //dB
            Min_ALC_LEVEL = -32;   //dB
            Max_SampleClock = 125e6;  //Hz
            Min_SampleClock = 1000;  //Hz
            Max_IQOffset = 20.0;  // %
            Min_IQOffset = -20.0; // %
            Max_TrigDelayTime = 30; //s
            Min_TrigDelayTime = 8e-9;//s
            StepMag_TrigDelayTime = 125e6;
            Max_BasebandChanne= 16;   //no unit
            Min_BasebandChanne= 1;    //no unit
            Max_CarrierBW = 80000000;
            Min_CarrierBW = 1;
        }
        /// <summary>
        /// The lower frequency limit here is 10e6 Hz, which is higher than in the other tables.
        /// </summary>
        private void m_SetValuesForE6607A()
        {
            Max_RF_FREQ = 6.0e9;  //Hz
            Min_RF_FREQ = 10.0e6;  //Hz
            Max_RF_AMPTD = 20.0;  //dBm
            Min_RF_AMPTD = -130.0;  //dBm
            Max_IQ_GAIN_BALANCE = 1;
            Min_IQ_GAIN_BALANCE = -1;
            StepMag_IQ_GAIN_BALANCE = 1000;
            Max_IQ_TimingSkew = 800e-9; //s
            Min_IQ_TimingSkew = -800e-9;//s
            Max_IQ_DELAY = 1;  //s
            Min_IQ_DELAY = -1; //s
            Max_ATT_VALUE = 110;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 30;    //dB
            Min_ALC_LEVEL = -32;   //dB
            Max_SampleClock = 125e6;  //Hz
            Min_SampleClock = 1000;  //Hz
            Max_IQOffset = 20.0;  // %
            Min_IQOffset = -20.0; // %
            Max_TrigDelayTime = 30; //s
            Min_TrigDelayTime = 8e-9;//s
            StepMag_TrigDelayTime = 125e6;
            Max_CarrierBW = 80000000;
            Min_CarrierBW = 1;
        }
        /// <summary>
        /// This table allows a sample clock up to 2500e6 and a trigger delay down to 0 s.
        /// </summary>
        private void m_SetValuesForM9381A()
        {
            Max_RF_FREQ = 44e9;   //Hz
            Min_RF_FREQ = 1e6;    //Hz
            Max_RF_AMPTD = 20.0;  //dBm
            Min_RF_AMPTD = -130.0;  //dBm
            Max_IQ_GAIN_BALANCE = 1;
            Min_IQ_GAIN_BALANCE = -1;
            StepMag_IQ_GAIN_BALANCE = 1000;
            Max_IQ_TimingSkew = 250e-9; //s
            Min_IQ_TimingSkew = -250e-9;//s
            Max_IQ_DELAY = 250e-9;  //s
            Min_IQ_DELAY = -250e-9;//s
            Max_ATT_VALUE = 110;    //dB
            Min_ATT_VALUE = 0;      //dB
            Max_ALC_LEVEL = 30;    //dB
            Min_ALC_LEVEL = -32;   //dB
            Max_SampleClock = 2500e6;//Hz
            Min_SampleClock = 1000;  //Hz
            Max_IQOffset = 25.0;  // %
            Min_IQOffset = -25.0; // %
            Max_TrigDelayTime = 10; //s
            Min_TrigDelayTime = 0;//s
            StepMag_TrigDelayTime = 125e6;
            Max_CarrierBW = 2e9;
            Min_CarrierBW = 1;
        }
        /////////////////////////////
        //Assigning value to maxmin//
        /////////////////////////////
        internal void SetValuesByType(InstrumentModelNumber TargetInst)
        {
            // Exactly one table runs for each call, and it overwrites only the fields that table
            // lists. Calling this after a query routine has run replaces the queried values for
            // those fields.
            switch (TargetInst)
            {
                case InstrumentModelNumber.E4438C:
                    m_SetValuesForE4438C();
                    break;
                case InstrumentModelNumber.E8267D:
                    m_SetValuesForE8267D();
                    break;
                case InstrumentModelNumber.N5106A:
                    m_SetValuesForN5106A();
                    break;
                case InstrumentModelNumber.E6607A:
                    m_SetValuesForE6607A();
                    break;
                case InstrumentModelNumber.N5182B:
                    m_SetValuesForN5182B();
                    break;
                case InstrumentModelNumber.M9381A: 
                    m_SetValuesForM9381A();
                    break;
                 case InstrumentModelNumber.N5182A:
                    m_SetValuesForN5182A();
                    break;
                // Any enum value without a case of its own, including models that only the query
                // routines handle, gets the default table.
                default:
                    m_SetValuesForN5182B();
                    break;
            }
        }
        /// <summary>
        /// This reads live limits with MIN/MAX queries through sg.QueryNumber. Frequency, power,
        /// trigger delay and carrier bandwidth are queried for every model that reaches this
        /// method. Which of the other groups are queried depends on the model and on its installed
        /// options.
        /// </summary>
        private void QueryRanges(SignalGenerator sg)
        {
            try
            {
                Min_RF_FREQ = sg.QueryNumber(":SOURce:FREQuency? MIN");
                Max_RF_FREQ = sg.QueryNumber(":SOURce:FREQuency? MAX");
                Max_RF_AMPTD = sg.QueryNumber(":SOURce:POWer? MAX");
                Min_RF_AMPTD = sg.QueryNumber(":SOURce:POWer? MIN");
            
                // The ALC limits are fixed values, not queried, and they match the default table.
                Max_ALC_LEVEL = 30;    //dB
                Min_ALC_LEVEL = -32;   //dB
                
                // For these two models only the sample clock is queried in this group. The I/Q
                // adjustment, attenuation and offset limits keep their earlier values.
                if ((sg.InstrumentModelNumber == InstrumentModelNumber.M9420A)
                    || (sg.InstrumentModelNumber == InstrumentModelNumber.M9410A))
                {
                    Max_SampleClock = sg.QueryNumber(":SOUR:RAD:ARB:SCLOCK:RATE? MAX");
                    Min_SampleClock = sg.QueryNumber(":SOUR:RAD:ARB:SCLOCK:RATE? MIN");
                }
                else
                {
                    // Every other model routed here gets its I/Q gain, skew, delay, attenuation,
                    // sample clock and offset limits from the instrument.
                    Max_IQ_GAIN_BALANCE = sg.QueryNumber("SOUR:DM:IQAD:GAIN? MAX");
                    Min_IQ_GAIN_BALANCE = sg.QueryNumber("SOUR:DM:IQAD:GAIN? MIN");
                    Max_IQ_TimingSkew = sg.QueryNumber("SOUR:DM:IQAD:SKEW? MAX");
                    Min_IQ_TimingSkew = sg.QueryNumber("SOUR:DM:IQAD:SKEW? MIN");
                    Max_IQ_DELAY = sg.QueryNumber("SOUR:DM:IQAD:DEL? MAX");
                    Min_IQ_DELAY = sg.QueryNumber("SOUR:DM:IQAD:DEL? MIN");
                    Max_ATT_VALUE = sg.QueryNumber(":SOUR:RAD:ARB:IQ:MOD:ATT? MAX");
                    Min_ATT_VALUE = sg.QueryNumber(":SOUR:RAD:ARB:IQ:MOD:ATT? MIN");
                    Max_SampleClock = sg.QueryNumber(":SOUR:RAD:ARB:SCLock:RATE? MAX");
                    Min_SampleClock = sg.QueryNumber(":SOUR:RAD:ARB:SCLock:RATE? MIN");
                    Max_IQOffset = sg.QueryNumber("SOUR:DM:IQAD:QOFFset? MAX");
                    Min_IQOffset = sg.QueryNumber("SOUR:DM:IQAD:QOFFset? MIN");
                }
                 
                Max_TrigDelayTime = sg.QueryNumber(":SOUR:RAD:ARB:TRIG:EXT:DEL? MAX");
                Min_TrigDelayTime = sg.QueryNumber(":SOUR:RAD:ARB:TRIG:EXT:DEL? MIN");
     
                Max_CarrierBW = sg.QueryNumber(":SOUR:RAD:ARB:NOIS:CBW? MAX");
                Min_CarrierBW = sg.QueryNumber(":SOUR:RAD:ARB:NOIS:CBW? MIN");
                InstrumentModelNumber imn = sg.InstrumentModelNumber;
                // These two flags decide whether the optional I/Q trigger-delay and
                // noise-bandwidth queries run.
                bool IsUniomSet = false;
                bool IsI_QSet = false;
                // N5182B: read the installed options
                if (imn == InstrumentModelNumber.N5182B)
                {
                    // Both flags stay false unless the hardware resource reports a connection. So
                    // a disconnected unit skips both optional queries.
                    IsUniomSet = false;
                    // detect UNIOM or legacy
                    if (sg.HardwareResource.Connected)
                    {
               
                        // The options text is searched for "656" or "657" as substrings, using
                        // IndexOf with a result of 0 or more. A match anywhere in the string
                        // counts.
                        IsUniomSet = sg.HardwareResource.Options.IndexOf("656") >= 0 ||
                                      (sg.HardwareResource.Options.IndexOf("657") >= 0);
  
                        // The "660" option is found the same way, by substring search.
                        IsI_QSet = sg.HardwareResource.Options.IndexOf("660") >= 0;
                    }
                }
                else
                {
                    // Assume full option hardware to see full range --
                    IsUniomSet = true;
                }

                if (imn == InstrumentModelNumber.N5182B)
                {
                    // The I/Q output trigger delay is queried only when both flags are set.
                    // Otherwise the field keeps its initializer value, 0 to 41 s.
                    if ((IsUniomSet) && (IsI_QSet))
                    {
                        Max_IQTrigDelayTime = sg.QueryNumber(":SOUR:IQ:OUTP:TRIG:EXT:DEL? MAX"); //s
                        Min_IQTrigDelayTime = sg.QueryNumber(":SOUR:IQ:OUTP:TRIG:EXT:DEL? MIN"); //s
                    }
                }

                // For the second model in this test the flag was set to true above, so its noise
                // bandwidth is always queried. For the first model the query runs only when the
                // option test passed.
                if ((imn == InstrumentModelNumber.N5182B) || (imn == InstrumentModelNumber.N5182A))
                {
                    if (IsUniomSet)
                    {
                        Max_NoiseBW = sg.QueryNumber(":SOUR:RAD:ARB:NOIS:BAND? MAX");
                        Min_NoiseBW = sg.QueryNumber(":SOUR:RAD:ARB:NOIS:BAND? MIN");
                    }
                }

                // For this model the frequency limits are read per output port. The active ports
                // are switched temporarily while that happens.
                if (imn == InstrumentModelNumber.M9410A)      // VXT2
                {
                    //get input and output ports
                    String Ports = sg.Query("FEED:RF:PORT:CONNected?");
                    // The port list is comma-separated. For example, "RFIN,RFHD" becomes the input
                    // array {"RFIN","RFHD"}.
                    RfInputPortVxt2 = Ports.Split(',');
                    // Only "RFIN" followed by a comma is renamed. So "RFIN,RFHD" gives the output
                    // array {"RFO","RFHD"}, and a trailing "RFIN" with no comma after it stays as
                    // it is.
                    RfOutputPortVxt2 = Ports.Replace("RFIN,", "RFO,").Split(',');

                    // The frequency arrays are resized to match the output ports, so index i holds
                    // the limits for RfOutputPortVxt2[i].
                    Min_RF_FREQ_Vxt2 = new double[RfOutputPortVxt2.Length];
                    Max_RF_FREQ_Vxt2 = new double[RfOutputPortVxt2.Length];

                    //set old port values
                    String OldPortOut = sg.Query(":FEED:RF:PORT:OUTP?");
                    // The current ports are saved before they change, so they can be restored
                    // after the loop.
                    String OldPortIn = sg.Query(":FEED:RF:PORT?");

                    // The input port is set to RFIN for the whole loop, before each output port is
                    // selected in turn.
                    sg.Send(":FEED:RF:PORT RFIN");

                    // For each output port, the port is selected and then its frequency MIN and
                    // MAX are queried. The replies therefore apply to that port.
                    for (int OPh = 0; OPh < Min_RF_FREQ_Vxt2.Length; OPh++)
                    {
                        sg.Send(":FEED:RF:PORT:OUTP " + RfOutputPortVxt2[OPh]);

                        Min_RF_FREQ_Vxt2[OPh] = sg.QueryNumber(":SOURce:FREQuency? MIN");
                        Max_RF_FREQ_Vxt2[OPh] = sg.QueryNumber(":SOURce:FREQuency? MAX");
                    }

                    //return to old port value
                    sg.Send(":FEED:RF:PORT:OUTP " + OldPortOut);
                    // The ports are restored in reverse order: output first, then input. If a
                    // query fails before this point, the catch skips the restore, and the
                    // instrument stays on the last port selected.
                    sg.Send(":FEED:RF:PORT " + OldPortIn);
                }

            }
            catch (InstrumentConnectionException) // ASD - 46540
            {
                /* If there is an exception, the connection has been lost.
                 * Input values are not valid, so try them later */
            }
        }

        /// <summary>
        /// This is the query routine for the first modular family. The SCPI paths differ from
        /// QueryRanges, and it skips the attenuation, bandwidth and noise limits, which keep their
        /// earlier values.
        /// </summary>
        private void QueryRangesM938xA(SignalGenerator sg)
        {
            try
            {
                // The hardware model string, not the enum, decides whether the frequency limits
                // are read from the CENTer node or from the plain FREQuency node.
                if (sg.HardwareResource.ModelNumber.Contains("M9381A"))
                {
                    Min_RF_FREQ = sg.QueryNumber(":SOURce:FREQuency:CENTer? MIN");
                    Max_RF_FREQ = sg.QueryNumber(":SOURce:FREQuency:CENTer? MAX");
                }

                else
                {
                    Min_RF_FREQ = sg.QueryNumber(":SOURce:FREQuency? MIN");
                    Max_RF_FREQ = sg.QueryNumber(":SOURce:FREQuency? MAX");
                }
                Max_RF_AMPTD = sg.QueryNumber(":SOURce:POWer? MAX");   // dBm
                Min_RF_AMPTD = sg.QueryNumber(":SOURce:POWer? MIN");   // dBm
                // As in the other routines, the ALC limits are fixed at 30 and -32 dB rather than
                // queried.
                Max_ALC_LEVEL = 30;    //dB
                Min_ALC_LEVEL = -32;   //dB

                Max_SampleClock = sg.QueryNumber(":SOUR:RADIO:DMOD:ARB:SRATE? MAX");  //sps
                Min_SampleClock = sg.QueryNumber(":SOUR:RADIO:DMOD:ARB:SRATE? MIN");  //sps

                Max_IQ_GAIN_BALANCE = sg.QueryNumber(":DM:IQAD:GAIN? MAX"); // dB
                Min_IQ_GAIN_BALANCE = sg.QueryNumber(":DM:IQAD:GAIN? MIN"); // dB
                Max_IQ_TimingSkew = sg.QueryNumber(":DM:IQAD:SKEW? MAX");   // s
                Min_IQ_TimingSkew = sg.QueryNumber(":DM:IQAD:SKEW? MIN");   // s
                // The delay reply is divided by 1e9 before it is stored. A reply of 250 becomes
                // 250e-9, which matches the seconds the other routines store.
                Max_IQ_DELAY = (sg.QueryNumber(":DM:IQAD:DEL? MAX"))/1e9;  // s
                Min_IQ_DELAY = (sg.QueryNumber(":DM:IQAD:DEL? MIN")) / 1e9; // s
                Max_IQOffset = sg.QueryNumber(":DM:IQAD:QOFFset? MAX");     // %
                Min_IQOffset = sg.QueryNumber(":DM:IQAD:QOFFset? MIN");     // %

                Max_TrigDelayTime = sg.QueryNumber(":SOUR:RAD:ARB:TRIG:EXT:DEL? MAX");   // sec
                Min_TrigDelayTime = sg.QueryNumber(":SOUR:RAD:ARB:TRIG:EXT:DEL? MIN");   // sec

            }
            catch (InstrumentConnectionException) // ASD - 46540
            {
                /* If there is an exception, the connection has been lost.
                 * Input values are not valid, so try them later */
            }
        }

        /// <summary>
        /// This is the query routine for the second modular family. It is the only one that fills
        /// the quadrature-angle limits, and it uses the short forms FREQ? and POW? for frequency
        /// and power.
        /// </summary>
        private void QueryRangesM938xB(SignalGenerator sg)
        {
            try
            {
                Min_RF_FREQ = sg.QueryNumber("FREQ? MIN");
                Max_RF_FREQ = sg.QueryNumber("FREQ? MAX");

                Max_RF_AMPTD = sg.QueryNumber("POW? MAX");   // dBm
                Min_RF_AMPTD = sg.QueryNumber("POW? MIN");   // dBm
                Max_ALC_LEVEL = 30;    //dB
                Min_ALC_LEVEL = -32;   //dB

                // Here the offset limits come from the IQO path and the gain, skew and delay
                // limits from the IQOUT path. Unlike the family above, the delay is stored
                // unscaled.
                Max_IQOffset = sg.QueryNumber(":SOUR:IQO:IQAD:QOFF? MAX");     // %
                Min_IQOffset = sg.QueryNumber(":SOUR:IQO:IQAD:QOFF? MIN");     // %
                Max_IQ_GAIN_BALANCE = sg.QueryNumber(":SOUR:IQOUT:IQAD:GAIN? MAX"); // dB
                Min_IQ_GAIN_BALANCE = sg.QueryNumber(":SOUR:IQOUT:IQAD:GAIN? MIN"); // dB
                Max_IQ_TimingSkew = sg.QueryNumber(":SOUR:IQOUT:IQAD:SKEW? MAX");   // s
                Min_IQ_TimingSkew = sg.QueryNumber(":SOUR:IQOUT:IQAD:SKEW? MIN");   // s
                Max_IQ_DELAY = sg.QueryNumber(":SOUR:IQOUT:DEL? MAX"); // s
                Min_IQ_DELAY = sg.QueryNumber(":SOUR:IQOUT:DEL? MIN"); // s

                Max_SampleClock = sg.QueryNumber(":SOUR:SIGNAL:WAVEFORM:SCLOCK:RATE? MAX");  //sps
                Min_SampleClock = sg.QueryNumber(":SOUR:SIGNAL:WAVEFORM:SCLOCK:RATE? MIN");  //sps

                Max_TrigDelayTime = sg.QueryNumber(":SOUR:SIGNAL:WAVEFORM:TRIGGER:SOUR:EXT:DEL? MAX");   // sec
                Min_TrigDelayTime = sg.QueryNumber(":SOUR:SIGNAL:WAVEFORM:TRIGGER:SOUR:EXT:DEL? MIN");   // sec

                // If this query is never reached, the fields keep their initializers of ±10
                // degrees.
                Max_QuadratureAngleAdjustment = sg.QueryNumber(":SOUR:IQOUT:IQAD:QSKEW? MAX"); // deg
                Min_QuadratureAngleAdjustment = sg.QueryNumber(":SOUR:IQOUT:IQAD:QSKEW? MIN"); // deg
                
            }
            catch (InstrumentConnectionException) // ASD - 46540
            {
                /* If there is an exception, the connection has been lost.
                 * Input values are not valid, so try them later */
            }
        }
        /// <summary>
        /// This is called once a connection exists and picks a query routine from the model string
        /// returned by sg.GetModel(). A model that matches none of the three groups leaves every
        /// field as it was.
        /// </summary>
        internal void SetRangeOnConnected(SignalGenerator sg)
        {
            string model = sg.GetModel();
            // Two names must match exactly. The rest are ordinal prefix tests, so any string
            // starting with "N5182" goes to QueryRanges.
            if (model == "E4438C" || model == "E8267D" || model.StartsWith("N5182", StringComparison.Ordinal) ||
                model.StartsWith("N5166", StringComparison.Ordinal) || model.StartsWith("N5162", StringComparison.Ordinal) ||
                model.StartsWith("N5172", StringComparison.Ordinal) || model.StartsWith("E6640A", StringComparison.Ordinal) ||
                model.StartsWith("E6650A", StringComparison.Ordinal) || model.StartsWith("M9420A", StringComparison.Ordinal) ||
                model.StartsWith("M9421A", StringComparison.Ordinal) || model.StartsWith("M9410A", StringComparison.Ordinal) ||
                model.StartsWith("M9411A", StringComparison.Ordinal))
            {
                QueryRanges(sg);
            }
            else if (model.StartsWith("M9381A", StringComparison.Ordinal) || model.StartsWith("M9383A", StringComparison.Ordinal))
            {
                // Both prefixes in this branch go to the routine that chooses its frequency node
                // from the hardware model string.
                QueryRangesM938xA(sg);
            }
            else if (model.StartsWith("M9383B", StringComparison.Ordinal) || model.StartsWith("M9384B", StringComparison.Ordinal))
            {
                // Both prefixes in this branch go to the routine that uses the short SCPI forms.
                QueryRangesM938xB(sg);
            }

        }
    }


    /// <summary>
    /// Base class for settings objects.  Each instance gets its own id, used as its hash code.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Settings : MarshalByRefObject
    {
        /// <summary>
        /// This counter is shared by every Settings instance and goes up by one per construction.
        /// </summary>
        internal static int s_id = 0;
        /// <summary>
        /// The id is fixed at construction and is used as the hash code.
        /// </summary>
        readonly int id;
        /// <summary>
        /// This backs ReadOnlyGroup. It stays null until something assigns it.
        /// </summary>
        private string[] ge;

        public Settings()
        {
            // The counter is incremented and the new value is copied into id. The first instance
            // gets 1, the second gets 2, and so on.
            id = s_id = s_id + 1;
        }


        /// <summary>
        /// The base implementation does nothing, so subclasses that need setup override it.
        /// </summary>
        public virtual void Initialize(MethodContext context)
        {
        }
        /// <summary>
        /// This is also empty in the base class. Subclasses override it to bring dependent values
        /// into line.
        /// </summary>
        public virtual void DoCouplings(MethodContext context)
        {
        }

        /// <summary>
        /// The setter stores the array reference it is given, and the getter returns that same
        /// reference.
        /// </summary>
        internal string[] ReadOnlyGroup
        {
            get { return ge; }
            set { ge = value; }
        }
        /// <summary>
        /// The hash is the per-instance id, so different instances almost always hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return id;
        }
        /// <summary>
        /// With both operands typed as object, == compares references. So an instance is equal only
        /// to itself, which stays consistent with the id-based hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this == obj;
        }
    }

}
