using System;
using System.Text;
using System.ComponentModel;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// This class represents a text description which allows rtf strings.
    /// The rtf strings are to be placed in the rtf resource file.
    /// </summary>
	[AttributeUsage(AttributeTargets.All)]
    public class RtfDescriptionAttribute : TextDescriptionAttribute
    {
        private bool replaced;

        public RtfDescriptionAttribute(string description) : base(description)
        {
        }

        public override string Description
        {
            get
            {
                // The resource lookup is done on the first read only. After that, DescriptionValue
                // holds the looked-up text instead of the key, so later reads must not look it up
                // again.
                if (!this.replaced)
                {
                    this.replaced = true;
                    // RtfSR.GetString returns an empty string when the lookup throws, so the
                    // description becomes empty rather than keeping the key.
                    this.DescriptionValue = RtfSR.GetString(base.Description);
                }

                return base.Description;
            }
        }
    }
}
