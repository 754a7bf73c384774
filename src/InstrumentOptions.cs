/*
 * Turns an instrument's identification reply, option reply and firmware version string into model
 * flags, a numeric firmware level and capability answers. Callers supply these through the
 * write-only IdnString, OptString and FwVersionString properties. IdnString sets one flag per
 * model by substring search, and each Is… property also requires the manufacturer flag, so a reply
 * naming neither manufacturer makes every model test false. FwVersion packs the version into
 * major*100+minor, and the version checks compare that number against fixed thresholds. Until
 * OptString is assigned, m_unknown makes the name, serial, memory and option answers fall back to
 * "Unknown" or defaults, while the N5106 config strings and the static ALC bandwidth list do not
 * depend on the parsed replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Determines option of an instrument from the IDN? string
	/// </summary>
	internal class InstrumentOptions
	{
	#region " Private Declarations "

		/// <summary>
		/// Raw identification reply as assigned. IdnString searches it for model codes, and
		/// SerialNumber cuts the third comma-separated field out of it.
		/// </summary>
		private string m_idn;
		/// <summary>
		/// Raw option reply. IsOptionInstalled searches it as a single string, so the option tests
		/// see whatever separators the instrument used.
		/// </summary>
		private string m_opt;
		/// <summary>
		/// Firmware version text. FwVersion parses it either by fixed character positions or by
		/// splitting on dots, depending on the model. The Clear default parses to 0.
		/// </summary>
		private string m_fwVersion;

		/// <summary>
		/// True when the identification reply contains either manufacturer name that IdnString
		/// looks for. Every Is… model property ANDs its own flag with this one.
		/// </summary>
		private bool m_agilent;
		private bool m_e4438c;
		private bool m_e8267D;
		private bool m_n5182A;
		private bool m_n5162A;
		private bool m_n5172B;
		private bool m_n5182B;
		private bool m_n5105A;
        private bool m_n5106A;
		private bool m_e6607A;
		private bool m_m9381A;
		private bool m_e6650A;
		private bool m_e6640A;
        private bool m_m9420A;
        private bool m_m9410A;
        private bool m_m9383B;
        /// <summary>
        /// Stays true until OptString is assigned, and only Clear sets it back. While it is set,
        /// InstrumentName, SerialNumber, MaxMemorySizeString and both option info methods report
        /// "Unknown".
        /// </summary>
        private bool m_unknown;
        /// <summary>
        /// Defaults for the N5106 configuration: "1CH" maps to source and output channel 1, and
        /// "NONE" makes IsBentoConfigredToArb false.
        /// </summary>
        private string m_BentoConfigName = "1CH";
        private string m_BentoConfigType = "NONE";
        private string m_BentoArbCount = "1";

	#endregion

	#region " Construction "

		// Constructor
		public InstrumentOptions()
		{
			// Clear supplies the initial values, so a fresh instance reports an unknown instrument
			// name and firmware level 0.
			this.Clear();
		}

		/// <summary>
		/// Resets the stored replies, resets the firmware string to "A.00.00" (level 0) and clears
		/// the flags listed here. It also sets m_unknown, so option-based answers report unknown
		/// until OptString is assigned again.
		/// </summary>
		public void Clear()
		{
			m_idn = "";
			m_opt = "";
			m_fwVersion = "A.00.00";
			m_agilent = false;
			m_e4438c = false;
			m_e8267D = false;
			m_n5182A = false;
			m_n5162A = false;
			m_e6607A = false;
            m_m9381A = false;
            m_e6640A = false;
            m_e6650A = false;
            m_m9420A = false;
            m_m9410A = false;
            m_m9383B = false;
            m_unknown = true;
		}

	#endregion


	#region " Public Read-Only Properties "

		/// <summary>
		/// Parses the *IDN? string for the instrument type
		/// </summary>
		public string IdnString
		{
			set
			{
				m_idn = value;

				// Each flag is a case-sensitive substring test anywhere in the reply. This setter
				// does not touch m_unknown, so InstrumentName stays "Unknown" until OptString is
				// also set.
				m_agilent = (m_idn.IndexOf("Agilent Technologies") != -1) || (m_idn.IndexOf("Keysight Technologies") != -1);
				m_e4438c  = (m_idn.IndexOf("E4438C") != -1);
                m_e8267D  = (m_idn.IndexOf("E8267D") != -1);
				// Computed before m_n5182A because it is folded into that flag: a reply with the
				// N5162A code makes IsN5182A true as well, so every branch testing IsN5182A also
				// covers it.
				m_n5162A  = (m_idn.IndexOf("N5162A") != -1);
				m_n5182A  = (m_idn.IndexOf("N5182A") != -1) || m_n5162A;
				// Either code sets this flag. It must precede m_n5182B, which it is folded into,
				// so these replies also make IsN5182B true.
				m_n5172B  = (m_idn.IndexOf("N5172B") != -1) || (m_idn.IndexOf("N5166B") != -1);
				m_n5182B  = (m_idn.IndexOf("N5182B") != -1) || m_n5172B;
				m_n5105A  = (m_idn.IndexOf("N5105A") != -1);
                m_n5106A  = (m_idn.IndexOf("N5106A") != -1);
                m_e6607A  = (m_idn.IndexOf("E6607") != -1);
                // Two codes share one flag here, as in the M9420A, M9410A and M9383B lines below,
                // so the matching Is… property cannot tell them apart.
                m_m9381A  = (m_idn.IndexOf("M9381A") != -1) || (m_idn.IndexOf("M9383A") != -1);
                m_e6640A  = (m_idn.IndexOf("E6640A") != -1);
                m_e6650A  = (m_idn.IndexOf("E6650A") != -1);
                m_m9420A = (m_idn.IndexOf("M9420A") != -1) || (m_idn.IndexOf("M9421A") != -1);
                m_m9410A = (m_idn.IndexOf("M9410A") != -1) || (m_idn.IndexOf("M9411A") != -1);
                m_m9383B = (m_idn.IndexOf("M9383B") != -1) || (m_idn.IndexOf("M9384B") != -1);
			}
		}

		/// <summary>
		/// Parses the instrument options from the *OPT? string
		/// </summary>
		public string OptString
		{
			set
			{
				// Any assignment, even an empty string, marks the options as known. With an empty
				// reply IsOptionInstalled is false for every code, so answers become "Not
				// Installed" rather than "Unknown".
				m_opt = value;	
				m_unknown = false;
			}
		}

		public string FwVersionString
		{
			set
			{
				m_fwVersion = value;
			}
		}

		/// <summary>
		/// Numeric firmware level used by the version checks below. Models outside both branches,
		/// and strings whose parts fail number conversion, give 0.
		/// </summary>
		public int FwVersion
		{
			get
			{
                int fwVersion;

                if (this.IsE4438C || this.IsE8267D || this.IsN5182A || this.IsN5182B || this.IsN5162A || this.IsE6607A)
                {
					// Preset so that a FormatException from either conversion leaves 0. The
					// assignment only happens after both parts convert.
					fwVersion = 0;
					try
					{
						// Fixed-position format: characters 2-3 hold the major part and 5-6 the
						// minor part, so "A.04.86" gives 4*100+86 = 486.
						fwVersion = Convert.ToInt32( m_fwVersion.Substring( 2, 2 )) * 100 + Convert.ToInt32( m_fwVersion.Substring( 5, 2 ));
					}
					catch(System.FormatException)
					{
					}

					return fwVersion;
				}
                else if (this.IsBento)
                {
                    fwVersion = 0;
                    try
                    {
                        // Dot-separated format. Only the first two parts are used, so " 13.50.2"
                        // trims and splits into 13, 50 and 2, and the loop gives 13*100+50 = 1350.
                        string[] fwVersionString = m_fwVersion.Trim().Split(new char[] { '.' });

                        int arrayLength = 2;
                        int val = 0;
                        for (int i = 0; i < arrayLength; i++)
                        {
                            val = val * 100 + Convert.ToInt32(fwVersionString[i]);
                        }
                        fwVersion = val;
                    }
                    catch (System.FormatException)
                    {
                    }
                    return fwVersion;
                }
				// No branch matched the model, so no version level is available.
				return 0;
			}
		}

		// Check FwVersion.  If it is too old, return false
		public bool IsFwVersionValid
		{
			// Branches are tested in order and only the first model match counts. A model that
			// reaches no branch, or falls below its threshold, gives false. Thresholds are in
			// FwVersion units, so 486 corresponds to "A.04.86" and 1350 to "13.50".
			get
			{
                if (this.IsE4438C || this.IsE8267D)
                {
                    if (FwVersion >= 486)
                    {
                        return true;
                    }
                }
                else if (this.IsN5182A || this.IsN5162A)
                {
                    if (FwVersion >= 110)
                    {
                        return true;
                    }
                }
                else if (this.IsN5182B)
                {
                    // This model passes without any firmware comparison.
                    return true;
                }
                else if (this.IsBento)
                {
                    if(FwVersion >= 1350)
                    {
                        return true;
                    }
                }
                else if (this.IsE6607A)
                {
                    if(FwVersion >= 0)
                    {
                        return true;
                    }
                }
				return false;
			}
		}

		public bool IsNewLiceseSupport
		{
			// Uses the same model branches as IsFwVersionValid, except that the IsN5182A/IsN5162A
			// threshold is 104 instead of 110. Firmware "A.01.05" (105) therefore passes this
			// check but fails IsFwVersionValid.
			get
			{
                if (this.IsE4438C || this.IsE8267D)
                {
                    if (FwVersion >= 486)
                    {
                        return true;
                    }
                }
                else if (this.IsN5182A || this.IsN5162A)
                {
                    if (FwVersion >= 104)
                    {
                        return true;
                    }
                }
                else if (this.IsN5182B)
                {
                    return true;
                }
                else if (this.IsBento)
                {
                    if (FwVersion >= 1350)
                    {
                        return true;
                    }
                }
                else if (this.IsE6607A)
                {
                    if (FwVersion >= 0)
                    {
                        return true;
                    }
                }				
				return false;
			}
		}

		public string SerialNumber
		{
			// A serial is only extracted once options are known and one of the four listed model
			// flags is set. Any other case gives "Unknown".
			get
			{
				string serialNumber;
 
				if(m_unknown)
				{
					serialNumber = "Unknown";
				}
                else if (!IsE4438C && !IsE8267D && !IsN5182A && !IsN5162A)
				{
					serialNumber = "Unknown";
				}
				else
				{
					try
					{
						// Skips the first two ", " separators and takes the text up to the third.
						// For "A, B, C, D" the separators are at 1 and 4, so i = 6; the next one
						// at 7 gives length 6, and Substring(6, 1) yields "C". If no separator
						// follows i, the length goes negative, Substring throws and the catch
						// returns "Unknown".
						int i = m_idn.IndexOf(", ", m_idn.IndexOf(", ")+2) + 2;
						int length = m_idn.IndexOf(", ",i)-1;
						serialNumber = m_idn.Substring(i,(length-i+1));
					}
					catch
					{
						serialNumber = "Unknown";
					}
				}

				return serialNumber;
			}
		}


		/// <summary>
		/// Determines if the instrument type is Agilent E4438C
		/// </summary>
		public bool IsE4438C {get {return (m_agilent && m_e4438c);}}

		/// <summary>
		/// Determines if the instrument type is Agilent E8267D
		/// </summary>
		public bool IsE8267D {get {return (m_agilent && m_e8267D);}}

		/// <summary>
		/// Determines if the instrument type is Agilent N5182A
		/// </summary>
		public bool IsN5182A {get {return (m_agilent && m_n5182A);}}

		/// <summary>
		/// Determines if the instrument type is Agilent N5162A
		/// </summary>
		public bool IsN5162A {get {return (m_agilent && m_n5162A);}}

		/// <summary>
		/// Determines if the instrument type is Agilent N5182B
		/// </summary>
		public bool IsN5182B {get {return (m_agilent && m_n5182B);}}

		/// <summary>
		/// Determines if the instrument type is Agilent N5105A
		/// </summary>
		public bool IsN5105A {get {return (m_agilent && m_n5105A);}}

		/// <summary>
		/// Determines if the instrument type is Agilent N5106A
		/// </summary>
        public bool IsN5106A { get { return (m_agilent && m_n5106A); } }

		/// <summary>
		/// Determines if the instrument type is Agilent N5105A or N5106A
		/// </summary>
		public bool IsBento {get {return (m_agilent && (m_n5105A||m_n5106A));}}

		/// <summary>
		/// Determines if the instrument type is Agilent E6607A
		/// </summary>
		public bool IsE6607A {get {return (m_agilent && m_e6607A);}}

		/// <summary>
		/// Determines if the instrument type is Agilent M9381A or M9383A
		/// </summary>
		public bool IsM9381A {get {return (m_agilent && m_m9381A);}}

		/// <summary>
		/// Determines if the instrument is an Agilent E6640A Transceiver
		/// </summary>
		public bool IsE6640A {get {return (m_agilent && m_e6640A);}}

		/// <summary>
		/// Determines if the instrument is an Agilent M9420A Transceiver
		/// </summary>
        public bool IsM9420A { get { return (m_agilent && m_m9420A); } }

		/// <summary>
		/// Determines if the instrument is an Agilent M9410A Transceiver
		/// </summary>
        public bool IsM9410A { get { return (m_agilent && m_m9410A); } }

        /// <summary>
        /// Determines if the instrument is an Agilent E6650A Transceiver
        /// </summary>
        public bool IsE6650A { get { return (m_agilent && m_e6650A); } }

		/// <summary>
		/// Determines if the instrument is an Agilent M9383B PXIe
		/// </summary>
        public bool IsM9383B { get { return (m_agilent && m_m9383B); } }

		/// <summary>
		/// Indicates if the instrument has the real time noise option
		/// </summary>
		public bool HasRealtimeNoise
		{
			// Depends only on the option reply, not on any model flag.
			get
			{
				return IsOptionInstalled("403");
            }
		}

		/// <summary>
		/// Indicates if the E4438C or E8267D have modulation filters
		/// </summary>
		public bool HasModFilter
		{
            get
            {
                return IsE8267D || IsE4438C;
            }
		}

		/// <summary>
		/// Indicates if the E4438C or E8267D have output filter
		/// </summary>
		public bool HasOutputFilter
		{
            get
            {
				return IsE8267D || IsE4438C;
            }
		}

		/// <summary>
		/// Indicates if the E4438C has alternate power architecture
		/// </summary>
		public bool HasAltPower
		{
            get
            {
				// Before OptString is set no option matches, so this is true for IsE4438C until a
				// reply containing UNB arrives.
				return IsE4438C && !IsOptionInstalled("UNB");
            }
		}

		/// <summary>
		/// Indicates if the E4438C or E8267D has high crest factor mode
		/// </summary>
		public bool HasHighCrestMode
		{
            get
            {
                return IsE4438C || IsE8267D;
            }
		}

		/// <summary>
		/// Indicates if the E4438C has high power bandwidth extender option
		/// </summary>
		public bool HasHEC
		{
            get
            {
                return IsE4438C && IsOptionInstalled("HEC");
            }
		}

		/// <summary>
		/// Determines if we should use the Gate Active or Event Controlled command for the
		/// E8267D or E4438C
		/// </summary>
		public bool IsGateActiveCommand
		{
			get
			{
                // True only for IsE4438C or IsE8267D below level 430. An unset version string
                // parses to 0, so these models report true until FwVersionString is assigned. For
                // example, "A.04.20" gives 420 and true, while "A.04.30" gives false.
                if (IsE4438C || IsE8267D)
                {
                    if (FwVersion < 430)
                    {
                        return true;
                    }
                }
				return false;
			}
		}

		/// <summary>
		/// Determines if the specified option string exists in the option string
		/// </summary>
		public bool IsOptionInstalled(string OptionNumber)
		{
			// Plain substring search over the raw option reply, so a code counts as installed
			// wherever its characters appear. A null or empty reply means nothing is installed.
			if (m_opt == null || m_opt == "")
				return false;

			return (m_opt.IndexOf(OptionNumber) != -1);
		}

		public string InstrumentName
		{
			get
			{
				string name;
			
				// Unknown options take priority over any model flag. Otherwise the first matching
				// branch names the model, and both N5182A-family flags give the combined name.
				if(m_unknown)
				{
					name = "Unknown";
				}
				else if(IsE4438C)
				{
					name = "E4438C";
				}
                else if (IsE8267D)
                {
                    name = "E8267D";
                }
                else if (IsN5182A)
                {
                    name = "N5162A/N5182A";
                }
                else if (IsN5162A)
                {
                    name = "N5162A/N5182A";
                }
                else if (IsN5182B)
                {
						name = "N5182B";
				}
                else if (IsN5105A)
                {
					name = "N5105A";
				}
                else if (IsN5106A)
                {
					name = "N5106A";
				}
                else if (IsE6607A)
                {
					name = "E6607A";
				}
                else
                {
                    name = "Unknown";
                }

				return name;
			}
		}

		public string GetOptionInstalledInfoString( string OptionNumber)
		{
			// Three-state answer: "Unknown" until OptString is set, then installed or not by
			// substring search.
			if (this.m_unknown)
			{
				return "Unknown";			
			}
			else if (! IsOptionInstalled(OptionNumber))
			{
				return "Not Installed";
			}
			
			return "Installed";
		}

		public string GetOptionInfo( string OptionNumber )
		{
			if (this.m_unknown)
			{
				return "Unknown";			
			}
			else if (! IsOptionInstalled(OptionNumber))
			{
				return "Not Installed";
			}
			else
			{
				// Descriptions are looked up per model. A code missing from the model's table, or
				// a model without a table, ends at "Unknown Option" even though the option is
				// installed.
				if(IsE8267D)
				{
					switch(OptionNumber)
					{
						case "001":
							return "BBG 8M";
						case "002":
							return "BBG 32M";
						case "603":
							return "BBG 8M";
						case "604":
							return "BBG 32M";
						case "1EH":
							return "Improved harmonics below 2 GHz";
						case "1ED":
							return "Type N connector (20 GHz only)";
						case "1EM":
							return "Rear connector";
						case "300":
							return "GSM/EDGE BS loopback test";
						case "520":
							return "250kHz - 20GHz";
						case "532":
							return "250kHz - 31.8GHz";
						case "544":
							return "250kHz - 44GHz";
						case "601":
							return "BBG 8M LVDS";
						case "602":
							return "BBG 64M LVDS";
						case "UNR":
							return "enhanced phase noise";
						case "UNT":
							return "AM/FM/faiM modulation and LF output";
						case "1E6":
						case "UNW":
							return "Fast pulse modulation";
						case "003":
							return "Adds digital outputs with DSIM";
						case "004":
							return "Adds digital inputs with DSIM";
						case "005":
							return "Internal hard drive";
						case "007":
							return "Ramp Sweep";
						case "015":
							return "Enhanced Bandwidth ext I/Q inputs";
						case "400":
							return "3GPP W-CDMA FDD";
						case "401":
							return "CDMA2000/IS95A";
						case "402":
							return "TDMA: GSM/EDGE/NADC/PDC/PHS/TETRA/DECT";
						case "403":
							return "Calibrated Noise Personality";
						case "404":
							return "1XEV-DO";
						case "405":
							return "802.11B";
						case "406":
							return "Bluetooth";
						case "407":
							return "SDMB";
						case "408":
							return "Enhanced Multitone";
						case "409":
							return "GPS";
						case "410":
							return "802.11A";
						case "411":
							return "TD-SCDMA TSM";
						case "412":
							return "Reserved";
						case "413":
							return "Reserved";
						case "414":
							return "1XDV-DV and CDMA2000";
						case "415":
							return "802.11G";
						case "416":
							return "Reserved";
						case "417":
							return "802.11 WLAN";
						case "418":
							return "HSDPA";
						case "419":
							return "Reserved";
						case "420":
							return "Pulse Building";
						case "421":
							return "NPR";
						case "SP3":
							return "WiBRO Special";
					}
				}
				// This is a separate if rather than an else, so an IsE8267D code not found above
				// reaches this test and, unless IsE4438C is also true, the final return.
				if (IsE4438C)
				{
					switch( OptionNumber )
					{
						case "001":
							return "BBG 8M";
						case "002":
							return "BBG 32M";
						case "603":
							return "BBG 8M";
						case "604":
							return "BBG 32M";
						case "005":
							return "HDD";
						case "1E5":
							return "High Stability Timebase";
						case "1E6":
							return "High Perfomance Pulse Mod";
						case "1EM":
							return "Rear connector";
						case "300":
							return "GSM/EDGE BS loopback test";
						case "501":
							return "250kHz - 1GHz";
						case "502":
							return "250kHz - 2GHz";
						case "503":
							return "250kHz - 3GHz";
						case "504":
							return "250kHz - 4GHz";
						case "506":
							return "250kHz - 6GHz";
						case "601":
							return "BBG 8M LVDS";
						case "602":
							return "BBG 64M LVDS";
						case "UNJ":
							return "Spectral Purity";
						case "UNB":
							return "Mechanical ATT";
						case "UN7":
							return "BER Analyzer";
						case "UNV":
							return "Improved ACPR";
						case "400":
							return "3GPP W-CDMA FDD";
						case "401":
							return "CDMA2000/IS95A";
						case "402":
							return "TDMA: GSM/EDGE/NADC/PDC/PHS/TETRA/DECT";
						case "403":
							return "Calibrated Noise Personality";
						case "404":
							return "1XEV-DO";
						case "405":
							return "802.11B";
						case "406":
							return "Bluetooth";
						case "407":
							return "SDMB";
						case "408":
							return "Enhanced Multitone";
						case "409":
							return "GPS";
						case "410":
							return "802.11A";
						case "411":
							return "TD-SCDMA TSM";
						case "412":
							return "Reserved";
						case "413":
							return "Reserved";
						case "414":
							return "1XDV-DV and CDMA2000";
						case "415":
							return "802.11G";
						case "416":
							return "Reserved";
						case "417":
							return "802.11 WLAN";
						case "418":
							return "HSDPA";
						case "419":
							return "Reserved";
						case "420":
							return "Pulse Building";
						case "421":
							return "NPR";
						case "SP3":
							return "WiBRO Special";
					}
				}
				else if(IsN5182A || IsN5162A)
				{
					switch(OptionNumber)
					{
						case "501":
							return "250kHz - 1GHz";
						case "503":
							return "250kHz - 3GHz";
						case "506":
							return "250kHz - 6GHz";
						case "UNZ":
							return "Fast switching";
						case "1EQ":
							return "Low power (<110 dBm)";
						case "UNU":
							return "Pulse modulation";
						case "UNW":
							return "Narrow pulse modulation";
						case "UNT":
							return "AM,FM,phase modulation";
						case "006":
							return "Instrument security";
						case "1ER":
							return "Flexible reference input (1 - 50 MHz)";
						case "UNM":
							return "Standard front panel outputs";
						case "1EM":
							return "Move RF output to rear panel";
						case "651":
							return "Internal baseband generator (30 MSa)";
						case "652":
							return "Internal baseband generator (60 MSa)";
						case "654":
							return "Internal baseband generator (125 MSa)";
						case "019":
							return "Increase baseband generator memory to 64M";
						case "1EL":
							return "Differential I/Q outputs";
						case "003":
							return "MXG digital output connectivity with the";
						case "004":
							return "MXG digital input connectivity with hte";
						case "403":
							return "Calibrated AWGN";
						case "UNV":
							return "Enhanced dynamic range";
					}
				}

				return "Unknown Option";
			}
		}

		public decimal MaxMemorySizeInMBytes
		{
			get
			{
				// The first listed option wins, so a reply containing both 602 and 604 gives 64.
				// Unknown options, or none of these codes, give 8. Other models get 8, except that
				// the N5182A family gets 64 with option 019.
				if(IsE4438C || IsE8267D)
				{
					if(m_unknown)
						return 8;
					else if(IsOptionInstalled("001"))
						return 8;
					else if(IsOptionInstalled("002"))
						return 32;
					else if (IsOptionInstalled("601"))
						return 8;
					else if(IsOptionInstalled("602"))
						return 64;
					else if(IsOptionInstalled("603"))
						return 8;
					else if(IsOptionInstalled("604"))
						return 32;
				}
                else if (IsN5182A || IsN5162A)
                {
					if(IsOptionInstalled("019"))
						return 64;
				}

				return 8;
			}
		}


		public string MaxMemorySizeString
		{
			get
			{
				if (m_unknown)
				{
					return "Unknown";			
				}
				else
				{
					// Appends the unit text to the decimal value, so 32 becomes "32 MSamples".
					return MaxMemorySizeInMBytes.ToString() + " MSamples";
				}
			}
		}


		public decimal MaxFrequencyInGHz
		{
			get
			{
				// For IsE4438C the codes are tested from the lowest range up, so a reply
				// containing both 501 and 506 gives 1.0 whatever their order. Unknown options give
				// 6.0. Every path that returns nothing inside the branches ends at 1.0.
				if(IsE4438C)
				{
					if(m_unknown)
					{
						return (decimal)6.0;
					}
					else if(IsOptionInstalled("501"))
					{
						return (decimal)1.0;
					}
					else if(IsOptionInstalled("502"))
					{
						return (decimal)2.0;
					}
					else if(IsOptionInstalled("503"))
					{
						return (decimal)3.0;
					}
					else if(IsOptionInstalled("504"))
					{
						return (decimal)4.0;
					}
					else if(IsOptionInstalled("506"))
					{
						return (decimal)6.0;
					}
				}
				else if(IsE8267D)
				{
				}
				else if (IsN5182A || IsN5162A)
				{
					if(IsOptionInstalled("503"))
					{
						return (decimal)3.0;
					}
					else if(IsOptionInstalled("506"))
					{
						return (decimal)6.0;
					}
				}
				
				return (decimal)1.0;
			}
		}

		public decimal MinFrequencyInGHz
		{
			get
			{
				return (decimal)0.00025;
			}
		}

		public decimal MaxAmilitudeIndBm
		{
			get
			{
				// Gives 25 whenever the UNB option is present, regardless of model; otherwise, or
				// before options are known, it gives 20.
				if(m_unknown)
				{
					return 20;
				}
				else if (IsOptionInstalled("UNB"))
				{
					return (decimal)25.0;
				}

				return (decimal)20.0;
			}
		}

		public decimal MinAmilitudeIndBm
		{
			get
			{
				return (decimal)(-135.0);
			}
		}

		/// <summary>
		/// Maximum output baseband generator clock in MHz
		/// </summary>
		public decimal MaxBbgClockInMHz
		{
			get
			{
				// Clock limit chosen by model. N5182A-family instruments without 651, 652 or 654,
				// and unrecognised models, get 0.
				if(IsE4438C || IsE8267D)
				{
					return 100;
				}
                else if (IsN5182A || IsN5162A)
                {
					if(IsOptionInstalled("651"))
					{
						// Firmware below level 124 keeps the lower limit: "A.01.23" gives 123 and
						// so 30, while "A.01.24" gives 31.
						if( FwVersion < 124 )
							return 30;
						else
							return 31;
					}
					else if(IsOptionInstalled("652"))
					{
						return 60;
					}
					else if(IsOptionInstalled("654"))
					{
						return 125;
					}
				}
				else if(IsBento)
				{
					return 200;
				}
                else if (IsE6607A)
                {
					return 125;
				}

				return 0;
			}
		}

        /// <summary>
        /// Plain storage with no validation. The channel getters below interpret the name, and
        /// IsBentoConfigredToArb interprets the type.
        /// </summary>
        public string N5106ConfigName
        {
            get { return this.m_BentoConfigName; }
            set { m_BentoConfigName = value; }
        }

        public string N5106ConfigType
        {
            get { return this.m_BentoConfigType; }
            set { m_BentoConfigType = value; }
        }

        public string N5106ArbCount
        {
            get { return this.m_BentoArbCount; }
            set { m_BentoArbCount = value; }
        }

        /// <summary>
        /// Determines the source channel for the N5106A based on the Config Name.
        /// </summary>
        public int GetConfiguredBentoSourceChannel()
        {
            int bentoSourceChannel = 1;
            // The name is upper-cased and stripped of surrounding double quotes, so a quoted reply
            // such as "2x3" in quotes matches "2X3". "nCH" gives channel n, "AxB" gives A, and any
            // unmatched name keeps the default 1.
            switch (this.N5106ConfigName.ToUpper().Trim(new char[] { '"' }))
            {
                case "1CH":
                    bentoSourceChannel = 1;
                    break;

                case "2CH":
                    bentoSourceChannel = 2;
                    break;

                case "3CH":
                    bentoSourceChannel = 3;
                    break;

                case "4CH":
                    bentoSourceChannel = 4;
                    break;

                case "5CH":
                    bentoSourceChannel = 5;
                    break;

                case "6CH":
                    bentoSourceChannel = 6;
                    break;

                case "7CH":
                    bentoSourceChannel = 7;
                    break;

                case "8CH":
                    bentoSourceChannel = 8;
                    break;

                case "1X2":
                    bentoSourceChannel = 1;
                    break;

                case "2X1":
                    bentoSourceChannel = 2;
                    break;

                case "2X2":
                    bentoSourceChannel = 2;
                    break;

                case "2X3":
                    bentoSourceChannel = 2;
                    break;

                case "2X4":
                    bentoSourceChannel = 2;
                    break;

                case "3X2":
                    bentoSourceChannel = 3;
                    break;

                case "3X3":
                    bentoSourceChannel = 3;
                    break;

                case "3X4":
                    bentoSourceChannel = 3;
                    break;

                case "4X2":
                    bentoSourceChannel = 4;
                    break;

                case "4X3":
                    bentoSourceChannel = 4;
                    break;

                case "4X4":
                    bentoSourceChannel = 4;
                    break;
            }
            return bentoSourceChannel;
        }

        /// <summary>
        /// Determines the output channel for the N5106A based on the Config Name.
        /// </summary>
        public int GetConfiguredBentoOutputChannel()
        {
            int bentoOutputChannel = 1;
            // Uses the same normalisation as the source channel. "nCH" gives n and "AxB" gives B,
            // so "2x3" yields source 2 and output 3. Unmatched names give 1.
            switch(this.N5106ConfigName.ToUpper().Trim(new char[] { '"' }))
            {
                case "1CH":
                    bentoOutputChannel = 1;
                    break;

                case "2CH":
                    bentoOutputChannel = 2;
                    break;

                case "3CH":
                    bentoOutputChannel = 3;
                    break;

                case "4CH":
                    bentoOutputChannel = 4;
                    break;

                case "5CH":
                    bentoOutputChannel = 5;
                    break;

                case "6CH":
                    bentoOutputChannel = 6;
                    break;

                case "7CH":
                    bentoOutputChannel = 7;
                    break;

                case "8CH":
                    bentoOutputChannel = 8;
                    break;

                case "1X2":
                    bentoOutputChannel = 2;
                    break;

                case "2X1":
                    bentoOutputChannel = 1;
                    break;

                case "2X2":
                    bentoOutputChannel = 2;
                    break;

                case "2X3":
                    bentoOutputChannel = 3;
                    break;

                case "2X4":
                    bentoOutputChannel = 4;
                    break;

                case "3X2":
                    bentoOutputChannel = 2;
                    break;

                case "3X3":
                    bentoOutputChannel = 3;
                    break;

                case "3X4":
                    bentoOutputChannel = 4;
                    break;

                case "4X2":
                    bentoOutputChannel = 2;
                    break;

                case "4X3":
                    bentoOutputChannel = 3;
                    break;

                case "4X4":
                    bentoOutputChannel = 4;
                    break;
            }
            return bentoOutputChannel;
        }

        /// <summary>
        /// This property determines if the Bento is configured with ARB instruments or Mod-Sig or Arb-Sig.
        /// </summary>
        public bool IsBentoConfigredToArb
        {
            get
            {
                // Any type other than "NONE", compared after upper-casing, counts as configured.
                // So "none" gives false and an empty string gives true.
                if (this.m_BentoConfigType.ToUpper() == "NONE")
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Static and keyed by the model enum rather than the parsed replies. Unlisted models get
        /// only BwAuto, and the M9383B list is the only one without BwAuto. A new array is built on
        /// each call.
        /// </summary>
        public static IEnumerable<AlcBandwidth> GetValidAlcBandwidthValues(InstrumentModelNumber modelNumber)
        {
            var vaid = new AlcBandwidth[] { AlcBandwidth.BwAuto };

            if (modelNumber == InstrumentModelNumber.N5182B)
            {
                vaid = new AlcBandwidth[] { AlcBandwidth.BwAuto, AlcBandwidth.Bw200Hz, AlcBandwidth.Bw2kHz, AlcBandwidth.Bw20kHz };
            }
            else if (modelNumber == InstrumentModelNumber.E4438C)
            {
                vaid = new AlcBandwidth[] { AlcBandwidth.BwAuto, AlcBandwidth.Bw100Hz, AlcBandwidth.Bw1kHz, AlcBandwidth.Bw10kHz };
            }
            else if (modelNumber == InstrumentModelNumber.E8267D)
            {
                vaid = new AlcBandwidth[] { AlcBandwidth.BwAuto, AlcBandwidth.Bw100Hz, AlcBandwidth.Bw1kHz, AlcBandwidth.Bw10kHz, AlcBandwidth.Bw100kHz };
            }
            else if (modelNumber == InstrumentModelNumber.M9383B)
            {
                vaid = new AlcBandwidth[] { AlcBandwidth.VerySlow, AlcBandwidth.Slow, AlcBandwidth.Medium, AlcBandwidth.Fast };
            }
            return vaid;
        }
	#endregion
	}
}
