/*
 * Static shortcuts for reading and writing the IsReadOnly flag of the ParameterState that Note
 * keeps for a component's member; Clear does nothing.
 */
namespace Agilent.SS.Framework
{
    using System;

    public sealed class ReadOnlyNote
    {
        private ReadOnlyNote()
        {
        }

        public static void Clear()
        {
        }

        public static void SetValue(object component, string memberName, bool value)
        {
            ParameterState item = Note.Instance.GetParameterState(component, memberName);
            // Setting marks the flag initialized, so the member's ReadOnlyAttribute is no longer
            // consulted.
            item.IsReadOnly = value;
        }

        public static bool GetValue(object component, string memberName)
        {
            ParameterState item = Note.Instance.GetParameterState(component, memberName);
            return item.IsReadOnly;
        }

        public static bool Contains(object component, string memberName)
        {
            return Note.Instance.Contains(component, memberName);
        }
    }
}
