using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Agilent.Cdf.Api.UI;
using Agilent.SS.Framework.DynamicProxy;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// One reflected node of the settings tree: its SCPI name, the creators of its property and
    /// method nodes, and, for a list, the numeric suffix that selects an element.
    /// </summary>
    public class PropertyCache
    {
        private readonly List<PropertyCache> children = new List<PropertyCache>();
        private readonly List<ScpiPropertyCreator> propertyList = new List<ScpiPropertyCreator>();
        private readonly List<ScpiMethodCreator> methodList = new List<ScpiMethodCreator>();

        /// <summary>
        /// Creates a creator for every leaf property (string, value type, enum, array of a value
        /// type) and every public method of the node's value that carries an enabled
        /// ScpiNodeNameAttribute. Two methods with one SCPI name share a creator (command and query).
        /// </summary>
        public PropertyCache(NodeItem node, ScpiNodeNameAttribute attr)
        {
            NodeInfo = node;
            Attribute = attr;

            object component = node.Value;
            if (component == null || component is IList)
                return;

            TypeItem typeItem = ReflectionCache.GetTypeItem(component.GetType());
            foreach (PropertyItem item in typeItem.GetPropertyItems())
            {
                PropertyInfo pi = item.Property;
                Type type = pi.PropertyType;
                bool leaf = type == typeof(string) || type.IsValueType || (type.IsArray && type.GetElementType().IsValueType);
                if (!leaf)
                    continue;
                ScpiNodeNameAttribute propertyAttr = FindScpiNodeNameAttribute(component, pi);
                if (propertyAttr == null || !propertyAttr.Enabled)
                    continue;
                ScpiPropertyCreator creator = propertyAttr.CreatorType != null
                    ? (ScpiPropertyCreator)Activator.CreateInstance(propertyAttr.CreatorType)
                    : new ScpiPropertyCreator();
                creator.Attribute = propertyAttr;
                creator.MemberInfo = pi;
                creator.Cache = this;
                creator.Initialize();
                propertyList.Add(creator);
            }

            Dictionary<string, ScpiMethodCreator> byName = new Dictionary<string, ScpiMethodCreator>();
            foreach (MethodInfo mi in typeItem.GetMethods())
            {
                if (mi.IsSpecialName)
                    continue;
                ScpiNodeNameAttribute methodAttr = mi.CustomAttribute<ScpiNodeNameAttribute>();
                if (methodAttr == null || !methodAttr.Enabled)
                    continue;
                ScpiMethodCreator creator;
                if (byName.TryGetValue(methodAttr.Name, out creator))
                {
                    creator.AnotherMethodInfo = mi;
                    continue;
                }
                creator = new ScpiMethodCreator();
                creator.Attribute = methodAttr;
                creator.MemberInfo = mi;
                creator.Cache = this;
                creator.Initialize();
                methodList.Add(creator);
                byName.Add(methodAttr.Name, creator);
            }
        }

        public NodeItem NodeInfo { get; private set; }

        public ScpiNodeNameAttribute Attribute { get; private set; }

        public PropertyCache Parent { get; set; }

        public List<PropertyCache> Children
        {
            get { return children; }
        }

        public string ScpiName { get; set; }

        /// <summary>Number of list elements the suffix was last sized for.</summary>
        public int ListCount { get; private set; }

        /// <summary>Suffix element selecting a list element; null for hard suffixes and non-lists.</summary>
        public NumericSuffixDataElement ListSuffix { get; set; }

        public IntDataElement ListSuffixValue { get; set; }

        public int[] SuffixMapping { get; set; }

        public bool SuffixUpdated { get; set; }

        public List<ScpiPropertyCreator> PropertyList
        {
            get { return propertyList; }
        }

        public List<ScpiMethodCreator> MethodList
        {
            get { return methodList; }
        }

        /// <summary>
        /// Sizes the list suffix for count elements: SuffixMinimum to SuffixMinimum + count - 1.
        /// Hard suffixes (minimum 0 or SuffixInName) are written into the element names instead.
        /// </summary>
        public void UpdateListSuffix(int count)
        {
            ListCount = count;
            if (Attribute.SuffixMinimum == 0 || (Attribute.Option & ScpiNameOption.SuffixInName) == ScpiNameOption.SuffixInName)
                return;
            int min = Attribute.SuffixMinimum;
            ListSuffixValue = new IntDataElement(min, new NumericConstraint(min), new NumericConstraint(min + count - 1));
            ListSuffix = new NumericSuffixDataElement(ListSuffixValue);
            SuffixUpdated = false;
        }

        /// <summary>
        /// The attribute in force for a property: a proxied object's runtime parameter state, else
        /// the attribute on the property.
        /// </summary>
        public static ScpiNodeNameAttribute FindScpiNodeNameAttribute(object component, PropertyInfo pi)
        {
            if (component is IProxyTargetProvider)
                return Note.Instance.GetParameterState(component, pi.Name).ScpiNodeNameAttribute;
            return pi.CustomAttribute<ScpiNodeNameAttribute>();
        }
    }
}
