using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Framework.Scpi
{
	/// <summary>
	/// Scpi tree root node class for reflecting Api
	/// </summary>
	public class ScpiReflector
	{
		/// <summary>
		/// Default base path placed in front of every generated node name; the brackets mark the
		/// optional SCPI part, so both ":RADio" and ":SOURce:RADio" address the same subtree.
		/// </summary>
		public const string SourceRadio = "[:SOURce]:RADio";

		/// <summary>
		/// Keys are stored without '[' and ']', so "[:SOURce]:RADio" and ":SOURce:RADio" share one
		/// mapping.
		/// </summary>
		private Dictionary<string, int[]> suffixMappingDict;
		private Dictionary<string, Delegate> commandCallbackDict;
		private Dictionary<string, Delegate> queryCallbackDict;
		private Dictionary<string, PropertyCache> cacheDict;

		public string BaseNodeName { get; set; }
		public ScpiBuilder ScpiBuilder { get; set; }
		public Dictionary<string, Delegate> CommandCallbackDict { get { return commandCallbackDict; } }
		public Dictionary<string, Delegate> QueryCallbackDict { get { return queryCallbackDict; } }
		public Dictionary<string, PropertyCache> CacheDict { get { return cacheDict; } }
		public NodeItem AppNodeInfo { get { return appNodeInfo; } }

		private NodeItem appNodeInfo = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public ScpiReflector()
		{
			BaseNodeName = SourceRadio;
			cacheDict = new Dictionary<string, PropertyCache>();
			suffixMappingDict = new Dictionary<string, int[]>();
			commandCallbackDict = new Dictionary<string, Delegate>();
			queryCallbackDict = new Dictionary<string, Delegate>();
		}

		/// <summary>
		/// Add suffix mapping
		/// </summary>
		/// <param name="scpiRelocation"></param>
		/// <param name="mapping"></param>
		public void AddSuffixMapping(string scpiRelocation, int[] mapping)
		{
			// Strip the optional brackets so the key matches whichever spelling a caller later
			// looks up with.
			string rawScpi = scpiRelocation.Replace("[", "").Replace("]", "");
			suffixMappingDict[rawScpi] = mapping;
		}

		/// <summary>
		/// Find suffix mapping
		/// </summary>
		/// <param name="scpiRelocation"></param>
		/// <returns></returns>
		public int[] FindSuffixMapping(string scpiRelocation)
		{
			// Same bracket stripping as AddSuffixMapping; returns null when no mapping was
			// registered.
			string rawScpi = scpiRelocation.Replace("[", "").Replace("]", "");
			int[] mapping = null;
			if (suffixMappingDict.ContainsKey(rawScpi))
				mapping = suffixMappingDict[rawScpi];
			return mapping;
		}


		public string[] GetAllScpiNames()
		{
			// Always false here, so nodes flagged CustomerInvisible are always left out of the
			// list.
			bool canGetCustomerInvisible = false;
			// Collects the full names of every property and method node creator in every cached
			// node.
			var query = from p in CacheDict.Values
						from nodeCreator in p.PropertyList.Cast<ScpiNodeCreator>().Concat(p.MethodList.Cast<ScpiNodeCreator>())
						where canGetCustomerInvisible || !((nodeCreator.Attribute.Option & ScpiNameOption.CustomerInvisible) == ScpiNameOption.CustomerInvisible)
						select nodeCreator.FullName;

			return query.ToArray();
		}

		/// <summary>
		/// build the all Scpi nodes based on a given Scpi Api object
		/// </summary>
		/// <param name="app"></param>
		/// <param name="format"></param>
		public void BuildScpiTree(object app, string format)
		{
			// clear all of caches
			CacheDict.Clear();

			// have a valid scpiBuilder class ?
			if (ScpiBuilder != null)
			{
				// build node and populate targetAttributes
				appNodeInfo = RecursiveInspectApi(null, null, app, "AppSettings");

				// initialize scpi command callback list
				CommandCallbackDict.Clear();
				// Callbacks are cleared after inspection and before the event, so handlers of
				// ScpiTreeChanging register into empty dictionaries and duplicates from a previous
				// build cannot make Add throw.
				QueryCallbackDict.Clear();

				// notify to the owner
				OnScpiTreeChanging();

				// build Scpi tree
				ScpiBuilder.BuildScpiTree(this, format);
			}
		}


		/// <summary>
		/// before building Scpi tree
		/// </summary>
		public event EventHandler ScpiTreeChanging;

		/// <summary>
		/// Virtual method to raise event
		/// </summary>
		protected virtual void OnScpiTreeChanging()
		{
			// Copy-free null check: a handler removed on another thread between the test and the
			// call is not guarded against.
			if (ScpiTreeChanging != null)
			{
				ScpiTreeChanging(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// inspect api layer recursively with given app(Api root object) and summarizes all of Api object properties by adding a tree node to targetNode.
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="component"></param>
		/// <returns></returns>
		NodeItem RecursiveInspectApi(
			NodeItem parentNode,
			ScpiNodeNameAttribute attribute,
			object component,
			string propertyName)
		{
			// A null component still yields a node so the caller gets a value, but it is neither
			// linked to a parent nor cached.
			if (component == null)
			{
				return new NodeItem("Null", new object());
			}

			// get type info from cache
			TypeItem typeInfo = ReflectionCache.GetTypeItem(component.GetType());

			// no target attribute at the first time, the component type is target attribute
			if (attribute == null)
			{
				ScpiNodeNameAttribute nodeNameAttr;
				// Only the root takes its name from the type attribute, prefixed with
				// BaseNodeName, e.g. "[:SOURce]:RADio" + ":" + "WLAN" gives
				// "[:SOURce]:RADio:WLAN".
				if (parentNode == null)
				{
                    nodeNameAttr = typeInfo.ScpiNodeName;
					if (nodeNameAttr != null)
					{
						string fullAttributeName = BaseNodeName + ":" + nodeNameAttr.Name;
						// A full name of length 1 can only be the lone ":" from an empty base and
						// empty node name; it becomes empty instead.
						if (fullAttributeName.Length == 1)
							fullAttributeName = string.Empty;
						attribute = new ScpiNodeNameAttribute(fullAttributeName);
					}
				}

				// not found target attribute even after that
				if (attribute == null)
					attribute = new ScpiNodeNameAttribute(parentNode == null ? BaseNodeName : string.Empty);
			}

			// The node must join its parent before Path is read below, because the cache key is
			// that path.
			NodeItem newNode = new NodeItem(attribute.Name, component);
			newNode.PropertyName = propertyName;

			if (parentNode != null)
			{
				parentNode.Children.Add(newNode);
			}
			else
			{
				// Only the root builds paths explicitly; children are assumed to get theirs when
				// added to Children.
				NodeItem.BuildPath(newNode);
			}

			PropertyCache propertyCache;
			// When a path is already cached (for example on a second visit of the same path), the
			// existing cache is reused and its Scpi name is kept.
			if (!cacheDict.TryGetValue(newNode.Path, out propertyCache))
			{
				propertyCache = new PropertyCache(newNode, attribute);
				// insert node in current Scpi node's children collection
				if (parentNode != null)
				{
					// The parent is always cached before its children are visited, so this lookup
					// cannot miss for a node built here.
					PropertyCache parentPropertyCache = cacheDict[parentNode.Path];
					propertyCache.Parent = parentPropertyCache;
					parentPropertyCache.Children.Add(propertyCache);
					
					// update ScpiName
					propertyCache.ScpiName = ConcatScpiName(parentPropertyCache.ScpiName, attribute.Name);

				}// or topmost node, so assign Scpi name by attribute name
				else
				{
					propertyCache.ScpiName = attribute.Name;
				}

				// add component cache dictionary
				cacheDict.Add(newNode.Path, propertyCache);
			}

			// inspect value
			IList childList = component as IList;
			// Lists become one child node per element; other objects are walked through their
			// reference-type properties.
			if (childList != null)
			{
				// Update listSuffix as needed
				if (propertyCache.ListCount < childList.Count)
				{
					// The list suffix only grows: a shorter list on a later build keeps the larger
					// count.
					propertyCache.UpdateListSuffix(childList.Count);
				}

				for (int i = 0; i < childList.Count; i++)
				{
					object o = childList[i];
					// Elements must not be null; one null element aborts the whole tree build.
					if (o == null)
						throw new InvalidOperationException("null element detected");
					// get type item from cache
					Type elementType = o.GetType();
					TypeItem elementTypeItem = ReflectionCache.GetTypeItem(elementType);
					ScpiNodeNameAttribute nodeNameAttr = elementTypeItem.ScpiNodeName;
					if (nodeNameAttr == null)
						nodeNameAttr = new ScpiNodeNameAttribute();
					// modify hard suffix number according to the collection item type
					string propName = elementType.Name;
					// Numbered names are generated when the suffix starts at 0 or the attribute
					// asks for the suffix inside the name; e.g. name "CHANnel", minimum 1, element
					// 2 gives "CHANnel3".
					if (attribute.SuffixMinimum == 0 || (attribute.Option & ScpiNameOption.SuffixInName) == ScpiNameOption.SuffixInName)
					{
						// An element type without its own name borrows the list's name, so the
						// list node itself gives up its name and falls back to its parent's.
						bool useParentName = (nodeNameAttr.Name.Length == 0);
						if (useParentName)
						{
							// means this node can be overrided by next nodes.
							// so drop name from cache once.
							propertyCache.ScpiName = propertyCache.Parent.ScpiName;
						}

						string hardSuffixName = InsertHardSuffix(useParentName ? attribute.Name : nodeNameAttr.Name, attribute.SuffixMinimum + i);
						nodeNameAttr = new ScpiNodeNameAttribute(hardSuffixName)
						{
							CreatorType = nodeNameAttr.CreatorType,
							Enabled = nodeNameAttr.Enabled,
							Option = nodeNameAttr.Option,
							SuffixMinimum = nodeNameAttr.SuffixMinimum,
						};
						// The element index keeps sibling property names, and so their paths,
						// distinct.
						propName = propName + i;
					}

					// inspect the node RECURSIVELY
					RecursiveInspectApi(newNode, nodeNameAttr, o, propName);
				}
			}
			else
			{
				// inspect property item from reflection cache
				PropertyItem[] propInfoList = typeInfo.GetPropertyItems().Where(p => (p.Bits & (PropertyBits.IsString | PropertyBits.IsValueType)) == 0).ToArray();
				// Strings and value types are leaves and never become nodes; only reference-type
				// properties are walked.
				for (int i = 0; i < propInfoList.Length; i++)
				{
					PropertyItem propInfo = propInfoList[i];

					System.Reflection.PropertyInfo pp = propInfo.Property;
					// Properties without an enabled node-name attribute are skipped entirely.
					ScpiNodeNameAttribute targetAttr = PropertyCache.FindScpiNodeNameAttribute(component, pp);
					// hosted targetAttr is enabled
					if (targetAttr != null && targetAttr.Enabled)
					{
						// get value
						object item = propInfo.GetValue(component);
						// ignore empty(null) property
						if (item != null)
						{
							// exception arrays of value types
							Type elementType = item.GetType().GetElementType();
							// Arrays of value types or strings are data, not subtrees, so they are
							// not walked.
							if (elementType != null && (elementType.IsValueType || elementType.Equals(typeof(string))))
								continue;

							RecursiveInspectApi(newNode, targetAttr, item, pp.Name);

							// if node has alias names, create another property cache with it.
							if (targetAttr.AliaNames != null)
							{
								foreach (string aliaName in targetAttr.AliaNames)
								{
									// Each alias walks the same value again under another name,
									// giving a second command path to the same object.
									ScpiNodeNameAttribute newTargetAttr = new ScpiNodeNameAttribute(aliaName)
									{
										CreatorType = targetAttr.CreatorType,
										Enabled = targetAttr.Enabled,
										Option = targetAttr.Option,
										SuffixMinimum = targetAttr.SuffixMinimum,
										SuffixRelocation = targetAttr.SuffixRelocation
									};
									// Property name gets the alias appended so the alias node's
									// path differs from the main one.
									string compPropName = pp.Name + "_" + aliaName;
									RecursiveInspectApi(newNode, newTargetAttr, item, compPropName);
								}
							}
						}//call the function recursively
					}
				}
			}
			return newNode;
		}

		/// <summary>
		/// baseName 와 nodeName 를 ':' 또는 '[:' 를 고려하여 합침
		/// </summary>
		/// <param name="baseName"></param>
		/// <param name="nodeName"></param>
		public static string ConcatScpiName(string baseName, string nodeName)
		{
			// With no base the node name is returned as is, even when it is null.
			if (string.IsNullOrEmpty(baseName))
				return nodeName;
			else
			{
				if (nodeName == null)
					throw new ArgumentNullException("nodeName");

				// move ':' out of optional brackets and remove trailing ':' of baseName
				baseName = baseName.Replace(":]", "]:").TrimEnd(new char[] { ':' });

				// Normalises ":[" to "[:" so the separator always sits inside the optional
				// bracket.
				nodeName = nodeName.Replace(":[", "[:");
				StringBuilder sb = new StringBuilder();
				sb.Append(baseName);
				// A name that already starts with a separator is appended unchanged; e.g. base
				// "A:" and node "[:B]" give "A[:B]".
				if (nodeName.StartsWith(":", StringComparison.Ordinal) || nodeName.StartsWith("[:", StringComparison.Ordinal))
				{
					sb.Append(nodeName);
				}
				else
				{
					// A bracketed name without separator gets one inside the bracket: "A" and
					// "[B]" give "A[:B]".
					if (nodeName.StartsWith("[", StringComparison.Ordinal))
					{
						sb.Append("[:");
						sb.Append(nodeName.Substring(1));
					}
					else if (nodeName.Length > 0)
					{
						// Plain names get ':' added; an empty node name leaves the base unchanged.
						sb.Append(":");
						sb.Append(nodeName);
					}
				}

				return sb.ToString();
			}
		}

        /// <summary>
        /// hard-suffix 자동 입력 함수
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="suffixNumber"></param>
        /// <returns></returns>
        private static string InsertHardSuffix(string nodeName, int suffixNumber)
        {
            // An empty name has nowhere to put the suffix.
            if (nodeName.Length == 0)
                throw new ArgumentOutOfRangeException(nodeName);

            // Only the last ':' segment is numbered; e.g. "A:[CHANnel]|CH" with 2 gives
            // "A:[CHANnel2]|CH2".
            string[] keys = nodeName.Split(new char[] { ':' });
            string key = keys[keys.Length - 1];

            // make suffix string
            string suffix = suffixNumber.ToString();

            // integrate
            string[] tokens = key.Split(new char[] { '|' });

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < keys.Length - 1; i++)
            {
                result.Append(keys[i]);
                result.Append(':');
            }

            for (int i = 0; i < tokens.Length; i++)
            {
                string acName = tokens[i];
                // A trailing ']' keeps the number inside the optional bracket.
                if (acName.EndsWith("]", StringComparison.Ordinal))
                {
                    result.Append(acName.Substring(0, acName.Length - 1));
                    result.Append(suffix);
                    result.Append("]");
                }
                else
                {
                    result.Append(acName);
                    result.Append(suffix);
                }

                if (i != tokens.Length - 1)
                    result.Append("|");
            }

            return result.ToString();
        }

		#region manual scpi registration
		/// <summary>
		/// Assign Action:Void to scpi command
		/// </summary>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi command</param>
		public void SetScpiCommand(string scpiName, Action command)
		{
			// Dictionary.Add throws on a repeated name, so each command can be registered only
			// once per tree build.
			CommandCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Action:Void to scpi command
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi command</param>
		public void SetScpiCommand<T>(string scpiName, Action<T> command)
		{
			CommandCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Action:Void to scpi command
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi command</param>
		public void SetScpiCommand<T1, T2>(string scpiName, Action<T1, T2> command)
		{
			CommandCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Action:Void to scpi command
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <typeparam name="T3"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi command</param>
		public void SetScpiCommand<T1, T2, T3>(string scpiName, Action<T1, T2, T3> command)
		{
			CommandCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Action:Void to scpi command
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <typeparam name="T3"></typeparam>
		/// <typeparam name="T4"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi command</param>
		public void SetScpiCommand<T1, T2, T3, T4>(string scpiName, Action<T1, T2, T3, T4> command)
		{
			CommandCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Func:TResult to scpi query
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi query</param>
		public void SetScpiQuery<TResult>(string scpiName, Func<TResult> command)
		{
			// Dictionary.Add throws on a repeated name, so each query can be registered only once
			// per tree build.
			QueryCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Func:TResult to scpi query
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi query</param>
		public void SetScpiQuery<T1, TResult>(string scpiName, Func<T1, TResult> command)
		{
			QueryCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Func:TResult to scpi query
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi query</param>
		public void SetScpiQuery<T1, T2, TResult>(string scpiName, Func<T1, T2, TResult> command)
		{
			QueryCallbackDict.Add(scpiName, command);
		}

		/// <summary>
		/// Assign Func:TResult to scpi query
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <typeparam name="T3"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="scpiName">Scpi command name</param>
		/// <param name="command">callback function for the scpi query</param>
		public void SetScpiQuery<T1, T2, T3, TResult>(string scpiName, Func<T1, T2, T3, TResult> command)
		{
			QueryCallbackDict.Add(scpiName, command);
		}
		#endregion

		/// <summary>
		/// get instrument index that given by scpi suffix. if no mapping then returns index subtracted be 1. returns -1 if indexValue is not contained in mapping table.
		/// </summary>
		/// <param name="scpiName"></param>
		/// <returns></returns>
		public int this[string scpiName]
		{
			get
			{
				// Stays -1 when no builder is set or no suffix is found in the name.
				int indexValue = -1;

				if (ScpiBuilder != null)
				{
					int suffixNumber = ScpiBuilder.ExtractSuffixValue(scpiName);
					if (suffixNumber >= 0)
					{
						// Like AddSuffixMapping, this lookup strips the optional brackets from
						// the name.
						int[] mapping = FindSuffixMapping(scpiName);
						if (mapping != null)
						{
							// With a mapping, the result is the position of suffix-1 in the table;
							// e.g. mapping {2,0,1} and suffix 1 give index 1, and a value not
							// listed gives -1.
							indexValue = Array.IndexOf(mapping, suffixNumber - 1);
						}
						else
						{
							// Without a mapping the 1-based suffix becomes a 0-based index: suffix
							// 3 gives 2.
							indexValue = suffixNumber - 1;
						}
					}
				}
				return indexValue;
			}
		}
	}
}
