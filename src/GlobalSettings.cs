/*
 * Keeps one process-wide store of named settings and services, reached through the lazily created
 * Instance. The string indexer and the service methods all forward to a single Element built in
 * the private constructor. The static Parse overloads and GetText read through the indexer and
 * turn a missing or mismatched value into the caller's default. The static properties are fixed
 * keys built on those helpers.
 */
namespace Agilent.SS.Framework {
    using System;

    public sealed class GlobalSettings : Singleton<GlobalSettings>, IServiceProvider {
        private Element element;

        // prevent instantiation by using a private constructor
        private GlobalSettings() {
            // Element must exist before any indexer or service call, so it is built here when
            // Singleton<GlobalSettings>.Instance first invokes this private constructor by
            // reflection.
            element = new Element();
        }

        #region IServiceProvider Members

        public object GetService(Type serviceType) {
            return element.GetService(serviceType);
        }

        public void AddService(Type serviceType, object service) {
            this.element.AddService(serviceType, service);
        }

        #endregion

        public object this[string key] {
            get {
                object service = element.GetService(key);
                return service;
            }

            set {
                Instance.element.AddService(key, value);
            }
        }

        /// <summary>
        /// A stored bool is returned as is. A string yields true only when it equals "true"
        /// ignoring case, so "yes" or "1" give false rather than failedValue. A null, an empty
        /// string or any other type, such as an int, gives failedValue.
        /// </summary>
        public static bool Parse(string key, bool failedValue) {
            object value = GlobalSettings.Instance[key];
            if (value == null) {
                return failedValue;
            }

            if (value is bool) {
                return (bool)value;
            }

            string settings = value as string;
            if (String.IsNullOrEmpty(settings)) {
                return failedValue;
            }

            return settings.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only a boxed int is returned directly. A long or double stored under the key is not a
        /// string, so it yields failedValue. A non-empty string is handed to Function.ToInt32 with
        /// the same default.
        /// </summary>
        public static int Parse(string key, int failedValue) {
            object value = GlobalSettings.Instance[key];
            if (value == null) {
                return failedValue;
            }

            if (value is int) {
                return (int)value;
            }

            string setting = value as string;
            if (String.IsNullOrEmpty(setting)) {
                return failedValue;
            }

            return Function.ToInt32(setting, failedValue);
        }

        public static double Parse(string key, double failedValue) {
            object value = GlobalSettings.Instance[key];
            if (value == null) {
                return failedValue;
            }

            // A boxed int does not match double here, so a key set to the int 5 returns
            // failedValue rather than 5.0.
            if (value is double) {
                return (double)value;
            }

            string setting = value as string;
            if (String.IsNullOrEmpty(setting)) {
                return failedValue;
            }

            return Function.ToDouble(setting, failedValue);
        }

        /// <summary>
        /// Any non-string value, including a bool written by one of the properties below, comes
        /// back as an empty string instead of null.
        /// </summary>
        public static string GetText(string key) {
            string text = GlobalSettings.Instance[key] as string;
            return text ?? String.Empty;
        }

        // Hints
        public static bool HintsEnabled {
            get {
                return Parse("HintsEnabled", false);
            }

            set {
                // Stored as a boxed bool, so the getter's Parse takes the direct bool path and
                // never compares strings.
                Instance["HintsEnabled"] = value;
            }
        }

        public static bool GraphEnabled {
            get {
                return Parse("GraphEnabled", false);
            }

            set {
                Instance["GraphEnabled"] = value;
            }
        }

        public static bool UseLargeFonts {
            get {
                return Parse("UseLargeFonts", false);
            }

            set {
                Instance["UseLargeFonts"] = value;
            }
        }

        public static string InstrumentList {
            get {
                return GetText("InstrumentList");
            }

            set {
                Instance["InstrumentList"] = value;
            }
        }
    }
}
