/*
 * Exposes one root object over a WCF endpoint so a remote client can read and write its
 * properties, list its members and call its methods by dotted path strings. Start builds the
 * single static host around a new service instance. Every later call resolves its path from Root
 * through ReflectGetValue. Invoke and TextInvoke choose an overload through PrepareInvocation,
 * which may turn string arguments into enum values, Type objects or numbers. FormatResult reduces
 * most object results to their type name. Most operations catch failures and queue the messages,
 * which clients drain one at a time with ReadError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Single instance mode makes the host reuse the one instance passed to ServiceHost, so the
	/// error queue and type caches are shared by every client call. With no synchronization
	/// context, calls are not marshalled to the thread that opened the host.
	/// </summary>
	[ServiceBehavior(
	InstanceContextMode = InstanceContextMode.Single,
	UseSynchronizationContext = false)]
	public class RemotingService: IRemotingService
	{
		
		/// <summary>
		/// Static, so only one host exists per process: Start replaces a running one and Stop
		/// clears it.
		/// </summary>
		private static ServiceHost host;
		public object Root { get; protected set; }

		public RemotingService(object root)
		{
			this.Root = root;
		}

		/// <summary>
		/// Returns null instead of throwing when the host cannot be built or opened; the host is
		/// aborted and cleared, and the exception is not queued. The address must begin with
		/// net.pipe: or net.tcp:, because no binding is created for any other scheme.
		/// </summary>
		public static RemotingService Start(object root, string address)
		{
			if (root == null) throw new ArgumentNullException("root");

			if (host != null) Stop();

			RemotingService service = null;
			try
			{
				service = new RemotingService(root);
				host = new ServiceHost(service);

				System.ServiceModel.Channels.Binding binding = null;
				if (address.StartsWith("net.pipe:", StringComparison.Ordinal))
					binding = new NetNamedPipeBinding();
				else if (address.StartsWith("net.tcp:", StringComparison.Ordinal))
					binding = new NetTcpBinding();

				// send times out after five minutes, receive never times out
				binding.SendTimeout = new TimeSpan(0, 5, 0);
				binding.ReceiveTimeout = TimeSpan.MaxValue;
				
				host.AddServiceEndpoint(typeof(IRemotingService), binding, address);
				host.Open();
			}
			catch
			{
				if (host != null) host.Abort();
				host = null;
				service = null;
			}

			return service; 
		}

		public static void Stop()
		{
			if (host == null) return;

			host.Close();
			host = null;
		}

		/// <summary>
		/// Maps short names to resolved types; PrepareInvocation reads it when a string argument
		/// must become a Type and adds the types it finds.
		/// </summary>
		private IDictionary<string, Type> nameTypeDict = new Dictionary<string, Type>();
		/// <summary>
		/// Holds full names that failed to resolve so AddTypeName skips the assembly search for
		/// them later; only the keys are consulted.
		/// </summary>
		private IDictionary<string, bool> excludeFullNames = new Dictionary<string, bool>();

		public void AddTypeName(string shortName, string fullName)
		{
			if (string.IsNullOrEmpty(shortName) || string.IsNullOrEmpty(fullName)) 
			{
				WriteError("Invalid name.");
				return;
			}

			try
			{
				Type t = Type.GetType(fullName);
				if (t == null && !excludeFullNames.ContainsKey(fullName))
				{
					// find
					var assemblies = FindAssemblies();
					// "My.Ns.Widget, My.Assembly" splits into two trimmed parts, so the type is
					// looked up only in the loaded assembly whose simple name matches
					// "My.Assembly" ignoring case. A name with more comma parts, such as one
					// carrying a version, gets no search.
					var array = fullName.Split(new[] { ',' }).Select(x => x.Trim()).ToArray();
					if (array.Length == 1)
					{
						// Assemblies are sorted by name, so if several define the same full name,
						// the alphabetically first one wins.
						foreach (var asm in assemblies)
						{
							t = asm.GetType(fullName);
							if (t != null)
							{
								break;
							}
						}
					}
					else if (array.Length == 2)
					{
						var asm = assemblies.FirstOrDefault(x => x.GetName().Name.Equals(array[1], StringComparison.OrdinalIgnoreCase));
						if (asm != null)
						{
							t = asm.GetType(array[0]);
						}
					}
				}

				if (t == null)
				{
					if (!excludeFullNames.ContainsKey(fullName)) excludeFullNames.Add(fullName, true);
				}
				else
				{
					nameTypeDict[shortName] = t;
				}
			}
			catch (Exception e)
			{
				WriteError(e);
			}
		}
		
		private static List<Assembly> FindAssemblies()
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(x => x.GetName().Name).ToList();
			return assemblies;
		}

		/// <summary>
		/// Property names come first, followed by method signatures. Methods whose names start with
		/// an accessor prefix are left out, which hides property and event accessors along with any
		/// ordinary method named that way. The result is an empty array when the path resolves to
		/// null or fails.
		/// </summary>
		public string[] GetMemberNames(string path)
		{
			// local cache CultureInfo
			StaticMethods.UpdateCulture();

			try
			{
				var root = ReflectGetValue(path);
				if (root != null)
				{
					var t = root.GetType();
					var phases = t.GetProperties().Select(pi => pi.Name);
					var methods = t.GetMethods()
						.Where(mi => !mi.Name.StartsWith("set_", StringComparison.Ordinal)
							&& !mi.Name.StartsWith("get_", StringComparison.Ordinal)
							&& !mi.Name.StartsWith("remove_", StringComparison.Ordinal)
							&& !mi.Name.StartsWith("add_", StringComparison.Ordinal))
						.Select(mi => GetMethodInfoText(mi));

					var list = phases.Concat(methods).ToArray();
					return list;
				}
			}
			catch (Exception e)
			{
				WriteError(e);
			}

			return new string[0];
		}

		/// <summary>
		/// For int Add(int a, int b) this yields "System.Int32 Add(System.Int32 a,System.Int32 b)".
		/// </summary>
		public static string GetMethodInfoText(MethodInfo mi)
		{
			var text = new StringBuilder();
			text.Append(mi.ReturnType.FullName);
			text.Append(" ");
			text.Append(mi.Name);
			text.Append("(");
			text.Append(string.Join(",", mi.GetParameters().Select(pi => pi.ParameterType.FullName + " " + pi.Name).ToArray()));
			text.Append(")");
			return text.ToString();
		}

		private System.Collections.Generic.Queue<string> errorQueue = new Queue<string>();

		/// <summary>
		/// Returns the oldest queued message, or an empty string once the queue is drained.
		/// </summary>
		public string ReadError()
		{
			if (errorQueue.Count > 0)
				return errorQueue.Dequeue();
			else
				return string.Empty;
		}
		
		public string GetPropertyTypeName(string path)
		{
			if (string.IsNullOrEmpty(path)) return string.Empty;
			if (path.EndsWith(".", StringComparison.OrdinalIgnoreCase)) return string.Empty;

			var root = (object)this.Root;
			var name = path;
			int dot = path.LastIndexOf('.');
			// For "A.B.Count" the owner is resolved from "A.B" and "Count" is looked up on it; a
			// path without a dot is looked up directly on Root.
			if (dot > 0)
			{
				root = ReflectGetValue(path.Substring(0, dot));
				name = path.Substring(dot + 1, path.Length - dot - 1);
			}

			if (root != null)
			{
				var t = root.GetType();
				// Searching declared members first picks the most-derived declaration when a
				// hiding property shares the name.
				var pi = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
				if (pi == null) pi = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (pi != null) return pi.PropertyType.FullName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Strings and primitives come back as they are, enums as their names, and a proxy provider
		/// with a target as that target's type name. Anything else goes through FormatResult, which
		/// gives null when resolution failed and the error was queued.
		/// </summary>
		public object GetValue(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;

			// local cache CultureInfo
			StaticMethods.UpdateCulture();
			
			object result = null;
			
			try
			{
				result = ReflectGetValue(path);
				if (result == null) return null;
				if (result is string || result.GetType().IsPrimitive) return result;
				if (result.GetType().IsEnum) return result.ToString();
				var dp = result as Agilent.SS.Framework.DynamicProxy.IProxyTargetProvider;
				if (dp != null && dp.GetProxyTarget() != null) return dp.GetProxyTarget().GetType().FullName;
			}
			catch (Exception e)
			{
				WriteError(e);
			}

			var r = FormatResult(result);
			return r;
		}

		/// <summary>
		/// Walks from Root one property per segment and returns null as soon as a step yields null.
		/// Outer dots are trimmed, and an empty path returns Root. For "Items[2].Name" it reads
		/// Items, takes element 2 through the indexer, then reads Name.
		/// </summary>
		private object ReflectGetValue(string path)
		{
			path = path.Trim('.');
			var array = path.Split('.');
			var result = Root;

			if (string.IsNullOrEmpty(path)) return result;

			for (int x = 0; x < array.Length; x++)
			{
				if (result == null) return null;

				var exp = array[x];
				int endOfIndex = exp.LastIndexOf(']');
				// "a[1]" has ']' at position 3 and takes the indexed branch, while "[1]" has it at
				// 2 and is read as a plain name.
				if (endOfIndex > 2)
				{
					// with index
					var startOfIndex = exp.LastIndexOf('[');
					var name = exp.Substring(0, startOfIndex);
					var indexText = exp.Substring(startOfIndex + 1, endOfIndex - startOfIndex - 1);

					result = Function.GetProperty(result, name);
					if (result == null) return null;
					var t = result.GetType();
					var pi = ReflectionCache.GetItemProperty(t);
					if (pi == null) return null;
					int index = Function.ToInt32(indexText, 0);
					result = pi.GetValue(result, new object[] { index });
				}
				else
				{
					// without index
					result = Function.GetProperty(result, exp);
				}
			}
			return result;
		}

		public void SetValue(string path, object value)
		{
			if (string.IsNullOrEmpty(path)) return;

			// local cache CultureInfo
			StaticMethods.UpdateCulture();
			
			try
			{
				var array = path.Split('.');

				var name = path;
				var parent = (object)Root;
				if (array.Length > 1)
				{
					// For "A.B.C" the parent is resolved from "A.B" and "C" is assigned on it. An
					// indexed last segment such as "Items[2]" writes through the collection's
					// indexer instead.
					var parentPath = string.Join(".", array.Take(array.Length - 1).ToArray());
					parent = ReflectGetValue(parentPath);
					name = array[array.Length - 1];
				}

				int endOfIndex = name.LastIndexOf(']');
				if (endOfIndex > 2)
				{
					// with index
					var startOfIndex = name.LastIndexOf('[');
					var rootName = name.Substring(0, startOfIndex);
					var indexText = name.Substring(startOfIndex + 1, endOfIndex - startOfIndex - 1);

					parent = Function.GetProperty(parent, rootName);
					if (parent == null) return;
					var t = parent.GetType();
					var pi = ReflectionCache.GetItemProperty(t);
					if (pi == null) return;
					int index = Function.ToInt32(indexText, 0);
					pi.SetValue(parent, value, new object[] { index });
				}
				else
				{
					if (parent != null)
					{
						// without index
						Function.SetProperty(parent, name, value);
					}
				}
			}
			catch (Exception e)
			{
				WriteError(e);
			}
		}
		
		/// <summary>
		/// PrepareInvocation may replace string entries of parameters in place, and that same array
		/// is used for the call, so the array passed in can come back altered.
		/// </summary>
		public object Invoke(string path, object[] parameters)
		{
			if (string.IsNullOrEmpty(path)) return null;

			// local cache CultureInfo
			StaticMethods.UpdateCulture();

			var lastDot = path.LastIndexOf('.');
			// A path ending with a dot names no method.
			if (lastDot == path.Length - 1) return null;

			object result = null;

			try
			{
				var name = path;
				var parent = Root;
				if (lastDot > 0)
				{
					var parentPath = path.Substring(0, lastDot);
					name = path.Substring(lastDot + 1, path.Length - lastDot - 1);
					parent = ReflectGetValue(parentPath);
				}
				if (parent == null) return null;
				var t = parent.GetType();
				var mi = this.PrepareInvocation(t, name, parameters, false);
				if (mi == null) return null;

				// invoked result
				var invokedResult = mi.Invoke(parent, parameters);
				result = FormatResult(invokedResult);
			}
			catch (Exception e)
			{
				WriteError(e);
			}

			return result;
		}
		
		/// <summary>
		/// Every argument arrives as text, and the true flag lets PrepareInvocation parse it into
		/// bool, int, long or double parameters. The result is an empty string when the call fails
		/// or returns null. It is null for an empty path, a trailing dot, a null parent or no
		/// matching method.
		/// </summary>
		public string TextInvoke(string path, string[] textParameters)
		{
			if (string.IsNullOrEmpty(path)) return null;

			// local cache CultureInfo
			StaticMethods.UpdateCulture();

			var lastDot = path.LastIndexOf('.');
			if (lastDot == path.Length - 1) return null;

			object result = null;

			try
			{
				var methodName = path;
				var parent = Root;
				if (lastDot > 0)
				{
					var parentPath = path.Substring(0, lastDot);
					methodName = path.Substring(lastDot + 1, path.Length - lastDot - 1);
					parent = ReflectGetValue(parentPath);
				}
				if (parent == null) return null;

				var parameters = textParameters.Select(x => (object)x).ToArray();
				var t = parent.GetType();
				var mi = this.PrepareInvocation(t, methodName, parameters, true);
				if (mi == null) return null;

				// invoked result
				var invokedResult = mi.Invoke(parent, parameters);
				result = FormatResult(invokedResult);
			}
			catch (Exception e)
			{
				WriteError(e);
			}

			return result == null ? string.Empty : result.ToString();
		}

		/// <summary>
		/// Enums become their names, and strings and value types pass through. Arrays of int, byte,
		/// float or double also pass through unchanged. Any other class instance is replaced by its
		/// type's full name.
		/// </summary>
		private static object FormatResult(object actualResult)
		{
			object result = null;
			if (actualResult != null)
			{
				result = actualResult;
				var t = actualResult.GetType();
				if (t.IsEnum)
				{
					result = actualResult.ToString();
				}
				else if (t.IsClass && t != typeof(string))
				{
					var isPostfixable = t == typeof(int[]) || t == typeof(byte[]) || t == typeof(float[]) || t == typeof(double[]);
					if (!isPostfixable) 
						result = t.FullName;
				}
			}
			return result;
		}
		
		/// <summary>
		/// With no arguments, only a parameterless method qualifies. Otherwise the first method in
		/// reflection order is returned whose parameter count matches and whose every argument fits
		/// or converts.
		/// </summary>
		private MethodInfo PrepareInvocation(Type t, string methodName, object[] parameters, bool enableText)
		{
			if (parameters == null || parameters.Length == 0)
			{
				var mi1 = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);
				if (mi1 == null) 
					return null;
				else
					return mi1;
			}
			else
			{
				foreach (var mi2 in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (mi2.Name.Equals(methodName))
				{
					var array = mi2.GetParameters();
					if (array.Length != parameters.Length)
					{
						continue;
					}

					var isMethodMatched = true;
					for (int y = 0; y < array.Length; y++)
					{
						var expectedType = array[y].ParameterType;
						
						// A null argument fits any reference parameter but rules out a value-type
						// one.
						if (parameters[y] == null)
						{
							if (expectedType.IsValueType)
							{
								// cannot pass null, parameter count may not matched
								isMethodMatched = false;
								break; 
							}
						}
						else
						{
							var actualType = parameters[y].GetType();
							if (!expectedType.IsAssignableFrom(actualType))
							{
								isMethodMatched = false;

								// try to expected FullName with a string (type name)
								if (actualType.Equals(typeof(string)))
								{
									var text = parameters[y] as string;
									if (expectedType.IsEnum)
									{
										var arrayOfEnum = Function.GetEnumValues(expectedType);
										// Each value's ToString text is compared exactly, so "Red"
										// matches but "red" does not.
										var enumValue = arrayOfEnum.FirstOrDefault(x => x.ToString().Equals(text));
										if (enumValue != null)
										{
											isMethodMatched = true;
											parameters[y] = enumValue; //parameters value would be changed if match
										}
									}
									else if (expectedType == typeof(System.Type))
									{
										Type type;
										if (nameTypeDict.TryGetValue(text, out type))
										{
											isMethodMatched = true;
											parameters[y] = type;
										}
										else
										{
											// find
											foreach (var asm in FindAssemblies())
											{
												// Compares full names exactly across every loaded
												// assembly and caches the hit in nameTypeDict under
												// the given text.
												var types = asm.GetTypes();
												Type t4;
												t4 = types.FirstOrDefault(x => x.FullName.Equals(text, StringComparison.Ordinal));
												if (t4 != null)
												{
													isMethodMatched = true;
													parameters[y] = t4;
													nameTypeDict.Add(text, t4);
													break;
												}
											}
										}
									}
									else if (expectedType.IsValueType && !string.IsNullOrEmpty(text) && enableText)
									{
										// Only text equal to "true" ignoring case gives true; any
										// other text, including "1", gives false.
										if (expectedType == typeof(bool)) // prevent bool set as 0 or 1
											parameters[y] = string.Equals(text.ToLower(), "true");
										else if (expectedType == typeof(int))
											parameters[y] = Function.ToInt32(text, 0);
										else if (expectedType == typeof(long))
											parameters[y] = Function.ToInt64(text, 0);
										else if (expectedType == typeof(double))
											parameters[y] = Function.ToDouble(text, 0);
										// A value type not handled above, such as float, leaves
										// the entry a string, so the overload is rejected.
										isMethodMatched = !(parameters[y] is string);
									}
								}
							}
						}
						if (!isMethodMatched)
						{
							break;
						}
					}

					if (isMethodMatched)
					{
						// method founded !
						return mi2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Ignores empty messages and keeps at most 1000 by dropping the oldest.
		/// </summary>
		public void WriteError(string message)
		{
			if (string.IsNullOrEmpty(message)) return;
			errorQueue.Enqueue(message);
			if (errorQueue.Count > 1000)
				errorQueue.Dequeue();
		}

		public void WriteError(Exception e)
		{
			// The inner exception holds the error raised by the invoked member itself, so its
			// message is the one queued.
			if (e is TargetInvocationException)
			{
				var tie = e as TargetInvocationException;
				WriteError(tie.InnerException.Message);
			}
			else
			{
				WriteError(e.Message);
			}

			if (errorQueue.Count > 1000)
				errorQueue.Dequeue();
		}
	}
}
