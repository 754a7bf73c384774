/*
 * Loop bandwidth choices coded zero to four, each labelled by a Description; zero is Auto.
 */
using System.ComponentModel;
namespace Agilent.SS.Framework
{
    [TypeConverter(typeof(EnumDescConverter))]
    public enum AlcLoopBandwidth
    {
        [Description("Auto")]
        BwAuto = 0,

        [Description("100 Hz")]
        Bw100Hz = 1,

        [Description("1 kHz")]
        Bw1kHz = 2,

        [Description("10 kHz")]
        Bw10kHz = 3,

        [Description("100 kHz")]
        Bw100kHz = 4
    }
}
