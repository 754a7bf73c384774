/*
 * Two polarity enums with values zero and one, plus a flags enum of channel setting bits.
 */
using System;
using System.ComponentModel;

namespace Agilent.SS.Framework
{

    [TypeConverter(typeof(EnumDescConverter))]
    public enum MarkerPolarity : int
    {
        Positive = 0,
        Negative = 1
    }
    [TypeConverter(typeof(EnumDescConverter))]
    public enum ExternalSourcePolarity : int
    {
        Positive = 0,
        Negative = 1
    }
    [Flags]
    public enum RealTimeChannelSettingsEnum
    {
        None = 0,
        Enabled = 0x1,
        /// <summary>
        /// Equals 0xF: Enabled plus the next three bits.
        /// </summary>
        RealtimeSettings = Enabled | 0x0002 | 0x0004 | 0x0008,
        /// <summary>
        /// Equals 0xFFFFF, bits 0 through 19.
        /// </summary>
        All = Enabled | RealtimeSettings | 0x0FFFF0
    }
}
