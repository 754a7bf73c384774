using Agilent.Cdf.Api.UI;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Angle units
	/// </summary>
	[UnitList]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum AngleUnit
	{
		/// <summary>
		/// rad
		/// </summary>
		[PrefixNotAllowed, GuiName("rad"), ScpiName("RAD")]
		Radian,
		/// <summary>
		/// deg
		/// </summary>
		[PrefixNotAllowed, GuiName("deg"), ScpiName("DEG")]
		Degree
	}
}
