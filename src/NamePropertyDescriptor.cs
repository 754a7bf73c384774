/*
 * Wraps an existing PropertyDescriptor so a property grid can show it under its own display name,
 * while reads and writes go to a resolved component through a cached PropertyItem. GetValue and
 * SetValue both unwrap ProxyTypeDescriptor arguments and let a set Owner replace the component.
 * Values with an expandable converter are handed out wrapped in a new ProxyTypeDescriptor, and
 * SetValue unwraps them again. Name, type, attributes and editor come from the wrapped descriptor
 * unless user overrides are set.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
namespace Agilent.SS.Framework
{
    public class NamePropertyDescriptor : BasePropertyDescriptor
    {
        PropertyDescriptor target;
        /// <summary>
        /// Resolved on the first GetValue or SetValue from that call's component type and property
        /// name. It is reused afterwards, even for components of another type.
        /// </summary>
        PropertyItem propertyItem;
        public NamePropertyDescriptor(string displayName, PropertyDescriptor target, Attribute[] attributes)
            : base(displayName, attributes)
        {
            if (target == null) throw new ArgumentNullException("target");
            this.target = target;

            // Attributes is overridden to return the wrapped descriptor's attributes, so target
            // must already be assigned here. DefaultValueAttribute wins over PresetValueAttribute,
            // and with neither present DefaultValue stays null.
            this.IsPropertyReadOnly = target.IsReadOnly;
            this.DefaultValue = null;

            var defaultValue = this.Attributes[typeof(System.ComponentModel.DefaultValueAttribute)] as System.ComponentModel.DefaultValueAttribute;
            var presetValue = this.Attributes[typeof(PresetValueAttribute)] as PresetValueAttribute;
            if (defaultValue != null)
            {
                this.DefaultValue = defaultValue.Value;
            }
            else if (presetValue != null)
            {
                DefaultValue = presetValue.Value;
            }
        }



        public override void SetValue(object component, object value)
        {
            var proxyContext = component as ProxyTypeDescriptor;
            if (proxyContext != null) component = proxyContext.Target;

            // When Owner is set, it replaces whatever component the grid passed, including an
            // unwrapped proxy target.
            if (Owner != null) component = Owner;

            if (propertyItem == null) propertyItem = ReflectionCache.GetPropertyItem(component.GetType(), target.Name);

            var v = value as ProxyTypeDescriptor;
            if (v != null) value = v.Target;

            propertyItem.SetValue(component, value);
            OnValueChanged(component, EventArgs.Empty);
        }

        public override object GetValue(object component)
        {
            var proxyContext = component as ProxyTypeDescriptor;
            if (proxyContext != null) component = proxyContext.Target;
            if (Owner != null) component = Owner;

            if (propertyItem == null) propertyItem = ReflectionCache.GetPropertyItem(component.GetType(), target.Name);

            Object o = null;
            // Components whose type does not derive from the wrapped descriptor's ComponentType
            // read as null rather than being passed to the PropertyItem.
            if (component != null && target.ComponentType.IsAssignableFrom(component.GetType()))
                o = propertyItem.GetValue(component);

            // Non-null values of an expandable property that do not describe themselves are
            // wrapped in a ProxyTypeDescriptor, so their child properties also appear through the
            // proxy layer.
            if (o == null)
                return o;
            else if (Converter is ExpandableObjectConverter && (!(o is System.ComponentModel.ICustomTypeDescriptor)))
                return new ProxyTypeDescriptor(o);
            else
                return o;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj == this) return true;

            NamePropertyDescriptor item = obj as NamePropertyDescriptor;
            // Two descriptors are equal when their category, display name and wrapped descriptor
            // all match. GetHashCode uses only the wrapped descriptor, so equal instances hash
            // alike.
            return item != null && Category == item.Category && DisplayName == item.DisplayName && item.target.Equals(target);
        }


        #region implement of BasePropertyDescriptor
        public override bool CanResetValue(object component)
        {
            // Reset is offered only when a default exists and the current value differs from it. A
            // null current value against a non-null default counts as different.
            return this.DefaultValue != null && !this.DefaultValue.Equals(GetValue(component));
        }
        public override Type ComponentType
        {
            get
            {
                return target.ComponentType;
            }
        }

        public override AttributeCollection Attributes
        {
            get
            {
                return target.Attributes;
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                // Replacements match the converter's exact type, so subclasses of these converters
                // are returned unchanged.
                if (UserConverter != null) return UserConverter;

                if (target.Converter != null)
                {
                    var targetConvert = target.Converter.GetType();

                    // 更正 BaseConverter(Enum Converter)
                    if (targetConvert.Equals(typeof(EnumConverter)))
                        return new EnumDescConverter(target.PropertyType);

                    else if (targetConvert.Equals(typeof(Int32Converter)))
                        return new ClipInt32Converter();

                    else if (targetConvert.Equals(typeof(DoubleConverter)))
                        return new ClipDoubleConverter();
                }
                return target.Converter;
            }
        }

        public override string Description
        {
            get
            {
                // With a user description, the text comes from the DescriptionAttribute stored in
                // Note's ParameterState for this property on the owner. If any link along that
                // path is missing, the wrapped descriptor's description is used instead.
                if (!HasUserDescription)
                    return target.Description;
                else
                {
                    var p = this.Owner as Framework.DynamicProxy.IProxyTargetProvider;
                    if (p != null)
                    {
                        // GetParameterState throws ArgumentOutOfRangeException when the proxy
                        // target's type has no property of this name.
                        ParameterState ps = Note.Instance.GetParameterState(this.Owner, Name);
                        if (ps != null)
                        {
                            var data = ps.GetData(typeof(System.ComponentModel.DescriptionAttribute));
                            var attribute = data as System.ComponentModel.DescriptionAttribute;
                            if (attribute != null)
                                return attribute.Description;
                        }
                    }
                }
                return target.Description;
            }
        }

        public override PropertyDescriptorCollection GetChildProperties(object instance, Attribute[] filter)
        {
            return target.GetChildProperties(instance, filter);
        }

        public override object GetEditor(Type editorBaseType)
        {
            if (UserEditor != null) return UserEditor;
            return target.GetEditor(editorBaseType);
        }

        public override bool IsLocalizable
        {
            get { return target.IsLocalizable; }
        }

        public override int GetHashCode() { return target.GetHashCode(); }
        public override string Name
        {
            get { return target.Name; }
        }

        public override string ToString()
        {
            return target.ToString();
        }

        public override Type PropertyType
        {
            get { return target.PropertyType; }
        }
        #endregion
    }
}
