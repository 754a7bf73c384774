using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Agilent.SS.Framework.DynamicProxy;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Element of the compact save/recall tree written and read by XmlHelper. Content holds the
    /// text or the first child; children are chained through NextNode; attributes have their own
    /// chain. Write/Read turn object graphs into child elements: leaf values become plain
    /// XElementNode children, objects and lists become XElementContext children, and a value whose
    /// type differs from the declared one carries xsi:type (its type kept in Settings.ExtraTypes).
    /// </summary>
    public class XElementContext : XElementNode
    {
        internal const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        internal const string TypeAttribute = "xsi:type";
        internal const string NilAttribute = "xsi:nil";
        internal const string ValueName = "Value";
        internal const string ItemName = "Item";

        readonly SerializationSettings settings;
        XElementAttribute firstAttribute;
        XElementAttribute lastAttribute;
        XElementNode lastNode;

        public XElementContext(string name, SerializationSettings settings)
            : base(name)
        {
            this.settings = settings ?? new SerializationSettings();
        }

        /// <summary>
        /// Shared by a context and the children it creates.
        /// </summary>
        public SerializationSettings Settings
        {
            get { return settings; }
        }

        public XElementNode FirstNode
        {
            get { return Content as XElementNode; }
        }

        public bool HasElements
        {
            get { return FirstNode != null; }
        }

        public XElementAttribute FirstAttribute
        {
            get { return firstAttribute; }
        }

        /// <summary>
        /// Number of child elements (one per value written with WriteWithType).
        /// </summary>
        public int ListCount
        {
            get
            {
                int count = 0;
                for (XElementNode node = FirstNode; node != null; node = node.NextNode)
                    count++;
                return count;
            }
        }

        /// <summary>
        /// Appends a child after the last one.
        /// </summary>
        public void Add(XElementNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            XElementNode first = FirstNode;
            if (first == null)
            {
                Content = node;
            }
            else
            {
                XElementNode last = lastNode ?? first;
                while (last.NextNode != null)
                    last = last.NextNode;
                last.NextNode = node;
            }
            lastNode = node;
        }

        public void WriteAttribute(string name, string value)
        {
            var attribute = new XElementAttribute { Name = name, Value = value };
            if (lastAttribute == null)
                firstAttribute = attribute;
            else
                lastAttribute.NextAttribute = attribute;
            lastAttribute = attribute;
        }

        /// <summary>
        /// Value of the attribute name, or null.
        /// </summary>
        public string ReadAttribute(string name)
        {
            for (XElementAttribute a = firstAttribute; a != null; a = a.NextAttribute)
            {
                if (a.Name == name) return a.Value;
            }
            return null;
        }

        public void Write<T>(string name, T value)
        {
            Write(name, typeof(T), value);
        }

        /// <summary>
        /// Writes value as the child element name.
        /// </summary>
        public void Write(string name, Type declaredType, object value)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (declaredType == null) throw new ArgumentNullException("declaredType");

            value = SaveRecallFormat.Unwrap(value);
            if (value == null)
            {
                var nil = new XElementContext(name, settings);
                nil.WriteAttribute(NilAttribute, "true");
                Add(nil);
                return;
            }

            Type type = value.GetType();
            bool typed = SaveRecallFormat.NeedsType(declaredType, type);
            if (SaveRecallFormat.IsLeaf(type))
            {
                var leaf = new XElementNode(typed ? ValueName : name) { Value = SaveRecallFormat.ToText(value) };
                if (!typed)
                {
                    Add(leaf);
                    return;
                }
                var holder = new XElementContext(name, settings);
                holder.SetType(type);
                holder.Add(leaf);
                Add(holder);
                return;
            }

            var ctx = new XElementContext(name, settings);
            if (typed) ctx.SetType(type);
            Add(ctx);
            ctx.WriteContent(type, value);
        }

        /// <summary>
        /// Declares the xsi prefix on the child childName.
        /// </summary>
        public void SetXsi(string childName)
        {
            var child = ReadChild(childName) as XElementContext;
            if (child != null && child.ReadAttribute("xmlns:xsi") == null)
                child.WriteAttribute("xmlns:xsi", XsiNamespace);
        }

        /// <summary>
        /// Reads the child name as type; null when there is no such child.
        /// </summary>
        public object Read(string name, Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            XElementNode node = ReadChild(name);
            if (node == null) return null;
            return ReadValue(node, type);
        }

        public T Read<T>(string name, T defaultValue)
        {
            XElementNode node = ReadChild(name);
            if (node == null) return defaultValue;
            object value = ReadValue(node, typeof(T));
            return value == null ? defaultValue : (T)value;
        }

        public XElementNode ReadChild(string name)
        {
            XElementNode first = FirstNode;
            return first == null ? null : first.ReadNode(name);
        }

        /// <summary>
        /// Appends one child holding value together with its type.
        /// </summary>
        public void WriteWithType(object value)
        {
            Write(ItemName, typeof(object), value);
        }

        /// <summary>
        /// Reads this element as written by WriteWithType.
        /// </summary>
        public object ParseWithType()
        {
            return ReadValue(this, typeof(object));
        }

        #region Serializer

        void SetType(Type type)
        {
            WriteAttribute(TypeAttribute, SaveRecallFormat.RecordType(settings.ExtraTypes, type));
        }

        void WriteContent(Type type, object value)
        {
            var saveRecall = value as IXmlSaveRecall;
            if (saveRecall != null)
            {
                saveRecall.Save(this);
                return;
            }

            Type itemType = SaveRecallFormat.GetItemType(type);
            if (itemType != null)
            {
                string itemName = SaveRecallFormat.ElementName(itemType);
                foreach (object item in (IEnumerable)value)
                    Write(itemName, itemType, item);
                return;
            }

            foreach (PropertyInfo p in SaveRecallFormat.GetProperties(type))
            {
                object v;
                if (!SaveRecallFormat.TryGetValue(p, value, out v))
                    continue;
                if (!settings.SerializeDefaultValue && SaveRecallFormat.IsDefaultValue(p, v))
                    continue;
                Write(ReflectionCache.GetPropertyId(p), p.PropertyType, v);
            }
        }

        object ReadValue(XElementNode node, Type declaredType)
        {
            var ctx = node as XElementContext;
            Type type = declaredType;
            if (ctx != null)
            {
                if (ctx.ReadAttribute(NilAttribute) == "true")
                    return null;
                string typeName = ctx.ReadAttribute(TypeAttribute);
                if (typeName != null)
                {
                    type = SaveRecallFormat.ResolveType(settings.ExtraTypes, typeName, declaredType);
                    if (SaveRecallFormat.IsLeaf(type))
                    {
                        XElementNode valueNode = ctx.ReadChild(ValueName);
                        return SaveRecallFormat.FromText(type, valueNode == null ? ctx.Value : valueNode.Value);
                    }
                }
            }

            if (SaveRecallFormat.IsLeaf(type))
                return SaveRecallFormat.FromText(type, node.Value);

            if (ctx == null)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Element '{0}' holds no {1}.", node.Name, type.Name));

            if (typeof(IXmlSaveRecall).IsAssignableFrom(type))
            {
                var obj = (IXmlSaveRecall)ReflectionCache.CreateInstance(type);
                obj.Recall(ctx);
                return obj;
            }

            Type itemType = SaveRecallFormat.GetItemType(type);
            if (itemType != null)
            {
                var items = new List<object>();
                for (XElementNode child = ctx.FirstNode; child != null; child = child.NextNode)
                {
                    // "<Name/>" loads as one empty, nameless node: an empty list.
                    if (child.Name.Length == 0 && !(child is XElementContext)) continue;
                    items.Add(ctx.ReadValue(child, itemType));
                }
                return SaveRecallFormat.CreateList(type, itemType, items);
            }

            object result = ReflectionCache.CreateInstance(type);
            PropertyInfo[] properties = SaveRecallFormat.GetProperties(type);
            for (XElementNode child = ctx.FirstNode; child != null; child = child.NextNode)
            {
                PropertyInfo p = SaveRecallFormat.FindProperty(properties, child.Name);
                if (p == null) continue;
                object v = ctx.ReadValue(child, p.PropertyType);
                SaveRecallFormat.SetValue(p, result, v);
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Rules shared by XElementContext and XElementContext2: which values are leaves, their
    /// invariant text, the properties saved, and the short type names recorded for xsi:type.
    /// </summary>
    internal static class SaveRecallFormat
    {
        internal static object Unwrap(object value)
        {
            var proxy = value as IProxyTargetProvider;
            return proxy != null ? proxy.GetProxyTarget() : value;
        }

        internal static bool NeedsType(Type declaredType, Type type)
        {
            return type != declaredType && type != Nullable.GetUnderlyingType(declaredType);
        }

        internal static bool IsLeaf(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                || type == typeof(byte[]);
        }

        internal static string ToText(object value)
        {
            if (value is string) return (string)value;
            if (value is Enum) return value.ToString();
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is char) return ((int)(char)value).ToString(CultureInfo.InvariantCulture);
            if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is TimeSpan) return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object FromText(Type type, string text)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return text;
            if (text == null) return null;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(char)) return (char)int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(TimeSpan)) return TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
            if (type == typeof(Guid)) return new Guid(text);
            if (type == typeof(byte[])) return Convert.FromBase64String(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Element type of an array or list type, null for other types.
        /// </summary>
        internal static Type GetItemType(Type type)
        {
            if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type)) return null;
            if (type.IsArray) return type.GetElementType();
            Type list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            if (list != null) return list.GetGenericArguments()[0];
            return typeof(IList).IsAssignableFrom(type) ? typeof(object) : null;
        }

        internal static object CreateList(Type type, Type itemType, List<object> items)
        {
            if (type.IsArray || type.IsInterface)
            {
                Array array = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                if (type.IsArray || type.IsAssignableFrom(array.GetType())) return array;
                type = typeof(List<>).MakeGenericType(itemType);
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (object item in items) list.Add(item);
            return list;
        }

        /// <summary>
        /// Saved properties of type: read-write, not [XmlIgnore], no indexers.
        /// </summary>
        internal static PropertyInfo[] GetProperties(Type type)
        {
            return ReflectionCache.GetSaveRecallProperties(type).Where(p => p.GetIndexParameters().Length == 0).ToArray();
        }

        /// <summary>
        /// The property saved under name, by its setting id or an alias.
        /// </summary>
        internal static PropertyInfo FindProperty(PropertyInfo[] properties, string name)
        {
            return properties.FirstOrDefault(p => ReflectionCache.GetSettingId(p, name) != string.Empty);
        }

        /// <summary>
        /// Reads a saved property; false when its getter throws (e.g. a live instrument query
        /// while not connected): such a value is not saved.
        /// </summary>
        internal static bool TryGetValue(PropertyInfo p, object target, out object value)
        {
            try
            {
                value = p.GetValue(target, null);
                return true;
            }
            catch (TargetInvocationException)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Sets a recalled property; a setter that throws (e.g. one that sends to a disconnected
        /// instrument) leaves the property as it is.
        /// </summary>
        internal static void SetValue(PropertyInfo p, object target, object value)
        {
            if (value == null && p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null)
                return;
            try
            {
                p.SetValue(target, value, null);
            }
            catch (TargetInvocationException)
            {
            }
        }

        internal static bool IsDefaultValue(PropertyInfo p, object value)
        {
            var attr = (DefaultValueAttribute)Attribute.GetCustomAttribute(p, typeof(DefaultValueAttribute), true);
            return attr != null && object.Equals(attr.Value, value);
        }

        /// <summary>
        /// XML element name for items of type.
        /// </summary>
        internal static string ElementName(Type type)
        {
            var sb = new StringBuilder(type.Name.Length);
            foreach (char c in type.Name)
                sb.Append(char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '-' ? c : '_');
            return sb.ToString();
        }

        /// <summary>
        /// Records type under its short name and returns that name.
        /// </summary>
        internal static string RecordType(IDictionary<string, Type> types, Type type)
        {
            if (types != null && !types.ContainsKey(type.Name))
                types.Add(type.Name, type);
            return type.Name;
        }

        /// <summary>
        /// Type recorded under name; else the declared type, a system type or a type of the
        /// declared type's assembly of that name; else the declared type.
        /// </summary>
        internal static Type ResolveType(IDictionary<string, Type> types, string name, Type declaredType)
        {
            Type type;
            if (types != null && types.TryGetValue(name, out type)) return type;
            if (declaredType.Name == name) return declaredType;
            type = typeof(object).Assembly.GetType("System." + name)
                ?? declaredType.Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
            return type ?? declaredType;
        }
    }
}
