namespace Agilent.SS.Framework.Visa
{
    /// <summary>
    /// VISA access mode
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = true)]
    public enum VisaAccessMode
    {
        /// <summary>
        /// No Lock
        /// </summary>
        NoLock = 0,

        /// <summary>
        /// Exclusive Lock
        /// </summary>
        ExclusiveLock = 1,

        /// <summary>
        /// Shared Lock
        /// </summary>
        SharedLock = 2,

        /// <summary>
        /// Load Config
        /// </summary>
        LoadConfig = 4
    }
}
