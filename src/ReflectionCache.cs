using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Caches per-type reflection data in s_typeCache. Entries are added under s_syncObject and are
    /// never removed.
    /// </summary>
    public static class ReflectionCache
    {
        /// <summary>
        /// Returns the first SettingIdAttribute id when one is present, and otherwise the property
        /// name.
        /// </summary>
        public static string GetPropertyId(PropertyInfo prop)
        {
            var attrs = prop.AllCustomAttribute(typeof(SettingIdAttribute));
            if (attrs is null || attrs.Length == 0)
                return prop.Name;
            else
                return (attrs[0] as SettingIdAttribute).Id;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when no SettingIdAttribute is present.
        /// </summary>
        public static IEnumerable<string> GetAliasIds(PropertyInfo prop)
        {
            var attrs = prop.AllCustomAttribute(typeof(SettingIdAttribute));
            if (attrs is null || attrs.Length == 0)
                return null;
            else
                return (attrs[0] as SettingIdAttribute).AliasIds;
        }

        /// <summary>
        /// Gets the type of the save recall value property.
        /// </summary>
        /// <returns></returns>
        public static PropertyInfo GetSaveRecallValueTypeProperty(Type type, string settingName)
        {
            // Only value-type and string properties are considered. The first one whose setting id
            // matches settingName, directly or through an alias, is returned, or null if none
            // matches.
            return GetSaveRecallProperties(type).Where(item => item.PropertyType.IsValueType || item.PropertyType == typeof(string)).FirstOrDefault(subItem => GetSettingId(subItem, settingName) != string.Empty);
        }
        /// <summary>
        /// Gets the save recall properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>Returns the save-recall properties.</returns>
        public static IEnumerable<PropertyInfo> GetSaveRecallProperties(Type type)
        {
            // Read-write properties marked XmlIgnore are excluded from save and recall.
            var properties = ReflectionCache.GetTypeItem(type).GetReadWriteProperties();
            List<PropertyInfo> saveProperties = new List<PropertyInfo>();

            foreach (var propInfo in properties)
            {
                var attributes = propInfo.AllCustomAttribute(typeof(XmlIgnoreAttribute));
                if (attributes != null && attributes.Length > 0)
                {
                    continue;
                }

                saveProperties.Add(propInfo);
            }

            return saveProperties;
        }

        /// <summary>
        /// Gets the setting id.
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="oldId"></param>
        /// <returns></returns>
        public static string GetSettingId(PropertyInfo prop, string oldId)
        {
            var attrs = prop.AllCustomAttribute(typeof(SettingIdAttribute));
            if (attrs is null || attrs.Length == 0)
            {
                // Names are compared ignoring case. An empty string signals no match.
                return string.Compare(prop.Name, oldId, true) == 0 ? prop.Name : string.Empty;
            }
            else
            {
                SettingIdAttribute attr = attrs[0] as SettingIdAttribute;
                // The id is compared ignoring case, but aliases are checked with Contains, which
                // depends on how AliasIds compares. An alias match returns the current id.
                if (string.Compare(attr.Id, oldId, true) == 0)
                    return attr.Id;
                else if (attr.AliasIds.Contains(oldId))
                    return attr.Id;
                else return string.Empty;
            }
        }

        /// <summary>
        /// This object guards writes to s_typeCache and the attribute provider calls.
        /// </summary>
        private static object s_syncObject = new object();

        // Replaced, never modified in place, so lock-free readers always see a complete dictionary.
        private static volatile Dictionary<Type, TypeItem> s_typeCache = new Dictionary<Type, TypeItem>();

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object CreateInstance(Type type)
        {
            TypeItem typeItem = null;
            // The lookup is done without the lock. CreateTypeItem checks again under the lock, so
            // only one item is added per type.
            if (!s_typeCache.TryGetValue(type, out typeItem))
            {
                typeItem = CreateTypeItem(type);
            }

            return typeItem.CreateInstance();
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="arg">The arg.</param>
        /// <returns></returns>
        public static object CreateInstance(Type type, object arg)
        {
            TypeItem typeItem = null;
            if (!s_typeCache.TryGetValue(type, out typeItem))
            {
                typeItem = CreateTypeItem(type);
            }

            return typeItem.CreateInstance(arg);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="arg0">The arg0.</param>
        /// <param name="arg1">The arg1.</param>
        /// <returns></returns>
        public static object CreateInstance(Type type, object arg0, object arg1)
        {
            TypeItem typeItem = null;
            if (!s_typeCache.TryGetValue(type, out typeItem))
            {
                typeItem = CreateTypeItem(type);
            }

            return typeItem.CreateInstance(arg0, arg1);
        }

        /// <summary>
        /// Registers the constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TArgument"></typeparam>
        /// <param name="type">The type.</param>
        /// <param name="func">The func.</param>
        public static void RegisterConstructor<T, TArgument>(Type type, Func<TArgument, T> func)
        {
            TypeItem typeItem = GetTypeItem(type);
            // The first registration wins. Later registrations for the same type are ignored.
            if (typeItem.oneArgConstructorInvoker is null)
                typeItem.oneArgConstructorInvoker = new ConstructorInvoker<T, TArgument>(func);
        }

        /// <summary>
        /// Registers the constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TArgument0"></typeparam>
        /// <typeparam name="TArgument1"></typeparam>
        /// <param name="type">The type.</param>
        /// <param name="func">The func.</param>
        public static void RegisterConstructor<T, TArgument0, TArgument1>(Type type, Func<TArgument0, TArgument1, T> func)
        {
            TypeItem typeItem = GetTypeItem(type);
            // The first registration wins. Later registrations for the same type are ignored.
            if (typeItem.twoArgConstructorInvoker is null)
                typeItem.twoArgConstructorInvoker = new ConstructorInvoker<T, TArgument0, TArgument1>(func);
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo[] GetProperties(Type type)
        {
            return GetTypeItem(type).GetProperties();
        }

        /// <summary>
        /// Gets the read write properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo[] GetReadWriteProperties(Type type)
        {
            return GetTypeItem(type).GetReadWriteProperties();
        }

        /// <summary>
        /// Gets the class properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo[] GetClassProperties(Type type)
        {
            return GetTypeItem(type).GetClassProperties();
        }

        /// <summary>
        /// Gets the list properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo[] GetListProperties(Type type)
        {
            return GetTypeItem(type).GetListProperties();
        }

        /// <summary>
        /// Gets the leaf properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo[] GetLeafProperties(Type type)
        {
            return GetTypeItem(type).GetLeafProperties();
        }

        /// <summary>
        /// Gets the item property.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo GetItemProperty(Type type)
        {
            return GetTypeItem(type).ItemProperty;
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static PropertyInfo GetProperty(Type type, string name)
        {
            return GetTypeItem(type).GetProperty(name);
        }

        /// <summary>
        /// Gets the property item.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static PropertyItem GetPropertyItem(Type type, string name)
        {
            return GetTypeItem(type).GetPropertyItem(name);
        }

        /// <summary>
        /// Gets the property items.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyItem[] GetPropertyItems(Type type)
        {
            return GetTypeItem(type).GetPropertyItems();
        }

        /// <summary>
        /// Gets the methods.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static MethodInfo[] GetMethods(Type type)
        {
            return GetTypeItem(type).GetMethods();
        }

        /// <summary>
        /// Gets the static methods.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static MethodInfo[] GetStaticMethods(Type type)
        {
            return GetTypeItem(type).GetStaticMethods();
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="parameterTypes">The parameter types.</param>
        /// <returns></returns>
        public static MethodInfo GetMethod(Type type, string name, Type[] parameterTypes)
        {
            TypeItem typeItem = null;
            if (!s_typeCache.TryGetValue(type, out typeItem))
            {
                typeItem = CreateTypeItem(type);
            }

            return typeItem.GetMethod(name, parameterTypes);
        }

        /// <summary>
        /// Gets the method item.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="parameterTypes">The parameter types.</param>
        /// <returns></returns>
        public static MethodItem GetMethodItem(Type type, string name, Type[] parameterTypes)
        {
            TypeItem typeItem = null;
            if (!s_typeCache.TryGetValue(type, out typeItem))
            {
                typeItem = CreateTypeItem(type);
            }

            return typeItem.GetMethodItem(name, parameterTypes);
        }

        /// <summary>
        /// Gets the custom attributes.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static Attribute[] GetCustomAttributes(Type type)
        {
            return GetTypeItem(type).GetCustomAttributes();
        }

        /// <summary>
        /// Gets the custom attributes.
        /// </summary>
        /// <param name="propertyInfo">The property info.</param>
        /// <returns></returns>
        public static Attribute[] GetCustomAttributes(PropertyInfo propertyInfo)
        {
            Attribute[] atts;
            lock (s_syncObject)
            {
                // Attribute lookups are serialized on the shared lock.
                atts = Singleton<PropertyAttributesProvider>.Instance.Attributes(propertyInfo, true);
            }
            return atts;
        }

        /// <summary>
        /// Gets the custom attributes.
        /// </summary>
        /// <param name="methodInfo">The method info.</param>
        /// <returns></returns>
        public static Attribute[] GetCustomAttributes(MethodInfo methodInfo)
        {
            Attribute[] atts;
            lock (s_syncObject)
            {
                atts = Singleton<MethodAttributesProvider>.Instance.Attributes(methodInfo, true);
            }
            return atts;
        }

        /// <summary>
        /// Gets the list type item.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        internal static TypeItem GetTypeItem(Type type)
        {
            TypeItem typeItem = null;
            // This is double-checked: a cache hit avoids the lock, and the second check under the
            // lock stops two threads from adding the same key.
            if (!s_typeCache.TryGetValue(type, out typeItem))
            {
                lock (s_syncObject)
                {
                    if (!s_typeCache.TryGetValue(type, out typeItem))
                    {
                        Type typeLookup = type;
                        // Concrete proxy types are described by their base type, but they are
                        // cached under the proxy type itself.
                        if (typeof(Agilent.SS.Framework.DynamicProxy.IProxyTargetProvider).IsAssignableFrom(type)
                            && !type.IsInterface)
                        {
                            typeLookup = type.BaseType;
                        }

                        typeItem = new TypeItem(typeLookup);
                        s_typeCache = new Dictionary<Type, TypeItem>(s_typeCache) { { type, typeItem } };
                    }
                }
            }

            return typeItem;
        }

        /// <summary>
        /// This duplicates GetTypeItem's lookup, but always takes the lock.
        /// </summary>
        private static TypeItem CreateTypeItem(Type type)
        {
            TypeItem typeItem = null;
            lock (s_syncObject)
            {
                if (!s_typeCache.TryGetValue(type, out typeItem))
                {
                    Type typeLookup = type;
                    if (typeof(Agilent.SS.Framework.DynamicProxy.IProxyTargetProvider).IsAssignableFrom(type)
                        && !type.IsInterface)
                    {
                        typeLookup = type.BaseType;
                    }

                    typeItem = new TypeItem(typeLookup);
                    s_typeCache = new Dictionary<Type, TypeItem>(s_typeCache) { { type, typeItem } };
                }
            }

            return typeItem;
        }
    }
}
