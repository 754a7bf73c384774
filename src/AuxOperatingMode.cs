using System.Reflection;

namespace Agilent.SS.Framework
{

	/// <summary>
	/// This enum is used to specify "power operating mode".
	/// </summary>
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AuxOperatingMode
	{
		/// <summary>
		/// Dedicated aux power.
		/// </summary>
		Dedicated = 0,

		/// <summary>
		/// Multiplexed aux power.
		/// </summary>
		Multiplexed = 1
	}
}
