/*
 * Holds three independent boolean options, each false by default, read and written through plain
 * properties; the type has no logic of its own.
 */
namespace Agilent.SS.Framework
{
    public class CopyFilter
    {
        bool changed;
        public bool IsReferenceValueChanged
        {
            get { return this.changed; }
            set { this.changed = value; }
        }

        bool xmlIgnore;
        public bool XmlIgnoreEnabled
        {
            get { return xmlIgnore; }
            set { xmlIgnore = value; }
        }

        bool overwriteArray;
        public bool OverwriteArray
        {
            get { return overwriteArray; }
            set { overwriteArray = value; }
        }
    }
}
