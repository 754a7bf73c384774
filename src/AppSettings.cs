using System;
using System.Collections.ObjectModel;
using System.Reflection;
namespace Agilent.SS.Framework
{
	/// <summary>
	/// Represents a collection class of Settings.<br/>
	/// It is used as an application settings containner for different applications.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class AppSettings : MarshalByRefObject
	{
		/// <summary>
		/// Holds the application's settings items; AddItem and RemoveItem change it by position.
		/// </summary>
		private System.Collections.ObjectModel.Collection<Agilent.SS.Framework.Settings> items;
		private readonly int id;

		/// <summary>
		/// Gets the collection of the generic Settings.
		/// </summary>
		[SettingId("Channels", "Items")]
		[ScpiNodeName(SuffixRelocation = "[:SOURce]:RADio")]
		public virtual System.Collections.ObjectModel.Collection<Agilent.SS.Framework.Settings> Items
		{
			get
			{
				return items;
			}

			set
			{
				items = value;
            }
        }

		/// <summary>
		/// Gets a value whether the state of the current application settings is AboutToPlay.
		/// </summary>
		public virtual bool IsAboutToPlay
		{
			get
			{
				return this.AppState == AppStateEnum.AboutToPlay;
			}
		}

		/// <summary>
		/// Gets a value whether the state of the current application settings is IsPlaying.
		/// </summary>
		public virtual bool IsPlaying
		{
			get
			{
				return this.AppState == AppStateEnum.IsPlaying;
			}
		}

		private bool isArb;

		/// <summary>
		/// Gets or sets whether the Agb.Settings instance is created by the Arb host library or not.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual bool IsArb
		{
			get
			{
				return this.isArb;
			}

			set
			{
				this.isArb = value;
			}
		}

		private bool isEmbedded;

		/// <summary>
		/// Gets or sets whether the Agb.Settings instance is created by the Embedded Security Framework library or not.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual bool IsEmbedded
		{
			get
			{
				return this.isEmbedded;
			}

			set
			{
				this.isEmbedded = value;
			}
		}

		/// <summary>
		/// Pass a block of data to a proxy.
		/// </summary>
		/// <param name="data">data block.</param>
		[DynamicProxy.PostCall]
		[ScpiNodeName("RUI:BLOCk", Option = ScpiNameOption.CustomerInvisible)]
		public virtual void UpdateBlock(byte[] data)
		{
		}

		/// <summary>
		/// Gets a block of data from a proxy.
		/// </summary>
		/// <returns>A block of byte array.</returns>
		[DynamicProxy.PostCall]
		[ScpiNodeName("RUI:BLOCk", Option = ScpiNameOption.CustomerInvisible)]
		public virtual byte[] UpdateBlock()
		{
			return new byte[0];
		}

		private string systemState;

		/// <summary>
		/// Gets or sets SCPI system state.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.Xml.Serialization.XmlIgnore]
		[ScpiNodeName("RUI:STATe", Option = ScpiNameOption.CustomerInvisible)]
		public virtual string SystemState
		{
			get
			{
				return this.systemState;
			}
			set
			{
				this.systemState = value;
			}
		}

		private AppStateEnum appState;

		/// <summary>
		/// Gets or sets the state of the application. The value should be one of the values defined in AppStateEnum.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public virtual AppStateEnum AppState
		{
			get
			{
				return this.appState;
			}

			set
			{
				this.appState = value;
			}
		}

        /// <summary>
        /// Initializes a new instance of AppSettings class.
        /// </summary>
        public AppSettings()
		{
			this.items = new Collection<Settings>();
            
			// Each instance takes the next value of the shared Settings counter, giving ids that
			// differ per instance; the counter is not incremented atomically.
			this.id = Settings.s_id = Settings.s_id + 1;
			// New instances start in the Init state, embedded and not Arb.
			this.AppState = AppStateEnum.Init;
			this.IsEmbedded = true;
			this.IsArb = false;
		}

		/// <summary>
		/// Adds a new instance of a Settings derived class to Items.
		/// </summary>
		/// <param name="settingsType">A derived Settings class with a Item property customized.</param>
		/// <returns>An index indicates the position where the new Setting object is added to.</returns>
		public virtual int AddItem(System.Type settingsType)
		{
			// If the created object is not a Settings, null is still added to the list; the
			// returned index is that of the new last entry.
			Agilent.SS.Framework.Settings n = Framework.ReflectionCache.CreateInstance(settingsType) as Agilent.SS.Framework.Settings;
			Items.Add(n);
			return Items.Count - 1;
		}

		/// <summary>
		/// Removes the collection of a Setting from an index.
		/// </summary>
		/// <param name="index">An index indicates the position where the Settings object will be removed from.</param>
		public virtual void RemoveItem(int index)
		{
			// An index out of range is ignored without raising an error.
			if ((index >= 0) && (index < Items.Count))
				Items.RemoveAt(index);
		}

		/// <summary>
		/// Gets a hash code assiciated with the instance.
		/// </summary>
		/// <returns>the hash code.</returns>
		public override int GetHashCode()
		{
			// The hash uses the instance id, consistent with reference equality in Equals.
			return id;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">
		/// The object to compare with the current object.
		/// </param>
		/// <returns>
		/// True if the specified object is equal to the current object; otherwise, false.
		/// </returns> 
		public override bool Equals(object obj)
		{ 
			// Two instances are equal only if they are the same object, whatever their contents.
			return object.ReferenceEquals(this,obj);
		}
    }
}
