using System.ComponentModel;
using System;
using System.Collections;
using System.Reflection;
using System.Globalization;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Kept out of renaming because settings editors find this converter by its type name through
    /// reflection.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class EnumDescConverter : EnumConverter
    {
        /// <summary>
        /// Holds only values whose exact type is enumType; when it is empty, the editor falls back
        /// to every value of the enum.
        /// </summary>
        private ArrayList m_values;
        private Type enumType;
        
        public Array ValidValues
        {
            get
            {
                return m_values.ToArray(enumType);
            }
            set
            {
                // A null assignment is ignored, so the old list stays. Set an empty array to clear
                // it.
                if (value != null)
                {
                    m_values.Clear();
                    for (int i = 0; i < value.Length; i++)
                    {
                        object v = value.GetValue(i);
                        // Values of any other type, including the underlying integer, are dropped
                        // without a message.
                        if (v != null && v.GetType() == enumType)
                        {
                            m_values.Add(v);
                        }
                    }
                }
            }
        }

        public static string GetEnumDescription(object value)
        {
            Type enumType = value.GetType();
            string name = value.ToString();
            return GetEnumDescription(enumType, name);
        }

        /// <summary>
        /// If the name is not a field of the type, the name itself is returned unchanged.
        /// </summary>
        public static string GetEnumDescription(Type type, string name)
        {
            // Check that the passed type is valid
            if (type == null)
                throw new ArgumentNullException("type");

            // Try to get the type member for the passed name
            FieldInfo fieldInfo = type.GetField(name);

            // Set the return string as the member name
            string returnString = name;

            // If the member type is found then get the elements System.ComponentModel.DescriptionAttribute
            if (fieldInfo != null)
            {
                // A DescriptionAttribute wins and ends the loop. A GuiName LongForm is only taken
                // when no DescriptionAttribute comes first.
                Attribute[] attributes = fieldInfo.GetCustomAttributes(typeof(Attribute), true) as Attribute[];
                foreach (Attribute attribute in attributes)
                {
                    DescriptionAttribute description = attribute as DescriptionAttribute;

                    // If the element has a Description Attribute then return that instead
                    if (description != null)
                    {
                        returnString = description.Description;
                        break;
                    }

                    // allow GuiName to show text to GUI
                    if (attribute.GetType().ToString() == "Agilent.Cdf.Api.UI.GuiNameAttribute")
                    {
                        string guiname = Function.GetProperty(attribute, "LongForm") as string;
                        if (guiname != null) returnString = guiname;
                    }
                }
            }
            return returnString;
        }

        public static string[] GetAllEnumDescriptions(Type type)
        {
            // Check that the passed type is valid
            if (type == null)
                throw new ArgumentNullException("type");

            // Get all the types members defined in the passed enum
            Array enumValues = Function.GetEnumValues(type);

            // Create a temporary list to collect the descriptions in
            ArrayList descriptionList = new ArrayList();
            
            // For each value try and get a description. The value of a 
            // type member can be obtain by casting it to an enum.
            foreach (Enum value in enumValues)
            {
                // Get the description of the current value
                string description = GetEnumDescription(value);
                descriptionList.Add(description);
            }

            // Convert the list to a string array 
            string[] returnArray = descriptionList.ToArray(typeof(string)) as string[];

            return returnArray;
        }

        /// <summary>
        /// This is the reverse of GetEnumDescription. A DescriptionAttribute, a GuiName LongForm or
        /// the plain field name each gives a match, and the first field that matches wins.
        /// </summary>
        public static object GetEnumValue(Type type, string description)
        {
            // Get the fields of the type
            FieldInfo[] members = type.GetFields();
                        
            foreach (FieldInfo field in members)
            {
                // Unlike GetEnumDescription, this does not look at inherited attributes. A
                // duplicate description resolves to the field declared first.
                Attribute[] attributes = (Attribute[])field.GetCustomAttributes(typeof(Attribute), false);
                foreach (Attribute attribute in attributes)
                {
                    DescriptionAttribute da = attribute as DescriptionAttribute;
                    if (da != null && da.Description == description)
                    {
                        // The argument is ignored for a static field, and enum members are static
                        // fields.
                        return field.GetValue(field.Name);
                    }

                    if (attribute.GetType().ToString() == "Agilent.Cdf.Api.UI.GuiNameAttribute")
                    {
                        string guiname = Function.GetProperty(attribute, "LongForm") as string;
                        if (guiname == description) return field.GetValue(field.Name);
                    }
                }

                if (field.Name == description) return field.GetValue(field.Name);
            }

            // otherwise return the same description by default
            return description;
        }

        #region "TypeConverter overrides"
        public EnumDescConverter(System.Type type) : base(type)
        {
            enumType = type;
            m_values = new ArrayList();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // When an object needs to convert description as text
            string v = value as string;
            // An enum value is shown by its description, not by its member name.
            if (value is Enum && destinationType == typeof(string))
            {
                return EnumDescConverter.GetEnumDescription(value);
            }
            // When a .NET type string with a name needs to be converted for an object
            else if (v != null && destinationType == typeof(string))
            {
                // A string is treated as a member name of enumType and is turned into its
                // description.
                return EnumDescConverter.GetEnumDescription(enumType, v);
            }

            // default behavior
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {            
            string v = value as string;
            if (v != null)
            {
                return GetEnumValue(enumType, v);
            }
            else if (value is Enum)
            {
                // An enum passed in comes back as its description string, not as an enum value.
                return GetEnumDescription(value);
            }

            // default case
            return base.ConvertFrom(context, culture, value);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // When ValidValues was never set with a matching value, every value of the enum is
            // offered.
            if (m_values.Count == 0) return base.GetStandardValues(context);
            else return new StandardValuesCollection(m_values);
        }
        #endregion
    }
}
