// Stand-in for outside code (the maker's Cdf framework): the attributes that name enum
// fields for the GUI and for SCPI, written from this library's calls.
using System;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>Name of an enum field or unit as the GUI shows it.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class GuiNameAttribute : Attribute
    {
        public GuiNameAttribute(string longForm)
        {
            LongForm = longForm;
        }

        public string LongForm { get; private set; }
    }

    /// <summary>
    /// SCPI mnemonic of an enum field or unit: the long form as written ("SAMPles"), the short
    /// form its upper-case letters and digits ("SAMP").
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class ScpiNameAttribute : Attribute
    {
        public ScpiNameAttribute(string longForm)
        {
            LongForm = longForm;
            var shortForm = new System.Text.StringBuilder();
            foreach (char c in longForm ?? string.Empty)
                if (!char.IsLower(c))
                    shortForm.Append(c);
            ShortForm = shortForm.Length == 0 ? longForm : shortForm.ToString();
        }

        public string LongForm { get; private set; }

        public string ShortForm { get; private set; }
    }

    /// <summary>Marks an enum whose fields are units.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class UnitListAttribute : Attribute
    {
    }

    /// <summary>Marks a unit that takes no SI prefix.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PrefixNotAllowedAttribute : Attribute
    {
    }
}
