using System;
using Agilent.Cdf.Api;
using System.Linq;
using System.Reflection;
using Agilent.Cdf.Api.UI;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using Agilent.Cdf.Api.ApplicationFramework;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// Extensions for EnumType
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// Retrieve the scpi name (short form) for an enum
        /// </summary>
        /// <param name="enumValue">Enum value</param>
        /// <returns>string ie. 70MHZ</returns>
        public static string ScpiName(this Enum enumValue)
        {
            // Returns null when the field has no ScpiNameAttribute.
            string scpiName = null;
            Type enumType = enumValue.GetType();
            // Looks up the enum member by its name. A value with no named member, such as a flags
            // combination or an undefined number, gives a null field and throws here.
            FieldInfo fieldValue = enumType.GetField(enumValue.ToString());
            // The array is created with the attribute type, so the as-cast succeeds and the Length
            // check can rely on it.
            Object[] scpiNameValue = fieldValue.GetCustomAttributes(typeof(ScpiNameAttribute), true) as ScpiNameAttribute[];

            if (scpiNameValue.Length > 0)
            {
                scpiName = ((ScpiNameAttribute)scpiNameValue[0]).ShortForm;               
            }

            return scpiName;
        }


        /// <summary>
        /// Retrieve the scpi name (long form) for an enum
        /// </summary>
        /// <param name="enumValue">Enum value</param>
        /// <returns>string ie. 7.0E7</returns>
        public static string ScpiNameLongForm(this Enum enumValue)
        {
            // Same lookup as ScpiName but returns the long form; null when no attribute is
            // present.
            string scpiName = null;
            Type enumType = enumValue.GetType();
            FieldInfo fieldValue = enumType.GetField(enumValue.ToString());
            Object[] scpiNameValue = fieldValue.GetCustomAttributes(typeof(ScpiNameAttribute), true) as ScpiNameAttribute[];

            if (scpiNameValue.Length > 0)
            {
                scpiName = ((ScpiNameAttribute)scpiNameValue[0]).LongForm;
            }

            return scpiName;
        }
        
    }

    /// <summary>
    /// Extension for Datalement
    /// </summary>
    public static class DataElementExtensions
    {
        /// <summary>
        /// Extension tor set a value to the dataelement
        /// </summary>
        /// <param name="dataElement">Datalement</param>
        /// <param name="value">Value to set</param>
        public static void SetValue(this DataElement dataElement, object value)
        {
            // Delegates to ScpiNodeCreator so values are set by the same path the SCPI nodes use.
            ScpiNodeCreator.SetDataElementValue(dataElement,value);
        }


        /// <summary>
        /// Retreive the value from the DataElement
        /// </summary>
        /// <param name="dataElement">Datalement</param>
        /// <returns>Object value of the datalement</returns>
        [Obsolete("This method is out of date.")]
        public static object GetValue(this DataElement dataElement)
        {
            return ScpiNodeCreator.GetDataElementValue(dataElement);
        }

    
    }
}
