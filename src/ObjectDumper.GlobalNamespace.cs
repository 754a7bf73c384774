/*
 * Prints a readable dump of an object to the console. Values and strings print on one line, and
 * enumerables print element by element. Other objects print as a Name=value line of public fields
 * and properties, followed by nested dumps of their reference-typed members until level reaches
 * depth. level drives indentation, and pos tracks the column for tab alignment.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;

public class ObjectDumper
{
  /// <summary>
  /// Depth 0 shows only the top object's members; nested objects appear as { } or ....
  /// </summary>
  public static void Write(object o) {
    Write(o, 0);
  }
  public static void Write(object o, int depth) {
    ObjectDumper dumper = new ObjectDumper(depth);
    dumper.WriteObject(null, o);
  }
  TextWriter writer;
  /// <summary>
  /// Characters written on the current line through Write; indentation goes straight to writer and
  /// is not counted.
  /// </summary>
  int pos;
  int level;
  int depth;
  private ObjectDumper(int depth) {
    this.writer = Console.Out;
    this.depth = depth;
  }
  private void Write(string s) {
    if (s != null) {
      writer.Write(s);
      pos += s.Length;
    }
  }
  private void WriteIndent() {
    for (int i = 0; i < level; i++) writer.Write("  ");
  }
  private void WriteLine() {
    writer.WriteLine();
    pos = 0;
  }
  /// <summary>
  /// Writes two spaces, then pads to a multiple of 8: from pos 5 it writes three spaces in all,
  /// reaching 8.
  /// </summary>
  private void WriteTab() {
    Write("  ");
    while (pos % 8 != 0) Write(" ");
  }
  private void WriteObject(string prefix, object o) {
    if (o == null || o is ValueType || o is string) {
      WriteIndent();
      Write(prefix);
      WriteValue(o);
      WriteLine();
    }
    else if (o is IEnumerable) {
      // Nested non-string enumerables print ... and are expanded one level deeper only while level
      // is below depth; other elements print at this level with the same prefix.
      foreach (object element in (IEnumerable)o) {
        if (element is IEnumerable && !(element is string)) {
          WriteIndent();
          Write(prefix);
          Write("...");
          WriteLine();
          if (level < depth) {
            level++;
            WriteObject(prefix, element);
            level--;
          }
        }
        else {
          WriteObject(prefix, element);
        }
      }
    }
    else {
      MemberInfo[] members = o.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance) ;
      WriteIndent();
      Write(prefix);
      bool propWritten = false;
      foreach (MemberInfo m in members) {
        FieldInfo f = m as FieldInfo;
        PropertyInfo p = m as PropertyInfo;
        if (f != null || p != null) {
          if (propWritten) {
            WriteTab();
          }
          else {
            propWritten = true;
          }
          Write(m.Name);
          Write("=");
          Type t = f != null ? f.FieldType : p.PropertyType;
          if (t.IsValueType || t == typeof(string)) {
            WriteValue(f != null ? f.GetValue(o) : p.GetValue(o, null));
          }
          else {
            if (typeof(IEnumerable).IsAssignableFrom(t)) {
              Write("...");
            }
            else {
              Write("{ }");
            }
          }
        }
      }
      if (propWritten) WriteLine();
      // Second pass: non-null reference-typed members are dumped one level deeper, prefixed Name:
      // .
      if (level < depth) {
        foreach (MemberInfo m in members) {
          FieldInfo f = m as FieldInfo;
          PropertyInfo p = m as PropertyInfo;
          if (f != null || p != null) {
            Type t = f != null ? f.FieldType : p.PropertyType;
            if (!(t.IsValueType || t == typeof(string))) {
              object value = f != null ? f.GetValue(o) : p.GetValue(o, null);
              if (value != null) {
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
  private void WriteValue(object o) {
    if (o == null) {
      Write("null");
    }
    else if (o is DateTime) {
      // Dates print as short dates, and strings print without quotes.
      Write(((DateTime)o).ToShortDateString());
    }
    else if (o is ValueType || o is string) {
      Write(o.ToString());
    }
    else if (o is IEnumerable) {
      Write("...");
    }
    else {
      Write("{ }");
    }
  }
}
