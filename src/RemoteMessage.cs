/*
 * A named message with a command, a data format and a payload, converted to and from an XML byte
 * array through SaveRecallHelper.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using System.IO;

namespace Agilent.SS.Framework
{
    public class RemoteMessage
    {
        public string Name { get; set; }

        public string Command { get; set; }

        public DataFormat Format {get;set;}

        public object Data{get;set;}

        public RemoteMessage():this(string.Empty)
        {
        }

        public RemoteMessage(string name)
        {
            this.Name = name;
            this.Command = string.Empty;
            // Defaults are an empty command, the Xml format and null Data.
            this.Format = DataFormat.Xml;
        }

        public byte[] Serialize()
        {
            XDocument document = SaveRecallHelper.SaveToXDocument(this.GetType().Name, this.GetType(), this, null);
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                document.Save(writer);
            }

            byte[] array = stream.ToArray();

            return array;
        }

        /// <summary>
        /// Returns null unless the array is longer than four bytes and starts with the four bytes
        /// in bom; such input is rejected before any parsing. The reader has no XmlResolver, so no
        /// external resources are loaded. The result is also null if the recalled object is not a
        /// RemoteMessage.
        /// </summary>
        public static RemoteMessage Deserialize(byte[] array)
        {
            RemoteMessage ret = null;
            Byte[] bom = new byte[] { 0xEF, 0xBB, 0xBF, 0X3C };
            bool valid = (array.Length > bom.Length) &&
                         (array[0] == bom[0]) &&
                         (array[1] == bom[1]) &&
                         (array[2] == bom[2]) &&
                         (array[3] == bom[3]);
            if (valid == false)
            {
                return null;
            }

            XmlTextReader reader = new XmlTextReader(new MemoryStream(array));
            reader.XmlResolver = null;
            using (reader)
            {
                XDocument document = XDocument.Load(reader);
                ret = SaveRecallHelper.RecallFromXDocument(typeof(RemoteMessage), document) as RemoteMessage;
            }
            return ret;
        }
    }
}
