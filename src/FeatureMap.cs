namespace Agilent.SS.Framework
{
    /// <summary>
    /// Defines the feature map of the instrument.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class FeatureMap
    {
        string carrierName;
        bool state;
        string requiredFeature1;
        string requiredFeature2;

        /// <summary>
        /// Gets the name of the carrier.
        /// </summary>
        public virtual string CarrierName
        {
            get { return this.carrierName; }
        }

        /// <summary>
        /// Gets or sets the state of the map.
        /// True if the map is valid.
        /// </summary>
        public virtual bool State
        {
            get { return this.state; }
            // Carrier name and required features are read-only once built, while the state can
            // still be changed afterwards.
            set { this.state = value; }
        }

        /// <summary>
        /// Gets the first required feature.
        /// </summary>
        public virtual string RequiredFeature1
        {
            get { return this.requiredFeature1; }
        }

        /// <summary>
        /// Gets the second required feature.
        /// </summary>
        public virtual string RequiredFeature2
        {
            get { return this.requiredFeature2; }
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="carrierName">The name of the carrier.</param>
        /// <param name="state">The state of the map.</param>
        /// <param name="requiredFeature1">The first required feature</param>
        /// <param name="requiredFeature2">The second reqquired feature, optional.</param>
        public FeatureMap(string carrierName, bool state, string requiredFeature1, string requiredFeature2)
        {
            // Stored as passed without null checks; only the parameterless constructor ensures
            // empty strings.
            this.carrierName = carrierName;
            this.state = state;
            this.requiredFeature1 = requiredFeature1;
            this.requiredFeature2 = requiredFeature2;
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public FeatureMap()
            : this(string.Empty, true, string.Empty, string.Empty)
        { }
    }
}
