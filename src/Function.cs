using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Common helpers: clipping, invariant parsing, reflection access, I/Q and bit packing, compression.
	/// </summary>
	public static class Function
	{
		#region Clip

		public static double Clip(double value, double min, double max)
		{
			// NaN fails both comparisons and is returned unchanged. If min > max, a value below
			// min returns min. Example: Clip(5, 0, 3) gives 3.
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		/// <summary>
		/// Rounds value to a multiple of resolution, then limits it to [min, max].
		/// </summary>
		public static double Clip(double value, double min, double max, double resolution)
		{
			// Rounding happens before limiting, so a min or max off the grid can give an off-grid
			// result. A resolution of zero or less skips rounding, and so do NaN and infinity.
			if (resolution > 0 && !double.IsNaN(value) && !double.IsInfinity(value))
				value = Math.Round(value / resolution) * resolution;
			return Clip(value, min, max);
		}

		public static int Clip(int value, int min, int max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static int Clip(int value, int min, int max, int step)
		{
			// Math.Round sends midpoints to the even multiple. Clip(25, 0, 100, 10) rounds 2.5 to
			// 2 and gives 20; Clip(35, 0, 100, 10) gives 40. A step of 1 or less leaves the value
			// unrounded.
			if (step > 1)
				value = (int)(Math.Round((double)value / step) * step);
			return Clip(value, min, max);
		}

		#endregion

		#region Parsing

		public static int ToInt32(string text, int failedValue)
		{
			int result;
			// NumberStyles.Integer allows surrounding whitespace and a leading sign, but no
			// separators. Overflow also returns failedValue: ToInt32("2147483648", -1) gives -1.
			if (!string.IsNullOrEmpty(text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return failedValue;
		}

		public static long ToInt64(string text, long failedValue)
		{
			long result;
			if (!string.IsNullOrEmpty(text) && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return failedValue;
		}

		public static double ToDouble(string text, double failedValue)
		{
			double result;
			// NumberStyles.Float accepts a decimal point and an exponent but not thousands
			// separators: "1e3" gives 1000, while "1,000" gives failedValue.
			if (!string.IsNullOrEmpty(text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return failedValue;
		}

		#endregion

		#region Reflection

		private static Type[] GetArgumentTypes(object[] args)
		{
			if (args == null) return Type.EmptyTypes;
			// Null has no runtime type, so a null argument is looked up as object.
			return args.Select(a => a == null ? typeof(object) : a.GetType()).ToArray();
		}

		/// <summary>
		/// Calls the public static overload of <paramref name="type"/> chosen by the runtime types of the arguments.
		/// </summary>
		public static object StaticInvoke(Type type, string methodName, object[] args)
		{
			if (type == null) throw new ArgumentNullException("type");
			MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static, null, GetArgumentTypes(args), null);
			// A failed lookup throws instead of returning null, so callers never invoke a null
			// method.
			if (method == null) throw new MissingMethodException(type.FullName, methodName);
			return method.Invoke(null, args);
		}

		private static PropertyInfo FindProperty(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
			try
			{
				// An AmbiguousMatchException is thrown when a derived class hides a property with
				// 'new' or when indexers overload the name.
				return type.GetProperty(name, flags);
			}
			catch (AmbiguousMatchException)
			{
				// A property hidden with 'new' (or an indexer overload): take the most derived one.
				for (Type t = type; t != null; t = t.BaseType)
				{
					// DeclaredOnly searches one level at a time from the runtime type toward
					// object, so the first match is the most derived declaration. Indexers are
					// excluded.
					PropertyInfo p = t.GetProperties(flags | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
					if (p != null) return p;
				}
				// Reached when only indexers carry the name.
				return null;
			}
		}

		/// <summary>
		/// Reads a property by reflection; null if the target or the property is missing.
		/// </summary>
		public static object GetProperty(object target, string name)
		{
			if (target == null || string.IsNullOrEmpty(name)) return null;
			PropertyInfo p = FindProperty(target.GetType(), name);
			if (p == null || !p.CanRead) return null;
			// GetGetMethod(true) includes non-public getters. A static property is read with a
			// null target.
			return p.GetValue(p.GetGetMethod(true).IsStatic ? null : target, null);
		}

		public static void SetProperty(object target, string name, object value)
		{
			if (target == null) throw new ArgumentNullException("target");
			PropertyInfo p = FindProperty(target.GetType(), name);
			if (p == null) throw new MissingMemberException(target.GetType().FullName, name);
			// No CanWrite check is made here, so a property without a setter makes SetValue throw.
			p.SetValue(target, value, null);
		}

		public static Enum[] GetEnumValues(Type enumType)
		{
			if (enumType == null) throw new ArgumentNullException("enumType");
			return Enum.GetValues(enumType).Cast<Enum>().ToArray();
		}

		public static object CreateInstance(Type type, object[] args)
		{
			if (type == null) throw new ArgumentNullException("type");
			return Activator.CreateInstance(type, args);
		}

		/// <summary>
		/// Invokes an instance method by name, the overload chosen by the argument types; null for void.
		/// </summary>
		public static object Invoke(object target, string methodName, object[] args)
		{
			if (target == null) throw new ArgumentNullException("target");
			// Only public instance methods are bound. A void method yields null.
			return target.GetType().InvokeMember(methodName,
				BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, target, args, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Attributes of a property including those of the properties it overrides; the array's type is attributeType[].
		/// </summary>
		public static object[] FindPropertyCustomAttributes(PropertyInfo property, Type attributeType)
		{
			if (property == null) throw new ArgumentNullException("property");
			if (attributeType == null) throw new ArgumentNullException("attributeType");
			// Attribute.GetCustomAttributes with inherit true also walks the overridden base
			// properties, which PropertyInfo.GetCustomAttributes does not.
			Attribute[] found = Attribute.GetCustomAttributes(property, attributeType, true);
			// Copying into an array of attributeType lets callers cast the result to, say,
			// DefaultStringAttribute[].
			Array result = Array.CreateInstance(attributeType, found.Length);
			Array.Copy(found, result, found.Length);
			return (object[])result;
		}

		/// <summary>
		/// Copies the public read/write properties of source to the same-named properties of destination.
		/// </summary>
		public static void CopyProperty(object source, object destination)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			Type destinationType = destination.GetType();
			foreach (PropertyInfo p in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				// Indexers and properties without a public getter and setter are skipped.
				if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length != 0) continue;
				if (p.GetGetMethod() == null || p.GetSetMethod() == null) continue;
				// When the types match, the source PropertyInfo is reused. Otherwise the name
				// lookup may find a non-public property, which the public-setter check below then
				// rejects.
				PropertyInfo d = destinationType == p.ReflectedType ? p : FindProperty(destinationType, p.Name);
				if (d == null || !d.CanWrite || d.GetSetMethod() == null || d.GetIndexParameters().Length != 0) continue;
				object value = p.GetValue(source, null);
				// A value whose type does not fit is skipped without error.
				if (value != null && !d.PropertyType.IsInstanceOfType(value)) continue;
				d.SetValue(destination, value, null);
			}
		}

		/// <summary>
		/// Sets every writable property to its DefaultValueAttribute value, else to its PresetValueAttribute value,
		/// in nested settings and collection items too.
		/// </summary>
		public static void PresetValue(object settings)
		{
			if (settings == null) throw new ArgumentNullException("settings");
			foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(settings))
			{
				if (pd.IsReadOnly) continue;
				object value;
				var defaultValue = pd.Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
				var presetValue = pd.Attributes[typeof(PresetValueAttribute)] as PresetValueAttribute;
				// DefaultValueAttribute takes precedence over PresetValueAttribute. A property
				// with neither keeps its current value.
				if (defaultValue != null)
					value = defaultValue.Value;
				else if (presetValue != null)
					value = presetValue.Value;
				else
					continue;

				// A Nullable<T> property is matched against T.
				Type type = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
				if (value != null && !type.IsInstanceOfType(value))
				{
					// Conversion order: text goes through the property's converter, an enum
					// property takes its value through Enum.ToObject, and anything else goes
					// through ChangeType. Example: DefaultValue(1) on a double property becomes
					// 1.0.
					if (value is string && pd.Converter != null && pd.Converter.CanConvertFrom(typeof(string)))
						value = pd.Converter.ConvertFromInvariantString((string)value);
					else if (type.IsEnum)
						value = Enum.ToObject(type, value);
					else
						value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}
				pd.SetValue(settings, value);
			}

			// Nested settings and collection items are preset as Project.InspectDefaultValue walks them;
			// strings and instruments are skipped, because an instrument's getters query the device.
			foreach (PropertyInfo pi in ReflectionCache.GetProperties(settings.GetType()))
			{
				// Strings, value types and indexers are leaves, already handled above. Every other
				// property's getter is called.
				if (pi.PropertyType == typeof(string) || pi.PropertyType.IsValueType || pi.GetIndexParameters().Length > 0) continue;
				object value = pi.GetValue(settings, null);
				var items = value as System.Collections.ICollection;
				// A collection is preset item by item. Any other value is wrapped in a one-element
				// array so the same loop handles it.
				foreach (object item in items != null ? items.Cast<object>() : new[] { value })
				{
					if (item != null && item.GetType().IsClass && !(item is string) && !(item is Instrument))
						PresetValue(item);
				}
			}
		}

		#endregion

		#region Waveform data

		/// <summary>
		/// Writes count samples as big-endian int16 I then Q, (short)(x * scale * 32767), 4 bytes per sample.
		/// </summary>
		public static void ComplexArrayToWaveform(Complex[] source, int sourceIndex, byte[] destination, int destinationIndex, int count, double scale)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			int k = destinationIndex;
			for (int i = sourceIndex; i < sourceIndex + count; i++)
			{
				// Each sample advances k by 4. The destination needs count * 4 bytes from
				// destinationIndex, or indexing throws.
				k = PutSample(destination, k, source[i], scale);
			}
		}

		public static void ComplexArrayToWaveform(SpannedArray<Complex> source, int sourceIndex, byte[] destination, int destinationIndex, int count, double scale)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			int k = destinationIndex;
			for (int i = sourceIndex; i < sourceIndex + count; i++)
			{
				k = PutSample(destination, k, source[i], scale);
			}
		}

		private static int PutSample(byte[] destination, int k, Complex c, double scale)
		{
			// The cast truncates toward zero: Real 0.5 at scale 1 gives 16383.5, then 16383
			// (0x3FFF).
			short re = (short)(c.Real * scale * 32767);
			short im = (short)(c.Imaginary * scale * 32767);
			// The high byte is written first, so 0x3FFF is stored as 0x3F, 0xFF.
			destination[k++] = (byte)(re >> 8);
			destination[k++] = (byte)re;
			destination[k++] = (byte)(im >> 8);
			destination[k++] = (byte)im;
			return k;
		}

		/// <summary>
		/// RMS of big-endian int16 I/Q pairs (full scale = 1). With markers, only the samples whose
		/// marker byte has bit markerIndex set are counted.
		/// </summary>
		public static double CalculateRms(byte[] iq, byte[] markers, int markerIndex)
		{
			if (iq == null) throw new ArgumentNullException("iq");
			double sum = 0;
			long n = 0;
			// Only whole 4-byte samples count; 1 to 3 trailing bytes are ignored.
			int samples = iq.Length >> 2;
			for (int i = 0; i < samples; i++)
			{
				// Sample i uses marker byte i. Samples beyond the marker array are excluded. With
				// markerIndex 2, a marker byte of 0x05 has bit 0x04 set, so the sample is counted.
				if (markers != null && (i >= markers.Length || (markers[i] & (1 << markerIndex)) == 0))
					continue;
				sum += SamplePower(iq, i << 2);
				n++;
			}
			// With no samples counted the result is 0, not NaN from 0/0.
			return n == 0 ? 0 : Math.Sqrt(sum / n);
		}

		/// <summary>
		/// RMS of a WFM1 file (big-endian int16 I/Q pairs, full scale = 1).
		/// </summary>
		public static double CalculateRms(Stream waveformFile)
		{
			if (waveformFile == null) throw new ArgumentNullException("waveformFile");
			byte[] buffer = new byte[1 << 16];
			int filled = 0;
			double sum = 0;
			long n = 0;
			int read;
			while ((read = waveformFile.Read(buffer, filled, buffer.Length - filled)) > 0)
			{
				filled += read;
				// whole is filled rounded down to a multiple of 4: 10 bytes give 8 bytes, that is
				// 2 samples, with 2 left over.
				int whole = filled & ~3;
				for (int k = 0; k < whole; k += 4)
				{
					sum += SamplePower(buffer, k);
					n++;
				}
				filled -= whole;
				// Leftover bytes move to the front, and the next Read completes them. Leftover
				// bytes still present at end of stream are ignored.
				if (filled > 0) Buffer.BlockCopy(buffer, whole, buffer, 0, filled);
			}
			return n == 0 ? 0 : Math.Sqrt(sum / n);
		}

		private static double SamplePower(byte[] data, int k)
		{
			// Joining the bytes gives 0 to 65535. The short cast makes it signed, so 0xFFFF is -1.
			// 0x7FFF maps to 1.0 and 0x8000 to about -1.00003.
			double re = (short)((data[k] << 8) | data[k + 1]) / 32767.0;
			double im = (short)((data[k + 2] << 8) | data[k + 3]) / 32767.0;
			return re * re + im * im;
		}

		/// <summary>
		/// Mean power: sum of |z|^2 divided by the number of samples.
		/// </summary>
		public static double GetPower(SpannedArray<Complex> array)
		{
			if (array == null) throw new ArgumentNullException("array");
			if (array.Length == 0) return 0;
			double sum = 0;
			for (int i = 0; i < array.Length; i++)
			{
				Complex c = array[i];
				sum += c.Real * c.Real + c.Imaginary * c.Imaginary;
			}
			// This is mean power; its square root is the RMS.
			return sum / array.Length;
		}

		/// <summary>
		/// Raw copy of Complex values (16 bytes each: Real then Imaginary, native doubles) into bytes.
		/// </summary>
		public static unsafe void Copy(Complex[] source, int sourceIndex, byte[] destination, int destinationIndex, int byteCount)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			// Bounds are checked in bytes at 16 per Complex, using long so large arrays cannot
			// overflow. byteCount need not be a multiple of 16, so a partial value can be copied.
			if (byteCount < 0 || (long)sourceIndex * 16 + byteCount > (long)source.Length * 16 || destinationIndex + byteCount > destination.Length)
				throw new ArgumentOutOfRangeException("byteCount");
			if (byteCount == 0) return;
			fixed (Complex* s = source)
			fixed (byte* d = destination)
			{
				// Adding sourceIndex to a Complex pointer advances 16 bytes per element. The bytes
				// keep the machine's native order.
				Buffer.MemoryCopy((byte*)(s + sourceIndex), d + destinationIndex, destination.Length - destinationIndex, byteCount);
			}
		}

		public static unsafe void Copy(byte[] source, int sourceIndex, Complex[] destination, int destinationIndex, int byteCount)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			if (byteCount < 0 || sourceIndex + byteCount > source.Length || (long)destinationIndex * 16 + byteCount > (long)destination.Length * 16)
				throw new ArgumentOutOfRangeException("byteCount");
			if (byteCount == 0) return;
			fixed (byte* s = source)
			fixed (Complex* d = destination)
			{
				// The capacity argument is the destination's remaining room in bytes.
				Buffer.MemoryCopy(s + sourceIndex, (byte*)(d + destinationIndex), ((long)destination.Length - destinationIndex) * 16, byteCount);
			}
		}

		#endregion

		#region Bits and bytes

		/// <summary>
		/// Packs 8 bit-bytes (0/1, most significant bit first) into each byte of <paramref name="bytes"/>.
		/// </summary>
		public static void BitToByteConvert(byte[] bits, byte[] bytes)
		{
			if (bits == null) throw new ArgumentNullException("bits");
			if (bytes == null) throw new ArgumentNullException("bytes");
			for (int i = 0; i < bytes.Length; i++)
			{
				int value = 0;
				int k = i << 3;
				for (int j = 0; j < 8; j++)
				{
					value <<= 1;
					// Any nonzero bit-byte counts as 1. Bits past the end of the array read as 0,
					// so a short last group is padded at the low end.
					if (k + j < bits.Length && bits[k + j] != 0) value |= 1;
				}
				bytes[i] = (byte)value;
			}
		}

		public static byte[] BitToByteConvert(byte[] bits)
		{
			if (bits == null) throw new ArgumentNullException("bits");
			// An incomplete last group is dropped: 13 bits give 1 byte.
			byte[] bytes = new byte[bits.Length >> 3];
			BitToByteConvert(bits, bytes);
			return bytes;
		}

		/// <summary>
		/// Expands each byte into 8 bit-bytes (0/1, most significant bit first).
		/// </summary>
		public static void ByteToBitConvert(byte[] bytes, byte[] bits)
		{
			if (bytes == null) throw new ArgumentNullException("bytes");
			if (bits == null) throw new ArgumentNullException("bits");
			// Only bytes whose 8 bits fit are expanded: with 20 bit slots, 2 bytes fill bits 0 to
			// 15 and bits 16 to 19 are left untouched.
			int count = Math.Min(bytes.Length, bits.Length >> 3);
			for (int i = 0; i < count; i++)
			{
				int value = bytes[i];
				int k = i << 3;
				for (int j = 0; j < 8; j++)
				{
					// j = 0 takes bit 7, so 0xA0 expands to 1, 0, 1, 0, 0, 0, 0, 0.
					bits[k + j] = (byte)((value >> (7 - j)) & 1);
				}
			}
		}

		/// <summary>
		/// One byte per point, bit i taken from plane i (a 0/1 byte per point); null planes are skipped.
		/// </summary>
		public static byte[] GetMarker(byte[][] planes)
		{
			if (planes == null) throw new ArgumentNullException("planes");
			int length = 0;
			foreach (byte[] plane in planes)
			{
				// The output is as long as the longest plane; shorter planes leave zero bits past
				// their end.
				if (plane != null && plane.Length > length) length = plane.Length;
			}
			byte[] markers = new byte[length];
			// Only the first 8 planes fit into a byte; later planes are ignored.
			for (int i = 0; i < planes.Length && i < 8; i++)
			{
				byte[] plane = planes[i];
				if (plane == null) continue;
				for (int k = 0; k < plane.Length; k++)
				{
					// Nonzero entries at point k in planes 0 and 2 give markers[k] = 0x05.
					if (plane[k] != 0) markers[k] |= (byte)(1 << i);
				}
			}
			return markers;
		}

		public static byte[] Combine(byte[] first, byte[] second)
		{
			if (first == null) throw new ArgumentNullException("first");
			if (second == null) throw new ArgumentNullException("second");
			byte[] result = new byte[first.Length + second.Length];
			Buffer.BlockCopy(first, 0, result, 0, first.Length);
			Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
			return result;
		}

		public static byte[] SubArray(byte[] source, int start, int length)
		{
			if (source == null) throw new ArgumentNullException("source");
			byte[] result = new byte[length];
			Buffer.BlockCopy(source, start, result, 0, length);
			return result;
		}

		#endregion

		#region Misc

		public static void GC()
		{
			System.GC.Collect();
			// Memory held by the finalized objects is freed only by a later collection.
			System.GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// GZip-compresses the whole of source (from offset 0) into destination.
		/// </summary>
		public static void Compress(Stream source, Stream destination)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			// Rewinding means source must be seekable, and the whole stream is compressed whatever
			// its position was.
			source.Position = 0;
			// leaveOpen keeps destination usable afterwards. Disposing the GZipStream writes the
			// footer, so destination is complete only after this block.
			using (var zip = new GZipStream(destination, CompressionMode.Compress, true))
			{
				source.CopyTo(zip);
			}
		}

		public static byte[] Decompress(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			using (var input = new MemoryStream(data))
			using (var zip = new GZipStream(input, CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				// The whole decompressed content is held in memory before ToArray copies it out.
				zip.CopyTo(output);
				return output.ToArray();
			}
		}

		#endregion
	}
}
