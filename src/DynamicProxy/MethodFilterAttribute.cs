using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace Agilent.SS.Framework.DynamicProxy
{
    /// <summary>
    /// The attribute is used to filter the interceptor function 
    /// </summary>
    /// <example>AttributeType = typeof(PostCallAttribute); Mode = EntryMode.ExceptMatch | EntryMode.Interceptor;
    /// The interceptor function 1 will be called, if the PostCallAttribute does not be found
    /// </example>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class MethodFilterAttribute : Attribute
    {
        /// <summary>
        /// A regex pattern to filter method name.
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// The type of the Attribute to delect methods which has or doesn't has this attribute.
        /// </summary>
        public Type AttributeType { get; set; }

        /// <summary>
        /// EntryMode, the mode to specify how to filter the interceptor function
        /// </summary>
        public EntryMode Mode { get; set; }
        /// <summary>
        /// True only when every bit of EntryMode.Lock is set in Mode; any other flags combined
        /// with it do not change the result.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return ((int)EntryMode.Lock == ((int)Mode & (int)EntryMode.Lock));
            }
        }
        /// <summary>
        /// Pattern and AttributeType can both be given here; each overload below leaves the one it
        /// omits null.
        /// </summary>
        public MethodFilterAttribute(string pattern, Type attributeType, EntryMode mode)
        {
            this.Pattern = pattern;
            this.AttributeType = attributeType;
            this.Mode = mode;
        }

        public MethodFilterAttribute(Type attributeType, EntryMode mode)
        {
            this.AttributeType = attributeType;
            this.Mode = mode;
        }

        public MethodFilterAttribute(string pattern, EntryMode mode)
        {
            this.Pattern = pattern;
            this.Mode = mode;
        }

        /// <summary>
        /// Leaves Pattern and AttributeType null and Mode at its default value until the properties
        /// are set.
        /// </summary>
        public MethodFilterAttribute()
        {
        }
    }
}
