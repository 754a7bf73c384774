/*
 * Static helpers that store and read a default string on the parameter state that the shared Note
 * instance keeps for each component and member name.
 */
using System;

namespace Agilent.SS.Framework
{
	public sealed class BoldNote
	{
		public static void Clear()
		{
		}

		public static void SetValue(object component, string memberName, string defaultString)
		{
			ParameterState state = Note.Instance.GetParameterState(component, memberName);
			state.DefaultString = defaultString;
		}

		public static string GetValue(object component, string memberName)
		{
			ParameterState state = Note.Instance.GetParameterState(component, memberName);
			return state.DefaultString;
		}

		public static bool Contains(object component, string memberName)
		{
			// Asks Note directly, without fetching a parameter state.
			return Note.Instance.Contains(component, memberName);
		}
	}
}
