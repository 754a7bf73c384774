/*
 * Remotable service container that stores services in one string-keyed dictionary; type-keyed
 * calls use the type's ToString text as the key, so type and string lookups share entries. The
 * dictionary is created on the first add, and lookups before then return null. Adding a null
 * service removes the entry instead of storing null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Agilent.SS.Framework
{
    [Obfuscation(Exclude = true)]
    [Agilent.SS.Framework.DynamicProxy.ClassExclude]
    public class Element : MarshalByRefObject, IServiceProvider
    {
        private IDictionary<string, object> dict;

        public virtual object GetService(Type serviceType)
        {
            if (serviceType == null) throw new ArgumentNullException("serviceType");
            object service = null;
            if (this.dict != null)
            {
                // TryGetValue leaves service null on a miss, so an unknown type returns null.
                this.dict.TryGetValue(serviceType.ToString(), out service);
            }
            return service;
        }

        public virtual object GetService(string key)
        {
            if (key == null) throw new ArgumentNullException("key");
            object service = null;
            if (this.dict != null)
            {
                this.dict.TryGetValue(key, out service);
            }
            return service;
        }

        public virtual void AddService(Type serviceType, object service)
        {
            if (serviceType == null) throw new ArgumentNullException("serviceType");
            if (this.dict == null) this.dict = new Dictionary<string, object>();

            string key = serviceType.ToString();
            // A null service means removal; a missing key is a no-op.
            if (service == null)
            {
                if (this.dict.ContainsKey(key)) this.dict.Remove(key);
                return;
            }
            else
            {
                // The indexer overwrites any existing entry, so the last registration for a key
                // wins.
                this.dict[key] = service;
            }
        }

        public virtual void AddService(object service)
        {
            if (service == null) throw new ArgumentNullException("service");
            // Registers under the object's runtime type only, so it is found by its exact type but
            // not by a base type or interface.
            this.AddService(service.GetType(), service);
        }

        public virtual void AddService(string key, object service)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (this.dict == null) this.dict = new Dictionary<string, object>();
            if (service == null)
            {
                if (this.dict.ContainsKey(key)) this.dict.Remove(key);
                return;
            }
            else
            {
                this.dict[key] = service;
            }
        }

    }

}
