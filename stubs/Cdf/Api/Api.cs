// Stand-in for outside code (the host application framework and its SCPI engine): sessions,
// status numbers, the application object that owns the engine, and the base of feature SCPI
// builders. Written from this library's calls.
using System;
using System.Collections.Generic;
using System.Resources;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api
{
    /// <summary>Identifies the client (remote session or GUI) a command came from.</summary>
    public class SessionId
    {
        public SessionId(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>SCPI error/event numbers the host reports.</summary>
    public enum ScpiStatusNumber
    {
        CommandError = -100,
        SyntaxError = -102,
        DataTypeError = -104,
        ParameterNotAllowed = -108,
        MissingParameter = -109,
        UndefinedHeader = -113,
        HeaderSuffixOutOfRange = -114,
        InvalidStringData = -151,
        BlockDataError = -161,
        ExecutionError = -200,
        PropertyReadOnly = -203,
        SettingsConflict = -221,
        SETTING_OUT_OF_RANGE = -222,
        IllegalParameterValue = -224,
        QueryError = -400,
    }

    /// <summary>An error the engine reports with its SCPI number.</summary>
    [Serializable]
    public class InstrumentException : Exception
    {
        public InstrumentException(ScpiStatusNumber number)
            : this(number, null)
        {
        }

        public InstrumentException(ScpiStatusNumber number, string message)
            : base(message ?? StatusSystem.GetText(number))
        {
            Number = number;
        }

        public ScpiStatusNumber Number { get; private set; }
    }

    /// <summary>Error texts: the standard SCPI ones and the catalogs applications register.</summary>
    public static class StatusSystem
    {
        private static readonly Dictionary<Type, ResourceManager> catalogs = new Dictionary<Type, ResourceManager>();

        /// <summary>Registers the texts (keyed by member name) of an application's error enum.</summary>
        public static void RegisterMessageCatalog(Type enumType, ResourceManager resources)
        {
            lock (catalogs)
                catalogs[enumType] = resources;
        }

        /// <summary>Text of a registered enum member or of a standard SCPI number.</summary>
        public static string GetText(Enum value)
        {
            ResourceManager resources;
            lock (catalogs)
                catalogs.TryGetValue(value.GetType(), out resources);
            if (resources != null)
            {
                string text = resources.GetString(value.ToString());
                if (text != null)
                    return text;
            }
            switch (Convert.ToInt32(value))
            {
                case -100: return "Command error";
                case -102: return "Syntax error";
                case -104: return "Data type error";
                case -108: return "Parameter not allowed";
                case -109: return "Missing parameter";
                case -113: return "Undefined header";
                case -114: return "Header suffix out of range";
                case -151: return "Invalid string data";
                case -161: return "Invalid block data";
                case -200: return "Execution error";
                case -203: return "Command protected";
                case -221: return "Settings conflict";
                case -222: return "Data out of range";
                case -224: return "Illegal parameter value";
                case -400: return "Query error";
                default: return value.ToString();
            }
        }
    }
}

namespace Agilent.Cdf.Api.ApplicationFramework
{
    /// <summary>
    /// The host application. Its SCPI engine is the one every feature adds its commands to; it is
    /// null until the host sets one up.
    /// </summary>
    public abstract class InstrumentApplicationBase
    {
        public static ScpiEngine ApplicationScpiEngine { get; set; }
    }

    /// <summary>
    /// Base of the classes that add a feature's commands to the application's SCPI engine.
    /// Paths are SCPI headers in mixed case (upper case = short form), with optional parts in
    /// brackets; an anchor name ends with ":X", the placeholder of the command that will hang
    /// from it.
    /// </summary>
    public abstract class FeatureScpiBuilder
    {
        protected FeatureScpiBuilder()
        {
        }

        public abstract void AddFeatureScpiToEngine();

        public ScpiEngine ApplicationScpiEngine
        {
            get { return InstrumentApplicationBase.ApplicationScpiEngine; }
        }

        /// <summary>The node for every part of the path but the last, created where missing.</summary>
        public ScpiNode FindOrCreateAnchor(string path)
        {
            return ApplicationScpiEngine.ScpiTree.FindOrCreateAnchor(path);
        }

        public ScpiNode AddSimpleCommandQueryNode(string path, CommandUIAction commandAction, QueryUIAction queryAction, params DataElement[] dataElements)
        {
            ScpiParameter[] parameters = Array.ConvertAll(dataElements ?? new DataElement[0], ScpiParameter.For);
            return AddSimpleCommandQueryNode(path, commandAction, queryAction, parameters);
        }

        public ScpiNode AddSimpleCommandQueryNode(string path, CommandUIAction commandAction, QueryUIAction queryAction, params ScpiParameter[] scpiParameters)
        {
            ScpiCommand command = commandAction == null || commandAction == CommandUIAction.Empty ? null : new ScpiCommand(scpiParameters, commandAction);
            ScpiQuery query = queryAction == null || queryAction == QueryUIAction.Empty ? null : new ScpiQuery(null, queryAction, scpiParameters);
            return FindOrCreateAnchor(path).AddChild(ScpiTree.LastPart(path), command, query);
        }

        public ScpiNode AddSimpleParameterlessCommand(string path, CommandUIAction commandAction)
        {
            return FindOrCreateAnchor(path).AddChild(ScpiTree.LastPart(path), new ScpiCommand(new ScpiParameter[0], commandAction), null);
        }
    }
}

namespace Agilent.SS.Common.Internal
{
    /// <summary>Where a published message shows; passed where a severity is expected.</summary>
    public static class MessageLocation
    {
        public const int Both = 3;
    }
}

namespace Agilent.Dca.Hooks
{
    /// <summary>A response written as the string of its element, without quotes.</summary>
    public class ArbitraryAsciiResponse : ScpiParameter
    {
        public ArbitraryAsciiResponse(StringDataElement element)
            : base(element)
        {
        }

        internal override string Format()
        {
            return (string)AccessorHelper.GetValue(DataElement);
        }

        internal override void Parse(string text)
        {
            AccessorHelper.SetValue(DataElement, text);
        }
    }
}
