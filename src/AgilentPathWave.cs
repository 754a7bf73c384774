/*
 * Declares the shared vocabulary of the framework: enumerations for instrument settings, units,
 * hardware kinds and bit masks, plus small delegate and interface contracts. Many enums pair each
 * member with display text through Description or GuiName attributes. Every member of an enum
 * marked UnitList carries both a GuiName and a ScpiName. The [Flags] enums are bit masks combined
 * with | and tested with &. The remoting interface is a WCF service contract whose operations
 * reach members by string path and pass values as object or string.
 */
namespace Agilent.SS.Framework
{
    using Agilent.Cdf.Api.UI;
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.ServiceModel;

    /// <summary>
    /// Members take the implicit values 0, 1 and 2 in declaration order, as in every enum here
    /// without explicit numbers, so inserting or reordering members changes which member a stored
    /// or cast number maps to.
    /// </summary>
    public enum BitFileFormat
    {
        OneZeroText,
        RawBit,
        InstrumentBit
    }

    /// <summary>
    /// Single-member unit list labelled bps on screen and BPS as its SCPI name; unlike the dB-style
    /// units it has no PrefixNotAllowed marker.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [UnitList]
    public enum BitrateUnit
    {
        [ScpiName("BPS")]
        [GuiName("bps")]
        Bitrate
    }

    /// <summary>
    /// Member names are code identifiers and the Description text is the readable label, e.g.
    /// TriggerAndRun reads "Trigger &amp; Run". EnumDescConverter is the type's TypeConverter, so
    /// TypeDescriptor-based conversion of this enum goes through it.
    /// </summary>
    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum Continuous
    {
        [Description("Free Run")]
        FreeRun,
        [Description("Trigger & Run")]
        TriggerAndRun,
        [Description("Reset & Run")]
        ResetAndRun
    }

    public enum DataFormat
    {
        Xml,
        Bin,
        Zip
    }

    /// <summary>
    /// dBm is 0 and dB is 1. dBUnitEnum also has a dB member, but with value 0, so casting
    /// dBUnitEnum.dB to this type gives dBm.
    /// </summary>
    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum DbDbmUnitEnum
    {
        [PrefixNotAllowed]
        [GuiName("dBm")]
        [ScpiName("DBM")]
        dBm,
        [GuiName("dB")]
        [ScpiName("DB")]
        [PrefixNotAllowed]
        dB
    }

    /// <summary>
    /// Meter is the only member without PrefixNotAllowed.
    /// </summary>
    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum DistanceUnit
    {
        [ScpiName("Meter")]
        [GuiName("m")]
        Meter,
        [GuiName("in")]
        [PrefixNotAllowed]
        [ScpiName("INch")]
        Inch,
        [PrefixNotAllowed]
        [GuiName("ft")]
        [ScpiName("FT")]
        Foot,
        [PrefixNotAllowed]
        [GuiName("yd")]
        [ScpiName("YD")]
        Yard,
        [PrefixNotAllowed]
        [GuiName("mile")]
        [ScpiName("MILE")]
        Mile
    }

    /// <summary>
    /// Unlike an EventHandler, this delegate returns a bool to whoever raises it. When several
    /// handlers are combined, only the last one's return value reaches the caller.
    /// </summary>
    public delegate bool DownloadProgressReportHandler(object sender, DownloadProgressReportEventArgs progressInfo);

    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum ExternalSource
    {
        [Description("Pattern Trigger In 1")]
        PatternTriggerIn1,
        [Description("Pattern Trigger In 2")]
        PatternTriggerIn2
    }

    /// <summary>
    /// The member names differ from their labels: Normal is labelled 50 Ohm and High is labelled
    /// High Impedance. Unlike most of its neighbours, this enum has no TypeConverter attribute.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum ExternalTermination
    {
        [Description("50 Ohm")]
        Normal,
        [Description("High Impedance")]
        High
    }

    public enum FadingMode
    {
        Off,
        On,
        PassThrough
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum Gated
    {
        [Description("Active Low")]
        ActiveLow,
        [Description("Active High")]
        ActiveHigh
    }

