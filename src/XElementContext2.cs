/*
 * Converts object graphs to and from child elements of one XElement. CreateElement and ReadValue
 * mirror each other: each handles nil first, then the xsi:type override, then the value's kind.
 * Simple values become text. IXmlSaveRecall objects go through the compact XElementContext.
 * Enumerables become one child per item, and any other object becomes one child per property.
 * ExtraTypeDictionary is shared state between writing and reading, so a reader must hold the same
 * short-name-to-type entries that the writer recorded. CopyChildren and ToContext translate
 * between the two element models in opposite directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// LINQ-to-XML counterpart of XElementContext: writes object graphs as child elements of
    /// Element and reads them back. A value whose type differs from the declared one carries
    /// xsi:type with the short type name, kept in ExtraTypeDictionary.
    /// </summary>
    public class XElementContext2
    {
        /// <summary>
        /// The namespace is shared with XElementContext, so both formats read and write the same
        /// xsi attribute names.
        /// </summary>
        static readonly XNamespace xsi = XElementContext.XsiNamespace;

        public static readonly XName xsiType = xsi + "type";

        static readonly XName xsiNil = xsi + "nil";

        readonly XElement element;

        public XElementContext2(string rootName)
            : this(new XElement(rootName))
        {
        }

        public XElementContext2(XElement root)
        {
            if (root == null) throw new ArgumentNullException("root");
            element = root;
            ExtraTypeDictionary = new Dictionary<string, Type>();
        }

        public XElement Element
        {
            get { return element; }
        }

        /// <summary>
        /// Short type name to type, for the xsi:type values written or read.
        /// </summary>
        public Dictionary<string, Type> ExtraTypeDictionary { get; set; }

        public void Write<T>(string name, T value)
        {
            Write(name, typeof(T), value);
        }

        public void Write(string name, Type declaredType, object value)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (declaredType == null) throw new ArgumentNullException("declaredType");
            // Each call appends a new child. Writing one name twice leaves two children, and Read
            // then only sees the first, because Element(name) returns the first match.
            element.Add(CreateElement(name, declaredType, value));
        }

        /// <summary>
        /// Declares the xsi prefix on the child childName.
        /// </summary>
        public void SetXsi(string childName)
        {
            // Only direct children are searched. A missing child is ignored without error.
            XElement child = element.Element(childName);
            if (child != null)
                child.SetAttributeValue(XNamespace.Xmlns + "xsi", xsi.NamespaceName);
        }

        /// <summary>
        /// Reads the child name as type; null when there is no such child.
        /// </summary>
        public object Read(string name, Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            XElement child = element.Element(name);
            // A missing child and a child marked xsi:nil both come back as null, so callers cannot
            // tell them apart.
            return child == null ? null : ReadValue(child, type);
        }

        public T Read<T>(string name, T defaultValue)
        {
            XElement child = element.Element(name);
            if (child == null) return defaultValue;
            object value = ReadValue(child, typeof(T));
            // The default also replaces an explicit nil. If the resolved type is not assignable to
            // T, the cast throws.
            return value == null ? defaultValue : (T)value;
        }

        XElement CreateElement(string name, Type declaredType, object value)
        {
            var e = new XElement(name);
            value = SaveRecallFormat.Unwrap(value);
            if (value == null)
            {
                // A null is written as an empty element with xsi:nil="true". ReadValue checks for
                // this before it looks at any type.
                e.SetAttributeValue(xsiNil, "true");
                return e;
            }

            Type type = value.GetType();
            // The short name is stored in ExtraTypeDictionary, so a later ReadValue on this
            // instance can resolve it back to the same type.
            if (SaveRecallFormat.NeedsType(declaredType, type))
                e.SetTypeId(SaveRecallFormat.RecordType(ExtraTypeDictionary, type));

            if (SaveRecallFormat.IsLeaf(type))
            {
                e.Value = SaveRecallFormat.ToText(value);
                return e;
            }

            var saveRecall = value as IXmlSaveRecall;
            if (saveRecall != null)
            {
                // IXmlSaveRecall writes through the compact context; its children are copied over.
                var ctx = new XElementContext(name, new SerializationSettings { SerializeDefaultValue = true, ExtraTypes = ExtraTypeDictionary });
                // ExtraTypes passes the same dictionary, so types recorded during Save are shared
                // with this context.
                saveRecall.Save(ctx);
                // The root name of ctx is discarded. Only its attributes, text and children move
                // onto e, which keeps any xsi:type already set.
                CopyChildren(ctx, e);
                return e;
            }

            Type itemType = SaveRecallFormat.GetItemType(type);
            if (itemType != null)
            {
                // Every item gets the same element name, taken from the item type. On reading,
                // child names are ignored and each child is read as the item type.
                string itemName = SaveRecallFormat.ElementName(itemType);
                foreach (object item in (IEnumerable)value)
                    e.Add(CreateElement(itemName, itemType, item));
                return e;
            }

            foreach (PropertyInfo p in SaveRecallFormat.GetProperties(type))
            {
                object v;
                // Properties for which TryGetValue returns false produce no element, so on reading
                // they keep the value set by CreateInstance.
                if (SaveRecallFormat.TryGetValue(p, value, out v))
                    e.Add(CreateElement(ReflectionCache.GetPropertyId(p), p.PropertyType, v));
            }
            return e;
        }

        object ReadValue(XElement e, Type declaredType)
        {
            // Nil is checked before type resolution, so it wins over any xsi:type on the same
            // element.
            if ((string)e.Attribute(xsiNil) == "true")
                return null;

            Type type = declaredType;
            string typeName = e.GetTypeId();
            if (typeName != null)
                type = SaveRecallFormat.ResolveType(ExtraTypeDictionary, typeName, declaredType);

            if (SaveRecallFormat.IsLeaf(type))
                return SaveRecallFormat.FromText(type, e.Value);

            if (typeof(IXmlSaveRecall).IsAssignableFrom(type))
            {
                // This rebuilds a compact XElementContext tree from the children, which is the
                // reverse of the save path, and then lets the fresh instance Recall from it.
                var ctx = new XElementContext(e.Name.LocalName, new SerializationSettings { ExtraTypes = ExtraTypeDictionary });
                foreach (XElement child in e.Elements())
                    ctx.Add(ToContext(child, ctx.Settings));
                var obj = (IXmlSaveRecall)ReflectionCache.CreateInstance(type);
                obj.Recall(ctx);
                return obj;
            }

            Type itemType = SaveRecallFormat.GetItemType(type);
            if (itemType != null)
            {
                var items = new List<object>();
                foreach (XElement child in e.Elements())
                    items.Add(ReadValue(child, itemType));
                return SaveRecallFormat.CreateList(type, itemType, items);
            }

            object result = ReflectionCache.CreateInstance(type);
            PropertyInfo[] properties = SaveRecallFormat.GetProperties(type);
            // Children that match no property are skipped.
            foreach (XElement child in e.Elements())
            {
                PropertyInfo p = SaveRecallFormat.FindProperty(properties, child.Name.LocalName);
                if (p != null)
                    SaveRecallFormat.SetValue(p, result, ReadValue(child, p.PropertyType));
            }
            return result;
        }

        static void CopyChildren(XElementContext from, XElement to)
        {
            for (XElementAttribute a = from.FirstAttribute; a != null; a = a.NextAttribute)
            {
                // The namespace declaration is skipped because passing "xmlns:xsi" through ToXName
                // would reach XName.Get with a colon, which is not a valid local name.
                if (a.Name != "xmlns:xsi")
                    to.SetAttributeValue(ToXName(a.Name), a.Value);
            }
            XElementNode node = from.FirstNode;
            // A context with no child nodes is a leaf, so its text becomes the element's value.
            if (node == null && from.Value != null)
                to.Value = from.Value;
            for (; node != null; node = node.NextNode)
            {
                var child = new XElement(node.Name);
                var ctx = node as XElementContext;
                // Nested contexts recurse; other nodes carry only their text.
                if (ctx != null)
                    CopyChildren(ctx, child);
                else if (node.Value != null)
                    child.Value = node.Value;
                to.Add(child);
            }
        }

        static XElementContext ToContext(XElement e, SerializationSettings settings)
        {
            var ctx = new XElementContext(e.Name.LocalName, settings);
            foreach (XAttribute a in e.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                // xsi attributes are renamed to the "xsi:" prefix form that XElementContext uses,
                // so xsi:type survives the trip that ToXName reverses.
                string name = a.Name.Namespace == xsi ? "xsi:" + a.Name.LocalName : a.Name.LocalName;
                ctx.WriteAttribute(name, a.Value);
            }
            if (e.HasElements)
            {
                foreach (XElement child in e.Elements())
                    ctx.Add(ToContext(child, settings));
            }
            else
            {
                // An element with no child elements is treated as a leaf, and its text becomes the
                // context value.
                ctx.Value = e.Value;
            }
            return ctx;
        }

        static XName ToXName(string name)
        {
            // For example, "xsi:type" becomes xsi + "type", while "count" becomes a name in no
            // namespace.
            return name.StartsWith("xsi:", StringComparison.Ordinal) ? xsi + name.Substring(4) : XName.Get(name);
        }
    }
}
