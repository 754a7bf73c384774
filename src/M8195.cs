/*
 * Drives an arbitrary waveform generator over SCPI: each property reads with a query and writes
 * with a command, formatting numbers in the invariant culture. Download streams a local file into
 * instrument memory in 81920-byte chunks through the session's multi-block write (start, zero or
 * more continuations, end), after first deleting any instrument file of the same name.
 * SelectWaveform then imports that file into trace 1, checks the error queue, starts output and
 * deletes the file again. Download always hands off to SelectWaveform, whose return value it does
 * not pass on.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using Agilent.SS.Framework.Visa;

namespace Agilent.SS.Framework
{
#pragma warning disable 1591
    /// <summary>
    /// This is to create an PlugIn Module for Setup Console to communicate with M8195
    /// </summary>
    public class M8195 : ScpiInstrument
    {
        /// <summary>
        /// Chains to the address constructor with an empty address.
        /// </summary>
        public M8195()
            : this(string.Empty)
        {
        }

        public M8195(string address)
            : base(address)
        {
        }

        public M8195(HardwareResource resource)
            : base(resource)
        {
        }

        public M8195(int gpibBoardNumber, int gpibAddress)
            : base(gpibBoardNumber, gpibAddress)
        {
        }

        public M8195(InstrumentIOSession session)
            : base(session)
        {
        }

        /// <summary>
        /// Get the installed external options info in a comma-separated string.
        /// </summary>
        /// <returns></returns>
        public override string GetExternalOptions()
        {
            // Stays empty unless the model starts with M8190 or M8195.
            string externalOptions = string.Empty;
            string model = this.GetModel();
            if (model.StartsWith("M8190", StringComparison.Ordinal) || model.StartsWith("M8195", StringComparison.Ordinal))
            {
                // Trim strips only the outer quotes, and Replace drops every space, so a reply of
                // "opt1, opt2" becomes opt1,opt2.
                externalOptions = this.Query(":SYSTem:LICense:EXTended:LIST?").Trim(new char[] { '"' }).Replace(" ", "");
            }

            return externalOptions;
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double CarrierFrequency
        {
            get { return this.QueryNumber(":CARR:FREQ?"); }
            set { this.Send(":CARR:FREQ " + value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double SampleFrequency
        {
            get { return this.QueryNumber(":FREQ:RAST?"); }
            set { this.Send(":FREQ:RAST " + value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double Amplitude
        {
            get { return this.QueryNumber(":VOLT?"); }
            set { this.Send(":VOLT " + value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double CarrierScale
        {
            get { return this.QueryNumber(":CARR:SCAL?"); }
            set { this.Send(":CARR:SCAL " + value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual double FirScale
        {
            get { return this.QueryNumber(":OUTP:FILT:FRAT:SCAL?"); }
            set { this.Send("OUTP:FILT:FRAT:SCAL " + value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool OutputState
        {
            // Any reply other than exactly 1 reads as false.
            get { var result = this.QueryNumber(":OUTP?"); return (result == 1); }
            set { this.Send(":OUTP " + (value ? "ON" : "OFF")); }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual AxieAwgReferenceSource ReferenceSource
        {
            get
            {
                string reference = this.Query(":ROSC:SOUR?");
                // The match is a case-insensitive substring test with AXI checked before EXT; any
                // other reply falls back to Internal.
                if (reference.ToUpper().Contains("AXI")) return AxieAwgReferenceSource.Axi;
                else if (reference.ToUpper().Contains("EXT")) return AxieAwgReferenceSource.External;
                else return AxieAwgReferenceSource.Internal;
            }

            set
            {
                // Starts as INT so that an enum value not listed in the switch still sends INT.
                string reference = "INT";
                switch (value)
                {
                    case AxieAwgReferenceSource.Axi:
                        reference = "AXI";
                        break;
                    case AxieAwgReferenceSource.External:
                        reference = "EXT";
                        break;
                    case AxieAwgReferenceSource.Internal:
                        reference = "INT";
                        break;
                }

                this.Send(":ROSC:SOUR " + reference);
            }
        }

        /// <summary>
        /// Change M8195 impulse response mode to TIME
        /// </summary>
        public virtual void SetSamplingMode()
        {
            this.Send(":TRAC:IMP:RES TIM");
        }

        /// <summary>
        /// Returns true whenever it completes, even when the model check skips the upload and
        /// SelectWaveform returns false.
        /// </summary>
        public virtual bool Download(string pcFileName, string instrumentFileName)
        {
            // Refreshes the connection so that ModelNumber below reflects the attached instrument.
            if (!HardwareResource.Connected)
                HardwareResource.UpdateConnection(this);

            if (ModelNumberInfo.IsAxieAwg(HardwareResource.ModelNumber))
            {
                using (FileStream fs = File.OpenRead(pcFileName))
                {
                    byte[] buffer = new byte[81920];
                    uint chunkSize = 0;
                    string commandString;
                    BinaryReader br = new BinaryReader(fs);
                    bool firstChunk = true;
                    // The whole file length goes to the first block call so that its header can
                    // declare the full size up front.
                    int fileSize = (int)fs.Length;
                    string instFile = instrumentFileName;
                    InstrumentIOSession ioSession = CurrentSession();

                    // Runs before any data is written, so a stale file with this name is deleted
                    // (or an exception thrown) first.
                    RemoveM8190AFiles(this, instFile, "");

                    while (fs.Position != fs.Length)
                    {
                        // A read of zero bytes ends the loop without sending anything.
                        chunkSize = (uint)br.Read(buffer, 0, 81920);

                        if (chunkSize == 0)
                        {
                            break;
                        }

                        commandString = "MMEM:DATA \"";
                        commandString = commandString + instFile + "\",";

                        // A short read is treated as the last chunk. It is copied into an
                        // exact-size array so that leftover bytes from the previous chunk are not
                        // sent. For a 200000-byte file this sends 81920, 81920, then 36160 bytes
                        // and breaks.
                        if (chunkSize < 81920)
                        {
                            byte[] bt = new byte[chunkSize];
                            System.Buffer.BlockCopy(buffer, 0, bt, 0, bt.Length);
                            if (firstChunk)
                            {
                                ioSession.WriteManyBlocksStart(commandString, bt, fileSize);
                                firstChunk = false;
                            }
                            else
                            {
                                ioSession.WriteManyBlocks(bt);
                            }

                            break;
                        }

                        // Full chunks send the whole buffer. A file whose size is an exact
                        // multiple of 81920 ends through the position check instead of the
                        // short-read branch.
                        if (firstChunk)
                        {
                            ioSession.WriteManyBlocksStart(commandString, buffer, fileSize);
                            firstChunk = false;
                        }
                        else
                        {
                            ioSession.WriteManyBlocks(buffer);
                        }
                    }


                    // The block transfer is closed only if a start was sent, so an empty file
                    // sends no data commands at all.
                    if (!firstChunk)
                    {
                        ioSession.WriteManyBlocksEnd();
                    }

                    // Waits for the instrument to finish the write before the reader is closed.
                    ioSession.Query("*OPC?");
                    br.Close();
                }
            }

            SelectWaveform(this, instrumentFileName);
            return true;
        }

        /// <summary>
        /// Returns false, sending nothing, when sg is null or not an AxieAwg model. Note that
        /// SetSamplingMode is sent through this instance, not through sg.
        /// </summary>
        public virtual bool SelectWaveform(M8195 sg, string InstrumentFileName)
        {
            if (sg != null && ModelNumberInfo.IsAxieAwg(sg.HardwareResource.ModelNumber))
            {
                // Stops output, clears all trace segments and the status registers before
                // importing.
                sg.Send(":ABOR");
                sg.Send(":TRACe1:DELete:ALL");
                sg.Send("*CLS");
                SetSamplingMode();
                // The current directory comes back quoted, so its quotes are stripped; the path is
                // then joined with a backslash, e.g. C:\Data and wave.bin give C:\Data\wave.bin.
                string pathInfo = sg.Query(":MMEMory:CDIRectory?").Replace("\"", "");
                sg.Send(string.Format(":TRAC:IMP 1, \"{0}\\{1}\", LICensed, BOTH, ON", pathInfo, InstrumentFileName));
                sg.Query("*OPC?", 3600000);
                string error = sg.GetErrors();
                // Any error text lacking "No error" throws before output starts, and the imported
                // file is left in memory.
                if (!error.Contains("No error"))
                    throw new System.Exception(string.Format("Failed to play the waveform on {0}. {1}", sg.HardwareResource.ModelNumber, error));
                
                // Output is started first, and the source file is deleted only after the import
                // has succeeded.
                sg.Send(":INIT:IMM1");
                sg.Send(string.Format(":MMEM:DEL \"{0}\\{1}\"", pathInfo, InstrumentFileName));
                return true;

            }
            return false;
        }

        /// <summary>
        /// Deletes instFile from instrument memory if the catalog lists it, and throws if it is
        /// still listed afterwards. An empty instPath queries and deletes in the current directory.
        /// </summary>
        private void RemoveM8190AFiles(ScpiInstrument sg, string instFile, string instPath)
        {
            string filesString = "MMEM:CAT?";
            string deleteCMD = ":MMEMory:DELete ";

            // add path in query
            if (!string.IsNullOrEmpty(instPath))
            {
                filesString += " ";
                filesString = filesString + "\"" + instPath + "\"";
            }

            string instFiles = sg.Query(filesString).ToLower();

            // The test is case-insensitive and brackets the name with a leading quote and a
            // trailing comma, so wave.bin does not match wave.bin2.
            if (instFiles.Contains("\"" + instFile.ToLower() + ","))
            {
                // need to delete
                deleteCMD = deleteCMD + "\"" + instFile + "\"";
                if (!string.IsNullOrEmpty(instPath))
                {
                    deleteCMD = deleteCMD + ",\"" + instPath + "\"";
                }

                // send command
                sg.Send(deleteCMD);

                // check again if the file exists
                instFiles = sg.Query(filesString).ToLower();
                // The catalog is queried again after the delete, and the name is checked the same
                // way to confirm it is gone.
                if (instFiles.Contains("\"" + instFile.ToLower() + ","))
                {
                    throw new System.Exception(string.Format(
                        "Fails to delete the existing waveform {0}. Please change the waveform name and download it again.", instFile));
                }
            }
        }
    }
}
