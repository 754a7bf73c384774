/*
 * Manages files in an instrument's mass memory: deleting, listing, checking that a file exists,
 * and reading waveform sizes and free memory, all through the base Send and Query calls. Catalog
 * replies from ":MMEMory:CATalog?" are split on double quotes, so the odd-indexed pieces are the
 * quoted entries, each read as "name,type,size". The dictionary form of GetCatalog backs
 * IsFileExist, and QuerySelectedFileName calls IsFileExist to confirm that the selected waveform
 * is listed. When CanThrowException is false, a failed query returns an empty string, and these
 * methods then fall back to empty or default results.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Text.RegularExpressions;

    using Agilent.SS.Framework.DynamicProxy;
    using Agilent.SS.Framework.Visa;
    using System.Linq;

    /// <summary>
    /// A Scpi Instrument class.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ScpiInstrument : Instrument
    {
        #region Construting

        /// <summary>
        /// Instrument class constructor using 
        /// the default (LAN) interface session 
        /// at the specified TCPIP address.
        /// </summary>
        /// <param name="address">Instrument address.</param>
        public ScpiInstrument(string address)
            : base(address)
        {
        }

        /// <summary>
        /// Instrument class constructor.
        /// </summary>
        /// <param name="resource">An instance of HardwareResource.</param>
        public ScpiInstrument(HardwareResource resource)
            : base(resource)
        {
        }

        /// <summary>
        /// Instrument class constructor using 
        /// the GPIB interface session at the 
        /// specified GPIB address.
        /// </summary>
        /// <param name="gpibBoardNumber">GPIB board number.</param>
        /// <param name="gpibAddress">GPIB address.</param>
        public ScpiInstrument(int gpibBoardNumber, int gpibAddress)
            : base(gpibBoardNumber, gpibAddress)
        {
        }

        /// <summary>
        /// Instrument class constructor.
        /// </summary>
        /// <param name="session">The instrument session.</param>
        public ScpiInstrument(InstrumentIOSession session)
            : base(session)
        {
        }

        #endregion

        #region Non-Security public methods

        /// <summary>
        /// Delete a waveform file.
        /// </summary>
        /// <param name="fileName">File name(included extension).</param>
        public virtual void Delete(string fileName)
        {
            if (null == fileName)
            {
                throw new ArgumentNullException("fileName");
            }

            // The delete is sent as a plain command, and "*OPC?" with a 10 second timeout then
            // waits for the instrument to report that pending operations are complete before
            // returning.
            this.Send(":MMEMory:DELete \"" + fileName + "\"");
            this.Query("*OPC?", 10000);
        }

        /// <summary>
        /// Extracts directory contents.
        /// </summary>
        /// <param name="msus">possible values are: WFM1/MEMory; USB; NETWORK.</param>
        /// <returns>Directory contents dictionary.
        /// The dictionary key is file path, and value is file size.</returns>
        public virtual IDictionary<string, long> GetCatalog(string msus)
        {
            if (null == msus)
            {
                throw new ArgumentNullException("msus");
            }

            IDictionary<string, long> dictionary = new Dictionary<string, long>();

            string response = this.Query(":MMEMory:CATalog? \"" + msus + "\"");
            if (string.IsNullOrEmpty(response))
                return dictionary;

            // Example: a reply of 0,1000,"A.BIN,WFM1,400","B,WFM1,80" splits into five pieces, and
            // indices 1 and 3 hold the two entries.
            char[] spitor = new char[] { '\"' };
            var split = response.Split(spitor);
            for (int i = 1; i < split.Length; i += 2)
            {
                spitor = new char[] { ',' };
                var tmp = split[i].Split(spitor);
                // Names are upper-cased with the invariant culture so IsFileExist can match them
                // without regard to case; Add throws if the reply lists the same upper-cased name
                // twice.
                var name = tmp[0].ToUpper(CultureInfo.InvariantCulture);
                // The size is the third comma field, so entries with fewer than three fields are
                // skipped rather than added with a guessed size.
                if (tmp.Length < 3)
                {
                    continue;
                }

                var size = Function.ToInt64(tmp[2], 0);
                dictionary.Add(name, size);
            }

            return dictionary;
        }

        /// <summary>
        /// Query selected file name, e.g. ":SOUR:RAD:ARB:WAV?" -> "NR_CosRolloff_15_20M".
        /// </summary>
        /// <returns>Selected file name.</returns>
        public virtual string QuerySelectedFileName()
        {
            string fileName = string.Empty;
            string response = this.Query(":SOUR:RAD:ARB:WAV?");
            if (string.IsNullOrEmpty(response))
                return string.Empty;

            // Captures the text after a quoted "WFM1:" or "SWFM1:" prefix up to the next quote;
            // for example "WFM1:ABC" gives ABC.
            Regex regex = new Regex(@"""(S?)WFM1:(?<name>[^""]+)", RegexOptions.IgnoreCase);
            Match matched = regex.Match(response);
            if (matched.Success)
            {
                string tmpName = matched.Groups["name"].Value;
                // The captured name is returned only if the WFM1 catalog lists it; otherwise the
                // result stays empty.
                if (this.IsFileExist(tmpName))
                    fileName = tmpName;
            }

            return fileName;
        }

        /// <summary>
        /// Query waveform points.
        /// </summary>
        /// <param name="waveformName">Waveform file name.</param>
        /// <returns>Waveform points.</returns>
        public virtual long QueryWaveformPoints(string waveformName)
        {
            string catalog = this.Query(":MMEMory:CATalog? 'WFM1'");
            if (waveformName.StartsWith("WFM1:", StringComparison.OrdinalIgnoreCase))
            {
                // Catalog entries hold bare names, so a "WFM1:" prefix is removed before matching.
                waveformName = waveformName.Substring(5, waveformName.Length - 5);
            }

            // Regex.Escape makes dots and other symbols in the name match literally; the pattern
            // matches an entry such as "NAME,WFM1,1600" and captures the size.
            Regex regex = new Regex(@"""" + Regex.Escape(waveformName) + @",WFM1,(?<number>\d+)""", RegexOptions.IgnoreCase);

            string n = regex.Match(catalog).Groups["number"].Value;
            if (string.IsNullOrEmpty(n))
            {
                // -1 means the name was not found in the catalog, including when the catalog reply
                // is empty.
                return -1;
            }

            // Shifting right by two divides the byte size by four, so 1600 gives 400.
            long bytes = Function.ToInt64(n, 0) >> 2;
            return bytes;
        }

        /// <summary>
        /// Extracts directory contents.
        /// </summary>
        /// <param name="msus">possible values are: WFM1/MEMory; USB; NETWORK.</param>
        /// <param name="filters">Filters regular expressions.</param>
        /// <returns>Directory contents list.
        /// each item in list is a file path.</returns>
        public virtual IEnumerable<string> GetCatalog(string msus, IEnumerable<string> filters)
        {
            if (null == msus)
            {
                throw new ArgumentNullException("msus");
            }

            string response = this.Query(":MMEMory:CATalog? \"" + msus + "\"");
            if (string.IsNullOrEmpty(response))
                return Enumerable.Empty<string>();

            List<string> list = new List<string>();
            char[] spitor = new char[] { '\"' };
            var split = response.Split(spitor);

            if (filters == null)
                filters = new string[] { };

            // Null patterns are dropped; an invalid pattern makes the Regex constructor throw
            // before any entry is read.
            var regexes = (from x in filters where x != null select new Regex(x)).ToArray();

            for (int i = 1; i < split.Length; i += 2)
            {
                spitor = new char[] { ',' };
                var filenames = split[i].Split(spitor);
                var filename = filenames[0];
                // With no patterns, every entry is kept; otherwise a name is kept if any pattern
                // matches anywhere in it. Unlike the dictionary overload, names keep their
                // original case.
                if (regexes.Length == 0 || regexes.Any(r => r.IsMatch(filename)))
                    list.Add(filename);
            }

            return list;
        }

        /// <summary>
        /// It's better avoid using this method for PXIe instruments.
        /// Query arb free bytes.
        /// </summary>
        /// <returns>Arb free bytes.</returns>
        /// <remarks>To improve query performance, don't use the method if possible.</remarks>
        public virtual long QueryArbFreeBytes()
        {
            if (this.HardwareResource.Family == HardwareFamily.Pxie)
            {
                long freebytes = 0;

                string response = this.Query(":MEM:CAT?");
                // The session is closed right after this query, whatever AutoClose is set to.
                this.Close();
                if (string.IsNullOrEmpty(response))
                {
                    freebytes = -1;
                }
                else
                {
                    // CRLF is changed to CR so a single split on CR yields the lines for either
                    // line ending.
                    response = response.Replace("\r\n", "\r");
                    string[] lines = response.Split('\r');

                    string str = "Memory Available: ";

                    if (lines.Length > 1 && lines[1].IndexOf(str) >= 0)
                    {
                        string responseSubstring = lines[1].Substring(str.Length);
                        responseSubstring = responseSubstring.Trim();
                        string filteredResponseSubstring = "";
                        for (int i = 0; i < responseSubstring.Length; i++)
                        {
                            char c = responseSubstring[i];
                            if (c != ',')
                            {
                                filteredResponseSubstring += c;
                            }
                        }
                        responseSubstring = filteredResponseSubstring;
                        string[] words = responseSubstring.Split(' ');

                        double value = Convert.ToDouble(words[0]);
                        if (words[1].IndexOf("Meg") >= 0)
                        {
                            value = value * 1000000;
                        }
                        freebytes = Convert.ToInt64(value);

                        freebytes /= 8;
                    }
                    else
                    {
                        string[] words = response.Split(' ');
                        int size = -1;
                        // Because the loop runs downward and overwrites size at each match, it
                        // ends on the first word, counting from the start, that contains "Meg".
                        for (int i = words.Length - 1; i >= 0; i--)
                        {
                            if (words[i].Contains("Meg"))
                            {
                                size = i;
                            }
                        }

                        if (size == -1) //cannot find any 
                        {
                            // This fixed value is returned directly and is not divided by 8.
                            return 64000000; //default value
                        }
                        else
                        {
                            // The number is taken from the word just before the "Meg" word; for
                            // example "256" gives 256,000,000 / 8 = 32,000,000.
                            string strIEEEfloating = words[size - 1];
                            freebytes = ((long)(1000000 * double.Parse(strIEEEfloating, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands)));
                            freebytes /= 8;
                        }
                    }
                }


                return freebytes;

            }
            else
            {
                // For other hardware, the second comma-separated field of the WFM1 catalog reply
                // is returned; for example, "1000,5000,..." gives 5000.
                string response = this.Query(":MMEMory:CATalog? \"WFM1\"");
                if (string.IsNullOrEmpty(response))
                    return 0;

                char[] spitor = new char[] { ',' };
                var split = response.Split(spitor);
                // A reply with no comma gives 0, the same result as an empty reply.
                if (split.Length <= 1)
                    return 0;

                long freebytes = Function.ToInt64(split[1].Trim(), 0);
                return freebytes;
            }

        }

        /// <summary>
        /// Check if file exist.
        /// </summary>
        /// <param name="fileName">File name, e.g. NW_MSK_pn9.bin, or WFM1:NW_MSK_pn9.bin,
        /// or USB:Test.tar.</param>
        /// <returns>True if file exist.</returns>
        public virtual bool IsFileExist(string fileName)
        {
            if (null == fileName)
            {
                throw new ArgumentNullException("fileName");
            }

            // Example: "USB:Test.tar" is checked in the USB catalog as TEST.TAR, and "NW.bin" is
            // checked in WFM1. A name with more than one colon throws ArgumentOutOfRangeException.
            fileName = fileName.Trim('"');

            var fsplit = fileName.Split(':');

            if (fsplit.Length > 2)
            {
                throw new ArgumentOutOfRangeException("fileName");
            }

            var msus = fsplit.Length == 1 ? "WFM1" : fsplit[0];
            var name = fsplit.Length == 1 ? fileName : fsplit[1];

            // Each call fetches the whole catalog again, so checking many names repeats the full
            // query once per name.
            IDictionary<string, long> items = this.GetCatalog(msus);
            return items.ContainsKey(name.ToUpper(CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
