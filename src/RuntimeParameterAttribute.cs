/*
 * Property attribute that carries an ApplyMode, which is ApplyMode.None when applied without an
 * argument; two instances are equal when their modes match.
 */
using System;

namespace Agilent.SS.Framework
{
	[AttributeUsage(AttributeTargets.Property)]
	[System.Reflection.Obfuscation(Exclude = true)]
	public sealed class RuntimeParameterAttribute : Attribute
	{
		public RuntimeParameterAttribute()
		{
			this.Mode = ApplyMode.None;
		}

		public RuntimeParameterAttribute(ApplyMode mode)
		{
			this.Mode = mode;
		}

		ApplyMode mode;

		public ApplyMode Mode
		{
			get { return mode; }
			// Mode has a public setter, so it can change after the attribute is created.
			set { mode = value; }
		}
		
		public override bool Equals(object obj)
		{
			if (obj == this) 
			{
				return true;
			}

			RuntimeParameterAttribute rpa = obj as RuntimeParameterAttribute;
			if (rpa == null)
			{
				return false;
			}

			return Mode == rpa.Mode;
		}
		
		public override int GetHashCode() 
		{
			return base.GetHashCode();
		}
    }
}
