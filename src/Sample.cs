using System.Runtime.InteropServices;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Represents a class that allocates a 2 byte memory in
	/// a location which can be accessed as either 2 single
	/// bytes or one short. This structure is helpful in 
	/// converting the data between bits and bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct Sample : System.IEquatable<Sample>
	{
		/// <summary>
		/// Designates a low byte memory span in the object.
		/// </summary>
		[FieldOffset(0)]
		public byte LowByte;

		/// <summary>
		/// Designates a high byte memory span in the object.
		/// </summary>
		[FieldOffset(1)]
		public byte HighByte;

		/// <summary>
		/// Designates a memory span equal to a short in the object.
		/// </summary>
		[FieldOffset(0)]
		public short Value;

		#region Equality overloads

		/// <summary>
		///  Gets the hash value of the current object.
		/// </summary>
		/// <returns> The hash value of the current object. </returns>
		public override int GetHashCode()
		{
			// The hash and all equality checks use only Value; since the bytes overlay it, two
			// samples with the same bytes always compare equal.
			return Value.GetHashCode();
		}

		/// <summary>
		///  Checks if the value of 'obj' is equal to the current value.
		/// </summary>
		/// <param name="obj"> 'Obj' is an instance of a Sample struct. </param>
		/// <returns> 'True' if the value of 'obj' is equal 
		/// to the current value; 'false' otherwise. </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			// A boxed Sample is compared by its short value; any other type, including a boxed
			// short with the same bits, is not equal.
			if (obj is Sample)
				return ((Sample)obj).Value == this.Value;

			return false;
		}

		/// <summary>
		/// Checks if the value of 'other' is equal to the current value.
		/// </summary>
		/// <param name="other"> 'Other' is an instance of a Sample struct.</param>
		/// <returns> 'True' if the value of 'other' is equal 
		/// to the current value; 'false' otherwise. </returns>
		public bool Equals(Sample other)
		{
			return this.Value == other.Value;
		}

		/// <summary>
		/// Defines a '==' operator.
		/// </summary>
		/// <param name="left"> Left operand, an instance of the Sample struct. </param>
		/// <param name="right">Right operand, an instance of the Sample struct. </param>
		/// <returns> 'True' if 'left' is equal to 'right'; 'false' otherwise. </returns>
		public static bool operator ==(Sample left, Sample right)
		{
			return left.Value == right.Value;
		}

		/// <summary>
		/// Defines a '!=' operator.
		/// </summary>
		/// <param name="left"> Left operand, an instance of the Sample struct. </param>
		/// <param name="right">Right operand, an instance of the Sample struct. </param>
		/// <returns> 'True' if 'left' is NOT equal to 'right'; 'false' otherwise. </returns>
		public static bool operator !=(Sample left, Sample right)
		{
			// Written as the negation of the equality test so the two operators always agree.
			return !(left.Value == right.Value);
		}

		#endregion
	}
}
