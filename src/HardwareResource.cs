/*
 * Describes one instrument: its identity fields, an instrument family derived from the model
 * number, and a free-form key/value bag. UpdateConnection queries the instrument's identity,
 * splits the reply and fills the fields. Setting ModelNumber there reclassifies Family through
 * UpdateFamily. Properties marked XmlIgnore are runtime-only, so XML serialization keeps just
 * Name, Family, Address and Index. InstrumentOptionsFactory copies the identity, options and
 * firmware strings into an InstrumentOptions.
 */
namespace Agilent.SS.Framework {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml.Serialization;

    [System.Reflection.Obfuscation(Exclude = true)]
    public class HardwareResource : MarshalByRefObject {
        /// <summary>
        /// Extra per-resource values keyed by name. The dictionary is created in the constructor,
        /// and as a private field it is left out of XML serialization.
        /// </summary>
        private IDictionary<string, object> data;
        private string name;
        private HardwareFamily family;
        private string address;
        private int index;
        private bool connected;
        private string identity;
        private string manufacturer;
        private string serialNumber;
        private string firmwareRevision;
        private string options;
        private string extOptions;

        public virtual string Name {
          get =>name;
          set=>name = value;
        }

        /// <summary>
        /// Serialized and settable directly, but overwritten whenever ModelNumber is set. After XML
        /// deserialization it keeps the stored value, because ModelNumber is not serialized.
        /// </summary>
        public virtual HardwareFamily Family {
          get =>family;
          set=>family = value;
        }

        public virtual string Address {
          get =>address;
          set=>address = value;
        }

        public virtual int Index {
          get =>index;
          set=>index = value;
        }

        [XmlIgnore]
        public virtual bool Connected {
          get =>connected;
          set=>connected = value;
        }

        [XmlIgnore]
        public virtual string Identity {
          get =>identity;
          set=>identity = value;
        }

        [XmlIgnore]
        public virtual string Manufacturer {
          get =>manufacturer;
          set=>manufacturer = value;
        }

        /// <summary>
        /// Starts as empty rather than null because UpdateFamily calls StartsWith on it. Assigning
        /// null through the setter therefore throws.
        /// </summary>
        private string modelNumber = string.Empty;
        
        [XmlIgnore]
        public virtual string ModelNumber {
            get { 
                return modelNumber;
            }

            set {
                modelNumber = value;
                // Family follows every model change, including the empty string assigned in the
                // constructor, which maps to Other.
                this.UpdateFamily();
            }
        }

        [XmlIgnore]
        public virtual string SerialNumber {
          get =>serialNumber;
          set=>serialNumber = value;
        }

        [XmlIgnore]
        public virtual string FirmwareRevision {
          get =>firmwareRevision;
          set=>firmwareRevision = value;
        }

        [XmlIgnore]
        public virtual string Options {
          get =>options;
          set=>options = value;
        }

        [XmlIgnore]
        public virtual string ExtOptions {
          get =>extOptions;
          set=>extOptions = value;
        }

        public virtual object GetValue(string key) {
            object value = null;
            // An absent key returns null because TryGetValue leaves the out value at its default.
            // A null key throws from the dictionary.
            data.TryGetValue(key, out value);
            return value;
        }

        public virtual void SetValue(string key, object value) {
            // Assigning through the indexer adds a new key or overwrites an existing value.
            data[key] = value;
        }

        public T Get<T>(string key, T failedValue) {
            object value;
            if (data.TryGetValue(key, out value)) {
                // The unchecked cast throws InvalidCastException when the stored type differs: a
                // stored int 5 read through Get<long> fails. failedValue is used only when the key
                // is absent.
                return (T)value;
            }
            return failedValue;
        }

        public HardwareResource() {
            this.Name = string.Empty;
            this.Family = HardwareFamily.Other;
            this.Address = string.Empty;
            this.Connected = false;            
            this.Identity = string.Empty;
            this.Manufacturer = string.Empty;
            this.ModelNumber = string.Empty;
            this.SerialNumber = string.Empty;
            this.FirmwareRevision = string.Empty;
            this.Options = string.Empty;
            this.ExtOptions = string.Empty;

            this.data = new Dictionary<string, object>();
        }

