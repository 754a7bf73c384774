// Stand-in for outside code (the host's SCPI engine): the actions a SCPI node runs for a set or a
// query. Written from this library's calls.
using System;
using System.Collections;
using System.Linq;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Called with the parsed numeric suffixes (NumericSuffixDataElement → int; a suffix left
    /// out has no entry) and the session of the request.
    /// </summary>
    public delegate void DictionaryActionCallback(IDictionary data, SessionId session);

    /// <summary>
    /// What runs for a request: a DictionaryActionCallback, or any delegate called with the
    /// values of its elements (a numeric suffix gives its int, SessionIdDataElement the session,
    /// other elements their values).
    /// </summary>
    public abstract class UIAction
    {
        private readonly Delegate callback;
        private readonly DataElement resultElement;
        private readonly IScpiSetting[] elements;

        protected UIAction(Delegate callback, DataElement resultElement, IScpiSetting[] elements)
        {
            this.callback = callback;
            this.resultElement = resultElement;
            this.elements = elements ?? new IScpiSetting[0];
        }

        internal void Invoke(IDictionary data, SessionId session)
        {
            if (callback == null)
                return;
            DictionaryActionCallback dictionaryCallback = callback as DictionaryActionCallback;
            if (dictionaryCallback != null)
            {
                dictionaryCallback(data, session);
                return;
            }
            object[] args = elements.Select(e => ArgumentOf(e, data, session)).ToArray();
            object result;
            try
            {
                result = callback.DynamicInvoke(args);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            if (resultElement != null)
                AccessorHelper.SetValue(resultElement, result);
        }

        private static object ArgumentOf(IScpiSetting setting, IDictionary data, SessionId session)
        {
            if (setting is SessionIdDataElement)
                return session;
            NumericSuffixDataElement suffix = setting as NumericSuffixDataElement;
            if (suffix != null)
                return data[suffix] ?? AccessorHelper.GetValue(suffix.Inner);
            NondecimalDataElement nondecimal = setting as NondecimalDataElement;
            if (nondecimal != null)
            {
                NondecimalValue value = (NondecimalValue)AccessorHelper.GetValue(nondecimal);
                return nondecimal.ElementType == typeof(byte) ? (object)value.ToArray() : value.ToValueType();
            }
            DataElement element = setting as DataElement;
            return element == null ? null : AccessorHelper.GetValue(element);
        }
    }

    public class CommandUIAction : UIAction
    {
        public static readonly CommandUIAction Empty = new CommandUIAction(null);

        public CommandUIAction(DictionaryActionCallback callback)
            : base(callback, null, null)
        {
        }

        public CommandUIAction(Delegate callback, DataElement resultElement, IScpiSetting[] elements)
            : base(callback, resultElement, elements)
        {
        }
    }

    public class QueryUIAction : UIAction
    {
        public static readonly QueryUIAction Empty = new QueryUIAction(null);

        public QueryUIAction(DictionaryActionCallback callback)
            : base(callback, null, null)
        {
        }

        /// <summary>A delegate's return value goes into resultElement (when not null).</summary>
        public QueryUIAction(Delegate callback, DataElement resultElement, IScpiSetting[] elements)
            : base(callback, resultElement, elements)
        {
        }
    }
}
