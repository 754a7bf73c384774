using System;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// The LF synchronizer.
    /// </summary>
    public class LFSynchronizer : Synchronizer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LFSynchronizer"/> class.
        /// </summary>
        public LFSynchronizer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LFSynchronizer"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public LFSynchronizer(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");
            Name = name;
        }

        /// <summary>
        /// Setups the specified sg array.
        /// </summary>
        /// <param name="sgArray">The sg array.</param>
        public override void Setup(SignalGenerator[] sgArray)
        {
            // Index is assigned from array order before Check runs, so later code can rely on
            // Index matching the position.
            var resources = sgArray.Select(x => x.HardwareResource).ToArray();
            for (int i = 0; i < resources.Length; i++)
            {
                resources[i].Index = i;
                if (!resources[i].Connected)
                    resources[i].UpdateConnection(sgArray[i]);
            }

            Check(resources);

            // Every instrument must be MxgB.
            if (resources.Any(x => x.Family != HardwareFamily.MxgB))
            {
                throw new InvalidInstrumentException("The instruments are not supported.");
            }

            //Only one source shall have LF channel. So we assume sgArray[0] is the source with LF option.
            if (resources[0].Options.IndexOf("303", StringComparison.Ordinal) < 0)
                throw new InvalidInstrumentException("The master instrument need option 303(LF multi-function generator).");

            ClearSyncMode(sgArray);
            // The offset is set on the LF output at sgArray[0]. ClearSyncMode, which runs just
            // before, resets it to 0.
            sgArray[0].Send("SOURce:LFOutput:OFFSet 3");

            foreach (SignalGenerator sg in sgArray)
            {
                sg.IQContinuous = Continuous.TriggerAndRun;
                sg.IQTriggerSource = TriggerSource.External;
                sg.IQExternalSource = ExternalSource.PatternTriggerIn1;
                sg.IQExternalPolarity = Polarity.Positive;
            }
        }

        /// <summary>
        /// Clears the sync mode.
        /// </summary>
        /// <param name="sgArray">The sg array.</param>
        public override void ClearSyncMode(SignalGenerator[] sgArray)
        {
            // Empty input returns quietly instead of throwing.
            if (sgArray == null || sgArray.Length == 0)
                return;

            // If any instrument lacks an address or a connection, nothing is cleared, including
            // the base clear.
            if (sgArray.Any(x => string.IsNullOrEmpty(x.Address) || !x.HardwareResource.Connected))
                return;

            base.ClearSyncMode(sgArray);

            if (sgArray[0].HardwareResource.Family == HardwareFamily.MxgB)
            {
                sgArray[0].Send("SOURce:LFOutput:STATe OFF");
                sgArray[0].Send("SOURce:LFOutput:SOURce DC");
                sgArray[0].Send("SOURce:LFOutput:OFFSet 0");
            }
        }

        /// <summary>
        /// Trigs the specified signal generator.
        /// </summary>
        /// <param name="sg">The sg.</param>
        public override void Trig(SignalGenerator sg)
        {
            // Turning the output ON and then OFF produces a single pulse on the LF output, which
            // is used as the trigger edge.
            sg.Send("SOURce:LFOutput:STATe ON");
            sg.Send("SOURce:LFOutput:STATe OFF");
        }
    }
}
