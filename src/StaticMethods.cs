using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Process-wide helpers: culture of worker threads, temp paths, free memory, directories.
	/// </summary>
	public static class StaticMethods
	{
		// The culture of the thread that first touched the class (the application's thread).
		private static readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		private static readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

		/// <summary>
		/// Gives the calling thread (e.g. a WCF pool thread) the application's culture.
		/// </summary>
		public static void UpdateCulture()
		{
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = uiCulture;
		}

		/// <summary>
		/// The temp directory joined with subPath, whose '\' separators become the platform's.
		/// </summary>
		public static string GetTempPath(string subPath)
		{
			string root = Path.GetTempPath();
			if (string.IsNullOrEmpty(subPath)) return root;
			return Path.Combine(root, subPath.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Free physical memory in bytes; 0 when it can't be found.
		/// </summary>
		public static long AvailablePhysicalMemory()
		{
			try
			{
				if (File.Exists("/proc/meminfo"))
				{
					long free = -1;
					foreach (string line in File.ReadAllLines("/proc/meminfo"))
					{
						string[] parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length < 2) continue;
						long kb;
						if (!long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out kb)) continue;
						if (parts[0] == "MemAvailable") return kb * 1024;
						if (parts[0] == "MemFree") free = kb * 1024;
					}
					return free < 0 ? 0 : free;
				}
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					var status = new MemoryStatusEx();
					status.dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
					if (GlobalMemoryStatusEx(ref status)) return (long)status.ullAvailPhys;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return 0;
		}

		public static void CreateDirectory(string path)
		{
			if (!Directory.Exists(path)) Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Deletes a directory and everything in it; may throw IOException.
		/// </summary>
		public static void Delete(string dir)
		{
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MemoryStatusEx
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);
	}
}
