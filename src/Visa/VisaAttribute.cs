/*
 * Gives readable names to two fixed hexadecimal codes, stored as int enum values.
 */
namespace Agilent.SS.Framework.Visa
{
    /// <summary>
    /// VISA attribute
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = true)]
    public enum VisaAttribute
    {
        SendEndEnable = unchecked((int)0x3FFF0016),
        TimeoutValue = unchecked((int)0x3FFF001A)
    }
}
