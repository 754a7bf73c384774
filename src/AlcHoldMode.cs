/*
 * Names three hold modes with Description display text; their implicit values run 0 to 2 in
 * declaration order.
 */
using System.ComponentModel;
using System.Reflection;

namespace Agilent.SS.Framework
{
	[TypeConverter(typeof(EnumDescConverter))]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AlcHoldMode
	{
		[Description("Off")]
		Off,
		[Description("Hold on Marker")]
		HoldOnMarker,
		[Description("Track on Marker")]
		TrackOnMarker
	}
}
