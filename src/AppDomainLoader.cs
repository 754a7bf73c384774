/*
 * Lazily creates one named AppDomain and builds RemotingWrapper proxies inside it, so objects can
 * be created and called across the domain boundary. Every create method calls Load first. Unload
 * clears the field, so the next call starts a new domain with the same name.
 */
#region Using

using System;

#endregion

namespace Agilent.SS.Framework
{
	public class AppDomainLoader
	{
		#region Fields

		private string appDomainName;
		private AppDomain appDomain;

		#endregion

		#region Properties

		public AppDomain AppDomain
		{
			get { return appDomain; }
		}

		#endregion

		#region Construction

		public AppDomainLoader(string appDomainName)
		{
			this.appDomainName = appDomainName;
		}

		#endregion

        #region Methods

        public AppDomain Load()
        {
            if (appDomain == null)
            {
                appDomain = AppDomain.CreateDomain(appDomainName);
            }

            return appDomain;
        }

		public object CreateInstance(Type type)
		{
            Load();

			// Loads the type's assembly into the domain by its file path and unwraps the proxy, so
			// the type must come from an assembly that has a location on disk.
			object result = appDomain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName);
			return result;
		}

		public RemotingWrapper CreateWrapper(Type type, params object[] args)
		{
            RemotingWrapper proxy = this.CreateInstance(typeof(RemotingWrapper)) as RemotingWrapper;
            proxy.CreateValue(type, args);
			return proxy;
		}

		public RemotingWrapper Wrap(object value)
		{
			RemotingWrapper proxy = this.CreateInstance(typeof(RemotingWrapper)) as RemotingWrapper;
			proxy.Initialize(value);
			return proxy;
		}

		public void Unload()
		{
			if (appDomain != null)
			{
				AppDomain.Unload(appDomain);
				appDomain = null;
			}
        }
        #endregion
		
	}
}
