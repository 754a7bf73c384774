/*
 * Describes a unit suffix, its multiplier, and a regular expression that detects the suffix at the
 * end of text.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Linq;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public class Suffix
    {
        public double Multiplier { get; set; }

        public string Text { get; set; }

        public string Pattern { get; set; }

        public Suffix(string text, double multiplier)
        {
            Text = text;
            Multiplier = multiplier;
            Pattern = BuildUnitPattern(text);
        }

        public static string BuildUnitPattern(string unit)
        {
            string pattern = string.Empty;
            if (unit != null && unit.Length > 0)
            {
                // There is one alternative per prefix of the unit: "ms" gives
                // (\d|\s)\(?m\)?$|(\d|\s)\(?ms\)?$. A null or empty unit gives an empty pattern.
                string[] temp = Enumerable.Range(0, unit.Length).Select(i => "(\\d|\\s)\\(?" + unit.Substring(0, i + 1) + "\\)?$").ToArray();
                pattern = string.Join("|", temp);
            }

            return pattern;
        }
    }
}
