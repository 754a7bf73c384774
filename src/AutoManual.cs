/*
 * A two-valued choice with explicit values: Auto is 0 and Manual is 1.
 */
using System.Reflection;

namespace Agilent.SS.Framework
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AutoManual
	{
		Auto = 0,
		Manual = 1,
	}
}
