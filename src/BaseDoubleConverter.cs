/*
 * A DoubleConverter base whose CanConvertFrom and CanConvertTo answer true for every context and
 * type, so any conversion request goes on to DoubleConverter's own ConvertFrom and ConvertTo.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;

    /// <summary>
    /// Base class for double converter.
    /// </summary>
    public abstract class BaseDoubleConverter : DoubleConverter
    {
        protected BaseDoubleConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }


    }
}