    /// <summary>
    /// Values run from 0 to 17 in declaration order, e.g. Vxg is 12. Other is 14 and is followed by
    /// Vsg, Dsp and None, so None is the highest value, not 0. A default-initialised field of this
    /// type therefore holds EsgPsg, not None.
    /// </summary>
    public enum HardwareFamily
    {
        EsgPsg,
        Mxg,
        MxgB,
        Pxb,
        Ext,
        SA,
        Awg,
        M8195,
        Pxie,
        Exm,
        Vxt,
        Vxt2,
        Vxg,
        Exf,
        Other,
        Vsg,
        Dsp,
        None
    }

    /// <summary>
    /// Each Description equals its member name, and the type has no TypeConverter attribute.
    /// </summary>
    public enum HdRfOutputPortType
    {
        [Description("RFIO3")]
        RFIO3,
        [Description("RFIO4")]
        RFIO4
    }

    /// <summary>
    /// Three factory contracts overloaded by arity. A class can implement several of them to be
    /// created with zero, one or two arguments, whose types are fixed by the generic parameters.
    /// </summary>
    public interface IActivator<TResult>
    {
        TResult CreateInstance();
    }

    public interface IActivator<TResult, T>
    {
        TResult CreateInstance(T arg);
    }

    public interface IActivator<TResult, T1, T2>
    {
        TResult CreateInstance(T1 arg1, T2 arg2);
    }

