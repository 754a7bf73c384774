/*
 * Produces proxy types for target classes and creates proxy objects that wrap a target together
 * with an interceptor. The shared instance from GetSingleton holds settings (namespace pattern,
 * generated code file, reference files, compile-time switch) that are passed to each assembly
 * loader only when that loader is first built, so later changes do not reach loaders already
 * cached. CreateProxyInstance calls GetProxyType, which calls GetAssemblyLoader; that method
 * generates code for an assembly on first request and caches the loader by assembly full name. The
 * constructor also hooks the domain's AssemblyResolve event.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.CodeDom;
using Microsoft.CSharp;
using System.Reflection;

namespace Agilent.SS.Framework.DynamicProxy
{
    public class ProxyGenerator
    {
        /// <summary>
        /// Created lazily by GetSingleton on first call.
        /// </summary>
        static ProxyGenerator singleton;

        public string NamespacePattern { get; set; }

        public List<string> ManualReferenceFiles { get; set; }

        public string GeneratedCodeFile { get; set; }

        public bool UseCompileTimeCode { get; set; }

        /// <summary>
        /// Built anew on each read by joining the target types of every cached loader, so only
        /// assemblies already passed through GetAssemblyLoader contribute.
        /// </summary>
        public List<Type> TargetTypes
        {
            get
            {
                List<Type> types = new List<Type>();
                foreach (KeyValuePair<string, AssemblyLoaderBase> asmPair in this.asmDict)
                {
                    types.AddRange(asmPair.Value.TargetTypes);
                }
                return types;
            }
        }


        private Dictionary<string, AssemblyLoaderBase> asmDict = new Dictionary<string, AssemblyLoaderBase>();

        private ProxyGenerator()
        {
            this.NamespacePattern = @"^Agilent.SS.\w+$|^Agilent.SS.\w+.\w+$|^Agilent.SignalStudio.\w+$|^Agilent.SignalSolution.Apps.Fading";
            this.GeneratedCodeFile = string.Empty;
            this.ManualReferenceFiles = new List<string>();

            // Resolution requests are answered from assemblies already loaded in the domain by
            // exact full-name match; returning null lets the failure proceed as usual.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            AppDomain domain = (AppDomain)sender;
            foreach (Assembly assembly in domain.GetAssemblies())
            {
                if (assembly.FullName == args.Name) return assembly;
            }
            return null;
        }


        public static ProxyGenerator GetSingleton()
        {
            if (singleton == null)
            {
                singleton = new ProxyGenerator();
            }
            return singleton;
        }

        public object CreateProxyInstance(object target, object interceptor)
        {
            if (target == null) throw new ArgumentNullException("target");
            object proxy = null;

            // Lookup uses the runtime type of the target, not its declared type; if no proxy type
            // exists for it, null is returned and no instance is made.
            Type type = this.GetProxyType(target.GetType());
            if (type != null)
            {
                // The generated type is constructed with the target and the interceptor as
                // arguments, in that order.
                proxy = Function.CreateInstance(type, new object[] { target, interceptor });
            }
            return proxy;
        }

        public Type GetProxyType(Type targetType)
        {
            if (targetType == null) throw new ArgumentNullException("targetType");
            AssemblyLoaderBase dg = this.GetAssemblyLoader(targetType.Assembly);
            Type type = null;
            // Keys are the target type's ToString text; a type the loader produced no proxy for
            // yields null rather than an exception.
            if (dg.TypeDict.ContainsKey(targetType.ToString()))
                type = (Type)dg.TypeDict[targetType.ToString()];
            return type;
        }

        public AssemblyLoaderBase GetAssemblyLoader(Assembly targetAssembly)
        {
            string key = targetAssembly.FullName;
            AssemblyLoaderBase loaderBase;
            if (!this.asmDict.ContainsKey(key))
            {
                
                // UseCompileTimeCode picks AssemblyLoaderEx; otherwise AssemblyLoader is used.
                if (this.UseCompileTimeCode)
                {
                    loaderBase = new AssemblyLoaderEx(targetAssembly, this.NamespacePattern);
                }
                else
                {
                    loaderBase = new AssemblyLoader(targetAssembly, this.NamespacePattern);
                }

                // An empty setting leaves the loader's own GeneratedCodeFile value in place.
                if (!string.IsNullOrEmpty(this.GeneratedCodeFile))
                {
                    loaderBase.GeneratedCodeFile = this.GeneratedCodeFile;
                }

                loaderBase.ManualReferenceFiles = this.ManualReferenceFiles;
                // Generation runs before the loader is cached, so if it throws nothing is stored
                // and the next request for the same assembly tries again.
                loaderBase.Generate();

                this.asmDict.Add(key, loaderBase);
            }
            else
            {
                loaderBase = this.asmDict[key];
            }
            return loaderBase;
        }


    }
}
