/*
 * Finds the assembly's types in namespaces ending in ".Generated", adds each one's base type to
 * the target list, and maps that base type's full name to the generated type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Agilent.SS.Framework.DynamicProxy
{
    /// <summary>
    /// assembly loader for domain logic project
    /// </summary>
    public class AssemblyLoaderEx : AssemblyLoaderBase
    {
        public override void Generate()
        {
            // Global-namespace types have a null Namespace and are skipped; the suffix check is
            // ordinal, so case must match exactly.
            var newTypes = this.Assembly.GetTypes().Where(
                type => type.Namespace != null && type.Namespace.EndsWith(".Generated", StringComparison.Ordinal)).ToArray();

            this.TargetTypes.AddRange(newTypes.Select(type => type.BaseType));
            foreach (var type in newTypes)
            {
                this.TypeDict.Add(type.BaseType.FullName, type);
            }
        }

        public AssemblyLoaderEx(Assembly assembly, string namespacePattern)
            : base(assembly, namespacePattern)
        {
        }
    }
}
