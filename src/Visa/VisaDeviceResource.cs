/*
 * Resource for one instrument identified by a VISA resource name, and CreateSession turns that
 * name into an IO session through InstrumentIOManager. SendQuery and SendQueryArray each open a
 * fresh session, query with a 5-second timeout and then close it, returning an empty string on any
 * failure. TestConnection sends *IDN? and caches the manufacturer, model, serial number and
 * firmware revision, then asks for the options with a query chosen by model. The getters show "Not
 * available" for anything not cached.
 */
using System;

namespace Agilent.SS.Framework.Visa
{
    public class VisaDeviceResource : AtomicResource
    {
        public VisaDeviceResource(string visaResourceString) : this(new VisaDeviceAddress(visaResourceString))
        {
        }

        public VisaDeviceResource(VisaDeviceAddress address) : base(address)
        {
        }

        new public VisaDeviceAddress Address
        {
            get
            {
                // The cast holds because both constructors hand the base class a
                // VisaDeviceAddress.
                return (VisaDeviceAddress)base.Address;
            }
        }

        public InstrumentIOSession CreateSession()
        {
            // Returns null for names that are neither GPIB nor LAN.
            return InstrumentIOManager.CreateSession(Address.VisaResourceName);
        }
        #region Caching some basic instrument information
        string m_manufacturer = "";

        public string Manufacturer
        {
            get
            {
                // Null and empty both read as not cached, and the same rule applies to each cached
                // field below.
                if ((m_manufacturer == "") || (m_manufacturer == null))
                {
                    return "Not available";
                }
                return m_manufacturer;
            }
        }
        string m_modelNumber = "";

        public string ModelNumber
        {
            get
            {
                if ((m_modelNumber == "") || (m_modelNumber == null))
                {
                    return "Not available";
                }
                return m_modelNumber;
            }
        }
        string m_serialNumber = "";

        public string SerialNumber
        {
            get
            {
                if ((m_serialNumber == "") || (m_serialNumber == null))
                {
                    return "Not available";
                }
                return m_serialNumber;
            }
        }
        string m_firmwareRevision = "";

        public string FirmwareRevision
        {
            get
            {
                if ((m_firmwareRevision == "") || (m_firmwareRevision == null))
                {
                    return "Not available";
                }
                return m_firmwareRevision;
            }
        }
        string m_optionsList = "";

        public string OptionsList
        {
            get
            {
                if ((m_optionsList == "") || (m_optionsList == null))
                {
                    return "Not available";
                }
                return m_optionsList;
            }
        }
        /// <summary>
        /// sends a query to the instrument 
        /// Note: this function DOES NOT clear the buffers
        /// </summary>
        /// <param name="query"> Message to be sent to the instrument</param>
        /// <returns>query results</returns>
        public string SendQuery(string query)
        {
            string strResult = "";
            InstrumentIOSession myIOSession = null;
            try
            {
                myIOSession = CreateSession();
                // A null session makes Connect throw, and the catch turns that into an empty
                // result; a failed Connect also leaves the result empty.
                if (myIOSession.Connect() == true)
                {
                    myIOSession.TimeoutInMs = 5000;
                    strResult = myIOSession.Query(query);
                }
            }
            catch
            {
            }
            finally
            {
                // The session is closed even after a successful query, so every call pays for a
                // new connection.
                if (myIOSession != null)
                    myIOSession.Close();
            }
            return strResult;
        }

        /// <summary>
        /// Similar to the function SendQuery but used for array responses
        /// </summary>
        /// <param name="query">Message to be sent to the instrument</param>
        /// <returns></returns>
        public string SendQueryArray(string query)
        {
            string strResult = "";
            InstrumentIOSession myIOSession = null;
            try
            {
                myIOSession = CreateSession();
                if (myIOSession.Connect() == true)
                {
                    myIOSession.TimeoutInMs = 5000;
                    strResult = myIOSession.QueryArray(query);
                }
            }
            catch (Exception e)
            {
                // Unlike SendQuery, a failure here writes the exception message to the console
                // before returning an empty string.
                System.Console.WriteLine(e.Message);
            }
            finally
            {
                if (myIOSession != null)
                    myIOSession.Close();
            }
            return strResult;
        }
        public bool TestConnection()
        {
            return UpdateProperties();
        }

        public void RefreshProperties()
        {
            // Discards the result of TestConnection; the refreshed getters carry the outcome.
            TestConnection();
        }
        /// <summary>
        /// Client calls to decide if connection was successful
        /// </summary>
        /// <returns></returns>
        private bool UpdateProperties()
        {
            // Cleared first so that a failed identification leaves every getter at "Not available"
            // instead of showing old data.
            m_modelNumber = "";
            m_manufacturer = "";
            m_serialNumber = "";
            m_firmwareRevision = "";
            m_optionsList = "";

            string id = SendQuery("*IDN?");
            bool result = ((id != null) && (id != ""));
            if (result == true)
            {
                // The reply is split on commas into manufacturer, model, serial number and
                // firmware revision, so "A, B ,C,D" gives manufacturer "A" and model "B" after
                // trimming. Extra fields are ignored. Fewer than four fields throw
                // IndexOutOfRangeException out of TestConnection, since nothing here catches it.
                string[] tokens = id.Split(new char[] { ',' });
                m_modelNumber = (tokens[1]).Trim();
                m_manufacturer = tokens[0].Trim();
                m_serialNumber = tokens[2].Trim();
                m_firmwareRevision = tokens[3].Trim();

                string query = GetOptionsQuery();

                if (query != "")
                {
                    // The raw reply is stored as the options list, and an empty reply leaves it at
                    // "Not available".
                    m_optionsList = SendQuery(GetOptionsQuery());
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the appropriate query to obtain the options list.
        /// </summary>
        /// <returns></returns>
        string GetOptionsQuery()
        {
            string command = "";

            // Models in this list are asked with DIAG:INFO:OPT?, and all others with the common
            // *OPT? query.
            if ((m_modelNumber == "E8247C") ||
              (m_modelNumber == "E8257C") ||
              (m_modelNumber == "E8267C") ||
              (m_modelNumber == "E8257D") ||
              (m_modelNumber == "E8267D") ||
              (m_modelNumber == "E4438C") ||
              (m_modelNumber == "N5182A") ||
              (m_modelNumber == "N5162A"))
            {
                command = "DIAG:INFO:OPT?";
            }
            else
            {
                command = "*OPT?";
            }
            return command;
        }
        #endregion
    }
}
