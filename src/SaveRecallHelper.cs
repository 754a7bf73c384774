/*
 * Saves a settings object into an XML element tree and recalls it again. Saving writes a version,
 * the object under its type's short name, and then a TypeInfo collection that records the extra
 * types by name, assembly and full name. Recall reads TypeInfo first and resolves those entries
 * back into a name-to-Type dictionary, and only then reads the object, so type names in the XML
 * can be resolved. The byte variants compress the XML or decompress it first, and the file
 * variants go through XDocument. FindType resolves a type from an assembly name, first among
 * loaded assemblies and then among DLL files under the executing assembly's folder, caching what
 * it finds in the singleton instance.
 */
using Agilent.SS.Framework.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Provides helper methods for saving / recalling settings.
    /// </summary>
    public class SaveRecallHelper : Singleton<SaveRecallHelper>
    {
        /// <summary>
        /// Save writes the version as a root attribute, while SaveToXDocument writes it through
        /// Write with a fixed "1.0".
        /// </summary>
        internal const String VersionName = "Version";
        internal const String TypeInfoName = "TypeInfo";

        /// <summary>
        /// Holds only the assemblies FindType resolved, keyed by the requested name, so a name that
        /// failed is searched again on each call.
        /// </summary>
        Dictionary<String, Assembly> asmDict;
        /// <summary>
        /// Caches, per assembly, the filtered MarshalByRefObject-derived types that FindType uses
        /// when looking up by short name.
        /// </summary>
        Dictionary<Assembly, Type[]> asmTypeCache;
        /// <summary>
        /// Stays null until FindAssemblyNames first runs, and the list is never rebuilt after that.
        /// </summary>
        List<String> allAssemblyNames;

        /// <summary>
        /// Leaves allAssemblyNames null so the folder scan is deferred, and the static methods
        /// reach this instance through Singleton&lt;SaveRecallHelper&gt;.Instance.
        /// </summary>
        protected SaveRecallHelper()
        {
            asmDict = new Dictionary<string, Assembly>();
            asmTypeCache = new Dictionary<Assembly, Type[]>();
        }

        #region I/O operation with ASLX

        /// <summary>
        /// Writes in a fixed order: the version attribute, the object and its xsi type, then an
        /// optional MethodContext. TypeInfo comes last, so it records whatever
        /// context.Settings.ExtraTypes holds once the object is written.
        /// </summary>
        public static XElementContext Save(String rootName, Type type, object settings, SerializationSettings serializationSettings)
        {
            if (rootName == null) throw new ArgumentNullException("rootName");
            if (settings == null) throw new ArgumentNullException("settings");

            // With no settings given, defaults are written out as well, whereas RecallFromBytes
            // builds plain default settings.
            if (serializationSettings == null)
                serializationSettings = new SerializationSettings { SerializeDefaultValue = true };

            var context = new XElementContext(rootName, serializationSettings);
            context.WriteAttribute(VersionName, serializationSettings.Version);
            context.Write(type.Name, type, settings);
            context.SetXsi(type.Name);

            if (serializationSettings.MethodContext != null)
            {
                context.Write("MethodContext", serializationSettings.MethodContext);
            }

            context.Write(TypeInfoName, BuildTypeInfoCollection(context.Settings.ExtraTypes));
            return context;
        }

        /// <summary>
        /// TypeInfo must be read before the object, so that its resolved types are merged into
        /// context.Settings.ExtraTypes when the object is read. Entries whose name is already
        /// present are kept as they are.
        /// </summary>
        public static object Recall(Type type, XElementContext context)
        {
            var typeinfoCollection = context.Read(TypeInfoName, new Collection<TypeInfo>());
            UpdateTypeDictionary(typeinfoCollection, context.Settings.ExtraTypes, null);

            var obj = context.Read(type.Name, type);

            // If the stored value is not a MethodContext, the as cast yields null, and that null
            // overwrites any MethodContext already set.
            context.Settings.MethodContext = context.Read("MethodContext", typeof(MethodContext)) as MethodContext;
            return obj;
        }


        /// <summary>
        /// Writes the XML without indentation into outputStream, and Function.Compress then fills
        /// memoryStream, whose contents are returned.
        /// </summary>
        public static byte[] SaveToBytes(String rootName, Type type, object settings, SerializationSettings serializationSettings)
        {
            var context = Save(rootName, type, settings, serializationSettings);

            byte[] xmlBytes;
            using (var memoryStream = new MemoryStream())
            using (var outputStream = new MemoryStream())
            {
                XmlHelper helper = new XmlHelper(outputStream);
                helper.Indented = false;
                helper.Save(context);
                Function.Compress(outputStream, memoryStream);// compress original XML
                xmlBytes = memoryStream.ToArray();
            }
            return xmlBytes;
        }

        /// <summary>
        /// Reverses SaveToBytes: it decompresses, parses with the given settings and then goes
        /// through Recall.
        /// </summary>
        public static object RecallFromBytes(Type settingsType, byte[] array, SerializationSettings serializationSettings)
        {
            if (serializationSettings == null) serializationSettings = new SerializationSettings();

            var xmlBytes = Function.Decompress(array);
            var helper = new XmlHelper(serializationSettings);
            var context = helper.Load(xmlBytes);
            var obj = SaveRecallHelper.Recall(settingsType, context);
            return obj;
        }

        /// <summary>
        /// The root element is named after settingsType.Name, and each xmlAttributes entry becomes
        /// an attribute of that root.
        /// </summary>
        public static void SaveToFile(String fileName, Type settingsType, Object settings, Type[] extraTypes, params String[] xmlAttributes)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            var xdoc = SaveToXDocument(settingsType.Name, settingsType, settings, extraTypes, xmlAttributes);
            xdoc.Save(fileName);
        }

        public static object RecallFromFile(String fileName, Type settingsType, Type[] extraTypes)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            // A missing file throws, but any failure while loading or recalling is caught, and the
            // method then returns null.
            if (!File.Exists(fileName)) throw new FileNotFoundException("File not found.");
            object obj = null;
            try
            {
                var xdoc = XDocument.Load(fileName);
                obj = SaveRecallHelper.RecallFromXDocument(settingsType, xdoc, extraTypes);
            }
            catch { }
            return obj;
        }

        /// <summary>
        /// Writes the version element, the object, its xsi type and TypeInfo built from
        /// ExtraTypeDictionary, and then adds the optional root attributes.
        /// </summary>
        public static XDocument SaveToXDocument(String rootName, Type settingsType, Object settings, Type[] extraTypes, params String[] xmlAttributes)
        {
            if (settingsType == null) throw new ArgumentNullException("settingsType");
            if (settings == null) throw new ArgumentNullException("settings");

            XElementContext2 context = new XElementContext2(rootName);
            context.Write(VersionName, "1.0");
            context.Write(settingsType.Name, settingsType, settings);
            context.SetXsi(settingsType.Name);

            context.Write(TypeInfoName, BuildTypeInfoCollection(context.ExtraTypeDictionary));
            XDocument doc = new XDocument(context.Element);
            if (xmlAttributes != null)
            {
                // One format applies to the whole array: if any non-null entry contains '=', every
                // entry is parsed as name=value. Otherwise entries are taken as alternating name
                // and value.
                bool AttributeFormat = xmlAttributes.Any(s => ((s != null) && s.Contains('=')));
                if (AttributeFormat)
                {
                    // Source format

                    // "mask=sub-system" -> "mask", "sub-system"
                    // "mask = sub-system" -> "mask", "sub-system"
                    // "mask=" -> "mask", ""
                    // "mask     =    sub-system    " -> "mask", "sub-system"
                    // "   mask     =    sub-system    " -> "mask", "sub-system"

                    foreach (var e in xmlAttributes)
                    {
                        // Null entries are skipped only in name=value mode.
                        if (e == null)
                        {
                            continue;
                        }

                        // Splits on every '=', so "a=b=c" gives name "a" and value "b", and "c" is
                        // dropped.
                        var nameValuePair = e.Split('=');
                        var name = nameValuePair[0].Replace(" ", ""); // we can't have spaces in attribute name
                        var value = nameValuePair.Length >= 2 ? nameValuePair[1].Trim() : string.Empty; // avoid IndexOutOfRange

                        // we shall add it anyway
                        doc.Root.Add(new XAttribute(name, value));
                    }
                }
                else
                {
                    // Odd-length arrays leave the last name without a value, so {"a","1","b"}
                    // gives a="1" and b="".
                    for (int i = 0; i < xmlAttributes.Length; i += 2)
                    {
                        var name = xmlAttributes[i].Replace(" ", ""); // we can't have spaces in attribute name
                        var value = i + 1 < xmlAttributes.Length ? xmlAttributes[i + 1].Trim() : string.Empty; // avoid IndexOutOfRange

                        // we shall add it anyway
                        doc.Root.Add(new XAttribute(name, value));
                    }
                }
            }
            return doc;
        }

        public static object RecallFromXDocument(Type settingsType, XDocument doc, Type[] extraTypes = null)
        {
            if (settingsType == null) throw new ArgumentNullException("settingsType");
            if (doc == null) throw new ArgumentNullException("doc");

            // Only a first node that is an element is used, so a leading comment or processing
            // instruction makes this return null.
            XElement xroot = doc.FirstNode as XElement;
            if (xroot == null) return null;

            // read machine settings
            XElementContext2 context = new XElementContext2(xroot);
            // TypeInfo is read first so ExtraTypeDictionary is set before the object is read.
            var typeinfoCollection = context.Read(TypeInfoName, new Collection<TypeInfo>());
            context.ExtraTypeDictionary = BuildTypeDictionary(typeinfoCollection, extraTypes);
            object obj = context.Read(settingsType.Name, settingsType);
            return obj;
        }

        /// <summary>
        /// Returns an empty collection for a null dictionary. Each entry keeps the dictionary key
        /// as Name, which can differ from the type's own Name, together with the assembly's simple
        /// name and the type's full name.
        /// </summary>
        public static Collection<TypeInfo> BuildTypeInfoCollection(IDictionary<String, Type> extraTypeDictionary)
        {
            var typeCollection = new Collection<TypeInfo>();
            if (extraTypeDictionary != null)
            {
                var typeInfoCollection =
                    from kvp in extraTypeDictionary
                    select new TypeInfo
                    {
                        Name = kvp.Key,
                        AssemblyName = kvp.Value.Assembly.GetName().Name,
                        FullName = kvp.Value.FullName
                    };

                typeCollection.AddRange(typeInfoCollection);
            }
            return typeCollection;
        }

        /// <summary>
        /// Creates a new dictionary and fills it from the saved TypeInfo entries and then from
        /// extraTypes.
        /// </summary>
        public static Dictionary<String, Type> BuildTypeDictionary(Collection<TypeInfo> typeInfoCollection, Type[] extraTypes)
        {
            var dict = new Dictionary<string, Type>();
            UpdateTypeDictionary(typeInfoCollection, dict, extraTypes);
            return dict;
        }

        /// <summary>
        /// Skips entries whose Name is already a key, and adds each resolved type under its own
        /// Name. extraTypes are appended last, and only if typeInfoCollection is not null.
        /// </summary>
        static void UpdateTypeDictionary(Collection<TypeInfo> typeInfoCollection, Dictionary<String, Type> dict, Type[] extraTypes)
        {
            if (typeInfoCollection != null)
            {
                // Any exception stops the loop, keeps the entries added so far, and is swallowed
                // along with skipping extraTypes.
                try
                {
                    foreach (var e in typeInfoCollection)
                    {
                        if (dict.ContainsKey(e.Name))
                            continue;

                        // Goes through the singleton, so the assembly and type caches are shared
                        // by every recall.
                        Type type = Singleton<SaveRecallHelper>.Instance.FindType(e.AssemblyName, e.Name, e.FullName);
                        if (type != null)
                        {
                            if (!dict.ContainsKey(type.Name))
                                dict.Add(type.Name, type);
                        }
                    }
                    UpdateTypeDictionary(dict, extraTypes);
                }
                catch { }
            }
        }

        /// <summary>
        /// When short names collide, the first type wins, whether it came from the dictionary or
        /// from extraTypes. A null extraTypes does nothing.
        /// </summary>
        public static void UpdateTypeDictionary(Dictionary<String, Type> dict, IEnumerable<Type> extraTypes)
        {
            if (extraTypes == null)
                return;
            foreach (Type type in extraTypes)
            {
                if (!dict.ContainsKey(type.Name))
                {
                    dict.Add(type.Name, type);
                }
            }
        }

        /// <summary>
        /// The type dictionary is used to look up types by name, either for saving (/e:type) or recalling (xsi:type) intermediate results.
        /// 
        /// It is rebuilt from the target types of the app assembly that are not derived directly from MarshalByRefObject.
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="appAssembly"></param>
        public static void RebuildTypeDictionary(Dictionary<String, Type> dict, Assembly appAssembly)
        {
            // Clears first, so if no loader exists for appAssembly the dictionary is left empty.
            dict.Clear();
            // 1. Look for ProxyGen AssemblyLoader generated from appAssembly
            AssemblyLoaderBase loader = ProxyGenerator.GetSingleton().GetAssemblyLoader(appAssembly);
            if (loader != null)
            {
                // 2. Filter out marshaled by reference types
                IEnumerable<Type> types = loader.TargetTypes.Where(t => t.BaseType != typeof(MarshalByRefObject));
                // 3. Update type dictionary
                UpdateTypeDictionary(dict, types);
            }
        }

        /// <summary>
        /// Finds type for recall, given assembly name, short type name and full type name.
        /// </summary>
        /// <param name="asmName">Assembly name.</param>
        /// <param name="shortTypeName">Short type name (for compatibility reason).</param>
        /// <param name="fullTypeName">Full name type.</param>
        /// <returns>The type of fullTypeName (long type name).</returns>
        public Type FindType(String asmName, String shortTypeName, string fullTypeName)
        {
            // Set early only when several assemblies match, and step 2 then reuses the type found
            // there.
            Type targetType = null;
            Assembly asm = null;

            // 1. Try find in cache
            if (!asmDict.TryGetValue(asmName, out asm))
            {
                // 1.0 Try find assembly already loaded in domain
                Assembly[] currentAsm = AppDomain.CurrentDomain.GetAssemblies();
                var list = currentAsm.Where(asmItem =>
                {
                    // The new platform generates assembly names by appending prefix suffixes or
                    // other convention. The new assembly name pattern is
                    // 
                    //     original_assembly_name.generated.dll
                    //
                    // We need to strip off generated part when searching for user libraries.
                    var name = asmItem.GetName().Name;
                    // This is a prefix match, so asmName "Foo" also picks up a loaded "FooBar".
                    return name.StartsWith(asmName, StringComparison.OrdinalIgnoreCase)
                        && !name.EndsWith(".Generated.dll", StringComparison.OrdinalIgnoreCase);
                }).ToList();

                // 1.1 Find in all assembly names
                if (list.Count == 0)
                {
                    // Files are scanned only when no loaded assembly matched.
                    var allNames = FindAssemblyNames();
                    foreach (String fileName in allNames)
                    {
                        // The file name must begin with asmName, followed by up to three word
                        // characters and then .dll or .exe. With asmName "Foo", "Foo.dll" and
                        // "Foo_x.dll" match but "FooBarX.dll" does not.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(fileName), "^" + System.Text.RegularExpressions.Regex.Escape(asmName) + @"\w{0,3}(\.dll|\.exe)", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            continue;
                        try
                        {
                            // Load failures are swallowed. The loop stops at the first assembly
                            // loaded, so this step adds at most one.
                            Assembly asm1 = Assembly.LoadFrom(fileName);
                            if (asm1 != null) list.Add(asm1);
                        }
                        catch { }
                        if (list.Count > 0) break;
                    }
                }

                // 1.2 Select from found list
                if (list.Count == 1)
                {
                    asm = list[0];
                }
                else if (list.Count > 1)
                {
                    // With several candidates, the first one defining fullTypeName is chosen. If
                    // none does, asm stays null, nothing is cached and null is returned.
                    targetType = null;
                    foreach (Assembly curAsm in list)
                    {
                        targetType = curAsm.GetType(fullTypeName);
                        if (targetType != null)
                        {
                            asm = curAsm;
                            break;
                        }
                    }
                }

                // 1.3 Update cache
                if (asm != null)
                {
                    // Later calls with the same asmName go straight to this assembly and skip the
                    // scan.
                    asmDict.Add(asmName, asm);
                }
            }

            // 2. If assembly is found, try find type inside it.
            if (asm != null)
            {
                // 2.0 Try find type by full name
                if (targetType == null)
                    targetType = asm.GetType(fullTypeName);

                // 2.1 We don't want derived type
                if (targetType == null)
                {
                    // 2.1.0 Before we find type, check if there is any cached types
                    Type[] types = null;
                    // The fallback covers types that derive from MarshalByRefObject through an
                    // intermediate base but not Component. They are computed once per assembly.
                    if (!asmTypeCache.TryGetValue(asm, out types))
                    {
                        types = (from t in asm.GetTypes()
                                 where t.IsSubclassOf(typeof(MarshalByRefObject))
                                     && t.BaseType != typeof(MarshalByRefObject)
                                     && !t.IsSubclassOf(typeof(System.ComponentModel.Component))
                                 select t).ToArray();
                        asmTypeCache.Add(asm, types);
                    }
                    
                    // 2.1.1 Only search for top level type
                    if (types != null)
                    {
                        // Matches by short name only and takes the first hit.
                        targetType = (from t in types
                                      where t.Name == shortTypeName
                                      select t).FirstOrDefault();
                    }
                }
            }

            // Null when no assembly was resolved or no type matched.
            return targetType;
        }

        /// <summary>
        /// Find all assembly names resides in the execution directory, and all sub folders.
        /// </summary>
        /// <returns></returns>
        public List<String> FindAssemblyNames()
        {
            // Computed once from the folder of the executing assembly's CodeBase, with duplicate
            // paths removed.
            if (allAssemblyNames == null)
            {
                String path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                List<String> list = new List<String>();
                FindAssemblieNamesRecursive(path, list);
                allAssemblyNames = list.Distinct().ToList();
            }
            return allAssemblyNames;
        }

        /// <summary>
        /// Resurive method to search assemblies in folder.
        /// </summary>
        /// <param name="path">Search path.</param>
        /// <param name="list">List of found assemblies.</param>
        private void FindAssemblieNamesRecursive(String path, List<String> list)
        {
            // Collects DLL paths in this folder and then recurses into every subfolder, at any
            // depth.
            list.AddRange(Directory.GetFiles(path, "*.dll"));
            String[] dirs = System.IO.Directory.GetDirectories(path);
            foreach (string dir in dirs)
            {
                FindAssemblieNamesRecursive(dir, list);
            }
        }

        #endregion
    }
}
