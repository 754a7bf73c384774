/*
 * Base PropertyDescriptor that puts user overrides on top of the base metadata. UserDisplayName
 * and UserCategory replace the base name and category when they are set. A bit field holds the
 * read-only flag and a description flag. Owner, when set, takes the place of the component passed
 * to the reset and serialization checks. ShouldSerializeValue decides whether a value differs from
 * its default by checking, in order, a per-component ParameterState, the DefaultValue property,
 * then DefaultStringAttribute or PresetValueAttribute. String defaults are compared through the
 * property's TypeConverter, using the invariant culture and a minimal TypeDescriptorContext.
 */
#region Using
using System;
using System.ComponentModel;
using System.Globalization;
#endregion

namespace Agilent.SS.Framework
{
	public abstract class BasePropertyDescriptor : PropertyDescriptor
	{
        /// <summary>
        /// Minimal context handed to the TypeConverter: it exposes only the component and this
        /// descriptor, has no container or services, and OnComponentChanging returns false.
        /// </summary>
        class TypeDescriptorContext : ITypeDescriptorContext
        {
            object instance;
            PropertyDescriptor pd;

            public TypeDescriptorContext(object instance, PropertyDescriptor pd)
            {
                this.instance = instance;
                this.pd = pd;
            }

            #region ISite 成员

            public IContainer Container
            {
                get { return null; }
            }

            public object Instance
            {
                get { return instance; }
            }

            public void OnComponentChanged() { }

            public bool OnComponentChanging()
            {
                return false;
            }

            #endregion

            #region ITypeDescriptorContext 成员

            public PropertyDescriptor PropertyDescriptor
            {
                get { return pd; }
            }

            #endregion

            #region IServiceProvider 成员

            public object GetService(Type serviceType)
            {
                return null;
            }

            #endregion
        }

		#region Fields

		/// <summary>
		/// Bit 1 is the read-only flag and bit 2 is HasUserDescription; each setter sets or clears
		/// only its own bit.
		/// </summary>
		Int32Bits bits;
		
		#endregion

		#region Properties

		public override string Category
		{
			get 
			{
                string category = base.Category;
                if (UserCategory != null)
                {
                    category = UserCategory;
                }
                return category;
			}
		}

        public string UserDisplayName { get; set; }

        public string UserCategory { get; set; }

        public object DefaultValue { get; set; }

		public override bool IsReadOnly
		{
			get { return IsPropertyReadOnly; }
		}

		public bool IsPropertyReadOnly
		{
            get { return (1 & (int)bits) == 1; }
            set { bits = (value) ? (Int32Bits)((int)bits | 1) : (Int32Bits)((int)bits & ~1); }
        }

        internal bool HasUserDescription
		{
            get { return (2 & (int)bits) == 2; }
            set { bits = (value) ? (Int32Bits)((int)bits | 2) : (Int32Bits)((int)bits & ~2); }
		}

        public object Owner { get; set; }

        public TypeConverter UserConverter { get; set; }

        public object UserEditor { get; set; }

        public override string DisplayName
        {
            get
            {
                string name = base.DisplayName;
                if (UserDisplayName != null)
                {
                    name = UserDisplayName;
                }

                return name;
            }
        }

		#endregion
		
		#region Construction

		protected BasePropertyDescriptor(string name, Attribute[] attributes) : base(name, attributes)
		{
		}
		
		#endregion
		
		#region Methods

		/// <summary>
		/// Writes DefaultValue to Owner if Owner is set, else to the component; when DefaultValue
		/// is null nothing changes.
		/// </summary>
		public override void ResetValue(object component)
		{
			if (Owner != null)
			{
				component = Owner;
			}
            if (DefaultValue != null)
            {
                SetValue(component, DefaultValue);
            }
		}

		public override bool ShouldSerializeValue(object component)
		{
			if (Owner != null)
			{
				component = Owner;
			}
            //
            // DefaultValueAttribute, DefaultStringAttribute, PresetValueAttribute can not be mixed.
            //

			bool result = true;
			// A null value always counts as serializable; the default checks run only for non-null
			// values.
			object val = this.GetValue(component);
            if (val != null)
            {
                // A ParameterState found for the component and property takes precedence over
                // DefaultValue and the attributes. If both of its defaults are empty, result stays
                // true.
                ParameterState state = Note.Instance.GetParameterState(component, this.Name);
                if (state != null)
                {
                    // DefaultString优先级高于DefaultValue
                    if (!string.IsNullOrEmpty(state.DefaultString))
                    {
                        result = NotMatchDefaultString(component, val, state.DefaultString);
                    }
                    else if (state.DefaultValue != null)
                    {
                        result = !val.Equals(state.DefaultValue);
                    }
                }
                else
                {
                    if (DefaultValue != null)
                    {
                        result = !val.Equals(DefaultValue);
                    }
                    else
                    {
                        // Reached only when there is no ParameterState and no DefaultValue;
                        // DefaultStringAttribute wins over PresetValueAttribute.
                        DefaultStringAttribute attr = this.Attributes[typeof(DefaultStringAttribute)] as DefaultStringAttribute;
                        PresetValueAttribute attr1 = this.Attributes[typeof(PresetValueAttribute)] as PresetValueAttribute;
                        if (attr != null)
                        {
                            result = NotMatchDefaultString(component, val, attr.Value);
                        }
                        else if (attr1 != null)
                        {
                            result = !val.Equals(attr1.Value);
                        }
                    }
                }
            }
			
			return result;
		}

        /// <summary>
        /// Returns true when val differs from defaultString. The plain ToString comparison stands
        /// only if there is no converter or the conversion throws FormatException. Otherwise the
        /// converter's invariant-culture string decides: a converter turning true into On matches a
        /// default of On, even though ToString gives True.
        /// </summary>
        private bool NotMatchDefaultString(object component, object val, string defaultString)
        {
            bool result = val.ToString() != defaultString;
            if (this.Converter != null)
            {
                try
                {
                    TypeDescriptorContext context = new TypeDescriptorContext(component, this);
                    string defaultStringTmp = this.Converter.ConvertTo(context, CultureInfo.InvariantCulture, val, typeof(string)) as string;
                    result = !defaultString.Equals(defaultStringTmp);
                }
                catch (System.FormatException)
                { 
                }
                
            }
            return result;
        }

		public override bool CanResetValue(object component)
		{
			if (Owner != null)
			{
				component = Owner;
			}
            // GetValue returning null counts as differing from a set DefaultValue.
            return DefaultValue != null && !object.Equals(GetValue(component), DefaultValue);
		}
		#endregion
	}
}
