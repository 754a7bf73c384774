using System;
namespace Agilent.SS.Framework
{
	/// <summary>
	/// Null-propagating helpers. Every method returns its null or failure value without calling the
	/// delegate when input is null; a null delegate with non-null input throws.
	/// </summary>
	public static class NullChecks
	{
		/// <summary>
		/// This extension method allows you to access member functions of a class instance without checking for null reference.
		/// In case the given class instance is null, the extension method will return <c>null</c>.
		/// </summary>
		/// <typeparam name="TInput">The type object.</typeparam>
		/// <typeparam name="TResult">The type of the return value from evaluator.</typeparam>
		/// <param name="input">The object that can be null.</param>
		/// <param name="evaluator">The function to be executed on the input object.</param>
		/// <returns>The value returned from the evaluator function. It will be null if the input object is null.</returns>
		public static TResult With<TInput, TResult>(this TInput input, Func<TInput, TResult> evaluator)
			where TInput : class
			where TResult : class
		{
			if (input == null)
				return default(TResult);
			return evaluator(input);
		}

		/// <summary>
		/// This extension method allows you to access member functions of a class instance without checking for null reference.
		/// In case the given class instance is null, the extension method will return an assigned value.
		/// </summary>
		/// <typeparam name="TInput">The type object.</typeparam>
		/// <typeparam name="TResult">The type of the return value from evaluator.</typeparam>
		/// <param name="input">The object that can be null.</param>
		/// <param name="evaluator">The function to be executed on the input object.</param>
		/// <param name="failureValue">The value to be returned if the input object is null.</param>
		/// <returns>The value returned from the evaluator function. It will <paramref name="failureValue"/> if the input object is null.</returns>
		public static TResult Return<TInput, TResult>(this TInput input, Func<TInput, TResult> evaluator, TResult failureValue)
			where TInput : class
		{
			// Unlike With, TResult may be a value type here, so failureValue replaces the null
			// default.
			if (input == null)
				return failureValue;
			return evaluator(input);
		}

		/// <summary>
		/// This extension method allows you to access member functions of a class instance without checking for null reference.
		/// In case the given class instance is null, the extension method will return null. The functional difference between
		/// this method and <see cref="With"/> is you can decide what to do with the input object by returning a boolean value
		/// in this method but with method can just return the value from the evaluator function.
		/// </summary>
		/// <typeparam name="TInput">The type object.</typeparam>
		/// <param name="input">The object that can be null.</param>
		/// <param name="evaluator">The function to be executed on the input object.</param>
		/// <returns>The instance of input object if the evaluator returns true; otherwise null.</returns>
		public static TInput If<TInput>(this TInput input, Func<TInput, bool> evaluator)
			where TInput : class
		{
			if (input == null)
				return default(TInput);
			// Returns the same instance or null, which allows chaining with further If, Unless,
			// With or Do calls.
			return evaluator(input) ? input : default(TInput);
		}

		/// <summary>
		/// This extension method allows you to access member functions of a class instance without checking for null reference.
		/// In case the given class instance is null, the extension method will return null. This method is a converse action to <see cref="If"/>,
		/// which will return null when the condition is true.
		/// </summary>
		/// <typeparam name="TInput">The type object.</typeparam>
		/// <param name="input">The object that can be null.</param>
		/// <param name="evaluator">The function to be executed on the input object.</param>
		/// <returns>The instance of input object if the evaluator returns false; otherwise null.</returns>
		public static TInput Unless<TInput>(this TInput input, Func<TInput, bool> evaluator)
			where TInput : class
		{
			if (input == null)
				return default(TInput);
			return evaluator(input) ? default(TInput) : input;
		}

		/// <summary>
		/// This extension method allows you to access member functions of a class instance without checking for null reference.
		/// In case the given class instance is null, the extension method will do nothing.
		/// </summary>
		/// <typeparam name="TInput">The type object.</typeparam>
		/// <param name="input">The object that can be null.</param>
		/// <param name="action">The action to be executed on the input object.</param>
		/// <returns>The input object.</returns>
		public static TInput Do<TInput>(this TInput input, Action<TInput> action)
			where TInput : class
		{
			if (input == null)
				return default(TInput);
			// Returns the input, not an action result, so the calls can be chained.
			action(input);
			return input;
		}
	}
}
