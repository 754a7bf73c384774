// Settings of the instrument stand-in (identity, options, licences, start values and MIN/MAX limits).
namespace InstrumentStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// What the stand-in instrument reports. Given as "name = value" lines in a settings file or as
    /// "name=value" arguments:
    ///   maker, model, serial, firmware   → *IDN? ("maker,model,serial,firmware")
    ///   options                          → *OPT? and :DIAG:INFO:OPT?
    ///   licenses                         → :SYSTem:LICense:EXTernal|EXTended:LIST? (empty by default)
    ///   memory                           → bytes of instrument memory (free space in :MMEM:CAT?)
    ///   :HEADER = value                  → start value of a setting (any header form)
    ///   :HEADER MIN = value / MAX / DEF  → reply to ":HEADER? MIN" etc.
    /// Lines starting with '#' are comments.
    /// </summary>
    public sealed class InstrumentSettings
    {
        public string Maker { get; set; } = "Agilent Technologies";

        public string Model { get; set; } = "N5182B";

        public string Serial { get; set; } = "US00000001";

        public string Firmware { get; set; } = "B.01.00";

        public string Options { get; set; } = string.Empty;

        public string Licenses { get; set; } = string.Empty;

        public long MemoryBytes { get; set; } = 1000000000;

        /// <summary>Start values, keyed by header (any form).</summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        /// <summary>Replies to "HEADER? MIN|MAX|DEF", keyed by short-form header + " MIN" etc.</summary>
        public Dictionary<string, string> Limits { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        public static InstrumentSettings Load(string path)
        {
            var s = new InstrumentSettings();
            foreach (var line in File.ReadAllLines(path))
            {
                string t = line.Trim();
                if (t.Length > 0 && !t.StartsWith("#", StringComparison.Ordinal))
                {
                    s.Set(t);
                }
            }

            return s;
        }

        /// <summary>Applies one "name = value" entry.</summary>
        public void Set(string entry)
        {
            int eq = entry.IndexOf('=');
            if (eq <= 0)
            {
                throw new FormatException("Expected name=value: " + entry);
            }

            string name = entry.Substring(0, eq).Trim();
            string value = entry.Substring(eq + 1).Trim();
            switch (name.ToLowerInvariant())
            {
                case "maker": this.Maker = value; return;
                case "model": this.Model = value; return;
                case "serial": this.Serial = value; return;
                case "firmware": this.Firmware = value; return;
                case "options": this.Options = value; return;
                case "licenses": this.Licenses = value; return;
                case "memory": this.MemoryBytes = long.Parse(value, CultureInfo.InvariantCulture); return;
            }

            if (!name.StartsWith(":", StringComparison.Ordinal) && !name.StartsWith("*", StringComparison.Ordinal))
            {
                throw new FormatException("Unknown setting: " + name);
            }

            string[] parts = name.Split(new[] { ' ', '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                this.Limits[ScpiServer.ShortForm(parts[0]) + " " + parts[1].ToUpperInvariant().Substring(0, 3)] = value;
            }
            else
            {
                this.Values[parts[0]] = value;
            }
        }
    }
}
