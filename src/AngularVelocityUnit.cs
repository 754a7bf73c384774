using Agilent.Cdf.Api.UI;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Angular velocity units
	/// </summary>
	[UnitList]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AngularVelocityUnit
	{
		/// <summary>
		/// rad / S
		/// </summary>
		[PrefixNotAllowed, GuiName("rad/s"), ScpiName("RPS")]
		RadiansPerSecond,
		/// <summary>
		/// deg / S
		/// </summary>
		[PrefixNotAllowed, GuiName("°/s"), ScpiName("DPS")]
		DegreesPerSecond
	}
}
