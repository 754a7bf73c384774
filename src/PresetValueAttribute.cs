using System;
using System.ComponentModel;
using System.Globalization;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// The value a property gets on preset when it has no DefaultValueAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PresetValueAttribute : Attribute
	{
		private readonly object value;

		public PresetValueAttribute(object value)
		{
			this.value = value;
		}

		/// <summary>
		/// Converts text to type with its invariant converter, like DefaultValueAttribute(Type, string).
		/// </summary>
		public PresetValueAttribute(Type type, string value)
		{
			try
			{
				if (type.IsEnum)
					this.value = Enum.Parse(type, value, true);
				else
					this.value = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
			}
			catch (Exception)
			{
			}
		}

		public object Value
		{
			get { return this.value; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as PresetValueAttribute;
			return other != null && Equals(other.value, this.value);
		}

		public override int GetHashCode()
		{
			return this.value == null ? 0 : this.value.GetHashCode();
		}
	}
}
