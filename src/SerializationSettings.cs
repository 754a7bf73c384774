/*
 * Holds serialization options; a new instance starts with version "1.0", an empty ExtraTypes map,
 * SerializeDefaultValue false and no MethodContext.
 */
using System;
using System.Collections.Generic;
namespace Agilent.SS.Framework
{
    public class SerializationSettings
    {
        public string Version { get; set; }

        public bool SerializeDefaultValue { get; set; }

        public Dictionary<string, Type> ExtraTypes { get; set; }

        public MethodContext MethodContext { get; set; }

        public SerializationSettings()
        {
            Version = "1.0";
            ExtraTypes = new Dictionary<string, Type>();
        }
    }

}
