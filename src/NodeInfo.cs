/*
 * Reflects over an object graph to build a tree of NodeInfo nodes for a GUI. RecursiveInspectApi
 * makes a node and attaches it to its parent. It then recurses into plain class-typed properties
 * first and list properties last. Each node's Children collection sets Parent, Number and Path on
 * whatever is added to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Agilent.SS.Framework
{
	public class NodeInfo
	{
		private NodeInfoCollection children;
		/// <summary>
		/// Never null; both constructors create it.
		/// </summary>
		public NodeInfoCollection Children
		{
			get
			{
				return children;
			}
		}

		public string DislayName { get; set; }
		public string PropertyName { get; set; }
		public object Value { get; set; }
		public NodeInfo Parent { get; set; }

		/// <summary>
		/// Index within the parent's Children, kept by NodeInfoCollection.
		/// </summary>
		public int Number { get; set; }

		public ICommonControl GuiControl { get; set; }

		public string Path { get; set; }

		public NodeInfo(string displayName, object value)
		{
			this.DislayName = displayName;
			this.Value = value;
			this.children = new NodeInfoCollection(this);
		}

		public NodeInfo(string displayName, object value, ICommonControl control)
		{
			this.DislayName = displayName;
			this.Value = value;
			this.GuiControl = control;
			this.children = new NodeInfoCollection(this);
		}

		/// <summary>
		/// Walks up through Parent, prepending each PropertyName, or the display name when that is
		/// empty, with slashes between. A root Carrier with empty PropertyName and a child Items 0
		/// gives Carrier/Items 0. Descendants' paths are not rebuilt.
		/// </summary>
		public static void BuildPath(NodeInfo node)
		{
			StringBuilder b = new StringBuilder();
			NodeInfo item = node;
			do
			{
				b.Insert(0, String.IsNullOrEmpty(item.PropertyName) ? item.DislayName : item.PropertyName);
				if (item.Parent != null)
				{
					b.Insert(0, "/");
				}
				item = item.Parent;
			}
			while (item != null);
			
			node.Path = b.ToString();
		}

		public static NodeInfo BuildDefaultGuiTree(string displayName, object component)
		{
			return RecursiveInspectApi(null, displayName, component, "");
		}

		public static NodeInfo RecursiveInspectApi(NodeInfo parentNode, string displayName, object component, string propertyName)
		{
			NodeInfo uiNode = new NodeInfo(displayName, component);
			uiNode.PropertyName = propertyName;
			// PropertyName is set first so the Path built on insertion uses it.
			if (parentNode != null)
			{
				parentNode.Children.Add(uiNode);

				//fix display name if it's class property in collections.
				if (parentNode.Parent == null && propertyName != null)
				{
					string[] ss = propertyName.Split(' ');
					if (ss.Length == 2)
					{
						// Direct children of the root named like Items 0 are displayed as the
						// root's name plus 1, e.g. Carrier 1.
						int n = int.Parse(ss[1]) + 1;
						uiNode.DislayName = parentNode.DislayName + " " + n;
					}
				}

			}

			//Make sure the type IList is last.
			if (component == null || component is IList) return uiNode;

			// First pass: class-typed properties other than string and IList.
			PropertyInfo[] notIListProperties = component.GetType().GetProperties().Where<PropertyInfo>(pi =>
			{
				return pi.PropertyType.IsClass && pi.PropertyType != typeof(string) && !typeof(IList).IsAssignableFrom(pi.PropertyType);
			}).ToArray<PropertyInfo>();

			foreach (PropertyInfo p in notIListProperties)
			{
				// Properties with a TypeConverter or Editor attribute, on the property or on its
				// type, get no node.
				TypeConverterAttribute[] tc = Function.FindPropertyCustomAttributes(p, typeof(TypeConverterAttribute)) as TypeConverterAttribute[];
				if (tc.Length != 0) 
				{
					continue;
				}

				EditorAttribute[] ed = Function.FindPropertyCustomAttributes(p, typeof(EditorAttribute)) as EditorAttribute[];
				if (ed.Length != 0)
				{
					continue;
				}

				tc = p.PropertyType.GetCustomAttributes(typeof(TypeConverterAttribute), true) as TypeConverterAttribute[];
				if (tc.Length != 0) 
				{
					continue;
				}

				ed = p.PropertyType.GetCustomAttributes(typeof(EditorAttribute), true) as EditorAttribute[];
				if (ed.Length != 0) 
				{
					continue;
				}

				// Null values get no node; a DisplayName attribute sets the display name, while
				// PropertyName keeps the real name.
				object o = p.GetValue(component, null);
				if (o == null) continue;
				string name = p.Name;
				DisplayNameAttribute[] disnames = Function.FindPropertyCustomAttributes(p, typeof(DisplayNameAttribute)) as DisplayNameAttribute[];
				if (disnames.Length > 0)
				{
					name = disnames[0].DisplayName;
				}

				RecursiveInspectApi(uiNode, name, o, p.Name);
			}

			PropertyInfo[] pis = component.GetType().GetProperties().Where<PropertyInfo>(pi =>
			{
				return typeof(IList).IsAssignableFrom(pi.PropertyType);
			}).ToArray<PropertyInfo>();

			foreach (PropertyInfo p in pis)
			{
				IList l = p.GetValue(component, null) as IList;
				if (l == null) continue;

				bool isExpanded = true;
				Array iarray = l as Array;

				// Lists of value types or strings are skipped, judged by the array element type or
				// by the Item indexer's type.
				if (iarray != null)
				{
					Type elementType = l.GetType().GetElementType();
					if (elementType != null && (elementType.IsValueType || elementType.Equals(typeof(string))))
					{
						continue;
					}
				}
				else
				{
					PropertyInfo ip = l.GetType().GetProperty("Item");
					if (ip != null && (ip.PropertyType.IsValueType || ip.PropertyType.Equals(typeof(string))))
					{
						continue;
					}
				}

				// When this node is a list element, e.g. Carriers 2, and its parent holds a
				// Carrier, the list becomes one node rather than one per element.
				if (parentNode != null && IsElementOfList(propertyName))
				{
					Carrier c = parentNode.Value as Carrier;
					if (c != null) isExpanded = false;
				}

				string name = p.Name;
				DisplayNameAttribute[] disnames = Function.FindPropertyCustomAttributes(p, typeof(DisplayNameAttribute)) as DisplayNameAttribute[];
				if (disnames.Length > 0)
				{
					name = disnames[0].DisplayName;
				}

				if (isExpanded)
				{
					// Names matching slot or frame count from 0 and others from 1, while
					// PropertyName counts from 0: element 0 of Carriers shows as Carriers 1 with
					// PropertyName Carriers 0.
					var match = Regex.IsMatch(name, "slot|frame", RegexOptions.IgnoreCase) ? 0 : 1;
					for (int i = 0; i < l.Count; i++)
					{
						string pName = p.Name + " " + i;
						string itemName = name + " " + (i + match);
						RecursiveInspectApi(uiNode, itemName, l[i], pName);
					}
				}
				else
				{
					// The recursive call returns at once for an IList, leaving this node
					// childless.
					RecursiveInspectApi(uiNode, name, l, p.Name);
				}
			}

			return uiNode;
		}

		/// <summary>
		/// True for names with a space, as list elements get; false for null.
		/// </summary>
		static bool IsElementOfList(string s)
		{
			bool result = false;
			if (s != null)
			{
				string[] ss = s.Split(' ');
				result = ss.Length > 1;
			}

			return result;
		}
	}


	public class NodeInfoCollection : Collection<NodeInfo>
	{
		private NodeInfo parent;

		public NodeInfoCollection()
		{
		}

		public NodeInfoCollection(NodeInfo parent)
		{
			this.parent = parent;
		}

		protected override void InsertItem(int index, NodeInfo item)
		{
			if (item is NodeInfo)
			{
				((NodeInfo)item).Parent = parent;
			}
			base.InsertItem(index, item);
			// Later items have shifted, so their Number and Path are refreshed.
			for (int i = index; i < this.Items.Count; i++)
			{
				Items[i].Number = i;
				NodeInfo.BuildPath(Items[i]);
			}
		}

		protected override void RemoveItem(int index)
		{
			// The removed node keeps its old Number and Path.
			NodeInfo item = Items[index];
			((NodeInfo)item).Parent = null;
			base.RemoveItem(index);
			for (int i = index; i < this.Items.Count; i++)
			{
				Items[i].Number = i;
				NodeInfo.BuildPath(Items[i]);
			}
		}

		protected override void SetItem(int index, NodeInfo item)
		{
			NodeInfo prevItem = Items[index];
			prevItem.Parent = null;
			item.Parent = parent;
			base.SetItem(index, item);

			item.Number = index;
			NodeInfo.BuildPath(item);
		}

		protected override void ClearItems()
		{
			foreach (NodeInfo item in this.Items)
			{
				((NodeInfo)item).Parent = null;
			}
			base.ClearItems();
		}
	}

    /// <summary>
    /// Marker attribute with no members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class ClassPropertyAttribute:Attribute
    {
    }
}
