using System;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Define constant values used in Agilent.SS
    /// </summary>
    public sealed class ConstantValues
    {
        /// <summary>
        /// It is specified that the length of Horizontal Axis array = The length of Data array in an LVL file.
        /// </summary>
        public const int PlotLength = 10240;

        /// <summary>
        /// The maximum Count of Carrier.
        /// </summary>
        public const int MaxCarrierCount = 16;

        /// <summary>
        /// The name of the video library collection.
        /// </summary>
        public const string VideoLib = "Lib";

        /// <summary>
        /// The length of the small Byte Array.
        /// </summary>
        public const int SmallByteArrayLength = 84984;

        /// <summary>
        /// The length of the small Complex Array.
        /// </summary>
        public const int SmallComplexArrayLength = 5311;

        /// <summary>
        /// This method is not for user. It is for keeping pattern that the only 
        /// constructor is private.
        /// </summary>
        private ConstantValues()
        {
        }
    }
}
