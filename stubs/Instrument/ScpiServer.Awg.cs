// Stand-in instrument, AWG part: the few commands of an arbitrary waveform generator (M8190A/M8195A kind)
// that the library sends: carrier frequency in its "integer,fraction" form, import of a stored file into a
// trace, clearing traces, and files named by a full "dir\name" path. No rebuild of any firmware.
namespace InstrumentStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    public partial class ScpiServer
    {
        private readonly Dictionary<int, KeyValuePair<string, byte[]>> traces = new Dictionary<int, KeyValuePair<string, byte[]>>();

        /// <summary>Path of the file imported into trace n (:TRACn:IQIM / :TRAC:IMP), or null when the trace is empty.</summary>
        public string TraceFile(int trace)
        {
            lock (this.sync)
            {
                KeyValuePair<string, byte[]> t;
                return this.traces.TryGetValue(trace, out t) ? t.Key : null;
            }
        }

        /// <summary>Data imported into trace n, or null.</summary>
        public byte[] TraceData(int trace)
        {
            lock (this.sync)
            {
                KeyValuePair<string, byte[]> t;
                return this.traces.TryGetValue(trace, out t) ? t.Value : null;
            }
        }

        /// <summary>Connections still open; a closed one has had all it sent run.</summary>
        public int OpenConnections
        {
            get { lock (this.sync) { return this.clients.Count; } }
        }

        // Other instrument kinds: add a call here.
        partial void HandleMore(ScpiCommandLine cmd, ref byte[] reply, ref bool handled)
        {
            this.HandleAwg(cmd, ref reply, ref handled);
            if (!handled)
            {
                this.HandleSignalGenerator(cmd, ref reply, ref handled);
            }
        }

        private void HandleAwg(ScpiCommandLine cmd, ref byte[] reply, ref bool handled)
        {
            // :CARR1:FREQ? / :CARR2:FREQ? answer "integer,fraction" (the M8195 form :CARR:FREQ? is one number).
            var carrier = Regex.Match(cmd.Header, @"^:CARR(IER)?([12]):FREQ(UENCY)?\??$", RegexOptions.IgnoreCase);
            if (carrier.Success && cmd.IsQuery)
            {
                handled = true;
                string v = this.GetValue(cmd.Header);
                if (v == null)
                {
                    reply = this.Undefined(cmd);
                    return;
                }

                if (v.IndexOf(',') < 0)
                {
                    double f = double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture);
                    double whole = Math.Round(f);
                    v = whole.ToString("R", CultureInfo.InvariantCulture) + "," + (f - whole).ToString("R", CultureInfo.InvariantCulture);
                }

                reply = Ascii(v);
                return;
            }

            // :TRACn:IQIM <segment>, "<path>", ... (M8190A) and :TRAC:IMP <segment>, "<path>", ... (M8195A).
            var import = Regex.Match(cmd.Key, @"^:TRAC([0-9]?):(IQIM|IMP)$");
            if (import.Success && !cmd.IsQuery)
            {
                handled = true;
                int trace = import.Groups[1].Value.Length == 0 ? 1 : int.Parse(import.Groups[1].Value, CultureInfo.InvariantCulture);
                string[] args = SplitArguments(cmd.Arguments);
                string path = args.Length > 1 ? Unquote(args[1]) : string.Empty;
                byte[] data = this.GetFile(ToMemoryName(path));
                if (data == null)
                {
                    this.PushError(-256, "File name not found;" + path);
                    return;
                }

                lock (this.sync)
                {
                    this.traces[trace] = new KeyValuePair<string, byte[]>(path, data);
                }

                return;
            }

            // :TRACn:DEL:ALL empties the trace.
            var clear = Regex.Match(cmd.Key, @"^:TRAC([0-9]?):DEL:ALL$");
            if (clear.Success && !cmd.IsQuery)
            {
                handled = true;
                int trace = clear.Groups[1].Value.Length == 0 ? 1 : int.Parse(clear.Groups[1].Value, CultureInfo.InvariantCulture);
                lock (this.sync)
                {
                    this.traces.Remove(trace);
                }

                return;
            }

            // :MMEM:DATA "<name>",<block>: a file larger than the free memory is not stored.
            if (cmd.Key == ":MMEM:DATA" && !cmd.IsQuery && cmd.Block != null)
            {
                long used;
                lock (this.sync)
                {
                    used = this.memory.Values.SelectMany(d => d.Values).Sum(x => (long)x.Length);
                }

                if (used + cmd.Block.Length > this.Settings.MemoryBytes)
                {
                    handled = true;
                    this.PushError(-250, "Mass storage error;memory full");
                    return;
                }
            }

            // :MMEM:DEL "<dir>\<name>": a file named by its full path.
            if ((cmd.Key == ":MMEM:DEL") && !cmd.IsQuery && cmd.Arguments.IndexOf('\\') >= 0)
            {
                handled = true;
                string path = ToMemoryName(Unquote(cmd.Arguments));
                if (this.GetFile(path) == null)
                {
                    this.PushError(-256, "File name not found");
                    return;
                }

                lock (this.sync)
                {
                    var id = this.SplitFileName(path);
                    this.memory[id.Key].Remove(id.Value);
                }
            }
        }

        /// <summary>"dir\name" → the name in the current directory when dir is it (as files sent with :MMEM:DATA "name" are kept).</summary>
        private string ToMemoryName(string path)
        {
            int sep = Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/'));
            if (sep < 0)
            {
                return path;
            }

            string dir = path.Substring(0, sep);
            string name = path.Substring(sep + 1);
            return string.Equals(dir, this.currentDirectory, StringComparison.OrdinalIgnoreCase) ? name : dir + ":" + name;
        }

        /// <summary>Splits parameters at commas outside quotes.</summary>
        private static string[] SplitArguments(string args)
        {
            var list = new List<string>();
            char quote = '\0';
            int start = 0;
            for (int i = 0; i <= args.Length; i++)
            {
                char c = i < args.Length ? args[i] : ',';
                if (c == '"' || c == '\'')
                {
                    quote = quote == '\0' ? c : (quote == c ? '\0' : quote);
                }
                else if (c == ',' && quote == '\0')
                {
                    list.Add(args.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }

            return list.ToArray();
        }
    }
}
