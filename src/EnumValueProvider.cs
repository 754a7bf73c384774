namespace Agilent.SS.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// The EnumValueProvider class.
    /// </summary>
    public class EnumValueProvider : Singleton<EnumValueProvider>
    {
        /// <summary>
        /// Dictionary.
        /// </summary>
        private Dictionary<string, Enum> enumDict = new Dictionary<string, Enum>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumValueProvider"/> class.
        /// </summary>
        private EnumValueProvider()
        {
        }

        /// <summary>
        /// Gets an enum value.
        /// </summary>
        /// <param name="assembly">Assembly.</param>
        /// <param name="enumTypeName">Enum Type name.</param>
        /// <param name="enumValueName">Value name.</param>
        /// <returns>Enum value.</returns>
        public Enum GetEnumValue(Assembly assembly, string enumTypeName, string enumValueName)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            if (enumTypeName == null)
            {
                throw new ArgumentNullException("enumTypeName");
            }

            if (enumValueName == null)
            {
                throw new ArgumentNullException("enumValueName");
            }

            Enum value = null;
            string key = enumTypeName + "." + enumValueName;

            // Keys join type and value names with a dot, and the cache has no lock, so concurrent
            // first lookups can clash on Add.
            if (!this.enumDict.TryGetValue(key, out value))
            {
                // The type name must be namespace-qualified; an unknown name gives a null type and
                // Enum.Parse then throws ArgumentNullException.
                Type type = assembly.GetType(enumTypeName);
                // The value name is matched case-insensitively, but the key keeps the caller's
                // casing, so "red" and "Red" are cached as separate entries.
                value = (Enum)Enum.Parse(type, enumValueName, true);
                this.enumDict.Add(key, value);
            }

            return value;
        }
    }
}
