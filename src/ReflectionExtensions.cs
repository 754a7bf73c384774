/*
 * Extension methods that answer attribute queries on properties and methods through shared
 * PropertyAttributesProvider and MethodAttributesProvider instances, rather than calling
 * reflection directly. The property overloads return all attributes, those assignable to a given
 * type, a single attribute, or whether one is present. The method overloads offer only the single
 * and presence queries.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Agilent.SS.Framework
{
    public static class ReflectionExtensions
    {
        public static Attribute[] AllCustomAttribute(this PropertyInfo propertyInfo, Type type)
        {
            // Asking for Attribute itself returns the provider's array unfiltered; otherwise only
            // attributes whose runtime type is the given type or derives from it are kept.
            var val = Singleton<PropertyAttributesProvider>.Instance.Attributes(propertyInfo, true);
            if (type == typeof(Attribute)) return val;

            return val.Where(x => type.IsAssignableFrom(x.GetType())).ToArray();
        }

        public static T[] AllCustomAttribute<T>(this PropertyInfo propertyInfo) where T : Attribute
        {
            var val = AllCustomAttribute(propertyInfo, typeof(T));
            // The null check covers the unfiltered case, where the provider's array is passed
            // through as it is.
            return val == null ? null : val.OfType<T>().ToArray();
        }

        public static T CustomAttribute<T>(this PropertyInfo propertyInfo) where T : Attribute
        {
            var val = Singleton<PropertyAttributesProvider>.Instance.Attribute(propertyInfo, typeof(T)) as T;
            return val;
        }

        public static Attribute CustomAttribute(this PropertyInfo propertyInfo, Type type)
        {
            var val = Singleton<PropertyAttributesProvider>.Instance.Attribute(propertyInfo, type);
            return val;
        }

        public static bool ContainsAttribute(this PropertyInfo propertyInfo, Type attributeType)
        {
            var val = Singleton<PropertyAttributesProvider>.Instance.Contains(propertyInfo, attributeType);
            return val;
        }

        public static T CustomAttribute<T>(this MethodInfo methodInfo) where T : Attribute
        {
            var val = Singleton<MethodAttributesProvider>.Instance.Attribute(methodInfo, typeof(T)) as T;
            return val;
        }

        public static Attribute CustomAttribute(this MethodInfo methodInfo, Type type)
        {
            var val = Singleton<MethodAttributesProvider>.Instance.Attribute(methodInfo, type);
            return val;
        }

        public static bool ContainsAttribute(this MethodInfo methodInfo, Type attributeType)
        {
            var val = Singleton<MethodAttributesProvider>.Instance.Contains(methodInfo, attributeType);
            return val;
        }
    }
}
