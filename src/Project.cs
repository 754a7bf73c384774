using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq;

using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api;
using Agilent.SS.Framework.Scpi;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// The base class of user control code.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude =true)]
    public class Project : ISettingProvider
	{
        #region Private Fields
		/// <summary>
		/// Target holds the live settings; Proxy wraps it through the interceptor so changes can be
		/// observed.
		/// </summary>
		AppSettings target;
		protected Scpi.ScpiReflector scpi;
		private AppInterceptor interceptor;

		string displayName;
		object rootNodeInfo;
		string applicationState;
		object messageSink;
		SessionId sessionId;
		bool isDirty;
		bool arbWaveformReady;

		event EventHandler<MethodContext> valueChanged;
		event EventHandler<MethodContext> guiTreeRefreshRequired;
		event EventHandler<MethodContext> activeControlRefreshRequired;
        #endregion






        #region Public Members
		public AppSettings Target
        {
			get { return target; }
			set { target = value; }
		}
		public AppSettings Proxy
        {
			get 
            {
				// A new proxy is asked for on each access.
				AppSettings p = interceptor.GetProxy(Target) as AppSettings;
				return p;
			}
		}

        public virtual MethodContext DefaultContext
        {
            get { return new MethodContext(target, null, Proxy); }
        }

        public virtual String DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        string systemState = "";
        public string SystemState
        {
            get { return systemState; }
            set { systemState = value; }
        }

        public Object RootNodeInfo
        {
            get { return rootNodeInfo; }
            protected set { rootNodeInfo = value; }
        }

        public string ApplicationState
        {
            get { return applicationState; }
            set { applicationState = value; }
        }

        public object MessageSink
        {
            get { return messageSink; }
            set { messageSink = value; }
        }

		public SessionId SessionId
		{
			get { return sessionId; }
			set { sessionId = value; }
		}

        public bool IsDirty
        {
            get { return isDirty; }
            set { isDirty = value; }
        }

        public bool ArbWaveformReady
        {
            get { return arbWaveformReady; }
            set { arbWaveformReady = value; }
        }

		public event EventHandler<MethodContext> ValueChanged
        {
			add { valueChanged += value; }
			remove { valueChanged -= value; }
		}

		public event EventHandler<MethodContext> GuiTreeRefreshRequired
		{
			add { guiTreeRefreshRequired += value; }
			remove { guiTreeRefreshRequired -= value; }
		}

		public event EventHandler<MethodContext> ActiveControlRefreshRequired
		{
			add { activeControlRefreshRequired += value; }
			remove { activeControlRefreshRequired -= value; }
		}
        #endregion





        #region Build and Initialize
		public Project()
		{
			// The SCPI reflector only exists when an application SCPI engine is present; later
			// SCPI steps skip a null reflector.
			if (InstrumentApplicationBase.ApplicationScpiEngine != null)
			{
				scpi = new ScpiReflector();
				scpi.ScpiBuilder = new ScpiBuilder();
			}

			target = new AppSettings();

			// The interceptor needs this provider and the root target before any Proxy is
			// requested.
			interceptor = new AppInterceptor();
			interceptor.SettingsProvider = this;
			interceptor.RootTarget = Target;
		}

		/// <summary>
		/// Override this method to build the object model for the Gui; it is called whenever the Gui tree is rebuilt.
		/// </summary>
		public virtual object BuildUIDescription()
        {
            return null;
        }

        /// <summary>
        /// Name of the signal format the project produces; subclasses name theirs.
        /// </summary>
        public virtual string Format
        {
            get { return null; }
        }

        /// <summary>
        /// Builds the Gui tree from the UI description.
        /// </summary>
        public virtual NodeInfo BuildGuiTree()
        {
            return BuildUIDescription() as NodeInfo;
        }

        public virtual void Initialize()
		{}
        #endregion







        #region Reset and Configuration
        /// <summary>
        /// Walks the settings tree and records each non-null string or value-type property as a
        /// default; collections are walked item by item.
        /// </summary>
        protected virtual void InspectDefaultValue(object settings, MethodContext context)
		{
			if (settings == null)
				return;

			ICollection en = settings as ICollection;
			if (en!=null)
            {
				foreach (object par in en)
                {
					InspectDefaultValue(par,context);
                }
			}
			else
			{
				Type t = settings.GetType();
				// only class type and not string will be inspected; an instrument is skipped, because its
				// getters query the device and throw while it is not connected
				if (t.IsClass && t!=typeof(string) && !(settings is Instrument))
				{
					// Nested class properties are walked recursively, so a cycle of references
					// would never end.
					PropertyInfo[] properties = ReflectionCache.GetProperties(t);
					foreach (PropertyInfo pi in properties)
					{
						object value = pi.GetValue(settings,null);
						// collect all value-type, string properties
						if (pi.PropertyType == typeof(string) || pi.PropertyType.IsValueType)
						{
							if (value != null)
								 context.SetDefaultValue(settings, pi.Name, value);
						}
						// dive into class type, but not string
						else
						{
							InspectDefaultValue(value,context);
						}
					}
				}
			}
		}

        /// <summary>
        /// Resets the application settings.
        /// </summary>
        /// <param name="numberOfChannels">The number of channels the instrument has; therefore, the number of independent
        /// settings needed.</param>
        public virtual void Reset(int numberOfChannels)
		{
			// Channels are added first, defaults are recorded from them, and only then are the
			// views rebuilt.
			this.DoReset(numberOfChannels);		
			this.InspectDefaultValue(this.Target, this.DefaultContext);
			this.Refresh();
		}

        /// <summary>
        /// Override this method to customize how the application settings get reset in your application code.
        /// </summary>
        /// <param name="numberOfChannels"></param>
		protected virtual void DoReset(int numberOfChannels)
		{
			// Existing channels are discarded first, then one item is added per channel.
			target.Items.Clear();
			for (int i=0; i < numberOfChannels; i++)
			{
				target.AddItem(typeof(Settings));
			}
		}

        /// <summary>
        /// Reset a single channel so that its settings match the application settings.
        /// </summary>
        /// <param name="channelIndex">The 0-based index of the channel to reset.</param>
		public void ResetChannel(int channelIndex)
		{
			// An index out of range is ignored without error.
			if (channelIndex<target.Items.Count && channelIndex>=0)
			{
				DoResetChannel(channelIndex);
				Refresh();
			}
		}

        /// <summary>
        /// Override this method to customize how an individual channel gets reset in your instrument
        /// application code.
        /// </summary>
        /// <param name="channelIndex">The channel to reset.</param>
		protected virtual void DoResetChannel(int channelIndex)
		{
			Function.PresetValue(target.Items[channelIndex]);
		}

        public virtual void Save(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
        }

        public virtual bool Recall(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            // The base only checks arguments and existence; returns true without reading the file.
            if (!File.Exists(fileName)) throw new FileNotFoundException("File not found.");
            return true;
        }

        public virtual void SaveAppSettings(Stream outputStream)
        {
        }

        public virtual bool RecallAppSettings(Stream inputStream)
        {
            // The base restores nothing and always reports failure.
            bool recallOK = false;

            return recallOK;
        }

        /// <summary>
        /// Override this method to check for invalid AppSettings files that are recalled.
        /// </summary>
        /// <param name="recalledAppSettings"></param>
        /// <returns></returns>
        protected virtual bool CheckRecalledAppSettings(AppSettings recalledAppSettings)
        {
            bool bAppSettingsValid = true;

            // With no current channels any recalled settings are accepted; otherwise every
            // recalled channel must be the same type as channel 0.
            if (target.Items.Count > 0)
            {
                Settings currentChannelSettings = target.Items[0];
                // check to see that all the recalled channels have a single settings type that matches our current settings type
                bAppSettingsValid = recalledAppSettings.Items.All(ch => (ch.GetType() == currentChannelSettings.GetType()));
            }
            
            return bAppSettingsValid;
        }
        #endregion







        #region Processing and Event Handling
        /// <summary>
        /// The method of a App210 class is the entrance where all AppSettings changes driving project functionalities.
        /// It has following action pipe lines, from up (high-level) to bottom (low-level).
        /// 
        /// OnBeforeSettingChange (user-defined)
        ///		Starting point. All required validation and pre-setting op should be done here. No side effect.
        ///		
        /// OnValueChanged (user-defined, typically)
        ///     No Processing. This is an "after Setting change" event callback. Suitable to use end-user events.
        ///     Note all App settings pass the start function state down to settings mode reactor. Likewise current.
        ///     settings value up to the app settings. In this state, all settings value can be accessed in consistence.
        ///     
        /// OnBuildingScpiTree
        ///		Build the scpi node. Reflct the settings structure with limits to create the node.
        ///		
        /// OnBuildingGuiTree (user-defined)
        ///		Build UI Tree (Agilent Agilent.SS.DisplayTheme.IDisplayTheme). The node is for a data presentation model between
        ///		App210 and View210.
        ///		
        /// OnUpdatingActiveControl
        ///     Update the active control on the screen now.
        /// 
        /// </summary>
        public void ProcessSettingChange(MethodContext context)
        {
            // The flags come from the interceptor (Default for a set, RefreshUI for Add*/Duplicate*,
            // the trees for Remove*).
            // DoCouplings runs before ValueChanged so handlers see coupled values.
            if ((context.ActionFlags & ActionFlags.DoCouplings) == ActionFlags.DoCouplings)
                DoCouplings(context);

			OnValueChanged(context);
			
			if ((context.ActionFlags & ActionFlags.BuildScpiTree) == ActionFlags.BuildScpiTree)
				OnBuildingScpiTree(context);

			if ((context.ActionFlags & ActionFlags.BuildGuiTree) == ActionFlags.BuildGuiTree)
				OnBuildingGuiTree(context);

			if ((context.ActionFlags & ActionFlags.UpdateActiveControl) == ActionFlags.UpdateActiveControl)
				OnUpdatingActiveControl(context);
		}

        /// <summary>
        /// Override this method to specify all functionality you want to happen when a message is recieved from the
        /// Unity framework that the AppSettings tree has changed and needs to be refreshed. Among other things, your
        /// implementation should call the static DoCouplings methods, any other AppSettings-related functionality you
        /// want to happen when the AppSettings change, and call the Refresh method that will take your new AppSettings
        /// and update the instrument's user interface and SCPI interface.
        /// </summary>
        /// <param name="context"></param>
		protected virtual void DoCouplings(MethodContext context)
		{}

        /// <summary>
        /// Raises the ValueChanged event. Override this method if you want to add additional functionality that
        /// happens when the ValueChanged event is raised.
        /// </summary>
        /// <param name="context"></param>
		public virtual void OnValueChanged(MethodContext context)
        {
            if (valueChanged != null)
				valueChanged(this, context);
        }

		/// <summary>
		/// Private method asking Scpi tree to be rebuilt based on App210 low-order details.
		/// Users in general need not know.
		/// </summary>
		/// <param name="context">action pipe line context</param>
		public void OnBuildingScpiTree(MethodContext context)
		{
			if (scpi != null)
			{
				scpi.BuildScpiTree(Proxy, DisplayName);
			}
		}


        /// <summary>
        /// Private method asking Gui RootNodeInfo to be rebuilt based on App210 low-order details.
        /// Inherited classes can process the node for converting, filtering and insert more nodes.
        /// Users in general need not know.
        /// </summary>
        /// <param name="context">action pipe line context</param>
		public void OnBuildingGuiTree(MethodContext context)
		{
			// The UI description is rebuilt before handlers are told, then the interceptor is
			// cleared for the next change.
			rootNodeInfo = BuildUIDescription();
			if (guiTreeRefreshRequired != null)
				guiTreeRefreshRequired(this, context);

			interceptor.Clear();
		}

        /// <summary>
        /// Private method to update the active control on the screen now.
        /// Users in general need not know.
        /// </summary>
        /// <param name="context">action pipe line context</param>
		public void OnUpdatingActiveControl(MethodContext context)
		{
			if (activeControlRefreshRequired != null)
				activeControlRefreshRequired(this, context);
		}

        /// <summary>
        /// Refreshes all of the information contained in the AppSettings; call this to reflect a setting change in all
        /// the appropriate places.
        /// </summary>
		public virtual void Refresh()
		{
			// Unlike ProcessSettingChange, runs every step without checking flags and does not
			// raise ValueChanged.
			MethodContext context = DefaultContext;
			DoCouplings(context);
			OnBuildingScpiTree(context);
			OnBuildingGuiTree(context);
			OnUpdatingActiveControl(context);
		}

        /// <summary>
        /// Call this method to validate a new value before committing it.
        /// </summary>
        public void BeforeSettingChange(MethodContext context)
		{}
        #endregion
	}
}
