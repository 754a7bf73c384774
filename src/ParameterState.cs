/*
 * Holds the display state of one reflected property: read-only, grayed-out and visible flags, a
 * default value, two SCPI attributes, an optional converter and editor, and a data bag keyed by
 * type. Each flag and attribute is read lazily from the PropertyInfo's custom attributes on the
 * first get and cached. An initialized bit in `bits` marks that the lookup has happened. Setters
 * set that same bit, so an explicit value is never overwritten by a later attribute read.
 * SettingMode, Index, DisplayName and DefaultString keep attribute objects in the bag; GetData
 * falls back to the property's declared attribute when nothing is stored.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Reflection;

    public class ParameterState
    {
        /// <summary>
        /// For each feature, packs a value flag and an initialized flag; the three display flags
        /// also get a flag recording what the declared attribute said on the first lookup.
        /// </summary>
        private ParameterBits bits;
        private object defaultValue;
        private System.Reflection.PropertyInfo propertyInfo;
        private ScpiNodeNameAttribute scpiNodeNameAttribute;
        private ScpiQueryRangeAttribute scpiQueryRangeAttribute;
        private TypeConverter converter;
        private object editor;
        /// <summary>
        /// Created on first use by any of the four bag methods, so it stays null for states that
        /// never touch the bag.
        /// </summary>
        private Dictionary<Type, object> dict;

        public bool IsReadOnly
        {
            get
            {
                // check ReadOnlyAttribute only at first time
                if ((this.bits & ParameterBits.ReadOnlyInitialized) != ParameterBits.ReadOnlyInitialized)
                {
                    ReadOnlyAttribute attr = this.PropertyInfo.CustomAttribute<ReadOnlyAttribute>();
                    // A missing attribute, or ReadOnly(false), leaves the property writable. Only
                    // ReadOnly(true) also records ReadOnlyAttribute, keeping what the declaration
                    // said apart from later setter changes.
                    if (attr == null || !attr.IsReadOnly)
                    {
                        this.bits = this.bits | ParameterBits.ReadOnlyInitialized;
                    }
                    else
                    {
                        this.bits = this.bits | ParameterBits.ReadOnlyInitialized | ParameterBits.ReadOnly | ParameterBits.ReadOnlyAttribute;
                    }
                }

                return (bits & ParameterBits.ReadOnly) == ParameterBits.ReadOnly;
            }
            set
            {
                // Setting marks the flag initialized, so the attribute is never consulted
                // afterward and the explicit value wins.
                if (value)
                {
                    this.bits = this.bits | ParameterBits.ReadOnlyInitialized | ParameterBits.ReadOnly;
                }
                else
                {
                    // Clears only ReadOnly; a recorded ReadOnlyAttribute flag is kept.
                    this.bits = (this.bits | ParameterBits.ReadOnlyInitialized) & ~ParameterBits.ReadOnly;
                }
            }
        }

        public bool GrayOut
        {
            get
            {
                // check GrayOutAttribute only at first time
                if ((this.bits & ParameterBits.GrayOutInitialized) != ParameterBits.GrayOutInitialized)
                {
                    GrayOutAttribute attr = this.PropertyInfo.CustomAttribute<GrayOutAttribute>();
                    // Same lazy rule as IsReadOnly: only GrayOut(true) sets the flag and records
                    // GrayOutAttribute.
                    if (attr == null || !attr.Value)
                    {
                        this.bits = this.bits | ParameterBits.GrayOutInitialized;
                    }
                    else
                    {
                        this.bits = this.bits | ParameterBits.GrayOutInitialized | ParameterBits.GrayOut | ParameterBits.GrayOutAttribute;
                    }
                }

                return (bits & ParameterBits.GrayOut) == ParameterBits.GrayOut;
            }
            set
            {
                if (value)
                {
                    this.bits = this.bits | ParameterBits.GrayOutInitialized | ParameterBits.GrayOut;
                }
                else
                {
                    this.bits = (this.bits | ParameterBits.GrayOutInitialized) & ~ParameterBits.GrayOut;
                }
            }
        }

        public bool Visible
        {
            get
            {
                // check BrowsableAttribute only at first time
                if ((this.bits & ParameterBits.BrowsableInitialized) != ParameterBits.BrowsableInitialized)
                {
                    BrowsableAttribute attr = this.PropertyInfo.CustomAttribute<BrowsableAttribute>();
                    // Unlike the other two flags, visibility defaults to true. A missing
                    // BrowsableAttribute counts as browsable, and BrowsableAttribute is then
                    // recorded as well.
                    if (attr == null || attr.Browsable)
                    {
                        this.bits = this.bits | ParameterBits.Browsable | ParameterBits.BrowsableInitialized | ParameterBits.BrowsableAttribute;
                    }
                    else
                    {
                        // Browsable(false) leaves the Browsable flag clear, which hides the
                        // property from ProxyTypeDescriptor's list.
                        this.bits = this.bits | ParameterBits.BrowsableInitialized;
                    }
                }

                return (bits & ParameterBits.Browsable) == ParameterBits.Browsable;
            }
            set
            {
                if (value)
                {
                    this.bits = this.bits | ParameterBits.BrowsableInitialized | ParameterBits.Browsable;
                }
                else
                {
                    this.bits = (this.bits | ParameterBits.BrowsableInitialized) & ~ParameterBits.Browsable;
                }
            }
        }

        /// <summary>
        /// Treats the flag one position above `bit` as its initialized marker. True sets both;
        /// false sets the marker and clears `bit`. For example, with bit = 1, true ORs in 3, while
        /// false ORs in 2 and clears 1.
        /// </summary>
        internal void SetBit(ParameterBits bit, bool value)
        {
            if (value)
            {
                this.bits = this.bits | (ParameterBits)((int)bit << 1) | bit;
            }
            else
            {
                this.bits = (ParameterBits)(((int)this.bits | ((int)bit << 1)) & ~(int)bit);
            }
        }

        internal void ResetBit(ParameterBits bit)
        {
            // Clears `bit`, then copies back whatever flag sits two positions above it, shifted
            // down; the flag one position above is left alone. For example, with bit = 1 and bits
            // = 5, the result is 5 again; with bits = 1 alone, it becomes 0.
            this.bits = (ParameterBits)(((int)this.bits & ~(int)bit) | (((int)this.bits & ((int)bit << 2)) >> 2));
        }

        public object DefaultValue
        {
            get
            {
                // The attribute is read only once. If it is absent, defaultValue stays null, and
                // the initialized bit still stops further lookups.
                if ((this.bits & ParameterBits.DefaultValueInitialized) != ParameterBits.DefaultValueInitialized)
                {
                    DefaultValueAttribute defaultValueAttribute = this.PropertyInfo.CustomAttribute<DefaultValueAttribute>();
                    if (defaultValueAttribute != null) this.defaultValue = defaultValueAttribute.Value;
                    this.bits |= ParameterBits.DefaultValueInitialized;
                }

                return defaultValue;
            }
            set
            {
                // An explicit value, null included, replaces whatever the attribute would give.
                this.bits |= ParameterBits.DefaultValueInitialized;
                this.defaultValue = value;
            }
        }

        public ScpiNodeNameAttribute ScpiNodeNameAttribute
        {
            get
            {
                if ((this.bits & ParameterBits.ScpiNodeNameInitialized) != ParameterBits.ScpiNodeNameInitialized)
                {
                    // A missing attribute caches null, so later gets return null without another
                    // reflection lookup.
                    this.scpiNodeNameAttribute = this.PropertyInfo.CustomAttribute<ScpiNodeNameAttribute>();
                    this.bits |= ParameterBits.ScpiNodeNameInitialized;
                }

                return this.scpiNodeNameAttribute;
            }
            set
            {
                this.bits |= ParameterBits.ScpiNodeNameInitialized;
                this.scpiNodeNameAttribute = value;
            }
        }

        public ScpiQueryRangeAttribute ScpiQueryRangeAttribute
        {
            get
            {
                if ((this.bits & ParameterBits.QueryRangeInitialized) != ParameterBits.QueryRangeInitialized)
                {
                    // Same one-time lookup and caching as ScpiNodeNameAttribute.
                    this.scpiQueryRangeAttribute = this.PropertyInfo.CustomAttribute<ScpiQueryRangeAttribute>();
                    this.bits |= ParameterBits.QueryRangeInitialized;
                }

                return this.scpiQueryRangeAttribute;
            }
            set
            {
                this.bits |= ParameterBits.QueryRangeInitialized;
                this.scpiQueryRangeAttribute = value;
            }
        }

        public TypeConverter Converter
        {
            get { return this.converter; }
            set { this.converter = value; }
        }
        public object Editor
        {
            get { return this.editor; }
            set { this.editor = value; }
        }
        public ApplyMode SettingMode
        {
            get
            {
                // GetData returns a stored RuntimeParameterAttribute or else the declared one;
                // when there is neither, the mode is ApplyMode.None.
                RuntimeParameterAttribute attr = GetData(typeof(RuntimeParameterAttribute)) as RuntimeParameterAttribute;
                return attr == null ? ApplyMode.None : attr.Mode;
            }
            set
            {
                // Stores a new attribute in the bag, so later gets ignore the declared attribute.
                SetData(typeof(RuntimeParameterAttribute), new RuntimeParameterAttribute(value));
            }
        }

        public int Index
        {
            get
            {
                PositionAttribute attr = GetData(typeof(PositionAttribute)) as PositionAttribute;
                // With no stored or declared PositionAttribute, the index is 0.
                return attr != null ? attr.Value : 0;
            }
            set
            {
                SetData(typeof(PositionAttribute), new PositionAttribute(value));
            }
        }

        public string DisplayName
        {
            get
            {
                DisplayNameAttribute attr = GetData(typeof(DisplayNameAttribute)) as DisplayNameAttribute;
                // With no attribute this returns null; ProxyTypeDescriptor treats null and empty
                // alike and then falls back to its own naming.
                return attr == null ? null : attr.DisplayName;
            }
            set
            {
                SetData(typeof(DisplayNameAttribute), new DisplayNameAttribute(value));
            }
        }

        public string DefaultString
        {
            get
            {
                DefaultStringAttribute attr = GetData(typeof(DefaultStringAttribute)) as DefaultStringAttribute;
                return attr == null ? string.Empty : attr.Value;
            }
            set
            {
                SetData(typeof(DefaultStringAttribute), new DefaultStringAttribute(value));
            }
        }

        public System.Reflection.PropertyInfo PropertyInfo
        {
            get { return this.propertyInfo; }
            set { this.propertyInfo = value; }
        }

        /// <summary>
        /// The lazy getters above all read their attributes through this PropertyInfo.
        /// </summary>
        public ParameterState(PropertyInfo info)
        {
            this.PropertyInfo = info;
        }


        /// <summary>
        /// Looks only in the bag, not at declared attributes, so it reports whether a value was set
        /// explicitly; CreateList relies on this before overriding position, category and
        /// description.
        /// </summary>
        public bool Contains(Type type)
        {
            if (this.dict == null) this.dict = new Dictionary<Type, object>();
            return this.dict.ContainsKey(type);
        }

        /// <summary>
        /// After removal, GetData falls back to the declared attribute again.
        /// </summary>
        public void Remove(Type type)
        {
            if (this.dict == null) this.dict = new Dictionary<Type, object>();
            if (this.dict.ContainsKey(type))
                this.dict.Remove(type);
        }

        public object GetData(Type type)
        {
            if (this.dict == null) this.dict = new Dictionary<Type, object>();
            object obj = null;
            // A stored entry wins, even a stored null. Otherwise only attribute types fall back to
            // the property's own attribute of that type, and anything else yields null. The
            // fallback result is not cached in the bag.
            if (!this.dict.TryGetValue(type, out obj))
            {
                if (this.PropertyInfo != null && typeof(Attribute).IsAssignableFrom(type))
                {
                    obj = this.PropertyInfo.CustomAttribute(type);
                }
            }
            return obj;
        }

        public void SetData(Type type, object value)
        {
            if (this.dict == null) this.dict = new Dictionary<Type, object>();
            // Overwrites any earlier entry for the same type.
            this.dict[type] = value;
        }
    }
}
