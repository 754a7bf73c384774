/*
 * Drives one VISA instrument connection through the native calls. Open gets a resource manager and
 * a session handle, which every later read, write and attribute call uses, and Close releases
 * both. Write sends text commands with a trailing newline, and Query pairs Write with Read, which
 * gathers the reply in 256-byte pieces. Binary data moves as definite-length blocks: WriteBlock
 * sends one block, the WriteManyBlocks calls spread one block over several calls, and
 * ReadIEEEBlock parses a block reply. Most native statuses go through CheckStatus, which turns
 * errors into ApplicationException.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using System.Globalization;

namespace Agilent.SS.Framework.Visa
{
    public class VisaSession
    {
        /// <summary>
        /// This is the smallest segment WriteBinary will use, and the segment size for block
        /// headers.
        /// </summary>
        private const int MAX_VISA_SEGMENT_LENGTH = 1024;
        /// <summary>
        /// This is the segment size for block payload data.
        /// </summary>
        private const int WAVEFORM_SEGMENT_LENGTH = 102400;

        private uint _Session;
        /// <summary>
        /// Set only after both handles in Open succeed; Close does nothing unless it is true.
        /// </summary>
        private bool _IsOpen;
        private uint _DefaultRM;
        private string _VisaResourceName;

        public bool IsOpen
        {
            get { return _IsOpen; }
        }

        private bool SendEndEnable
        {
            get
            {
                uint state;
                // The getter ignores the returned status; any nonzero attribute value reads as
                // true.
                int stat = NativeMethods.GetAttribute(_Session, VisaAttribute.SendEndEnable, out state);
                return !(state == 0);
            }
            set
            {
                uint state = value ? (uint)1 : (uint)0;
                int stat = NativeMethods.SetAttribute(_Session, VisaAttribute.SendEndEnable, state);
                CheckStatus(stat);
            }
        }

        public uint Timeout
        {
            get
            {
                uint state;
                int stat = NativeMethods.GetAttribute(_Session, VisaAttribute.TimeoutValue, out state);
                return state;
            }
            set
            {
                int stat = NativeMethods.SetAttribute(_Session, VisaAttribute.TimeoutValue, value);
                CheckStatus(stat);
            }
        }

        public static void CheckStatus(Int32 status)
        {
            // Status 0 and 0x3FFF0006 return quietly. Any other value becomes an
            // ApplicationException whose text comes from StatusDesc, or a generic message if that
            // lookup itself fails.
            if (status == 0 ||
                status == 0x3FFF0006)
                return;

            byte[] desc = new byte[256];
            int err = NativeMethods.StatusDesc(0, status, desc);
            if (err == 0)
            {
                // All 256 bytes are decoded, so the message keeps any zero bytes after the
                // description text.
                string s = Encoding.ASCII.GetString(desc, 0, desc.Length);
                throw new ApplicationException(s);
            }
            else
                throw new ApplicationException("Unknown VISA error");
        }

        public VisaSession(string visaResourceName)
        {
            _VisaResourceName = visaResourceName;
        }

        public void Open()
        {
            int stat = NativeMethods.OpenDefaultRM(out _DefaultRM);
            CheckStatus(stat);
            try
            {
                // Opens without a lock and with an open timeout of 0. If this fails, the resource
                // manager opened above is closed before the exception is rethrown.
                stat = NativeMethods.Open(_DefaultRM, _VisaResourceName, VisaAccessMode.NoLock, 0, out _Session);
                CheckStatus(stat);

                _IsOpen = true;
            }
            catch
            {
                NativeMethods.Close(_DefaultRM);
                throw;
            }
        }

        public void Close()
        {
            if (_IsOpen)
            {
                int stat;
                // The session is closed before the resource manager that owns it; neither status
                // is checked.
                stat = NativeMethods.Close(_Session);
                stat = NativeMethods.Close(_DefaultRM);

                _IsOpen = false;
            }
        }

        public void Clear()
        {
            int stat = NativeMethods.Clear(_Session);
            CheckStatus(stat);
        }

        public string Read()
        {
            int stat;
            uint retCount;
            byte[] buffer = new byte[256];
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();

            do
            {
                // Each call fills up to 256 bytes; the loop continues while the status is
                // 0x3FFF0006 and stops on 0, and CheckStatus throws on anything else.
                stat = NativeMethods.Read(_Session, buffer, (uint)buffer.Length, out retCount);
                CheckStatus(stat);
                memStream.Write(buffer, 0, (int)retCount);
            } while (stat == 0x3FFF0006);

            // GetBuffer can be longer than the data, so the length comes from memStream.Length,
            // minus one to drop the last byte received.
            string s = Encoding.ASCII.GetString(memStream.GetBuffer(), 0, (int)memStream.Length - 1);
            return s;
        }

        public byte[] ReadIEEEBlock(string command)
        {
            byte[] buffer = null;

            Write(command, true);

            // The block must start with '#'; otherwise the session is cleared, without a status
            // check, and null is returned.
            int nHeader = ReadByte();

            if ('#' != nHeader)
            {
                NativeMethods.Clear(_Session);
                return null;
            }

            //Get Char count of number part
            int numNbr = ReadByte() - 0x30;

            // Accumulate count digits to number of bytes
            int count = 0;
            // Subtracting 0x30 turns an ASCII digit into its value; for a header "#41500", numNbr
            // becomes 4 and the next four digits build count = 1500.
            for (int i = 0; i < numNbr; i++)
            {
                count = count * 10;
                count += ReadByte() - 0x30;
            }


            buffer = new byte[count];

            uint retCount = 0;
            // The whole payload is requested in one read of exactly count bytes.
            int result = NativeMethods.Read(_Session, buffer, (uint)count, out retCount);

            ReadByte();                 // read terminating char

            // The payload status is checked only after the trailing byte has been read.
            CheckStatus(result);

            return buffer;
        }

        public void Write(string text)
        {
            Write(text, true);
        }

        public void Write(string text, bool end)
        {
            // The caller's END setting is saved and restored at the end, so only this write uses
            // the end argument.
            bool oldSendEndEnable = SendEndEnable;
            SendEndEnable = end;

            // A newline is always appended, so a command of n characters sends n + 1 bytes.
            byte[] buffer = Encoding.ASCII.GetBytes(text + "\n");
            long bytesWritten = 0;
            long leftover = buffer.Length;

            uint currTimeout = this.Timeout;

            // If expecting a long write, bump the timeout to accommodate.
            // 300000 Bytes ~ 5 seconds, so we'll use that, plus an additional 5 seconds for good measure
            uint writeTimeout = (((uint)leftover / 300000) + 1) * 5000;

            // The timeout is only ever raised: for example, 10 bytes give 5000 ms, and 700,000
            // bytes give (700000 / 300000 + 1) * 5000 = 15000 ms.
            if (writeTimeout > currTimeout)
            {
                Timeout = writeTimeout;
            }

            // The native write can report fewer bytes than requested, so the loop advances by
            // retCount until nothing is left.
            while (leftover > 0)
            {
                uint retCount;
                // Each pass sends only the part of the buffer still left.
                byte[] remaining = new byte[leftover];
                Buffer.BlockCopy(buffer, (int)bytesWritten, remaining, 0, (int)leftover);
                int stat = NativeMethods.Write(_Session, remaining, (uint)leftover, out retCount);
                CheckStatus(stat);

                bytesWritten += (int)retCount;
                leftover -= (int)retCount;
            }

            // The timeout is restored only if it was raised above.
            if (Timeout != currTimeout)
            {
                Timeout = currTimeout;
            }

            SendEndEnable = oldSendEndEnable;
        }

        public string Query(string command)
        {
            Write(command);
            return Read();
        }

        public void WriteBlock(string command, byte[] data)
        {
            int DataBytes = data.Length;
            // The header is "#", then the digit count of the length, then the length; 1500 bytes
            // give Log10 = 3.18, so "#4" and then "1500".
            string Header = command + "#" + ((int)(Math.Log10(DataBytes)) + 1).ToString(CultureInfo.InvariantCulture) + DataBytes.ToString(CultureInfo.InvariantCulture);

            byte[] HeaderAsBinary = Encoding.ASCII.GetBytes(Header);
            // The header goes out without END and the data with END, so the instrument receives
            // one message.
            this.WriteBinary(HeaderAsBinary, MAX_VISA_SEGMENT_LENGTH, false);

            this.WriteBinary(data, WAVEFORM_SEGMENT_LENGTH, true);
        }

        public void WriteManyBlocksStart(string command, byte[] data, int totalBytes)
        {
            // Same header as WriteBlock, but sized by totalBytes, the whole block across all
            // calls, not this first chunk; nothing here sends END.
            string Header = command + "#" + ((int)Math.Log10((double)totalBytes) + 1).ToString(CultureInfo.InvariantCulture) + totalBytes.ToString(CultureInfo.InvariantCulture);
            byte[] HeaderAsBinary = Encoding.ASCII.GetBytes(Header);
            this.WriteBinary(HeaderAsBinary, MAX_VISA_SEGMENT_LENGTH, false);

            this.WriteBinary(data, WAVEFORM_SEGMENT_LENGTH, false);
        }

        /// <summary>
        /// Call once per further chunk, after WriteManyBlocksStart and before WriteManyBlocksEnd;
        /// END stays off.
        /// </summary>
        public void WriteManyBlocks(byte[] data)
        {
            this.WriteBinary(data, WAVEFORM_SEGMENT_LENGTH, false);
        }

        public void WriteManyBlocksEnd()
        {
            // Finishes a multi-call block by sending one zero byte with END enabled.
            byte[] data = new byte[1];

            this.WriteBinary(data, WAVEFORM_SEGMENT_LENGTH, true);
        }

        private int ReadByte()
        {
            uint RetCount = 0;
            byte[] OneByte = new byte[1];

            // Reads a single byte; used for block header digits and the trailing byte.
            int stat = NativeMethods.Read(_Session, OneByte, 1, out RetCount);
            CheckStatus(stat);

            return OneByte[0];
        }

        private void WriteBinary(byte[] data, int nSegmentLength, bool end)
        {
            try
            {
                // Segments are never shorter than 1024 bytes, and END is held off until the final
                // write of this call.
                nSegmentLength = Math.Max(MAX_VISA_SEGMENT_LENGTH, nSegmentLength);
                SendEndEnable = false;

                uint RetCount;
                int stat;
                int TotalBytes = data.Length;
                int FullSegments = TotalBytes / nSegmentLength;
                int Remainder = TotalBytes - FullSegments * nSegmentLength;
                byte[] ByteSegment = new byte[nSegmentLength];
                int CurrentIndex = 0;

                for (int i = 0; i < FullSegments; i++)
                {
                    // END is enabled before the last full segment only when no remainder follows.
                    // For example, 250,000 bytes in 102,400-byte segments give two full segments
                    // and 45,200 left over, so END is set just before the remainder write instead.
                    if (i == FullSegments - 1 && Remainder <= 0)
                        SendEndEnable = end;

                    // ByteSegment is reused for every segment, and each segment write sends all
                    // nSegmentLength bytes of it.
                    Buffer.BlockCopy(data, CurrentIndex, ByteSegment, 0, nSegmentLength);

                    stat = NativeMethods.Write(_Session, ByteSegment, (uint)nSegmentLength, out RetCount);
                    CheckStatus(stat);
                    CurrentIndex += nSegmentLength;
                }

                SendEndEnable = end;
                if (Remainder > 0)
                {
                    Buffer.BlockCopy(data, CurrentIndex, ByteSegment, 0, Remainder);

                    stat = NativeMethods.Write(_Session, ByteSegment, (uint)Remainder, out RetCount);
                    CheckStatus(stat);
                }
            }
            catch
            {
                SendEndEnable = true; // Try to clean up the buffer.
                throw;
            }
        }
    }
}
