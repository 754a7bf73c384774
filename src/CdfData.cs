/*
 * Singleton that formats and parses frequency, time, dB and dBm values through the Cdf numeric
 * parameter machinery, sharing one GUI status system and session id across all calls. Each
 * StringTo method first normalizes the unit text the user typed. It then builds a data element
 * with fixed-digit accuracy and runs a set request followed by a value query. Each ToString method
 * builds the same kind of element and formats its query response. dB and dBm pass small enums as
 * the unit type of a FixedUnitDataElement.
 */
using System;
using System.Text.RegularExpressions;

using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.SS.Framework
{
    public class CdfData
    {
        private CdfData()
        {
            this.statusSystem = new GuiStatusSystem();
            this.sessionId = new GuiSessionId("aaa", this.statusSystem);
        }

        [UnitList]
        enum SimpleDBUnit
        {
            [GuiNameAttribute("dB")]
            [ScpiNameAttribute("DB")]
            [PrefixNotAllowed]
            dB,
        }

        [UnitList]
        enum SimpleDBmUnit
        {
            [ScpiNameAttribute("DBm")]
            [GuiNameAttribute("dBm")]
            [PrefixNotAllowed]
            dBm,
        }

        public static CdfData Instance
        {
            get
            {
                return Singleton<CdfData>.Instance;
            }
        }

        public string FrequencyToString(double frequency, int fixedDigit)
        {
            DoubleDataElement de = new FrequencyDataElement(frequency, AccuracyFactory.Fixed(fixedDigit));
            return NumericToString(de, frequency);
        }

        public bool StringToFrequency(string s, int fixedDigit, out double frequency)
        {
            // Null or empty input throws rather than returning false.
            if (string.IsNullOrEmpty(s)) throw new ArgumentOutOfRangeException("s");
            // Upper-cases h and g, turns a trailing H into Hz and appends Hz after a trailing m,
            // k, M or G; e.g. "2.4gh" becomes "2.4GHz" and "1m" becomes "1mHz".
            string trim = s.Replace('h', 'H').Replace('g', 'G').Trim();
            if (trim.EndsWith("H", StringComparison.Ordinal))
                trim += 'z';
            else if (Regex.IsMatch(trim, "m$|k$|M$|G$"))
                trim += "Hz";
            DoubleDataElement de = new FrequencyDataElement(0, AccuracyFactory.Fixed(fixedDigit));
            return StringToNumeric(trim, de, out frequency);
        }

        public string TimeToString(double time, int fixedDigit)
        {
            DoubleDataElement de = new TimeDataElement(time, AccuracyFactory.Fixed(fixedDigit));
            return NumericToString(de, time);
        }

        public bool StringToTime(string s, int fixedDigit, out double time)
        {
            if (string.IsNullOrEmpty(s)) throw new ArgumentOutOfRangeException("s");
            // Upper S becomes s, u becomes the micro sign and a missing s is appended; e.g. "10
            // uS" becomes "10 µs" and "5 m" becomes "5 ms".
            string trim = s.Replace('S', 's').Replace("u", "µ").Trim();
            if (!trim.EndsWith("s", StringComparison.Ordinal)) trim += 's';
            DoubleDataElement de = new TimeDataElement(0, AccuracyFactory.Fixed(fixedDigit));
            return StringToNumeric(trim, de, out time);
        }

        public string DBToString(double value, int fixedDigit)
        {
            return SimpleUnitToString<SimpleDBUnit>(value, fixedDigit);
        }

        public bool StringToDB(string s, int fixedDigit, out double value)
        {
            if (string.IsNullOrEmpty(s)) throw new ArgumentOutOfRangeException("s");
            // Only the exact lower-case db is rewritten here, and the text is not trimmed.
            string trim = s.Replace("db", "dB");
            return SimpleStringToUnit<SimpleDBUnit>(trim, fixedDigit, out value);
        }

        public string DBmToString(double value, int fixedDigit)
        {
            return SimpleUnitToString<SimpleDBmUnit>(value, fixedDigit);
        }

        public bool StringToDBm(string s, int fixedDigit, out double value)
        {
            if (string.IsNullOrEmpty(s)) throw new ArgumentOutOfRangeException("s");
            string trim = s.Replace("db", "dB").Trim();
            // A value typed in dB is read as dBm by rewriting dB to dBm; e.g. "-10 db" becomes
            // "-10 dBm".
            if (trim.EndsWith("dB", StringComparison.Ordinal))
                trim = trim.Replace("dB", "dBm");
            return SimpleStringToUnit<SimpleDBmUnit>(trim, fixedDigit, out value);
        }

        public string SimpleUnitToString<T>(double value, int fixedDigit) where T : struct
        {
            // T is passed as the unit type, so it must be an enum; this is checked at call time
            // because the constraint only requires a struct.
            if (!typeof(T).IsEnum) throw new NotSupportedException("T should be an Enum type");
            FixedUnitDataElement de = new FixedUnitDataElement(value, typeof(T), AccuracyFactory.Fixed(fixedDigit));
            return NumericToString(de, value);
        }

        public bool SimpleStringToUnit<T>(string s, int fixedDigit, out double value) where T : struct
        {
            if (!typeof(T).IsEnum)  throw new NotSupportedException("T should be an Enum type");
            if (string.IsNullOrEmpty(s)) throw new ArgumentOutOfRangeException("s");
            DoubleDataElement de = new FixedUnitDataElement(0, typeof(T), AccuracyFactory.Fixed(fixedDigit));
            return StringToNumeric(s, de, out value);
        }

        string NumericToString(DoubleDataElement de, double value)
        {
            return NumericToString(de, value, true, false);
        }

        string NumericToString(DoubleDataElement de, double value, bool integerStyleFormatting)
        {
            return NumericToString(de, value, integerStyleFormatting, false);
        }

        /// <summary>
        /// Builds a NumericParameter on the element, runs an empty query action for its value and
        /// formats the response with the chosen grouping options.
        /// </summary>
        string NumericToString(DoubleDataElement de, double value, bool integerStyleFormatting, bool postDecimalDigitGrouping)
        {
            var nume = new NumericParameter(de, this.sessionId);
            nume.IntegerStyleFormatting = integerStyleFormatting;
            nume.PostDecimalDigitGrouping = postDecimalDigitGrouping;
            var r = nume.CreateValueResponseRequest();
            QueryUIAction.Empty.Execute(sessionId, r);
            var text = nume.FormatResponse(r);
            return text;
        }

        /// <summary>
        /// Runs the set request carrying the normalized text and the value query in one action.
        /// value stays 0 when the action reports failure; otherwise it is read from the query
        /// response.
        /// </summary>
        bool StringToNumeric(string trim, DoubleDataElement de, out double value)
        {
            var nume = new NumericParameter(de, this.sessionId);
            var r = nume.CreateValueResponseRequest();
            var result = QueryUIAction.Empty.Execute(sessionId, 
                nume.CreateValueSetRequest(trim, true), r);
            value = 0;
            if (result)
            {
                value = (double)r.Response;
            }
            return result;
        }

        private GuiStatusSystem statusSystem;
        private GuiSessionId sessionId;
    }
}
