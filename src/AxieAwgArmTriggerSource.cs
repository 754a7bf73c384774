/*
 * Arm trigger source choices; External is 0 and Internal follows as 1.
 */
using System.Reflection;

namespace Agilent.SS.Framework
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AxieAwgArmTriggerSource
	{
		External = 0,
		Internal
	}
}
