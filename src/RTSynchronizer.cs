using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// RT synchronizer.
    /// </summary>
    public class RTSynchronizer : Synchronizer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTSynchronizer"/> class.
        /// </summary>
        public RTSynchronizer(string name)
        {
            // A name is required because it forms the per-application state command in
            // SetApplicationState.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");
            Name = name;
        }

        /// <summary>
        /// Synchronizes the specified addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        public override void Synchronize(IEnumerable<string> addresses)
        {
            // The name given to the constructor is used as the application name.
            base.Synchronize(addresses, Name);
        }

        /// <summary>
        /// Synchronizes the specified addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <param name="applicationName">Name of the application.</param>
        protected override void Synchronize(IEnumerable<string> addresses, string applicationName)
        {
            base.Synchronize(addresses, applicationName);
        }

        /// <summary>
        /// Setups the specified sg array.
        /// </summary>
        /// <param name="sgArray">The sg array.</param>
        public override void Setup(SignalGenerator[] sgArray)
        {
            var resources = InitializeResources(sgArray);
            Check(resources);

            // The variable names are swapped relative to their families. Either family present
            // rejects the whole setup.
            var firstMxg = resources.FirstOrDefault(x => x.Family == HardwareFamily.EsgPsg);
            var firstEsg = resources.FirstOrDefault(x => x.Family == HardwareFamily.Mxg);
            if (firstMxg != null || firstEsg != null)
            {
                throw new InvalidInstrumentException("The instrument is not supported.");
            }

            ClearSyncMode(sgArray);

            // Each instrument is set to trigger-and-run and toggled before roles are assigned. The
            // toggle temporarily overrides the trigger source and then restores it.
            foreach (SignalGenerator sg in sgArray)
            {
                sg.IQContinuous = Continuous.TriggerAndRun;
                ToggleRTState(sg);
            }

            var master = resources.First();
            for (int i = 0; i < resources.Length; i++)
            {
                var sg = sgArray[i];

                // SLAV n -  where n is the index of the instrument in the secondary Eg series instruments
                // MAST n - where n is the total number of secondary instruments in the series.
                int numSlave = resources.Length - 1;
                int slaveNumber = i;
                // This value is always 0 here, so NASL is sent as 0.
                int numSlaveAfterMaster = 0;

                var resource = resources[i];
                bool isMaster = (i == 0);
                if (isMaster)
                {
                    // Only an MxgB master receives master commands. A master of any other family
                    // gets no role command.
                    if (resource.Family == HardwareFamily.MxgB)
                    {
                        sg.Send("SOURce:IQ:MBSync MASTer");
                        sg.Send("SOURce:IQ:MBSync:NSLaves " + numSlave);
                        if (master.Family == HardwareFamily.MxgB)
                            sg.Send("SOURce:IQ:MBSync:NASL " + numSlaveAfterMaster);
                    }
                }
                else
                {
                    // Every secondary gets an external trigger setup, even when its family
                    // receives no MBSync commands.
                    sg.IQTriggerSource = TriggerSource.External;
                    sg.IQExternalPolarity = Polarity.Positive;
                    sg.IQExternalSource = ExternalSource.PatternTriggerIn1;

                    if (resource.Family == HardwareFamily.MxgB || resource.Family == HardwareFamily.Mxg)
                    {
                        sg.Send("SOURce:IQ:MBSync SLAVe");
                        sg.Send("SOURce:IQ:MBSync:NSLaves " + numSlave);
                        sg.Send("SOURce:IQ:MBSync:SREFerence " + slaveNumber);
                        if (resource.Family == HardwareFamily.MxgB)
                            sg.Send("SOURce:IQ:MBSync:NASL " + numSlaveAfterMaster);
                        sg.Send("SOURce:IQ:MBSync:SLISten");
                        sg.Query("*OPC?");
                    }
                }
            }

            // The master's SSLaves command is issued only after all secondaries have been sent
            // SLISten.
            if (master.Family == HardwareFamily.MxgB || master.Family == HardwareFamily.Mxg)
            {
                sgArray[0].Send("SOURce:IQ:MBSync:SSLaves");
                sgArray[0].Query("*OPC?");
            }
        }

        /// <summary>
        /// Clears the sync mode.
        /// </summary>
        /// <param name="sgArray">The sg array.</param>
        public override void ClearSyncMode(SignalGenerator[] sgArray)
        {
            if (sgArray == null)
                throw new ArgumentNullException("sgArray");

            foreach (var sg in sgArray)
            {
                // Instruments without an address are skipped.
                if (string.IsNullOrEmpty(sg.Address)) continue;

                // The connection is refreshed first, because the family checks below depend on the
                // hardware resource.
                if (!sg.HardwareResource.Connected)
                {
                    sg.HardwareResource.UpdateConnection(sg);
                }

                // Disable existing applications.
                if (sg.HardwareResource.Family == HardwareFamily.MxgB)
                {
                    // Surrounding quotes are stripped from the current list name. An empty name
                    // means no application needs turning off.
                    string name = sg.Query(":SOUR:RAD:LIST:CURR?").Trim(new[] { '"' });
                    if (!string.IsNullOrEmpty(name))
                    {
                        this.SetApplicationState(sg, name, false);
                    }
                }

                var resource = sg.HardwareResource;
                if (resource.Family == HardwareFamily.MxgB)
                {
                    // These commands restore MBSync defaults: OFF, reference 1, NASL 0 and NSLaves
                    // 1.
                    sg.Send("SOURce:IQ:MBSync OFF");
                    sg.Send("SOURce:IQ:MBSync:SREFerence 1");
                    if (resource.Family == HardwareFamily.MxgB)
                        sg.Send("SOURce:IQ:MBSync:NASL 0");
                    sg.Send("SOURce:IQ:MBSync:NSLaves 1");
                }
            }
        }

        /// <summary>
        /// Toggles the RT state on master instrument to flush its RT hardware pipeline.
        /// </summary>
        /// <param name="sg">sg</param>
        /// <remarks>
        /// When the ARB file is enabled for RT application, it may take long time to be played. On RT
        /// synchronized Eg series, you may see an obvious exception. To remove this exception, toggle the
        /// RT state of master instrument immediately to flush its hardware pipeline.
        /// </remarks>
        private void ToggleRTState(SignalGenerator sg)
        {
            if (sg.HardwareResource.Family == HardwareFamily.MxgB)
            {
                // The trigger source is saved and set to Bus while the state is toggled, then the
                // saved value is restored. This prevents an external trigger from firing during
                // the flush.
                var trigType = sg.IQTriggerSource;
                sg.IQTriggerSource = TriggerSource.Bus;
                SetApplicationState(sg, Name, true);
                // Up to 120 seconds is allowed, because enabling the application can take a long
                // time.
                sg.Query("*OPC?", 120000);

                SetApplicationState(sg, Name, false);
                sg.IQTriggerSource = trigType;
            }
        }

        /// <summary>
        /// Sets the application state.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private void SetApplicationState(SignalGenerator sg, string applicationName, bool value)
        {
            // An empty name does nothing.
            if (string.IsNullOrEmpty(applicationName)) return;

            string command = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "SOURce:RADio:{0}:STATe {1}", applicationName, value ? 1 : 0);

            // Fading has different state command.
            if (applicationName.Equals("FADing", StringComparison.OrdinalIgnoreCase))
            {
                // For fading, the mode is always set OFF, even when value is true.
                command = "[:SOURce]:FSIMulator:FADer:MODE OFF";
            }

            // Pending operations are waited on first, so the state change does not overlap earlier
            // commands.
            sg.Query("*OPC?", 5000);
            sg.Send(command);

            int timeout = 20000;
            // DVB and ISDB applications get 300 seconds instead of 20.
            if (applicationName.StartsWith("DVB", StringComparison.OrdinalIgnoreCase) || applicationName.StartsWith("ISDB", StringComparison.OrdinalIgnoreCase))
            {
                timeout = 300000;
            }

            sg.Query("*OPC?", timeout);
        }

        /// <summary>
        /// Trigs the specified signal generator.
        /// </summary>
        /// <param name="sg">The sg.</param>
        public override void Trig(SignalGenerator sg)
        {
            // Only the master, at Index 0, is triggered.
            if (sg.HardwareResource.Index != 0) return;

            if (sg.HardwareResource.Family == HardwareFamily.MxgB)
            {
                sg.Send("*TRG");
                sg.Query("*OPC?");
            }
        }
    }
}
