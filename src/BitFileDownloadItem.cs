/*
 * Sends a bit sequence file to a signal generator as one `:MEM:DATA:BIT` block written in chunks.
 * It handles three input formats: text of '0'/'1' characters packed into bytes, raw bytes whose
 * bit count comes from the constructor, and a file with a 10-byte header that carries its own bit
 * count. DoDownload first validates and sizes the data and builds the command with the bit count.
 * It then loops, reading chunks and passing them to SendChunk, which opens the block on the first
 * chunk and continues it afterwards. WriteManyBlocksEnd closes the block at the end.
 */
using System;
using System.IO;

namespace Agilent.SS.Framework
{
    public class BitFileDownloadItem : DownloadItem 
    {
        #region Fields

        /// <summary>
        /// Number of bits declared in the command. The constructor sets it for raw files, and
        /// DoDownload overwrites it for text and headered files.
        /// </summary>
        private long FileLengthInBits;
        private BitFileFormat FileFormat;
        /// <summary>
        /// Shared by every instance of this class and reset at the start of each DoDownload. It is
        /// separate from the base class field of the same name.
        /// </summary>
        private static double lastReportPercentage = 0;

        #endregion

        public BitFileDownloadItem(BitFileFormat type, String pcFileName, long fileLengthInBits)
        {
           FileFormat = type;
           this.PCFileName = pcFileName;
           this.InstrumentFileNameOnly=false;
           FileLengthInBits = fileLengthInBits;
        }

        /// <summary>
        /// Unlike the base class, this names the instrument file after the bare PC file name with
        /// no storage prefix and records the file's write time. When the PC file is missing, both
        /// values stay as they were.
        /// </summary>
        public override void Initialize()
        {
            this.InstrumentFileNameOnly = false;
            if (File.Exists(this.PCFileName))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(this.PCFileName);
                this.LastWriteTime = fi.LastWriteTime;
                this.InstrumentFileName = Path.GetFileName(this.PCFileName);
            }

        }

