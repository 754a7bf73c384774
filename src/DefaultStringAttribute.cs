using System;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// The default of a property given as the text it shows (compared with the converted value).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DefaultStringAttribute : Attribute
	{
		private readonly string value;

		public DefaultStringAttribute(string value)
		{
			this.value = value;
		}

		public string Value
		{
			get { return this.value; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as DefaultStringAttribute;
			return other != null && other.value == this.value;
		}

		public override int GetHashCode()
		{
			return this.value == null ? 0 : this.value.GetHashCode();
		}
	}
}
