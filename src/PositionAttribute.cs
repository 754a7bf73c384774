/*
 * Attribute for properties and fields that carries an integer position; Default holds position 0.
 */
using System;

namespace Agilent.SS.Framework
{
    [System.Reflection.Obfuscation(Exclude = true)]
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class PositionAttribute : Attribute
	{
		public static readonly PositionAttribute Default = new PositionAttribute();

        int value;

        public int Value
        {
            get { return value; }
            // The setter is internal, so code in this assembly can change a position after
            // construction, including the position of the shared Default.
            internal set { this.value = value; }
        }
		
		public PositionAttribute() : this(0)
		{
		}

		public PositionAttribute(int value)
		{
			this.Value = value;
		}
	
		public override bool Equals(object obj)
		{
			if (obj == this) 
			{
				return true;
			}

			if (obj is PositionAttribute) 
			{
				return ((PositionAttribute)obj).Value == this.Value;
			}

			return false;
		}
		
		public override int GetHashCode() 
		{
			return base.GetHashCode();
		}
    }
}
