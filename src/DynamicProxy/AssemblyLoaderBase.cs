/*
 * Holds the state shared by assembly loaders: the assembly and namespace pattern given to the
 * constructor, a name-to-type dictionary, a target type list, extra reference files and a
 * generated code file path. Subclasses supply Generate; the base only stores these values and
 * fills none of the collections.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;

namespace Agilent.SS.Framework.DynamicProxy
{
    public abstract class AssemblyLoaderBase
    {
        private Assembly assembly;
        public Assembly Assembly
        {
            get
            {
                return this.assembly;
            }
        }

        /// <summary>
        /// Created empty along with the object. The getter hands out the live dictionary, so
        /// callers fill it directly.
        /// </summary>
        private Dictionary<string, Type> typeDict = new Dictionary<string, Type>();
        public Dictionary<string, Type> TypeDict
        {
            get
            {
                return this.typeDict;
            }
        }

        private List<Type> targetTypes = new List<Type>();
        public List<Type> TargetTypes
        {
            get
            {
                return this.targetTypes;
            }
        }

        private List<string> manualReferenceFiles;

        public List<string> ManualReferenceFiles {
            get { return manualReferenceFiles; }
            set { manualReferenceFiles = value; }
        }

        private string generatedCodeFile;

        public string GeneratedCodeFile {
            get { return generatedCodeFile; }
            set { generatedCodeFile = value; }
        }

        public abstract void Generate();

        private string namespacePattern;

        public string NamespacePattern
        {
            get { return namespacePattern; }
            set { namespacePattern = value; }
        }


        /// <summary>
        /// ManualReferenceFiles starts as an empty list, and GeneratedCodeFile starts as null.
        /// </summary>
        protected AssemblyLoaderBase(Assembly assembly, string namespacePattern)
        {
            this.assembly = assembly;
            this.NamespacePattern = namespacePattern;
            this.ManualReferenceFiles = new List<string>();
        }
    }
}
