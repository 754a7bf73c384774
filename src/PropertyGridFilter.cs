/*
 * Decides, for each property descriptor in a grid, whether it is shown and whether it is
 * read-only. Filters form a linked chain through NextFilter, and Match walks the whole chain. Each
 * filter can contribute a visibility delegate, a read-only delegate and regular-expression
 * patterns matched against the property name. A property is visible only if every rule passes. It
 * is read-only if it already was, or if any rule says so. PropertyGridCategoryFilter matches the
 * same patterns against the category instead.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Text.RegularExpressions;

    public class PropertyGridFilter
    {
        private string visiblePattern = null;
        private string readOnlyPattern = null;
        private Func<BasePropertyDescriptor, bool> visibleFunc = null;
        private Func<BasePropertyDescriptor, bool> readOnlyFunc = null;


        public PropertyGridFilter NextFilter { get; set; }
        public object Target { get; set; }

        public PropertyGridFilter()
        {
        }

        public PropertyGridFilter(Func<BasePropertyDescriptor, bool> visibleFunc)
        {
            this.visibleFunc = visibleFunc;
        }

        public PropertyGridFilter(Func<BasePropertyDescriptor, bool> visibleFunc, Func<BasePropertyDescriptor, bool> readOnlyFunc)
        {
            this.visibleFunc = visibleFunc;
            this.readOnlyFunc = readOnlyFunc;
        }

        public PropertyGridFilter(string visiblePattern)
            : this(visiblePattern, null)
        {
        }

        public PropertyGridFilter(string visiblePattern, string readOnlyPattern)
        {
            this.visiblePattern = visiblePattern;
            this.readOnlyPattern = readOnlyPattern;
        }

        public bool Match(PropertyDescriptor pd)
        {
            bool visible = true;
            bool readOnly = pd.IsReadOnly;

            BasePropertyDescriptor bpd = pd as BasePropertyDescriptor;
            // Descriptors that are not BasePropertyDescriptor cannot take the read-only override,
            // so they are shown unchanged.
            if (bpd == null) return true;

            for (PropertyGridFilter filter = this; filter != null; filter = filter.NextFilter)
            {
                if (filter.visibleFunc != null)
                {
                    // The && short-circuits: once a rule hides the property, later visibility
                    // delegates and patterns in the chain are not evaluated.
                    visible = visible && filter.visibleFunc(bpd);
                }
                if (filter.readOnlyFunc != null)
                {
                    // Likewise, once the property is read-only, later read-only delegates and
                    // patterns are skipped.
                    readOnly = readOnly || filter.readOnlyFunc(bpd);
                }

                if (filter.visiblePattern != null)
                {
                    visible = visible && filter.DoMatchVisible(bpd, filter.visiblePattern);
                }
                if (filter.readOnlyPattern != null)
                {
                    readOnly = readOnly || filter.DoMatchReadOnly(bpd, filter.readOnlyPattern);
                }
            }
            // Every read-only rule of the chain, pattern or delegate, locks the property.
            bpd.IsPropertyReadOnly = readOnly;

            // A read-only class-type property also gets the shared plain UITypeEditor and, for an
            // expandable converter, the read-only wrapper from ProxyTypeDescriptor.
            if (bpd.IsPropertyReadOnly && pd.PropertyType.IsClass)
            {
                if (emptyEditor != null) bpd.UserEditor = emptyEditor;
                bpd.UserConverter = ProxyTypeDescriptor.GetReadOnlyConverter(bpd.Converter);
            }

            //if visible is true, property will be displayed
            return visible;
        }

        protected virtual bool DoMatchVisible(BasePropertyDescriptor pd, string pattern)
        {
            // Regex.IsMatch finds the pattern anywhere in the name unless it is anchored, so
            // "Freq" also matches "StartFreq".
            bool match = Regex.IsMatch(pd.Name, pattern);
            return match;
        }

        protected virtual bool DoMatchReadOnly(BasePropertyDescriptor pd, string pattern)
        {
            bool match = Regex.IsMatch(pd.Name, pattern);
            return match;
        }

        /// <summary>
        /// A single plain UITypeEditor instance, shared with ProxyTypeDescriptor and used as the
        /// editor of read-only class-type properties.
        /// </summary>
        internal static readonly object emptyEditor = new System.Drawing.Design.UITypeEditor();
    }

    public class PropertyGridCategoryFilter : PropertyGridFilter
    {
        public PropertyGridCategoryFilter(string visiblePattern)
            : base(visiblePattern)
        {
        }

        public PropertyGridCategoryFilter(string visiblePattern, string readOnlyPattern)
            : base(visiblePattern, readOnlyPattern)
        {
        }

        protected override bool DoMatchVisible(BasePropertyDescriptor pd, string pattern)
        {
            // Matching against Category lets one pattern hide or lock a whole category at once.
            bool match = Regex.IsMatch(pd.Category, pattern);
            return match;
        }

        protected override bool DoMatchReadOnly(BasePropertyDescriptor pd, string pattern)
        {
            bool match = Regex.IsMatch(pd.Category, pattern);
            return match;
        }
    }
}
