namespace Agilent.SS.Framework
{
    /// <summary>
    ///  An ArbProject is a Project that supports downloading and play of 
    ///  Arbitrary Waveforms.
    /// </summary>
    public class ArbProject : Project
    {
        /// <summary> Constructor </summary>
        public ArbProject()
        {
        }

        public override string Format { get { return "ARB"; } }

        protected override void DoReset(int numberOfItems)
        {
            // Existing channels are discarded, so afterwards the project holds exactly
            // numberOfItems channels; zero leaves it empty.
            Target.Items.Clear();

            for (int i = 0; i < numberOfItems; ++i)
            {
                ArbChannelSettings newChannelSettings = new ArbChannelSettings();
                // Each channel gets its own signal generator navigator as its only instrument.
                newChannelSettings.HardwareSetup.Instruments.Add(new SignalGeneratorNavigator());
                Target.Items.Add(newChannelSettings);
            }
        }

        public override NodeInfo BuildGuiTree()
        {
            return base.BuildGuiTree();
        }
    }
}
