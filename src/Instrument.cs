namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    using Agilent.SS.Framework.DynamicProxy;
    using Agilent.SS.Framework.Visa;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Base class for all instrument object.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [ClassExclude]
    public class Instrument : Settings, IDisposable
    {
        private InstrumentIOSession session;
        private string address = string.Empty;

        private int timeOutInMS = 20000;
        private HardwareResource hardwareResource = new HardwareResource();

        /// <summary>
        /// Gets instrument address.
        /// </summary>
        [Browsable(false)]
        public virtual string Address
        {
            get { return this.address; }
        }

        /// <summary>
        /// Gets or sets time out in milli-seconds for SCPI command.
        /// </summary>
        [Browsable(false)]
        public virtual int TimeOutInMS
        {
            get
            {
                return this.timeOutInMS;
            }

            set
            {
                if (value >= -1)
                {
                    this.timeOutInMS = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets hardware resource.
        /// </summary>
        [Expandable(false)]
        [Browsable(false)]
        public virtual HardwareResource HardwareResource
        {
            get
            {
                return this.hardwareResource;
            }

            set
            {
                this.hardwareResource = value;
            }
        }

        /// <summary>
        /// Gets or sets value to indicate if connection fail should throw exception.
        /// </summary>
        [Browsable(false)]
        public virtual bool CanThrowException { get; set; }

        /// <summary>
        /// Gets or sets value to indicate if the instrument will be closed after each remote operation.
        /// </summary>
        [Browsable(false)]
        public virtual bool AutoClose { get; set; }

        /// <summary>
        /// Create Instrument class instance using empty address.
        /// </summary>
        public Instrument() :
            this(string.Empty)
        {
        }

        /// <summary>
        /// Instrument class constructor using 
        /// the default (LAN) interface session 
        /// at the specified TCPIP address.
        /// </summary>
        /// <param name="address">Instrument address.</param>
        public Instrument(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            this.CreateSession(address);
            this.CanThrowException = true;
        }

        /// <summary>
        /// Instrument class constructor.
        /// </summary>
        /// <param name="resource">An instance of HardwareResource.</param>
        public Instrument(HardwareResource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            this.CreateSession(resource);
            this.CanThrowException = true;
        }

        /// <summary>
        /// Instrument class constructor using 
        /// the GPIB interface session at the 
        /// specified GPIB address.
        /// </summary>
        /// <param name="gpibBoardNumber">GPIB board number.</param>
        /// <param name="gpibAddress">GPIB address.</param>
        public Instrument(int gpibBoardNumber, int gpibAddress)
        {
            string address;
            address = "GPIB" + gpibBoardNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "::" + gpibAddress.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "::INSTR";

            this.CreateSession(address);
            this.CanThrowException = true;
        }

        /// <summary>
        /// Instrument class constructor.
        /// </summary>
        /// <param name="session">The instrument session.</param>
        public Instrument(InstrumentIOSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            this.session = session;
            this.CanThrowException = true;
        }

        /// <summary>
        /// Create instrument session by instrument address.
        /// </summary>
        /// <param name="instrumentAddress">Instrument address.</param>
        public virtual void CreateSession(string instrumentAddress)
        {
            if (instrumentAddress == null)
            {
                throw new ArgumentNullException("instrumentAddress");
            }

            this.address = instrumentAddress;

            if (instrumentAddress.Length == 0)
            {
                if (this.session != null && this.session.IsConnected)
                {
                    this.session.Close();
                }

                this.session = null;
            }
            else
            {
                this.session = VisaServices.CreateSession(
                                                   MakeVisaResourceName(instrumentAddress));
            }
        }

        /// <summary>
        /// Create instrument session by hardware resource.
        /// </summary>
        /// <param name="resource">An instance of HardwareResource.</param>
        public virtual void CreateSession(HardwareResource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            this.HardwareResource = resource;
            this.CreateSession(resource.Address);
        }

        /// <summary>
        /// Get instrument session object.
        /// </summary>
        /// <returns>instrument session object.</returns>
        public virtual InstrumentIOSession CurrentSession()
        {
            return this.session;
        }

        /// <summary>
        /// Checking if instrument is connected.
        /// </summary>
        /// <param name="name">Name of calling method.</param>
        /// <returns>Retrun true if instrument is connected.</returns>
        protected virtual bool CheckConnection(string name)
        {
            bool isConnected = false;
            if (this.session != null)
            {
                // Connect is called before every operation, which reopens a session closed by
                // AutoClose or Close.
                isConnected = this.session.Connect();
            }

            // With CanThrowException false, a missing or failed connection is silent and callers
            // simply skip the I/O.
            if (!isConnected && this.CanThrowException)
            {
                throw new InstrumentConnectionException("The instrument is not connected for SCPI " + name);
            }

            return isConnected;
        }

        /// <summary>
        /// Read all errors in the instrument's error queue.
        /// </summary>
        /// <returns>Errors explantion.</returns>
        public virtual string CheckErrorQueue()
        {
            string errorExplain;
            string errorCode = this.Query(":SYST:ERR?");
            // An error queue answers "+0,..." or "0,..." when it is empty, so both prefixes mean
            // no error; an empty result string is returned in that case.
            if (errorCode.StartsWith("+0,", StringComparison.Ordinal)
               || errorCode.StartsWith("0,", StringComparison.Ordinal))
            {
                errorExplain = string.Empty;
            }
            else
            {
                // The first error is kept so the result starts with it; later entries are joined
                // with single spaces.
                var errorMessages = new System.Text.StringBuilder(errorCode);
                int i = 0;
                // At most 20 more entries are read, so a queue that never drains cannot loop
                // forever.
                for (i = 0; i < 20; i++)
                {
                    errorCode = this.Query(":SYST:ERR?");
                    if (errorCode.StartsWith("+0,", StringComparison.Ordinal)
                       || errorCode.StartsWith("0,", StringComparison.Ordinal))
                    {
                        break;
                    }

                    errorMessages.Append(" ");
                    errorMessages.Append(errorCode);
                }

                // Once ten or more further entries were read, *CLS clears whatever remains; with
                // eight more read, i ends at 8 and the queue is left as it is.
                if (i >= 10)
                {
                    this.Send("*CLS");
                }

                errorExplain = errorMessages.ToString();
            }

            return errorExplain;
        }

        /// <summary>
        /// Send SCPI command to in instrument.
        /// </summary>
        /// <param name="command">A command to be sent.</param>
        public virtual void Send(string command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            bool connected = this.CheckConnection(command);
            if (connected)
            {
                // Optional SCPI keywords written in brackets, such as ":SOUR[:FREQ] 1e9", are sent
                // as ":SOUR:FREQ 1e9"; only the header is changed.
                command = RemoveBrackets(command);
                try
                {
                    this.session.TimeoutInMs = this.TimeOutInMS;
                    this.session.WriteLine(command);
                    // Send is also used for queries; the reply to a header ending in '?' is read
                    // and discarded so it does not stay in the output buffer and answer the next
                    // query.
                    string[] split = command.Trim().Split(' ');
                    if (split[0].EndsWith("?", StringComparison.Ordinal))
                    {
                        this.session.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    // With CanThrowException false, I/O errors are swallowed and the command
                    // counts as sent.
                    if (this.CanThrowException)
                        throw new InstrumentConnectionException(ex.Message + "(" + command + ")", ex);
                }
                finally
                {
                    // This runs after a failure too, so AutoClose releases the session on every
                    // path.
                    if (this.AutoClose) this.Close();
                }
            }
        }

        /// <summary>
        /// Remove brackets in command if any.
        /// </summary>
        /// <param name="command">command string.</param>
        /// <returns>command string removed brackets.</returns>
        private static string RemoveBrackets(string command)
        {
            // Remove brackets.
            int left = command.IndexOf('[');
            if (left >= 0)
            {
                int space = command.IndexOf(' ');
                // Brackets are removed only when the first '[' is in the header, that is before
                // the first space or with no space at all; brackets in parameters are left alone.
                if (left < space || space < 0)
                {
                    // The capacity is only a size hint; at least one character is removed when
                    // this branch runs.
                    StringBuilder cleanCommand = new StringBuilder(command.Length - 1);
                    int sp = space < 0 ? command.Length : space;
                    for (int i = 0; i < command.Length; i++)
                    {
                        if (i < sp)
                        {
                            if (command[i] != '[' && command[i] != ']')
                            {
                                cleanCommand.Append(command[i]);
                            }
                        }
                        else
                        {
                            cleanCommand.Append(command[i]);
                        }
                    }

                    command = cleanCommand.ToString();
                }
            }

            return command;
        }

        /// <summary>
        /// Send SCPI query to in instrument, and return query result.
        /// </summary>
        /// <param name="command">A command to be sent. (e.g. "*IDN?")</param>
        /// <returns>Query result.</returns>
        public virtual string Query(string command)
        {
            string response = string.Empty;
            // Uses the instance timeout; the two-argument overload takes a per-call timeout.
            response = this.Query(command, this.TimeOutInMS);
            return response;
        }

        /// <summary>
        /// Send SCPI query to in instrument, and return query result.
        /// </summary>
        /// <param name="command">A command to be sent. (e.g. "*IDN?")</param>
        /// <param name="timeout">IO timeout.</param>
        /// <returns>Query result.</returns>
        public virtual string Query(string command, int timeout)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // -1 is the lowest timeout accepted here and in the TimeOutInMS setter, whose values
            // below -1 are ignored rather than rejected.
            if (timeout < -1)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            string response = string.Empty;
            bool connected = this.CheckConnection(command);
            if (connected)
            {
                command = RemoveBrackets(command);
                try
                {
                    this.session.TimeoutInMs = timeout;
                    this.session.WriteLine(command);
                    string rtn = this.session.ReadLine();
                    // Only '\n' is stripped; a response that fails under CanThrowException false
                    // comes back as an empty string.
                    response = RemoveTrailingLineFeed(rtn);
                }
                catch (Exception ex)
                {
                    if (this.CanThrowException)
                        throw new InstrumentConnectionException(ex.Message + "(" + command + ")", ex);
                }
                finally
                {
                    if (this.AutoClose) this.Close();
                }
            }

            return response;
        }

        /// <summary>
        /// Write a IEEE block to instrument.
        /// </summary>
        /// <param name="cmd">SCPI command, not include block data.</param>
        /// <param name="data">Block data.</param>
        public virtual void SendBlock(string cmd, byte[] data)
        {
            if (cmd == null)
            {
                throw new ArgumentNullException("cmd");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The command must end in a separator before the block is added: a space after a bare
            // header, or a comma after existing parameters, e.g. ":MMEM:DATA \"WFM1:A\"" becomes
            // ":MMEM:DATA \"WFM1:A\",".
            string tmp = cmd.Trim();
            if (tmp.Contains(" "))
            {
                // This keeps the untrimmed cmd when tmp already ends in a comma, so any trailing
                // whitespace stays.
                cmd = tmp.EndsWith(",", StringComparison.Ordinal) ? cmd : tmp + ",";
            }
            else
            {
                cmd = tmp + " ";
            }

            if (this.CheckConnection(cmd))
            {
                try
                {
                    this.session.TimeoutInMs = this.TimeOutInMS;
                    // GPIB sessions and blocks up to 2 MiB (2,097,152 bytes) go out in one write;
                    // only larger blocks on other interfaces are split.
                    if (this.session is GpibIOSession || data.Length <= 2 * 1024 * 1024)
                    {
                        this.session.WriteBlock(cmd, data);
                    }
                    else
                    {
                        byte[] block = new byte[4096];
                        int k = 0;
                        // Data in this branch is always over 2 MiB, so this single-write case
                        // cannot be reached from here.
                        if (data.Length <= block.Length)
                        {
                            this.session.WriteBlock(cmd, data);
                            k += data.Length;
                        }
                        else
                        {
                            Buffer.BlockCopy(data, k, block, 0, block.Length);
                            // The full data length is given at the start so one block header can
                            // cover every chunk that follows.
                            this.session.WriteManyBlocksStart(cmd, block, data.Length);
                            k += block.Length;
                            // Whole 4096-byte chunks are sent; e.g. 2,100,000 bytes give 512 full
                            // chunks (2,097,152) and then a 2,848-byte tail.
                            while (k + block.Length <= data.Length)
                            {
                                Buffer.BlockCopy(data, k, block, 0, block.Length);
                                this.session.WriteManyBlocks(block);
                                k += block.Length;
                            }

                            int restLen = data.Length - k;
                            if (restLen > 0)
                            {
                                // A right-sized buffer is made for the tail so no stale bytes from
                                // the previous chunk are sent.
                                block = new byte[restLen];
                                Buffer.BlockCopy(data, k, block, 0, block.Length);
                                this.session.WriteManyBlocks(block);
                                k += block.Length;
                            }

                            this.session.WriteManyBlocksEnd();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (this.CanThrowException)
                        throw new InstrumentConnectionException(ex.Message + "(" + cmd + ")", ex);
                }
                finally
                {
                    if (this.AutoClose) this.Close();
                }
            }
        }

        /// <summary>
        /// Send SCPI query to in instrument, and return a IEEE block.
        /// </summary>
        /// <param name="cmd">A SCPI command for query.</param>
        /// <returns>IEEE block.</returns>
        public virtual byte[] QueryBlock(string cmd)
        {
            if (cmd == null)
            {
                throw new ArgumentNullException("cmd");
            }

            // Stays null when not connected or when an error is swallowed, so callers must handle
            // a null result.
            byte[] rd = null;

            if (this.CheckConnection(cmd))
            {
                try
                {
                    this.session.TimeoutInMs = this.TimeOutInMS;
                    this.session.ReadIEEEBlock(cmd, out rd);
                }
                catch (Exception ex)
                {
                    if (this.CanThrowException)
                        throw new InstrumentConnectionException(ex.Message + "(" + cmd + ")", ex);
                }
                finally
                {
                    if (this.AutoClose) this.Close();
                }
            }

            return rd;
        }

        /// <summary>
        /// This method send a query containing : BINary, ASCii, HEXadecimal or OCTal, and return array string.
        /// </summary>
        /// <param name="query">A SCPI query.</param>
        /// <returns>array string.</returns>
        public virtual string QueryArray(string query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            string response = string.Empty;

            if (this.CheckConnection(query))
            {
                try
                {
                    this.session.TimeoutInMs = this.TimeOutInMS;
                    string rd = this.session.QueryArray(query);
                    response = RemoveTrailingLineFeed(rd);
                }
                catch (Exception ex)
                {
                    if (this.CanThrowException)
                        throw new InstrumentConnectionException(ex.Message + "(" + query + ")", ex);
                }
                finally
                {
                    if (this.AutoClose) this.Close();
                }
            }

            return response;
        }

        /// <summary>
        /// Send a number.
        /// </summary>
        /// <remarks>You can use Function.ToStringInvariant(object, formatString) instead.</remarks>
        /// <param name="command">SCPI Command.</param>
        /// <param name="value">A number.</param>
        public virtual void SendNumber(string command, double value)
        {
            // Invariant formatting always writes '.' as the decimal separator whatever the host
            // culture, e.g. 1.5e9 becomes "1500000000".
            Send(command + " " + value.ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Query a number.
        /// </summary>
        /// <param name="query">SCPI query.</param>
        /// <returns>A number.</returns>
        public virtual double QueryNumber(string query)
        {
            // An empty response, or a parse failure with CanThrowException false, yields 0.0,
            // which cannot be told apart from a real zero.
            double number = 0.0;
            string response = this.Query(query);
            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    // Exponent and sign are allowed because SCPI numeric replies such as
                    // "+1.000000000E+09" use them.
                    number = double.Parse(
                        response,
                        System.Globalization.NumberStyles.AllowLeadingWhite
                                    | System.Globalization.NumberStyles.AllowTrailingWhite
                                    | System.Globalization.NumberStyles.AllowLeadingSign
                                    | System.Globalization.NumberStyles.AllowDecimalPoint
                                    | System.Globalization.NumberStyles.AllowThousands
                                    | System.Globalization.NumberStyles.AllowExponent,
                        NumberFormatInfo.InvariantInfo);
                }
                catch (Exception ex)
                {
                    if (this.CanThrowException)
                        throw new InstrumentConnectionException(ex.Message, ex);
                }
            }

            return number;
        }

        /// <summary>
        /// Get instrument error description.
        /// </summary>
        /// <returns>Return instrument error description.</returns>
        public virtual string GetErrors()
        {
            return this.Query(":SYST:ERR?");
        }

        /// <summary>
        /// Get instrument model.
        /// </summary>
        /// <remarks>To improve query performance, you'd better not call the method.</remarks>
        /// <returns>Instrument model.</returns>
        public virtual string GetModel()
        {
            string idn = this.Query("*IDN?");
            if (null != idn && idn.Length > 0)
            {
                // *IDN? replies are "maker,model,serial,firmware", so index 1 is the model; a
                // reply with fewer fields throws IndexOutOfRangeException.
                string model = idn.Split(',')[1].Trim();
                return model;
            }

            return string.Empty;
        }

        /// <summary>
        /// Get instrument serial number.
        /// </summary>
        /// <remarks>To improve query performance, you'd better not call the method.</remarks>
        /// <returns>Instrument serial number.</returns>
        public virtual string GetSerialNumber()
        {
            string idn = this.Query("*IDN?");
            if (null != idn && idn.Length > 0)
            {
                // Index 2 of the *IDN? fields is the serial number.
                string serialNumber = idn.Split(',')[2].Trim();
                return serialNumber;
            }

            return string.Empty;
        }

        /// <summary>
        /// Get instrument firmware revision.
        /// </summary>
        /// <remarks>To improve query performance, you'd better not call the method.</remarks>
        /// <returns>Instrument firmware revision.</returns>
        public virtual string GetFirmwareRevision()
        {
            string idn = this.Query("*IDN?");
            if (!string.IsNullOrEmpty(idn))
            {
                // Index 3 of the *IDN? fields is the firmware revision.
                string fwRevision = idn.Split(',')[3].Trim();
                return fwRevision;
            }

            return string.Empty;
        }

        /// <summary>
        /// Get current instrument options.
        /// </summary>
        /// <returns>instrument options.</returns>
        public virtual string GetOptions()
        {
            string modelNumber = this.GetModel();
            // Models listed by IsSourceOptionSupported report options through :DIAG:INFO:OPT?; all
            // others use the standard *OPT?.
            if (IsSourceOptionSupported(modelNumber))
            {
                return this.Query(":DIAG:INFO:OPT?");
            }

            return this.Query("*OPT?");
        }

        /// <summary>
        /// Get current instrument external options.
        /// The format of the string is "N6200A,FP6,FP7"
        /// </summary>
        /// <returns>instrument options.</returns>
        public virtual string GetExternalOptions()
        {
            string external = "";
            string modelNumber = this.GetModel();
            // Models are matched by prefix here, with the "N5106" family added to the
            // source-option models.
            if (IsSourceOptionSupported(modelNumber) || modelNumber.StartsWith("N5106", StringComparison.Ordinal))
            {
                external = this.Query(":SYSTem:LICense:EXTernal:LIST?").Trim('"').Replace(" ", "");
            }
            else if (modelNumber.StartsWith("M8190", StringComparison.Ordinal) || modelNumber.StartsWith("M8195", StringComparison.Ordinal))
            {
                // These models answer on the EXTended licence list rather than EXTernal.
                external = this.Query(":SYSTem:LICense:EXTended:LIST?").Trim('"').Replace(" ", "");
            }
            else
            {
                try
                {
                    // Models starting with "N90" or "N9310" are not queried and return an empty
                    // list; for the rest, the short 2 s timeout and the empty catch make an
                    // unsupported query give an empty list instead of failing.
                    if (!(new[] { "N90", "N9310" }.Any(x => modelNumber.StartsWith(x, StringComparison.Ordinal))))
                    {
                        external = this.Query(":SYSTem:LICense:EXTernal:LIST?", 2000).Trim('"').Replace(" ", "");
                    }
                }
                catch
                {
                }
            }

            // Licence entries look like a model plus "-Uxx", e.g. "N6200A-U03", which is 10
            // characters.
            Regex r = new Regex(@"N\d\d\d\d[A-Z]-U\d\d");
            if (r.IsMatch(external))
            {
                var list = from x in external.Split(',').Select(x => x.Trim(' ', ',')) where x.Length == 10 && r.IsMatch(x) select x;
                StringBuilder builder = new StringBuilder();
                foreach (string s in list)
                {
                    // The model is the first six characters and the count is the two digits after
                    // "-U".
                    var sub = s.Substring(0, 6);
                    var n = Function.ToInt32(s.Substring(8, 2), 0);
                    // A "-Unn" licence implies every lower level: "N6200A-U03" adds "N6200A-U01"
                    // and "N6200A-U02" when they are not already listed.
                    for (int i = 1; i < n; i++)
                    {
                        string option = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}-U{1:D2}",
                            sub,
                            i);
                        // A plain substring test against the whole list, so existing entries are
                        // not added twice.
                        if (!external.Contains(option))
                        {
                            builder.Append(",");
                            builder.Append(option);
                        }
                    }
                }

                external += builder.ToString();
            }

            return external;
        }

        /// <summary>
        /// Check if the model number is EsgPsg.
        /// </summary>
        /// <param name="modelNumber">Model number.</param>
        /// <returns>True if Unknown or E8267D.</returns>
        protected static bool IsEsgPsg(InstrumentModelNumber modelNumber)
        {
            // Unknown counts as ESG/PSG, so an unidentified model takes that path.
            return modelNumber == InstrumentModelNumber.NA
                   || modelNumber == InstrumentModelNumber.E8267D;
        }

        /// <summary>
        /// Checking if a instrument supports ":DIAG:INFO:OPT?" query.
        /// </summary>
        /// <param name="modelNumber">Instrument model number.</param>
        /// <returns>Return true if instrument supported.</returns>
        protected static bool IsSourceOptionSupported(string modelNumber)
        {
            // A null or empty model never supports the query, so GetOptions falls back to *OPT?.
            if (string.IsNullOrEmpty(modelNumber))
                return false;
            var isE6607GSeries = modelNumber.StartsWith("E6607", StringComparison.Ordinal);
            bool isSupported = modelNumber == "E4438C"
                       || modelNumber == "E8267D"
                       || modelNumber == "N5182A"
                       || modelNumber == "N5162A"
                       || modelNumber == "N5172B"
                       || modelNumber == "N5182B"
                       || isE6607GSeries;

            return isSupported;
        }

        /// <summary>
        /// Check IP/DNS address.
        /// </summary>
        /// <param name="address">DNS address.</param>
        /// <returns>Return true if the machine is pinged.</returns>
        public static bool Ping(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            return VisaServices.Ping(address);
        }

        /// <summary>
        /// Make correct VISA resource name.
        /// </summary>
        /// <param name="address">Instrument address.</param>
        /// <returns>Return valid VISA resource name string.</returns>
        public static string MakeVisaResourceName(string address)
        {
            string src;
            if (!VisaServices.IsGpibVisaResource(address)
                && !VisaServices.IsLanVisaResource(address)
                && !VisaServices.IsUsbVisaResource(address))
            {
                src = "TCPIP0::" + address.Trim() + "::INSTR";
            }
            else
            {
                src = address;
            }

            return src;
        }

        /// <summary>
        /// Remove a tailing line feed.
        /// </summary>
        /// <param name="s">Source string.</param>
        /// <returns>A string without '\n' as tailing char.</returns>
        private static string RemoveTrailingLineFeed(string s)
        {
            if (s != null && s.Length > 0)
            {
                return s.Trim('\n');
            }

            return s;
        }

        /// <summary>
        /// Find Max data.
        /// </summary>
        /// <param name="data">Data will be checked.</param>
        /// <returns>Max data.</returns>
        protected static double FindMax(Complex[] data)
        {
            double maxData = 0;
            foreach (var cplx in data)
            {
                var temp = Math.Max(Math.Abs(cplx.Real), Math.Abs(cplx.Imaginary));
                maxData = Math.Max(maxData, temp);
            }

            return maxData;
        }

        /// <summary>
        /// Initialize lifetime service.
        /// </summary>
        /// <returns>Lifetime service.</returns>
        [System.Security.Permissions.SecurityPermission(
    System.Security.Permissions.SecurityAction.LinkDemand,
    Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // Returning null gives a remoted instance an infinite lease so it is never
            // disconnected for idling.
            return null;
        }

        public virtual void Close()
        {
            if (this.session != null && this.session.IsConnected)
            {
                this.session.Close();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">indicate if the instance will be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            { 
                //remove managed resources
            }

            this.Close();
            this.session = null;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Instrument()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
