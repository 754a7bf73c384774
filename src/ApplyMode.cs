namespace Agilent.SS.Framework
{
	/// <summary>
	/// ApplyModes are used to specify how information will be sent to the instrument. </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public enum ApplyMode
	{
		/// <summary>
		/// None is 0, so it is the default value of an unset field.
		/// </summary>
		None = 0,
		Immediate = 1,
		UponRequest = 2
	}
}
