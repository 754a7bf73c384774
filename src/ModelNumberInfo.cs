namespace Agilent.SS.Framework
{
    /// <summary>
    /// Constants for instrument model numbers, with tests that sort a model into its family. The
    /// families use different rules: an exact match, a prefix or a regular expression.
    /// </summary>
    public class ModelNumberInfo
    {
        // MXG B-series
        public const string N5182B = "N5182B";
        public const string N5172B = "N5172B";
        // MXG classic
        public const string N5182A = "N5182A";
        // ESG or PSG
        public const string E4438C = "E4438C";
        public const string E8267D = "E8267D";
        // PXB
        public const string N5106 = "N5106";
        // AXIE AWG
        public const string M8190A = "M8190A";
        public const string M8195 = "M8195";
        // Extended
        public const string E6607 = "E6607";
        public const string E6630 = "E6630";
        public const string E6640 = "E6640";
        // AWG
        public const string Awg33522 = "33522";
        public const string Awg33622 = "33622";
        // SA
        public const string N9010 = "N9010";
        public const string N9020 = "N9020";
        public const string N9030 = "N9030";
        public const string N9040 = "N9040";

        /// <summary>
        /// Check if the model name is a SG.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsSG(string modelNumber)
        {
            // The PXB, the AXIE AWGs and the extended modules do not count as SG here.
            return IsEsgPsg(modelNumber) || IsMxgB(modelNumber) || IsMxgA(modelNumber);
        }

        /// <summary>
        /// Check if the model name is E4438C.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsEsg(string modelNumber)
        {
            // Only E4438C is matched, although the ESG/PSG group also includes E8267D.
            return (modelNumber == E4438C);
        }

        /// <summary>
        /// Check if the model name is ESG or PSG.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsEsgPsg(string modelNumber)
        {
            // An exact, case-sensitive match, so suffixed or lower-case strings return false. A
            // null input returns false.
            return (modelNumber == E4438C || modelNumber == E8267D);
        }

        /// <summary>
        /// Check if the model name is N5182B or N5172B.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsMxgB(string modelNumber)
        {
            return (modelNumber == N5182B || modelNumber == N5172B);
        }

        /// <summary>
        /// Check if the model name is N5182A or N5182B or N5172B.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsMxg(string modelNumber)
        {
            // This is IsMxgB together with IsMxgA.
            return (modelNumber == N5182B || modelNumber == N5172B || modelNumber == N5182A);
        }

        /// <summary>
        /// Check if the model name is N5182A.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsMxgA(string modelNumber)
        {
            return modelNumber == N5182A;
        }

        /// <summary>
        /// Check if the model name is a N5106.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsPxb(string modelNumber)
        {
            // A prefix match, so any N5106 variant counts. For example "N5106A" returns true.
            return ((modelNumber != null) && (modelNumber.StartsWith(N5106, System.StringComparison.Ordinal)));
        }

        /// <summary>
        /// Check if the model name is an Extended module.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsExtExm(string modelNumber)
        {
            // Prefix tests would throw on null, so null is rejected first.
            if (modelNumber == null) return false;
            return
                (
                    modelNumber.StartsWith(E6607, System.StringComparison.Ordinal) ||
                    modelNumber.StartsWith(E6630, System.StringComparison.Ordinal) ||
                    modelNumber.StartsWith(E6640, System.StringComparison.Ordinal)
                );
        }

        /// <summary>
        /// Check if the model name is an AWG.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsAwg(string modelNumber)
        {
            // Regex.IsMatch throws on a null input, so null is rejected first.
            if (modelNumber == null) return false;
            // The Awg33522 and Awg33622 constants have no letter suffix, so they do not pass these
            // AWG tests.
            return System.Text.RegularExpressions.Regex.IsMatch(modelNumber, @"^33(5|6)\d\d[A-G]$");
        }

        /// <summary>
        /// Check if the model name is a 335xx AWG.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsAwg33522(string modelNumber)
        {
            if (modelNumber == null) return false;
            return System.Text.RegularExpressions.Regex.IsMatch(modelNumber, @"^335\d\d[A-G]$");
        }

        /// <summary>
        /// Check if the model name is a 336xx AWG.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsAwg33622(string modelNumber)
        {
            if (modelNumber == null) return false;
            return System.Text.RegularExpressions.Regex.IsMatch(modelNumber, @"^336\d\d[A-G]$");
        }

        /// <summary>
        /// Check if the model name is an Axie AWG.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsAxieAwg(string modelNumber)
        {
            // M8190A needs an exact match, but any string that starts with M8195 counts. For
            // example "M8195A" returns true.
            return
                (
                    modelNumber == M8190A ||
                    (modelNumber != null && modelNumber.StartsWith(ModelNumberInfo.M8195, System.StringComparison.Ordinal))
                );
        }

        /// <summary>
        /// Check if the model name is a SA.
        /// </summary>
        /// <param name="modelNumber">model number string</param>
        /// <returns>True or False</returns>
        public static bool IsSA(string modelNumber)
        {
            if (modelNumber == null) return false;
            // Matches N90, one digit, a 0 and one letter from A to G. For example "N9020B"
            // matches. The constants without a suffix, such as N9010, do not match.
            return System.Text.RegularExpressions.Regex.IsMatch(modelNumber, @"^N90\d0[A-G]$");
        }
    }
}
