using System;
using System.Globalization;
namespace Agilent.SS.Framework
{
	/// <summary>
	/// Extension methods that simplify common operations with enumerated values.
	/// </summary>
	/// <remarks>
	/// In general, these methods should not be called directly from Signal Studio.
	/// Instead, use the appropriate helper methods/structures to perform bitwise queries
	/// and operations.
	/// </remarks>
	public static class EnumerationExtensions
	{
		/// <summary>
		/// Determines an enumerated value has a particular bitflag set.
		/// </summary>
		/// <typeparam name="T">The type containing the value to be tested.</typeparam>
		/// <param name="type">Enumerated type that will be tested.</param>
		/// <param name="value">Enumerated value checked against the type argument.</param>
		/// <returns>True if the type is one of the optional members defined in the enumeration; otherwise false.</returns>
		public static bool Has<T>(this Enum type, T value)
		{
			// Values go through object to int casts, so only enums whose underlying type is int
			// work. Any failed cast returns false instead of throwing. A zero value always
			// matches.
			try
			{
				return (((int)(object)type & (int)(object)value) == (int)(object)value);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Determines the target value is a member of a particular enumerated type.
		/// </summary>
		/// <typeparam name="T">The type containing the value to be tested.</typeparam>
		/// <param name="type">Enumerated type that will be tested.</param>
		/// <param name="value">Enumerated value checked against the type argument.</param>
		/// <returns>True if the target value is a member of the enumeration.</returns>
		public static bool Is<T>(this Enum type, T value)
		{
			// Comparison is by int value, so members of different enums with equal numbers compare
			// equal.
			try
			{
				return (int)(object)type == (int)(object)value;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Performs a bitwise OR operation on the specified enumerated values, 
		/// appending the bitflag portion from the incoming value.
		/// </summary>
		/// <typeparam name="T">The enumerated type.</typeparam>
		/// <param name="type">Existing enumerated value.</param>
		/// <param name="value">Value to append.</param>
		/// <returns>Enumerated type with appended bitflag.</returns>
		public static T Add<T>(this Enum type, T value)
		{
			// The boxed int result is unboxed to T, so T must be an int-based enum. Otherwise the
			// resulting InvalidCastException is wrapped as an ArgumentException.
			try
			{
				return (T)(object)((int)(object)type | (int)(object)value);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture,
					"Could not append value from enumerated type '{0}'.",
					typeof(T).Name
					), ex);
			}
		}

		/// <summary>
		/// Performs a bitwise AND operation on the specified enumerated values, 
		/// removing the bitflag portion from the incoming value.
		/// </summary>
		/// <typeparam name="T">The enumerated type.</typeparam>
		/// <param name="type">Existing enumerated value.</param>
		/// <param name="value">Value to remove.</param>
		/// <returns>Enumerated type with removed bitflag.</returns>
		public static T Remove<T>(this Enum type, T value)
		{
			try
			{
				// Clears every bit set in value; for example, 0b0111 with value 0b0010 gives
				// 0b0101.
				return (T)(object)((int)(object)type & ~(int)(object)value);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture,
					"Could not remove value from enumerated type '{0}'.",
					typeof(T).Name
					), ex);
			}
		}
	}
}
