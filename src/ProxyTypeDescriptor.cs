/*
 * Wraps an object so a property grid sees a customized view of its properties. Names, positions,
 * categories, editors, converters and read-only state start from the object's own descriptors and
 * are overridden by the ParameterState that Note holds for each property. GetProperties builds the
 * list in CreateList, sorts it, keeps what the optional filter matches, and records the default
 * property for later GetDefaultProperty calls. The other ICustomTypeDescriptor members defer to
 * TypeDescriptor for the target, passing true so any ICustomTypeDescriptor the target implements
 * is bypassed.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using System.Text;
    using System.Linq;

    public sealed class ProxyTypeDescriptor : ICustomTypeDescriptor
    {
        /// <summary>
        /// Optional; when null, every built property is shown.
        /// </summary>
        private PropertyGridFilter filter;
        /// <summary>
        /// Set as a side effect of GetProperties; until that runs, GetDefaultProperty asks
        /// TypeDescriptor instead.
        /// </summary>
        private PropertyDescriptor defaultPropertyDesc;

        public object Target { get; set; }
        public bool AutoDisplayName { get; set; }

        public ProxyTypeDescriptor(object target)
            : this(null, target)
        {
        }

        public ProxyTypeDescriptor(PropertyGridFilter filter, object target)
        {
            // A null target is replaced by a plain object, so later Target.GetType() and
            // ToString() calls have an instance to work on.
            if (target == null) target = new object();
            this.filter = filter;
            this.Target = target;
            // On by default, so a property with an empty DisplayNameAttribute gets a spaced name
            // generated from its property name.
            this.AutoDisplayName = true;
            this.defaultPropertyDesc = null;
        }

        #region ICustomTypeDescriptor Members

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Each descriptor's owner is reported as the target, so values are read and written on
            // the wrapped object, not on this proxy.
            return this.Target;
        }


        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            // Called through Function.StaticInvoke with the target and true, the noCustomTypeDesc
            // argument.
            object ed = Function.StaticInvoke(typeof(TypeDescriptor), "GetEditor", new object[] { this.Target, editorBaseType, true });
            return ed;

        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            // Once GetProperties has run, the default it chose is returned.
            if (defaultPropertyDesc != null) return defaultPropertyDesc;
            return Function.StaticInvoke(typeof(TypeDescriptor), "GetDefaultProperty", new object[] { this.Target, true }) as PropertyDescriptor;
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            AttributeCollection ac = Function.StaticInvoke(typeof(TypeDescriptor), "GetAttributes", new object[] { this.Target, true }) as AttributeCollection;
            return ac;
        }


        string ICustomTypeDescriptor.GetClassName()
        {
            // Class and component names are both the target type's short name.
            return this.Target.GetType().Name;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return this.Target.GetType().Name;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            TypeConverter tc = Function.StaticInvoke(typeof(TypeDescriptor), "GetConverter", new object[] { this.Target, true }) as TypeConverter;
            return tc;
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            EventDescriptor ed = Function.StaticInvoke(typeof(TypeDescriptor), "GetDefaultEvent", new object[] { this.Target, true }) as EventDescriptor;
            return ed;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this.Target, attributes, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this.Target, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // The attribute array is not used by the other overload, so both overloads return the
            // same list.
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        public override string ToString()
        {
            return this.Target.ToString();
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> propList = this.CreateList();
            // Sorts ascending by PositionAttribute value, then by ordinal category name when
            // positions tie and the first category is non-empty. For example, positions 2 and 5
            // give -3, putting the first ahead. Two properties at 0 in "Sweep" and "Amplitude"
            // compare by category, so "Amplitude" comes first. List.Sort is not stable, so ties
            // beyond that may come out in any order.
            propList.Sort((PropertyDescriptor xDesc, PropertyDescriptor yDesc) =>
            {
                PositionAttribute xpos = xDesc.Attributes[typeof(PositionAttribute)] as PositionAttribute;
                PositionAttribute ypos = yDesc.Attributes[typeof(PositionAttribute)] as PositionAttribute;
                int position = xpos.Value - ypos.Value;
                if (position == 0 && !String.IsNullOrEmpty(xDesc.Category))
                {
                    position = String.Compare(xDesc.Category, yDesc.Category, StringComparison.Ordinal);
                }

                return position;
            });

            if (filter != null)
            {
                // Match runs for every descriptor, hidden ones included, and also sets each one's
                // read-only state, editor and converter.
                List<PropertyDescriptor> list = propList.FindAll(pd => this.filter.Match(pd));
                propList = list.ToList();
            }

            PropertyDescriptorCollection props = new PropertyDescriptorCollection(propList.ToArray());

            Type objType = this.Target.GetType();
            // With no properties left, defaultPropertyDesc keeps its earlier value.
            if (props.Count > 0)
            {
                // A DefaultPropertyAttribute on the target type, inherited ones included, names
                // the default; the name lookup gives null when the filtered collection holds no
                // descriptor under it. Without the attribute, the first sorted property is the
                // default.
                DefaultPropertyAttribute[] attrs = objType.GetCustomAttributes(typeof(DefaultPropertyAttribute), true) as DefaultPropertyAttribute[];
                if (attrs.Length > 0)
                {
                    this.defaultPropertyDesc = props[attrs[0].Name];
                }
                else
                {
                    this.defaultPropertyDesc = props[0];
                }
            }
            return props;
        }

        private List<PropertyDescriptor> CreateList()
        {
            List<PropertyDescriptor> propList = new List<PropertyDescriptor>();
            Dictionary<string, string> nameDict = new Dictionary<string, string>();
            // Passing true bypasses the target's own ICustomTypeDescriptor; each property is then
            // paired with its ParameterState from Note, if there is one.
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(this.Target, true))
            {
                // A separate list of the attributes, extended below when a stored
                // PositionAttribute must be added.
                List<Attribute> attributes = prop.Attributes.Cast<Attribute>().ToList();
                ParameterState pstate = Note.Instance.GetParameterState(this.Target, prop.Name);
                // Properties without a ParameterState are always listed; those with one appear
                // only when its Visible is true.
                if (pstate == null)
                {
                    string displayName = prop.Name;
                    displayName = this.UpdateDisplayName(prop, displayName);
                    NamePropertyDescriptor nameDesc = new NamePropertyDescriptor(displayName, prop, attributes.ToArray());
                    AppendSpaces(nameDict, displayName, nameDesc);
                    UpdateEditor(nameDesc);
                    nameDesc.Owner = this.Target;
                    propList.Add(nameDesc);
                }
                else if (pstate.Visible)
                {
                    string displayName = prop.Name;
                    if (!String.IsNullOrEmpty(pstate.DisplayName))
                    {
                        // An explicit display name from the state wins over both
                        // DisplayNameAttribute and auto-generation.
                        displayName = pstate.DisplayName;
                    }
                    else
                    {
                        displayName = this.UpdateDisplayName(prop, displayName);
                    }
                    // replace position
                    if (pstate.Contains(typeof(PositionAttribute)))
                    {
                        PositionAttribute pa = pstate.GetData(typeof(PositionAttribute)) as PositionAttribute;
                        // If the descriptor already carries a PositionAttribute, its Value is
                        // overwritten with the stored one; otherwise the stored attribute is
                        // appended, and the sort then reads it.
                        PositionAttribute pri = attributes.FirstOrDefault(x => x is PositionAttribute) as PositionAttribute;
                        if (pri != null) pri.Value = pa.Value; else attributes.Add(pa);
                    }
                    NamePropertyDescriptor nameDesc = new NamePropertyDescriptor(displayName, prop, attributes.ToArray());
                    if (pstate.Contains(typeof(CategoryAttribute)))
                    {
                        CategoryAttribute pa = pstate.GetData(typeof(CategoryAttribute)) as CategoryAttribute;
                        if (pa != null && pa.Category != null) nameDesc.UserCategory = pa.Category;
                    }
                    if (pstate.Contains(typeof(DescriptionAttribute)))
                    {
                        DescriptionAttribute pa = pstate.GetData(typeof(DescriptionAttribute)) as DescriptionAttribute;
                        // Only marks the descriptor; the description text itself is not passed on
                        // here.
                        if (pa != null && pa.Description != null) nameDesc.HasUserDescription = true;
                    }
                    // Runs after the display name is chosen, so duplicates among all listed
                    // properties get distinct names.
                    AppendSpaces(nameDict, displayName, nameDesc);
                    if (pstate.Converter != null) nameDesc.UserConverter = pstate.Converter;
                    if (pstate.Editor != null) nameDesc.UserEditor = pstate.Editor;
                    // A grayed-out property is shown read-only, just like one marked IsReadOnly.
                    nameDesc.IsPropertyReadOnly = pstate.IsReadOnly || pstate.GrayOut;
                    // Must come after the read-only flag and the user editor are set, since it
                    // reads the flag and may replace the editor.
                    UpdateEditor(nameDesc);
                    nameDesc.Owner = this.Target;
                    propList.Add(nameDesc);
                }
            }
            return propList;
        }

        private static void UpdateEditor(NamePropertyDescriptor nameDesc)
        {
            // Only read-only class-type properties are changed; value types keep their editor and
            // converter.
            if (nameDesc.PropertyType.IsClass && nameDesc.IsPropertyReadOnly)
            {
                // A string property keeps its default editing unless a UITypeEditor is found for
                // it, in which case the empty editor replaces that one.
                if (nameDesc.PropertyType == typeof(string))
                {
                    if (nameDesc.GetEditor(PropertyGridFilter.emptyEditor.GetType()) != null)
                    {
                        nameDesc.UserEditor = PropertyGridFilter.emptyEditor;
                    }
                }
                else
                {
                    nameDesc.UserEditor = PropertyGridFilter.emptyEditor;
                }
                // Replaces an ExpandableObjectConverter with the ReadOnlyExpandableObjectConverter
                // wrapper; other converters are kept.
                nameDesc.UserConverter = GetReadOnlyConverter(nameDesc.Converter);
            }
        }

        private static void AppendSpaces(Dictionary<string, string> nameDict, string displayName, NamePropertyDescriptor nameDesc)
        {
            string name = displayName;
            // nameDict maps each name already used to its next candidate, the name plus one space,
            // and following that chain finds the first unused name. For example, three properties
            // all called "Span" become "Span", "Span " and "Span  ", which look alike but differ
            // as strings.
            while (nameDict.ContainsKey(name))
            {
                name = nameDict[name];
            }
            nameDesc.UserDisplayName = name;
            nameDict.Add(name, name + ' ');
        }

        private string UpdateDisplayName(PropertyDescriptor prop, string displayName)
        {
            DisplayNameAttribute attr = prop.Attributes[typeof(DisplayNameAttribute)] as DisplayNameAttribute;
            if (attr != null)
            {
                // A DisplayNameAttribute with a zero-length name triggers generation only when
                // AutoDisplayName is on. With no attribute at all, the property name is kept as
                // is.
                if (attr.DisplayName.Length != 0)
                    displayName = attr.DisplayName;
                else if (this.AutoDisplayName)
                    displayName = AutoCreateDisplayName(prop.Name);
            }
            return displayName;
        }

        private static string AutoCreateDisplayName(string propertyName)
        {
            StringBuilder sb = new StringBuilder();

            // Inserts a space before each capital from the third character on, unless the previous
            // character is also a capital. For example, "FreqSpanHz" becomes "Freq Span Hz", while
            // "RFPower" stays "RFPower" because its P follows F.
            for (int i = 0; i < propertyName.Length; i++)
            {
                // First character will always be written to output.
                if (i > 1)
                {
                    // If this new segment is capitalized then add a space
                    if (char.IsUpper(propertyName[i]))
                        if (!char.IsUpper(sb[sb.Length - 1]))
                            sb.Append(' ');
                }

                // Finally append the character to the string
                sb.Append(propertyName[i]);
            }
            string displayName = sb.ToString();
            return displayName;
        }

        #endregion

        /// <summary>
        /// Returns the converter unchanged unless it is an ExpandableObjectConverter that is not
        /// already wrapped, so repeated calls never wrap twice; a null converter comes back null.
        /// </summary>
        public static TypeConverter GetReadOnlyConverter(TypeConverter converter)
        {
            TypeConverter result = converter;
            ExpandableObjectConverter expandable = converter as ExpandableObjectConverter;
            ReadOnlyExpandableObjectConverter readOnly = converter as ReadOnlyExpandableObjectConverter;
            if (expandable != null && readOnly == null)
            {
                result = new ReadOnlyExpandableObjectConverter(expandable);
            }
            return result;
        }

        /// <summary>
        /// Forwards every overridden TypeConverter member to the wrapped converter, except
        /// CanConvertFrom, which answers true for any source type.
        /// </summary>
        private class ReadOnlyExpandableObjectConverter : ExpandableObjectConverter
        {
            private ExpandableObjectConverter originalConverter;

            public ReadOnlyExpandableObjectConverter(ExpandableObjectConverter originalConverter)
            {
                if (originalConverter == null) throw new ArgumentNullException("originalConverter");
                this.originalConverter = originalConverter;
            }

            #region TypeConverter Overrides

            // always return true for CanConvertFrom for EBL visa descriptor editor
            // without it, user will get format error when fill absolute path
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return true;
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return this.originalConverter.CanConvertTo(context, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                return this.originalConverter.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                return this.originalConverter.ConvertTo(context, culture, value, destinationType);
            }

            public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
            {
                return this.originalConverter.CreateInstance(context, propertyValues);
            }

            /// <summary>
            /// Two wrappers are equal when their wrapped converters are equal, and GetHashCode
            /// follows the wrapped converter to match; a wrapper never equals the unwrapped
            /// converter itself.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool isEqual = false;
                ReadOnlyExpandableObjectConverter converter = obj as ReadOnlyExpandableObjectConverter;
                if (converter != null)
                {
                    isEqual = this.originalConverter.Equals(converter.originalConverter);
                }
                return isEqual;
            }

            public override int GetHashCode()
            {
                return this.originalConverter.GetHashCode();
            }

            public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
            {
                return this.originalConverter.GetCreateInstanceSupported(context);
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                return this.originalConverter.GetProperties(context, value, attributes);
            }

            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                return this.originalConverter.GetPropertiesSupported(context);
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return this.originalConverter.GetStandardValues(context);
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return this.originalConverter.GetStandardValuesExclusive(context);
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return this.originalConverter.GetStandardValuesSupported(context);
            }

            public override bool IsValid(ITypeDescriptorContext context, object value)
            {
                return this.originalConverter.IsValid(context, value);
            }

            public override string ToString()
            {
                return this.originalConverter.ToString();
            }

            #endregion
        }
    }
}
