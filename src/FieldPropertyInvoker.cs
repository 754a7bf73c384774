/*
 * Typed PropertyInvoker that reads and writes one named property or field of T through delegates
 * built once in the constructor. DynamicAccessor builds those delegates. It prefers the property's
 * accessor, non-public ones included, and otherwise emits a small dynamic method that loads or
 * stores the field directly. The invoker supports get, set, copying a member between objects,
 * string display and reporting a non-default value, but not parsing text.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Agilent.SS.Framework
{
    public class FieldPropertyInvoker<T, TMember> : PropertyInvoker
    {
        private Func<T, TMember> getDelegate;

        private Action<T, TMember> setDelegate;

        public TMember DefaultValue { get; set; }

        public FieldPropertyInvoker(string memberName)
        {
            // When no matching accessor or field is found, the delegate is null and any later call
            // through it throws.
            getDelegate = DynamicAccessor.CreateGetDelegate<T, TMember>(memberName);

            setDelegate = DynamicAccessor.CreateSetDelegate<T, TMember>(memberName);
        }

        public override void SetValue(object target, object value)
        {
            // A target that is not a T, or a value that is not a TMember, throws
            // InvalidCastException; null is accepted only for a reference or nullable TMember.
            setDelegate((T)target, (TMember)value);
        }

        public override object GetValue(object target)
        {
            return getDelegate((T)target);
        }

        public override void GetAndSet(object source, object target)
        {
            // Copies the member straight from source to target through the typed delegates.
            setDelegate((T)target, getDelegate((T)source));
        }

        public override void Initialize(object defaultValue)
        {
            DefaultValue = (TMember)defaultValue;
        }

        public override string ValueToString(object target)
        {
            // Throws when the member's value is null.
            return getDelegate((T)target).ToString();
        }

        public override void StringToValue(object target, string text)
        {
            throw new NotSupportedException();
        }

        public override string NonDefault(object target)
        {
            TMember actual = getDelegate((T)target);
            // Returns null when the value equals DefaultValue under the default equality comparer,
            // and otherwise its ToString, which is also null for a null value.
            return System.Collections.Generic.EqualityComparer<TMember>.Default.Equals(actual, DefaultValue) ? null : actual?.ToString();
        }
    }

    public sealed class DynamicAccessor
    {
        private DynamicAccessor()
        {
        }

        public static Func<T, TMember> CreateGetDelegate<T, TMember>(string memberName)
        {
            var type = typeof(T);

            // first, try finding a property getter
            var propertyInfo = type.GetProperty(memberName,
                                                BindingFlags.Instance |
                                                BindingFlags.Public |
                                                BindingFlags.NonPublic);

            if (propertyInfo != null)
            {
                var getter = propertyInfo.GetGetMethod(true);
                if (getter != null)
                    return (Func<T, TMember>)Delegate.CreateDelegate(typeof(Func<T, TMember>), getter);
            }

            // next, try to find a field
            var fieldInfo = type.GetField(memberName,
                                          BindingFlags.Instance |
                                          BindingFlags.Public |
                                          BindingFlags.NonPublic);

            if (fieldInfo != null)
            {
                // The method is attached to T's module and skips visibility checks so it can read
                // private fields; the IL loads the argument, reads the field and returns it.
                var method = new DynamicMethod("GetPropertyorField_" + memberName, typeof(TMember), new Type[] { type }, type.Module, true);
                var iLGenerator = method.GetILGenerator();
                iLGenerator.Emit(OpCodes.Ldarg_0);
                iLGenerator.Emit(OpCodes.Ldfld, fieldInfo);
                iLGenerator.Emit(OpCodes.Ret);

                return (Func<T, TMember>)method.CreateDelegate(typeof(Func<T, TMember>));
            }

            // Null when neither a property getter nor a field with that name exists.
            return null;
        }

        public static Action<T, TMember> CreateSetDelegate<T, TMember>(string memberName)
        {
            var type = typeof(T);

            // first, try finding a property setter
            var propertyInfo = type.GetProperty(memberName,
                                                BindingFlags.Instance |
                                                BindingFlags.Public |
                                                BindingFlags.NonPublic);

            if (propertyInfo != null)
            {
                var setter = propertyInfo.GetSetMethod(true);
                if (setter != null)
                    return (Action<T, TMember>)Delegate.CreateDelegate(typeof(Action<T, TMember>), setter);
            }

            // next, try to find a field
            var fieldInfo = type.GetField(memberName,
                                          BindingFlags.Instance |
                                          BindingFlags.Public |
                                          BindingFlags.NonPublic);

            if (fieldInfo != null)
            {
                // Same approach as the getter, storing the second argument into the field of the
                // first.
                var method = new DynamicMethod("SetPropertyorField_" + memberName, typeof(void), new Type[] { type, typeof(TMember) }, type.Module, true);
                var iLGenerator = method.GetILGenerator();
                iLGenerator.Emit(OpCodes.Ldarg_0);
                iLGenerator.Emit(OpCodes.Ldarg_1);
                iLGenerator.Emit(OpCodes.Stfld, fieldInfo);
                iLGenerator.Emit(OpCodes.Ret);

                return (Action<T, TMember>)method.CreateDelegate(typeof(Action<T, TMember>));
            }

            return null;
        }
    }
}
