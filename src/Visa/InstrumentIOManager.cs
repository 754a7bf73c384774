
/*
 * Chooses a session class from the form of a VISA resource name. GPIB names get a GpibIOSession,
 * LAN names are split into host and port for a LanIOSession, and any other name yields null.
 */
namespace Agilent.SS.Framework.Visa
{
    public class InstrumentIOManager
    {
        public static InstrumentIOSession CreateSession(string visaResourceName)
        {
            if (VisaServices.IsGpibVisaResource(visaResourceName))
            {
                return new GpibIOSession(visaResourceName);
            }
            else if (VisaServices.IsLanVisaResource(visaResourceName))
            {
                string hostName = "";
                int ipPort = -1;
                VisaServices.GetLanConnectionInfo(visaResourceName, out hostName, out ipPort);
                return new LanIOSession(hostName, ipPort);
            }            
            else
            {
                return null;
            }
        }
    }
}
