/*
 * Looks up strings and objects in the assembly's RtfResource resources through one lazily created,
 * process-wide loader. Culture returns null, so the ResourceManager resolves names for the current
 * UI culture.
 */
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Globalization;

namespace Agilent.SS.Framework
{
	/// <summary>Allows to access the rtf resource strings.</summary>
	internal sealed class RtfSR
	{
		private ResourceManager resources;
		private static object s_InternalSyncObject;
		private static RtfSR loader;

		private static RtfSR GetLoader()
		{
			bool lockTaken = false;
			object objectValue = null;
			
			// Double-checked creation: the unlocked test skips the lock once the loader exists,
			// and the second test inside the lock stops two racing threads from each creating a
			// loader.
			if (loader == null)
			{
				try
				{
					Monitor.Enter(objectValue = RtfSR.InternalSyncObject, ref lockTaken);
					
					if (loader == null)
					{
						loader = new RtfSR();
					}
				}
				finally
				{
					if (lockTaken) Monitor.Exit(objectValue);
				}
			}

			return loader;
		}


		internal RtfSR()
		{
			resources = new ResourceManager("Agilent.SS.Framework.RtfResource", this.GetType().Assembly);
		}


		public static object GetObject(string name)
		{
			RtfSR sys = RtfSR.GetLoader();
			
			if (sys == null)
			{
				return null;
			}
			
			return sys.resources.GetObject(name, RtfSR.Culture);
		}


		public static string GetString(string name)
		{
			RtfSR sys = RtfSR.GetLoader();
			
			if (sys == null)
			{
				return null;
			}

			string resource = string.Empty;
			
			try
			{
				// Exceptions from the lookup are swallowed, leaving string.Empty, so this overload
				// never throws from the lookup.
				resource = sys.resources.GetString(name, RtfSR.Culture);
			}
			catch
			{}

			return resource;
		}


		public static string GetString(string name, params object[] args)
		{
			RtfSR sys = RtfSR.GetLoader();
			
			if (sys == null)
			{
				return null;
			}

			string format = sys.resources.GetString(name, RtfSR.Culture);

			if (args == null || args.Length <= 0)
			{
				return format;
			}

			for(int i = 0; i < args.Length; i++)
			{
				string value = args[i] as string;

				// String arguments longer than 1024 characters are cut to 1021 (0x3fd) characters
				// plus "...", exactly 1024 in total. The args array is changed in place.
				if (value != null && value.Length > 1024)
				{
					args[i] = value.Substring(0, 0x3fd) + "...";
				}
			}

			return string.Format(CultureInfo.CurrentCulture, format, args);
		}


		private static CultureInfo Culture
		{
			get{return null;}
		}


		private static object InternalSyncObject
		{
			get
			{
				if (RtfSR.s_InternalSyncObject == null)
				{
					object temp = new object();
					
					// Only the first thread to get here installs its object. Other threads discard
					// theirs and read the winner, so every caller locks on the same object.
					Interlocked.CompareExchange(ref RtfSR.s_InternalSyncObject, temp, null);
				}
				
				return RtfSR.s_InternalSyncObject;
			}
		}


		public static ResourceManager Resources
		{
			get {return RtfSR.GetLoader().resources;}
		}
	}
}
