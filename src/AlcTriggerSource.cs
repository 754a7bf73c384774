/*
 * Names the trigger sources Auto and PXI0 to PXI7, each with an upper-case Description string;
 * implicit values run from 0 for Auto to 8 for PXI7.
 */
using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[TypeConverter(typeof(EnumDescConverter))]
	public enum AlcTriggerSource
	{
		[Description("AUTO")]
		Auto,
		[Description("PXI0")]
		PXI0,
		[Description("PXI1")]
		PXI1,
		[Description("PXI2")]
		PXI2,
		[Description("PXI3")]
		PXI3,
		[Description("PXI4")]
		PXI4,
		[Description("PXI5")]
		PXI5,
		[Description("PXI6")]
		PXI6,
		[Description("PXI7")]
		PXI7
	}
}
