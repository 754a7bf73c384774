/*
 * Follows the same lazy single-loader pattern as RtfSR, but the class is public and reads the
 * assembly's Resource resources. SRDescriptionAttribute uses it to resolve description keys.
 */
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Globalization;

namespace Agilent.SS.Framework
{
	/// <summary>Allows to access resource string Text</summary>
	public sealed class SR
	{
		private ResourceManager resources;
		private static object s_InternalSyncObject;
		private static SR loader;

		private static SR GetLoader()
		{
			bool lockTaken = false;
            object objectValue = null;
			
			if (loader == null)
			{
				try
				{
					// The lock is only taken while the loader is null, with a recheck inside so
					// that concurrent first calls create a single SR.
					Monitor.Enter(objectValue = SR.InternalSyncObject, ref lockTaken);
					
					if (loader == null)
					{
						loader = new SR();
					}
				}
				finally
				{
					if (lockTaken) Monitor.Exit(objectValue);
				}
			}

			return loader;
		}

        public static object GetObject(string name)
        {
            SR sys = SR.GetLoader();

            if (sys == null)
            {
                return null;
            }

            return sys.resources.GetObject(name, SR.Culture);
        }


		internal SR()
		{
			resources = new ResourceManager("Agilent.SS.Framework.Resource", this.GetType().Assembly);
		}


		public static string GetString(string name)
		{
			SR sys = SR.GetLoader();
			
			if (sys == null)
			{
				return null;
			}
			
			// Unlike RtfSR.GetString, exceptions from the lookup are not caught here and reach the
			// caller.
			return sys.resources.GetString(name, SR.Culture);
		}


		public static string GetString(string name, params object[] args)
		{
			SR sys = SR.GetLoader();
			
			if (sys == null)
			{
				return null;
			}

			string format = sys.resources.GetString(name, SR.Culture);

			if (args == null || args.Length <= 0)
			{
				return format;
			}

			for(int i = 0; i < args.Length; i++)
			{
				string value = args[i] as string;

				if (value != null && value.Length > 1024)
				{
					// Long string arguments are trimmed to 1021 characters plus "...", 1024 in
					// total, and written back into the args array before formatting with the
					// current culture.
					args[i] = value.Substring(0, 0x3fd) + "...";
				}
			}

			return string.Format(CultureInfo.CurrentCulture, format, args);
		}


		private static CultureInfo Culture
		{
			// Null lets the ResourceManager use the current UI culture for lookups, while the
			// formatting overload uses CurrentCulture.
			get{return null;}
		}


		private static object InternalSyncObject
		{
			get
			{
				if (SR.s_InternalSyncObject == null)
				{
					object temp = new object();
					
					Interlocked.CompareExchange(ref SR.s_InternalSyncObject, temp, null);
				}
				
				return SR.s_InternalSyncObject;
			}
		}


		public static ResourceManager Resources
		{
			get {return SR.GetLoader().resources;}
		}
	}
}
