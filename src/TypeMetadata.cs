using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Agilent.SS.Framework
{

    /// <summary>
    /// Constructor delegate caching
    /// </summary>
    /// <typeparam name="T">Type to cache constructors for</typeparam>
    public sealed class ConstructorCache<T>
    {
        /// <summary>
        /// One cache per closed T, shared by all callers of that T. Entries are never removed.
        /// </summary>
        private static Dictionary<Type, TypeItem> s_typeCache = new Dictionary<Type, TypeItem>();

        private static TypeItem GetTypeItem(Type type)
        {
            TypeItem item = null;
            // The lock covers lookup and insert together, so concurrent callers get the same
            // TypeItem for a type.
            lock (s_typeCache)
            {
                if (!s_typeCache.TryGetValue(type, out item))
                {
                    Type tmpType = type;
                    item = new TypeItem(tmpType);
                    s_typeCache.Add(type, item);
                }
            }
            return item;
        }

        private ConstructorCache()
        {
        }

        internal static T CreateInstance(Type type)
        {
            TypeItem item = GetTypeItem(type);
            // The cast throws if the created object is not a T.
            return (T)item.CreateInstance();
        }
    }

    abstract class ConstructorInvoker
    {
        public ConstructorInvoker()
        {
        }

        /// <summary>
        /// The base returns null for every arity. A subclass overrides only the arities it
        /// supports.
        /// </summary>
        public virtual object CreateInstance()
        {
            return null;
        }

        public virtual object CreateInstance(object arg)
        {
            return null;
        }

        public virtual object CreateInstance(object arg0, object arg1)
        {
            return null;
        }
    }

    class ReflectionConstructorInvoker : ConstructorInvoker
    {
        private ConstructorInfo info;

        public ReflectionConstructorInvoker(ConstructorInfo info)
        {
            this.info = info;
        }

        public override object CreateInstance(object arg)
        {
            return info.Invoke(new object[] { arg });
        }

        public override object CreateInstance(object arg0, object arg1)
        {
            return info.Invoke(new object[] { arg0, arg1 });
        }
    }

    class ConstructorInvoker<T> : ConstructorInvoker where T : new()
    {
        public ConstructorInvoker() : base() { }

        public override object CreateInstance()
        {
            // For a value type default(T) is never null, so the boxed default is returned; for a
            // reference type default(T) is null, so new T() runs.
            return default(T) != null ? default(T) : new T();
        }
    }

    class ConstructorInvoker<T, TArgument> : ConstructorInvoker
    {
        private Func<TArgument, T> func;

        public ConstructorInvoker() : base() { }

        public ConstructorInvoker(Func<TArgument, T> func)
            : base()
        {
            this.func = func;
        }

        public override object CreateInstance(object arg)
        {
            return func((TArgument)arg);
        }
    }

    class ConstructorInvoker<T, T0, T1> : ConstructorInvoker
    {
        private Func<T0, T1, T> func;

        public ConstructorInvoker(Func<T0, T1, T> func)
            : base()
        {
            this.func = func;
        }

        public override object CreateInstance(object arg0, object arg1)
        {
            return func((T0)arg0, (T1)arg1);
        }
    }

    /// <summary>
    /// A type metadata object which contains type metadata that have large overhead in reflection.
    /// </summary>
    public class TypeItem
    {
        /// <summary>
        /// Shared empty arrays, so no-argument calls allocate nothing. Callers must not write to
        /// them.
        /// </summary>
        internal static readonly Type[] emptyTypes = new Type[0];
        internal static readonly object[] emptyObjects = new object[0];
        private static MethodItem[] emptyMethodItems = new MethodItem[0];

        private Type realType;

        private ScpiNodeNameAttribute scpiNodeNameOnType;

        internal ConstructorInvoker constructorInvoker;
        internal ConstructorInvoker oneArgConstructorInvoker;
        internal ConstructorInvoker twoArgConstructorInvoker;

        private PropertyItem[] propertyItems;
        private Dictionary<string, PropertyItem> propertyItemDictionary;
        private Dictionary<string, PropertyItem> xmlPropertyDictionary;


        private PropertyInfo[] properties;


        private PropertyInfo itemProperty;
        private PropertyInfo[] leafProperties;

        private MethodInfo[] methods;
        private MethodInfo[] staticMethods;
        private Hashtable methodTable;
        Attribute[] typeAttributes;


        /// <summary>
        /// Gets the real type.
        /// </summary>
        public Type RealType { get { return realType; } }

        internal TypeBits Bits { get; private set; }

        /// <summary>
        /// Gets "Item" property info.
        /// </summary>
        public PropertyInfo ItemProperty 
        { 
            get 
            {
                // The initialized bit lets a missing "Item" property be cached as null without
                // querying reflection again on every get.
                if (itemProperty == null && (Bits & TypeBits.ItemPropertyInitialized) != TypeBits.ItemPropertyInitialized)
                {
                    itemProperty = realType.GetProperty("Item");
                    Bits |= TypeBits.ItemPropertyInitialized;
                }
                return itemProperty; 
            } 
        }

        /// <summary>
        /// Gets the class level scpi node element.
        /// </summary>
        public ScpiNodeNameAttribute ScpiNodeName
        {
            get
            {
                // The bit marks the lookup as done, so a type without the attribute keeps
                // returning null without a second scan.
                if ((Bits & TypeBits.ScpiNodeNameInitialized) == 0)
                {
                    var attrs = (ScpiNodeNameAttribute[])realType.GetCustomAttributes(typeof(ScpiNodeNameAttribute), true);
                    if (attrs.Length > 0)
                    {
                        // Only the first attribute found is kept. Inherited attributes count
                        // because inherit is true.
                        scpiNodeNameOnType = attrs[0];
                    }
                    Bits |= TypeBits.ScpiNodeNameInitialized;
                }
                return scpiNodeNameOnType;
            }
        }

        /// <summary>
        /// Creates a new instance of type item from given type.
        /// </summary>
        /// <param name="type"></param>
        public TypeItem(Type type)
        {
            this.realType = type;
        }

        /// <summary>
        /// Create an instance using the default constructor.
        /// </summary>
        /// <returns></returns>
        public object CreateInstance()
        {
            if (constructorInvoker == null)
            {
                Type genericTypeInterfaceTemplate = typeof(ConstructorInvoker<>);
                // Builds ConstructorInvoker<realType> by reflection once, so later calls go
                // through the typed invoker instead of ConstructorInfo.Invoke. MakeGenericType
                // throws if realType has no public parameterless constructor, because of the new()
                // constraint.
                Type genericType = genericTypeInterfaceTemplate.MakeGenericType(new Type[] { this.realType });
                ConstructorInfo ctor = genericType.GetConstructor(TypeItem.emptyTypes);
                this.constructorInvoker = ctor.Invoke(TypeItem.emptyObjects) as ConstructorInvoker;
            }
            return this.constructorInvoker.CreateInstance();
        }

        /// <summary>
        /// Create an instance using a one argument constructor.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public object CreateInstance(object arg)
        {
            // The constructor is picked from the first argument's runtime type and then cached.
            // Every later call reuses it, whatever the type of its argument.
            if (this.oneArgConstructorInvoker == null)
            {
                // A null argument has no runtime type to match against, so it is rejected only on
                // the first call. Once the invoker is cached, null is passed straight to the
                // constructor.
                if (arg == null) throw new ArgumentNullException("arg");
                ConstructorInfo info = FindConstructor(arg.GetType()); 
                // No public one-parameter constructor accepts the argument's type.
                if (info == null) throw new ArgumentOutOfRangeException("arg");
                this.oneArgConstructorInvoker = new ReflectionConstructorInvoker(info);
            }
            return this.oneArgConstructorInvoker.CreateInstance(arg);
        }

        /// <summary>
        /// Create an instance using a two argument constructor.
        /// </summary>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <returns></returns>
        public object CreateInstance(object arg0, object arg1)
        {
            // As with the one-argument case, the first pair of argument types fixes the
            // constructor used from then on.
            if (this.twoArgConstructorInvoker == null)
            {
                if (arg0 == null) throw new ArgumentNullException("arg0");
                if (arg1 == null) throw new ArgumentNullException("arg1");
                ConstructorInfo info = FindConstructor(arg0.GetType(), arg1.GetType());
                if (info == null) throw new ArgumentOutOfRangeException("arg0");
                this.twoArgConstructorInvoker = new ReflectionConstructorInvoker(info);
            }
            return this.twoArgConstructorInvoker.CreateInstance(arg0, arg1);
        }

        /// <summary>
        /// Find a constructor with one parameter.
        /// </summary>
        /// <param name="argType"></param>
        /// <returns></returns>
        private ConstructorInfo FindConstructor(Type argType)
        {
            var constructors = realType.GetConstructors();
            for (int i = 0; i < constructors.Length; ++i)
            {
                var pars = constructors[i].GetParameters();
                // Returns the first match in GetConstructors order, and that order is not
                // guaranteed. A parameter of a base type or interface matches a derived argument,
                // e.g. a (object) constructor matches a string argument.
                if (pars.Length == 1 && pars[0].ParameterType.IsAssignableFrom(argType))
                    return constructors[i];
            }
            return null;
        }

        /// <summary>
        /// Find a constructor with two parameters.
        /// </summary>
        /// <param name="arg0Type"></param>
        /// <param name="arg1Type"></param>
        /// <returns></returns>
        private ConstructorInfo FindConstructor(Type arg0Type, Type arg1Type)
        {
            var constructors = realType.GetConstructors();
            for (int i = 0; i < constructors.Length; ++i)
            {
                var pars = constructors[i].GetParameters();
                // Both parameters must accept their argument's type, position by position.
                if (pars.Length == 2 && pars[0].ParameterType.IsAssignableFrom(arg0Type) && pars[1].ParameterType.IsAssignableFrom(arg1Type))
                    return constructors[i];
            }
            return null;
        }

        /// <summary>
        /// Get the public instance properties.
        /// </summary>
        /// <returns></returns>
        public PropertyInfo[] GetProperties()
        {
            if (properties == null)
            {
                properties = realType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            }
            return properties;
        }


        /// <summary>
        /// Get the public read/write propties.
        /// </summary>
        /// <returns></returns>
        public PropertyInfo[] GetReadWriteProperties()
        {
            return this.GetProperties().Where(pi => pi.CanRead && pi.CanWrite).ToArray();
        }

        /// <summary>
        /// Gets the public read/write class propties. (skips string and Ilist)
        /// </summary>
        /// <returns></returns>
        public PropertyInfo[] GetClassProperties()
        {
            // Read-only and write-only properties are included too. Only string and IList types
            // are excluded, despite "read/write" in the summary.
            PropertyInfo[] values = GetProperties().Where(pi => pi.PropertyType.IsClass &&
                                                                pi.PropertyType != typeof(string) &&
                                                                typeof(IList).IsAssignableFrom(pi.PropertyType) == false).ToArray();
            return values;
        }

        /// <summary>
        /// Gets the public read/write list propties. (IList only)
        /// </summary>
        /// <returns></returns>
        public PropertyInfo[] GetListProperties()
        {
            PropertyInfo[] values = GetProperties().Where(pi => typeof(IList).IsAssignableFrom(pi.PropertyType)).ToArray();
            return values;
        }


        /// <summary>
        /// Gets the leaf properties as an array.
        /// </summary>
        /// <remarks>
        /// The leaf properties are enumerated once because it is very slow to create IEnumerable query.
        /// </remarks>
        /// <returns></returns>
        public PropertyInfo[] GetLeafProperties()
        {
            if (leafProperties == null)
            {
                // Leaf means value type, string, object, or an array of a value type such as
                // int[]. Arrays of strings or classes are not leaves.
                leafProperties = GetProperties().Where(pi => 
                                        pi.PropertyType.IsValueType || 
                                        pi.PropertyType == typeof(string) || 
                                        pi.PropertyType == typeof(object) ||
                                        (pi.PropertyType.IsArray && pi.PropertyType.GetElementType().IsValueType)
                                    ).ToArray();                
            }
            return leafProperties;
        }

        /// <summary>
        /// Get property by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public PropertyInfo GetProperty(string name)
        {
            // Built once from all public instance properties and keyed by property name.
            // ToDictionary throws if two properties share a name.
            if (propertyItemDictionary == null) propertyItemDictionary = GetPropertyItems().ToDictionary(item => item.Property.Name);
            PropertyItem item;
            if (propertyItemDictionary.TryGetValue(name, out item)) return item.Property;
            return null;
        }


        /// <summary>
        /// Gets the public instance methods.
        /// </summary>
        /// <returns></returns>
        public MethodInfo[] GetMethods()
        {
            if (methods == null)
            {
                methods = realType.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            }
            return methods;
        }

        /// <summary>
        /// Gets the public static methods.
        /// </summary>
        /// <returns></returns>
        public MethodInfo[] GetStaticMethods()
        {
            if (staticMethods == null)
            {
                staticMethods = realType.GetMethods(BindingFlags.Static | BindingFlags.Public);
            }
            return staticMethods;
        }

        /// <summary>
        /// Gets the public instance methods.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameterTypes"></param>
        /// <returns></returns>
        public MethodInfo GetMethod(string name, Type[] parameterTypes)
        {
            var item = GetMethodItem(name, parameterTypes);
            return item != null ? item.Method : null;
        }

        /// <summary>
        /// Get the method item for the given name and parameter types
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameterTypes"></param>
        /// <returns></returns>
        public MethodItem GetMethodItem(string name, Type[] parameterTypes)
        {
            // methodTable maps a method name to an array indexed by parameter count. Each slot
            // heads a linked list (through Next) of overloads with that count.
            if (methodTable == null) methodTable = new Hashtable();
            // A null type list means a call with no parameters.
            if (parameterTypes == null) parameterTypes = TypeItem.emptyTypes;

            var methodItems = methodTable[name] as MethodItem[];

            if (methodItems == null)
            {
                var methods = this.GetMethods();
                // Names are compared ordinal and case-sensitive. Sorting by parameter count puts
                // the largest count last, which sizes the array below.
                var items = methods.Where(mi => mi.Name.Equals(name)).
                              Select(mi => new MethodItem(mi)).
                              OrderBy(m => m.GetParameterTypes().Length).ToArray();
                if (items.Length == 1)
                {
                    MethodItem mi = items[0];
                    // A single overload with 2 parameters gives an array of length 3 whose only
                    // filled slot is index 2.
                    methodItems = new MethodItem[mi.GetParameterTypes().Length + 1];
                    methodItems[mi.GetParameterTypes().Length] = mi;
                }
                else if (items.Length > 1)
                {
                    // E.g. Foo(), Foo(int) and Foo(int, string) give an array of length 3. Slots
                    // 0, 1 and 2 each hold one item.
                    methodItems = new MethodItem[items[items.Length - 1].GetParameterTypes().Length + 1];
                    for (int i = 0; i < items.Length; ++i)
                    {
                        int n = items[i].GetParameterTypes().Length;
                        MethodItem mi = items[i];
                        // store the result in an array of linked lists
                        if (n < methodItems.Length)
                        {
                            // Pushes onto the head of the list. Among overloads with the same
                            // count, the one added last is tried first.
                            mi.Next = methodItems[n];
                            methodItems[n] = mi;
                        }
                        else
                        {
                            mi.Next = null;
                        }
                    }
                }
                else
                {
                    // make a method item array of zero elements
                    methodItems = emptyMethodItems;
                }
                // Add throws if the name is already present. The entry is written only after the
                // lookup above found none.
                methodTable.Add(name, methodItems);
            }

            // linear search for method
            if (parameterTypes.Length < methodItems.Length)
            {
                MethodItem item = methodItems[parameterTypes.Length];
                while (item != null)
                {
                    bool match = true;
                    for (int i = 0; i < parameterTypes.Length; ++i)
                    {
                        // Types must be equal exactly. A derived or assignable argument type does
                        // not match, e.g. asking for (string) will not find Foo(object).
                        if (parameterTypes[i] != item.GetParameterTypes()[i])
                        {
                            match = false;
                            break;
                        }
                    }

                    // all parameters match?
                    if (match)
                    {
                        return item;
                    }
                    item = item.Next;
                }
            }
            // not found
            return null;
        }


        /// <summary>
        /// Gets the property items on this type.
        /// </summary>
        /// <returns></returns>
        public PropertyItem[] GetPropertyItems()
        {
            if (propertyItems == null)
            {
                PropertyInfo[] props = GetProperties();
                propertyItems = new PropertyItem[props.Length];
                for (int i = 0; i < props.Length; ++i)
                {
                    propertyItems[i] = new PropertyItem(props[i]);
                }
            }
            return propertyItems;
        }


        /// <summary>
        /// Gets the property item.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public PropertyItem GetPropertyItem(string name)
        {
            if (propertyItemDictionary == null) propertyItemDictionary = GetPropertyItems().ToDictionary(item => item.Property.Name);
            PropertyItem item;
            if (propertyItemDictionary.TryGetValue(name, out item)) return item;
            return null;
        }

        /// <summary>
        /// Gets the property for this xml element name.
        /// </summary>
        /// <remarks>
        /// Returns the following:
        /// PropertyInfo for
        /// 
        /// [XmlElement("Value", Type=typeof(decimal)] public object Value {get;set;}
        /// 
        /// Returns null for
        /// 
        /// [XmlElement("Value", Type=typeof(decimal)] public object Value {get;set;}
        /// [XmlIgnoreAttribute()] public decimal Value {get;set;}
        /// </remarks>
        /// <param name="xmlElementName"></param>
        /// <returns></returns>
        public PropertyItem GetXmlPropertyItem(string xmlElementName)
        {
            // The bit stops rebuilding when the dictionary was already built, even if it matched
            // no properties.
            if (xmlPropertyDictionary == null && (Bits & TypeBits.XmlPropertyDictionaryInitialized) != TypeBits.XmlPropertyDictionaryInitialized)
            {
                // do not serialize (getonly or setonly) or XmlIgnore attributes
                xmlPropertyDictionary = GetPropertyItems().Where(pi => (pi.Bits & (PropertyBits.CanRead | PropertyBits.CanWrite | PropertyBits.XmlIgnore | PropertyBits.XmlElement)) == (PropertyBits.CanReadWrite | PropertyBits.XmlElement)).ToDictionary(pi => { var xe = pi.CustomAttribute<System.Xml.Serialization.XmlElementAttribute>(); return xe != null && !string.IsNullOrEmpty(xe.ElementName) ? xe.ElementName : pi.Property.Name; });
                Bits |= TypeBits.XmlPropertyDictionaryInitialized;
            }

            // linear search for xml name not ok since performance may not be accetable for large number
            if (xmlPropertyDictionary == null) return null;
            
            PropertyItem item;
            if (xmlPropertyDictionary.TryGetValue(xmlElementName, out item)) return item;
             return null;
        }

        /// <summary>
        /// Gets custom attributes on the type.
        /// </summary>
        /// <returns></returns>
        public System.Attribute[] GetCustomAttributes()
        {
            if (typeAttributes == null)
            {
                // Inherited attributes are included, and the array is cached for the life of this
                // item.
                typeAttributes = realType.GetCustomAttributes(true).OfType<Attribute>().ToArray();
            }
            return typeAttributes;
        }
    }

    /// <summary>
    /// Property item which contains cached attribute and invoker objects
    /// </summary>
    public class PropertyItem
    {
        private static Type[] piTypeArray = new Type[] { typeof(PropertyInfo) };

        private AttributeItem attributeItem;
        private TypeItem typeItem;

        /// <summary>
        /// Gets the property info for a given property.
        /// </summary>
        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// Gets the flags for this property.
        /// </summary>
        public PropertyBits Bits { get; private set; }

        /// <summary>
        /// Gets the invoker for this property. (e.g. property as delegate)
        /// </summary>
        public PropertyInvoker Invoker { get; private set; }

        /// <summary>
        /// Gets the TypeItem if this is a non string class.
        /// </summary>
        public TypeItem TypeItem
        {
            get
            {
                if (typeItem == null)
                {
                    var ptype = this.Property.PropertyType;
                    // skip string and enum
                    if (ptype.IsClass && ptype != typeof(string))
                    {
                        typeItem = ReflectionCache.GetTypeItem(ptype);
                    }
                }
                return typeItem;
            }
        }

        internal PropertyItem(PropertyInfo property)
        {
            Property = property;
            this.attributeItem = Singleton<PropertyAttributesProvider>.Instance.GetAttributeItem(property);
            PropertyBits bits = PropertyBits.None;
            if (property.CanRead) bits |= PropertyBits.CanRead;
            if (property.CanWrite) bits |= PropertyBits.CanWrite;
            if (property.PropertyType == typeof(string)) bits |= PropertyBits.IsString;
            if (property.PropertyType.IsValueType) bits |= PropertyBits.IsValueType;
            if (property.PropertyType.IsEnum) bits |= PropertyBits.IsEnum;

            // cache result of xml attributes
            if (attributeItem.FindAttribute(typeof(System.Xml.Serialization.XmlElementAttribute)) != null) bits |= PropertyBits.XmlElement;
            if (attributeItem.FindAttribute(typeof(System.Xml.Serialization.XmlIgnoreAttribute)) != null) bits |= PropertyBits.XmlIgnore;

            // Cache the property invoker if default value is defined. 
            if ((bits & (PropertyBits.CanRead | PropertyBits.CanWrite | PropertyBits.XmlIgnore)) == PropertyBits.CanReadWrite)
            {
                DefaultValueAttribute defaultValueAttribute = attributeItem.FindAttribute(typeof(DefaultValueAttribute)) as DefaultValueAttribute;
                if (defaultValueAttribute != null)
                {
                    bits |= PropertyBits.DefaultValue;
                    // Create the property
                    this.Invoker = CreateInvoker(this.Property, bits);
                    this.Invoker.Initialize(defaultValueAttribute.Value);
                }
            }

            // Assigned last so every flag above, including DefaultValue, is set before anyone
            // reads Bits.
            Bits = bits;
        }

        /// <summary>
        /// gets the property value
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public object GetValue(object target)
        {
            // The invoker is created lazily on first use when no default value forced it earlier.
            if (Invoker == null) Invoker = CreateInvoker(this.Property, this.Bits);
            return this.Invoker.GetValue(target);
        }

        /// <summary>
        /// sets the property value
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public void SetValue(object target, object value)
        {
            if (Invoker == null) Invoker = CreateInvoker(this.Property, this.Bits);
            this.Invoker.SetValue(target, value);
        }

        /// <summary>
        /// Get the value from the source and put it into the target
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void GetAndSet(object source, object target)
        {
            if (Invoker == null) Invoker = CreateInvoker(this.Property, this.Bits);
            this.Invoker.GetAndSet(source, target);
        }

        public string ValueToString(object target)
        {
            if (Invoker == null) Invoker = CreateInvoker(this.Property, this.Bits);
            return Invoker.ValueToString(target);
        }

        public void StringToValue(object target, string text)
        {
            if (Invoker == null) Invoker = CreateInvoker(this.Property, this.Bits);
            Invoker.StringToValue(target, text);
        }

        /// <summary>
        /// Gets a particular custom non-inherited attribute.
        /// </summary>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public bool Contains(Type attributeType)
        {
            return CustomAttribute(attributeType) != null;            
        }

        /// <summary>
        /// Gets a particular custom non-inherited attribute.
        /// </summary>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public System.Attribute CustomAttribute(Type attributeType)
        {
            return this.attributeItem.FindAttribute(attributeType);            
        }

        /// <summary>
        /// Gets a particular custom stonly attribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T CustomAttribute<T>() where T : Attribute
        {
            return this.attributeItem.FindAttribute(typeof(T)) as T;            
        }

        /// <summary>
        /// Gets a array of custom attributes. 
        /// </summary>
        /// <param name="inherit"></param>
        /// <returns></returns>
        public System.Attribute[] CustomAttributes(bool inherit)
        {
            return inherit ? this.attributeItem.AllAttributes : this.attributeItem.Attributes;
        }

        protected static PropertyInvoker CreateInvoker(PropertyInfo property, PropertyBits bits)
        {
            Type invokerType;
            // IsEnum is tested inside the value-type branch because enums are value types.
            // Otherwise they could fall to a numeric invoker.
            if ((bits & PropertyBits.IsValueType) == PropertyBits.IsValueType)
            {
                if ((bits & PropertyBits.IsEnum) == PropertyBits.IsEnum)
                {
                     // Enums go to the general value invoker closed over the enum type, not over
                     // its underlying integer type.
                     invokerType = typeof(ValuePropertyInvoker<,>).MakeGenericType(property.DeclaringType, property.PropertyType);
                }
                else if (property.PropertyType == typeof(double))
                {
                    invokerType = typeof(DoublePropertyInvoker<>).MakeGenericType(property.DeclaringType);
                }
                else if (property.PropertyType == typeof(int))
                {
                    invokerType = typeof(Int32PropertyInvoker<>).MakeGenericType(property.DeclaringType);
                }
                else if (property.PropertyType == typeof(bool))
                {
                    invokerType = typeof(BooleanPropertyInvoker<>).MakeGenericType(property.DeclaringType);
                }
                else if (property.PropertyType == typeof(Int64))
                {
                    invokerType = typeof(Int64PropertyInvoker<>).MakeGenericType(property.DeclaringType);
                }
                else if (property.PropertyType == typeof(UInt64))
                {
                    invokerType = typeof(UInt64PropertyInvoker<>).MakeGenericType(property.DeclaringType);
                }
                else if (property.PropertyType == typeof(UInt32))
                {
                    invokerType = typeof(UInt32PropertyInvoker<>).MakeGenericType(property.DeclaringType);
                }
                else
                {
                    // Other value types, e.g. decimal, DateTime or float, use the general value
                    // invoker.
                    invokerType = typeof(ValuePropertyInvoker<,>).MakeGenericType(property.DeclaringType, property.PropertyType);
                }
            }
            else
            {
                // Reference types, including string, use the general invoker over the declaring
                // and property types.
                invokerType = typeof(PropertyInvoker<,>).MakeGenericType(property.DeclaringType, property.PropertyType);
            }
            // Every invoker chosen above must have a public constructor taking a single
            // PropertyInfo.
            return invokerType.GetConstructor(PropertyItem.piTypeArray).Invoke(new object[] { property }) as PropertyInvoker;
        }

        /// <summary>
        /// Creates a property invoker given a PropertyInfo.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static PropertyInvoker CreateInvoker(PropertyInfo property)
        {
            if (property == null) throw new ArgumentNullException("property");
            // Always uses the general invoker, without the per-type choice in the protected
            // overload.
            Type invokerType = typeof(PropertyInvoker<,>).MakeGenericType(property.DeclaringType, property.PropertyType);
            ConstructorInfo ci = invokerType.GetConstructor(PropertyItem.piTypeArray);
            PropertyInvoker invoker = ci.Invoke(new object[] { property }) as PropertyInvoker;
            return invoker;
        }

        /// <summary>
        /// Requires that T be a class with single value property given the name.
        /// </summary>
        /// <param name="invokerType"></param>
        /// <param name="declaringType"></param>
        /// <param name="memberType"></param>
        /// <param name="memberName"></param>
        /// <returns></returns>
        internal static PropertyInvoker CreateInvoker(Type invokerType, Type declaringType, Type memberType, string memberName)
        {
            if (invokerType == null) throw new ArgumentNullException("invokerType");
            // invokerType must be an open generic with exactly two type parameters and a public
            // constructor taking a string.
            Type type = invokerType.MakeGenericType(declaringType, memberType);
            ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(string) });
            PropertyInvoker invoker = ci.Invoke(new object[] { memberName }) as PropertyInvoker;
            return invoker;
        }

    }

    /// <summary>
    /// This allows setting or getting a property.
    /// </summary>
    public abstract class PropertyInvoker
    {
        /// <summary>
        /// Sets the property
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public abstract void SetValue(object target, object value);

        /// <summary>
        /// Gets the property
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public abstract object GetValue(object target);

        /// <summary>
        /// Get the value from the source and put it into the target
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public abstract void GetAndSet(object source, object target);

        public abstract string ValueToString(object target);

        public abstract void StringToValue(object target, string text);

        /// <summary>
        /// Used for setting a default value 
        /// </summary>
        /// <param name="defaultValue"></param>
        public abstract void Initialize(object defaultValue);


        /// <summary>
        /// Return null if the value is the default value
        /// </summary>
        /// <param name="target"></param>
        /// <returns>returns value as string or null</returns>
        public abstract string NonDefault(object target);
    }

    /// <summary>
    /// A method item with cached method info and invoker objects.
    /// </summary>
    public class MethodItem
    {
        /// <summary>
        /// Copied from the method's parameters once, so lookups in GetMethodItem do not call
        /// GetParameters again.
        /// </summary>
        private Type[] ParameterTypes;

        /// <summary>
        /// Gets the method info for this method
        /// </summary>
        public MethodInfo Method { get; private set; }

        /// <summary>
        /// Gets the paramter types 
        /// </summary>
        /// <returns></returns>
        public Type[] GetParameterTypes()
        {
            return this.ParameterTypes;
        }

        /// <summary>
        /// Gets the method as a delegate 
        /// </summary>
        public InvokerBase Invoker { get; set; }

        /// <summary>
        /// Gets next method with the same name and parameter count
        /// </summary>
        internal MethodItem Next { get; set; }

        internal MethodItem(MethodInfo method)
        {
            Method = method;
            var paramArray = method.GetParameters();
            this.ParameterTypes = new Type[paramArray.Length];
            for (int i = 0; i < paramArray.Length; ++i)
            {
                this.ParameterTypes[i] = paramArray[i].ParameterType;
            }
        }
                
        /// <summary>
        /// Invoke the method with no parameters
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public object Invoke(object target)
        {
            // With no invoker yet, this goes through the array overload, which creates and caches
            // it.
            if (this.Invoker == null)
            {
                // calls invokers
                return Invoke(target, TypeItem.emptyObjects);
            }
            return this.Invoker.Invoke(target);
        }

        /// <summary>
        /// Invoke the method with one arg
        /// </summary>
        /// <param name="target"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        public object Invoke(object target, object arg)
        {
            if (this.Invoker == null)
            {
                // Wraps the argument so the array overload can build the invoker. Later calls use
                // the cached single-argument path.
                return Invoke(target, new object[] { arg });
            }
            return this.Invoker.Invoke(target, arg);
        }

        /// <summary>
        /// Invokes the method with two parameters
        /// </summary>
        /// <param name="target"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <returns></returns>
        public object Invoke(object target, object arg0, object arg1)
        {
            if (this.Invoker == null)
            {
                return Invoke(target, new object[] { arg0, arg1 });
            }
            return this.Invoker.Invoke(target, arg0, arg1);
        }

        /// <summary>
        /// Invoke the method with the given parameters
        /// </summary>
        /// <param name="target"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object Invoke(object target, object[] args)
        {
            if (this.Invoker == null)
            {
                // The argument count is checked only when the invoker is first created. A null
                // array skips the check.
                if (args != null && args.Length != this.ParameterTypes.Length) throw new ArgumentOutOfRangeException("args");
                this.Invoker = CreateInvoker(this.Method, this.ParameterTypes);
            }
            return this.Invoker.Invoke(target, args);
        }

        static Type[] miTypeArray = new Type[] { typeof(MethodInfo) };

        /// <summary>
        /// Creates an invoker object
        /// </summary>
        /// <param name="method"></param>
        /// <param name="parameterTypes"></param>
        /// <returns></returns>
        public static InvokerBase CreateInvoker(MethodInfo method, Type[] parameterTypes)
        {
            if (method == null) throw new ArgumentNullException("method");
            Type invokerType = null;
            int l = parameterTypes.Length;
            Type runtimeType = null;
            if (method.ReturnType == typeof(void))
            {

                // Void methods with 0 to 5 parameters get a typed invoker. Any other count leaves
                // invokerType null and falls back to reflection.
                if (l == 0) invokerType = typeof(MethodInvoker0<>);
                else if (l == 1) invokerType = typeof(MethodInvoker1<,>);
                else if (l == 2) invokerType = typeof(MethodInvoker2<,,>);
                else if (l == 3) invokerType = typeof(MethodInvoker3<,,,>);
                else if (l == 4) invokerType = typeof(MethodInvoker4<,,,,>);
                else if (l == 5) invokerType = typeof(MethodInvoker5<,,,,,>);
                if (invokerType != null)
                {
                    // Type arguments are the declaring type followed by the parameter types. E.g.
                    // void Bar.Set(int) gives MethodInvoker1<Bar, int>.
                    Type[] types = new Type[l + 1];
                    types[0] = method.DeclaringType;
                    for (int i = 0; i < l; ++i)
                    {
                        types[i + 1] = parameterTypes[i];
                    }
                    runtimeType = invokerType.MakeGenericType(types);
                }
            }
            else // non-void return type
            {
                // Non-void methods use the Ex invokers, which take one extra type argument for the
                // return type.
                if (l == 0) invokerType = typeof(MethodInvokerEx0<,>);
                else if (l == 1) invokerType = typeof(MethodInvokerEx1<,,>);
                else if (l == 2) invokerType = typeof(MethodInvokerEx2<,,,>);
                else if (l == 3) invokerType = typeof(MethodInvokerEx3<,,,,>);
                else if (l == 4) invokerType = typeof(MethodInvokerEx4<,,,,,>);
                else if (l == 5) invokerType = typeof(MethodInvokerEx5<,,,,,,>);
                if (invokerType != null)
                {
                    // Two extra slots hold the declaring type first and the return type last. E.g.
                    // string Bar.Get(int, bool) gives MethodInvokerEx2<Bar, int, bool, string>.
                    Type[] types = new Type[l + 2];
                    types[0] = method.DeclaringType;
                    for (int i = 0; i < l; ++i)
                    {
                        types[i + 1] = parameterTypes[i];
                    }
                    // last is the return type
                    types[types.Length - 1] = method.ReturnType;
                    runtimeType = invokerType.MakeGenericType(types);
                }
            }
            InvokerBase mi;
            if (runtimeType != null)
            {
                // Each typed invoker must expose a public constructor taking a single MethodInfo.
                ConstructorInfo ci = runtimeType.GetConstructor(miTypeArray);
                mi = ci.Invoke(new object[] { method }) as InvokerBase;
            }
            else
            {
                // Couldn't generate a strongly typed method invoker so use reflection method invoker 
                mi = new ReflectionMethodInvoker(method);
            }
            return mi;
        }
    }

    /// <summary>
    /// These are used to invoke methods which is faster than reflection MethodInfo.
    /// </summary>
    public abstract class InvokerBase
    {

        /// <summary>
        /// Constructor
        /// </summary>
        protected InvokerBase() { }

        /// <summary>
        /// Invokes the method with a set of parameters.
        /// </summary>
        /// <param name="target">The object to invoke on.</param>
        /// <param name="args">The set of parameters.</param>
        /// <returns></returns>
        public virtual object Invoke(object target, object[] args)
        {
            // The base returns null for every overload. Callers rely on subclasses to override the
            // ones they support.
            return null;
        }

        /// <summary>
        /// Invokes the method with no parameters.
        /// </summary>
        /// <param name="target">The object to invoke on.</param>
        /// <returns></returns>
        public virtual object Invoke(object target)
        {
            return null;
        }

        /// <summary>
        /// Invokes the method with one parameter.
        /// </summary>
        /// <param name="target">The object to invoke on.</param>
        /// <param name="arg">A parameter.</param>
        /// <returns></returns>
        public virtual object Invoke(object target, object arg)
        {
            return null;
        }

        /// <summary>
        /// Invokes the method with two parameters.
        /// </summary>
        /// <param name="target">The object to invoke on.</param>
        /// <param name="arg0">The first parameter.</param>
        /// <param name="arg1">The second parameter.</param>
        /// <returns></returns>
        public virtual object Invoke(object target, object arg0, object arg1)
        {
            return null;
        }

    }
}
