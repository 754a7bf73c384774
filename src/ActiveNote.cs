/*
 * Reads and writes the Visible flag on the parameter state that Note.Instance returns for a
 * component and member name, and passes Contains through to the same instance. Clear has an empty
 * body and changes nothing.
 */
using System;

namespace Agilent.SS.Framework
{
    public sealed class ActiveNote
    {
        public static void Clear()
        {
        }

        public static void SetValue(object component, string memberName, bool value)
        {
            ParameterState parameterState = Note.Instance.GetParameterState(component, memberName);
            parameterState.Visible = value;
        }

        public static bool GetValue(object component, string memberName)
        {
            ParameterState parameterState = Note.Instance.GetParameterState(component, memberName);
            return parameterState.Visible;
        }

        public static bool Contains(object component, string memberName)
        {
            return Note.Instance.Contains(component, memberName);
        }
    }
}
