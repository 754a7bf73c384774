/*
 * MarshalByRefObject that holds one object inside an AppDomain. Callers in other domains can
 * create that object, call its methods and read or write its properties by name or dotted path.
 * Arguments that are themselves wrappers are unwrapped before use. Results that are not a
 * MarshalByRefObject, string or primitive come back in a new RemotingWrapper, so only a proxy
 * crosses the boundary.
 */
#region Using

using System;
using System.Reflection;
using System.Security.Permissions;
using System.Linq;

#endregion

namespace Agilent.SS.Framework
{
	[DynamicProxy.ClassExclude]
	public class RemotingWrapper : MarshalByRefObject
	{
		#region Fields

		private object value;
		
		#endregion

		#region Properties

		public bool IsNull
		{
			get { return value == null; }
		}
		
		public object Value
		{
			get { return value; }
		}

		#endregion
		
		#region Construction

		public RemotingWrapper()
		{
		}

		#endregion

		#region Methods

		public void Initialize(object initialValue)
		{
			var remotingWrapper = initialValue as RemotingWrapper;
			// Wrapping a wrapper stores its inner value, so Initialize never nests wrappers.
			this.value = (remotingWrapper == null) ? initialValue : remotingWrapper.Value;
		}

		public void CreateValue(Type type, params object[] args)
		{
			var realArgs = FindRealArguments(args);
			this.value = Function.CreateInstance(type, realArgs);
		}

		public object Invoke(string methodName, params object[] args)
		{
			var realArgs = FindRealArguments(args);
			
			object result = Function.Invoke(value, methodName, realArgs);
			if (result != null) 
			{
				var type = result.GetType();
                // Other value types, such as decimal or enums, are not primitive and come back
                // wrapped.
                if (result is MarshalByRefObject || result is string || type.IsPrimitive)
				{
					return result;
				}

				return new RemotingWrapper { value = result };
			}

			return result;
        }

        public RemotingWrapper WrappedInvoke(string methodName, params object[] args)
        {
            var realArgs = FindRealArguments(args);

            object result = Function.Invoke(value, methodName, realArgs);

            // Always wraps, even strings, primitives and null, so the caller always gets a wrapper
            // it can pass back as an argument.
            return new RemotingWrapper { value = result };
        }

		public object GetProperty(string path)
		{
			// Walks the dotted path one segment at a time. A segment such as Items[2] reads Items
			// and then its indexer with 2, and a null anywhere along the way yields null.
			var itemNames = path.Split('.');
            object result = value;
            for (int i = 0; i < itemNames.Length; i++)
            {
                if (result == null) return null;

                var itemName = itemNames[i];
                int j = itemName.LastIndexOf(']');
                // j > 2 needs some characters before the closing bracket; e.g. "a[1]" has j = 3
                // and is indexed, while "[1]" has j = 2 and is read as a plain name.
                if (j > 2)
                {
                    int k = itemName.LastIndexOf('[');
                    string p = itemName.Substring(0, k);
                    string index = itemName.Substring(k + 1, j - k - 1);
                    
                    result = Function.GetProperty(result, p);
                    if (result == null) return null;
                    
                    var type = result.GetType();
                    var property = ReflectionCache.GetItemProperty(type);
                    if (property == null) return null;

                    int intIndex = Function.ToInt32(index, 0);
                    result = property.GetValue(result, new object[] { intIndex });
                }
                else
                {
                    result = Function.GetProperty(result, itemName);
                }
            }

            if (result == null) return null;
			
			if (result is MarshalByRefObject || result is string || result.GetType().IsPrimitive)
			{
				return result;
			}
			
			return new RemotingWrapper { value = result };
        }

		public void SetProperty(string path, object newValue)
		{
			var itemNames = path.Split('.');
            string itemNamePath = path;
            object realInstance = value;

            // For a multi-part path the parent is resolved with GetProperty, and only the last
            // segment is set on it.
            if (itemNames.Length > 1)
            {
                string itemNamePathOfParent = String.Join(".", itemNames.Take(itemNames.Length - 1).ToArray());
                var instance = this.GetProperty(itemNamePathOfParent);
                // GetProperty wraps a parent that is not a MarshalByRefObject: the set goes to the wrapped value.
                realInstance = instance is RemotingWrapper ? ((RemotingWrapper)instance).Value : instance;
                itemNamePath = itemNames[itemNames.Length - 1];
            }

            int j = itemNamePath.LastIndexOf(']');
            if (j > 2)
            {
                int k = itemNamePath.LastIndexOf('[');
                string p = itemNamePath.Substring(0, k);
                string index = itemNamePath.Substring(k + 1, j - k - 1);

                realInstance = Function.GetProperty(realInstance, p);
                // A missing collection or indexer leaves everything unchanged, without an error.
                if (realInstance == null) return;

                var type = realInstance.GetType();
                var property = ReflectionCache.GetItemProperty(type);
                if (property == null) return;

                int intIndex = Function.ToInt32(index, 0);
                property.SetValue(realInstance, newValue is RemotingWrapper ? ((RemotingWrapper)newValue).Value : newValue, new object[] { intIndex });
            }
            else
            {
                // A null parent is skipped silently.
                if (realInstance != null)
                {
                    var remotingWrapper = newValue as RemotingWrapper;
                    object realValue = (remotingWrapper == null) ? newValue : remotingWrapper.Value;
                    Function.SetProperty(realInstance, itemNamePath, realValue);
                }
            }
			
		}

		#endregion

		#region Utility

		private static object[] FindRealArguments(object[] args)
		{
			var realArgs = new object[args.Length];

            for (int i = 0; i < args.Length; i++)
            {
                var wrapper = args[i] as RemotingWrapper;
                realArgs[i] = (wrapper == null) ? args[i] : wrapper.value;
            }

			return realArgs;
		}

		#endregion

		#region Object Lifetime

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.Infrastructure)]
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting infrastructure never times this object out.
			return null;
		}

		#endregion
	}
}
