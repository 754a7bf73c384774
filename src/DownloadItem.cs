/*
 * Describes one file to be written to a signal generator and carries it through the steps of
 * sending it. Initialize derives InstrumentFileName, Msus and LastWriteTime from PCFileName.
 * NeedDownload and HasEnoughDiskSpace use those values to decide whether to send and whether there
 * is room, and Download opens the PC file and hands the stream to DoDownload. DoDownload picks a
 * route by hardware family and name prefix: one block command written in chunks, one command per
 * chunk with appends, an FTP upload, or a temporary-directory copy, freeing instrument memory
 * first where needed. Progress goes to the FileDownloader, whose handler can cancel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading;

namespace Agilent.SS.Framework
{
    public class DownloadItem
    {
        #region Fields
        /// <summary>
        /// Shared by all DownloadItem instances and reset at the start of each chunked transfer; it
        /// throttles progress reports.
        /// </summary>
        private static double lastReportPercentage = 0;
        #endregion

        #region Properties

        public virtual string PCFileName{get;protected set;}
        /// <summary>
        /// Storage prefix. Initialize may overwrite it when PCFileName already names an instrument
        /// location.
        /// </summary>
        public virtual string Msus { get; internal set; }
        public virtual string InstrumentFileName { get; protected set; }
        public virtual DateTime LastWriteTime { get; set; }
        public virtual Int32 Channel { get; set; }
        public virtual Boolean IsMultiChannel { get; set; }
        /// <summary>
        /// Set to true when PCFileName was taken as an instrument path rather than a PC file.
        /// </summary>
        public virtual Boolean InstrumentFileNameOnly { get; set; }
        public virtual Boolean SelectedAfterDownload{get;set;}
        public virtual Double Rms { get; set; }        
#endregion
        #region Constructor of DownloadItem

        public DownloadItem()
            : this(string.Empty, string.Empty)
        {
        }

        public DownloadItem(String msus, String pcFileName)
        {
            this.PCFileName = pcFileName;
            this.Msus = msus;
            this.Channel = 1;
            this.InstrumentFileNameOnly = false;            
            this.Rms = -1;
        
        }

        /// <summary>
        /// Maps the category to a storage prefix; any other category leaves Msus unset.
        /// </summary>
        public DownloadItem(StorageUnit category, String pcFileName)
        {
            this.PCFileName = pcFileName;
            if (category == StorageUnit.Nvwfm)
                this.Msus = "NVWFM";
            else if (category == StorageUnit.Wfm)
                this.Msus = "WFM";
            else if (category == StorageUnit.Swfm)
                this.Msus = "SWFM";
            this.Channel = 1;
            this.InstrumentFileNameOnly = false;
            this.Rms = -1;
        }
#endregion
        public virtual void Initialize()
        {
            this.InstrumentFileNameOnly = false;
            UpdateInstrumentFileName(this.PCFileName);
        }

#region Method UpdateInstrumentFileName

        /// <summary>
        /// A name whose first colon sits past index 2 and is not followed by a slash is treated as
        /// an instrument path. For example, 'WFM1:a.wfm' (colon at 4) sets Msus to 'WFM1' and keeps
        /// the name as is. A drive path such as 'C:\a.wfm' (colon at 1) goes to the else branch
        /// instead.
        /// </summary>
        protected void UpdateInstrumentFileName(string pcFileName)
        {
            if (pcFileName == null)
                pcFileName = string.Empty;
            int index=pcFileName.IndexOf(':');
            if ( index> 2 && index+1<pcFileName.Length && pcFileName[index+1]!='\\'&& pcFileName[index+1]!='/')
            {
                
                this.InstrumentFileName = pcFileName;
                this.Msus = pcFileName.Substring(0, index);
                this.InstrumentFileNameOnly = true;
            }
            else
            {
                if (File.Exists(pcFileName))
                {
                    FileInfo fi = new FileInfo(pcFileName);
                    this.LastWriteTime = fi.LastWriteTime;
                }
                // Examples for a file a.wfm: Msus 'WFM' gives 'WFM1:a.wfm', 'SWFM' gives
                // 'SWFM1:a.wfm', and 'NVWFM' with IsMultiChannel set and Channel 2 gives
                // 'NVWFM2:a.wfm'. An empty name leaves InstrumentFileName unchanged.
                if (pcFileName.Length > 0)
                {
                    string file = Path.GetFileName(pcFileName);
                    if (Msus.StartsWith("WFM", StringComparison.OrdinalIgnoreCase))
                    {
                        this.InstrumentFileName = "WFM1:" + file;
                    }
                    else if (Msus.StartsWith("SWFM", StringComparison.OrdinalIgnoreCase))
                    {
                        this.InstrumentFileName = "SWFM1:" + file;
                    }
                    else
                    {
                        string ch = IsMultiChannel ? Channel.ToString() : string.Empty;
                        this.InstrumentFileName = Msus + ch + ":" + file;
                    }
                }
            }
        }
#endregion

#region Method NeedDownload

        /// <summary>
        /// Decides whether this item must be sent, given the item cached from an earlier download.
        /// A different type, a WFM or SWFM prefix, or a missing PC file always means yes; otherwise
        /// only a changed write time does.
        /// </summary>
        public virtual bool NeedDownload(DownloadItem cachedItem)
        {
            if (this.GetType() != cachedItem.GetType())
                return true;
            if (this.Msus.StartsWith("SWFM", StringComparison.OrdinalIgnoreCase)
              || this.Msus.StartsWith("WFM", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (!File.Exists(this.PCFileName))
            {
                return true;
            }
            else
            {
                return !this.LastWriteTime.Equals(cachedItem.LastWriteTime);
            }
        }

#endregion

#region Method HasEnoughDiskSpace

        /// <summary>
        /// Returns true without asking the instrument when the PC file is missing or the family is
        /// none of the four listed. The check can change instrument state, since it may switch ARB
        /// playback off.
        /// </summary>
        public virtual Boolean HasEnoughDiskSpace(SignalGenerator signalGenerator)
        {

            if (!File.Exists(this.PCFileName))
                return true;
            if ((signalGenerator.HardwareResource.Family != HardwareFamily.Mxg)
              && (signalGenerator.HardwareResource.Family != HardwareFamily.MxgB)
              && (signalGenerator.HardwareResource.Family != HardwareFamily.Pxie)
			  && (signalGenerator.HardwareResource.Family != HardwareFamily.Dsp))
            {
                return true;
            }
            System.IO.FileInfo info = new System.IO.FileInfo(this.PCFileName);

            if (signalGenerator.HardwareResource.Family == HardwareFamily.Exm
                || signalGenerator.HardwareResource.Family == HardwareFamily.Vxt
                || signalGenerator.HardwareResource.Family == HardwareFamily.Vxt2
                || signalGenerator.HardwareResource.Family == HardwareFamily.Exf)
            {
                return HasEnoughDiskSpace_EXM(info.Length / 5, signalGenerator);
            }
            else if (this.InstrumentFileName.StartsWith("WFM1", StringComparison.OrdinalIgnoreCase)
                      || this.InstrumentFileName.StartsWith("SWFM1", StringComparison.OrdinalIgnoreCase))
            {
                // Needs more free bytes than the file length plus 2 KiB. If short, playback is
                // turned off, and when the selected waveform is this same file its space counts as
                // reclaimable at 4 bytes per point. Example: 1,000,000 free bytes plus 100,000
                // points × 4 gives 1,400,000, which is enough for a 1,300,000-byte file needing
                // 1,302,048.
                long freebytes = signalGenerator.QueryArbFreeBytes();
                if (freebytes > info.Length + 2 * 1024)
                {
                    return true;
                }
                else
                {
                    string currentArbOn = signalGenerator.Query(":SOURce:RADio:ARB:STATe?");
                    if (currentArbOn == "1")
                        signalGenerator.Send(":SOURce:RADio:ARB:STATe OFF");

                    string file = signalGenerator.QuerySelectedFileName();

                    if (string.IsNullOrEmpty(file))
                        return false;

                    if (this.InstrumentFileName.EndsWith(file, StringComparison.OrdinalIgnoreCase))
                    {
                        long fileLen = signalGenerator.QueryWaveformPoints(file) * 4;
                        return freebytes + fileLen > info.Length + 2 * 1024;
                    }
                    else
                        return false;
                }
            }
            else
            {
                // All other cases compare the :MEMory:FREE? reply, parsed as a long, with the file
                // length and no margin.
                string fsz = signalGenerator.Query(":MEMory:FREE?");
                if (fsz == null) { fsz = string.Empty; }
                long freesize = Function.ToInt64(fsz, 0L);
                bool hasspace;
                hasspace = (freesize > info.Length);
                return hasspace;
            }
        }

        /// <summary>
        /// Takes a sample count (the caller passes the file length divided by 5) and reads free
        /// samples from the second comma-separated field of the ARB catalog reply. There is room
        /// when free samples exceed samples/128 plus 2048; for example, 256,000 samples need more
        /// than 4,048. An empty or single-field reply gives false.
        /// </summary>
        public virtual Boolean HasEnoughDiskSpace_EXM(long waveformSamples, SignalGenerator signalGenerator)
        {

            long samples = waveformSamples;

            string stnArbCatalog = signalGenerator.Query(":SOUR:RAD:ARB:CAT?");
            if (String.IsNullOrEmpty(stnArbCatalog))
                return false;
            string[] sArbCatalog = stnArbCatalog.Split(',');
            if (sArbCatalog.Length <= 1)
                return false;
            long freesamples = Function.ToInt64(sArbCatalog[1].Trim(), 0L);

            if (freesamples > (samples / 128) + 2 * 1024)
            {
                return true;
            }
            else
            {
                // When short of room, playback is stopped. If the current waveform is this file,
                // it is deleted from the instrument and the catalog is read again, so the deletion
                // happens before any download starts.
                string currentArbOn = signalGenerator.Query(":SOURce:RADio:ARB:STATe?");
                if (currentArbOn == "1")
                    signalGenerator.Send(":SOURce:RADio:ARB:STATe OFF");

                string stnCurrentArbWav = signalGenerator.Query(":SOURce:RADio:ARB:WAV?");
                string CurrentArbWav = stnCurrentArbWav.Trim('"');

                if (String.IsNullOrEmpty(CurrentArbWav))
                {
                    return false;
                }

                if (this.InstrumentFileName.EndsWith(CurrentArbWav, StringComparison.OrdinalIgnoreCase))
                {

                    signalGenerator.Send(":SOURce:RADio:ARB:DELete \"" + CurrentArbWav + "\"");
                    signalGenerator.Send("*CLS");

                    stnArbCatalog = signalGenerator.Query(":SOUR:RAD:ARB:CAT?");
                    if (String.IsNullOrEmpty(stnArbCatalog))
                        return false;
                    sArbCatalog = stnArbCatalog.Split(',');
                    if (sArbCatalog.Length <= 1)
                        return false;
                    freesamples = Function.ToInt64(sArbCatalog[1].Trim(), 0L);
                    if (freesamples > (samples / 128) + 2 * 1024)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                    return false;

            }
        }
        #endregion
#region Method Download
        /// <summary>
        /// Returns false when the PC file is missing or an IOException occurs while opening or
        /// sending; other exceptions propagate. The file is opened read-only, shared for reading,
        /// and closed when DoDownload returns.
        /// </summary>
        public virtual Boolean Download(SignalGenerator signalGenerator, FileDownloader fd)
        {
            if (File.Exists(this.PCFileName))
            {
                try
                {
                    using (Stream stream = File.Open(this.PCFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        this.DoDownload(signalGenerator, stream, this.InstrumentFileName, fd);
                    }
                }
                catch (IOException)
                {
                    return false;
                }
                return true;
            }
            else
                return false;
        }

        protected virtual void DoDownload(SignalGenerator sg, Stream stream, string instrumentFileName, FileDownloader fd)
        {
            // For this family or model an 'NVWFM:' prefix becomes 'NVWFM1:'; for example,
            // 'NVWFM:a.wfm' becomes 'NVWFM1:a.wfm'.
            if (sg.HardwareResource.Family == HardwareFamily.Pxb ||
                sg.InstrumentModelNumber == InstrumentModelNumber.N5106A)
            {                
                if (instrumentFileName.StartsWith("NVWFM:", StringComparison.OrdinalIgnoreCase))
                {
                    instrumentFileName = "NVWFM1" + instrumentFileName.Substring(instrumentFileName.IndexOf(':'));
                }
                
            }
            // storage name
            string sn = instrumentFileName.Split(':').LastOrDefault();
            // sn is the text after the last colon; an empty name ends the method without sending
            // anything.
            if (string.IsNullOrEmpty(sn))
                return;

            if (sg.HardwareResource.Family == HardwareFamily.Dsp ||
                sg.HardwareResource.Family == HardwareFamily.Mxg ||
                sg.HardwareResource.Family == HardwareFamily.MxgB)
            {
                if (instrumentFileName.StartsWith("WFM1:", StringComparison.OrdinalIgnoreCase) ||
                    instrumentFileName.StartsWith("SWFM1:", StringComparison.OrdinalIgnoreCase))
                {
                    // If the file already exists and the new data plus 20 KiB would not fit in
                    // free ARB memory, the old copy is deleted first. When it is the selected
                    // waveform, playback is stopped and another waveform is selected, if present,
                    // before the delete.
                    if (sg.IsFileExist(sn))
                    {
                        long freebytes = sg.QueryArbFreeBytes();
                        // in case delete actuall file is not removed during deletion
                        if (stream.Length + 20 * 1024 > freebytes)
                        {
                            string selectedwfm = sg.QuerySelectedFileName();
                            string selectedwfmstatus;
                            if (sn.Equals(selectedwfm, StringComparison.OrdinalIgnoreCase))
                            {
                                selectedwfmstatus = sg.Query(":SOURce:RADio:ARB:STAT?");
                                if (selectedwfmstatus == "1")
                                {
                                    sg.Send("SOURce:RAD:ARB:STAT 0");
                                    sg.Query("*OPC?");
                                }

                                // to free up selected wfm space
                                if (sg.IsFileExist("WFM1:SINE_TEST_WFM"))
                                {
                                    sg.Send("SOUR:RAD:ARB:WAV 'WFM1:SINE_TEST_WFM'");
                                }
                            }
                            string deletefile = "WFM1:" + sn;
                            sg.Send(":MEMory:DELete \"" + deletefile + "\"");
                            sg.Query("*OPC?", 10000);

                        }
                    }
                }
            }

            // SWFM1 and SNVWFM names take one of three routes below; every other name is sent with
            // MultiCommandDownload.
            if (instrumentFileName.StartsWith("SWFM1:", StringComparison.OrdinalIgnoreCase) || instrumentFileName.StartsWith("SNVWFM:", StringComparison.OrdinalIgnoreCase))
            {
                // The data is written into the instrument's current directory and copied to the
                // plain name only when SelectedAfterDownload is set.
                if (sg.HardwareResource.Family == HardwareFamily.Pxie)
                {
                    // remove the double quotes at header and tail
                    string tempPath = sg.Query("mmem:cdir?");
                    if (!string.IsNullOrEmpty(tempPath))
                    {
                        tempPath = tempPath.Replace("\"", "");
                    }

                    // To remove __arb and __wvi files, otherwise, at the beginning of next download
                    // the error 284 will be thrown
                    RemoveM9381Files(sg, sn, tempPath);

                    string tempFileName = System.IO.Path.Combine(tempPath, sn);
                    this.SingleCommandDownload(sg, stream, tempFileName, fd);
                    sg.Send("MEM:PACK:MODE MANUAL");
                    if (SelectedAfterDownload)
                        sg.Send(string.Format("MEM:COPY \"{0}\",\"{1}\"", tempFileName, sn));
                    // The wait scales with size at one second per 4 MiB, rounded. A 40 MiB stream
                    // gives sec 10 and passes 15000 to the *OPC? query.
                    int sec = Convert.ToInt32(((double)stream.Length) / 1024.0 / 1024.0 / 4.0);
                    sg.Query("*OPC?", 5000 + sec * 1000);
                    // To remove __arb and __wvi files at the end of download
                    RemoveM9381Files(sg, sn, tempPath);
                }
                else if (GlobalSettings.Parse("FtpTransferEnabled", false) && sg.Address.StartsWith("TCPIP") && File.Exists(this.PCFileName))
                {
                    // The stream opened by Download is not read on this route; the PC file is
                    // uploaded directly.
                    this.FtpDownload(sg, this.PCFileName, fd);
                }
                else
                {
                    // Streams under 999999999 bytes go in one block command. Larger ones are
                    // appended chunk by chunk to an SNVWFM file, which is then copied to the
                    // target name.
                    if (stream.Length < 999999999)
                    {
                        this.SingleCommandDownload(sg, stream, instrumentFileName, fd);
                    }
                    else
                    {
                        //Enable multiple chunks download wfm file
                        //divide into two portions, 1. wfm name write into temprary file tempfile
                        //                          2. then, copy the tempfile to the final file
                        string tempFileName = string.Format(CultureInfo.InvariantCulture,
                                                            "SNVWFM:{0}", sn);
                        this.MultiCommandDownload(sg, stream, tempFileName, fd);
                        string cmd = string.Format(CultureInfo.InvariantCulture, ":MEM:COPY '{0}','{1}'", tempFileName, instrumentFileName);
                        sg.Send(cmd);
                        int sec = Convert.ToInt32(((double)stream.Length) / 1024.0 / 1024.0 / 4.0);
                        // Example: a 1,000,000,000-byte stream gives sec 238 (238.4 rounded), a
                        // 142800 ms sleep, and then 243000 passed to *OPC?.
                        Thread.Sleep(sec * 600);
                        sg.Query("*OPC?", 5000 + sec * 1000);
                    }
                }
            }
            else
            {
                this.MultiCommandDownload(sg, stream, instrumentFileName, fd);
            }
        }

        /// <summary>
        /// To remove files in [E8267D:] [ARB:] or [:ARB:]
        /// Ex M9381A is a 2 ports PXIe generator with firmware A 3.14 for one SG module
        /// In this case, it should be remove arb file "cw.bin__arb (in the cache)" and "cw.binwv (in the dir of each port)"
        /// </summary>
        private void RemoveM9381Files(SignalGenerator sg, string instFile, string instPath)
        {
            // mmem:cat? "d:\temp","*.bin"
            string catCmd = "MMEM:CAT?";
            // mmem:del "CW.bin",/"d:\bin/1.bin"
            string delCmd = ":MMEMory:DELete ";
            // Without a path, the catalog query and the delete carry no path argument.
            if (!string.IsNullOrEmpty(instPath))
            {
                catCmd += " ";
                catCmd += "\"" + instPath +"\"";
            }
            string lstFile = sg.Query(catCmd);
            lstFile = lstFile.ToLower();
            // The lowercased catalog reply must contain the name preceded by a double quote and
            // followed by a comma. Only then is the delete sent, so a file not listed sends
            // nothing.
            if (lstFile.Contains( "\""+instFile.ToLower()+","))
            {
                delCmd += "\"" + instFile + "\"";
                if (!string.IsNullOrEmpty(instPath))
                {
                    delCmd += ",\"" + instPath +"\"";
                }
                sg.Send(delCmd);
            }
        }

        /// <summary>
        /// The upload target is built from the LAN host and the PC file name, not from
        /// InstrumentFileName. For addresses not matching the TCPIP pattern, the whole address
        /// serves as the host.
        /// </summary>
        private void FtpDownload(SignalGenerator signalGenerator, string localFileName, FileDownloader downloader)
        {
            String host = signalGenerator.Address;
            Int32 cs = 0;
            if (System.Text.RegularExpressions.Regex.IsMatch(signalGenerator.Address, "^TCPIP\\d?::", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                Agilent.SS.Framework.Visa.VisaServices.GetLanConnectionInfo(signalGenerator.Address, out host, out cs);
            }
            String filename = Path.GetFileName(localFileName);
            String address = String.Format("ftp://{0}/bbg1/securewave/{1}", host, filename);
            if (!File.Exists(localFileName))
                throw new FileNotFoundException(localFileName);

            // The upload runs asynchronously while this thread polls every 100 ms until the client
            // is idle and the completion handler has run. A cancel from the progress handler ends
            // the upload without an error. Any other failure is rethrown as IOException, so
            // Download returns false.
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    Exception uploadError = null;
                    bool uploadDone = false;
                    client.UploadFileCompleted += (sender, e) =>
                    {
                        if (!e.Cancelled)
                            uploadError = e.Error;
                        uploadDone = true;
                    };
                    client.UploadProgressChanged += (sender, e) =>
                    {
                        if (!downloader.OnDownloadProgressReport(this, new DownloadProgressReportEventArgs(e.ProgressPercentage / 100.0)))
                        {
                            downloader.CurrentDownloadCanceled = true;
                            client.CancelAsync();
                        }
                    };
                    client.UploadFileAsync(new Uri(address), "STOR", localFileName);
                    while (client.IsBusy || !uploadDone)
                    {
                        Thread.Sleep(100);
                    }
                    if (uploadError != null)
                        throw new IOException(uploadError.Message, uploadError);
                }
                catch (System.Net.WebException ex)
                {
                    throw new IOException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Download a big wfm file with one command.
        /// </summary>
        private void SingleCommandDownload(SignalGenerator signalGenerator, Stream stream, string instrumentFileName, FileDownloader downloader)
        {
            // The header written with the first chunk declares the whole stream length (cast to
            // int), so the stream must be at its start. Later chunks continue the same block.
            string command = ":MEM:DATA '" + instrumentFileName + "',";
            if (signalGenerator.HardwareResource.Family == HardwareFamily.Pxie)
            {
                command = ":MMEM:DATA '" + instrumentFileName + "',";
            }

            int bufferSize = GetDefaultBufferSize(signalGenerator);
            // The buffer is reused for full chunks; the final partial chunk gets its own array of
            // exactly the size left.
            byte[] buffer = new byte[stream.Length < bufferSize ? stream.Length : bufferSize];
            var instrSession = signalGenerator.CurrentSession();
            lastReportPercentage = 0;

            bool firstBlock = true;
            do
            {
                long remained = stream.Length - stream.Position;
                byte[] buf2 = (buffer.Length <= remained ? buffer : new byte[remained]);
                stream.Read(buf2, 0, buf2.Length);
                if (firstBlock)
                {
                    instrSession.WriteManyBlocksStart(command, buf2, (int)stream.Length);
                }
                else
                {
                    instrSession.WriteManyBlocks(buf2);
                }

                if (downloader != null)
                {
                    double percentage = ((double)stream.Position) / ((double)stream.Length);
                    // Progress is reported only when it has grown by more than 10 percent since
                    // the last report.
                    if (percentage - lastReportPercentage > 0.1)
                    {
                        lastReportPercentage = percentage;
                        var args = new DownloadProgressReportEventArgs(percentage);
                        if (!downloader.OnDownloadProgressReport(this, args))
                        {
                        }
                    }
                }

                firstBlock = false;

            } while (stream.Position < stream.Length);

            // Vxg gets a two-byte trailer written as block data in place of the session's end
            // call.
            if (signalGenerator.HardwareResource.Family == HardwareFamily.Vxg)
                instrSession.WriteManyBlocks(new byte[] { 0x0A, 0x0D });
            else
                instrSession.WriteManyBlocksEnd();
        }

        /// <summary>
        /// Download a big wfm file with mulit commands.
        /// </summary>
        private void MultiCommandDownload(SignalGenerator signalGenerator, Stream stream, string instrumentFileName, FileDownloader downloader)
        {
            // Each chunk is a complete command: the first creates the file and the rest append
            // with :DATA:APP. A cancel stops after the current chunk, leaving the instrument file
            // holding only the chunks already sent.
            string command = ":MEM:DATA '" + instrumentFileName + "',";
            string commandWithApp = ":MEM:DATA:APP '" + instrumentFileName + "',";
            if (signalGenerator.HardwareResource.Family == HardwareFamily.Pxie)
            {
                command = ":MMEM:DATA '" + instrumentFileName + "',";
                commandWithApp = ":MMEM:DATA:APP '" + instrumentFileName + "',";
            }
            int bufferSize = GetDefaultBufferSize(signalGenerator);

            byte[] buffer = new byte[stream.Length < bufferSize ? stream.Length : bufferSize];
            lastReportPercentage = 0;

            bool firstBlock = true;
            do
            {
                string cmdStr = firstBlock ? command : commandWithApp;
                long remained = stream.Length - stream.Position;
                byte[] buf2 = (buffer.Length <= remained ? buffer : new byte[remained]);
                stream.Read(buf2, 0, buf2.Length);
                signalGenerator.SendBlock(cmdStr, buf2); //buf remained here, but after transmit won't be used
                if (downloader != null)
                {
                    double percentage = ((double)stream.Position) / ((double)stream.Length);
                    if (percentage - lastReportPercentage > 0.1)
                    {
                        lastReportPercentage = percentage;
                        var args = new DownloadProgressReportEventArgs(percentage);
                        if (!downloader.OnDownloadProgressReport(this, args))
                        {
                            downloader.CurrentDownloadCanceled = true;
                            break;
                        }
                    }
                }

                firstBlock = false;

            } while (stream.Position < stream.Length);
        }

        /// <summary>
        /// Dsp and Mxg use 84984-byte chunks; every other family uses 2 MiB.
        /// </summary>
        private static int GetDefaultBufferSize(SignalGenerator sg)
        {
            if ((sg.HardwareResource.Family == HardwareFamily.Dsp) ||
                (sg.HardwareResource.Family == HardwareFamily.Mxg))
                return 84984;
            return 2097152;
        }

        #endregion
    }
}
