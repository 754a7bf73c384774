/*
 * Holds one licensed feature: a list index, an on/off state, the feature code, its description and
 * the license text. Attributes name resource keys for the property descriptions and a converter
 * for State. Feature and Description can only be set through the constructors, and together they
 * decide equality.
 */
using System;
using System.ComponentModel;
using Agilent.Cdf.Api;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Describes a licensed feature of an instrument.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public class LicenseEntry : System.MarshalByRefObject, ICloneable
	{
		#region " Private Declarations "

		private int index;
		/// <summary>
		/// Defaults to true, so entries built without the full constructor start enabled.
		/// </summary>
		private bool state = true;
		private string feature = string.Empty;
		private string description = string.Empty;
		private string instrumentLicense = string.Empty;

		#endregion


		#region " Constructors "

		public LicenseEntry()
		{}


		public LicenseEntry(string feature, string description)
		{
			this.description = description;
			this.feature = feature;
		}


		public LicenseEntry(int index, bool state, string feature, string description, string instrumentLicense)
		{
			this.index = index;
			this.state = state;
			this.description = description;
			this.feature = feature;
			this.instrumentLicense = instrumentLicense;
		}

		#endregion


		#region " Properties "

		[RtfDescription("LicensesIndexDescr")]
		public virtual int Index
		{
			get{return index;}
			set{index = value;}
		}


		[TypeConverter(typeof(BoolOnOffDescConverter))]
		[RtfDescription("LicensesStateDescr")]
		public virtual bool State
		{
			get{return state;}
			set{state = value;}
		}


		[RtfDescription("LicensesFeatureDescr")]
		public virtual string Feature
		{
			get{return feature;}
		}


		[RtfDescription("LicensesDescriptionDescr")]
		public virtual string Description
		{
			get{return description;}
		}


		[RtfDescription("LicensesInstrumentLicenseDescr")]
		public virtual string InstrumentLicense
		{
			get{return instrumentLicense;}
			set{instrumentLicense = value;}
		}

		#endregion


		#region " Methods "

		public object Clone()
		{
			// Copies through the full constructor, so the clone equals the original and keeps its
			// index and state. The string fields are shared references.
			LicenseEntry clone = new LicenseEntry(this.Index, this.State, this.Feature, this.Description, this.InstrumentLicense);

			return clone;
		}


		public override bool Equals(object obj)
		{
			LicenseEntry option = obj as LicenseEntry;
			
			// Entries match on Feature and Description alone, ignoring Index, State and
			// InstrumentLicense. If obj is not a LicenseEntry, or this entry has a null Feature or
			// Description, the base reference equality applies.
			if (option != null && this.Feature != null && this.Description != null)
			{
				return this.Feature.Equals(option.Feature) && this.Description.Equals(option.Description);
			}
			
			return base.Equals (obj);
		}


		public override int GetHashCode()
		{
			// Hashes Feature only, which stays consistent with Equals because equal entries share
			// the same Feature.
			if (this.feature != null)
				return this.feature.GetHashCode ();

			return base.GetHashCode();
		}


		#endregion

	}
}
