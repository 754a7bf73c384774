using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Active channel configuration for an AWG
	/// </summary>
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AxieAwgActiveChannel
	{
		/// <summary>
		/// Channel 1 is the active channel (channel 2 is not enabled)
		/// </summary>
		[Description("Channel 1")]
		Ch1,
		/// <summary>
		/// Channel 2 is the active channel (channel 1 is not enabled).
		/// </summary>
		[Description("Channel 2")]
		Ch2,
		/// <summary>
		/// Both channels are active
		/// </summary>
		[Description("Both")]
		Both
	}
}
