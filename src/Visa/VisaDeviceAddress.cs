/*
 * Address whose only child is the VISA resource name, so equality, hash and text all follow that
 * string. The name is also exposed directly.
 */
using System;

namespace Agilent.SS.Framework.Visa
{
    [Serializable]
    public class VisaDeviceAddress : Address
    {
        private string _VisaResourceName;

        public VisaDeviceAddress(string visaResourceName) : base(new object[] { visaResourceName })
        {
            _VisaResourceName = visaResourceName;
        }

        public string VisaResourceName
        {
            get { return _VisaResourceName; }
        }
    }
}
