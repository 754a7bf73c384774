/*
 * Method attribute that stores an attribute Type and an EntryMode, both set by the constructor and
 * exposed read-only. AllowMultiple is false, so a method carries at most one.
 */
using System;

namespace Agilent.SS.Framework.DynamicProxy
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class AttributeFilterAttribute : Attribute
    {
        private Type attributeType;
        private EntryMode mode;

        public Type AttributeType
        {
            get { return attributeType; }
        }

        public EntryMode Mode
        {
            get { return mode; }
        }

        public AttributeFilterAttribute(Type attributeType, EntryMode mode)
        {
            this.attributeType = attributeType;
            this.mode = mode;
        }
    }
}