        public virtual void UpdateConnection(Instrument scpi) {
            // Sends the standard *IDN? query. Its reply is expected as comma-separated
            // manufacturer, model, serial number and firmware revision.
            string idn = scpi.Query("*IDN?");
            // Identity and Address are updated even when the reply turns out to be malformed.
            this.Identity = idn;
            this.Address = scpi.Address;
            string[] ids = idn.Split(',');
            // A reply with fewer than four fields leaves the parsed fields, options and Connected
            // unchanged. Fields after the fourth are ignored.
            if (ids.Length >= 4) {
                this.Manufacturer = ids[0].Trim();
                // Trimmed first so the exact comparisons in UpdateFamily are not defeated by
                // padding. The setter then reclassifies Family.
                this.ModelNumber = ids[1].Trim();
                this.SerialNumber = ids[2].Trim();
                this.FirmwareRevision = ids[3].Trim();
                this.Options = scpi.GetOptions();
                this.ExtOptions = scpi.GetExternalOptions();
                // Within this class, only this line sets Connected to true after construction, and
                // only after a full four-field reply.
                this.Connected = true;
            }
        }

        /// <summary>
        /// Checks run top to bottom and the first match wins. Prefix checks use ordinal StartsWith;
        /// the rest are exact, case-sensitive comparisons. A model that differs in case, or has a
        /// suffix, and is not a prefix match falls to Other.
        /// </summary>
        private void UpdateFamily() {
            if (this.ModelNumber.StartsWith("N5106", StringComparison.Ordinal)) {
                this.Family = HardwareFamily.Pxb;
            }
            else if (this.ModelNumber == "N5182B" || this.ModelNumber == "N5172B" || this.ModelNumber == "N5166B") {
                this.Family = HardwareFamily.MxgB;
            }
            else if (this.ModelNumber == "N5182A" || this.ModelNumber == "N5162A") {
                this.Family = HardwareFamily.Mxg;
            }
            else if (this.ModelNumber.StartsWith("E6607", StringComparison.Ordinal)) {
                this.Family = HardwareFamily.Ext;
            }
            else if (this.ModelNumber.StartsWith("E6630", StringComparison.Ordinal)) {
                // This prefix is mapped explicitly to Other, the same result as the final else.
                this.Family = HardwareFamily.Other;
            }
            else if (this.ModelNumber == "E4438C" || this.ModelNumber == "E8267D") {
                this.Family = HardwareFamily.EsgPsg;
            }
            else if (this.ModelNumber == "N9000A" || this.ModelNumber == "N9010A" || this.ModelNumber == "N9020A" || this.ModelNumber == "N9030A") {
                this.Family = HardwareFamily.SA;
            }
            else if (this.ModelNumber == "M8190A") {
                this.Family = HardwareFamily.Awg;
            }
            else if (this.ModelNumber == "M8195A") {
                this.Family = HardwareFamily.M8195;
            }
            else if (this.ModelNumber == "M9381A" || this.ModelNumber == "M9383A") {
                this.Family = HardwareFamily.Pxie;
            }
            else if (this.ModelNumber == "E6640A") {
                this.Family = HardwareFamily.Exm;
            }
            else if (this.ModelNumber == "M9420A" || this.ModelNumber == "M9421A") {
                this.Family = HardwareFamily.Vxt;
            }
            else if (this.ModelNumber == "M9410A" || this.ModelNumber == "M9411A") {
                this.Family = HardwareFamily.Vxt2;
            }
            else if (this.ModelNumber == "E6650A") {
                this.Family = HardwareFamily.Exf;
            }
            else if (this.ModelNumber == "M9383B" || this.ModelNumber == "M9384B") {
                this.Family = HardwareFamily.Vxg;
            }
            else {
                this.Family = HardwareFamily.Other;
            }
        }
    }

    internal sealed class InstrumentOptionsFactory {
        /// <summary>
        /// The private constructor stops instances; the class is used only through its static
        /// method.
        /// </summary>
        private InstrumentOptionsFactory() { }

        /// <summary>
        /// Copies the strings as they are at call time. A resource that has not been through
        /// UpdateConnection yields empty IdnString, OptString and FwVersionString from the
        /// constructor defaults.
        /// </summary>
        public static InstrumentOptions BuildOptions(HardwareResource resource) {
            InstrumentOptions option = new InstrumentOptions() {
                IdnString = resource.Identity,
                OptString = resource.Options,
                FwVersionString = resource.FirmwareRevision
            };

            return option;
        }
    }
}
