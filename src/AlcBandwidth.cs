/*
 * Lists bandwidth choices, each with a Description string holding its display text; the
 * TypeConverter attribute ties the enum to EnumDescConverter.
 */
using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Automatic Level Control Bandwidth
	/// </summary>
	[TypeConverter(typeof(EnumDescConverter))]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AlcBandwidth
	{
		[System.ComponentModel.Description("Auto")]
		BwAuto,
		[System.ComponentModel.Description("100 Hz")]
		Bw100Hz,
		[System.ComponentModel.Description("1 kHz")]
		Bw1kHz,
		[System.ComponentModel.Description("10 kHz")]
		Bw10kHz,
		[System.ComponentModel.Description("100 kHz")]
		Bw100kHz,
		/// <summary>
		/// Values are implicit and follow declaration order, so the 200 Hz series after 100 kHz
		/// gets 5 to 7; inserting or reordering members shifts every later value.
		/// </summary>
		[System.ComponentModel.Description("200 Hz")]
		Bw200Hz,
		[System.ComponentModel.Description("2 kHz")]
		Bw2kHz,
		[System.ComponentModel.Description("20 kHz")]
		Bw20kHz,
		[System.ComponentModel.Description("Very Slow")]
		VerySlow,
		[System.ComponentModel.Description("Slow")]
		Slow,
		[System.ComponentModel.Description("Medium")]
		Medium,
		[System.ComponentModel.Description("Fast")]
		Fast
	}
}