    /// <summary>
    /// Two lookups: one takes only the input, the other also names the wanted result type. Both
    /// return object, so callers must cast the result.
    /// </summary>
    public interface IObjectFinder
    {
        object Find(object input);
        object Find(object input, Type outputType);
    }

    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum IQCorrectionOptimizedPath
    {
        [Description("RF Output")]
        RFOutput,
        [Description("Ext I/Q Output")]
        ExternalIQOutput
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum IQModFilter
    {
        [Description("Auto")]
        Auto,
        /// <summary>
        /// The underscore stands in for the decimal point of 2.1 MHz in the identifier; the
        /// Description carries the readable value.
        /// </summary>
        [Description("2.1 MHz")]
        Bw2_1MHz,
        [Description("40 MHz")]
        Bw40MHz,
        [Description("Through")]
        Through
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum IQModulationAttenuationMode
    {
        Auto,
        Manual
    }

    /// <summary>
    /// Same shape as IQModFilter without the 2.1 MHz entry, so equal names carry different numbers:
    /// Through is 3 there and 2 here.
    /// </summary>
    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum IQOutputFilter
    {
        [Description("Auto")]
        Auto,
        [Description("40 MHz")]
        Bw40MHz,
        [Description("Through")]
        Through
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum IQPath
    {
        Normal,
        Wide
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum IQTimingSkewPath
    {
        RF,
        BB
    }

    /// <summary>
    /// WCF service contract in which every operation addresses its target by a string path instead
    /// of a typed reference. Values cross the wire as object or string, so the serializer must know
    /// every concrete type placed in an object slot.
    /// </summary>
    [ServiceContract]
    public interface IRemotingService
    {
        [OperationContract]
        void AddTypeName(string shortName, string fullName);

        [OperationContract]
        string GetPropertyTypeName(string path);

        [OperationContract]
        object GetValue(string path);

        [OperationContract]
        void SetValue(string path, object value);

        [OperationContract]
        string[] GetMemberNames(string path);

        /// <summary>
        /// Because Invoke's parameters and result are typed object, the data contract serializer
        /// accepts only the array types declared here as known types: int[], byte[], string[],
        /// float[] and double[]. Another array type, such as long[], placed in an object slot fails
        /// serialization unless it is added to this list.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(int[]))]
        [ServiceKnownType(typeof(byte[]))]
        [ServiceKnownType(typeof(string[]))]
        [ServiceKnownType(typeof(float[]))]
        [ServiceKnownType(typeof(double[]))]
        object Invoke(string path, object[] parameters);

        /// <summary>
        /// Text variant: the arguments and the result are plain strings, so no object-typed value
        /// needs an extra known type.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(string[]))]
        string TextInvoke(string path, string[] parameters);

        [OperationContract]
        string ReadError();
    }

    /// <summary>
    /// Holds setting state (a dirty flag, a system state string and an untyped message sink) and
    /// two hooks that both receive a MethodContext.
    /// </summary>
    public interface ISettingProvider
    {
        bool IsDirty { get; set; }

        string SystemState { get; set; }

        object MessageSink { get; set; }

        void ProcessSettingChange(MethodContext context);

        void BeforeSettingChange(MethodContext context);
    }

    /// <summary>
    /// Read-only description of a quantity entry: which buttons to show, a title text and the unit
    /// strings it accepts.
    /// </summary>
    public interface ISignalSolutionQuantityDataElement
    {
        bool ShowOKButton { get; }

        bool ShowCancelButton { get; }

        string TerminatorTitleText { get; }

        string[] ValidUnits { get; }
    }

    [Obfuscation(Exclude=true)]
    public interface IValueProvider<T>
    {
        T Value { get; }
    }

    /// <summary>
    /// Save and Recall take the same XElementContext type, so one context class carries state in
    /// both directions.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IXmlSaveRecall
    {
        void Save(XElementContext context);
        void Recall(XElementContext context);
    }

    /// <summary>
    /// Several Descriptions name two models under one member, and one member's Description differs
    /// from its name. NA, the last value (15), is the only member without a Description.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum InstrumentModelNumber
    {
        [Description("E4438C")]
        E4438C,
        [Description("E8267D")]
        E8267D,
        [Description("N5162A/N5182A")]
        N5182A,
        [Description("N5106A")]
        N5106A,
        [Description("N5172B/N5182B")]
        N5182B,
        [Description("EXT")]
        E6607A,
        [Description("Wireless Connectivity Test Set")]
        E6630A,
        [Description("M9381A/M9383A")]
        M9381A,
        [Description("M8190A")]
        M8190A,
        [Description("M8195A")]
        M8195A,
        [Description("E6640A")]
        E6640A,
        [Description("M9420A/M9421A")]
        M9420A,
        [Description("M9410A/M9411A")]
        M9410A,
        [Description("E6650A")]
        E6650A,
        [Description("M9383B/M9384B")]
        M9383B,
        NA
    }

    /// <summary>
    /// One flag per bit, from Bit0 (1) to Bit30 (1 &lt;&lt; 30 = 1073741824). There is no Bit31
    /// because 1 &lt;&lt; 31 on an int is int.MinValue, a negative number. Combine flags with |,
    /// e.g. Bit0 | Bit3 is 9.
    /// </summary>
    [Flags]
    public enum Int32Bits
    {
        None = 0,
        Bit0 = 1 << 0,
        Bit1 = 1 << 1,
        Bit2 = 1 << 2,
        Bit3 = 1 << 3,
        Bit4 = 1 << 4,
        Bit5 = 1 << 5,
        Bit6 = 1 << 6,
        Bit7 = 1 << 7,
        Bit8 = 1 << 8,
        Bit9 = 1 << 9,
        Bit10 = 1 << 10,
        Bit11 = 1 << 11,
        Bit12 = 1 << 12,
        Bit13 = 1 << 13,
        Bit14 = 1 << 14,
        Bit15 = 1 << 15,
        Bit16 = 1 << 16,
        Bit17 = 1 << 17,
        Bit18 = 1 << 18,
        Bit19 = 1 << 19,
        Bit20 = 1 << 20,
        Bit21 = 1 << 21,
        Bit22 = 1 << 22,
        Bit23 = 1 << 23,
        Bit24 = 1 << 24,
        Bit25 = 1 << 25,
        Bit26 = 1 << 26,
        Bit27 = 1 << 27,
        Bit28 = 1 << 28,
        Bit29 = 1 << 29,
        Bit30 = 1 << 30
    }

    /// <summary>
    /// Values 0 to 3 for the x3, x12, x24 and x48 factors. AxieAwgOutputDacWidth spells the same
    /// modes with other numbers, so casting between the two types would pair INTx3 (0) with WSPeed
    /// (0).
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum InterpolatedMode
    {
        INTx3,
        INTx12,
        INTx24,
        INTx48
    }

    /// <summary>
    /// Both is a third value (2), not a combination: the enum is not [Flags], and Channel1 |
    /// Channel2 is 0 | 1 = 1, which is Channel2.
    /// </summary>
    public enum M8190A_ActiveChannel
    {
        Channel1,
        Channel2,
        Both
    }

    /// <summary>
    /// Field order and widths match the Win32 MEMORYSTATUS record: eight 32-bit fields, 32 bytes in
    /// all, laid out in declaration order because a C# struct is sequential by default. The uint
    /// fields cap each figure at about 4 GB.
    /// </summary>
    internal struct MEMORYSTATUS
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public uint dwTotalPhys;
        public uint dwAvailPhys;
        public uint dwTotalPageFile;
        public uint dwAvailPageFile;
        public uint dwTotalVirtual;
        public uint dwAvailVirtual;
    }

    /// <summary>
    /// The 64-bit form has two uints and then seven ulongs: 4 + 4 + 7 × 8 = 64 bytes, with the
    /// first 8-byte field aligned at offset 8. When the struct is passed to GlobalMemoryStatusEx,
    /// dwLength must first be set to 64.
    /// </summary>
    internal struct MEMORYSTATUSEX
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ulTotalPhys;
        public ulong ulAvailPhys;
        public ulong ulTotalPageFile;
        public ulong ulAvailPageFile;
        public ulong ulTotalVirtual;
        public ulong ulAvailVirtual;
        public ulong ulAvailExtendedVirtual;
    }

    /// <summary>
    /// All three members forbid prefixes. Percentage shows as % with the SCPI name PCT, the same
    /// pair as PercentageUnit.
    /// </summary>
    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum MarkerLimitUnitsEnum
    {
        [PrefixNotAllowed]
        [GuiName("Integer")]
        [ScpiName("INT")]
        Integer,
        [GuiName("dB")]
        [PrefixNotAllowed]
        [ScpiName("DB")]
        dB,
        [ScpiName("PCT")]
        [PrefixNotAllowed]
        [GuiName("%")]
        Percentage
    }

    /// <summary>
    /// None takes 0, so Marker1 to Marker4 take the values 1 to 4, matching their marker numbers.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum MarkerRouting
    {
        [Description("None")]
        None,
        [Description("Marker 1")]
        Marker1,
        [Description("Marker 2")]
        Marker2,
        [Description("Marker 3")]
        Marker3,
        [Description("Marker 4")]
        Marker4
    }

    public enum ModulationFilter
    {
        [Description("Root Nyquist")]
        RootNyquist,
        [Description("Nyquist")]
        Nyquist
    }

    public enum MultiBbgSync
    {
        Off,
        Master,
        Slave
    }

    /// <summary>
    /// Action-style delegates for five to eight arguments of any types, with no return value.
    /// </summary>
    public delegate void MyAction<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

    public delegate void MyAction<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);

    public delegate void MyAction<T1, T2, T3, T4, T5, T6, T7>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7);

