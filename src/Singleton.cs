/*
 * Gives each class T one lazily created, process-wide instance. It is built on the first read of
 * Instance by reflecting on T's non-public parameterless constructor.
 */
namespace Agilent.SS.Framework {
    using System;
    using System.Globalization;
    using System.Reflection;
    
    public class Singleton<T> where T : class {
        private static T instance = default(T);
        private static readonly object lockHelper = new object();

        public static T Instance {
            get {
                ConstructorInfo constructorInfo;
                // The unlocked check keeps later reads lock-free. The second check inside the lock
                // stops two threads that both saw null from each creating an instance.
                if (Singleton<T>.instance == null) {
                    lock (Singleton<T>.lockHelper) {
                        // thread safe singleton initialize
                        if (Singleton<T>.instance == null) {
                            constructorInfo = null;
                            try {
                                // Looks only at non-public instance constructors with no
                                // parameters, so a type with only a public constructor is not
                                // found.
                                constructorInfo = typeof(T).GetConstructor(
                                    BindingFlags.NonPublic | BindingFlags.Instance,
                                    null,
                                    new Type[0],
                                    null);
                            }
                            catch (Exception innerException) {
                                throw new NotSupportedException("Failed to get constructor", innerException);
                            }

                            // IsAssembly rejects an internal constructor, leaving private and
                            // protected ones. A missing match throws NotSupportedException on
                            // every read of Instance.
                            if (constructorInfo == null || constructorInfo.IsAssembly) { 
                                throw new NotSupportedException(
                                    String.Format(CultureInfo.InvariantCulture, 
                                    "A private or protected constructor is missing for '{0}'.",
                                    typeof(T).Name));
                            }

                            // If T's constructor throws, reflection wraps the exception in
                            // TargetInvocationException. The instance stays null, so the next read
                            // tries again.
                            Singleton<T>.instance = (T)constructorInfo.Invoke(null);
                        }
                    }
                }
                return Singleton<T>.instance;
            }
        }

        /// <summary>
        /// Protected so derived types can chain to it. Instance invokes the derived type's own
        /// non-public constructor, not this one.
        /// </summary>
        protected Singleton() { }
    }
}
