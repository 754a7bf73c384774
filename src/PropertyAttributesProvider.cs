/*
 * Answers attribute queries for properties from a cache that holds one AttributeItem per
 * PropertyInfo, built on first request and then reused. The item for an overriding property also
 * pulls in its base property's attributes through this same provider.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Agilent.SS.Framework
{
   public class PropertyAttributesProvider : Singleton<PropertyAttributesProvider>
    {
        private PropertyAttributesProvider()
        {
        }

        /// <summary>
        /// Also the lock object in GetAttributeItem.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Reflection.PropertyInfo, AttributeItem> dict = new System.Collections.Generic.Dictionary<System.Reflection.PropertyInfo, AttributeItem>();

        public bool Contains(System.Reflection.PropertyInfo propertyInfo, System.Type attributeType)
        {
            return Attribute(propertyInfo, attributeType) != null;
        }

        public System.Attribute Attribute(System.Reflection.PropertyInfo propertyInfo, System.Type attributeType)
        {
            return GetAttributeItem(propertyInfo).FindAttribute(attributeType);
        }

        public System.Attribute[] Attributes(System.Reflection.PropertyInfo propertyInfo, bool inherit)
        {
            AttributeItem attributeItem = GetAttributeItem(propertyInfo);
            // With inherit true the list includes the attributes of the overridden base property.
            return (inherit ? attributeItem.AllAttributes : attributeItem.Attributes);
        }

        /// <summary>
        /// Entries are never removed; the dictionary is locked, so concurrent first calls build a
        /// single item.
        /// </summary>
        internal AttributeItem GetAttributeItem(System.Reflection.PropertyInfo propertyInfo)
        {
            lock (dict)
            {
                if (dict.ContainsKey(propertyInfo))
                    return dict[propertyInfo];
                // For an override, this constructor calls back here for the base property on the
                // same thread; the lock is reentrant, so the nested call proceeds.
                AttributeItem attributeItem = new AttributeItem(propertyInfo);
                dict[propertyInfo] = attributeItem;
                return attributeItem;
            }
        }
    }
}
