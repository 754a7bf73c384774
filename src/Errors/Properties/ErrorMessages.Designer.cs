namespace Agilent.SS.Framework.Errors.Properties {
    /// <summary>
    ///   A strongly-typed resource enum, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Agilent.Cdf.Api.ResXStatusEnumGenerator.CdfResourceStatusEnumGenerator", "3.6.13627.12141")]
    [global:: System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public enum ErrorMessages {
        
        /// <summary>
        ///   Looks up a localized string similar to Error Message from {0}:
        ///{1}
        ///.
        /// </summary>
        DefaultCustomMessage,
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; cannot be empty.
        /// </summary>
        EmptyError,
        
        /// <summary>
        ///   Looks up a localized string similar to Use of {0} was disabled by the configuration. Enable &apos;{0}&apos; in configuration to gain access to this API..
        /// </summary>
        FeatureAccessError,
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; is not allowed, as {1} was disabled for {2} in the configuration..
        /// </summary>
        ModifyDisabledSettingError,
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; cannot be used at the present time because a power calibration is currently being performed..
        /// </summary>
        ModifyDuringPowerCalError,
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; is not allowed, as {1} is not real time settable..
        /// </summary>
        ModifyNonRealTimeSettingError,
    }}
