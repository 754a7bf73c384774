/*
 * Declares P/Invoke entry points into visa32.dll for the VISA calls used by the session and
 * discovery code. Each returns the VISA status as an int, which callers hand to
 * VisaSession.CheckStatus. Handles are plain uint values, so the caller must pass each one it
 * opens back to Close.
 */
using System.Runtime.InteropServices;

namespace Agilent.SS.Framework.Visa
{
	/// <summary>
	/// Summary description for NativeMethods.
	/// </summary>
	sealed class NativeMethods
	{
        [DllImport("visa32.dll", EntryPoint = "viClear")]
        public static extern int Clear(uint session);

        [DllImport("visa32.dll", EntryPoint = "viClose")]
        public static extern int Close(uint session);

        /// <summary>
        /// Overwrites desc with the next resource name from a find list made by FindRsrc; callers
        /// pass a 256-byte buffer and read it up to the first zero byte.
        /// </summary>
        [DllImport("visa32.dll", EntryPoint = "viFindNext")]
        public static extern int FindNext(uint findList, byte[] desc);

        /// <summary>
        /// Returns a find-list handle and the match count, and writes the first match into desc;
        /// the find list must later be given to Close.
        /// </summary>
        [DllImport("visa32.dll", EntryPoint = "viFindRsrc")]
        public static extern int FindRsrc(uint session, string expression, out uint findList, out uint retCount, byte[] desc);

        [DllImport("visa32.dll", EntryPoint = "viGetAttribute")]
        public static extern int GetAttribute(uint vi, VisaAttribute attribute, out uint attributeState);

        [DllImport("visa32.dll", EntryPoint = "viOpen")]
        public static extern int Open(uint session, string rsrcName, VisaAccessMode accessMode, uint timeout, out uint vi);

        [DllImport("visa32.dll", EntryPoint = "viOpenDefaultRM")]
        public static extern int OpenDefaultRM(out uint session);

        [DllImport("visa32.dll", EntryPoint = "viRead")]
        public static extern int Read(uint session, byte[] buffer, uint count, out uint retCount);

        [DllImport("visa32.dll", EntryPoint = "viSetAttribute")]
        public static extern int SetAttribute(uint vi, VisaAttribute attribute, uint attributeState);

        [DllImport("visa32.dll", EntryPoint = "viStatusDesc")]
        public static extern int StatusDesc(uint vi, int status, byte[] desc);

        [DllImport("visa32.dll", EntryPoint = "viWrite")]
        public static extern int Write(uint session, byte[] buffer, uint count, out uint retCount);

		/// <summary>
		/// The private constructor prevents instances; the other members are static.
		/// </summary>
		private NativeMethods()
		{
		}
	}
}
