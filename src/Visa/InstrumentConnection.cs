/*
 * Sends SCPI text commands, binary blocks and queries to one instrument over a session built from
 * VisaResourceName, and tracks whether the instrument is online. The public senders check OnLine,
 * SimMode and batch mode, then call the m_-prefixed workers. Those workers open the session
 * lazily, add *OPC? where they wait for completion, and close the session afterward unless
 * KeepConnection is held. An IO failure closes the session, sets OnLine false and raises
 * SigGenIoErrorEvent, while a success sets OnLine true. Nothing here locks the shared session
 * field or the batch list.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Globalization;

namespace Agilent.SS.Framework.Visa
{
    public class InstrumentConnection
    {
        /// <summary>
        /// Only the array overload of SendCmdsToESG checks this flag.
        /// </summary>
        private bool m_DoSend = true;
        /// <summary>
        /// /visaResourceName
        /// //"TCPIP0::"+ip+"::inst0::INSTR";
        /// </summary>
        [XmlIgnore]
        public string VisaResourceName
        {
            get
            {
                return m_VisaResourceName;
            }
            set
            {
                // Setting a name marks the connection online and setting null marks it offline,
                // both through OnLine so listeners are notified. An empty string counts as a set
                // name.
                m_VisaResourceName = value;
                if (m_VisaResourceName != null)
                    this.OnLine = true;
                else
                    this.OnLine = false;
            }
        }

        public bool SimMode
        {
            get{return m_SimMode;}
            set { m_SimMode = value; }
        }

        private string m_VisaResourceName = "";
        private bool m_SimMode = false;

        public event EventHandler OnOnLineChagned;
        /// <summary>
        /// Backing flag for OnLine. It starts false even though the resource name starts as an
        /// empty string, because the field initializer does not go through the VisaResourceName
        /// setter.
        /// </summary>
        bool m_online;
        [XmlIgnore]
        public bool OnLine
        {
            get
            {
                // Simulation mode reports online whatever the stored flag says, and the stored
                // flag keeps changing underneath.
                if (SimMode)
                    return true;
                return m_online;
            }
            set
            {
                bool newVal = value;
                // The event fires only on an actual change, so repeated successes or failures do
                // not notify again.
                if (m_online != newVal)
                {
                    m_online = newVal;
                    if (OnOnLineChagned != null)
                        OnOnLineChagned(this, new EventArgs());
                }
            }
        }

        public void SendCmdsToESG(string[] commands)
        {
            if (OnLine == false)
                return;
            if (m_DoSend == false)
                return;
            if (SimMode == true)
                return;

            // In batch mode, commands are queued and sent later as one transfer when BatchMode is
            // switched off.
            if (m_BatchMode == true)
            {
                m_BatchCmds.AddRange(commands);
                return;
            }
            // Exceptions from the worker are swallowed, so failures surface only through OnLine
            // and SigGenIoErrorEvent.
            try
            {
                m_SendCmdsToESG(commands);
            }
            catch (Exception)
            {
            }
        }

        private bool m_BatchMode = false;
        /// <summary>
        /// Queue of pending commands. It is created fresh each time BatchMode turns on, so anything
        /// left from an earlier batch is discarded.
        /// </summary>
        private ArrayList m_BatchCmds;
        [XmlIgnore]
        public bool BatchMode
        {
            get { return m_BatchMode; }
            set
            {
                bool newVal = value;
                if (newVal != m_BatchMode)
                {
                    m_BatchMode = newVal;
                    if (m_BatchMode == true)
                    {
                        m_BatchCmds = new ArrayList();
                    }
                    else
                    {
                        // Switching off flushes the queue in one m_SendCmdsToESG call, so a single
                        // *OPC? follows all queued commands. If the connection is offline at that
                        // moment, the queued commands are not sent, and they are dropped when the
                        // next batch starts.
                        if (OnLine == true)
                        {
                            string[] cmds = (string[])m_BatchCmds.ToArray(typeof(string));
                            try
                            {
                                m_SendCmdsToESG(cmds);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        public void SendCmdsToESG_LongTO(string[] commands)
        {
            if (OnLine == false)
                return;

            if (SimMode == true)
                return;

            // Batched long-timeout commands share the ordinary queue, so on flush they run under
            // the normal 10-second timeout rather than 20 seconds.
            if (m_BatchMode == true)
            {
                m_BatchCmds.AddRange(commands);
                return;
            }
            try
            {
                m_SendCmdsToESG_LongTO(commands);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only be used for single *CMD? query
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public string SendQueryCmdToESG(string cmd)
        {
            try
            {
                // Any exception becomes an empty string. The worker itself returns an empty string
                // when no name is set or in simulation, and null after an IO error.
                return m_SendQueryCmdToESG(cmd);
            }
            catch (Exception)
            {
            }
            return "";
        }

        public bool SendQueryGetBool(string cmd)
        {
             string str = SendQueryCmdToESG(cmd);
             // Parses with the invariant culture: "1" or "+1.00E+00" gives true, and "0" gives
             // false. A null reply parses as 0, while an empty reply throws FormatException to the
             // caller.
             double d = Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);
             return d>0.0;
        }

        public double SendQueryGetDouble(string cmd)
        {
             string str = SendQueryCmdToESG(cmd);
             return Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);
        }

        public decimal SendQueryGetDecimal(string cmd)
        {
            string str = SendQueryCmdToESG(cmd);
            double d = Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);
            // The value goes through double, so the decimal carries only double precision.
            return Convert.ToDecimal(d);
        }

        public int SendQueryGetInt(string cmd)
        {
            string str = SendQueryCmdToESG(cmd);
            // ToInt32 accepts only integer text, so a reply such as "5.0" throws FormatException.
            return Convert.ToInt32(str, NumberFormatInfo.InvariantInfo);
        }

        public uint SendQueryGetUInt(string cmd)
        {
            string str = SendQueryCmdToESG(cmd);
            return Convert.ToUInt32(str, NumberFormatInfo.InvariantInfo);
        }

        bool m_KeepConnection = false;
        private InstrumentIOSession m_io;
        int m_KeepConnectionRequestCount = 0;//count how many request is made to set KeepConnection = true;
        /// <summary>
        /// NOTICE: NOT THREAD SAFE! PLEASE USE A MANAGER TO OPERATE THIS PROPERTY.
        /// </summary>
        public bool KeepConnection
        {
            get
            {
                return m_KeepConnection;
            }
            set
            {
                bool newVal = value;
                bool isFirstOrLastEffect = false;// when set to true/last false, or set to false/first true, we consider it effectful
                //and try to build connection(for true) or close connection(for false)
                if (newVal == true)
                {
                    // Example of the reference count: two true assignments raise the count to 2,
                    // and only the first turns KeepConnection on. The first false lowers it to 1
                    // with no effect; the second reaches 0, closes the session and turns the flag
                    // off. Extra false assignments clamp the count at 0.
                    if (m_KeepConnectionRequestCount == 0)
                        isFirstOrLastEffect = true;
                    m_KeepConnectionRequestCount++;
                }
                else
                {
                    m_KeepConnectionRequestCount--;
                    if (m_KeepConnectionRequestCount <= 0)
                    {
                        isFirstOrLastEffect = true;
                        m_KeepConnectionRequestCount = 0;//just make sure
                    }
                }
                // Turning the flag on opens nothing; the next send opens the session lazily, and
                // the finally blocks then leave it open.
                if (isFirstOrLastEffect && newVal != m_KeepConnection)
                {
                    if (newVal == false)
                        m_CloseIoConnection();//close first, then no need to open so connection still false;
                    m_KeepConnection = newVal;
                }
            }
        }

        private bool m_CreateIoConnection()
        {
            // The session type comes from the resource name through VisaDeviceResource and
            // InstrumentIOManager. For a name that is neither GPIB nor LAN this is null, so m_io
            // stays null and the caller's next WriteLine throws, which its catch treats as an IO
            // error.
            m_io = new VisaDeviceResource(VisaResourceName).CreateSession();
            if (m_io == null)
                return false;
            m_io.Connect();
            // Sets the default 10-second timeout. The long-timeout and block senders raise it for
            // their call and set it back afterward.
            m_io.TimeoutInMs = 10000;
            return true;
        }

        private void m_CloseIoConnection()
        {
            if (m_io != null)
            {
                m_io.Close();
                m_io = null;
            }
        }
        /// <summary>
        /// Send command to equipment. Works one by one.
        /// This procduce is header safe, and very fast.
        /// Not thread safe.
        /// </summary>
        /// <param name="cmd">scpi command string</param>
        /// <returns>true if succeed, false if failed.</returns>
        public bool SendCmdsToESG(string cmd)
        {
            // Unlike the other workers, a missing name here also forces OnLine false before
            // returning false.
            if(VisaResourceName == null)//ResourceName not specified
            {
                if(OnLine)//true
                    OnLine = false;
                return false;//Not online, don't do anything.
            }
            if (SimMode)
                return true;
            bool ioErrorFlag = false;
            try
            {
                if (m_io == null)
                    m_CreateIoConnection();
                m_io.WriteLine(cmd);
                // *OPC? makes the instrument answer only after the command has completed, so
                // ReadLine blocks until then or until the timeout.
                m_io.WriteLine("*OPC?");
                m_io.ReadLine();
            }
            catch (System.Exception)
            {
                ioErrorFlag = true;
                // The session is discarded after any failure, so the next call builds a new one.
                m_CloseIoConnection();
            }
            finally
            {
                // Runs on success and failure alike; while KeepConnection is held, the session
                // survives for the next call.
                if (KeepConnection == false)//close the connection on finish
                    m_CloseIoConnection();
            }
            if (ioErrorFlag == true)
            {
                OnIoConnectionError();
                return false;
            }
            else
            {
                if (OnLine == false)
                {
                    // A successful exchange marks the instrument online again after an earlier
                    // error.
                    OnLine = true;
                }
                return true;
            }
        }

        public bool SendCmdsToESG_ex(string cmd)
        {
            // A missing name returns false here but leaves OnLine unchanged.
            if (VisaResourceName == null)//ResourceName not specified
            {                
                return false;//Not online, don't do anything.
            }
            if (SimMode)
                return true;
            bool ioErrorFlag = false;
            try
            {
                if(m_io == null)
                    m_CreateIoConnection();
                // Writes the command without *OPC?, so the call returns once the write completes
                // and does not wait for the instrument.
                m_io.WriteLine(cmd);                
            }
            catch (System.Exception)
            {
                ioErrorFlag = true;
                m_CloseIoConnection();
            }
            finally
            {
                if (KeepConnection == false)//close the connection on finish
                    m_CloseIoConnection();
            }
            if (ioErrorFlag == true)
            {
                OnIoConnectionError();
                return false;
            }
            else
            {
                if (OnLine == false)
                {
                    OnLine = true;
                }
                return true;
            }
        }
        /// <summary>
        /// Send command lists.
        /// Not header safe, and not fast as entire-in-one/little as possible commands into one command.
        /// </summary>
        /// <param name="cmds"></param>
        public void m_SendCmdsToESG(string[] cmds)
        {
            if (VisaResourceName == null)//ResourceName not specified
            {
                return;//Not online, don't do anything.
            }
            if (SimMode)
                return;
            bool ioErrorFlag = false;
            try
            {
                if (m_io == null)
                    m_CreateIoConnection();
                // All commands go out before a single *OPC?, so the caller waits once for the
                // whole list. An empty array sends only *OPC?.
                foreach (string cmd in cmds)
                {
                    m_io.WriteLine(cmd);
                }
                m_io.WriteLine("*OPC?");
                m_io.ReadLine();
            }
            catch (System.Exception)
            {
                ioErrorFlag = true;
                m_CloseIoConnection();
            }
            finally
            {
                if (KeepConnection == false)//close the connection on finish
                    m_CloseIoConnection();
            }
            // There is no return value, so callers learn of a failure only from OnLine and
            // SigGenIoErrorEvent.
            if (ioErrorFlag == true)
            {
                OnIoConnectionError();
            }
            else
            {
                if (OnLine == false)
                {
                    OnLine = true;
                }
            }
        }

        public void m_SendCmdsToESG_LongTO(string[] cmds)
        {
            if (VisaResourceName == null)//ResourceName not specified
            {
                return;//Not online, don't do anything.
            }
            if (SimMode)
                return;
            bool ioErrorFlag = false;
            try
            {
                if (m_io == null)
                    m_CreateIoConnection();
                // Uses a 20-second timeout for the whole list and its *OPC? reply; the finally
                // block restores 10 seconds if the session still exists.
                m_io.TimeoutInMs = 20000;
                foreach (string cmd in cmds)
                {
                    m_io.WriteLine(cmd);
                }
                m_io.WriteLine("*OPC?");
                m_io.ReadLine();
            }
            catch (System.Exception)
            {
                ioErrorFlag = true;
                m_CloseIoConnection();
            }
            finally
            {
                if (m_io != null)
                    m_io.TimeoutInMs = 10000;
                if (KeepConnection == false)//close the connection on finish
                    m_CloseIoConnection();
            }
            if (ioErrorFlag == true)
            {
                OnIoConnectionError();
            }
            else
            {
                if (OnLine == false)
                {
                    OnLine = true;
                }
            }
        }
        /// <summary>
        /// IEEE Block is for geeting current state, for example.
        /// Query this seems not possble.
        /// Send should not error if connection is not kept.
        /// On send fail throws.
        /// Not thread safe.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendIEEEblock(string cmd, byte[] data)
        {
            // This sender checks neither VisaResourceName nor OnLine before opening a session.
            if (SimMode)
                return true;
            bool ioErrorFlag = false;
            // The timeout restored afterward is this fixed 10 seconds, not a value read from the
            // session.
            int oldTimeout =10000;
            try
            {
                if (m_io == null)
                {
                    m_CreateIoConnection();
                }
                m_io.TimeoutInMs = 60000;
                // The block write runs under a 60-second timeout, and *OPC? then waits for the
                // instrument to finish.
                m_io.WriteBlock(cmd, data);
                
                m_io.WriteLine("*OPC?");
                m_io.ReadLine();
            }
            catch (System.Exception)
            {
                ioErrorFlag = true;
                m_CloseIoConnection();
            }
            finally
            {
                if (m_io != null)
                    m_io.TimeoutInMs = oldTimeout;
                if (KeepConnection == false)//close the connection on finish
                    m_CloseIoConnection();
            }
            if (ioErrorFlag == true)
            {
                OnIoConnectionError();
                return false;
            }
            return true;
        }

        public string m_SendQueryCmdToESG(string command)
        {
            if (VisaResourceName == null)//ResourceName not specified
            {
                return "";//Not online, don't do anything.
            }
            if (SimMode)
                return "";
            bool ioErrorFlag = false;
            string ret = null;
            try
            {
                if(m_io == null)
                    m_CreateIoConnection();
                m_io.WriteLine(command);
                // The reply line is the return value; after an IO error ret is still null, and
                // that is what the caller receives.
                ret = m_io.ReadLine();
            }
            catch (System.Exception)
            {
                ioErrorFlag = true;
                m_CloseIoConnection();
            }
            finally
            {
                if (KeepConnection == false)//close the connection on finish
                    m_CloseIoConnection();
            }
            if (ioErrorFlag == true)
            {
                OnIoConnectionError();
            }
            else
            {
                if (OnLine == false)
                {
                    OnLine = true;
                }
            }
            return ret;
        }

        public event EventHandler SigGenIoErrorEvent;
        /// <summary>
        /// Call to throw an event notify connection error
        /// </summary>
        internal void OnIoConnectionError()
        {
            // OnLine goes false first, which raises OnOnLineChagned if the value changes, and
            // SigGenIoErrorEvent is raised after that.
            OnLine = false;
            if (SigGenIoErrorEvent != null)
            {
                EventArgs e = new EventArgs();
                SigGenIoErrorEvent(this, e);
            }
        }
    }
}
