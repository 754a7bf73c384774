/*
 * Strobe choices, each with a SCPI name and a GUI name; the values are explicit, so User is 1 and
 * FreeRun is 0 regardless of declaration order.
 */
using Agilent.Cdf.Api.UI;
using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
	[TypeConverter(typeof(EnumDescConverter))]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AuxInputStrobe
	{
		[ScpiName("USER"), GuiName("User")]
		User = 1,
		[GuiName("Free Run"), ScpiName("FREE")]
		FreeRun = 0
	}
}
