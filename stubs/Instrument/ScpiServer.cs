// Stand-in for a SCPI instrument (signal generator, AWG, ...) on a raw LAN socket. It is no rebuild of any
// instrument's firmware: a plain server that does the work of a simple instrument so the library's I/O code
// can run against it (identity, options, a settings store, an error queue and an instrument memory).
namespace InstrumentStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>One command as the server received it.</summary>
    public sealed class ScpiCommandLine
    {
        /// <summary>Header as sent, e.g. ":SOURce:FREQuency" or "*IDN?".</summary>
        public string Header { get; internal set; }

        /// <summary>Header in SCPI short form without '?', e.g. ":FREQ" (see <see cref="ScpiServer.ShortForm"/>).</summary>
        public string Key { get; internal set; }

        /// <summary>Parameters after the header (a block shows as its header, e.g. "#13").</summary>
        public string Arguments { get; internal set; }

        public bool IsQuery { get; internal set; }

        /// <summary>Binary block of the command, or null.</summary>
        public byte[] Block { get; internal set; }

        /// <summary>Whole command text (block data left out).</summary>
        public string Text { get; internal set; }

        public override string ToString() { return this.Text; }
    }

    /// <summary>
    /// A SCPI server on 127.0.0.1. Messages end with '\n' ('\r', NUL and spaces around them are dropped);
    /// IEEE 488.2 definite-length blocks (#&lt;d&gt;&lt;len&gt;&lt;bytes&gt;) are read by length, so they
    /// may hold any byte and arrive over several writes. Each query gets one reply line ending '\n'
    /// (several queries of one message are joined with ';'); a block reply is #&lt;d&gt;&lt;len&gt;&lt;bytes&gt;\n.
    /// A query it cannot answer puts an error in the queue and gets an empty line.
    /// </summary>
    public partial class ScpiServer : IDisposable
    {
        /// <summary>Models that answer a bare :MEM:CAT? in the PXIe form.</summary>
        private static readonly string[] PxieModels = { "M9381A", "M9383A", "M9383B" };
        private readonly object sync = new object();
        private readonly List<string> received = new List<string>();
        private readonly List<string> errors = new List<string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, Dictionary<string, byte[]>> memory =
            new Dictionary<string, Dictionary<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool running;
        private string currentDirectory = "/USER";

        public ScpiServer() : this(new InstrumentSettings())
        {
        }

        public ScpiServer(InstrumentSettings settings)
        {
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.Reset();
        }

        public InstrumentSettings Settings { get; }

        /// <summary>Port the server listens on (after Start).</summary>
        public int Port { get; private set; }

        /// <summary>Address to give the library: TCPIP0::127.0.0.1::&lt;port&gt;::SOCKET.</summary>
        public string VisaAddress
        {
            get { return "TCPIP0::127.0.0.1::" + this.Port.ToString(CultureInfo.InvariantCulture) + "::SOCKET"; }
        }

        /// <summary>Number of connections accepted so far.</summary>
        public int ConnectionCount { get; private set; }

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port) and returns the port.</summary>
        public int Start(int port = 0)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            this.running = true;
            this.acceptThread = new Thread(this.AcceptLoop) { IsBackground = true, Name = "ScpiServer:" + this.Port };
            this.acceptThread.Start();
            return this.Port;
        }

        public void Stop()
        {
            this.running = false;
            if (this.listener != null)
            {
                this.listener.Stop();
            }

            lock (this.sync)
            {
                foreach (var c in this.clients)
                {
                    c.Close();
                }

                this.clients.Clear();
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>Commands received so far, in order (text without block data).</summary>
        public IList<string> Received
        {
            get { lock (this.sync) { return this.received.ToList(); } }
        }

        public void ClearReceived()
        {
            lock (this.sync) { this.received.Clear(); }
        }

        /// <summary>Errors still in the queue, oldest first.</summary>
        public IList<string> Errors
        {
            get { lock (this.sync) { return this.errors.ToList(); } }
        }

        /// <summary>Adds an error to the queue, e.g. (-222, "Data out of range").</summary>
        public void PushError(int code, string message)
        {
            lock (this.sync)
            {
                if (this.errors.Count >= 30)
                {
                    this.errors[this.errors.Count - 1] = "-350,\"Queue overflow\"";
                    return;
                }

                this.errors.Add(code.ToString(CultureInfo.InvariantCulture) + ",\"" + message + "\"");
            }
        }

        /// <summary>Value kept for a header (any form), or null.</summary>
        public string GetValue(string header)
        {
            lock (this.sync)
            {
                string v;
                return this.values.TryGetValue(ShortForm(header), out v) ? v : null;
            }
        }

        public void SetValue(string header, string value)
        {
            lock (this.sync) { this.values[ShortForm(header)] = value; }
        }

        /// <summary>File in instrument memory, e.g. "WFM1:NAME" (a plain name is in the current directory), or null.</summary>
        public byte[] GetFile(string name)
        {
            lock (this.sync)
            {
                var id = this.SplitFileName(name);
                Dictionary<string, byte[]> dir;
                byte[] data;
                return this.memory.TryGetValue(id.Key, out dir) && dir.TryGetValue(id.Value, out data) ? data : null;
            }
        }

        public void PutFile(string name, byte[] data)
        {
            lock (this.sync)
            {
                var id = this.SplitFileName(name);
                Dictionary<string, byte[]> dir;
                if (!this.memory.TryGetValue(id.Key, out dir))
                {
                    dir = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                    this.memory[id.Key] = dir;
                }

                dir.Remove(id.Value); // keep the newest spelling of the name
                dir[id.Value] = data;
            }
        }

        /// <summary>
        /// SCPI short form of a header, used as the key of the settings store: each node becomes its short
        /// form (the capitals of a mixed-case node, else the first four letters, three when the fourth is a
        /// vowel), suffix 1 is dropped, and so are the optional [:SOURce] root and trailing default nodes
        /// ([:IMMediate], [:AMPLitude], [:CW], [:FIXed], [:STATe], :POWer[:LEVel]); an :ARB subsystem at the root is
        /// the [:RADio]:ARB one. ":SOURce:FREQuency:CW" → ":FREQ", ":SOUR:ARB:TRIG:TYPE" → ":RAD:ARB:TRIG:TYPE".
        /// </summary>
        public static string ShortForm(string header)
        {
            header = (header ?? string.Empty).Trim().TrimEnd('?');
            if (header.StartsWith("*", StringComparison.Ordinal))
            {
                return header.ToUpperInvariant();
            }

            var nodes = header.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Select(ShortNode).ToList();
            if (nodes.Count > 1 && nodes[0] == "SOUR")
            {
                nodes.RemoveAt(0);
            }

            if (nodes.Count > 1 && nodes[0] == "ARB")
            {
                nodes.Insert(0, "RAD");
            }

            string[] defaults = { "IMM", "AMPL", "CW", "FIX", "STAT" };
            while (nodes.Count > 1 && defaults.Contains(nodes[nodes.Count - 1]))
            {
                nodes.RemoveAt(nodes.Count - 1);
            }

            if (nodes.Count == 2 && nodes[0] == "POW" && nodes[1] == "LEV")
            {
                nodes.RemoveAt(1);
            }

            return ":" + string.Join(":", nodes);
        }

        private static string ShortNode(string node)
        {
            int k = node.Length;
            while (k > 0 && char.IsDigit(node[k - 1]))
            {
                k--;
            }

            string word = node.Substring(0, k);
            string suffix = node.Substring(k);
            if (suffix == "1")
            {
                suffix = string.Empty;
            }

            int caps = 0;
            while (caps < word.Length && !char.IsLower(word[caps]))
            {
                caps++;
            }

            string shortWord;
            if (caps > 0 && caps < word.Length && word.Skip(caps).All(char.IsLower))
            {
                shortWord = word.Substring(0, caps); // "FREQuency" → "FREQ"
            }
            else
            {
                shortWord = word.ToUpperInvariant();
                if (shortWord.Length > 4)
                {
                    shortWord = "AEIOU".IndexOf(shortWord[3]) >= 0 ? shortWord.Substring(0, 3) : shortWord.Substring(0, 4);
                }
            }

            return shortWord + suffix;
        }

        /// <summary>Back to the settings' start values (*RST); memory and the error queue stay.</summary>
        public void Reset()
        {
            lock (this.sync)
            {
                this.values.Clear();
                foreach (var kv in this.Settings.Values)
                {
                    this.values[ShortForm(kv.Key)] = kv.Value;
                }
            }
        }

        private void AcceptLoop()
        {
            while (this.running)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }

                lock (this.sync)
                {
                    this.clients.Add(client);
                    this.ConnectionCount++;
                }

                var t = new Thread(() => this.Serve(client)) { IsBackground = true };
                t.Start();
            }
        }

        /// <summary>Serves one connection until the peer closes it.</summary>
        public void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    this.Serve(new BufferedStream(stream, 65536), stream);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch (NotSupportedException) when (!this.running)
            {
                // Stop() closed the connection between two reads.
            }
            finally
            {
                lock (this.sync) { this.clients.Remove(client); }
            }
        }

        /// <summary>Reads messages from input and writes replies to output until input ends.</summary>
        public void Serve(Stream input, Stream output)
        {
            var text = new StringBuilder();
            var blocks = new List<KeyValuePair<int, byte[]>>();
            char quote = '\0';
            while (true)
            {
                int b = input.ReadByte();
                if (b < 0)
                {
                    return;
                }

                if (b == '\n')
                {
                    quote = '\0';
                    byte[] reply = this.HandleMessage(text.ToString(), blocks);
                    if (reply != null)
                    {
                        output.Write(reply, 0, reply.Length);
                        output.Flush();
                    }

                    text.Clear();
                    blocks.Clear();
                    continue;
                }

                if (b == '"' || b == '\'')
                {
                    quote = quote == '\0' ? (char)b : (quote == b ? '\0' : quote);
                }
                else if (b == '#' && quote == '\0')
                {
                    int d = input.ReadByte();
                    if (d >= '1' && d <= '9')
                    {
                        var digits = new StringBuilder();
                        for (int i = 0; i < d - '0'; i++)
                        {
                            digits.Append((char)input.ReadByte());
                        }

                        int len = int.Parse(digits.ToString(), CultureInfo.InvariantCulture);
                        var data = new byte[len];
                        int got = 0;
                        while (got < len)
                        {
                            int n = input.Read(data, got, len - got);
                            if (n <= 0)
                            {
                                return;
                            }

                            got += n;
                        }

                        blocks.Add(new KeyValuePair<int, byte[]>(text.Length, data));
                        text.Append('#').Append((char)d).Append(digits);
                        continue;
                    }

                    text.Append('#');
                    if (d < 0)
                    {
                        return;
                    }

                    b = d;
                }

                text.Append((char)b);
            }
        }

        /// <summary>Runs one message (commands separated by ';') and returns the reply bytes, or null.</summary>
        private byte[] HandleMessage(string message, List<KeyValuePair<int, byte[]>> blocks)
        {
            var replies = new List<byte[]>();
            string path = ":";
            int start = 0;
            char quote = '\0';
            for (int i = 0; i <= message.Length; i++)
            {
                char c = i < message.Length ? message[i] : ';';
                if (c == '"' || c == '\'')
                {
                    quote = quote == '\0' ? c : (quote == c ? '\0' : quote);
                }

                if (c != ';' || quote != '\0')
                {
                    continue;
                }

                byte[] block = blocks.Where(x => x.Key >= start && x.Key < i).Select(x => x.Value).FirstOrDefault();
                string text = message.Substring(start, i - start).Replace("\0", string.Empty).Trim(' ', '\r', '\t');
                start = i + 1;
                if (text.Length == 0)
                {
                    continue;
                }

                var cmd = this.Parse(text, block, ref path);
                byte[] reply = this.Handle(cmd);
                if (reply != null)
                {
                    replies.Add(reply);
                }
            }

            if (replies.Count == 0)
            {
                return null;
            }

            var all = new List<byte>();
            for (int r = 0; r < replies.Count; r++)
            {
                if (r > 0)
                {
                    all.Add((byte)';');
                }

                all.AddRange(replies[r]);
            }

            all.Add((byte)'\n');
            return all.ToArray();
        }

        private ScpiCommandLine Parse(string text, byte[] block, ref string path)
        {
            int sp = 0;
            while (sp < text.Length && !char.IsWhiteSpace(text[sp]))
            {
                sp++;
            }

            string header = text.Substring(0, sp);
            string args = text.Substring(sp).Trim();
            string full = header;
            if (!header.StartsWith(":", StringComparison.Ordinal) && !header.StartsWith("*", StringComparison.Ordinal))
            {
                full = path + header; // relative header of a compound message
            }

            if (!header.StartsWith("*", StringComparison.Ordinal))
            {
                path = full.Substring(0, full.LastIndexOf(':') + 1);
            }

            lock (this.sync)
            {
                this.received.Add(text);
            }

            return new ScpiCommandLine
            {
                Header = full,
                Key = ShortForm(full),
                Arguments = args,
                IsQuery = header.EndsWith("?", StringComparison.Ordinal),
                Block = block,
                Text = text,
            };
        }

        /// <summary>Hook for commands of other instrument kinds: set handled and reply (null = no reply).</summary>
        partial void HandleMore(ScpiCommandLine cmd, ref byte[] reply, ref bool handled);

        private byte[] Handle(ScpiCommandLine cmd)
        {
            byte[] extra = null;
            bool handled = false;
            this.HandleMore(cmd, ref extra, ref handled);
            if (handled)
            {
                return extra;
            }

            var s = this.Settings;
            switch (cmd.Key)
            {
                case "*IDN":
                    return cmd.IsQuery ? Ascii(s.Maker + "," + s.Model + "," + s.Serial + "," + s.Firmware) : this.Undefined(cmd);
                case "*OPT":
                case ":DIAG:INFO:OPT":
                    return cmd.IsQuery ? Ascii(s.Options) : this.Undefined(cmd);
                case ":SYST:LIC:EXT:LIST":
                    // Licences are only those the settings give; the stand-in makes none.
                    return cmd.IsQuery ? Ascii("\"" + s.Licenses + "\"") : this.Undefined(cmd);
                case "*OPC":
                    return cmd.IsQuery ? Ascii("1") : null;
                case "*RST":
                    this.Reset();
                    return null;
                case "*CLS":
                    lock (this.sync) { this.errors.Clear(); }
                    return null;
                case "*TRG":
                case "*WAI":
                case "*ESE":
                case "*SRE":
                    return null;
                case ":SYST:ERR":
                case ":SYST:ERR:NEXT":
                    return this.PopError();
                case ":MEM:DATA":
                case ":MMEM:DATA":
                    return this.Data(cmd);
                case ":MEM:DATA:BIT":
                    return this.Data(cmd); // 'name',<bit count>,<block>: the packed bits are stored
                case ":MEM:FREE":
                    return cmd.IsQuery ? Ascii(this.FreeBytes().ToString(CultureInfo.InvariantCulture)) : this.Undefined(cmd);
                case ":MEM:CAT":
                    if (cmd.IsQuery && cmd.Arguments.Length == 0 && PxieModels.Contains(s.Model))
                    {
                        return this.PxieCatalog();
                    }

                    return cmd.IsQuery ? this.Catalog(Unquote(cmd.Arguments)) : this.Undefined(cmd);
                case ":MMEM:CAT":
                    return cmd.IsQuery ? this.Catalog(Unquote(cmd.Arguments)) : this.Undefined(cmd);
                case ":MEM:DEL":
                case ":MMEM:DEL":
                    return this.Delete(cmd);
                case ":MMEM:CDIR":
                    if (cmd.IsQuery)
                    {
                        return Ascii("\"" + this.currentDirectory + "\"");
                    }

                    this.currentDirectory = Unquote(cmd.Arguments);
                    return null;
            }

            if (cmd.Key.StartsWith("*", StringComparison.Ordinal))
            {
                return this.Undefined(cmd);
            }

            return this.Store(cmd);
        }

        private byte[] Store(ScpiCommandLine cmd)
        {
            lock (this.sync)
            {
                if (!cmd.IsQuery)
                {
                    if (cmd.Arguments.Length > 0)
                    {
                        string v = cmd.Arguments;
                        if (v.Equals("ON", StringComparison.OrdinalIgnoreCase))
                        {
                            v = "1";
                        }
                        else if (v.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                        {
                            v = "0";
                        }

                        this.values[cmd.Key] = v;
                    }

                    return null; // a header without parameters is an event (e.g. :INIT): logged only
                }

                string arg = cmd.Arguments.ToUpperInvariant();
                if (arg.StartsWith("MIN", StringComparison.Ordinal) || arg.StartsWith("MAX", StringComparison.Ordinal)
                    || arg.StartsWith("DEF", StringComparison.Ordinal))
                {
                    string limit;
                    if (this.Settings.Limits.TryGetValue(cmd.Key + " " + arg.Substring(0, 3), out limit))
                    {
                        return Ascii(limit);
                    }

                    this.PushError(-224, "Illegal parameter value");
                    return Ascii(string.Empty);
                }

                string value;
                if (this.values.TryGetValue(cmd.Key, out value))
                {
                    return Ascii(value);
                }
            }

            return this.Undefined(cmd);
        }

        private byte[] Undefined(ScpiCommandLine cmd)
        {
            this.PushError(-113, "Undefined header;" + cmd.Header);
            return cmd.IsQuery ? Ascii(string.Empty) : null;
        }

        private byte[] PopError()
        {
            lock (this.sync)
            {
                if (this.errors.Count == 0)
                {
                    return Ascii("+0,\"No error\"");
                }

                string e = this.errors[0];
                this.errors.RemoveAt(0);
                return Ascii(e);
            }
        }

        private byte[] Data(ScpiCommandLine cmd)
        {
            if (cmd.IsQuery)
            {
                byte[] data = this.GetFile(Unquote(cmd.Arguments));
                if (data == null)
                {
                    this.PushError(-256, "File name not found");
                    return Ascii(string.Empty);
                }

                return BlockReply(data);
            }

            int comma = cmd.Arguments.IndexOf(',');
            if (cmd.Block == null || comma < 0)
            {
                this.PushError(-109, "Missing parameter");
                return null;
            }

            this.PutFile(Unquote(cmd.Arguments.Substring(0, comma)), cmd.Block);
            return null;
        }

        private long FreeBytes()
        {
            lock (this.sync)
            {
                return Math.Max(0, this.Settings.MemoryBytes - this.memory.Values.SelectMany(d => d.Values).Sum(x => (long)x.Length));
            }
        }

        private byte[] Delete(ScpiCommandLine cmd)
        {
            var id = this.SplitFileName(Unquote(cmd.Arguments));
            lock (this.sync)
            {
                Dictionary<string, byte[]> dir;
                if (this.memory.TryGetValue(id.Key, out dir) && dir.Remove(id.Value))
                {
                    return null;
                }
            }

            this.PushError(-256, "File name not found");
            return null;
        }

        /// <summary>used,free,"NAME,TYPE,SIZE",... of one memory area (a msus such as WFM1, or a directory).</summary>
        private byte[] Catalog(string msus)
        {
            msus = msus.TrimEnd(':');
            if (msus.Length == 0)
            {
                msus = this.currentDirectory;
            }

            lock (this.sync)
            {
                long usedAll = this.memory.Values.SelectMany(d => d.Values).Sum(x => (long)x.Length);
                long free = Math.Max(0, this.Settings.MemoryBytes - usedAll);
                var sb = new StringBuilder();
                long used = 0;
                Dictionary<string, byte[]> dir;
                if (this.memory.TryGetValue(msus, out dir))
                {
                    string type = msus.IndexOf('/') >= 0 ? "BIN" : msus.ToUpperInvariant();
                    foreach (var kv in dir)
                    {
                        used += kv.Value.Length;
                        sb.Append(",\"").Append(kv.Key).Append(',').Append(type).Append(',')
                          .Append(kv.Value.Length.ToString(CultureInfo.InvariantCulture)).Append('"');
                    }
                }

                return Ascii(used.ToString(CultureInfo.InvariantCulture) + "," + free.ToString(CultureInfo.InvariantCulture) + sb);
            }
        }

        /// <summary>
        /// A bare :MEM:CAT? of a PXIe module: text lines, the second "Memory Available: N Meg", where N Meg are
        /// N * 10^6 / 8 bytes. A raw socket reader gets only the first line, so it carries the figure too.
        /// </summary>
        private byte[] PxieCatalog()
        {
            lock (this.sync)
            {
                string meg = (this.FreeBytes() * 8 / 1e6).ToString("0.######", CultureInfo.InvariantCulture) + " Meg";
                int files = this.memory.Values.Sum(d => d.Count);
                return Ascii(files.ToString(CultureInfo.InvariantCulture) + " files, " + meg + " free\r\nMemory Available: " + meg);
            }
        }

        /// <summary>"WFM1:NAME" → (WFM1, NAME); a plain name is in the current directory.</summary>
        private KeyValuePair<string, string> SplitFileName(string name)
        {
            name = Unquote(name ?? string.Empty);
            int colon = name.IndexOf(':');
            if (colon > 0 && name.IndexOf('/') < 0)
            {
                return new KeyValuePair<string, string>(name.Substring(0, colon).ToUpperInvariant(), name.Substring(colon + 1));
            }

            return new KeyValuePair<string, string>(this.currentDirectory, name);
        }

        public static string Unquote(string s)
        {
            s = (s ?? string.Empty).Trim();
            if (s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0])
            {
                s = s.Substring(1, s.Length - 2);
            }

            return s;
        }

        public static byte[] Ascii(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        /// <summary>#&lt;d&gt;&lt;len&gt;&lt;bytes&gt; (the '\n' is added after the message).</summary>
        public static byte[] BlockReply(byte[] data)
        {
            string len = data.Length.ToString(CultureInfo.InvariantCulture);
            var head = Ascii("#" + len.Length.ToString(CultureInfo.InvariantCulture) + len);
            var all = new byte[head.Length + data.Length];
            Buffer.BlockCopy(head, 0, all, 0, head.Length);
            Buffer.BlockCopy(data, 0, all, head.Length, data.Length);
            return all;
        }
    }
}