    public delegate void MyAction<T1, T2, T3, T4, T5, T6, T7, T8>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, T8 arg8);

    /// <summary>
    /// Result-returning counterparts for five and six arguments. TResult comes last in the type
    /// list but is the return type.
    /// </summary>
    public delegate TResult MyFunc<T1, T2, T3, T4, T5, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

    public delegate TResult MyFunc<T1, T2, T3, T4, T5, T6, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);

    /// <summary>
    /// Per-parameter flags in groups of three, each group holding a value bit, an Initialized bit
    /// and an Attribute bit: ReadOnly uses 1/2/4, GrayOut 8/16/32 and Browsable 64/128/256. The
    /// value 512 is unused, and the last three flags stand alone at 1024, 2048 and 4096. A mask
    /// holding ReadOnly and ReadOnlyInitialized equals 3.
    /// </summary>
    [Flags]
    internal enum ParameterBits
    {
        ReadOnly = 1,
        ReadOnlyInitialized = 2,
        ReadOnlyAttribute = 4,
        GrayOut = 8,
        GrayOutInitialized = 16,
        GrayOutAttribute = 32,
        Browsable = 64,
        BrowsableInitialized = 128,
        BrowsableAttribute = 256,
        DefaultValueInitialized = 1024,
        ScpiNodeNameInitialized = 2048,
        QueryRangeInitialized = 4096
    }

    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum PercentageUnit
    {
        [ScpiName("PCT")]
        [GuiName("%")]
        [PrefixNotAllowed]
        Percentage
    }

    /// <summary>
    /// Carries the TypeConverter attribute but has no Description on its members.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum Polarity
    {
        Positive,
        Negative
    }

    /// <summary>
    /// Has Description labels but no TypeConverter attribute, the reverse of Polarity.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum PowerSearchMode
    {
        [Description("Manual")]
        Manual,
        [Description("Auto")]
        Auto,
        [Description("Span")]
        Span
    }

    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum PowerSearchReference
    {
        [Description("RMS")]
        Rms,
        [Description("Fixed")]
        Fixed,
        [Description("Manual")]
        Manual,
        [Description("Modulated")]
        Modulated
    }

    /// <summary>
    /// CanReadWrite is the composite CanRead | CanWrite = 3. The test (bits &amp; CanReadWrite) ==
    /// CanReadWrite requires both flags, while a nonzero result only shows that at least one is
    /// set.
    /// </summary>
    [Flags]
    public enum PropertyBits
    {
        None = 0,
        CanRead = 1,
        CanWrite = 2,
        IsString = 4,
        IsValueType = 8,
        IsEnum = 16,
        DefaultValue = 32,
        XmlIgnore = 64,
        XmlElement = 128,
        CanReadWrite = CanRead | CanWrite
    }

    /// <summary>
    /// TRIG1 takes 0, so PXI0 to PXI7 take the values 1 to 8, one above their trailing digit.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum PxieExternalSource
    {
        [Description("TRIG1")]
        TRIG1,
        [Description("PXI0")]
        PXI0,
        [Description("PXI1")]
        PXI1,
        [Description("PXI2")]
        PXI2,
        [Description("PXI3")]
        PXI3,
        [Description("PXI4")]
        PXI4,
        [Description("PXI5")]
        PXI5,
        [Description("PXI6")]
        PXI6,
        [Description("PXI7")]
        PXI7
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum RFDuringPowerSearch
    {
        [Description("Normal")]
        Normal,
        [Description("Minimum")]
        Minimum
    }

    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum Reference
    {
        [Description("External")]
        External,
        [Description("Internal")]
        Internal
    }

    /// <summary>
    /// RFO is 0 here and in RfOutputPortTypeVxt, but the other two values name different ports in
    /// each type (RFIO1/RFIO2 here, RFFD/RFHD there).
    /// </summary>
    public enum RfOutputPortType
    {
        [Description("RF Out")]
        RFO,
        [Description("RFIO1")]
        RFIO1,
        [Description("RFIO2")]
        RFIO2
    }

    public enum RfOutputPortTypeVxt
    {
        [Description("RF Out")]
        RFO,
        [Description("RFIO FD")]
        RFFD,
        [Description("RFIO HD")]
        RFHD
    }

    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum SNRFormat
    {
        [Description("SNR")]
        SNR,
        [Description("Eb/No")]
        EBNO
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [UnitList]
    public enum SampleRateUnit
    {
        [GuiName("Sa/s")]
        [ScpiName("SPS")]
        SamplesPerSecond
    }

    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum SamplesUnitEnum
    {
        [GuiName("Samples")]
        [PrefixNotAllowed]
        [ScpiName("SAMPles")]
        Samples
    }

    /// <summary>
    /// Each option is a distinct power of two, so the options combine freely. For example,
    /// QueryOnly | UnitEnabled is 18, and HasFlag(QueryOnly) still holds for that value.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [Flags]
    public enum ScpiNameOption
    {
        None = 0,
        CustomerInvisible = 1,
        QueryOnly = 2,
        RangeQueryEnabled = 4,
        DefaultEnabled = 8,
        UnitEnabled = 16,
        SuffixInName = 32,
        NoSignPrefix = 64
    }

    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum SecondUnit
    {
        [GuiName("s")]
        [ScpiName("S")]
        Second
    }

    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum SegmentAdvance
    {
        [Description("Continuous")]
        Continuous,
        [Description("Single")]
        Single
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum SingleTrigger
    {
        [Description("No Retrigger")]
        NoRetrigger,
        [Description("Buffered Trigger")]
        BufferedTrigger,
        [Description("Restart on Trigger")]
        RestartOnTrigger
    }

    /// <summary>
    /// MetersPerSecond is the only member without PrefixNotAllowed.
    /// </summary>
    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum SpeedUnit
    {
        [PrefixNotAllowed]
        [GuiName("km/h")]
        [ScpiName("KPH")]
        KilometersPerHour,
        [ScpiName("MPS")]
        [GuiName("m/s")]
        MetersPerSecond,
        [ScpiName("FPS")]
        [PrefixNotAllowed]
        [GuiName("ft/s")]
        FeetPerSecond,
        [GuiName("mph")]
        [ScpiName("MPH")]
        [PrefixNotAllowed]
        MilesPerHour
    }

    public enum StorageUnit
    {
        Nvwfm,
        Wfm,
        Swfm
    }

    /// <summary>
    /// External (0) is a separate member from the numbered External1 (3) and External2 (4).
    /// Immediate is last at 5.
    /// </summary>
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [TypeConverter(typeof(EnumDescConverter))]
    public enum TriggerSource
    {
        [Description("External")]
        External,
        [Description("Bus")]
        Bus,
        [Description("Trigger Key")]
        TriggerKey,
        [Description("External 1")]
        External1,
        [Description("External 2")]
        External2,
        [Description("Immediate")]
        Immediate
    }

    /// <summary>
    /// Continuous and Single share names with SegmentAdvance members but belong to a different
    /// type. Here the member SegmentAdvance is 3.
    /// </summary>
    [TypeConverter(typeof(EnumDescConverter))]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum TriggerType
    {
        [Description("Continuous")]
        Continuous,
        [Description("Single")]
        Single,
        [Description("Gated")]
        Gated,
        [Description("Segment Advance")]
        SegmentAdvance
    }

    /// <summary>
    /// Per-type initialization flags 1, 2 and 4, with None (0) as the cleared mask.
    /// ScpiNodeNameInitialized is 4 here but 2048 in ParameterBits, so masks of the two types must
    /// not be mixed.
    /// </summary>
    [Flags]
    public enum TypeBits
    {
        None = 0,
        XmlPropertyDictionaryInitialized = 1,
        ItemPropertyInitialized = 2,
        ScpiNodeNameInitialized = 4
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum VcoClock
    {
        Internal,
        External
    }

    /// <summary>
    /// VersionMatch is 0, so a default-initialised value reads as a match. ErrorDetected is 3.
    /// </summary>
    public enum VersionMatchResult
    {
        VersionMatch,
        FirmwareOlder,
        SoftwareOlder,
        ErrorDetected
    }

    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum VoltUnit
    {
        [GuiName("V")]
        [ScpiName("V")]
        Volt
    }

    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum VrmsUnit
    {
        [ScpiName("VRMS")]
        [GuiName("Vrms")]
        Vrms
    }

    [UnitList]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public enum WattUnit
    {
        [GuiName("W")]
        [ScpiName("W")]
        Watt
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [UnitList]
    public enum WavelengthUnit
    {
        /// <summary>
        /// The GuiName is the non-ASCII Greek letter lambda, while the SCPI name stays ASCII.
        /// </summary>
        [ScpiName("WAVElength")]
        [GuiName("λ")]
        [PrefixNotAllowed]
        Wavelength
    }

    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    [UnitList]
    public enum dBUnitEnum
    {
        /// <summary>
        /// Carries the same labels as DbDbmUnitEnum.dB, but the value is 0 here instead of 1.
        /// </summary>
        [GuiName("dB")]
        [ScpiName("DB")]
        [PrefixNotAllowed]
        dB
    }
}
