using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Xml.Serialization;
using Agilent.SS.Framework.DynamicProxy;
using System.Reflection;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Caches one XmlSerializer per settings type and set of proxied assemblies, since building a
    /// serializer is expensive.
    /// </summary>
    public class XmlSerializerCache : Singleton<XmlSerializerCache>
    {
        Dictionary<string, XmlSerializer> dict;
        protected XmlSerializerCache()
        {
            dict = new Dictionary<string, XmlSerializer>();
        }

        public static XmlSerializer GetXmlSerializer(Type settingsType, params Assembly[] assemblies)
        {
            return XmlSerializerCache.Instance.GetXmlSerializerInternal(settingsType, assemblies);
        }

        private XmlSerializer GetXmlSerializerInternal(Type settingsType, params Assembly[] assemblies)
        {
            if (settingsType == null) throw new ArgumentNullException("settingsType");
            if (assemblies == null) throw new ArgumentNullException("assemblies");

            // The settings type's own assembly is always searched; Union drops duplicates of it.
            Assembly[] ownAssembly = { settingsType.Assembly };
            IEnumerable<Assembly> searchedAssemblies = ownAssembly.Union(assemblies);
            
            List<Type> targetTypes = new List<Type>();

            StringBuilder typeNameString = new StringBuilder(settingsType.AssemblyQualifiedName);
            foreach (var a in searchedAssemblies)
            {
                //Settings is polymorphic. 
                //All the types in their assembly are all possible derived type of Settings.
                //On the other hand, Measurement is not polymorphic.
                //So we need to find the types that really used by Settings. 
                AssemblyLoaderBase loader = ProxyGenerator.GetSingleton().GetAssemblyLoader(a);
                if (loader != null)
                {
                    IEnumerable<Type> aTypes = 
                        (from t in loader.TargetTypes
                        where t.BaseType != typeof(MarshalByRefObject)
                        select t);
                    targetTypes.AddRange(aTypes);

                    // Key is the assembly-qualified type name followed by each proxied assembly name,
                    // each preceded by '|'; assemblies without a loader add nothing.
                    string name = loader.Assembly.GetName().Name;
                    typeNameString.Append('|').Append(name);
                }
            }
            
            string key = typeNameString.ToString();
            XmlSerializer xs = null;
            // The dictionary is locked so concurrent first calls for the same key add it once.
            lock (dict)
            {
                if (!dict.TryGetValue(key, out xs))
                {
                    xs = new XmlSerializer(settingsType, targetTypes.ToArray());
                    dict.Add(key, xs);
                }
            }
            return xs;
        }
    }
}