        protected override void DoDownload(SignalGenerator sg, Stream stream, string instrumentFileName, FileDownloader fd)
        {
            lastReportPercentage = 0;
            if (sg.HardwareResource.Family == HardwareFamily.Pxb ||
                sg.InstrumentModelNumber == InstrumentModelNumber.N5106A)
            {                
            }
            else
            {
                int bufferSize = 0x200000; // buffer 2097152 bytes for fastest
                long length = 0;
                byte[] buffer = null;

                // Text input: each character is one bit, so the bit count equals the stream
                // length. Example: 20 characters give (20+7)>>3 = 3 bytes, and buffer holds 3<<3 =
                // 24 bit entries. Large files are capped at bufferSize bytes per chunk, i.e.
                // 8×bufferSize characters.
                if (this.FileFormat == BitFileFormat.OneZeroText)
                {
                    this.FileLengthInBits = stream.Length;
                    length = ((stream.Length + 7) >> 3) < bufferSize ? ((stream.Length + 7) >> 3) : bufferSize;
                    buffer = new byte[length << 3];
                }
                // Raw input keeps the bit count from the constructor and sends the file bytes
                // unchanged, at most bufferSize per chunk.
                if (this.FileFormat == BitFileFormat.RawBit)
                {
                    length = stream.Length < bufferSize ? stream.Length : bufferSize;

                }

                if (this.FileFormat == BitFileFormat.InstrumentBit)
                {
                    // The header is 10 bytes: byte 0 must be 'X', and bytes 2 to 9 hold the bit
                    // count with the most significant byte first.
                    if (stream.Length < 10)
                    {
                        ApplicationException ae = new ApplicationException(".BIT file length invalid.");
                        throw ae;
                    }

                    byte[] head = new byte[10];
                    stream.Read(head, 0, head.Length);
                    if (!(head[0] == 'X'))
                    {
                        ApplicationException ae = new ApplicationException(".BIT file content invalid.");
                        throw ae;
                    }

                    this.FileLengthInBits = 0;
                    for (int i = 2; i < 10; i++)
                    {
                        this.FileLengthInBits <<= 8;
                        this.FileLengthInBits += head[i];
                    }


                    // The payload must be exactly ceil(bits/8) bytes after the header. Example: 20
                    // bits give 2 bytes plus 1 for the 4 leftover bits, so the file must be 13
                    // bytes long. Because length covers the whole payload, it is sent as a single
                    // chunk.
                    long payload;
                    payload = this.FileLengthInBits >> 3;
                    if ((this.FileLengthInBits & 7) != 0)
                        payload++;
                    length = payload;
                    payload += head.Length;
                    if (payload != stream.Length)
                    {
                        ApplicationException ae = new ApplicationException(".BIT file length invalid.");
                        throw ae;
                    }

                    // The suffix is dropped only from the name placed in the command.
                    if (instrumentFileName.EndsWith(".BIT", StringComparison.OrdinalIgnoreCase))
                        instrumentFileName = instrumentFileName.Substring(0, instrumentFileName.Length - ".BIT".Length);
                }

                // Example: name 'seq' and 20 bits give :MEM:DATA:BIT 'seq',20, followed by the
                // block data.
                string command = ":MEM:DATA:BIT '" + instrumentFileName + "'," + this.FileLengthInBits.ToString() + ",";

                byte[] buf2 = new byte[length];
                // The first block's header declares the whole output; later chunks continue it.
                long totalBytes = this.FileFormat == BitFileFormat.OneZeroText ? (stream.Length + 7) >> 3 : stream.Length - stream.Position;
                var session = sg.CurrentSession();

                bool firstBlock = true;
                do
                {

                    long remained = stream.Length - stream.Position;
                    byte[] tmpbuff;
                    byte[] buf2ex;

                    // to reduce PC load at MXG
                    if (this.FileFormat == BitFileFormat.RawBit || this.FileFormat == BitFileFormat.InstrumentBit)
                    {
                        // The last chunk gets an array sized to the bytes left, so stale bytes
                        // from the reused buffer are never sent.
                        buf2ex = (buf2.Length <= remained) ? buf2 : new byte[remained];
                        stream.Read(buf2ex, 0, buf2ex.Length);
                        SendChunk(session, firstBlock, command, buf2ex, totalBytes);
                    }

                    if (this.FileFormat == BitFileFormat.OneZeroText)
                    {
                        // tmpbuff holds the characters read and buf2ex the packed bytes; both
                        // shrink to the remaining size on the last chunk.
                        tmpbuff = (buffer.Length <= remained) ? buffer : new byte[remained];
                        buf2ex = (buf2.Length <= (remained + 7) >> 3) ? buf2 : new byte[(remained + 7) >> 3];
                        if (tmpbuff != null)
                        {
                            stream.Read(tmpbuff, 0, tmpbuff.Length);
                            for (int i = 0; i < tmpbuff.Length; i++)
                            {
                                // Subtracting 48 turns the characters '0' and '1' into the bit
                                // values 0 and 1.
                                buffer[i] = (byte)(tmpbuff[i] - 48);
                            }
                            // Zeroing the rest of the reused bit buffer clears leftovers from the
                            // previous chunk, so the final partial byte is filled with zero bits.
                            // With 20 characters, entries 20 to 23 are zeroed.
                            for (int i = tmpbuff.Length; i < buffer.Length; i++)
                            {
                                buffer[i] = 0;
                            }

                            Function.BitToByteConvert(buffer, buf2ex);
                            SendChunk(session, firstBlock, command, buf2ex, totalBytes);
                        }
                    }

                    if (fd != null)
                    {
                        // Progress is reported only when it has risen by more than one percent
                        // since the last report. A false return from the handler marks the
                        // download canceled and stops reading, but the block is still closed
                        // below.
                        double percentage = (double)((1.0 * stream.Position) / stream.Length);
                        if (percentage - lastReportPercentage > 0.01)
                        {
                            lastReportPercentage = percentage;
                            var args = new DownloadProgressReportEventArgs(percentage);
                            if (!fd.OnDownloadProgressReport(this, args))
                            {
                                fd.CurrentDownloadCanceled = true;
                                break;
                            }
                        }
                    }

                    firstBlock = false;

                } while (stream.Position < stream.Length);
                session.WriteManyBlocksEnd();
            }
        }

        /// <summary>
        /// The total passed on the first call is the byte count of the whole block, cast to int.
        /// </summary>
        private static void SendChunk(Visa.InstrumentIOSession session, bool firstBlock, string command, byte[] data, long totalBytes)
        {
            if (firstBlock)
                session.WriteManyBlocksStart(command, data, (int)totalBytes);
            else
                session.WriteManyBlocks(data);
        }

    }
}
