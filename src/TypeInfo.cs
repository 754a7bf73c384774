/*
 * Holds a type's assembly name, short name and full name as settable strings.
 */
namespace Agilent.SS.Framework
{
    public class TypeInfo
    {
        public string AssemblyName { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public TypeInfo()
        {
        }
    }
}
