using System;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using System.Globalization;


namespace Agilent.SS.Framework
{
    /// <summary>
    /// Abstract class for a setting provider to inherit
    /// </summary>
    public abstract class SettingProviderBase : Element, ISettingProvider
    {
        #region Private and Protected Properties

        /// <summary>
        /// Messagee publisher for Setting provider
        /// </summary>
        public MessagePublisherBase MessagePublisher { get; protected set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        protected SettingProviderBase()
        {
            
        }
        #endregion
        #region Virtual and Public Functions

        /// <summary>
        /// Public entry point; subclasses customize startup through OnStartup.
        /// </summary>
        public void Startup()
        {
            OnStartup();
        }

        protected virtual void OnStartup()
        {
            //Intentionally left blank so that the derived classes can override and implement necessary logic    
        }
        #endregion
        #region Setting Management Properties

        ///<summary> Implements interface ISettingProvider </summary>
        public bool IsDirty { get; set; }
        ///<summary> Implements interface ISettingProvider </summary>
        public string SystemState { get; set; }
        ///<summary> Implements interface ISettingProvider </summary>
        
        public object MessageSink { get; set; }
        #endregion

        #region Setting Management Functions
        /// <summary>
        /// Handle when a setting changed.
        /// </summary>
        /// <param name="context">Method context that contains the name of the property, the value, and the instance ID.</param>
        public void ProcessSettingChange(MethodContext context)
        {

            // Exceptions from subclass handlers are published, not rethrown, so the range checks
            // below still run.
            try
            {
                OnSettingChanged(context);
            }
            catch (Exception exception)
            {
                if (MessagePublisher != null)
                {
                    MessagePublisher.PublishMessage(exception);
                }
            }

            //If the setting is out of range it is clipped
            if (IsOutOfRange(context))
            {
                // Severity 3 with the SCPI out-of-range status. PropertyValue must be non-null for
                // ToString.
                MessagePublisher.PublishMessage(string.Format(CultureInfo.InvariantCulture, "{0} clipped to {1}", 
                                                              context.PropertyName, context.PropertyValue.ToString()), 3,
                                                              ScpiStatusNumber.SETTING_OUT_OF_RANGE.ToString(), (int)ScpiStatusNumber.SETTING_OUT_OF_RANGE);
            }
            else if (IsSettingClipped(context))
            {
                // Informational message, severity 1, code 201.
                MessagePublisher.PublishMessage(string.Format(CultureInfo.InvariantCulture, "{0} clipped to {1}", 
                                                              context.PropertyName, context.PropertyValue.ToString()), 
                                                              1, "Information", 201);
            }
        }

        /// <summary>
        /// Checks to see if the setting is out of range of the valid values for this setting
        /// </summary>
        /// <param name="context">Context that contains the name of the property, the value, and the instance ID.</param>
        /// <returns>Boolean, True if value is out-of-bounds.</returns>
        protected virtual bool IsOutOfRange(MethodContext context)
        {
            return false;
        }
        /// <summary>
        /// Checks to see if the setting is clipped 
        /// </summary>
        /// <param name="context">Method Context that contains the name of the property, the value, and the instance ID.</param>
        /// <returns>Boolean, True if value was clipped.</returns>
        protected virtual bool IsSettingClipped(MethodContext context)
        {
            return false;
        }

        /// <summary>
        /// Setting to handle any arbitrary user logic when a setting has been changed.
        /// </summary>
        /// <param name="context">Method context containing method name, arguements and any other context information.</param>
        protected virtual void OnSettingChanged(MethodContext context)
        {

        }

        /// <summary>
        /// Handle when a setting is about to be changed.
        /// </summary>
        /// <param name="context">Method context that contains the name of the property, the value, and the instance ID.</param>
        public void BeforeSettingChange(MethodContext context)
        {
            // Clears previous messages so those from this change are not mixed with earlier ones.
            if (MessagePublisher != null)
            {
                MessagePublisher.Clear();
            }
           
            // A failing pre-change hook is published and does not stop the change.
            try
            {
                OnPreSettingChanged(context);
            }
            catch (Exception exception)
            {
                if (MessagePublisher != null)
                {
                    MessagePublisher.PublishMessage(exception);
                }
            }
        }

        protected virtual void OnPreSettingChanged(MethodContext context)
        {
//Intentionally left blank so that the derived classes can override and implement necessary logic    
        }
        #endregion
    }
}
