using System;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>Replace instance member with a ScpiNode(SCPI Provider Object Tree, or POT) node name with the attribute.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [System.AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class ScpiNodeNameAttribute : Attribute
    {
        /// <summary>
        /// Holds no text until a constructor sets it; the parameterless constructor stores an empty
        /// string.
        /// </summary>
        private string name;
        /// <summary>
        /// Stays null when only the single-name or parameterless constructor is used, so readers
        /// must handle a null array.
        /// </summary>
        private string[] aliaNames;
        private bool enabled;
        private ScpiNameOption option;
        private Type creatorType;
        private int suffixMinimum;
        private string suffixRelocation;
        private int maxStringLength;

        /// <summary>Gets the default name of the respective source scpi node.</summary>
        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }

        /// <summary>Gets the alias names.</summary>
        public string[] AliaNames
        {
            get { return this.aliaNames; }
            private set { this.aliaNames = value; }
        }

        /// <summary>Gets or sets whether the node should be enabled.</summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>Gets or sets scpi name options.</summary>
        public ScpiNameOption Option
        {
            get { return this.option; }
            set { this.option = value; }
        }

        /// <summary>Gets or sets the ScpiNode creator type.
        /// If it is set, should be a subclass of ScpiNode.</summary>
        public Type CreatorType
        {
            get { return this.creatorType; }
            set { this.creatorType = value; }
        }

        /// <summary>Gets or sets the suffix minimum if the node represent scpi children.</summary>
        public int SuffixMinimum
        {
            get { return this.suffixMinimum; }
            set { this.suffixMinimum = value; }
        }

        /// <summary>Gets or sets the suffix relocation string, when the node is added by an AddressReference node.</summary>
        public string SuffixRelocation
        {
            get { return this.suffixRelocation; }
            set { this.suffixRelocation = value; }
        }

        /// <summary>Gets or sets whether '+' is always leading the integer printout.</summary>
        public bool AlwaysAddSignPrefix
        {
            // True unless NoSignPrefix is set in Option, so this property and Option share one
            // flag and neither can be set apart from the other.
            get { return (this.Option & ScpiNameOption.NoSignPrefix) != ScpiNameOption.NoSignPrefix; }
            set
            {
                // Clears or sets only the NoSignPrefix bit and keeps every other option flag as it
                // was.
                if (value)
                    this.Option &= ~ScpiNameOption.NoSignPrefix;
                else
                    this.Option |= ScpiNameOption.NoSignPrefix;
            }
        }


        /// <summary>Gets or sets the maximum length of a string property.
        /// It is used to issue warning, if the response length is equal or greater than the limit.</summary>
        public int MaxStringLength
        {
            get { return this.maxStringLength; }
            set { this.maxStringLength = value; }
        }

        /// <summary>Creates an instance.</summary>
        /// <param name="name">Node name.</param>
        public ScpiNodeNameAttribute(string name)
        {
            this.Name = name;
            // Nodes start enabled and suffixes start at 1; a field left to the default would give
            // false and 0 instead.
            this.Enabled = true;
            this.SuffixMinimum = 1;
        }

        /// <summary>Creates an instance.</summary>
        /// <param name="name">Default node name.</param>
        /// <param name="aliaNames">Alias node names.</param>
        public ScpiNodeNameAttribute(string name, params string[] aliaNames)
            : this(name)
        {
            // With no aliases passed, params gives an empty array rather than null.
            this.AliaNames = aliaNames;
        }

        /// <summary>Creates an instance.</summary>
        public ScpiNodeNameAttribute()
            : this(string.Empty)
        {
        }
    }
}
