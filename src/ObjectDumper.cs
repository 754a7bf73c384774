/*
 * Prints a reflection-based text dump of an object graph to Console.Out. The static Write
 * overloads build a dumper with a maximum depth and pass the target to WriteObject. WriteObject
 * prints simple values on one line and walks collections item by item. For any other object it
 * prints its public fields and readable properties on one line, then recurses into reference-typed
 * members while level is below depth. The helpers share pos, the column used for tab stops, and
 * level, the indent count.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// The class is to display as much as details about and 
	/// object, structure or collection.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class ObjectDumper
	{
		private TextWriter writer;
		/// <summary>
		/// The current column is counted only by Write(string) and reset by WriteLine; WriteIndent
		/// writes straight to writer, so indentation is not included in it.
		/// </summary>
		private int pos;
		private int level;
		/// <summary>
		/// The maximum nesting level; 0 prints the top object, and for a collection each
		/// non-collection item, without descending into member objects.
		/// </summary>
		private int depth;

		/// <summary>
		/// Display details about the current instance of an object with a depth of 0
		/// </summary>
		/// <param name="target">The object to be dumped.</param>
		public static void Write(object target)
		{
			Write(target, 0);
		}

		/// <summary>
		/// Display details about the current instance of an object.
		/// </summary>
		/// <param name="target">The object to be dumped.</param>
		/// <param name="depth">The depth of searching in the 'target'.</param>
		public static void Write(object target, int depth)
		{
			ObjectDumper dumper = new ObjectDumper(depth);
			dumper.WriteObject(null, target);
		}

		private ObjectDumper(int depth)
		{
			writer = Console.Out;
			this.depth = depth;
		}

		private void Write(string s)
		{
			if (s != null)
			{
				writer.Write(s);
				pos += s.Length;
			}
		}

		private void WriteIndent()
		{
			for (int i = 0; i < level; i++)
				writer.Write("  ");
		}

		private void WriteLine()
		{
			writer.WriteLine();
			pos = 0;
		}

		private void WriteTab()
		{
			// Writes two spaces, then pads to the next multiple of eight: from pos 5 it reaches 7
			// and then pads to 8.
			Write("  ");
			while (pos % 8 != 0) Write(" ");
		}

		private void WriteObject(string prefix, object target)
		{
			if (target == null || target is ValueType || target is string)
			{
				WriteIndent();
				Write(prefix);
				WriteValue(target);
				WriteLine();
			}
			else
			{
				if (target is IEnumerable)
				{
					foreach (object item in (IEnumerable)target)
					{
						// A nested collection prints a "..." marker and is expanded one level
						// deeper only while level is below depth; strings are excluded because
						// they are enumerable.
						if (item is IEnumerable && !(item is string))
						{
							WriteIndent();
							Write(prefix);
							Write("...");
							WriteLine();

							if (level < depth)
							{
								level++;
								WriteObject(prefix, item);
								level--;
							}
						}
						else
						{
							// Non-collection items recurse at the same level, so printing a
							// collection's objects does not use up depth.
							WriteObject(prefix, item);
						}
					}
				}
				else
				{
					MemberInfo[] members = target.GetType().
						GetMembers(BindingFlags.Public | BindingFlags.Instance);

					WriteIndent();
					Write(prefix);
					bool propWritten = false;
					foreach (MemberInfo m in members)
					{
						FieldInfo f = m as FieldInfo;
						PropertyInfo p = m as PropertyInfo;
						// Write-only and indexed properties are dropped because they cannot be
						// read without arguments.
						if (p != null && (!p.CanRead || p.GetIndexParameters().Length > 0)) p = null;
						if (f != null || p != null)
						{
							if (propWritten)
							{
								WriteTab();
							}
							else
							{
								propWritten = true;
							}
							Write(m.Name);
							Write("=");
							Type t = f != null ? f.FieldType : p.PropertyType;
							// First pass: value-typed and string members print their value; other
							// members print "..." for enumerable types or "{ }" otherwise,
							// separated by tab stops.
							if (t.IsValueType || t == typeof(string))
							{
								WriteValue(f != null ? f.GetValue(target) :
									p.GetValue(target, null));
							}
							else
							{
								if (typeof(IEnumerable).IsAssignableFrom(t))
								{
									Write("...");
								}
								else
								{
									Write("{ }");
								}
							}
						}
					}
					if (propWritten) WriteLine();

					// Second pass, only below depth: each non-null member that is not a value type
					// or string is dumped one level deeper, with its name and a colon as prefix.
					if (level < depth)
					{
						foreach (MemberInfo m in members)
						{
							FieldInfo f = m as FieldInfo;
							PropertyInfo p = m as PropertyInfo;
							if (p != null && (!p.CanRead || p.GetIndexParameters().Length > 0)) p = null;
							if (f != null || p != null)
							{
								Type t = f != null ? f.FieldType : p.PropertyType;
								if (!(t.IsValueType || t == typeof(string)))
								{
									object value = f != null ? f.GetValue(target) :
										p.GetValue(target, null);
									if (value != null)
									{
										level++;
										WriteObject(m.Name + ": ", value);
										level--;
									}
								}
							}
						}
					}
				}
			}
		}

		private void WriteValue(object o)
		{
			if (o == null)
			{
				Write("null");
			}
			else if (o is DateTime)
			{
				// DateTime is checked before the general value-type case, so it prints as a short
				// date string.
				Write(((DateTime)o).ToShortDateString());
			}
			else if (o is ValueType || o is string)
			{
				Write(o.ToString());
			}
			else if (o is IEnumerable)
			{
				Write("...");
			}
			else
			{
				Write("{ }");
			}
		}
	}
}
