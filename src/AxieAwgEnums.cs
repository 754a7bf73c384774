/*
 * Enumerations for the settings of a modular waveform generator: DAC width and output mode, route,
 * reference, sequencing, slope and triggering. Each is an int enum numbered from 0 in declaration
 * order, and only some carry GuiName labels.
 */
using System.Reflection;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
	// Output dac width
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgOutputDacWidth
	{
        /// <summary>
        /// Six modes in one list: WSPeed is 0, WPRecision is 1, and INTX3 to INTX48 are 2 to 5.
        /// InterpolatedMode uses 0 to 3 for the same factors, so casting INTX3 (2) to that type
        /// gives INTx24.
        /// </summary>
        [GuiName("Speed Mode (12bit,12Ghz)")]
        WSPeed,
        [GuiName("Precision Mode (14bit,8Ghz)")]
        WPRecision,
        [GuiName("Interpolated Mode (INTX3)")]
        INTX3,
        [GuiName("Interpolated Mode (INTX12)")]
        INTX12,
        [GuiName("Interpolated Mode (INTX24)")]
        INTX24,
        [GuiName("Interpolated Mode (INTX48)")]
        INTX48
	}

    // Output direct mode
    /// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgOutputDirectMode
    {
        /// <summary>
        /// The values are ordinals, Bits12 = 0 and Bits14 = 1, not the bit counts.
        /// </summary>
        Bits12,
        Bits14
    }

    // Output mode
    /// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgOutputMode
	{
		Direct,
		Interpolated
	}

	// Output route
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgOutputRoute
	{
		Direct,
		DC,
		AC
	}

    // Reference source
    /// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgReferenceSource
    {
        [GuiName("External")]
        External,
        /// <summary>
        /// Axi is displayed as Backplane, so the member name and the label differ.
        /// </summary>
        [GuiName("Backplane")]
        Axi,
        [GuiName("Internal")]
        Internal
    }

    // Sequence mode
    /// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgSequenceMode
	{
		Arbitrary,
		STSequence, 
		STScenario 
	}

	// Slope
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgSlope
	{
		Positive,
		Negative,
		Either
	}

	// Trigger mode
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgTriggerMode
	{
		Continuous,
		Triggered,
		Gated
	}

	// Trigger source
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgTriggerSource
	{
		/// <summary>
		/// None is the last value (4), so a default-initialised field holds Internal, not None.
		/// </summary>
		Internal,
		External,
		Bus,
		Event, 
		None 
	}

	// Trigger source advance
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgTriggerSourceAdvance
	{
		/// <summary>
		/// Trigger and Event are 0 and 1 here and in AxieAwgTriggerSourceEnable, but Event is 3 in
		/// AxieAwgTriggerSource, so these types do not share numbers.
		/// </summary>
		Trigger,
		Event,
		Internal
	}

	// Trigger source enable
	/// <exclude />
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum AxieAwgTriggerSourceEnable
	{
		Trigger,
		Event
	}
}
