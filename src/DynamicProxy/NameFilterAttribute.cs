/*
 * Method attribute holding a name pattern string and an EntryMode, set once in the constructor and
 * exposed read-only. At most one may be applied to a method.
 */
using System;

namespace Agilent.SS.Framework.DynamicProxy
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
    public class NameFilterAttribute : Attribute
    {
        string pattern;
        private EntryMode mode;

        public string Pattern
        {
            get { return pattern; }
        }

        public EntryMode Mode
        {
            get { return mode; }
        }

        public NameFilterAttribute(string pattern, EntryMode mode)
        {
            this.pattern = pattern;
            this.mode = mode;
        }
    }
}
