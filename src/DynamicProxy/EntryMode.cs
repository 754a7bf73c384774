/*
 * Combinable bit flags; each member is a distinct power of two, so modes can be OR-ed together.
 */
#region Using directives

using System;

#endregion

namespace Agilent.SS.Framework.DynamicProxy
{
    [Flags]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = true)]
    public enum EntryMode
    {
        Pre = 1 << 0,
        Replace = 1 << 1,
        Post = 1 << 2,
        Lock = 1 << 3,
        RecordReturnValue = 1 << 4
    }
}
