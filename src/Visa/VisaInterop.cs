/*
 * Declares P/Invoke entry points into the VISA library visa32.dll. Each returns a VISA status
 * code, zero for success and negative for errors, which StatusDesc turns into text. The usual
 * order is OpenDefaultRM, then FindRsrc and FindNext or Open with that resource-manager session.
 * Read, Write, Clear and the attribute calls then work on the opened session, and Close ends both.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.SS.Framework.Visa {
    public class VisaInterop{
        [DllImport("visa32.dll", EntryPoint = "viClear")]
        public static extern int Clear(UInt32 session);

        [DllImport("visa32.dll", EntryPoint = "viClose")]
        public static extern int Close(UInt32 session);

        /// <summary>
        /// Continues a FindRsrc list; desc gets the next name and should hold at least 256 bytes.
        /// </summary>
        [DllImport("visa32.dll", EntryPoint = "viFindNext")]
        public static extern int FindNext(UInt32 findList, byte[] desc);

        [DllImport("visa32.dll", EntryPoint = "viFindRsrc")]
        public static extern int FindRsrc(UInt32 session, string expr, out UInt32 findList, out UInt32 retCnt, byte[] desc);

        [DllImport("visa32.dll", EntryPoint = "viGetAttribute")]
        public static extern int GetAttribute(UInt32 vi, VisaAttribute attribute, out UInt32 attrState);

        [DllImport("visa32.dll", EntryPoint = "viOpen")]
        public static extern int Open(UInt32 session, string rsrcName, VisaAccessMode accessMode, UInt32 timeout, out UInt32 vi);

        [DllImport("visa32.dll", EntryPoint = "viOpenDefaultRM")]
        public static extern int OpenDefaultRM(out UInt32 session);

        /// <summary>
        /// count is the buffer size limit; retCount gives the bytes actually read.
        /// </summary>
        [DllImport("visa32.dll", EntryPoint = "viRead")]
        public static extern int Read(UInt32 session, byte[] buf, UInt32 count, out UInt32 retCount);

        [DllImport("visa32.dll", EntryPoint = "viSetAttribute")]
        public static extern int SetAttribute(UInt32 vi, VisaAttribute attribute, UInt32 attrState);

        [DllImport("visa32.dll", EntryPoint = "viStatusDesc")]
        public static extern int StatusDesc(UInt32 vi, Int32 status, byte[] desc);

        [DllImport("visa32.dll", EntryPoint = "viWrite")]
        public static extern int Write(UInt32 session, byte[] buf, UInt32 count, out UInt32 retCount);
    }
}
