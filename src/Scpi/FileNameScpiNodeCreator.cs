/*
 * Reports a file-name property over SCPI as a string, rewriting absolute local or network paths to
 * a fixed prefix plus the bare file name.
 */
using System;
using System.IO;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Framework.Scpi
{
    public class FileNameScpiNodeCreator : ScpiPropertyCreator
    {
        public override void Initialize()
        {
            this.DataElement = new StringDataElement(string.Empty);
        }

        protected override void DoGetValue(object component)
        {
            string filename = base.PropertyInfo.GetValue(component, null) as string;
            if (filename == null)
                filename = string.Empty;

            // For example, "C:\wfm\a.bin" or "\\srv\share\a.bin" becomes "NVWFM:a.bin", while
            // relative names and the empty string from a null or non-string value pass through
            // unchanged.
            bool startUsingVirtualDrive = filename.Contains(":\\") ||
                                filename.StartsWith("\\\\", StringComparison.Ordinal);

            if (startUsingVirtualDrive == true)
            {
                string name = Path.GetFileName(filename);
                filename = "NVWFM:" + name;
            }
            this.DataElement.SetValue(filename);
        }
    }
}
