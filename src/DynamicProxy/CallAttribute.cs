/*
 * Attribute types that mark a method or property with a method name to call before it, after it or
 * in its place, plus class-level markers that exclude a whole class or a list of named methods.
 * Pre- and post-call markers may be repeated on one member, while the replace marker is allowed
 * once per member. Each CallAttribute subclass passes its name straight to the base, which stores
 * it read-only.
 */
using System;
using System.CodeDom;

namespace Agilent.SS.Framework.DynamicProxy
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public abstract class CallAttribute : Attribute
    {
        /// <summary>
        /// Assigned only by the protected constructor and exposed through a getter alone, so it
        /// cannot change after the attribute is built.
        /// </summary>
        private string methodName;

        public string MethodName 
        { 
            get { return this.methodName; } 
        }

        protected CallAttribute(string methodName)
        {
            this.methodName = methodName;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class PostCallAttribute : CallAttribute
    {
        public PostCallAttribute() : this(string.Empty)
        {
        }

        public PostCallAttribute(string methodName)
            : base(methodName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class PreCallAttribute : CallAttribute
    {
        public PreCallAttribute() : this(string.Empty)
        {
        }

        public PreCallAttribute(string methodName) : base(methodName)
        {
        }
    }


    /// <summary>
    /// Unlike the pre and post markers, this one has no parameterless constructor, so a method name
    /// must always be supplied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ReplaceCallAttribute : CallAttribute
    {
        public ReplaceCallAttribute(string methodName) : base(methodName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ClassExcludeAttribute : Attribute
    {
        public ClassExcludeAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MethodExcludeAttribute : Attribute
    {
        public string[] Names
        {
            get { return names; }
        }

        private string[] names = null;

        public MethodExcludeAttribute(params string[] names)
        {
            // A caller can pass null explicitly as the params array; it is swapped for an empty
            // array so Names is never null.
            if (names == null) names = new string[] { };
            this.names = names;
        }

        public MethodExcludeAttribute() : this(new string[] { })
        {
        }
    }
}
