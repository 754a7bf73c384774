/*
 * Holds the settings for one waveform: a name, a comment, a length, a fast-download flag, spectrum
 * mirroring and two I/Q impairment values, plus a sequence and a list of carriers. Attributes on
 * each property set its category, order and display name in a property grid, and the SCPI node it
 * maps to. Setters clean their input: the name is filtered and capped at 16 characters, the
 * comment is capped at 32, and the impairments go through Function.Clip. Carriers are edited by
 * index through AddCarrier, DuplicateCarrier and RemoveCarrier. DuplicateCarrier relies on
 * AddCarrier appending at the end.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection.Emit;
using System.Reflection;
using System.ComponentModel;
namespace Agilent.SS.Framework
{
	[ScpiNodeName("WFM")]
    [System.Reflection.Obfuscation(Exclude=true)]
	public class WaveformSetup : Settings
	{
		private const string categoryBasic = "1. Basic";
		private const string categorySpectrum = "2. Spectrum Control";
		private const string categoryImpairments = "3. Impairments in Waveform";

 

		#region Constructors

		public WaveformSetup() { }

		#endregion 

		#region overridable properties settings (define optional settings for different derived class

		private Sequence seq = new Sequence();

		[ScpiNodeName("SEQuence")]
		[System.ComponentModel.Browsable(false)]
		public virtual Sequence Sequence
		{
			get { return this.seq; }
			set { this.seq = value; }
		}

		private Collection<Carrier> carrier = new Collection<Carrier>();

		[System.ComponentModel.Browsable(false)]
		[ScpiNodeName("CARRier")]
		public virtual Collection<Carrier> Carrier
		{
			get { return this.carrier; }
			set { this.carrier = value; }
		}

		private string waveformName = "Untitled";
		private string comment = "";
		private string feature = "";		

		private long waveformLength;
		private bool sequenceEnabled;
		 
		private bool mirrorSpectrum;
		private double quadratureAngleAdjustment;
		private double iqGainBalance;
		

		[Position(10)]
		[System.ComponentModel.Category(WaveformSetup.categoryBasic)]
		[System.ComponentModel.DisplayName("Waveform Name")]
		[RtfDescription("WaveformSetupWaveformNameDescr")]
		[ScpiNodeName("NAME")]
		public virtual string WaveformName
		{
			get { return waveformName; }
			set
			{
				// A null or empty value is ignored, so the previous name stays.
				if (value == null || value.Length == 0) return;
				System.Text.StringBuilder sb = new System.Text.StringBuilder(16);
				string allowedChars = "_$&#+-[].";
				// Keeps only ASCII digits, ASCII letters and the listed punctuation, and silently
				// drops everything else, including spaces. For example, "my wave (1).bin" becomes
				// "mywave1.bin".
				foreach (char c in value) { if ((('0' <= c) && (c <= '9')) || (('A' <= c) && (c <= 'Z')) || (('a' <= c) && (c <= 'z')) || ((allowedChars.IndexOf(c) >= 0))) { sb.Append(c); } }
				// If no character survives, the old name is kept. Otherwise only the first 16 kept
				// characters are stored, so 20 valid characters become their first 16.
				if (sb.Length > 0) waveformName = sb.ToString(0, Math.Min(sb.Length, 16));
			}
		}

		[System.ComponentModel.Category(WaveformSetup.categoryBasic)]
		[Position(20)]
		[System.ComponentModel.DisplayName("Comment")]
		[System.ComponentModel.DefaultValue("")]
		[RtfDescription("WaveformSetupCommentDescr")]
		[ScpiNodeName("COMMent")]
		public virtual string Comment
		{
			get { return comment; }
			set 
			{ 
				// Null is stored as an empty string. Longer text is cut to its first 32
				// characters, so a 40-character comment keeps characters 0 to 31.
				if (value == null)
					comment = string.Empty;
				else if (value.Length > 32)
					comment = value.Substring(0, 32);
				else
					comment = value;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public virtual string Feature
		{
			get { return this.feature; }
			set { this.feature = value;	}
		}

		/// <summary>
		/// The grid shows this property as read-only, but the setter stores any value without
		/// checks.
		/// </summary>
		[Position(30)]
		[System.ComponentModel.Category(WaveformSetup.categoryBasic)]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.DefaultValue(0L)]
		[RtfDescription("WaveformSetupWaveformLengthDescr")]
		[System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		[ScpiNodeName("LENgth")]
		[System.ComponentModel.DisplayName("Waveform Length")]
		public virtual long WaveformLength
		{
			get { return this.waveformLength; }
			set { waveformLength = value; }
		}

		[Position(40)]
		[System.ComponentModel.Category(WaveformSetup.categoryBasic)]
		[System.ComponentModel.DisplayName("Fast Download")]
		[System.ComponentModel.DefaultValue(false)]
		[RtfDescription("WaveformSetupSequenceEnabledDescr")]
		[System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		[ScpiNodeName("SENabled", Enabled = false)]
		public virtual bool SequenceEnabled
		{
			get { return sequenceEnabled; }
			set { sequenceEnabled = value; }
		}

		
 

		#region Spectrum Control
		[Position(50)]
		[System.ComponentModel.Category(WaveformSetup.categorySpectrum)]
		[System.ComponentModel.DisplayName("Mirror Spectrum")]
		[TypeConverter(typeof(BoolOnOffDescConverter))]
		[ScpiNodeName("MIRRor")]
		[System.ComponentModel.DefaultValue(false)]
		[RtfDescription("WaveformSetupMirrorSpectrumDescr")]
		public virtual bool MirrorSpectrum
		{
			get { return mirrorSpectrum; }
			set { mirrorSpectrum = value; }
		}

		#endregion

		#region Impairments in Waveform
		[Position(50)]
		[System.ComponentModel.Category(WaveformSetup.categoryImpairments)]
		[System.ComponentModel.DisplayName("Quadrature Angle Adjustment")]
		[ScpiNodeName]
		[TypeConverter(typeof(DegreeConverter<Digit.D3>))]
		[RtfDescription("WaveformSetupQuadratureAngleAdjustmentDescr")]
		[System.ComponentModel.DefaultValue(0.0)]
		public virtual double QuadratureAngleAdjustment
		{
			get { return quadratureAngleAdjustment; }
			// The value is passed to Function.Clip with bounds -90 and 90 and a step of 0.001. The
			// converter shows the value in degrees.
			set { quadratureAngleAdjustment = Function.Clip(value, -90, 90, 0.001); }
		}

		[TypeConverter(typeof(DBConverter<Digit.D3>))]
		[Position(70)]
		[ScpiNodeName]
		[System.ComponentModel.Category(WaveformSetup.categoryImpairments)]
		[System.ComponentModel.DisplayName("I/Q Gain Balance")]
		[System.ComponentModel.DefaultValue(0.0)]
		[RtfDescription("WaveformSetupI/QGainBalanceDescr")]
		public virtual  double IQGainBalance
		{
			get { return iqGainBalance; }
			// The value is passed to Function.Clip with bounds -10 and 10 and a step of 0.001. The
			// converter shows the value in dB.
			set { iqGainBalance = Function.Clip(value, -10, 10, 0.001); }
		}
		#endregion

 

		#endregion

		#region Methods

		[System.ComponentModel.DisplayName("Add a carrier")]
		public virtual int AddCarrier(Type carrierType)
		{
			if (carrierType == null) throw new ArgumentNullException("carrierType");
			// The "as" cast yields null when the created object is not a Carrier. In that case the
			// list is left unchanged and -1 is returned.
			Carrier newCarrier = ReflectionCache.CreateInstance(carrierType) as Carrier;
			int index = -1;
			if (newCarrier != null)
			{
				this.Carrier.Add(newCarrier);
				// The new carrier is appended, so its index is Count - 1. With two existing
				// carriers, the result is 2.
				index = this.Carrier.Count - 1;
			}
			return index;
		}

		[System.ComponentModel.DisplayName("Duplicate a carrier")]
		public virtual int DuplicateCarrier(int index)
		{
			if (index >= 0 && index < this.Carrier.Count)
			{
				// Appends a new carrier of the source's runtime type at the end of the list.
				// Properties are then copied from the source only if the add succeeded. The
				// original stays at its index.
				int newIndex = AddCarrier(this.Carrier[index].GetType());
				if(newIndex != -1) 
					Function.CopyProperty(this.Carrier[index], this.Carrier[newIndex]);

				return newIndex;
			}

			// An out-of-range index returns -1 and leaves the list unchanged.
			return -1;
		}

		[System.ComponentModel.DisplayName("Remove a carrier")]
		public virtual void RemoveCarrier(int index)
		{
			// An out-of-range index is silently ignored. After a removal, every later carrier's
			// index drops by one.
			if (this.Carrier.Count > 0 && index >= 0 && index < this.Carrier.Count)
			{
				this.Carrier.RemoveAt(index);
			}
		}
		#endregion
	}
}
