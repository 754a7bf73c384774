/*
 * Arm mode choices; Self is 0 and Armed follows as 1.
 */
using System.Reflection;

namespace Agilent.SS.Framework
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AxieAwgArmMode
	{
		Self=0,
		Armed
	}
}
