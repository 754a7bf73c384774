using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Collections.Generic;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// A class of methods provides a help to print objects to console or files.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public sealed class Tools
	{
		private Tools()
		{
		}

        /// <summary>
        /// Writes a value through action: arrays of rank 2 or more are printed in the natural
        /// dimension order, other collections are printed item by item followed by the separator
        /// and a final newline, and single values are passed straight through.
        /// </summary>
        public static void DisplayValue(object value, Action<object> action, string separator)
        {
            if (action == null)
                return;

            IEnumerable collection = value is string ? null : value as IEnumerable;
            if (collection != null)
            {
				Array arrayObj = value as Array;
				if (arrayObj != null && arrayObj.Rank > 1)
				{
					// Identity order {0,1,...}, so the last dimension varies fastest.
					int[] order = new int[arrayObj.Rank];
					for (int i = 0; i < order.Length; i++)
					{
						order[i] = i;
					}
					int[] idx = new int[arrayObj.Rank];
					Array.Clear(idx, 0, idx.Length);
					DisplayInOrder(arrayObj, order, 0, idx, action);
				}
				else
				{
					foreach (object item in collection)
					{
						action(item);
						action(separator);
					}
					action("\n");
				}
            }
            else
            {
                action(value);
            }
        }

		/// <summary>
		/// Same as the overload above, but order lists the dimensions from outermost to innermost
		/// and must hold exactly Rank entries.
		/// </summary>
		public static void DisplayValue(object value, Action<object> action, string separator, int[] order)
		{
			if (action == null)
				return;

			ICollection collection = value as ICollection;
			if (collection != null)
			{
				Array arrayObj = collection as Array;
				if (arrayObj != null && arrayObj.Rank > 1)
				{
					int[] idx = new int[arrayObj.Rank];
					Array.Clear(idx, 0, idx.Length);
					DisplayInOrder(arrayObj, order, 0, idx, action);
				}
				else
				{
					foreach (object item in collection)
					{
						action(item);
						action(separator);
					}
					action("\n");
				}
			}
			else
			{
				action(value);
			}
		}

		private static void DisplayInOrder(Array data, int[] order, int current, int[] ix, Action<object> deleDisplay)
		{
			// The last two dimensions in order form a printed table: the second-to-last selects
			// the row, the last selects the column.
			if (current == order.Length - 2)
			{
				for (int i = 0; i < data.GetLength(order[current]); i++)
				{
					ix[order[current]] = i;
					// Each row is gathered first so it prints as one space-separated line.
					ArrayList items = new ArrayList();
					for (int j = 0; j < data.GetLength(order[current + 1]); j++)
					{
						ix[order[current + 1]] = j;
						items.Add(data.GetValue(ix));
					}
					DisplayValue(items, deleDisplay, " ");
				}
			}
			else
			{
				// Outer dimensions print a header built from the array type name with the current
				// index inserted before the comma for that dimension; for example, for a rank-3
				// array the type name has two commas.
				string fullName = data.GetType().ToString();
				int insertPos = 0;
				// Finds the (order[current]+1)-th comma in the type name, or the closing bracket for
				// the last dimension; the header index is inserted at that position.
				for (int i = 0; i < order[current] + 1; i++)
				{
					insertPos = fullName.IndexOf(",", insertPos + 1, StringComparison.Ordinal);
				}
				if (insertPos < 0)
				{
					insertPos = fullName.LastIndexOf(']');
				}
				for (int i = 0; i < data.GetLength(order[current]); i++)
				{
					string replacedName = fullName.Insert(insertPos, i.ToString(CultureInfo.InvariantCulture));
					string title = string.Format(CultureInfo.InvariantCulture, "-------------- {0} --------------\n", replacedName);
					DisplayValue(title, deleDisplay, "\r\n");
					// The index for this dimension is set before recursing, so the deeper levels
					// read the elements at this position.
					ix[order[current]] = i;
					DisplayInOrder(data, order, current + 1, ix, deleDisplay);
				}
			}
		}

		/// <summary>
		/// Displays details about the current instance of an object to the console window.
		/// </summary>
		/// <param name="value">The object to be displayed.</param>
		public static void Display(object value)
		{
			Action<object> action = Console.Write;
			DisplayValue(value, action, " ");
		}

		/// <summary>
		/// Displays details about the current instance of an object to the console window.
		/// </summary>
		/// <param name="value">The object to be displayed.</param>
		/// <param name="order">the order of indexes differ from the C# array indexes.</param>
		public static void Display(object value, int[] order)
		{
			Action<object> action = Console.Write;
			DisplayValue(value, action, " ", order);
		}

		/// <summary>
		/// Displays details about two instance of an object to the console window.
		/// </summary>
		/// <param name="first">Display with the first column.</param>
		/// <param name="second">Display with the second column.</param>
		public static void Display(object first, object second)
		{
			Display(first, 0, second, 0, 0);
		}

		/// <summary>
		/// Displays details about two instance of an object to the console window.
		/// </summary>
		/// <param name="first">Display with the first column.</param>
		/// <param name="firstIndex">start index in the first collection.</param>
		/// <param name="second">Display with the second column</param>
		/// <param name="secondIndex">start index in the second collection.</param>
		/// <param name="length">how many elements will be displayed.</param>
		public static void Display(object first, int firstIndex, object second, int secondIndex, int length)
		{
			IList one = first as IList;
			IList two = second as IList;
			if (one != null && two != null)
			{
				if (length <= 0)
				{
					// A length of zero or less shows the common length of both lists counted from
					// their start offsets.
					length = Math.Min(one.Count - firstIndex, two.Count - secondIndex);
				}
				for (int i = 0; i < length; i++)
				{
					// Every index from firstIndex or secondIndex up to length minus one must exist
					// in the list, or the indexer throws.
					Console.WriteLine("{0}  \t{1}", one[firstIndex + i], two[secondIndex + i]);
				}
			}
			else
			{
				Console.WriteLine("{0}  \t{1}", first, second);
			}
		}

		/// <summary>
		/// Displays details about an instance to the console window.
		/// </summary>
		/// <param name="value">The object to be displayed.</param>
		/// <param name="index">Start index.</param>
		/// <param name="length">The number of data displayed</param>
		public static void Display(object value, int index, int length)
		{
			Action<object> action = Console.Write;
			ICollection c = value as ICollection;
			if (c != null)
			{
				ArrayList al = new ArrayList(c);
				ArrayList newCol = new ArrayList(length);
				// The end is clamped to the collection size, so a range that runs past the end
				// shows only the elements that exist.
				int count = Math.Min(index + length, al.Count);
				for (int i = index; i < count; i++)
				{
					newCol.Add(al[i]);
				}
				DisplayValue(newCol, action, " ");
			}
			else
			{
				DisplayValue(value, action, "\n");
			}
		}

		/// <summary>
		/// Displays details about an instance to the console window with the bit segments.
		/// </summary>
		/// <param name="value">The value or collection of values to be displayed.</param>
		/// <param name="n">The length of the bit segment.</param>
		/// <param name="firstMsb">True, if most significant bit is displayed first.</param>
		public static void DisplayBin(object value, int n, bool firstMsb)
		{
			if (value is ICollection)
			{
				foreach (object item in (ICollection)value)
				{
					DisplayOneBin(item, n, firstMsb);
				}
			}
			else
			{
				DisplayOneBin(value, n, firstMsb);
			}
		}

		private static void DisplayOneBin(object item, int length, bool firstMsb)
		{
			if (item is ValueType)
			{
				ulong value;
				if (item is byte)
				{
					byte dataSingle = (byte)item;
					value = dataSingle;
				}
				else if (item is short)
				{
					short dataSingle = (short)item;
					// Negative signed values are sign-extended to 64 bits, so their high bits
					// print as 1.
					value = (ulong)dataSingle;
				}
				else if (item is int)
				{
					int dataSingle = (int)item;
					value = (ulong)dataSingle;
				}
				else if (item is ushort)
				{
					ushort dataSingle = (ushort)item;
					value = dataSingle;
				}
				else if (item is uint)
				{
					uint dataSingle = (uint)item;
					value = dataSingle;
				}
				else if (item is ulong)
				{
					ulong dataSingle = (ulong)item;
					value = dataSingle;
				}
				else
				{
					// Only integer types are accepted; other value types throw, and reference
					// types print nothing.
					string message = string.Format(CultureInfo.InvariantCulture,
						"Invalid value type.");
					throw new ArgumentException(message, "item");
				}

				// Shows the low length bits one per element; for example, 5 with length 4 and MSB
				// first prints 0 1 0 1.
				byte[] b = new byte[length];
				if (firstMsb)
				{
					int j = 0;
					for (int i = b.Length - 1; i >= 0; i--)
					{
						b[j++] = (byte)((value >> i) & 0x1);
					}
				}
				else
				{
					int j = 0;
                    for (int i = 0; i < b.Length; i++)
					{
						b[j++] = (byte)((value >> i) & 0x1);
					}
				}

				Display(b);
			}
		}

		/// <summary>
		/// Displays details about an instance to the console window.
		/// </summary>
		/// <param name="value">The object to be displayed.</param>
		public static void DisplayLine(object value)
		{
			Action<object> action = Console.Write;
			DisplayValue(value, action, "\n");
		}

		/// <summary>
		/// Displays details about an instance to the console window.
		/// </summary>
		/// <param name="data">Display with the first column, a structure or an array of structures.</param>
		public static void DisplayHex(object data)
		{
			DisplayHex(data, true);
		}

		/// <summary>
		/// Displays details about an instance to the console window.
		/// </summary>
		/// <param name="data">Display with the first column, a structure or an array of structures.</param>
		/// <param name="msbFirst">True, if most significant bit is displayed first.</param>
		public static void DisplayHex(object data, bool msbFirst)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			Array arrayObj = data as Array;
			if (arrayObj != null && arrayObj.Length > 0)
			{
				// The first element decides the path: when it is an array, each element is dumped
				// as its own array; otherwise the array is taken as flat blittable values.
				object itemValue = arrayObj.GetValue(0);
				Array itemArrayObj = itemValue as Array;
				if (itemArrayObj != null)
				{
					for (int i = 0; i < arrayObj.Length; i++)
					{
						DisplayHex(arrayObj.GetValue(i));
					}
				}
				else
				{
					// Buffer.BlockCopy requires an array of primitives, and Marshal.SizeOf of the
					// first element gives the size of each element.
					int sizeOf = Marshal.SizeOf(itemValue);
					byte[] newData = new byte[arrayObj.Length * sizeOf];
					Buffer.BlockCopy(arrayObj, 0, newData, 0, newData.Length);
					if (msbFirst)
					{
						// Reversing each element's bytes turns a little-endian layout into
						// MSB-first; for example, the short 0x1234 prints as 12 34 instead of 34
						// 12.
						for (int i = 0; i < arrayObj.Length; i++)
							Array.Reverse(newData, i * sizeOf, sizeOf);
					}
					DisplayHex(newData);
				}

			}
		}

		/// <summary>
		/// Displays byte array for debugging.
		/// </summary>
		/// <param name="data">a byte array.</param>
		public static void DisplayHex(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			int iCount = 0;
			foreach (byte b in data)
			{
				Console.Write("{0:X2} ", b);
				// Sixteen bytes per line, with an extra gap after the eighth byte.
				iCount = (iCount + 1) % 16;
				if (iCount == 8)
				{
					Console.Write("  ");
				}
				if (iCount == 0)
				{
					Console.WriteLine();
				}
			}
			Console.WriteLine();

		}

		/// <summary>
		/// Displays all fields of an object.
		/// </summary>
		/// <param name="value">An object.</param>
		public static void PrintField(object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			Type objectType = value.GetType();
			FieldInfo[] fieldInfos = objectType.GetFields((BindingFlags.Public | BindingFlags.Instance));
			PropertyInfo[] propertyinfos;
			foreach (FieldInfo sInfo in fieldInfos)
			{
				Console.Write(sInfo.Name);
				Console.Write(" \t");
				object sValue = sInfo.GetValue(value);
				if (sValue != null)
				{
					Display(sValue);
					Console.WriteLine();
				}
				else
				{
					Console.WriteLine("<undefined value>");
				}
			}
			Console.WriteLine();
			// Properties come from ReflectionCache and not from GetProperties, so the set listed
			// depends on that cache.
			propertyinfos =	ReflectionCache.GetProperties(objectType);

			foreach (PropertyInfo sInfo in propertyinfos)
			{
				Console.Write(sInfo.Name);
				Console.Write(" \t");
				object sValue = sInfo.GetValue(value, null);
				if (sValue != null)
				{
					Display(sValue);
					Console.WriteLine();
				}
				else
				{
					Console.WriteLine("<undefined value>");
				}
			}
			Console.WriteLine();
		}

		/// <summary>
		/// Dumps a collection of object, structure or a single one to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">can be String, CDataColl, CDataStruct.</param>
		public static void Dump(string path, object value)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			Dump(path, value, "\r\n");
		}

		/// <summary>
		/// Dumps a collection of object, structure or a single one to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">can be String, CDataColl, CDataStruct.</param>
		/// <param name="separator">seperator used between each object.</param>
		public static void Dump(string path, object value, string separator)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			// Overwrites any existing file; the Append overloads add to it instead.
			using (StreamWriter writer = new StreamWriter(path))
			{
				Action<object> action = writer.Write;
				DisplayValue(value, action, separator);
			}
		}

		/// <summary>
		/// Dumps a collection of object, structure or a single one to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">can be String, CDataColl, CDataStruct.</param>
		/// <param name="order">the order of indexes differ from the C# array indexes.</param>
		public static void Dump(string path, object value, int[] order)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			Dump(path, value, order, " ");
		}

		/// <summary>
		/// Dumps a collection of object, structure or a single one to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">can be String, CDataColl, CDataStruct.</param>
		/// <param name="order">the order of indexes differ from the C# array indexes.</param>
		/// <param name="separator">seperator used between each object.</param>
		public static void Dump(string path, object value, int[] order, string separator)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			using (StreamWriter writer = new StreamWriter(path))
			{
				Action<object> action = writer.Write;
				DisplayValue(value, action, separator, order);
			}
		}

		/// <summary>
		/// Dumps a byte array to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="data">a byte array will be saved in a file.</param>
		public static void DumpBin(string path, byte[] data)
		{
			WriteBytes(path, data);
		}

		/// <summary>
		/// Create a file with a byte array.
		/// </summary>
		/// <param name="path">a file name.</param>
		/// <param name="value">a byte array will be saved in a file.</param>
		public static void WriteBytes(string path, byte[] value)
		{
			if (value == null)
			{
                throw new ArgumentNullException("value");
			}

			// FileMode.Create truncates an existing file; other processes can still read it while
			// it is being written.
			using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				fileStream.Write(value, 0, value.Length);
			}
		}

		/// <summary>
		/// Appends a collection of an object to a existed file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">String, CDataColl, CDataStruct : value can be.</param>
		public static void Append(string path, object value)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			Append(path, value, "\r\n");
		}

		/// <summary>
		/// Appends a collection of an object to a existed file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">String, CDataColl, CDataStruct : value can be.</param>
		/// <param name="separator">seperator used between each object.</param>
		public static void Append(string path, object value, string separator)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			using (StreamWriter writer = new StreamWriter(path, true))
			{
				Action<object> action = writer.Write;
				DisplayValue(value, action, separator);
			}
		}

		/// <summary>
		/// Appends a collection of an object to a existed file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">can be String, CDataColl, CDataStruct.</param>
		/// <param name="order">order: the order of indexes differ from the C# array indexes.</param>
		public static void Append(string path, object value, int[] order)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			Append(path, value, order, " ");
		}

		/// <summary>
		/// Appends a collection of an object to a existed file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="value">can be String, CDataColl, CDataStruct.</param>
		/// <param name="order">the order of indexes differ from the C# array indexes.</param>
		/// <param name="separator">seperator used between each object.</param>
		public static void Append(string path, object value, int[] order, string separator)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			using (StreamWriter writer = new StreamWriter(path, true))
			{
				Action<object> action = writer.Write;
				DisplayValue(value, action, separator, order);
			}
		}

		/// <summary>
		/// Appends a byte array to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="data">a byte array to append.</param>
		public static void AppendBytes(string path, byte[] data)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			// A null data array is not checked here; BinaryWriter.Write throws for it.
			using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Append, FileAccess.Write)))
			{
				writer.Write(data);
			}
		}

		/// <summary>
		/// Writes an object, or each item of a collection, as lines to a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="data">An object or a collection to be written.</param>
		public static void WriteFile(string path, object data)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			using (StreamWriter writer = new StreamWriter(path))
			{
				ICollection colls = data as ICollection;
				if (colls != null)
				{
					foreach (object item in colls)
					{
						// Each item goes on its own line using its ToString text.
						writer.WriteLine(item);
					}
				}
				else
				{
					writer.WriteLine(data);
				}
			}
		}

		/// <summary>
		/// Reads a number of bytes from a file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="count">the maximum number of bytes read from the file.</param>
		public static byte[] ReadBytes(string path, int count)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (count < 0)
				throw new ArgumentException("count should not be less than zero.");

			FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			// Reads no more than the file holds; count is the upper limit.
			int bytesCount = Convert.ToInt32(Math.Min(fileStream.Length, count));
			byte[] bytes;
			using (BinaryReader reader = new BinaryReader(fileStream))
			{
				bytes = reader.ReadBytes(bytesCount);
			}
			return bytes;
		}

		/// <summary>
		/// Reads whole binary file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <returns> a byte array </returns>
		public static byte[] ReadBytes(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			byte[] bytes = new byte[0];
			// A missing file yields an empty array, where the count overload throws instead.
			if (File.Exists(path))
			{
				FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
				BinaryReader reader = new BinaryReader(fileStream);
				// The file length is cast to int, so a file larger than int.MaxValue bytes
				// overflows the count.
				int bytesCount = (int)fileStream.Length;
				using (reader)
				{
					bytes = reader.ReadBytes(bytesCount);
				}
			}
			return bytes;
		}

		/// <summary>
		/// Reads whole text file.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <returns> a string array </returns>
		public static string[] ReadTextFile(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			string[] strArray = null;
			using (StreamReader reader = new StreamReader(path))
			{
				List<string> strList = new List<string>();
				string strLine;
				while ((strLine = reader.ReadLine()) != null)
				{
					strList.Add(strLine);
				}
				strArray = new string[strList.Count];
				strList.CopyTo(strArray, 0);
			}
			return strArray;
		}

	}
}
