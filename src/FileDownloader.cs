/*
 * Downloads items to signal generators and selects them as the playing waveform, with command
 * sequences chosen by hardware family. DownloadProgressReportEventArgs carries a percentage that
 * OnDownloadProgressReport forwards to subscribers, whose answer is returned to the caller.
 * FileDownloader remembers successfully downloaded items by InstrumentFileName and skips a repeat
 * download unless the item reports it is stale or the caller forces it. A cancel flag, settable
 * from outside, keeps a canceled download out of the cache and makes CheckError report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace Agilent.SS.Framework
{
	public class DownloadProgressReportEventArgs : EventArgs
	{
		public readonly double percentage;

		public DownloadProgressReportEventArgs(double percentage)
		{
			this.percentage = percentage;
		}
	}

	public class FileDownloader
	{
		/// <summary>
		/// Occurs when the download file progress is reporting.
		/// </summary>
		public event DownloadProgressReportHandler DownloadProgressReport;
		/// <summary>
		/// Returns true when nobody subscribes; with several handlers only the last one's return
		/// value comes back.
		/// </summary>
		public bool OnDownloadProgressReport(object sender, DownloadProgressReportEventArgs progressInfo)
		{
			if (DownloadProgressReport != null)
			{
				return DownloadProgressReport(sender, progressInfo);
			}
			return true;
		}

		/// <summary>
		/// Most recent download at the front; entries are matched by InstrumentFileName and a stale
		/// entry is removed before its replacement is added.
		/// </summary>
		private LinkedList<DownloadItem> cachelist;
		/// <summary>
		/// Reset before each download and may be set true during item.Download through
		/// CurrentDownloadCanceled.
		/// </summary>
		private bool currentDownloadCanceled = false;

		public FileDownloader()
		{
			cachelist = new LinkedList<DownloadItem>();
		}

		/// <summary>
		/// Downloads the specified signalGenerator.
		/// </summary>
		/// <param name="signalGenerator">The signal generator.</param>
		/// <param name="item">The item.</param>
		/// <exception cref="ArgumentNullException">The item is null.</exception>
		/// <exception cref="InvalidOperationException">The item cannot be downloaded to the instrument.</exception>
		public virtual void Download(SignalGenerator signalGenerator, DownloadItem item)
		{
			Download(signalGenerator, item, false);
		}

		/// <summary>
		/// Downloads the specified signalGenerator.
		/// </summary>
		/// <param name="signalGenerator">The signal generator.</param>
		/// <param name="item">The item.</param>
		/// <param name="forceDownload">true to download item immediatly; false to check cache first.</param>
		/// <exception cref="ArgumentNullException">The item is null.</exception>
		/// <exception cref="InvalidOperationException">The item cannot be downloaded to the instrument.</exception>
		public virtual void Download(SignalGenerator signalGenerator, DownloadItem item, bool forceDownload)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// Msus and IsMultiChannel are assigned before item.Initialize runs; families not
			// listed keep the item's existing Msus.
			if (signalGenerator.HardwareResource.Family == HardwareFamily.Pxb)
			{
				item.IsMultiChannel = true;
				item.Msus = "NVWFM";
			}
			else if (signalGenerator.HardwareResource.Family == HardwareFamily.Ext ||
				signalGenerator.HardwareResource.Family == HardwareFamily.Exm ||
                signalGenerator.HardwareResource.Family == HardwareFamily.Vxt ||
                signalGenerator.HardwareResource.Family == HardwareFamily.Vxt2 ||
				signalGenerator.HardwareResource.Family == HardwareFamily.Exf)
			{
				item.Msus = "NVWFM";
			}
			else if (signalGenerator.HardwareResource.Family == HardwareFamily.Vxg)
			{
				item.Msus = "SNVWFM";
			}

			item.Initialize();

			if (string.IsNullOrEmpty(item.InstrumentFileName))
			{
				throw new InvalidOperationException("File name error.");
			}

			// Items that only need an instrument file name stop here: no checks, download or
			// selection.
			if (!item.InstrumentFileNameOnly)
			{
				bool needDownload = false;

				// No cached entry means download; a cached entry is replaced only if
				// item.NeedDownload says so or forceDownload is set, otherwise the download is
				// skipped but checks and selection still run.
				var sg_item = cachelist.FirstOrDefault(x => item.InstrumentFileName == x.InstrumentFileName);
				if (sg_item == null)
				{
					needDownload = true;
				}
				else if (item.NeedDownload(sg_item) || forceDownload)
				{
					cachelist.Remove(sg_item);
					needDownload = true;
				}

				//MSG check
				if (signalGenerator.HardwareResource.Family == HardwareFamily.Ext ||
					signalGenerator.HardwareResource.Family == HardwareFamily.Exm ||
                    signalGenerator.HardwareResource.Family == HardwareFamily.Vxt ||
                    signalGenerator.HardwareResource.Family == HardwareFamily.Vxt2 ||
					signalGenerator.HardwareResource.Family == HardwareFamily.Exf)
				{
					string condition = signalGenerator.Query(":STATus:OPERation:CONDition?");
					// A reply that cannot be parsed yields -1 and skips the trigger check.
					int val = Function.ToInt32(condition, -1);

					if (val != -1)
					{
						// Bit 5 (value 32) of the operation condition register marks waiting for
						// trigger, e.g. "32" throws and "16" passes.
						int mask = 1 << 5;
						if ((val & mask) > 0)
						{
							throw new InvalidOperationException("The instrument is waiting for trigger.");
						}
					}
				}

				// Disk space is checked even when no download will happen.
				if (!item.HasEnoughDiskSpace(signalGenerator))
				{
					throw new InvalidOperationException("No enough space on instrument memory.");
				}

				if (needDownload)
				{
					currentDownloadCanceled = false;

					// The item is cached only when its Download succeeds and nothing flagged a
					// cancel meanwhile.
					if (item.Download(signalGenerator, this) && !currentDownloadCanceled)
						cachelist.AddFirst(item);
				}

				// Selection runs whether or not a download happened.
				if (item.SelectedAfterDownload)
				{
					SelectWaveform(signalGenerator, item);
				}
			}
		}

		/// <summary>
		/// Selects the waveform.
		/// </summary>
		/// <param name="sg"></param>
		/// <param name="item"></param>
		public virtual bool SelectWaveform(SignalGenerator sg, DownloadItem item)
		{
			// Returns true only when the instrument reports a non-empty selected waveform name
			// after quotes are trimmed.
			if (sg.HardwareResource.Family == HardwareFamily.Other)
				return false;

			string fileName = item.InstrumentFileName;
			if (sg.HardwareResource.Family == HardwareFamily.Pxie)
			{
				// Keeps the text after the first colon, e.g. "WFM1:abc" becomes "abc"; a name
				// without a colon stays whole.
				fileName = item.InstrumentFileName.Substring(item.InstrumentFileName.IndexOf(":") + 1);
			}

			string selectCmd = string.Format(CultureInfo.InvariantCulture, "SOURce:RADio:ARB:WAVeform '{0}'", fileName); ;
			string catCmd = "SOURce:RADio:ARB:WAVeform?";
			if (sg.HardwareResource.Family == HardwareFamily.Pxb)
			{
				sg.Send(selectCmd);

				string instName = sg.Query(catCmd);
				string name = instName.Trim('"');

				return !string.IsNullOrEmpty(name);
			}
			else if (sg.HardwareResource.Family == HardwareFamily.Ext ||
					sg.HardwareResource.Family == HardwareFamily.Exm ||
                    sg.HardwareResource.Family == HardwareFamily.Vxt ||
                    sg.HardwareResource.Family == HardwareFamily.Vxt2 ||
					sg.HardwareResource.Family == HardwareFamily.Exf)
			{
				string resultFileCatalog = sg.Query(":SOUR:RAD:ARB:FCAT?");
				// A file with the same PC name already in the catalog is deleted first, but only
				// on Ext and Vxt2.
				if (resultFileCatalog.Contains("\"" + Path.GetFileName(item.PCFileName) + "\""))
				{
					//only EXT, VXT2 supports load from PC and replace
					if (sg.HardwareResource.Family == HardwareFamily.Ext || sg.HardwareResource.Family == HardwareFamily.Vxt2)
					{
						sg.Send(string.Format(CultureInfo.InvariantCulture, ":SOUR:RAD:ARB:DEL '{0}'", Path.GetFileName(item.PCFileName)));
					}
				}

				string load = string.Format(CultureInfo.InvariantCulture, ":SOUR:RAD:ARB:LOAD '{0}'", item.InstrumentFileName);
				sg.Send(load);
				// Waits up to 300000 ms for the load to finish before selecting.
				string selectResult = sg.Query("*OPC?", 5 * 60 * 1000); //Query Load DONE , Long wait time

				sg.Send(selectCmd);
				selectResult = sg.Query("*OPC?");

				string iqFileName = sg.Query(catCmd);
				string name = iqFileName.Trim('"');

				if (!string.IsNullOrEmpty(name))
				{
					//VXT need delete
					if (sg.HardwareResource.Family == HardwareFamily.Vxt
						|| (sg.HardwareResource.Family == HardwareFamily.Vxt2 && sg.HardwareResource.Index == 0))
					{
						string directory = sg.Query(":SOURce:RADio:ARB:DEFault:DIRectory?");
						string defaultDirectory = directory.Trim('"');
						if (!string.IsNullOrEmpty(defaultDirectory))
						{
							defaultDirectory = defaultDirectory + @"\" + Path.GetFileName(item.PCFileName);
							sg.Send(":MMEM:DEL '" + defaultDirectory + "'");
							sg.Query("*OPC?", 5 * 60 * 1000); //Query Load DONE , Long wait time
						}
					}
				}
				return !string.IsNullOrEmpty(name);
			}
			else if (sg.HardwareResource.Family == HardwareFamily.Vxg)
			{
				//Vxg
				var channel = sg.BasebandChannelAssignment;

				sg.Send(":SOURce:CONFigure IND");

				// Builds a channel copy name from "SWFM", the channel assignment and the segment
				// after the first colon, e.g. channel 2 and "SNVWFM:abc" give "SWFM2:abc".
				fileName = "SWFM" + sg.BasebandChannelAssignment + ":" + item.InstrumentFileName.Split(':')[1];
				var command = string.Format(CultureInfo.InvariantCulture, ":MMEM:COPY \"{0}\",\"{1}\"", item.InstrumentFileName, fileName);
				sg.Send(command);
				sg.Query("*OPC?", 5 * 60 * 1000); //Query Load DONE , Long wait time

				selectCmd = string.Format(CultureInfo.InvariantCulture, ":SOURce:SIGNal{0}:WAVeform:SELect \"{1}\"", channel, fileName);
				sg.Send(selectCmd);

				catCmd = ":SOURce:SIGNal" + channel + ":WAVeform:SELect?";
				var instName = sg.Query(catCmd);
				var name = instName.Trim('"');
				if (!string.IsNullOrEmpty(name))
				{
					// Once the channel copy is selected, the original is deleted so only that copy
					// remains.
					sg.Send(":MMEMory:DELete:NAME '" + item.InstrumentFileName + "'");
					sg.Query("*OPC?", 5 * 60 * 1000); //Query Load DONE , Long wait time
				}

				return !string.IsNullOrEmpty(name);
			}
			else
			{
				// Other families accept only names starting with WFM1 or SWFM1 (case-insensitive);
				// anything else returns false without sending commands.
				bool isWaveform = item.InstrumentFileName.StartsWith("WFM1", 
					StringComparison.OrdinalIgnoreCase);
                
                bool isSecureWaveform = item.InstrumentFileName.StartsWith("SWFM1", 
					StringComparison.OrdinalIgnoreCase);
				
                if(isWaveform || isSecureWaveform)
					{
						if (isWaveform)
						{
							//only for WFM1
							if(item.Rms == -1 && File.Exists(item.PCFileName))
							{
								try
								{
									using (Stream stream = File.OpenRead(item.PCFileName))
									{
										item.Rms = Function.CalculateRms(stream);
									}
								}
								catch (IOException)
								{
								}
							}
						
							if (item.Rms != -1)
							{
								sg.Send(":SOURce:RADio:ARB:HEADER:RMS '" + fileName + "', " + item.Rms.ToString(CultureInfo.InvariantCulture));
							}
						}

						//SWFM1: rename ui SWFM1 to instrument WFM1
						if (isSecureWaveform)
						{
							// The whole name is upper-cased before the prefix swap, e.g.
							// "swfm1:abc" becomes "WFM1:ABC"; Pxie uses the colon-stripped name
							// instead.
							var wfmFileName = item
								.InstrumentFileName
								.ToUpper(CultureInfo.InvariantCulture)
								.Replace("SWFM1:", "WFM1:");
							
							if (sg.HardwareResource.Family == HardwareFamily.Pxie)
								wfmFileName = fileName;

							selectCmd = string.Format(CultureInfo.InvariantCulture, "SOURce:RADio:ARB:WAVeform '{0}'", wfmFileName);
						}
						
						sg.Send(selectCmd);
						string instName = sg.Query(catCmd);
						string name = instName.Trim('"');
						return !string.IsNullOrEmpty(name);
					}
					else
						return false;
			}
		}

		/// <summary>
		/// Checks for error.
		/// </summary>
		/// <returns>Empty if successful; otherwise error string.</returns>
		public virtual string CheckError()
		{
			// The flag stays set until the next download resets it, so this keeps reporting a
			// cancel until then.
			if (currentDownloadCanceled)
				return "Canceled.";

			return string.Empty;
		}

        /// <summary>
        /// For SMU instruemnt, we don't have progress reporting. This API can help to 
        /// mark the download has been canceled and avoid caching the file
        /// </summary>
        public bool CurrentDownloadCanceled
        {
            // Write-only; setting true while item.Download runs keeps the item out of cachelist.
            set
            {
                currentDownloadCanceled = value;
            }
        }
	}
}
