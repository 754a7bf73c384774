using System;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// MessagePublisherBase
    /// </summary>
    public abstract class MessagePublisherBase
    {
        /// <summary>
        /// The session is only assigned from within this assembly.
        /// </summary>
        private object _session;
        /// <summary>
        /// Session
        /// </summary>
        public object Session
        {
            get
            {
                return _session;
            }
            internal set
            {
                _session = value;
            }
        }

        /// <summary>
        /// Publish Message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        /// <param name="errName"></param>
        /// <param name="errNumber"></param>
        public virtual void PublishMessage(string message, int severity, string errName, int errNumber) 
        {
            // The public entry point forwards to a protected hook; the base hook does nothing, so
            // messages are dropped unless a subclass overrides it.
            PublishMessageWithSeverity(message, severity, errName, errNumber);
        }

        /// <summary>
        /// Publish Message With Severity
        /// </summary>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        /// <param name="errName"></param>
        /// <param name="errNumber"></param>
        protected virtual void PublishMessageWithSeverity(string message, int severity, string errName, int errNumber) { }

        /// <summary>
        /// Publish Message
        /// </summary>
        /// <param name="msg"></param>
        public void PublishMessage(Exception msg)
        {
            PublishException(msg);
        }

        /// <summary>
        /// Publish Exception
        /// </summary>
        /// <param name="msg"></param>
        protected virtual void PublishException(Exception msg) { }

        /// <summary>
        /// Is Critical Hardware Error
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public virtual bool IsCriticalHardwareError(Exception exception) { return false; }

        /// <summary>
        /// Publish Critical Hardware Error
        /// </summary>
        /// <param name="exception"></param>
        public virtual void PublishCriticalHardwareError(Exception exception) { }

        /// <summary>
        /// Internal callers report SCPI errors here; the base implementation ignores them.
        /// </summary>
        internal void PublishScpiMessage(int messageNumber, string message)
        {
            PublishScpiError(messageNumber, message);
        }

        /// <summary>
        /// Publish Scpi Error
        /// </summary>
        /// <param name="errNumber"></param>
        /// <param name="message"></param>
        protected virtual void PublishScpiError(int errNumber, string message) { }

        /// <summary>
        /// Clear
        /// </summary>
        public virtual void Clear() { }

        /// <summary>
        /// ClearHistory
        /// </summary>
        public virtual void ClearHistory() { }

    }
}
