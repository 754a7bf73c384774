/*
 * Answers attribute queries for methods from a cache that holds one AttributeItem per MethodInfo,
 * built on first request and then reused. Contains, Attribute and Attributes all go through
 * GetAttributeItem, and Attributes picks the inherited or the own list by its flag.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class MethodAttributesProvider : Singleton<MethodAttributesProvider>
    {
        private MethodAttributesProvider()
        {
        }

        /// <summary>
        /// Also serves as the lock object in GetAttributeItem, so lookups and inserts are
        /// serialized.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Reflection.MethodInfo, AttributeItem> dict = new System.Collections.Generic.Dictionary<System.Reflection.MethodInfo, AttributeItem>();

        public bool Contains(System.Reflection.MethodInfo methodInfo, System.Type attributeType)
        {
            // True for an exact attribute type match, or for any attribute assignable to the
            // requested type.
            return Attribute(methodInfo, attributeType) != null;
        }

        public System.Attribute Attribute(System.Reflection.MethodInfo methodInfo, System.Type attributeType)
        {
            return GetAttributeItem(methodInfo).FindAttribute(attributeType);
        }

        public System.Attribute[] Attributes(System.Reflection.MethodInfo methodInfo, bool inherit)
        {
            AttributeItem attributeItem = GetAttributeItem(methodInfo);
            // With inherit true this returns own plus inherited attributes; with false, only those
            // declared on the method itself.
            return (inherit ? attributeItem.AllAttributes : attributeItem.Attributes);
        }

        /// <summary>
        /// Entries are never removed; access to the dictionary is locked, so each item is built
        /// once.
        /// </summary>
        internal AttributeItem GetAttributeItem(System.Reflection.MethodInfo methodInfo)
        {
            lock (dict)
            {
                if (dict.ContainsKey(methodInfo))
                    return dict[methodInfo];
                AttributeItem attributeItem = new AttributeItem(methodInfo);
                dict[methodInfo] = attributeItem;
                return attributeItem;
            }
        }
    }
}
