/*
 * Settings node for WAVeform:ARB holding a waveform setup and a hardware setup; the constructor
 * creates both, so neither starts out null.
 */
using System.Drawing.Design;
using Agilent.SS.Framework;


namespace Agilent.SS.Framework
{
    [ScpiNodeName("WAVeform:ARB")]
    public class ArbChannelSettings : Settings
    {
        public ArbChannelSettings()
        {
            WaveformSetup = new WaveformSetup();
            HardwareSetup = new HardwareSetup();
        }


        [ScpiNodeName("")]
        public virtual WaveformSetup WaveformSetup { get; set; }

        public virtual HardwareSetup HardwareSetup { get; set; }


    }
}
