/*
 * Wraps an Action-like delegate so that one parameter position accepts a different type; each call
 * runs a supplied Func on that argument before calling the original. One-parameter delegates are
 * wrapped directly. For more parameters, CreateAction reads the arity and type arguments from the
 * delegate's assembly-qualified type name and puts the new type into the chosen slot. It then
 * assembles the name of a closed nested Converter type, loads it with Type.GetType and lets that
 * instance build the delegate. Converters are cached in a static dictionary, and the static
 * constructor supplies the header and stopper text used to frame every generated name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Agilent.SS.Framework.Scpi
{
    //Internal class of the pipeline.
    [Obfuscation(Exclude = true)]
    internal class ActionConverter
    {
        /// <summary>
        /// Creates a new Action from a type T1 from an input Action of type T2 through a Func of type T1->T2.
        /// </summary>
        /// <param name="inputAction">
        /// What are the first parameter types of this Action?
        /// </param>
        /// <param name="func">Func from parameter type to action type</param>
        /// <returns>A converted action</returns>
        public static Delegate CreateAction<TOutput, TInput>(
            Delegate inputAction,
            Func<TOutput, TInput> func,
            int parameterIndex)
        {
            if (inputAction == null) throw new ArgumentNullException("inputAction");
            if (func == null) throw new ArgumentNullException("func");

            // A closed delegate name looks like System.Action`2[[System.Int32, mscorlib,
            // ...],[System.String, mscorlib, ...]], mscorlib, ...; both the arity and each
            // argument type are parsed from this text.
            string actionTypes = inputAction.GetType().AssemblyQualifiedName;
            int indexS = actionTypes.IndexOf("`", StringComparison.Ordinal) + 1;

            // Reads the single character after the first backtick and subtracts the code of '0':
            // for Action`2 that is 50 - 48 = 2. Only a one-digit arity is read.
            int parameterCount = Convert.ToInt32(actionTypes[indexS] - 48); 

            // Accepts -parameterCount through parameterCount - 1: for a two-parameter action, -2,
            // -1, 0 and 1 pass and 2 throws.
            if (parameterIndex < -parameterCount || parameterIndex >= parameterCount)
                throw new ArgumentOutOfRangeException("parameterIndex");

            // A negative index counts from the end: with three parameters, -1 becomes 2, so the
            // cache key and the converters below only ever see the non-negative form.
            if (parameterIndex < 0)
                parameterIndex += parameterCount;

            
            // A single parameter needs no generated converter. The input must be exactly
            // Action<TInput>, and the result is an Action<TOutput> that maps its argument through
            // func before calling the input.
            if (parameterCount == 1)
            {
                var inputAction1 = inputAction as Action<TInput>;
                if (inputAction1 == null)
                    throw new ArgumentOutOfRangeException("inputAction");
                return new Action<TOutput>(x => inputAction1(func(x)));
            }

            // 1. Get a string representation of the givin parameter types 
            // and converter type
            string funcTypes = func.GetType().AssemblyQualifiedName;
            // The key joins both delegate type names and the resolved index, so the same pair of
            // delegates used at another position gets its own converter; invariant culture keeps
            // the digits independent of the current culture.
            string inputActionFuncKey = actionTypes + funcTypes + parameterIndex.ToString(
                CultureInfo.InvariantCulture);
            ConverterBase converter = null;

            // 2. find the Converter in the cache 
            dict.TryGetValue(inputActionFuncKey, out converter);
            // On a cache hit, the name parsing and reflection below are skipped.
            if (converter != null)
            {
                return converter.Convert(inputAction, func, parameterIndex);
            }

            // get the actionTypes string out of actionType
            int startIndex = actionTypes.IndexOf("[[", StringComparison.Ordinal);
            int lastIndex = actionTypes.LastIndexOf("]]", StringComparison.Ordinal);
            // Takes the text from the second bracket of "[[" through the first bracket of the last
            // "]]": for [[A],[B]] this gives [A],[B], which the split on "],[" turns into one
            // bracketed entry per parameter, [A] and [B].
            string parameterTypeString = actionTypes.Substring(startIndex + 1, lastIndex - startIndex);

            // 3. the Converter does not exist, create it
            string[] parameterTypes = parameterTypeString.Replace("],[", "]\n[").Split('\n');

            string left = typeof(TOutput).AssemblyQualifiedName;
            string right = typeof(TInput).AssemblyQualifiedName;

            // Strips the brackets to get the assembly-qualified name at the chosen position; it
            // must equal TInput's name exactly, because func's result is fed into that slot.
            string parameterType = parameterTypes[parameterIndex].Trim('[', ']');
            if (right != parameterType)
                throw new ArgumentOutOfRangeException("func", "The type is mismatch. TInput should be a " +
                    parameterType + Environment.NewLine);

            // The slot now holds TOutput, the type the new delegate accepts there.
            parameterTypes[parameterIndex] = '[' + left + ']';

            // Assembles the converter name: header, then the arity, then TInput first, followed by
            // the edited parameter list. Example: Action<int, string> with Func<double, int> at
            // index 0 gives Converter`3[[Int32...],[Double...],[String...]] plus stopper, that is
            // Converter<int, double, string>.
            StringBuilder builder = new StringBuilder();
            builder.Append(header);
            // The converter takes one more type argument than the action: T for the type of the
            // replaced slot, then the parameter types of the returned delegate.
            builder.Append((parameterTypes.Length + 1).ToString(CultureInfo.InvariantCulture));
            builder.Append("[[");
            builder.Append(right);
            builder.Append("],");

            for (int i = 0; i < parameterTypes.Length; i++)
            {
                builder.Append(parameterTypes[i]);

                if (i != parameterTypes.Length - 1)
                    builder.Append(',');
            }

            builder.Append("]");
            builder.Append(stopper);

            string name = builder.ToString();

            // The assembly part in stopper tells Type.GetType where to look. If no type is found,
            // or the instance is not a ConverterBase, nothing is cached and null is returned.
            Type converterType = Type.GetType(name);
            if (converterType != null)
            {
                converter = Activator.CreateInstance(converterType) as ConverterBase;
                if (converter != null)
                {
                    // Only converters that were created successfully are stored, and entries are
                    // never removed.
                    dict.Add(inputActionFuncKey, converter);
                    return converter.Convert(inputAction, func, parameterIndex);
                }
            }

            return null;
        }

        /// <summary>
        /// Lets a converter created by reflection be called without knowing its type arguments;
        /// Convert receives the original delegate, the func and the already resolved non-negative
        /// index.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal abstract class ConverterBase
        {
            public abstract Delegate Convert(Delegate inputAction, Delegate func, int parameterIndex);
        }

        /// <summary>
        /// T is the type the original action takes at the replaced position, and T1 and T2 are the
        /// parameters of the returned action. CreateAction's generated name orders the type
        /// arguments this way.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                Delegate returnValue = null;
                // The index picks which slot is mapped. The 'as' casts give null when the
                // delegates lack the shape for that slot, and any other index returns null.
                if (parameterIndex == 0)
                    returnValue = ConvertA(inputAction as Action<T, T2>, func as Func<T1, T>);
                else if (parameterIndex == 1)
                    returnValue = ConvertB(inputAction as Action<T1, T>, func as Func<T2, T>);

                return returnValue;
            }

            public Action<T1, T2> ConvertA(Action<T, T2> inputAction
                                           , Func<T1, T> func)
            {
                // func runs on every call of the returned action, not once when the action is
                // created.
                return (a, b) => inputAction(func(a), b);
            }

            public Action<T1, T2> ConvertB(Action<T1, T> inputAction
                                           , Func<T2, T> func)
            {
                return (a, b) => inputAction(a, func(b));
            }
        }

        /// <summary>
        /// Three-parameter form of the same scheme, with one Convert method for each position.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2, T3> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                Delegate returnValue = null;
                if (parameterIndex == 0)
                    returnValue = ConvertA(inputAction as Action<T, T2, T3>, func as Func<T1, T>);
                else if (parameterIndex == 1)
                    returnValue = ConvertB(inputAction as Action<T1, T, T3>, func as Func<T2, T>);
                else if (parameterIndex == 2)
                    returnValue = ConvertC(inputAction as Action<T1, T2, T>, func as Func<T3, T>);

                return returnValue;
            }

            public Action<T1, T2, T3> ConvertA(Action<T, T2, T3> inputAction
                                               , Func<T1, T> func)
            {
                return (a, b, c) => inputAction(func(a), b, c);
            }

            public Action<T1, T2, T3> ConvertB(Action<T1, T, T3> inputAction
                                               , Func<T2, T> func)
            {
                return (a, b, c) => inputAction(a, func(b), c);
            }

            public Action<T1, T2, T3> ConvertC(Action<T1, T2, T> inputAction
                                               , Func<T3, T> func)
            {
                return (a, b, c) => inputAction(a, b, func(c));
            }
        }

        /// <summary>
        /// Four-parameter form: indexes 0 to 3 select ConvertA through ConvertD.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2, T3, T4> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                Delegate returnValue = null;
                if (parameterIndex == 0)
                    returnValue = ConvertA(inputAction as Action<T, T2, T3, T4>, func as Func<T1, T>);
                else if (parameterIndex == 1)
                    returnValue = ConvertB(inputAction as Action<T1, T, T3, T4>, func as Func<T2, T>);
                else if (parameterIndex == 2)
                    returnValue = ConvertC(inputAction as Action<T1, T2, T, T4>, func as Func<T3, T>);
                else if (parameterIndex == 3)
                    returnValue = ConvertD(inputAction as Action<T1, T2, T3, T>, func as Func<T4, T>);

                return returnValue;
            }

            public Action<T1, T2, T3, T4> ConvertA(Action<T, T2, T3, T4> inputAction
                                                   , Func<T1, T> func)
            {
                return (a, b, c, d) => inputAction(func(a), b, c, d);
            }

            public Action<T1, T2, T3, T4> ConvertB(Action<T1, T, T3, T4> inputAction
                                                   , Func<T2, T> func)
            {
                return (a, b, c, d) => inputAction(a, func(b), c, d);
            }

            public Action<T1, T2, T3, T4> ConvertC(Action<T1, T2, T, T4> inputAction
                                                   , Func<T3, T> func)
            {
                return (a, b, c, d) => inputAction(a, b, func(c), d);
            }

            public Action<T1, T2, T3, T4> ConvertD(Action<T1, T2, T3, T> inputAction
                                                   , Func<T4, T> func)
            {
                return (a, b, c, d) => inputAction(a, b, c, func(d));
            }
        }

        /// <summary>
        /// For five parameters, only the last position (index 4) is wrapped and any other index
        /// returns null. The input is cast to MyAction with T in its fifth slot and the func to
        /// Func&lt;T5, T&gt;.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2, T3, T4, T5> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                MyAction<T1, T2, T3, T4, T5> returnValue = null;
                var inputAction1 = inputAction as MyAction<T1, T2, T3, T4, T>;
                var func1 = func as Func<T5, T>;

                if (parameterIndex == 4)
                {
                    if (returnValue == null)
                        returnValue = (a, b, c, d, e) => inputAction1(a, b, c, d, func1(e));
                    return returnValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Six-parameter form; only index 5 is handled.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2, T3, T4, T5, T6> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                MyAction<T1, T2, T3, T4, T5, T6> returnValue = null;
                var inputAction1 = inputAction as MyAction<T1, T2, T3, T4, T5, T>;
                var func1 = func as Func<T6, T>;

                if (parameterIndex == 5)
                {
                    if (returnValue == null)
                        returnValue = (a, b, c, d, e, f) => inputAction1(a, b, c, d, e, func1(f));
                    return returnValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Seven-parameter form; only index 6 is handled.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2, T3, T4, T5, T6, T7> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                MyAction<T1, T2, T3, T4, T5, T6, T7> returnValue = null;
                var inputAction1 = inputAction as MyAction<T1, T2, T3, T4, T5, T6, T>;
                var func1 = func as Func<T7, T>;

                if (parameterIndex == 6)
                {
                    if (returnValue == null)
                        returnValue = (a, b, c, d, e, f, g) => inputAction1(a, b, c, d, e, f, func1(g));
                    return returnValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Eight-parameter form; only index 7 is handled.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal class Converter<T, T1, T2, T3, T4, T5, T6, T7, T8> : ConverterBase
        {
            public override Delegate Convert(Delegate inputAction
                                             , Delegate func
                                             , int parameterIndex)
            {
                MyAction<T1, T2, T3, T4, T5, T6, T7, T8> returnValue = null;
                var inputAction1 = inputAction as MyAction<T1, T2, T3, T4, T5, T6, T7, T>;
                var func1 = func as Func<T8, T>;

                if (parameterIndex == 7)
                {
                    if (returnValue == null)
                        returnValue = (a, b, c, d, e, f, g, h) => inputAction1(a, b, c, d, e, f, g, func1(h));
                    return returnValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Shared by all calls. Keys are CreateAction's cache keys, and each converter instance is
        /// reused for every later request with the same types and index.
        /// </summary>
        private static Dictionary<string, ConverterBase> dict = new Dictionary<string, ConverterBase>();
        /// <summary>
        /// The converter's assembly-qualified name up to and including the backtick, before the
        /// arity digit.
        /// </summary>
        private static string header;
        /// <summary>
        /// The text after the closing "]]", which is the assembly part of the name, so Type.GetType
        /// searches the assembly that declares Converter.
        /// </summary>
        private static string stopper;

        // Find the header of the Converter.
        static ActionConverter()
        {
            // A throwaway closed Converter supplies a real name to cut apart, e.g.
            // ...ActionConverter+Converter`3[[System.Int32, ...],...], AssemblyName, ....
            var converter = new Converter<int, int, int>();
            string name = converter.GetType().AssemblyQualifiedName;
            int startIndex = name.IndexOf("[[", StringComparison.Ordinal);
            int lastIndex = name.LastIndexOf("]]", StringComparison.Ordinal);
            // startIndex - 1 drops the one-digit arity, which CreateAction appends itself.
            header = name.Substring(0, startIndex - 1);
            stopper = name.Substring(lastIndex + 2, name.Length - lastIndex - 2);
        }

        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private ActionConverter()
        {
        }
    }
}
