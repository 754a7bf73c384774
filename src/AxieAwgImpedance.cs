/*
 * Impedance choices; Low is 0 and High follows as 1.
 */
using System.Reflection;

namespace Agilent.SS.Framework
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AxieAwgImpedance
	{
		Low = 0,
		High
	}
}
