using System;
using System.Globalization;
using System.IO;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Retrieves the linker timestamp of an assembly.
    /// </summary>
    public class BuildDate
    {
        /// <summary>
        /// The linker timestamp as a DateTime value.
        /// </summary>
        public DateTime Value { get; private set; }

        /// <summary>
        /// The timestamp as a string in the US culture's format of "Month Year", e.g. "September 2012".
        /// Used by the Help | About menu item.
        /// </summary>
        public string MonthAndYear { get; private set; }

        /// <summary>
        /// Constructor; assign the timestamps.
        /// </summary>
        /// <param name="assemblyFileName">The assembly, e.g. AgilentSS, containing the timestamp in headers.</param>
        public BuildDate(string assemblyFileName )
        {
            string filePath = assemblyFileName;

            // Convert file URI syntax to local path syntax.
            // Example: file://path.to.dll to C:\path\to.dll
            if (assemblyFileName.StartsWith("file:",StringComparison.Ordinal))
            {
                filePath = new Uri(assemblyFileName).LocalPath; 
            }

            this.Value = RetrieveLinkerTimestamp(filePath);

            // We want "September 2012" (US format), independent of culture settings.
            CultureInfo culture = new CultureInfo("en-US", false);
            // The "y" pattern in en-US gives month and year, for example "September 2012",
            // whatever the machine's culture.
            this.MonthAndYear = this.Value.ToString("y", culture.DateTimeFormat);
        }

        private static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            const int PeHeaderOffset = 60;
            const int LinkerTimestampOffset = 8;
            // Only the first 2048 bytes are read. The PE header offset stored at byte 60 must
            // point inside them, or BitConverter throws.
            byte[] b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // The DOS header stores the PE header's file offset at byte 60. The linker timestamp
            // lies 8 bytes past the start of the PE signature and counts seconds since 1970 UTC.
            int i = BitConverter.ToInt32(b, PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Only whole hours of the local UTC offset are added; for example, an offset of +5:30
            // adds 5 hours.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }
    }
}
