/*
 * Configures a set of signal generators for synchronized ARB playback, with the generator at
 * position 0 as master and the rest as slaves. Setup first rejects family mixes it cannot handle
 * and clears any existing sync mode. It then primes non-Vxt2 generators by briefly turning ARB on
 * and off, and sends each generator master or slave commands for its family and position. For an
 * Mxg or MxgB master it finishes by starting the slaves. sgArray and resources are walked by the
 * same index, so they must stay in the same order. Trig acts only on the master.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// The ARB synchronizer.
    /// </summary>
    public class ArbSynchronizer : Synchronizer
    {
        /// <summary>
        /// Synchronizes the specified addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        public override void Synchronize(IEnumerable<string> addresses)
        {
            // The public entry point always passes "ARB" as the application name to the base
            // synchronizer.
            base.Synchronize(addresses, "ARB");
        }

        /// <summary>
        /// Synchronizes the specified addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <param name="applicationName">Name of the application.</param>
        protected override void Synchronize(IEnumerable<string> addresses, string applicationName)
        {
            base.Synchronize(addresses, "ARB");
        }

        /// <summary>
        /// Setups the specified sg array.
        /// </summary>
        /// <param name="sgArray">The sg array.</param>
        public override void Setup(SignalGenerator[] sgArray)
        {
            // Resources are built from sgArray and checked before any family validation runs.
            var resources = InitializeResources(sgArray);
            Check(resources);

            // firstMxg holds the first EsgPsg resource and firstEsg the first Mxg resource.
            var firstMxg = resources.FirstOrDefault(x => x.Family == HardwareFamily.EsgPsg);
            var firstEsg = resources.FirstOrDefault(x => x.Family == HardwareFamily.Mxg);
            // Once any EsgPsg is present, every resource must be EsgPsg, or setup fails.
            if (firstMxg != null)
            {
                var otherSg = resources.FirstOrDefault(x => x.Family != HardwareFamily.EsgPsg);
                if (otherSg != null)
                {
                    string msg = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} and {1} cannot be synchronized..", firstMxg.ModelNumber, otherSg.ModelNumber);
                    throw new InvalidInstrumentException(msg);
                }
            }

            if (firstEsg != null)
            {
                // Index is used as a position in resources, so every resource after the first Mxg
                // must also be Mxg.
                var otherSg = resources.Skip(firstEsg.Index + 1).FirstOrDefault(x => x.Family != HardwareFamily.Mxg);
                if (otherSg != null)
                {
                    string msg = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} and {1} are not correctly connected.", firstEsg.ModelNumber, otherSg.ModelNumber);
                    throw new InvalidInstrumentException(msg);
                }
            }

            // Existing sync settings are cleared before new ones are sent.
            ClearSyncMode(sgArray);

            // When the master is Vxt2, no generator gets continuous trigger settings or the ARB
            // toggle.
            if (resources.First().Family != HardwareFamily.Vxt2)
            {
                foreach (SignalGenerator sg in sgArray)
                {
                    sg.TriggerType = TriggerType.Continuous;
                    sg.Continuous = Continuous.TriggerAndRun;
                    // Only Mxg and MxgB generators are toggled; other families pass through
                    // unchanged.
                    ToggleArbState(sg);
                }
            }

            var master = resources.First();
            for (int i = 0; i < resources.Length; i++)
            {
                var sg = sgArray[i];

                // SLAV n -  where n is the index of the instrument in the secondary Eg series instruments
                // MAST n - where n is the total number of secondary instruments in the series.
                int numSlave = resources.Length - 1;
                int slaveNumber = i;
                int numSlaveAfterMaster = 0;
                // For example, with MxgB, MxgB, Mxg, Mxg and the first Mxg at index 2: numSlave is
                // 3 and numSlaveAfterMaster is 4 - 2 = 2. Without an Mxg it stays 0.
                if (master.Family == HardwareFamily.MxgB && firstEsg != null)
                    numSlaveAfterMaster = resources.Length - firstEsg.Index;

                var resource = resources[i];
                bool isMaster = (i == 0);
                if (isMaster)
                {
                    if (resource.Family == HardwareFamily.MxgB || resource.Family == HardwareFamily.Mxg)
                    {
                        sg.Send("SOURce:RADio:ARB:MBSync MASTer");
                        sg.Send("SOURce:RADio:ARB:MBSync:NSLaves " + numSlave);
                        if (master.Family == HardwareFamily.MxgB)
                            sg.Send("SOURce:RADio:ARB:MBSync:NASL " + numSlaveAfterMaster);
                    }
                    else if (resource.Family == HardwareFamily.EsgPsg)
                    {
                        // These diagnostic writes are sent as-is to an EsgPsg master.
                        sg.Send("diag:bbg:mon \"ww a6000004 30\"");
                        sg.Send("diag:bbg:mon \"ww a6000058 6000\"");
                        sg.Send("diag:bbg:mon \"ww a600005c 6001\"");
                    }
                    else if (resource.Family == HardwareFamily.Vxt2)
                    {
                        sg.Send("SOUR:SYNC:TYPE MAST");
                        sg.Send("SOUR:SYNC:SETT:ENAB ON");
                        // Enables one remote slave per other resource; with 3 resources it sends
                        // SLAVE1 and SLAVE2.
                        for (int k = 1; k < resources.Length; k++)
                            sg.Send("SOUR:SYNC:REMOTE:SLAVE" + k.ToString() + " ON");
                    }
                }
                else
                {
                    if (resource.Family == HardwareFamily.MxgB || resource.Family == HardwareFamily.Mxg)
                    {
                        // Slaves are armed on a positive external trigger from pattern trigger
                        // input 1 before entering slave mode.
                        sg.TriggerSource = TriggerSource.External;
                        sg.ExternalPolarity = Polarity.Positive;
                        sg.ExternalSource = ExternalSource.PatternTriggerIn1;

                        sg.Send("SOURce:RADio:ARB:MBSync SLAVe");
                        sg.Send("SOURce:RADio:ARB:MBSync:NSLaves " + numSlave);
                        // Each slave's reference is its position in the array, starting at 1.
                        sg.Send("SOURce:RADio:ARB:MBSync:SREFerence " + slaveNumber);
                        if (resource.Family == HardwareFamily.MxgB)
                            sg.Send("SOURce:RADio:ARB:MBSync:NASL " + numSlaveAfterMaster);
                        sg.Send("SOURce:RADio:ARB:MBSync:SLISten");
                        // Waits for the slave to finish entering listen mode before the next
                        // generator is configured.
                        sg.Query("*OPC?");
                    }
                    else if (resource.Family == HardwareFamily.Vxt2)
                    {
                        sg.Send("SOUR:SYNC:TYPE SLAV");
                    }
                }

                if (resource.Family == HardwareFamily.Vxt2)
                {
                    // Only 2, 3 or 4 resources map to a configuration; other counts send no CONF
                    // command.
                    if (resources.Length == 2)
                        sg.Send("SOUR:SYNC:CONF TWO");
                    else if (resources.Length == 3)
                        sg.Send("SOUR:SYNC:CONF THREE");
                    else if (resources.Length == 4)
                        sg.Send("SOUR:SYNC:CONF FOUR");
                }
            }

            if (master.Family == HardwareFamily.MxgB || master.Family == HardwareFamily.Mxg)
            {
                // Runs only after the loop has put every Mxg or MxgB slave into listen mode and
                // waited on it.
                sgArray[0].Send("SOURce:RADio:ARB:MBSync:SSLaves");
                sgArray[0].Query("*OPC?");
            }
        }

        /// <summary>
        /// Toggles the ARB state on master instrument to flush its ARB hardware pipeline.
        /// </summary>
        /// <param name="sg">sg</param>
        private static void ToggleArbState(SignalGenerator sg)
        {
            // Other families are left untouched.
            if (sg.HardwareResource.Family == HardwareFamily.MxgB || sg.HardwareResource.Family == HardwareFamily.Mxg)
            {
                // A selected waveform file is required; with none, this throws.
                string fileName = sg.QuerySelectedFileName();
                if (string.IsNullOrEmpty(fileName))
                    throw new InvalidObjectException("No valid file is selected in the instrument.");
                string command = string.Format(System.Globalization.CultureInfo.InvariantCulture, ":SOURce:RADio:ARB:HEADer:RMS? '{0}'", fileName);
                string length = sg.Query(command);

                // An empty header reply skips the toggle entirely.
                if (string.IsNullOrEmpty(length)) return;

                int timeout = 6000;
                // For an unspecified header value, the wait grows by 1000 ms per whole page of
                // waveform points. Example: Mxg with 512000 points gives 512000 / 102400 = 5, so
                // timeout = 11000. Integer division makes 150000 points add only 1000.
                if (length == "UNSP")
                {
                    long numberOfPts = sg.QueryWaveformPoints(fileName);

                    long numberOfPtsInOnePage = sg.HardwareResource.Family == HardwareFamily.Mxg ? 102400 : 1048576;
                    int lengthFactorForUnspWaveform = 1000 * Convert.ToInt32(numberOfPts / numberOfPtsInOnePage);
                    timeout += lengthFactorForUnspWaveform;
                }

                SetArbState(sg, true);
                // Waits for ARB playback to start, up to the computed timeout, before turning it
                // off.
                sg.Query("*OPC?", timeout);

                SetArbState(sg, false);
            }
        }

        /// <summary>
        /// Sets the application state.
        /// </summary>
        /// <param name="sgArray">The sg array.</param>
        /// <param name="applicationName">The name.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public override void SetApplicationState(SignalGenerator[] sgArray, string applicationName, bool value)
        {
            // Each generator gets the same ARB state whatever applicationName is.
            for (int i = 0; i < sgArray.Length; i++)
            {
                SetArbState(sgArray[i], value);
            }
        }

        /// <summary>
        /// Sets the state of the ARB.
        /// </summary>
        /// <param name="sg">The sg.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private static void SetArbState(SignalGenerator sg, bool value)
        {
            string cmd = "SOURce:RADio:ARB:STATe " + (value ? "ON" : "OFF");
            sg.Send(cmd);
        }

        /// <summary>
        /// Trigs the specified signal generator.
        /// </summary>
        /// <param name="sg">The sg.</param>
        public override void Trig(SignalGenerator sg)
        {
            // Only the generator at index 0 (the master) is triggered; slaves follow it through
            // their external trigger.
            if (sg.HardwareResource.Index != 0) return;

            if (sg.HardwareResource.Family == HardwareFamily.EsgPsg)
            {
                // The two diagnostic writes are sent as a pair, second after first.
                sg.Send("diag:bbg:mon \"ww a6000056 3\"");
                sg.Send("diag:bbg:mon \"ww a6000056 0\"");
            }
            else if (sg.HardwareResource.Family == HardwareFamily.Mxg || sg.HardwareResource.Family == HardwareFamily.MxgB)
            {
                // Families other than EsgPsg, Mxg and MxgB, such as Vxt2, receive no trigger here.
                sg.Send("*TRG");
                sg.Query("*OPC?");
            }
        }
    }
}
