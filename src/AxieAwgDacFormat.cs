using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Dac format
	/// </summary>
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AxieAwgDacFormat
	{
		/// <summary>
		/// Return to zero
		/// </summary>
		RZ = 0,
		/// <summary>
		/// No return to zero
		/// </summary>
		NRZ,
		/// <summary>
		/// Double non return to zero
		/// </summary>
		DNRZ,
		/// <summary>
		/// SMP mode, doublet
		/// </summary>
		Doublet
	}
}
