using System;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Define an Enum type for the state of an Application.
	/// </summary>
	public enum AppStateEnum
	{
		/// <summary>
		/// Init is the default value and the state a new AppSettings starts in.
		/// </summary>
		Init, AboutToPlay, IsPlaying, Stop
	}
}
