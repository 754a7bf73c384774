/*
 * Presents several objects to a property grid as one component by merging the property lists of
 * per-target ProxyTypeDescriptor instances. GetProperties builds a proxy for each target, using
 * the matching filter when one is given. It then stamps every BasePropertyDescriptor with its
 * owning target, makes repeated display names distinct and sorts the result by position.
 * Attributes, events, editor and default property come from the first target only. GetProperties
 * also fills the owner map and the cached default property, so GetPropertyOwner and
 * GetDefaultProperty depend on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
    public sealed class MultiProxyTypeDescriptor : ICustomTypeDescriptor
    {
        /// <summary>
        /// Targets in caller order. A target's index decides ordering among equal positions and
        /// which filter entry applies to it.
        /// </summary>
        object[] targetArray;
        PropertyGridFilter[] filter;

        /// <summary>
        /// Returns the constructor's array itself, which DoSelection compares element by element
        /// against a new selection.
        /// </summary>
        public object[] Targets
        {
            get{
                return targetArray;
            }
        }

        public MultiProxyTypeDescriptor(params object[] target)
            : this(null, target)
        {

        }
        /// <summary>
        /// Maps each descriptor handed out by GetProperties to its target. Entries are added on
        /// every call and are not removed anywhere in this class.
        /// </summary>
        private Dictionary<PropertyDescriptor, Object> dict = new Dictionary<PropertyDescriptor, Object>();
        /// <summary>
        /// Requires at least one target, since every class-level query reads targetArray[0]. A
        /// non-null filter array must have exactly as many entries as there are targets.
        /// </summary>
        public MultiProxyTypeDescriptor(PropertyGridFilter[] filter, object[] target)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (target.Length == 0) throw new ArgumentOutOfRangeException("target");
            if (filter != null && filter.Length != target.Length) throw new ArgumentOutOfRangeException("filter");

            this.targetArray = target;
            this.filter = filter;
        }

        public string GetClassName()
        {
            return "NoClassName";
        }

       
        public string GetComponentName()
        {
            return "ComponentName";
        }

        public AttributeCollection GetAttributes()
        {
            var attributes = Function.StaticInvoke(typeof(TypeDescriptor), "GetAttributes", new object[] { targetArray[0] }) as AttributeCollection;
            return attributes;
        }

        public TypeConverter GetConverter()
        {
            return new TypeConverter();
        }

        public EventDescriptor GetDefaultEvent()
        {
            var eventDescriptor = Function.StaticInvoke(typeof(TypeDescriptor), "GetDefaultEvent", new object[] { targetArray[0] }) as EventDescriptor;
            return eventDescriptor;
        }

        /// <summary>
        /// Set by GetProperties from the first target's proxy. Until that has run,
        /// GetDefaultProperty asks TypeDescriptor about the first target directly.
        /// </summary>
        private PropertyDescriptor defaultPropertyDesc;
        public PropertyDescriptor GetDefaultProperty()
        {
            if (defaultPropertyDesc != null) return defaultPropertyDesc;

            var pd = Function.StaticInvoke(typeof(TypeDescriptor), "GetDefaultProperty", new object[] { targetArray[0], true });
            return pd as PropertyDescriptor;
        }

        public object GetEditor(Type editorBaseType)
        {
            var editor = Function.StaticInvoke(typeof(TypeDescriptor), "GetEditor", new object[] { targetArray[0], editorBaseType, true });
            return editor;
        }

        public EventDescriptorCollection GetEvents(System.Attribute[] attributes)
        {
            // The attribute filter is not passed on, so the result is the first target's full
            // event set.
            return TypeDescriptor.GetEvents(targetArray[0]);
        }

        public EventDescriptorCollection GetEvents()
        {
            return GetEvents(null);
        }

        public PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
        {
            // Maps each display name already used to the next candidate to try, which is the same
            // name with one more trailing space.
            var propDict = new Dictionary<string, string>();

            var propertyCollection = new List<PropertyDescriptor>();
            for (int i = 0; i < targetArray.Length; i++)
            {
                object target = targetArray[i];
                ProxyTypeDescriptor proxyDescriptor;

                if (filter != null) proxyDescriptor = new ProxyTypeDescriptor(filter[i], target); else proxyDescriptor = new ProxyTypeDescriptor(target);

                var props = ((ICustomTypeDescriptor)proxyDescriptor).GetProperties(attributes);
                foreach (PropertyDescriptor p in props)
                {
                    BasePropertyDescriptor proxyProp = p as BasePropertyDescriptor;

                    if (proxyProp != null)
                    {
                        // Recording the owner lets GetPropertyOwner and the sort below tell which
                        // target a merged property came from.
                        proxyProp.Owner = target;
                        var display = proxyProp.DisplayName;

                        // Example: three targets each exposing Gain end up with Gain, then Gain
                        // plus one space, then Gain plus two spaces. Each lookup follows the chain
                        // of candidates until it reaches one that has not been used.
                        while (propDict.ContainsKey(display))
                        {
                            display = propDict[display];
                        }

                        proxyProp.UserDisplayName = display;
                        propDict.Add(display, display + " ");
                    }
                    propertyCollection.Add(p);

                    dict[p] = target;
                }
                if (i == 0)
                {
                    defaultPropertyDesc = ((ICustomTypeDescriptor)proxyDescriptor).GetDefaultProperty();
                }
            }

            // Orders by PositionAttribute value, and breaks ties between different targets by
            // target index. Descriptors that are not BasePropertyDescriptor compare as equal, and
            // so do ones that share an owner and a position.
            propertyCollection.Sort(
                (xDesc, yDesc) =>
                {
                    var x = xDesc as BasePropertyDescriptor;
                    var y = yDesc as BasePropertyDescriptor;
                    int c = 0;
                    if (x != null && y != null)
                    {
                        var xPositon = x.Attributes[typeof(PositionAttribute)] as PositionAttribute;
                        var yPositon = y.Attributes[typeof(PositionAttribute)] as PositionAttribute;
                        c = xPositon.Value - yPositon.Value;
                        if (c == 0 && !ReferenceEquals(x.Owner, y.Owner))
                        {
                            c = Array.IndexOf(targetArray, x.Owner) - Array.IndexOf(targetArray, y.Owner);
                        }
                    }
                    return c;
                });

            var result = new PropertyDescriptorCollection(propertyCollection.ToArray());
            return result;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Falls back to this descriptor itself when the property is not a
            // BasePropertyDescriptor or no owner is known. The Owner stamped by GetProperties
            // takes precedence over the map.
            var owner = (Object)this;
            var pInfo = pd as BasePropertyDescriptor;
            if (pInfo != null)
            {
                if (pInfo.Owner != null)
                    owner = pInfo.Owner;
                else
                    if (dict.ContainsKey(pInfo))
                        owner = dict[pd];
            }
            return owner;
        }
    }
}
