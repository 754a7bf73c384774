/*
 * Exposes a SCPI signal source as a set of virtual properties and methods on a ScpiInstrument
 * subclass. Most getters send a query and parse the reply, and most setters build a command string
 * and send it, so no instrument state is cached here. Many members first read
 * InstrumentModelNumber and then choose a command tree for that model family, splicing
 * BasebandChannelAssignment into channel-indexed paths for the M9383B family. The waveform and
 * marker methods write binary blocks into waveform memory, and size marker data from the byte
 * count that QueryWaveformPoints parses out of the memory catalog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Agilent.SS.Framework.Visa;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Driver whose state lives on the instrument. Only RealtimeApplicationEnabled,
    /// RelativeAmplitude, BasebandChannelAssignment, DCCalibrationEnabled and
    /// TriggerPulseGeneration are held in fields. Every other property read or write either goes to
    /// the instrument or calls GetModel through InstrumentModelNumber, and many do both.
    /// </summary>
    [Agilent.SS.Framework.DynamicProxy.ClassExclude]
	[Obfuscation(Exclude = true)]
    	public class SignalGenerator : ScpiInstrument
	{
		/// <summary>
		/// Category names for the property grid. The grid sorts categories alphabetically, so the
		/// leading digits set the order in which the groups appear.
		/// </summary>
		const string categoryConfig = "1. Configuration";
        const string categoryBasic = "2. Basic";
        const string categoryIQ = "3. I/Q";
        const string categoryAlc = "4. ALC";
        const string categoryBaseband = "5. Baseband";
        const string categoryMarker = "6. Dual ARB Marker Utilities";
        const string categoryTrig = "7. Trigger";
        const string categoryNoise = "8. Real-time Noise Setup";
        const string categoryAux = "6. AUX IO Global Controls";

		#region Configuration

		/// <summary>
		/// Backing field for DCCalibrationEnabled. It lives only in memory, and no command is sent
		/// when it changes.
		/// </summary>
		private bool go;
		/// <summary>
		/// Re-derived on every read by passing GetModel's string through GetInstrumentType. Nothing
		/// is cached, so each model-dependent property below repeats this lookup on every access,
		/// and a getter that also queries pays for two calls.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Category(categoryConfig), Position(10), DefaultValue(InstrumentModelNumber.N5182B)]
		public virtual InstrumentModelNumber InstrumentModelNumber
		{
			get
			{
				string model = GetModel();
                return GetInstrumentType(model);
			}
			set
			{}
		}

        /// <summary>
        /// Folds a model string into one InstrumentModelNumber family so that related models share
        /// one command tree. For example, "N5172B" and "N5166B" both yield N5182B, "M9383A" yields
        /// M9381A, and any string starting with "E6607" yields E6607A. A null or empty string
        /// yields NA. Every comparison is exact and case-sensitive, so "n5182b" skips all explicit
        /// checks and is left to the enum fallback.
        /// </summary>
        public static InstrumentModelNumber GetInstrumentType(string model)
        {
            if(string.IsNullOrEmpty(model))
				return InstrumentModelNumber.NA;
			else if (model == "N5162A" || model == "N5182A")
				return InstrumentModelNumber.N5182A;
            else if (model == "N5182B" || model == "N5172B" || model=="N5166B")
                return InstrumentModelNumber.N5182B;
			else if (model == "E4438C")
				return InstrumentModelNumber.E4438C;
            else if (model == "E8267D")
                return InstrumentModelNumber.E8267D;
			else if(model.StartsWith("E6607",StringComparison.Ordinal))
				return InstrumentModelNumber.E6607A;
			else if (model.StartsWith("N5106",StringComparison.Ordinal))
				return InstrumentModelNumber.N5106A;
			else if (model == "M9381A" || model == "M9383A")
				return InstrumentModelNumber.M9381A;
			else if (model == "E6640A")
				return InstrumentModelNumber.E6640A;
			else if (model == "M8190A")
				return InstrumentModelNumber.M8190A;
            else if (model == "M9420A" || model=="M9421A")
                return InstrumentModelNumber.M9420A;
            else if (model == "M9410A" || model=="M9411A")
                return InstrumentModelNumber.M9410A;
            else if (model == "M9383B" || model=="M9384B")
                return InstrumentModelNumber.M9383B;
			else
            {
                // Fallback for strings not listed above: a case-sensitive match against an enum
                // member name. Enum.Parse throws ArgumentException when nothing matches, and that
                // exception is caught so the result stays NA instead of escaping to the caller.
                InstrumentModelNumber type = InstrumentModelNumber.NA;
                try
                {
                    type = (InstrumentModelNumber)Enum.Parse(typeof(InstrumentModelNumber), model, false);
                }
                catch (ArgumentException) { }
                return type;
            }
        }



		
		/// <summary>
		/// Local flag only, initialised to true by its backing field. Reading or writing it sends
		/// nothing, and Browsable(false) keeps it out of the property grid.
		/// </summary>
		[Browsable(false), DefaultValue(true),]		
		public virtual bool RealtimeApplicationEnabled
		{
			get
			{
				return realtimeApplicationEnabled;
			}
			set
			{
				realtimeApplicationEnabled = value;
			}
		}

		#endregion

		#region Basic
		/// <summary>
		/// Uses three command paths. In the M9381A family the code splits again on the hardware
		/// resource's own model number: GetInstrumentType maps M9383A into this family, and only
		/// that model uses the plain :SOURce:FREQuency node, while the rest use :FREQuency:CENTer.
		/// M9383B addresses the RF channel named by BasebandChannelAssignment, so the default "1"
		/// gives ":SOURce:RF1:FREQuency?". Every other model uses the plain node.
		/// </summary>
		[Category(categoryBasic), Position(10), DefaultValue(6e9), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual double Frequency
		{
			get
			{
				double ret = 0;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
				{
					if (this.HardwareResource.ModelNumber == "M9383A")
						ret = this.QueryNumber(":SOURce:FREQuency?");
					else
						ret = this.QueryNumber(":SOURce:FREQuency:CENTer?");
				}
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					ret = this.QueryNumber(":SOURce:RF" + this.BasebandChannelAssignment + ":FREQuency?");
				}
				else
				{
					ret = this.QueryNumber(":SOURce:FREQuency?");
				}
				return ret;
			}
			// Chooses exactly the same node as the getter, so a value written here reads back from
			// the same place. A new model branch has to be added to both accessors together.
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
				{
					if (this.HardwareResource.ModelNumber == "M9383A")
					{
						this.SendNumber(":SOURce:FREQuency", value);
					}
					else
					{
						this.SendNumber(":SOURce:FREQuency:CENTer", value);
					}
				}
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					this.SendNumber(":SOURce:RF" + this.BasebandChannelAssignment + ":FREQuency", value);
				}
				else
				{
					this.SendNumber(":SOURce:FREQuency", value);
				}
			}
		}

        
		/// <summary>
		/// Only the M9383B family uses a per-channel node. With the default channel "1", a write of
		/// -30 sends ":SOURce:RF1:POWer" with -30, and other models get ":SOURce:POWer".
		/// </summary>
		[Category(categoryBasic), Position(20), DefaultValue(-30.0), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual double Amplitude
		{
			get
			{
				double ret = 0;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					ret = this.QueryNumber(":SOURce:RF" + this.BasebandChannelAssignment + ":POWer?");
				}
				else
				{
					ret = this.QueryNumber(":SOURce:POWer?");
				}
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					this.SendNumber(":SOURce:RF" + BasebandChannelAssignment + ":POWer", value);
				}
				else
				{
					this.SendNumber(":SOURce:POWer", value);
				}
			}
		}
        /// <summary>
        /// Held in a private string that starts empty, and it is never sent to the instrument. It
        /// is also hidden from the property grid.
        /// </summary>
        [Browsable(false), Category(categoryBasic), Position(30), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual string RelativeAmplitude
        {
            get
            {
                return relativeAmplitude;
            }
            set
            {
                relativeAmplitude = value;
            }
        }

		

		/// <summary>
		/// Channel token spliced verbatim into M9383B command paths: the RF, IQOUT and SIGNAL
		/// subtrees. There is no validation, so a value of "2" produces nodes such as
		/// ":SOUR:SIGNAL2:WAVeform:SCLock:RATE". Other model families never read it.
		/// </summary>
		[Category(categoryBasic), DisplayName("Baseband Channel Assignment"), DebuggerBrowsable(DebuggerBrowsableState.Never), Browsable(false), Position(40)]
        public virtual string BasebandChannelAssignment
        {
            get
            {
                return basebandChannelAssignment;
            }
            set
            {
                basebandChannelAssignment = value;
            }
        }
		
		/// <summary>
		/// Treats only a numeric reply of exactly 1 as on, so 0 or any other number reads as off.
		/// Writes send 1 or 0 on the matching node, and the M9383B path is per channel.
		/// </summary>
		[Category(categoryBasic), Position(50), DefaultValue(true), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("RF Output")]
		public virtual bool RFOutputEnabled
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					ret = this.QueryNumber(":SOURCE:RF" + this.BasebandChannelAssignment + ":OUTP?") == 1;
				}
				else
				{
					ret = this.QueryNumber(":OUTP?") == 1;
				}
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					this.SendNumber(":SOURCE:RF" + this.BasebandChannelAssignment + ":OUTP", value == true ? 1 : 0);
				}
				else
				{
					this.SendNumber(":OUTP", value == true ? 1 : 0);
				}
			}
		}

		/// <summary>
		/// Stored only in the go field. Neither accessor talks to the instrument, and
		/// ExecuteDCCalibration does not read this value.
		/// </summary>
		public virtual bool DCCalibrationEnabled
		{ get => go; set => go = value; }

		/// <summary>
		/// Enum.Parse matches the reply to an RfOutputPortType member, ignoring case, and throws if
		/// the reply names no member. The setter sends the member's name as the port token, so the
		/// enum names must match the instrument's tokens for writes to work.
		/// </summary>
		[Position(60)]
		[DefaultValue(RfOutputPortType.RFO), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Category(categoryBasic), DisplayName("RF Output Port")]
		public virtual RfOutputPortType RfOutputPort
		{
			get
			{
				string str = Query(":FEED:RF:PORT:OUTP?");
				return (RfOutputPortType)Enum.Parse(typeof(RfOutputPortType), str, true);
			}
			set
			{
				Send(":FEED:RF:PORT:OUTP "+value);
				
			}
		}

		/// <summary>
		/// Same SCPI node as RfOutputPort, but typed with RfOutputPortTypeVxt's member set. Parsing
		/// and sending follow the same name-matching rule, including the exception on an unknown
		/// reply.
		/// </summary>
		[Position(60)]
		[DefaultValue(RfOutputPortTypeVxt.RFO), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Category(categoryBasic), DisplayName("RF Output Port")]
		public virtual RfOutputPortTypeVxt RfOutputPortVxt
		{
			get
			{
				string str = Query(":FEED:RF:PORT:OUTP?");
				return (RfOutputPortTypeVxt)Enum.Parse(typeof(RfOutputPortTypeVxt), str, true);
			}
			set
			{
				Send(":FEED:RF:PORT:OUTP " + value);
			}
		}
		
		/// <summary>
		/// Untyped view of the same port node. The raw reply is returned and any string is sent
		/// unchanged, so no enum check applies in either direction.
		/// </summary>
		[Position(60)]
		[DefaultValue("RFO"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Category(categoryBasic), DisplayName("RF Output Port")]
		public virtual string RfOutputPortVxt2
		{
			get
			{
				string str = Query(":FEED:RF:PORT:OUTP?");
				return str;
			}
			set
			{
				Send(":FEED:RF:PORT:OUTP " + value);
			}
		}


		/// <summary>
		/// Half-duplex output port on its own :HDUP node, converted by enum name in both
		/// directions. An unknown reply makes Enum.Parse throw.
		/// </summary>
		[Category(categoryBasic), DisplayName("Half Duplex - RF Output Port")]
		[Position(70)]
		[DefaultValue(HdRfOutputPortType.RFIO4), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual HdRfOutputPortType HdRfOutputPort
		{
			get
			{
				string str = Query(":HDUP:PORT:OUTP?");
				return (HdRfOutputPortType)Enum.Parse(typeof(HdRfOutputPortType), str, true);
			}
			set
			{
				Send(":HDUP:PORT:OUTP " + value);
			}
		}

		#endregion

		#region I/Q
		/// <summary>
		/// Stored on the instrument as 1 or 0. The M9383B path targets the channel's IQOUT
		/// flatness-correction state, and every other model uses the DM internal channel-correction
		/// node. Any reply other than exactly 1 reads as false.
		/// </summary>
		[Category(categoryIQ), DefaultValue(false), DisplayName("Internal Channel Correction"), Position(5), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual bool InternalChannelCorrection
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					ret = this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":CORR:CHAN:FLAT:STAT?") == 1;
				}
				else
				{
					ret = this.QueryNumber(":SOUR:DM:INT:CHAN:CORR?") == 1d;
				}
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
                    this.SendNumber(":SOUR:IQOUT"+this.BasebandChannelAssignment+":CORR:CHAN:FLAT:STAT",value?1:0);
				}
				else
				{
					this.SendNumber(":SOUR:DM:INT:CHAN:CORR",value ? 1 : 0);
				}
			}
		}

		/// <summary>
		/// State flag for the I/Q adjustment group. It shares the three-way split used by the
		/// offset, gain, angle, skew and delay properties below: M9381A uses a :DM root with no
		/// :SOUR, M9383B uses the channel's IQOUT root, and everything else uses SOUR:DM.
		/// </summary>
		[Category(categoryIQ), DefaultValue(false), DisplayName("I/Q Adjustments"), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(10)]
		public virtual bool IQAdjustmentsEnabled
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					ret = this.QueryNumber(":DM:IQAD:STAT?") == 1d;
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:IQOUT"+BasebandChannelAssignment+":IQAD:STAT?") == 1d;
				else
					ret = this.QueryNumber(":SOUR:DM:IQAD:STAT?") == 1d;
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:STAT", value ? 1 : 0);
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + BasebandChannelAssignment + ":IQAD:STAT", value ? 1 : 0);
				else
					this.SendNumber(":SOUR:DM:IQAD:STAT", value ? 1 : 0);
			}
		}



		/// <summary>
		/// The value passes through unscaled on every branch; only the command root changes with
		/// the model. The non-M9381A, non-M9383B path has no leading colon.
		/// </summary>
		[Category(categoryIQ), DefaultValue(0.0), DisplayName("I Offset"), Position(20), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual double IOffset
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					return this.QueryNumber(":DM:IQAD:IOFFset?");
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    return this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":IQAD:IOFFset?");
				else
					return this.QueryNumber("SOUR:DM:IQAD:IOFFset?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:IOFFset", value);
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + BasebandChannelAssignment + ":IQAD:IOFFset", value);
				else
					this.SendNumber("SOUR:DM:IQAD:IOFFset", value);

			}
		}
		

		/// <summary>
		/// Same three-way root selection and unscaled pass-through as IOffset, applied to the Q
		/// channel offset.
		/// </summary>
		[Category(categoryIQ), DefaultValue(0.0), DisplayName("Q Offset"), Position(30), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual double QOffset
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					return this.QueryNumber(":DM:IQAD:QOFFset?");
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					return this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":IQAD:QOFFset?");
				else
					return this.QueryNumber("SOUR:DM:IQAD:QOFFset?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:QOFFset", value);
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + BasebandChannelAssignment + ":IQAD:QOFFset", value);
				else
					this.SendNumber("SOUR:DM:IQAD:QOFFset", value);

			}
		}

		/// <summary>
		/// Same root selection as the other adjustments. The value is sent and returned unchanged
		/// on every model.
		/// </summary>
		[Category(categoryIQ), DisplayName("I/Q Gain Balance"), DefaultValue(0.0), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(40)]
		public virtual double IQGainBalance
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					return this.QueryNumber(":DM:IQAD:GAIN?");
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					return this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":IQAD:GAIN?");
				else
					return this.QueryNumber("SOUR:DM:IQAD:GAIN?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:GAIN", value);
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + BasebandChannelAssignment + ":IQAD:GAIN", value);
				else
					this.SendNumber("SOUR:DM:IQAD:GAIN", value);

			}
		}

		/// <summary>
		/// Uses the QSKew node under the same three roots. No unit conversion is applied on any
		/// branch.
		/// </summary>
		[Category(categoryIQ), DisplayName("Quadrature Angle Adjustment"), DefaultValue(0.0), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(50)]
		public virtual double QuadratureAngleAdjustment
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					return this.QueryNumber(":DM:IQAD:QSKew?");
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					return this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":IQAD:QSKew?");
				else
					return this.QueryNumber("SOUR:DM:IQAD:QSKew?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:QSKew", value);
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + BasebandChannelAssignment + ":IQAD:QSKew", value);
				else
					this.SendNumber("SOUR:DM:IQAD:QSKew", value);

			}
		}

		/// <summary>
		/// Only models accepted by Instrument.IsEsgPsg expose this node. On all other models the
		/// getter returns RF without sending a query and the setter sends nothing. The reply is
		/// parsed by enum name, ignoring case, and throws if it matches no member.
		/// </summary>
		[Category(categoryIQ), DefaultValue(IQTimingSkewPath.RF), DisplayName("I/Q Timing Skew Path"), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(60)]
		public virtual IQTimingSkewPath IQTimingSkewPath
		{
			get
			{
				InstrumentModelNumber modelNumber = this.InstrumentModelNumber;
				if (Instrument.IsEsgPsg(modelNumber))
				{
					string s = Query("SOUR:DM:IQAD:SKEW:PATH?");
					return (IQTimingSkewPath)Enum.Parse(typeof(IQTimingSkewPath), s, true);
				}
				else
					return IQTimingSkewPath.RF;
			}
			set
			{
				InstrumentModelNumber modelNumber = this.InstrumentModelNumber;
				if (Instrument.IsEsgPsg(modelNumber))
				{
					string s;
					// Every value other than BB falls to the shared default/RF label, including
					// values cast from undefined integers, and is sent as RF.
					switch (value)
					{
						case IQTimingSkewPath.BB:
							s = "BB";
							break;
						default:
						case IQTimingSkewPath.RF:
							s = "RF";
							break;
					}
					this.Send(@"SOUR:DM:IQAD:SKEW:PATH " + s);
				}
			}
		}

		/// <summary>
		/// Reply tokens RFO and EXT are compared after upper-casing and map to the two enum values;
		/// any other reply reads as RFOutput. ESG/PSG models have no such node here, so the getter
		/// returns RFOutput and the setter does nothing.
		/// </summary>
		[Category(categoryIQ), Position(70), DefaultValue(IQCorrectionOptimizedPath.RFOutput), DisplayName("I/Q Correction Optimized Path"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual IQCorrectionOptimizedPath IQCorrectionOptimizedPath
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					string str = Query("SOUR:IQOUT" + BasebandChannelAssignment + ":CORR:OPT:DEST?");
					switch (str.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
					{
						case "RFO":
							return IQCorrectionOptimizedPath.RFOutput;

						case "EXT":
							return IQCorrectionOptimizedPath.ExternalIQOutput;
					}
					return IQCorrectionOptimizedPath.RFOutput;
				}
				else if(!Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					string str = Query("SOUR:DM:CORR:OPT?");
					switch (str.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
					{
						case "RFO":
							return IQCorrectionOptimizedPath.RFOutput;

						case "EXT":
							return IQCorrectionOptimizedPath.ExternalIQOutput;
					}
					return IQCorrectionOptimizedPath.RFOutput;
				}
				else
					return IQCorrectionOptimizedPath.RFOutput;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					// The initial "RF" is always overwritten, because the default label shares
					// RFOutput's branch. Only RFO or EXT is ever sent.
					string str = "RF";
					switch (value)
					{
						case IQCorrectionOptimizedPath.ExternalIQOutput:
							str = "EXT";
							break;
						default:
						case IQCorrectionOptimizedPath.RFOutput:
							str = "RFO";
							break;
					}
					string cmd = "SOUR:IQOUT"+BasebandChannelAssignment+":CORR:OPT:DEST " + str;
					this.Send(cmd);
				}
                else if (!Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					string str = "RF";
					switch (value)
					{
						case IQCorrectionOptimizedPath.ExternalIQOutput:
							str = "EXT";
							break;
						default:
						case IQCorrectionOptimizedPath.RFOutput:
							str = "RFO";
							break;
					}
					string cmd = "SOUR:DM:CORR:OPT " + str;
					this.Send(cmd);
				}
			}
		}

		/// <summary>
		/// Skew value passed unscaled under the same three command roots used by the other
		/// adjustments.
		/// </summary>
		[Category(categoryIQ), DisplayName("I/Q Skew"), DefaultValue(0.0), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(80)]
		public virtual double IQSkew
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					return this.QueryNumber(":DM:IQAD:SKEW?");
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					return this.QueryNumber(":SOUR:IQOUT"+BasebandChannelAssignment+":IQAD:SKEW?");
				else
					return this.QueryNumber("SOUR:DM:IQAD:SKEW?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:SKEW", value);
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + BasebandChannelAssignment + ":IQAD:SKEW", value);
				else
					this.SendNumber("SOUR:DM:IQAD:SKEW", value);
			}
		}

		/// <summary>
		/// Only the M9381A branch rescales. A reply of 5 returns 5e-9, and setting 2e-9 sends 2, so
		/// the property's value is 1e9 times smaller than the instrument's number on that model.
		/// The other two branches pass the value through unchanged.
		/// </summary>
		[Category(categoryIQ), DisplayName("I/Q Delay"), DefaultValue(0.0), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(90)]
		public virtual double IQDelay
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					return this.QueryNumber(":DM:IQAD:DEL?") / 1e9;
				else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					return this.QueryNumber("SOUR:IQOUT" + this.BasebandChannelAssignment + ":DEL?");
				else
					return this.QueryNumber("SOUR:DM:IQAD:DEL?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":DM:IQAD:DEL", value*1e9);
                else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber("SOUR:IQOUT"+this.BasebandChannelAssignment+":DEL",value);
				else
					this.SendNumber("SOUR:DM:IQAD:DEL", value);
			}
		}

		/// <summary>
		/// Exists only on the M9383B path. On other models the getter returns false and the setter
		/// is a no-op, so writing true there is dropped without any error.
		/// </summary>
		[Category(categoryIQ), DisplayName("Swap I/Q"), DefaultValue(false), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(200)]
		public virtual bool IQSwap
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":IQSWAP?") == 1d;
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":IQSWAP", value ? 1 : 0);
			}
		}

		/// <summary>
		/// M9383B-only switch on the channel's IQOUT node, spelled with full-length keywords. On
		/// every other model it reads false and ignores writes.
		/// </summary>
		[Category(categoryIQ), DisplayName("Optimize Dynamic Range with OBW"), DefaultValue(false), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(210)]
		public virtual bool OptimizeDynamicRangeWithOBW
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":CORRECTION:OPTIMIZATION:DYNAMIC:RANGE:OBW?") == 1d;
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:IQOUT" + this.BasebandChannelAssignment + ":CORRECTION:OPTIMIZATION:DYNAMIC:RANGE:OBW", value ? 1 : 0);
			}
		}
		#endregion


		#region ALC
		/// <summary>
		/// M9383B-only. Other models read false even though DefaultValue is true, and their writes
		/// are dropped.
		/// </summary>
		[Category(categoryAlc), DefaultValue(true), DisplayName("ALC Auto"), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(5)]
		public virtual bool AlcAuto
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:RF" + this.BasebandChannelAssignment + ":POWER:ALC:AUTO?") == 1d;
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:RF" + BasebandChannelAssignment + ":POWER:ALC:AUTO", value ? 1 : 0);
			}
		}

		/// <summary>
		/// Writes use ON/OFF words but reads parse a number, and only exactly 1 counts as enabled.
		/// M9383B goes through the channel's RF node.
		/// </summary>
		[Category(categoryAlc), DisplayName("ALC"), Position(10), DefaultValue(true), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual bool AlcEnabled
		{
			get
			{
				double ret = 0;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:RF" + this.BasebandChannelAssignment+":POWer:ALC:STATe?");
				else
					ret = this.QueryNumber(":SOUR:POWer:ALC:STATe?");
				return ret == 1;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.Send(":SOUR:RF" + this.BasebandChannelAssignment + ":POWer:ALC:STATe " + (value ? "ON" : "OFF"));
				else
					this.Send(":SOUR:POWer:ALC:STATe " + (value ? "ON" : "OFF"));
			}
		}

		/// <summary>
		/// Two unrelated encodings share this enum. M9383B uses speed words (VSL, SLOW, MED, FAST)
		/// and falls back to VerySlow for anything else. Every other model uses an auto flag plus a
		/// numeric width, and the width members map to the integers in the table below.
		/// </summary>
		[Category(categoryAlc), Position(20), DefaultValue(AlcBandwidth.BwAuto), DisplayName("ALC Bandwidth"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual AlcBandwidth AlcBandwidth
		{
			get
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					string str = Query("SOUR:RF" + this.BasebandChannelAssignment + ":POWER:ALC:BANDWIDTH?");
					switch (str.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
					{
						case "VSL":
							return AlcBandwidth.VerySlow;
						case "SLOW":
							return AlcBandwidth.Slow;
						case "MED":
							return AlcBandwidth.Medium;
						case "FAST":
							return AlcBandwidth.Fast;
						default:
							return AlcBandwidth.VerySlow;
					}
				}
				else
				{
					// The auto flag is checked first, and the width is queried only when auto does
					// not read exactly 1. A width reply of "AUTO" also maps to BwAuto, and an
					// integer not in the table, such as 500, maps to BwAuto too. int.Parse throws
					// FormatException on any reply that is not a plain integer, such as "1.0E+3".
					double b = QueryNumber(":SOUR:POWer:ALC:BWIDth:AUTO?");
					if (b == 1)
					{
						return AlcBandwidth.BwAuto;
					}
					else
					{
						string s = Query(":SOUR:POWer:ALC:BWIDth?");
						if (s == "AUTO") return AlcBandwidth.BwAuto;
						else
						{
							switch (int.Parse(s, System.Globalization.CultureInfo.InvariantCulture))
							{
								case 100: return AlcBandwidth.Bw100Hz;
								case 1000: return AlcBandwidth.Bw1kHz;
								case 10000: return AlcBandwidth.Bw10kHz;
								case 100000: return AlcBandwidth.Bw100kHz;
								case 200: return AlcBandwidth.Bw200Hz;
								case 2000: return AlcBandwidth.Bw2kHz;
								case 20000: return AlcBandwidth.Bw20kHz;
								default: return AlcBandwidth.BwAuto;
							}
						}
					}
				}
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
				{
					string val = "VSL";
					switch (value)
					{
						case AlcBandwidth.VerySlow:
							val = "VSL";
							break;
						case AlcBandwidth.Slow:
							val = "SLOW";
							break;
						case AlcBandwidth.Medium:
							val = "MED";
							break;
						case AlcBandwidth.Fast:
							val = "FAST";
							break;
						default:
							val = "VSL";
							break;
					}
					string cmd = "SOUR:RF" + BasebandChannelAssignment+":POWER:ALC:BANDWIDTH " + val;
					this.Send(cmd);
				}
				else
				{
					// AUTO OFF is sent before the width. Members with no entry in the width table,
					// such as the M9383B speed values, leave val at 0, so only AUTO OFF goes out.
					if (value == AlcBandwidth.BwAuto)
					{
						this.Send(":SOUR:POWer:ALC:BWIDth:AUTO ON");
					}
					else
					{
						this.Send(":SOUR:POWer:ALC:BWIDth:AUTO OFF");
						int val;
						switch (value)
						{
							case AlcBandwidth.Bw100Hz: val = 100; break;
							case AlcBandwidth.Bw1kHz: val = 1000; break;
							case AlcBandwidth.Bw10kHz: val = 10000; break;
							case AlcBandwidth.Bw100kHz: val = 100000; break;
							case AlcBandwidth.Bw200Hz: val = 200; break;
							case AlcBandwidth.Bw2kHz: val = 2000; break;
							case AlcBandwidth.Bw20kHz: val = 20000; break;
							default: val = 0; break;
						}
						if (val > 0)
							this.Send(":SOUR:POWer:ALC:BWIDth " + val);
					}
				}
			}
		}

		/// <summary>
		/// The reply is matched case-sensitively against short and mixed-case long forms. Any other
		/// reply, including an all-lower-case one, reads as Fixed. The setter always sends the
		/// short forms RMS, FIX or MOD.
		/// </summary>
		[Category(categoryAlc), DisplayName("Power Search Reference"), Position(30), DefaultValue(PowerSearchReference.Fixed), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual PowerSearchReference PowerSearchReference
		{
			get
			{
				string svalue = Query(":SOUR:POWer:ALC:SEARch:REFerence?");
				switch (svalue)
				{
					case "RMS":
						return PowerSearchReference.Rms;
					case "FIX":
					case "FIXed":
						return PowerSearchReference.Fixed;
					case "MOD":
					case "MODulated":
						return PowerSearchReference.Modulated;
					default:
						return PowerSearchReference.Fixed;
				}
			}
			set
			{
				string str;
				switch (value)
				{
					case PowerSearchReference.Rms:
						str = "RMS";
						break;
					case PowerSearchReference.Fixed:
						str = "FIX";
						break;
					case PowerSearchReference.Modulated:
						str = "MOD";
						break;
					default:
						str = "FIX";
						break;
				}
				this.Send(":SOUR:POWer:ALC:SEARch:REFerence " + str);
			}
		}

		/// <summary>
		/// A reply of "1" is cast to the enum member numbered 1, and anything else to the member
		/// numbered 0. The setter sends ON only for Minimum, so reads and writes agree only while
		/// Minimum is the member whose value is 1.
		/// </summary>
		[Category(categoryAlc), DisplayName("RF During Power Search"), Position(40), DefaultValue(RFDuringPowerSearch.Normal), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual RFDuringPowerSearch RFDuringPowerSearch
		{
			get
			{
				string val = Query(":SOUR:POWer:PROT?");
				return (RFDuringPowerSearch)(val == "1" ? 1 : 0);
			}
			set
			{
				this.Send(":SOUR:POWer:PROT " + (value == RFDuringPowerSearch.Minimum ? "ON" : "OFF"));
			}
		}

		/// <summary>
		/// The reply is upper-cased before matching, and an unknown reply reads as TrackOnMarker.
		/// An undefined value passed to the setter falls to the default label and sends OFF, not
		/// TRACk.
		/// </summary>
		[Category(categoryAlc), Position(15), DefaultValue(AlcHoldMode.TrackOnMarker), DisplayName("ALC Hold Mode"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual AlcHoldMode AlcHoldMode
		{
			get
			{
				string str = Query(":POWer:ALC:MODE?");
				switch (str.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "OFF":
						return AlcHoldMode.Off;
					case "HOLD":
						return AlcHoldMode.HoldOnMarker;
					case "TRACK":
						return AlcHoldMode.TrackOnMarker;
					default:
						return AlcHoldMode.TrackOnMarker;
				}
			}
			set
			{
				string str = "TRACk";
				switch (value)
				{
					case AlcHoldMode.Off:
						str = "OFF";
						break;
					case AlcHoldMode.TrackOnMarker:
						str = "TRACk";
						break;
					case AlcHoldMode.HoldOnMarker:
						str = "HOLD";
						break;
					default:
						str = "OFF";
						break;
				}
				this.Send(":POWer:ALC:MODE " + str);
			}
		}
        

		/// <summary>
		/// Auto or one of the eight lines PXI0 to PXI7, each token being the member name
		/// upper-cased. Unknown replies and undefined values both fall back to AUTO. There is no
		/// model check.
		/// </summary>
		[Category(categoryAlc), DisplayName("ALC Trigger Source Bus"), DefaultValue(AlcTriggerSource.Auto), Position(14), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual AlcTriggerSource AlcTriggerSource
		{
			get
			{
				string str = Query(":POWer:ALC:TRIG?");
				switch (str.ToUpper(CultureInfo.InvariantCulture))
				{
					case "AUTO":
						return AlcTriggerSource.Auto;
					case "PXI0":
						return AlcTriggerSource.PXI0;
					case "PXI1":
						return AlcTriggerSource.PXI1;
					case "PXI2":
						return AlcTriggerSource.PXI2;
					case "PXI3":
						return AlcTriggerSource.PXI3;
					case "PXI4":
						return AlcTriggerSource.PXI4;
					case "PXI5":
						return AlcTriggerSource.PXI5;
					case "PXI6":
						return AlcTriggerSource.PXI6;
					case "PXI7":
						return AlcTriggerSource.PXI7;
					default:
						return AlcTriggerSource.Auto;
				}
			}
			set
			{
				string str = "AUTO";
				switch (value)
				{
					case AlcTriggerSource.Auto:
						str = "AUTO";
						break;
					case AlcTriggerSource.PXI0:
						str = "PXI0";
						break;
					case AlcTriggerSource.PXI1:
						str = "PXI1";
						break;
					case AlcTriggerSource.PXI2:
						str = "PXI2";
						break;
					case AlcTriggerSource.PXI3:
						str = "PXI3";
						break;
					case AlcTriggerSource.PXI4:
						str = "PXI4";
						break;
					case AlcTriggerSource.PXI5:
						str = "PXI5";
						break;
					case AlcTriggerSource.PXI6:
						str = "PXI6";
						break;
					case AlcTriggerSource.PXI7:
						str = "PXI7";
						break;
					default:
						str = "AUTO";
						break;
				}
				this.Send(":POWer:ALC:TRIG " + str);
			}
		}

        

		/// <summary>
		/// M9383B-only automatic search flag on the channel's RF node. On other models it reads
		/// false, although DefaultValue is true, and writes are dropped. DoPowerSearchOnce is the
		/// model-independent one-shot search.
		/// </summary>
		[Category(categoryAlc), DisplayName("Power Search Auto"), Position(100), DefaultValue(true), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual bool PowerSearchAuto
		{
			get
			{
				bool ret = false;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:RF" + this.BasebandChannelAssignment + ":POWER:ALC:SEARCH?") == 1d;
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:RF" + this.BasebandChannelAssignment + ":POWER:ALC:SEARCH", value ? 1 : 0);
			}
		}
		#endregion

		#region Baseband

		/// <summary>
		/// The model is read once into a local so the four-way split costs only one lookup. N5106A,
		/// M9381A, the per-channel M9383B path and the default path each use a different node. The
		/// value is passed through unscaled on every branch.
		/// </summary>
		[Category(categoryBaseband), DisplayName("Sample Clock"), Position(10), DefaultValue(100e6), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual double SampleClock
		{
			get
			{
				InstrumentModelNumber modelNumber = this.InstrumentModelNumber;
				double dval = 0;
				if (modelNumber == InstrumentModelNumber.N5106A)
				{
					dval = this.QueryNumber(":SOUR:RADIO:ARB:CLOCK:SRATE?");
				}
				else if (modelNumber == InstrumentModelNumber.M9381A)
				{
					dval = this.QueryNumber(":SOUR:RADIO:DMOD:ARB:SRATE?");
				}
				else if (modelNumber == InstrumentModelNumber.M9383B)
				{
					dval = this.QueryNumber(":SOUR:SIGNAL" + this.BasebandChannelAssignment + ":WAVeform:SCLock:RATE?");
				}
				else
				{
					dval = this.QueryNumber(":SOURce:RADio:ARB:SCLock:RATE?");
				}
				return dval;
			}
			set
			{
				InstrumentModelNumber modelNumber = this.InstrumentModelNumber;
				if (modelNumber == InstrumentModelNumber.N5106A)
				{
					this.SendNumber(":SOUR:RADIO:ARB:CLOCK:SRATE", value);
				}
				else if (modelNumber == InstrumentModelNumber.M9381A)
				{
					this.SendNumber(":SOUR:RADIO:DMOD:ARB:SRATE", value);
				}
				else if (modelNumber == InstrumentModelNumber.M9383B)
				{
					this.SendNumber(":SOUR:SIGNAL" + this.BasebandChannelAssignment + ":WAVeform:SCLock:RATE", value);
				}
				else
				{
					this.SendNumber(":SOURce:RADio:ARB:SCLock:RATE", value);
				}
			}
		}

		/// <summary>
		/// Both accessors first call IsOptionInstalled. Without the option, the getter reports
		/// Internal without querying the clock source, and the setter sends nothing. Replies
		/// INT/INTERNAL and EXT/EXTERNAL are accepted in either case.
		/// </summary>
		[Category(categoryBaseband), DisplayName("VCO Clock"), DefaultValue(VcoClock.Internal), Position(20), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual VcoClock VcoClock
		{
			get
			{
				bool isHEC_installed = IsOptionInstalled("HEC")[0];
				if (isHEC_installed)
				{
					string str = Query(":SOUR:RAD:ARB:VCO:CLOCK:SOURCE?");
					switch (str.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
					{
						case "INT": case "INTERNAL":
							return VcoClock.Internal;
						case "EXT": case "EXTERNAL":
							return VcoClock.External;
						default:
							return VcoClock.Internal;
					}

				}
				else
				{
					return VcoClock.Internal;
				}
			}
			set
			{
				bool isHEC_installed = IsOptionInstalled("HEC")[0];
				if (isHEC_installed)
				{
					string str = ":SOUR:RAD:ARB:VCO:CLOCK:SOURCE ";
					switch (value)
					{
						case VcoClock.Internal:
							str += "INT";
							break;
						case VcoClock.External:
							str += "EXT";
							break;
					}
					this.Send(str);
				}
			}
		}
		/// <summary>
		/// Returns one flag per requested option, in argument order. It splits GetOptions on commas
		/// and compares each entry exactly and case-sensitively. For example, if the list is "A,B",
		/// asking for ("B","C") gives [true,false]. Entries are not trimmed, so a list "A, B" holds
		/// " B", which does not match "B". Duplicate entries simply set the same flag again.
		/// </summary>
		private bool[] IsOptionInstalled(params string[] option)
		{
			bool[] ret = new bool[option.Length];
			string[] installedOptions = this.GetOptions().Split(',');
			foreach (string s in installedOptions)
			{
				for (int i = 0; i < option.Length; i++)
				{
					if (s == option[i])
					{
						ret[i] = true;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Only the M9381A branch rescales, and it uses a fraction. A reply of 0.7 reads as 70, and
		/// setting 70 sends 0.7. M9383B and the default ARB node take the value unchanged.
		/// </summary>
		[Category(categoryBaseband), Position(30), DefaultValue(70.0), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Waveform Runtime Scaling")]
		public virtual double RuntimeScaling
		{
			get
			{
				double ret;
                
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					ret = this.QueryNumber(":SOUR:RAD:DMOD:ARB:SCAL?") * 100;
                else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    ret = this.QueryNumber(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:SCALe?");
				else
					ret = this.QueryNumber(":SOUR:RAD:ARB:RSCaling?");

				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9381A)
					this.SendNumber(":SOUR:RAD:DMOD:ARB:SCAL", value / 100);
                else if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    this.SendNumber(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:SCALe", value);
				else
					this.SendNumber(":SOUR:RAD:ARB:RSCaling", value);
			}
		}

		/// <summary>
		/// ESG/PSG models only; every other model reads Auto and ignores writes. When auto is off,
		/// the filter reply is compared as an exact string, so only "2.100 MHz" and "40.000 MHz"
		/// map to their members, and every other reply reads as Through.
		/// </summary>
		[Category(categoryBaseband), DefaultValue(IQModFilter.Auto), DisplayName("I/Q Modulation Filter"), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(40)]
		public virtual IQModFilter IQModFilter
		{
			get
			{
                
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					string s = this.Query(":SOUR:RAD:ARB:IQ:MOD:FILTER:AUTO?");
					if (s == "1")
					{
						return IQModFilter.Auto;
					}
					else
					{
						s = this.Query(":SOUR:RAD:ARB:IQ:MOD:FILTER?");
						if (s == "2.100 MHz") return IQModFilter.Bw2_1MHz;
						else if ( s == "40.000 MHz" ) return IQModFilter.Bw40MHz;
						else return IQModFilter.Through;
					}
				}
				else
					return IQModFilter.Auto;
			}
			set
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					if (value == IQModFilter.Auto)
					{
						this.Send(":SOUR:RAD:ARB:IQ:MOD:FILTER:AUTO ON");
					}
					else
					{
						// Undefined values and Through fall to the default label and send THR. The
						// 2.1 MHz value is formatted with the invariant culture so the decimal
						// separator is a dot.
						string str = ":SOUR:RAD:ARB:IQ:MOD:FILTER ";
						switch (value)
						{
							case IQModFilter.Bw2_1MHz:
								str += 2.1e6.ToString(CultureInfo.InvariantCulture);
								break;
							case IQModFilter.Bw40MHz:
								str += 40e6;
								break;
							default:
								str += "THR";
								break;
						}
						// Auto filtering is turned off before the fixed filter is sent. The
						// opposite order would leave auto selection active and possibly override
						// the chosen filter.
						this.Send(":SOUR:RAD:ARB:IQ:MOD:FILTER:AUTO OFF");
						this.Send(str);
					}
				}
			}
		}
		
		[Category(categoryBaseband), Position(50)]
		[DisplayName("I/Q Output Filter")]
		[DefaultValue(IQOutputFilter.Auto), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual IQOutputFilter IQOutputFilter
		{
			// Same structure as IQModFilter, but for the external I/Q output. Only an exact
			// "40.000 MHz" reply maps to Bw40MHz, and everything else reads as Through when auto
			// is off.
			get
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					string s = this.Query(":SOUR:RAD:ARB:IQ:EXT:FILTER:AUTO?");
					if (s == "1")
					{
						return IQOutputFilter.Auto;
					}
					else
					{
						s = this.Query(":SOUR:RAD:ARB:IQ:EXT:FILTER?");
						if (s == "40.000 MHz") return IQOutputFilter.Bw40MHz;
						else return IQOutputFilter.Through;
					}
				}
				else
					return IQOutputFilter.Auto;
			}
			set
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					string s = Query(":SOUR:RAD:ARB:IQ:EXT:FILTER:AUTO?");
					// A request for Auto when Auto is already on sends nothing.
					if (value == IQOutputFilter.Auto)
					{
						if (s != "1")
							this.Send(":SOUR:RAD:ARB:IQ:EXT:FILTER:AUTO ON");
					}
					else
					{
						string str = ":SOUR:RAD:ARB:IQ:EXT:FILTER ";
						switch (value)
						{
                            case IQOutputFilter.Bw40MHz:
                        		str += 40e6;
								break;
							default:
								str += "THR";
								break;
						}
						// As with IQModFilter, AUTO OFF goes out before the fixed filter value.
						this.Send(":SOUR:RAD:ARB:IQ:EXT:FILTER:AUTO OFF");
						this.Send(str);
					}
				}
			}
		}

		/// <summary>
		/// Enum value 0 stands for automatic attenuation in both directions. A reply of "1" gives
		/// member 0, anything else gives member 1, and writing member 0 sends ON. There is no model
		/// check.
		/// </summary>
		[Category(categoryBaseband), DefaultValue(IQModulationAttenuationMode.Auto), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(60), DisplayName("Modulation Attenuation Mode")]
		public virtual IQModulationAttenuationMode IQModulationAttenuationMode
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:IQ:MOD:ATT:AUTO?");
				return (IQModulationAttenuationMode)(s == "1" ? 0 : 1);
			}
			set
			{
				this.Send(":SOUR:RAD:ARB:IQ:MOD:ATT:AUTO " + ((int)value == 0 ? "ON" : "OFF"));
			}
		}

		/// <summary>
		/// Manual attenuation value, sent and read unchanged on every model. Nothing here checks or
		/// changes IQModulationAttenuationMode first.
		/// </summary>
		[Category(categoryBaseband), DisplayName("Modulation Attenuation"), DefaultValue(6.0), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(70)]
		public virtual double IQModulationAttenuation
		{
			get
			{
				return this.QueryNumber(":SOUR:RAD:ARB:IQ:MOD:ATT?");
			}
			set
			{
				this.SendNumber(":SOUR:RAD:ARB:IQ:MOD:ATT", value);
			}
		}

		/// <summary>
		/// ESG/PSG models only. Only an exact "1" reply reads as enabled, and other models read
		/// false and ignore writes.
		/// </summary>
		[Category(categoryBaseband), DisplayName("High Crest Mode"), DefaultValue(false), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(80)]
		public virtual bool HighCrestEnabled
		{
			get
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					string s = this.Query(":SOUR:RAD:ARB:HCR?");
					return s == "1";
				}
				else
					return false;
			}
			set
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					this.Send(":SOUR:RAD:ARB:HCR " + (value ? "ON" : "OFF"));
				}
			}
		}

		/// <summary>
		/// The getter queries on every model and accepts short or long forms in either case. The
		/// setter builds the command first but sends it only on ESG/PSG models, so elsewhere a
		/// write is dropped. An undefined value leaves the command with no token.
		/// </summary>
		[Category(categoryBaseband), DefaultValue(Reference.Internal), DebuggerBrowsable(DebuggerBrowsableState.Never), DisplayName("ARB Reference"), Position(90)]
		public virtual Reference ArbReference
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:REF:SOUR?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "INT": case "INTERNAL":
						return Reference.Internal;
					case "EXT": case "EXTERNAL":
						return Reference.External;
					default:
						return Reference.Internal;
				}
			}
			set
			{
				string str = ":SOUR:RAD:ARB:REF:SOUR ";
				switch (value)
				{
					case Reference.Internal:
						str += "INT";
						break;
					case Reference.External:
						str += "EXT";
						break;
				}
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
					this.Send(str);
			}
		}

		/// <summary>
		/// A write is sent only while ArbReference reads External. That costs an extra query, and
		/// it means ArbReference must be switched to External before this is set, or the value is
		/// silently dropped. Reads are not gated.
		/// </summary>
		[Category(categoryBaseband), DisplayName("Reference Frequency"), DefaultValue(10e6), Position(100), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual double ReferenceFrequency
		{
			get
			{
				return this.QueryNumber(":SOUR:RAD:ARB:REF:EXT:FREQ?");
			}
			set
			{
				if (this.ArbReference == Reference.External)
					this.SendNumber(":SOUR:RAD:ARB:REF:EXT:FREQ", value);
			}
		}

		/// <summary>
		/// Hidden from the grid. Only a numeric reply of exactly 1 reads as on.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never), Browsable(false)]
		public virtual bool ModulationFilterEnabled
		{
			get
			{
				double d = this.QueryNumber("SOUR:RAD:ARB:FILT?");
				return d == 1;
			}
			set
			{
				this.Send("SOUR:RAD:ARB:FILT " + (value ? "ON" : "OFF"));
			}
		}

		/// <summary>
		/// Exact, case-sensitive match of RNYQ or NYQ. Any other reply, and any undefined value,
		/// maps to the root form RNYQ.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never), Browsable(false)]
		public virtual ModulationFilter ModulationFilterType
		{
			get
			{
				string s = this.Query("SOUR:RAD:ARB:FILT:TYPE?");
				switch (s)
				{
					case "RNYQ":
						return ModulationFilter.RootNyquist;
					case "NYQ":
						return ModulationFilter.Nyquist;
					default:
						return ModulationFilter.RootNyquist;
				}
			}
			set
			{
				string str;
				switch (value)
				{
					case ModulationFilter.RootNyquist:
						str = "RNYQ"; break;
					case ModulationFilter.Nyquist:
						str = "NYQ"; break;
					default:
						str = "RNYQ"; break;
				}
				this.Send("SOUR:RAD:ARB:FILT:TYPE " + str);
			}
		}

		/// <summary>
		/// Values outside the closed range 0 to 1 are ignored without an exception, so 1.2 sends
		/// nothing while 0.35 is sent unchanged. The getter returns whatever the instrument holds.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never), Browsable(false)]
		public virtual double ModulationFilterFactor
		{
			get
			{
				return this.QueryNumber("SOUR:RAD:ARB:FILT:ALPH?");
			}
			set
			{
				if ((value < 0) || (value > 1))
					return;
				this.SendNumber("SOUR:RAD:ARB:FILT:ALPH", (value));
			}
		}

		#endregion

		#region Misc

		/// <summary>
		/// Routing is converted by MarkerEnumToScpi and MarkerScpiToEnum, so both directions share
		/// one token table. M9383B uses the channel's SIGNAL waveform node, and every other model
		/// uses the ARB node.
		/// </summary>
		[Category(categoryMarker), DisplayName("Pulse/RF Blanking"), DefaultValue(MarkerRouting.None), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(10)]
		public virtual MarkerRouting MarkerRoutingPulse
		{
			get
			{
				string ret = string.Empty;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.Query(":SOUR:SIGNAL" + this.BasebandChannelAssignment+":WAVeform:MDEStination:PULSe?");
				else
					ret = this.Query(":SOUR:RAD:ARB:MDES:PULS?");
				return MarkerScpiToEnum (ret);
			}

			set

			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.Send(":SOUR:SIGNAL" + this.BasebandChannelAssignment + ":WAVeform:MDEStination:PULSe " + MarkerEnumToScpi(value));
				else
					this.Send(":SOUR:RAD:ARB:MDES:PULS " + MarkerEnumToScpi (value));
			}
		}

		/// <summary>
		/// Same per-model split and helper conversion as MarkerRoutingPulse, targeting the ALC hold
		/// destination.
		/// </summary>
		[Category(categoryMarker), DisplayName("ALC Hold"), DefaultValue(MarkerRouting.None), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(20)]
		public virtual MarkerRouting MarkerRoutingAlcHold
		{
			get
			{
				string ret = string.Empty;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.Query(":SOUR:SIGNAL" + this.BasebandChannelAssignment+":WAVeform:MDEStination:ALCHold?");
				else
					ret = this.Query(":SOUR:RAD:ARB:MDES:ALCH?");
				return MarkerScpiToEnum (ret);
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.Send(":SOUR:SIGNAL" + this.BasebandChannelAssignment + ":WAVeform:MDEStination:ALCHold " + MarkerEnumToScpi(value));
				else
					this.Send(":SOUR:RAD:ARB:MDES:ALCH " + MarkerEnumToScpi (value));
			}
		}

		/// <summary>
		/// ESG/PSG models only. Elsewhere the getter returns None without a query and the setter
		/// does nothing.
		/// </summary>
		[Category(categoryMarker), DisplayName("Alternate Amplitude"), DefaultValue(MarkerRouting.None), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(30)]
		public virtual MarkerRouting MarkerRoutingAlternateAmplitude
		{
			get
			{
				InstrumentModelNumber modelNumber = this.InstrumentModelNumber;
				if (Instrument.IsEsgPsg(modelNumber))
				{
					string s = this.Query(":SOUR:RAD:ARB:MDES:AAMP?");
					return MarkerScpiToEnum(s);
				}
				else
					return MarkerRouting.None;
			}
			set
			{
				InstrumentModelNumber modelNumber = this.InstrumentModelNumber;
				if (Instrument.IsEsgPsg(modelNumber))
				{
					this.Send(":SOUR:RAD:ARB:MDES:AAMP " + MarkerEnumToScpi(value));
				}
			}
		}

		/// <summary>
		/// Marker1 to Marker4 map to M1 to M4. None, and any undefined value, become NONE.
		/// </summary>
		private static string MarkerEnumToScpi(MarkerRouting m)
		{
			switch (m)
			{
				case MarkerRouting.Marker1:
					return "M1";
				case MarkerRouting.Marker2:
					return "M2";
				case MarkerRouting.Marker3:
					return "M3";
				case MarkerRouting.Marker4:
					return "M4";
				default:
					return "NONE";
			}

		}

		/// <summary>
		/// Inverse of MarkerEnumToScpi, comparing after upper-casing. NONE and any unknown reply
		/// give None, so every enum value round-trips through the pair.
		/// </summary>
		private static MarkerRouting MarkerScpiToEnum(string s)
		{
			switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
			{
				case "M1":
					return MarkerRouting.Marker1;
				case "M2":
					return MarkerRouting.Marker2;
				case "M3":
					return MarkerRouting.Marker3;
				case "M4":
					return MarkerRouting.Marker4;
				default:
					return MarkerRouting.None;
			}
		}
        /// <summary>
        /// Only Negative produces NEG; every other value, defined or not, produces POS.
        /// </summary>
        private static string PolarityEnumToScpi(Polarity m)
        {
            switch (m)
            {
                case Polarity.Positive:
                    return "POS";
                case Polarity.Negative:
                    return "NEG";
                default:
                    return "POS";
            }

        }

        /// <summary>
        /// Accepts short or long forms in any case. An unknown reply reads as Positive, matching
        /// the setter's fallback.
        /// </summary>
        static Polarity PolarityScpiToEnum(string s)
        {
            switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
            {
                case "POS":
                case "POSITIVE":
                    return Polarity.Positive;
                case "NEG":
                case "NEGATIVE":
                    return Polarity.Negative;
                default:
                    return Polarity.Positive;
            }
        }
		/// <summary>
		/// There is no model check: the same ARB MPOL node is used on every model, including
		/// M9383B, with conversion through the polarity helpers.
		/// </summary>
		[Category(categoryMarker), DisplayName("Marker1 Polarity"), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(40)]
		public virtual Polarity Marker1Polarity
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:MPOL:MARKER1?");
				return PolarityScpiToEnum(s);
			}

			set
			{
				Send(":SOUR:RAD:ARB:MPOL:MARKER1 " + PolarityEnumToScpi(value));
			}
		}

		/// <summary>
		/// Same node pattern and helpers as Marker1Polarity, for marker 2.
		/// </summary>
		[Category(categoryMarker), DisplayName("Marker2 Polarity"), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(50)]
		public virtual Polarity Marker2Polarity
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:MPOL:MARKER2?");
				return PolarityScpiToEnum(s);
			}

			set
			{
				Send(":SOUR:RAD:ARB:MPOL:MARKER2 " + PolarityEnumToScpi(value));
			}
		}

		/// <summary>
		/// Same node pattern and helpers as Marker1Polarity, for marker 3.
		/// </summary>
		[Category(categoryMarker), DisplayName("Marker3 Polarity"), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(60)]
		public virtual Polarity Marker3Polarity
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:MPOL:MARKER3?");
				return PolarityScpiToEnum(s);
			}

			set
			{
				Send(":SOUR:RAD:ARB:MPOL:MARKER3 " + PolarityEnumToScpi(value));
			}
		}

		/// <summary>
		/// Same node pattern and helpers as Marker1Polarity, for marker 4.
		/// </summary>
		[Category(categoryMarker), DisplayName("Marker4 Polarity"), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(70)]
		public virtual Polarity Marker4Polarity
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:MPOL:MARKER4?");
				return PolarityScpiToEnum(s);
			}

			set
			{
				Send(":SOUR:RAD:ARB:MPOL:MARKER4 " + PolarityEnumToScpi(value));
			}
		}
		#endregion
		#region Trigger
		/// <summary>
		/// The getter reads the RAD:ARB node on every model except M9383B, while the setter picks
		/// among three nodes. M9383B uses its channel node, non-ESG/PSG models use
		/// :SOUR:ARB:TRIG:TYPE, and ESG/PSG models use the RAD:ARB path. Short or long reply forms
		/// are accepted, and anything unknown reads as Continuous.
		/// </summary>
		[Category(categoryTrig), Position(10), DefaultValue(TriggerType.Continuous), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Trigger Type")]
		public virtual TriggerType TriggerType
		{
			get
			{
				string tmp = String.Empty;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					tmp = this.Query(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:TRIG:TYPE?");
				else
					tmp = this.Query(":SOUR:RAD:ARB:TRIG:TYPE?");

				switch (tmp.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "SING":
					case "SINGLE":
						return TriggerType.Single;
					case "GATE":
						return TriggerType.Gated;
					case "SADV":
					case "SADVANCE":
						return TriggerType.SegmentAdvance;
					case "CONT":
					case "CONTINUOUS":
						return TriggerType.Continuous;
					default:
						return TriggerType.Continuous;
				}
			}
			set
			{
				string s = "CONT";
				switch (value)
				{
					case TriggerType.Single:
						s = "SING";
						break;
					case TriggerType.Gated:
						s = "GATE";
						break;
					case TriggerType.SegmentAdvance:
						s = "SADV";
						break;
					case TriggerType.Continuous:
					default:
						s = "CONT";
						break;
				}
				
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    Send(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:TRIG:TYPE " + s);
                else if (!IsEsgPsg(this.InstrumentModelNumber))
					Send(":SOUR:ARB:TRIG:TYPE " + s);
				else
					Send(":SOUR:RAD:ARB:TRIG:TYPE " + s);
			}
		}

		/// <summary>
		/// Reply tokens map one-to-one to members, and anything unknown reads as External. The
		/// setter uses the same three-way node choice as TriggerType.
		/// </summary>
		[Category(categoryTrig), Position(20), DefaultValue(TriggerSource.External), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Trigger Source")]
		public virtual TriggerSource TriggerSource
		{
			get
			{
				string tmp = String.Empty;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					tmp = this.Query(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:TRIG:SOUR?");
				else
					tmp = this.Query(":SOUR:RAD:ARB:TRIG:SOUR?");

				switch (tmp.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "BUS":
						return TriggerSource.Bus;
					case "KEY":
						return TriggerSource.TriggerKey;
					case "EXT1":
						return TriggerSource.External1;
					case "EXT2":
						return TriggerSource.External2;
					case "IMM":
						return TriggerSource.Immediate;
                    case "EXT":
						return TriggerSource.External;
					default:
						return TriggerSource.External;
				}
			}
			set
			{
				string s = "EXT";
				switch (value)
				{
					case TriggerSource.Bus:
						s = "BUS";
						break;
					case TriggerSource.TriggerKey:
						s = "KEY";
						break;
					case TriggerSource.External1:
						s = "EXT1";
						break;
					case TriggerSource.External2:
						s = "EXT2";
						break;
					case TriggerSource.Immediate:
						s = "IMM";
						break;
					case TriggerSource.External:
					default:
						s = "EXT";
						break;
				}

				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    Send(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:TRIG:SOUR " + s);
                else if (!IsEsgPsg(this.InstrumentModelNumber))
					Send(":SOUR:ARB:TRIG:SOUR " + s);
				else
					Send(":SOUR:RAD:ARB:TRIG:SOUR " + s);
			}
		}

		/// <summary>
		/// Pattern-trigger input selection. Short or long replies are accepted, and unknown replies
		/// or values fall back to input 1.
		/// </summary>
		[Category(categoryTrig), DefaultValue(ExternalSource.PatternTriggerIn1), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(30)]
		[DisplayName("External Source")]
		public virtual ExternalSource ExternalSource
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:TRIG:EXT?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "EPT1":
					case "EPTRIGGER1":
						return ExternalSource.PatternTriggerIn1;
					case "EPT2":
					case "EPTRIGGER2":
						return ExternalSource.PatternTriggerIn2;
					default:
						return ExternalSource.PatternTriggerIn1;
				}
			}
			set
			{
				string s = "EPT1";
				switch (value)
				{
					case ExternalSource.PatternTriggerIn2:
						s = "EPT2";
						break;
					case ExternalSource.PatternTriggerIn1:
					default:
						s = "EPT1";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:TRIG:EXT " + s;
				this.Send(cmd);
			}
		}
        
		/// <summary>
		/// Shares the same SCPI node as ExternalSource but offers PXI lines and TRIG1 instead.
		/// Whichever of the two properties is written last decides the instrument's setting, and a
		/// reply outside this set reads as PXI0.
		/// </summary>
		[Category(categoryTrig), DefaultValue(PxieExternalSource.PXI0), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(30)]
		[DisplayName("External Source")]
		public virtual PxieExternalSource PxieExternalSource
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:TRIG:EXT?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "PXI0":
						return PxieExternalSource.PXI0;
					case "PXI1":
						return PxieExternalSource.PXI1;
					case "PXI2":
						return PxieExternalSource.PXI2;
					case "PXI3":
						return PxieExternalSource.PXI3;
					case "PXI4":
						return PxieExternalSource.PXI4;
					case "PXI5":
						return PxieExternalSource.PXI5;
					case "PXI6":
						return PxieExternalSource.PXI6;
					case "PXI7":
						return PxieExternalSource.PXI7;
                    case "TRIG1":
                        return PxieExternalSource.TRIG1;
					default:
						return PxieExternalSource.PXI0;
				}
			}
			set
			{
				string s = "PXI0";
				switch (value)
				{
					case PxieExternalSource.PXI0:
						s = "PXI0";
						break;
					case PxieExternalSource.PXI1:
						s = "PXI1";
						break;
					case PxieExternalSource.PXI2:
						s = "PXI2";
						break;
					case PxieExternalSource.PXI3:
						s = "PXI3";
						break;
					case PxieExternalSource.PXI4:
						s = "PXI4";
						break;
					case PxieExternalSource.PXI5:
						s = "PXI5";
						break;
					case PxieExternalSource.PXI6:
						s = "PXI6";
						break;
					case PxieExternalSource.PXI7:
						s = "PXI7";
						break;
                    case PxieExternalSource.TRIG1:
                        s = "TRIG1";
                        break;
					default:
						s = "PXI0";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:TRIG:EXT " + s;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// Uses a SLOPe node, per channel on M9383B. Unknown replies read as Positive, even though
		/// the declared default is Negative.
		/// </summary>
		[Category(categoryTrig), DefaultValue(Polarity.Negative), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(40)]
		[DisplayName("External Polarity")]
		public virtual Polarity ExternalPolarity
		{
			get
			{
                string tmp = string.Empty;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					tmp = this.Query(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:TRIG:SOUR:EXT:SLOP?");
				else
					tmp = this.Query(":SOUR:RAD:ARB:TRIG:EXT:SLOP?");

				switch (tmp.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "POS":
					case "POSITIVE":
						return Polarity.Positive;
					case "NEG": 
					case "NEGATIVE":
						return Polarity.Negative;
					default:
						return Polarity.Positive;
				}
			}
			set
			{
				string str = "POS";
				switch (value)
				{
					case Polarity.Negative:
						str = "NEG";
						break;
					case Polarity.Positive:
					default:
						str = "POS";
						break;
				}
				string cmd = "";
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    cmd = ":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVeform:TRIG:SOUR:EXT:SLOP " + str;
				else
					cmd = ":SOUR:RAD:ARB:TRIG:EXT:SLOP " + str;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// The reply format depends on the model family. Non-ESG/PSG models report "1" for enabled,
		/// while ESG/PSG models count only "TIME" as enabled. The setter sends ON/OFF on every
		/// model.
		/// </summary>
		[Category(categoryTrig), Position(50), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("External Delay")]
		[DefaultValue(false)]
		public virtual bool ExternalDelayEnabled
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:TRIG:EXT:DEL:STAT?");
				if (!Instrument.IsEsgPsg(this.InstrumentModelNumber))
					return s == "1";
				else
					return s == "TIME";
			}
			set
			{
				this.Send(":SOUR:RAD:ARB:TRIG:EXT:DEL:STAT " + (value ? "ON" : "OFF"));
			}
		}

		/// <summary>
		/// Value passed unscaled. On M9383B the path uses the short WAV keyword under the channel's
		/// SIGNAL node.
		/// </summary>
		[Category(categoryTrig), Position(60), DefaultValue(1e-3), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("External Delay Time")]
		public virtual double ExternalDelayTime
		{
			get
			{
                if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    return this.QueryNumber(":SOUR:SIGNAL" + BasebandChannelAssignment+":WAV:TRIG:SOUR:EXT:DEL?");
				else
					return this.QueryNumber(":SOUR:RAD:ARB:TRIG:EXT:DEL?");
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
                    this.SendNumber(":SOUR:SIGNAL"+BasebandChannelAssignment+":WAV:TRIG:SOUR:EXT:DEL", value);
				else
					this.SendNumber(":SOUR:RAD:ARB:TRIG:EXT:DEL", value);
			}
		}

		/// <summary>
		/// Continuous-trigger behaviour. Replies are accepted in short or long form, and unknown
		/// replies or values fall back to FREE.
		/// </summary>
		[Category(categoryTrig), Position(70), DefaultValue(Continuous.FreeRun), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Continuous")]
		public virtual Continuous Continuous
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:TRIG:TYPE:CONT?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "FREE":
						return Continuous.FreeRun;
					case "TRIG":
					case "TRIGGER":
						return Continuous.TriggerAndRun;
					case "RES":
					case "RESET":
						return Continuous.ResetAndRun;
					default:
						return Continuous.FreeRun;
				}
			}
			set
			{
				string str = "FREE";
				switch (value)
				{
					case Continuous.FreeRun:
						str = "FREE";
						break;
					case Continuous.TriggerAndRun:
						str = "TRIG";
						break;
					case Continuous.ResetAndRun:
						str = "RES";
						break;
					default:
						str = "FREE";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:TRIG:TYPE:CONT " + str;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// Backing field for TriggerPulseGeneration. That property lives only in memory and sends
		/// nothing.
		/// </summary>
		private bool gp;
		[Category(categoryTrig), DefaultValue(true), Position(80), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Trigger Pulse Generation")]
		public virtual bool TriggerPulseGeneration
		{ get => gp; set => gp = value; }

		/// <summary>
		/// ARB retrigger node mapping: ON to BufferedTrigger, OFF to NoRetrigger, and IMM/IMMEDIATE
		/// to RestartOnTrigger. Unknown replies and undefined values use ON.
		/// </summary>
		[Category(categoryTrig), Position(80), DefaultValue(SingleTrigger.BufferedTrigger), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Single")]
		public virtual SingleTrigger SingleTrigger
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:RETR?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "ON":
						return SingleTrigger.BufferedTrigger;
					case "OFF":
						return SingleTrigger.NoRetrigger;
					case "IMMEDIATE": 
					case "IMM":
						return SingleTrigger.RestartOnTrigger;
					default:
						return SingleTrigger.BufferedTrigger;
				}
			}
			set
			{
				string str = "ON";
				switch (value)
				{
					case SingleTrigger.NoRetrigger:
						str = "OFF";
						break;
					case SingleTrigger.RestartOnTrigger:
						str = "IMM";
						break;
					case SingleTrigger.BufferedTrigger:
					default:
						str = "ON";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:RETR " + str;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// The enum is fully qualified so it cannot be confused with this same-named property
		/// inside the class. Replies are accepted in short or long form, and anything unknown reads
		/// as Continuous.
		/// </summary>
		[Category(categoryTrig), Position(90), DefaultValue(Agilent.SS.Framework.SegmentAdvance.Continuous), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("Segment Advance")]
		public virtual SegmentAdvance SegmentAdvance
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:TRIG:TYPE:SADV?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "CONT":
					case "CONTINUOUS":
						return Agilent.SS.Framework.SegmentAdvance.Continuous;
					case "SING":
					case "SINGLE":
						return Agilent.SS.Framework.SegmentAdvance.Single;
					default:
						return Agilent.SS.Framework.SegmentAdvance.Continuous;
				}
			}
			set
			{
				string str = "CONT";
				switch (value)
				{
					case Agilent.SS.Framework.SegmentAdvance.Single:
						str = "SING";
						break;
					case Agilent.SS.Framework.SegmentAdvance.Continuous:
					default:
						str = "CONT";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:TRIG:TYPE:SADV " + str;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// Gate polarity, HIGH or LOW. Unknown replies and values fall back to ActiveHigh.
		/// </summary>
		[Category(categoryTrig), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(100)]
		[DisplayName("Gated")]
		[DefaultValue(Gated.ActiveHigh)]
		public virtual Gated Gated
		{
			get
			{
				string s = Query(":SOUR:RAD:ARB:TRIG:TYPE:GATE?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "HIGH":
						return Gated.ActiveHigh;
					case "LOW":
						return Gated.ActiveLow;
					default:
						return Gated.ActiveHigh;
				}
			}
			set
			{
				string str = "HIGH";
				switch (value)
				{
					case Gated.ActiveLow:
						str = "LOW";
						break;
					case Gated.ActiveHigh:
					default:
						str = "HIGH";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:TRIG:TYPE:GATE " + str;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// If int.Parse fails on the reply, for any reason, the catch keeps the value at 1, so a
		/// garbled reply reads as one repeat. The setter sends the integer as is, with no range
		/// check. Both commands start at :RAD rather than :SOUR.
		/// </summary>
		[Category(categoryTrig), DefaultValue(1), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(110)]
		[DisplayName("Waveform Repeat in Single Trigger")]
		public virtual int WaveformRepeatInSingleTrigger
		{
			get
			{
				string snumber = Query(":RAD:ARB:TRIG:TYPE:SING:REP?");
				int value = 1;
				try
				{
					value = int.Parse(snumber);
				}
				catch
				{
				}
				return value;
			}
			set
			{
				string cmd = ":RAD:ARB:TRIG:TYPE:SING:REP " + value;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// Multi-baseband synchronisation role: OFF, MAST or SLAV. Any other reply or undefined
		/// value maps to Off.
		/// </summary>
		[Category(categoryTrig), DisplayName("Multi BBG Sync"), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(110)]
		[DefaultValue(MultiBbgSync.Off)]
		public virtual MultiBbgSync MultiBbgSync
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:MBSync?");
				switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "OFF":
						return MultiBbgSync.Off;
					case "MAST":
						return MultiBbgSync.Master;
					case "SLAV":
						return MultiBbgSync.Slave;
					default:
						return MultiBbgSync.Off;
				}
			}
			set
			{
				string str = "OFF";
				switch (value)
				{
					case MultiBbgSync.Off:
						str = "OFF";
						break;
					case MultiBbgSync.Master:
						str = "MAST";
						break;
					case MultiBbgSync.Slave:
						str = "SLAV";
						break;
					default:
						str = "OFF";
						break;
				}
				string cmd = ":SOUR:RAD:ARB:MBSync " + str;
				this.Send(cmd);
			}
		}

		/// <summary>
		/// M9383B only. Exactly "NORM" reads as Normal, and every other reply, or any other model,
		/// reads as High. Writes send HIGH for High and NORM for everything else.
		/// </summary>
		[Category(categoryTrig), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(35)]
		[DisplayName("External Termination")]
		[DefaultValue(ExternalTermination.High)]
		public virtual ExternalTermination ExternalTermination
		{
			get
			{
				ExternalTermination ret = ExternalTermination.High;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = (this.Query(":SOUR:SIGNAL" + BasebandChannelAssignment + ":WAVEFORM:TRIGGER:SOURCE:EXT:TERM?") == "NORM") ? ExternalTermination.Normal : ExternalTermination.High;
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.Send(":SOUR:SIGNAL" + this.BasebandChannelAssignment+":WAVEFORM:TRIGGER:SOURCE:EXT:TERM "+((value == ExternalTermination.High) ? "HIGH" : "NORM"));
			}
		}

		/// <summary>
		/// M9383B-only trigger level on the channel's SIGNAL node. Other models read 0 and ignore
		/// writes.
		/// </summary>
		[Category(categoryTrig), DefaultValue(0.5), Position(36), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DisplayName("External Level")]
		public virtual double ExternalLevel
		{
			get
			{
				double ret = 0;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:SIGNAL" + BasebandChannelAssignment+":WAVEFORM:TRIGGER:SOURCE:EXT:LEVEL?");
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:SIGNAL" + BasebandChannelAssignment+":WAVEFORM:TRIGGER:SOURCE:EXT:LEVEL",value);
			}
		}

		/// <summary>
		/// M9383B only. Other models read 0 and ignore writes, even though the declared default is
		/// 1e-3.
		/// </summary>
		[Category(categoryTrig), DefaultValue(1e-3), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(120)]
		[DisplayName("External Hold Off Time")]
		public virtual double ExternalHoldOffTime
		{
			get
			{
				double ret = 0;
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					ret = this.QueryNumber(":SOUR:SIGNAL" + BasebandChannelAssignment+":WAVEFORM:TRIGGER:SOURCE:EXT:HOLDOFF?");
				return ret;
			}
			set
			{
				if (this.InstrumentModelNumber == InstrumentModelNumber.M9383B)
					this.SendNumber(":SOUR:SIGNAL" + BasebandChannelAssignment+":WAVEFORM:TRIGGER:SOURCE:EXT:HOLDOFF",value);
			}
		}
		#endregion

		#region Noise
		/// <summary>
		/// ARB real-time noise switch. Only an exact "1" reply reads as on, and there is no model
		/// check.
		/// </summary>
		[Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), DefaultValue(false), DisplayName("Real-time AWGN"), Position(10)]
		public virtual bool RealtimeAwgnEnabled
		{
			get
			{
				string s = this.Query(":SOUR:RAD:ARB:NOIS?");
				return s == "1";
			}
			set
			{
				this.Send(":SOUR:RAD:ARB:NOIS " + (value ? "ON" : "OFF"));
			}
		}

		/// <summary>
		/// Carrier-to-noise value sent and read unchanged, on every model.
		/// </summary>
		[Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(20), DefaultValue(0.0)]
		[DisplayName("Carrier to Noise Ratio")]
		public virtual double CarrierToNoiseRatio
		{
			get
			{
				double cn = this.QueryNumber(":SOUR:RAD:ARB:NOIS:CN?");
				return cn;
			}
			set
			{
				this.SendNumber(":SOUR:RAD:ARB:NOIS:CN", value);
			}
		}
		/// <summary>
		/// Carrier bandwidth passed through unchanged, with no model check.
		/// </summary>
		[Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(30), DefaultValue(1.0)]
		[DisplayName("Carrier Bandwidth")]
		public virtual double CarrierBandwidth
		{
			get
			{
				double cbw = this.QueryNumber(":SOUR:RAD:ARB:NOIS:CBW?");
				return cbw;
			}
			set
			{
				this.SendNumber(":SOUR:RAD:ARB:NOIS:CBW", value);
			}
		}
		/// <summary>
		/// ESG/PSG models only, and the complement of NoiseBandwidth, which covers the other
		/// models. Elsewhere it reads 1 and ignores writes.
		/// </summary>
		[Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(40), DefaultValue(1.0)]
		[DisplayName("Noise Bandwidth Factor")]
		public virtual double NoiseBandFactor
		{
			get
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					double v = this.QueryNumber(":SOUR:RAD:ARB:NOIS:BFAC?");
					return v;
				}
				else
					return 1;
			}
			set
			{
				if (Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					this.SendNumber(":SOUR:RAD:ARB:NOIS:BFAC", value);
				}
			}
		}
		/// <summary>
		/// Non-ESG/PSG models only, mirroring NoiseBandFactor. ESG/PSG models read 1 and their
		/// writes are dropped.
		/// </summary>
		[Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(50), DefaultValue(1.0)]
		[DisplayName("Noise Bandwidth")]
		public virtual double NoiseBandwidth
		{
			get
			{
				if (!Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					double v = this.QueryNumber(":SOUR:RAD:ARB:NOIS:BAND?");
					return v;
				}
				else
				{
					return 1;
				}
			}
			set
			{
				if (!Instrument.IsEsgPsg(this.InstrumentModelNumber))
				{
					this.SendNumber(":SOUR:RAD:ARB:NOIS:BAND", value);
				}
			}
		}
		#endregion
		#region Aux IO

		/// <summary>
		/// The reply is compared exactly and case-sensitively with short or mixed-case long forms,
		/// and an unknown reply reads as Dedicated. The setter turns the enum into its integer: 0
		/// sends DED and any other value sends MULT.
		/// </summary>
		[Category(categoryAux), DefaultValue(AuxOperatingMode.Multiplexed), DebuggerBrowsable(DebuggerBrowsableState.Never), DisplayName("Operating Mode")]
		[Position(10)]
		public virtual AuxOperatingMode AuxOperatingMode
		{
			get
			{
				AuxOperatingMode ret = AuxOperatingMode.Dedicated;
				string str = this.Query("SOURce:IQ:AUX:OPERating:MODE?");
				if (str.Equals("DED") || str.Equals("DEDicated"))
				{
					ret = AuxOperatingMode.Dedicated;
				}
				else if (str.Equals("MULT") || str.Equals("MULTiplexed"))
				{
					ret = AuxOperatingMode.Multiplexed;
				}
				return ret;
			}
			set
			{
				string val = Convert.ToInt32(value) == 0 ? "DED" : "MULT";
				this.Send("SOURce:IQ:AUX:OPERating:MODE " + val);
			}
		}

		/// <summary>
		/// Same pattern as AuxOperatingMode. FREE/FREErun or USER is matched exactly, an unknown
		/// reply reads as FreeRun, and enum value 0 sends FREE.
		/// </summary>
		[Category(categoryAux), DefaultValue(AuxInputStrobe.FreeRun), DebuggerBrowsable(DebuggerBrowsableState.Never), DisplayName("Input Strobe")]
		[Position(20)]
		public virtual AuxInputStrobe AuxInputStrobe
		{
			get
			{
				AuxInputStrobe ret = AuxInputStrobe.FreeRun;
				string str = this.Query("SOURce:IQ:AUX:INPut:STRobe?");
				if (str.Equals("FREE") || str.Equals("FREErun"))
				{
					ret = AuxInputStrobe.FreeRun;
				}
				else if (str.Equals("USER"))
				{
					ret = AuxInputStrobe.User;
				}
				return ret;
			}
			set
			{
				string val = Convert.ToInt32(value) == 0 ? "FREE" : "USER";
				this.Send("SOURce:IQ:AUX:INPut:STRobe " + val);
			}
		}

		/// <summary>
		/// The setter sends POS for enum value 0 and NEG for any other, while the getter matches
		/// names. The two agree only while Positive is the member numbered 0.
		/// </summary>
		[Category(categoryAux), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), DisplayName("Input Strobe Polarity")]
		[Position(30)]
		public virtual Polarity InputStrobePolarity
		{
			get
			{
				Polarity ret = Polarity.Positive;
				string str = this.Query("SOURce:IQ:AUX:INPut:STRobe:SLOPe?");
				if (str.Equals("POS") || str.Equals("POSitive"))
				{
					ret = Polarity.Positive;
				}
				else if (str.Equals("NEG") || str.Equals("NEGative"))
				{
					ret = Polarity.Negative;
				}
				return ret;
			}
			set
			{
				string val = Convert.ToInt32(value) == 0 ? "POS" : "NEG";
				this.Send("SOURce:IQ:AUX:INPut:STRobe:SLOPe " + val);
			}
		}

		/// <summary>
		/// Same numeric-to-token rule as InputStrobePolarity, applied to the output strobe slope.
		/// </summary>
		[Category(categoryAux), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), DisplayName("Output Strobe Polarity")]
		[Position(40)]
		public virtual Polarity OutputStrobePolarity
		{
			get
			{
				Polarity ret = Polarity.Positive;
				string str = this.Query("SOURce:IQ:AUX:OUTPut:STRobe:SLOPe?");
				if (str.Equals("POS") || str.Equals("POSitive"))
				{
					ret = Polarity.Positive;
				}
				else if (str.Equals("NEG") || str.Equals("NEGative"))
				{
					ret = Polarity.Negative;
				}
				return ret;
			}
			set
			{
				string val = Convert.ToInt32(value) == 0 ? "POS" : "NEG";
				this.Send("SOURce:IQ:AUX:OUTPut:STRobe:SLOPe " + val);
			}
		}

		#endregion

        #region Markerless I/Q Outputs

        /// <summary>
        /// Uses a separate :SOUR:IQ:OUTP trigger tree from the ARB trigger properties. An unknown
        /// reply reads as TriggerAndRun, and an undefined value in the setter keeps the initial
        /// TRIG.
        /// </summary>
        [Category(categoryTrig),Position(10), DefaultValue(Continuous.FreeRun), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Trigger Type")]
        public virtual Continuous IQContinuous
        {
            get
            {
                string s = Query(":SOUR:IQ:OUTP:TRIG:CONT:TYPE?");
                switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "FREE":
                        return Continuous.FreeRun;
                    case "TRIG":
                    case "TRIGGER":
                        return Continuous.TriggerAndRun;
                    case "RES":
                    case "RESET":
                        return Continuous.ResetAndRun;
                    default:
                        return Continuous.TriggerAndRun;
                }
            }
            set
            {
                string str = "TRIG";
                switch (value)
                {
                    case Continuous.FreeRun:
                        str = "FREE";                        
                        break;
                    case Continuous.TriggerAndRun:
                        str = "TRIG";
                        break;
                    case Continuous.ResetAndRun:
                        str = "TRIG";
                        break;                    
                }
                string cmd = ":SOUR:IQ:OUTP:TRIG:CONT:TYPE " + str;
                this.Send(cmd);
            }
        }

        /// <summary>
        /// This tree recognises only BUS, KEY and EXT. Any other member, such as External1 or
        /// Immediate, is sent as EXT and reads back as External.
        /// </summary>
        [Category(categoryTrig), Position(10), DefaultValue(TriggerSource.External), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("Trigger Source")]
        public virtual TriggerSource IQTriggerSource
        {
            get
            {
                string tmp = Query(":SOUR:IQ:OUTP:TRIG:SOUR?");

                switch (tmp.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "BUS":
                        return TriggerSource.Bus;
                    case "KEY":
                        return TriggerSource.TriggerKey;                    
                    case "EXT":
                        return TriggerSource.External;
                    default:
                        return TriggerSource.External;
                }
            }
            set
            {
                string s = "EXT";
                switch (value)
                {
                    case TriggerSource.Bus:
                        s = "BUS";
                        break;
                    case TriggerSource.TriggerKey:
                        s = "KEY";
                        break;
                    case TriggerSource.External:
                    default:
                        s = "EXT";
                        break;
                }

                Send(":SOUR:IQ:OUTP:TRIG:SOUR " + s);                
            }
        }

        /// <summary>
        /// Pattern-trigger input for the I/Q output trigger tree. Unknown replies and values fall
        /// back to input 1.
        /// </summary>
        [Category(categoryTrig), DefaultValue(ExternalSource.PatternTriggerIn1), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(20)]
        [DisplayName("External Source")]
        public virtual ExternalSource IQExternalSource
        {
            get
            {
                string s = Query(":SOUR:IQ:OUTP:TRIG:EXT:SOUR?");
                switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "EPT1":
                    case "EPTRIGGER1":
                        return ExternalSource.PatternTriggerIn1;
                    case "EPT2":
                    case "EPTRIGGER2":
                        return ExternalSource.PatternTriggerIn2;
                    default:
                        return ExternalSource.PatternTriggerIn1;
                }
            }
            set
            {
                string s = "EPT1";
                switch (value)
                {
                    case ExternalSource.PatternTriggerIn2:
                        s = "EPT2";
                        break;
                    case ExternalSource.PatternTriggerIn1:
                    default:
                        s = "EPT1";
                        break;
                }
                string cmd = ":SOUR:IQ:OUTP:TRIG:EXT:SOUR " + s;
                this.Send(cmd);
            }
        }

        /// <summary>
        /// POL node on the I/Q output trigger tree. Unknown replies read as Positive.
        /// </summary>
        [Category(categoryTrig), DefaultValue(Polarity.Positive), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(30)]
        [DisplayName("External Polarity")]
        public virtual Polarity IQExternalPolarity
        {
            get
            {
                string tmp = Query(":SOUR:IQ:OUTP:TRIG:EXT:POL?");                

                switch (tmp.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "POS":
                    case "POSITIVE":
                        return Polarity.Positive;
                    case "NEG":
                    case "NEGATIVE":
                        return Polarity.Negative;
                    default:
                        return Polarity.Positive;
                }
            }
            set
            {
                string str = "POS";
                switch (value)
                {
                    case Polarity.Negative:
                        str = "NEG";
                        break;
                    case Polarity.Positive:
                    default:
                        str = "POS";
                        break;
                }
                string cmd = ":SOUR:IQ:OUTP:TRIG:EXT:POL " + str;

                this.Send(cmd);
            }
        }


        /// <summary>
        /// Delay value passed unchanged on every model.
        /// </summary>
        [Category(categoryTrig), Position(40), DefaultValue(0.0), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DisplayName("External Delay Time")]
        public virtual double IQExternalDelayTime
        {
            get
            {
                return this.QueryNumber(":SOUR:IQ:OUTP:TRIG:EXT:DEL?");
            }
            set
            {
                this.SendNumber(":SOUR:IQ:OUTP:TRIG:EXT:DEL", value);                
            }
        }

        #endregion

        #region Noise - Markerless

        /// <summary>
        /// I/Q output AWGN switch. Only an exact "1" reply reads as on.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), DefaultValue(false), DisplayName("Real-time AWGN"), Position(10)]
        public virtual bool IQRealtimeAwgnEnabled
        {
            get
            {
                string s = this.Query(":SOUR:IQ:OUTP:IMP:AWGN:STAT?");
                return s == "1";
            }
            set
            {
                this.Send(":SOUR:IQ:OUTP:IMP:AWGN:STAT " + (value ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// Selects SNR or EBNO as the noise format. An unknown reply or an undefined value maps to
        /// SNR.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(11), DefaultValue(SNRFormat.SNR), DisplayName("Signal To Noise Ratio Format")]
        public virtual SNRFormat IQSignalToNoiseRatioFormat
        {
            get
            {
                string s = Query(":SOUR:IQ:OUTP:IMP:AWGN:SNRF?");

                switch (s.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "SNR":
                        return SNRFormat.SNR;
                    case "EBNO":
                        return SNRFormat.EBNO;
                    default:
                        return SNRFormat.SNR;
                }
            }
            set
            {
                string str = "SNR";
                switch (value)
                {
                    case SNRFormat.SNR:
                        str = "SNR";
                        break;
                    case SNRFormat.EBNO:
                        str = "EBNO";
                        break;
                    default:
                        str = "SNR";
                        break;
                }
                string cmd = ":SOUR:IQ:OUTP:IMP:AWGN:SNRF " + str;
                this.Send(cmd);
            }
        }

        /// <summary>
        /// Eb/No value on its own AWGN node, passed through unchanged.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(12), DefaultValue(0.0), DisplayName("Eb/No")]
        public virtual double IQEbNo
        {
            get
            {
                double cn = this.QueryNumber(":SOUR:IQ:OUTP:IMP:AWGN:EBNO?");
                return cn;
            }
            set
            {
                this.SendNumber(":SOUR:IQ:OUTP:IMP:AWGN:EBNO", value);
            }
        }

        /// <summary>
        /// Signal-to-noise value on its own node, separate from the Eb/No node, and passed through
        /// unchanged.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(20), DefaultValue(0.0)]
        [DisplayName("Signal to Noise Ratio")]
        public virtual double IQSignalToNoiseRatio
        {
            get
            {
                double cn = this.QueryNumber(":SOUR:IQ:OUTP:IMP:AWGN:SNR?");
                return cn;
            }
            set
            {
                this.SendNumber(":SOUR:IQ:OUTP:IMP:AWGN:SNR", value);
            }
        }

        /// <summary>
        /// Flat noise bandwidth passed through unchanged, with no model check.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(50), DefaultValue(1.0)]
        [DisplayName("Flat Noise Bandwidth")]
        public virtual double IQFlatNoiseBandwidth
        {
            get
            {
                double cn = this.QueryNumber(":SOUR:IQ:OUTP:IMP:AWGN:BAND?");
                return cn;
            }
            set
            {
                this.SendNumber(":SOUR:IQ:OUTP:IMP:AWGN:BAND", value);
            }
        }

        /// <summary>
        /// Enum value 0 stands for automatic integration bandwidth. A reply of "1" gives member 0
        /// and writing member 0 sends ON, the same convention as IQModulationAttenuationMode.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(30), DefaultValue(AutoManual.Auto), DisplayName("Integration Bandwidth")]
        public virtual AutoManual IQIntegrationBandwidthAutoManual
        {
            get
            {
                string s = this.Query(":SOUR:IQ:OUTP:IMP:AWGN:IBW:AUTO?");
                return (AutoManual)(s == "1" ? 0 : 1);
            }
            set
            {
                this.Send(":SOUR:IQ:OUTP:IMP:AWGN:IBW:AUTO " + ((int)value == 0 ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// Manual integration bandwidth value, passed through unchanged. Nothing here checks the
        /// auto setting first.
        /// </summary>
        [Category(categoryNoise), DebuggerBrowsable(DebuggerBrowsableState.Never), Position(40), DefaultValue(1.0)]
        [DisplayName("Integration Bandwidth")]
        public virtual double IQIntegrationBandwidth
        {
            get
            {
                double cn = this.QueryNumber(":SOUR:IQ:OUTP:IMP:AWGN:IBW?");
                return cn;
            }
            set
            {
                this.SendNumber(":SOUR:IQ:OUTP:IMP:AWGN:IBW", value);
            }
        }


        #endregion

        /// <summary>
        /// No model split is made. Only a numeric reply of exactly 1 reads as enabled, and writes
        /// send 1 or 0.
        /// </summary>
        public virtual bool ModulationEnabled
		{
			get
			{
				bool ret = this.QueryNumber(":OUTPut:MODulation[:STATe]?") == 1;
				return ret;
			}
			set
			{
				this.SendNumber(":OUTPut:MODulation[:STATe]", value ? 1 : 0);
			}
		}

		/// <summary>
		/// Chains to the address overload with an empty address. Preset, Local, DoPowerSearchOnce
		/// and ExecuteDCCalibration send nothing while Address is null or empty.
		/// </summary>
		public SignalGenerator() : this(string.Empty)
		{
		}

		/// <summary>
		/// Initial values for the locally held properties. RealtimeApplicationEnabled starts true,
		/// and RelativeAmplitude starts empty.
		/// </summary>
		private bool realtimeApplicationEnabled = true;
		private string relativeAmplitude = string.Empty;
		/// <summary>
		/// Default channel token, so M9383B paths resolve to channel 1, as in
		/// ":SOURce:RF1:FREQuency", until BasebandChannelAssignment is set.
		/// </summary>
		private string basebandChannelAssignment = "1";

        /// <summary>
        /// Each constructor passes its connection argument to ScpiInstrument unchanged and adds no
        /// state of its own.
        /// </summary>
        public SignalGenerator(string address) : base(address)
        {
        }

        public SignalGenerator(HardwareResource resource) : base(resource)
        {
        }

        public SignalGenerator(int gpibBoardNumber, int gpibAddress) : base(gpibBoardNumber, gpibAddress)
        {
        }

        public SignalGenerator(InstrumentIOSession session) : base(session)
        {
        }

        /// <summary>
        /// Resolves the target through QuerySelectedFileName and throws InvalidOperationException
        /// when no waveform is selected, or when the selected name fails the file-existence check.
        /// It then delegates to the named overload.
        /// </summary>
        public virtual void DownloadMarker(byte[] markers)
		{
			if (markers == null)
				throw new ArgumentNullException("markers");
            
              string waveformName = this.QuerySelectedFileName();
              if (string.IsNullOrEmpty(waveformName))
              	throw new InvalidOperationException("Waveform not selected");

			this.DownloadMarker(waveformName, markers);
		}
		public virtual void DownloadMarker(string waveformName, byte[] markers)
		{
			if (markers == null)
				throw new ArgumentNullException("markers");
			if (waveformName == null)
				throw new ArgumentNullException("waveformName");
			if (waveformName.Length == 0)
				throw new ArgumentOutOfRangeException("waveformName", "waveformName cannot be empty");

			// The marker array is fitted to the waveform's point count. With 250 points, 300
			// marker bytes are cut to the first 250, and 100 marker bytes are extended with 150
			// zero bytes, so each point has one marker byte.
			int numberOfPoints = Convert.ToInt32(this.QueryWaveformPoints(waveformName));
			if (numberOfPoints < markers.Length)
				markers = Function.SubArray(markers, 0, numberOfPoints);
			else if (numberOfPoints > markers.Length)
				markers = Function.Combine(markers, new Byte[numberOfPoints - markers.Length]);

			// Builds a quoted MKR1 file name for the waveform. For example, "abc" gives ":MEM:DATA
			// 'MKR1:abc', " followed by the binary block.
			string cmd = ":MEM:DATA '" + string.Format(CultureInfo.InvariantCulture, "MKR1:{0}", waveformName) + "', ";
			this.SendBlock(cmd, markers);
		}

		/// <summary>
		/// Resolves the selected waveform the same way as DownloadMarker(byte[]), then delegates to
		/// the named overload.
		/// </summary>
		public virtual void DownloadMarkerBits(params byte[][] markerBits) 
		{
            if (markerBits == null)
                throw new ArgumentNullException("markerBits");

            string waveformName = this.QuerySelectedFileName();
            if (string.IsNullOrEmpty(waveformName))
                throw new InvalidOperationException("Waveform not selected");

            this.DownloadMarkerBits(waveformName, markerBits);
		}
		
		/// <summary>
		/// Requires a non-empty array with at least one non-null row; all-null rows throw
		/// ArgumentOutOfRangeException. The rows go to Function.GetMarker, and the resulting byte
		/// array goes through DownloadMarker, so it is padded or trimmed to the waveform length
		/// there.
		/// </summary>
		public virtual void DownloadMarkerBits(string waveformName, params byte[][] markerBits) 
		{
			if (markerBits == null)
				throw new ArgumentNullException("markerBits");
			if (markerBits.Length == 0)
				throw new ArgumentOutOfRangeException("markerBits");
			bool bFound = false;
			for (int i = 0; i < markerBits.Length; i++)
			{
				if (markerBits[i] != null)
					bFound = true;
			}
			if (!bFound)
				throw new ArgumentOutOfRangeException("markerBits");
			if (waveformName == null)
				throw new ArgumentNullException("waveformName");
			if (waveformName.Length == 0)
				throw new ArgumentOutOfRangeException("waveformName", "waveformName cannot be empty");

			byte[] markers = Function.GetMarker(markerBits);
			this.DownloadMarker(waveformName, markers);
		}

        /// <summary>
        /// Reads the WFM1 catalog and finds the entry "name,WFM1,&lt;size&gt;" with a
        /// case-insensitive match. The size is divided by four, matching Download's four bytes per
        /// sample, so a catalog size of 1000 returns 250. A missing entry returns -1.
        /// </summary>
        public override long QueryWaveformPoints(string waveformName)
		{
			string ret = this.Query(":MMEMory:CATalog? 'WFM1'");
			if (waveformName.StartsWith("WFM1:", StringComparison.OrdinalIgnoreCase))
			{
				waveformName = waveformName.Substring(5, waveformName.Length - 5);
			}
			// The name is escaped so regex symbols in it are matched literally. The "WFM1:" prefix
			// is removed first because catalog entries list bare names.
			Regex rx = new Regex("\"" + Regex.Escape(waveformName) + @",WFM1,(?<number>\d+)""", RegexOptions.IgnoreCase);
			string value = rx.Match(ret).Groups["number"].Value;
			if (string.IsNullOrEmpty(value))
			{
				return -1;
			}
			long num = Function.ToInt64(value, 0L);
			long result = num >> 2;
			return result;

		}
        /// <summary>
        /// Extracts the name after "WFM1:" or "SWFM1:" from the quoted ARB selection reply, up to
        /// the next quote. An empty reply, no match, or a name for which IsFileExist is false all
        /// yield an empty string.
        /// </summary>
        public override string QuerySelectedFileName()
        {
            string result = string.Empty;

            string value = Query(":SOUR:RAD:ARB:WAV?");
            if (string.IsNullOrEmpty(value))
            	return string.Empty;
            Regex rx = new Regex("\"(S?)WFM1:(?<name>[^\"]+)", RegexOptions.IgnoreCase);            
            Match match = rx.Match(value);
            if (match.Success)
            {
                string name = match.Groups["name"].Value;
                if (IsFileExist(name))
                    result = name;
            }

            return result;
        }
        
        /// <summary>
        /// Throws for a null or empty name. Surrounding quotes are trimmed, and a bare name gets
        /// the WFM1: prefix: "abc" becomes 'WFM1:abc'. Names containing ':', '@', '\' or '/' are
        /// sent unchanged.
        /// </summary>
        public virtual byte[] QueryFileBytes(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException("fileName");
			fileName = fileName.Trim('"');
			if (!fileName.Contains(":") &&
				!fileName.Contains("@") &&
				!fileName.Contains(@"\") &&
				!fileName.Contains(@"/"))
			{
				fileName = @"WFM1:" + fileName;
			}
			string cmd = string.Format(CultureInfo.InvariantCulture, "MEM:DATA? '{0}'", fileName);

			return this.QueryBlock(cmd);
		}
        
		/// <summary>
		/// Convenience overload that also selects the waveform after downloading.
		/// </summary>
		public virtual void Download(string waveformName, Complex[] waveform)
		{
			Download(waveformName, waveform, true);
		}
		
		/// <summary>
		/// Scales every sample by 1/max, using the largest value FindMax reports, so the waveform
		/// fills the full range. It then packs four bytes per sample into the buffer (length
		/// shifted left by two) and passes that to the byte overload.
		/// </summary>
		public virtual void Download(string waveformName, Complex[] waveform, bool selectWaveform)
		{
			if (waveform == null)
				throw new ArgumentNullException("waveform");

            double max = Instrument.FindMax(waveform);
            byte[] array = new byte[waveform.Length << 2];
            Function.ComplexArrayToWaveform(waveform, 0, array, 0, waveform.Length, 1.0 / max);

            Download(waveformName, array, selectWaveform);
		}
		
		public virtual void Download(string waveformName, byte[] array)
		{
			Download(waveformName, array, true);
		}
		
		/// <summary>
		/// The 240-byte minimum is the 60-sample floor at four bytes per sample. Bare names get the
		/// WFM1: prefix. When selectWaveform is set, the RMS of the written bytes is stored in the
		/// file header before the file is selected for playback, which requires the file to exist,
		/// so both steps must follow the block write.
		/// </summary>
		public virtual void Download(string waveformName, byte[] array, bool selectWaveform)
		{
			if (array == null)
				throw new ArgumentNullException("array");
			if (array.Length < 240)
				throw new ArgumentOutOfRangeException("array", "The waveform must have a minimum of 60 samples");
			if (waveformName == null)
				throw new ArgumentNullException("waveformName");
			if (waveformName.Length == 0)
				throw new ArgumentOutOfRangeException("waveformName", "waveformName cannot be empty");
			string name = waveformName;

            if (!waveformName.Contains(":"))
               name = string.Format(CultureInfo.InvariantCulture, @"WFM1:{0}", waveformName);

			string cmd = ":MEM:DATA '" + name + @"',";
			
			this.SendBlock(cmd, array);
			if (selectWaveform)
			{
				double rms = Function.CalculateRms(array, (byte[])null, 0);
				this.Send(":SOURce:RADio:ARB:HEADER:RMS '" + name + "', " + rms.ToString(CultureInfo.InvariantCulture));
				this.Send(":SOURce:RADio:ARB:WAV '" + name + "'");
			}
		}



        /// <summary>
        /// Appends a binary block to an existing waveform file, using the same WFM1: prefix rule as
        /// Download. There is no minimum-length check and no header or selection step.
        /// </summary>
        public virtual void DownloadAppend(string waveformName, byte[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (waveformName == null)
                throw new ArgumentNullException("waveformName");
            if (waveformName.Length == 0)
                throw new ArgumentOutOfRangeException("waveformName", "waveformName cannot be empty");
            string name = waveformName;

            if (!waveformName.Contains(":"))
                name = string.Format(CultureInfo.InvariantCulture, @"WFM1:{0}", waveformName);

            string cmd = ":MEM:DATA:APP '" + name + @"', ";
            SendBlock(cmd, array);
        }
        /// <summary>
        /// Sends a full preset, then blocks on the standard *OPC? query until the instrument
        /// reports the operation complete. Nothing is sent without an address.
        /// </summary>
        public virtual void Preset()
        {
            if (!string.IsNullOrEmpty(this.Address))
            {
                this.Send(":SYSTEM:PRESET");
                this.Query("*OPC?");
            }
        }
       /// <summary>
       /// Sends the go-to-local command when an address is set. It does not wait for completion.
       /// </summary>
       public virtual void Local()
		{
			if (!string.IsNullOrEmpty(this.Address))
			{
			
				this.Send("SYSTEM:COMM:GTL");
			}
		}
		/// <summary>
		/// Triggers a single ALC power search and waits on *OPC? so that later commands run only
		/// after the search ends.
		/// </summary>
		public virtual void DoPowerSearchOnce(){
			if (!string.IsNullOrEmpty(this.Address))
			{
			
				this.Send(":POWer:ALC:SEARch ONCE");
				this.Query("*OPC?");
			}
		}
		/// <summary>
		/// Runs the I/Q DC calibration and waits on *OPC? for it to finish. It ignores
		/// DCCalibrationEnabled.
		/// </summary>
		public virtual void ExecuteDCCalibration()
		{
			if (!string.IsNullOrEmpty(this.Address))
			{
				this.Send(":CAL:IQ:DC");
				this.Query("*OPC?");
			}
		}
	}
}
