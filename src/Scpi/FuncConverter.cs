/*
 * Turns a Func into an Action with the same inputs that passes the Func's result to a supplied
 * Action<TFuncResult>. A parameterless Func is wrapped directly. Otherwise CreateAction copies the
 * Func's type arguments from its assembly-qualified name into the name of the matching nested
 * Converter, loads it by reflection, caches the instance and lets it build the delegate. The
 * static constructor sets header and stopper once, and these frame every generated name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Agilent.SS.Framework.Scpi
{
    // Internal class of the pipeline.
    [Obfuscation(Exclude = true)]
    internal class FuncConverter
    {
        /// <summary>
        /// This function has the same meaning as ActionConverter, but it 
        /// is used only internally. 
        /// </summary>
        /// <typeparam name="TFuncResult">The return type of Func objects</typeparam>
        public static Delegate CreateAction<TFuncResult>(Delegate inputFunc, Action<TFuncResult> action)
        {
            if (inputFunc == null) throw new ArgumentNullException("inputFunc");
            if (action == null) throw new ArgumentNullException("action");

            string inputFuncAssemblyQualifiedName = inputFunc.GetType().AssemblyQualifiedName;

            // Only System.Func delegates are accepted; the digit after the backtick is the type
            // argument count, including the result type.
            if (!inputFuncAssemblyQualifiedName.StartsWith("System.Func`",
                StringComparison.Ordinal))
                throw new ArgumentOutOfRangeException("inputFunc");

            int startIndex = "System.Func`".Length; // skip System.Func`

            // One character minus the code of '0': Func`3 gives 3, meaning two inputs and a
            // result.
            int parameterCount = Convert.ToInt32(inputFuncAssemblyQualifiedName[startIndex] - 48);

            // Func`1 has no inputs, so the result is a plain Action that calls inputFunc and
            // passes its value to action; inputFunc must be exactly Func<TFuncResult>.
            if (parameterCount == 1)
            {
                var inputAction1 = inputFunc as Func<TFuncResult>;
                if (inputAction1 == null)
                    throw new ArgumentOutOfRangeException("inputFunc");

                return new Action(() => action(inputAction1()));
            }

            // 1. Get a string representation of the givin parameter types 
            // and converter type
            string actionTypes = action.GetType().AssemblyQualifiedName;
            // The key joins both delegate type names; there is no index because the Action always
            // receives the result.
            string inputActionFuncKey = inputFuncAssemblyQualifiedName + actionTypes;
            FuncConverterBase converter = null;

            // 2. find the Converter in the cache 
            dict.TryGetValue(inputActionFuncKey, out converter);
            if (converter != null)
            {
                return converter.Convert(inputFunc, action);
            }

            // get the actionTypes string out of actionType
            int startIndex2 = inputFuncAssemblyQualifiedName.IndexOf("[[", StringComparison.Ordinal);
            int lastIndex = inputFuncAssemblyQualifiedName.LastIndexOf("]]", StringComparison.Ordinal);
            // From [[A],[B],[R]] this keeps [A],[B],[R]: the Func's type arguments, result last,
            // reused unchanged.
            string parameterTypes = inputFuncAssemblyQualifiedName.Substring(startIndex2 + 1, lastIndex - startIndex2);

            // 3. the Converter does not exist, create it

            StringBuilder builder = new StringBuilder();
            // The converter reuses the Func's own arity and type arguments: Func<int, string>
            // gives Converter`2[[System.Int32,...],[System.String,...]] plus stopper, that is
            // Converter<int, string>, whose Convert returns an Action<int>.
            builder.Append(header);
            builder.Append(parameterCount.ToString(CultureInfo.InvariantCulture));
            builder.Append("[");
            builder.Append(parameterTypes);
            builder.Append("]");
            builder.Append(stopper);

            string name = builder.ToString();

            // Converters are declared here for one to four inputs. If Type.GetType finds no type
            // for the name, or the instance is not a FuncConverterBase, nothing is cached and null
            // is returned.
            Type converterType = Type.GetType(name);
            if (converterType != null)
            {
                converter = Activator.CreateInstance(converterType) as FuncConverterBase;
                if (converter != null)
                {
                    dict.Add(inputActionFuncKey, converter);
                    return converter.Convert(inputFunc, action);
                }
            }

            return null;
        }

        [Obfuscation(Exclude = true)]
        internal class FuncConverterBase
        {
            /// <summary>
            /// The base returns null; the generic subclasses override it.
            /// </summary>
            public virtual Delegate Convert(Delegate inputDelegate, Delegate action)
            {
                return null;
            }
        }

        [Obfuscation(Exclude = true)]
        internal class Converter<T, TResult> : FuncConverterBase
        {
            /// <summary>
            /// Each call of the returned Action runs inputFunc first and passes its result to
            /// postAction; the casts give null if the delegates do not have exactly these types.
            /// </summary>
            public override Delegate Convert(Delegate inputDelegate, Delegate action)
            {
                var inputFunc = inputDelegate as Func<T, TResult>;
                var postAction = action as Action<TResult>;
                Action<T> newInputAction = (a) => postAction(inputFunc(a));
                return newInputAction;
            }
        }

        [Obfuscation(Exclude = true)]
        internal class Converter<T1, T2, TResult> : FuncConverterBase
        {
            /// <summary>
            /// Same as the one-input converter, with two inputs passed through in order.
            /// </summary>
            public override Delegate Convert(Delegate inputDelegate, Delegate action)
            {
                var inputFunc = inputDelegate as Func<T1, T2, TResult>;
                var postAction = action as Action<TResult>;
                Action<T1, T2> newInputAction = (a, b) => postAction(inputFunc(a, b));
                return newInputAction;
            }
        }

        [Obfuscation(Exclude = true)]
        internal class Converter<T1, T2, T3, TResult> : FuncConverterBase
        {
            /// <summary>
            /// Three-input form of the same wrapping.
            /// </summary>
            public override Delegate Convert(Delegate inputDelegate, Delegate action)
            {
                var inputFunc = inputDelegate as Func<T1, T2, T3, TResult>;
                var postAction = action as Action<TResult>;
                Action<T1, T2, T3> newInputAction = (a, b, c) => postAction(inputFunc(a, b, c));
                return newInputAction;
            }
        }

        [Obfuscation(Exclude = true)]
        internal class Converter<T1, T2, T3, T4, TResult> : FuncConverterBase
        {
            /// <summary>
            /// Four-input form, the widest Func handled here.
            /// </summary>
            public override Delegate Convert(Delegate inputDelegate, Delegate action)
            {
                var inputFunc = inputDelegate as Func<T1, T2, T3, T4, TResult>;
                var postAction = action as Action<TResult>;
                Action<T1, T2, T3, T4> newInputAction = (a, b, c, d) => postAction(inputFunc(a, b, c, d));
                return newInputAction;
            }
        }

        /// <summary>
        /// Converter instances keyed by the Func and Action type names, shared by all calls and
        /// never removed.
        /// </summary>
        private static Dictionary<string, FuncConverterBase> dict = new Dictionary<string, FuncConverterBase>();
        private static string header;
        private static string stopper;

        // Find the header of the Converter.
        static FuncConverter()
        {
            // Converter<int, int, int> resolves to the two-input class. From its name, header
            // keeps everything up to and including the backtick, and stopper keeps the assembly
            // part after "]]".
            var converter = new Converter<int, int, int>();
            string name = converter.GetType().AssemblyQualifiedName;
            int startIndex = name.IndexOf("[[", StringComparison.Ordinal);
            int lastIndex = name.LastIndexOf("]]", StringComparison.Ordinal);
            header = name.Substring(0, startIndex - 1);
            stopper = name.Substring(lastIndex + 2, name.Length - lastIndex - 2);
        }
    }
}
