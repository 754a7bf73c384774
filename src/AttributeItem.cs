/*
 * Gathers and caches the custom attributes of one property or method so they can be looked up by
 * type. For a property that overrides a base property, its own attributes are joined with the base
 * property's list, which is fetched back through PropertyAttributesProvider so each level is built
 * once. For a method, the runtime's inherited lookup supplies the full list. Attributes holds the
 * element's own set and AllAttributes the full set. FindAttribute answers from a table keyed by
 * type, which it keeps filling as it resolves base types or records misses.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Reflection;

    internal class AttributeItem
    {
        /// <summary>
        /// Maps an attribute type to the first instance of exactly that type, or to a non-Attribute
        /// marker that records a miss.
        /// </summary>
        private System.Collections.Hashtable attributeTable;

        public System.Attribute[] Attributes { get; private set; }

        public System.Attribute[] AllAttributes { get; private set; }

        internal AttributeItem(System.Reflection.PropertyInfo propertyInfo)
        {
            System.Attribute[] attributes = propertyInfo.GetCustomAttributes(typeof(System.Attribute), true) as System.Attribute[];
            System.Type declaringType = propertyInfo.DeclaringType;
            System.Attribute[] overriddenPropertyAttributes = null;
            System.Reflection.MethodAttributes methodAttributes;
            System.Type baseType;
            System.Reflection.PropertyInfo baseProperty;
            if (declaringType.IsSubclassOf(typeof(object)) && propertyInfo.CanRead)
            {
                methodAttributes = propertyInfo.GetGetMethod(true).Attributes;
                // A virtual getter without the new-slot flag marks an override, and only then are
                // base types searched.
                if ((methodAttributes & System.Reflection.MethodAttributes.Virtual) == System.Reflection.MethodAttributes.Virtual &&
                    (methodAttributes & System.Reflection.MethodAttributes.VtableLayoutMask) != System.Reflection.MethodAttributes.VtableLayoutMask)
                {
                    baseType = declaringType.BaseType;
                    for (; baseType != typeof(object); baseType = baseType.BaseType)
                    {
                        // The nearest base type that declares the name wins, and its list already
                        // includes attributes from further up.
                        baseProperty = ReflectionCache.GetProperty(baseType, propertyInfo.Name);
                        if (baseProperty != null)
                        {
                            overriddenPropertyAttributes = PropertyAttributesProvider.Instance.Attributes(baseProperty, true);
                            break;
                        }
                    }
                }
            }
            // Own attributes come first, so in the table below an own attribute hides a base
            // attribute of the same exact type.
            System.Attribute[] allAttributes = (overriddenPropertyAttributes == null ? attributes : attributes.Concat(overriddenPropertyAttributes).ToArray());
            System.Collections.Hashtable filerTable = new System.Collections.Hashtable();
            for (int i = 0; i < allAttributes.Length; i++)
            {
                System.Type type = allAttributes[i].GetType();
                if (filerTable[type] == null)
                    filerTable[type] = allAttributes[i];
            }
            this.Attributes = attributes;
            this.AllAttributes = allAttributes;
            this.attributeTable = filerTable;
        }

        internal AttributeItem(System.Reflection.MethodInfo methodInfo)
        {
            System.Attribute[] allAttributes = methodInfo.GetCustomAttributes(typeof(System.Attribute), true) as System.Attribute[];
            System.Collections.Hashtable filerTable = new System.Collections.Hashtable();
            for (int i = 0; i < allAttributes.Length; i++)
            {
                System.Type type = allAttributes[i].GetType();
                if (filerTable[type] == null)
                    filerTable[type] = allAttributes[i];
            }
            // The own set is read without inheritance, while the table and AllAttributes use the
            // inherited list.
            this.Attributes = methodInfo.GetCustomAttributes(typeof(System.Attribute), false) as System.Attribute[];
            this.AllAttributes = allAttributes;
            this.attributeTable = filerTable;
        }

        internal System.Attribute FindAttribute(System.Type attributeType)
        {
            object attribute = attributeTable[attributeType];
            System.Attribute directAttribute = attribute as System.Attribute;
            if (directAttribute != null)
                return directAttribute;

            // A sealed type has no subtypes, so an exact miss is final; a non-null entry that is
            // not an Attribute is a cached miss.
            if (attributeType.IsSealed || attribute != null)
                return null;

            // Asking for a base attribute type returns the first attribute that derives from it,
            // and that result is cached under the requested type.
            for (int i = 0; i < AllAttributes.Length; i++)
            {
                if (attributeType.IsAssignableFrom(AllAttributes[i].GetType()))
                {
                    attributeTable[attributeType] = AllAttributes[i];
                    return AllAttributes[i];
                }
            }
            attributeTable[attributeType] = string.Empty;
            return null;
        }

    }
}
