/*
 * Builds an application's SCPI command tree from the data a ScpiReflector has gathered, and offers
 * static helpers that split and rejoin SCPI path strings. BuildScpiTree runs in four steps:
 * property and method nodes, then shared numeric suffix elements, then hidden nodes for the
 * reflector's command and query delegates, then a virtual hook for subclasses. Anchors that
 * PreBuildScpiCommand creates are kept in a private dictionary that AddComplexCommandQueryNode
 * reads, and BuildScpiTree clears it before and after each build. Each generated command records
 * its session id and suffix values in instance state, which CurrentSessionId and CurrentSuffixes
 * expose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI;
using Agilent.SS.Framework.Errors.Properties;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using System.Reflection;
using Agilent.SS.Framework.Scpi;
using Agilent.SS.Framework.Properties;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// Extends FeatureScpiBuilder with reflection-driven node creation and with path helpers that
    /// understand '|' markers, bracketed optional keywords and ':X' suffix anchors.
    /// </summary>
    public class ScpiBuilder : FeatureScpiBuilder
    {
        public ScpiBuilder()
        {
            // CanThrowException is only set and exposed here; none of the methods below read it.
            CanThrowException = true;
        }

        /// <summary>
        /// Suffix values of the generated command that ran last, stored by the delegates from
        /// CreateFirstAction; stays null until one of them runs.
        /// </summary>
        int[] currentSuffixes;

        /// <summary>
        /// Reads the InternalValue property of a NumericSuffixDataElement, which holds the
        /// IntDataElement with the parsed suffix number; it is set once in the static constructor
        /// and shared by every instance.
        /// </summary>
        private static PropertyInvoker s_InternalValueInvoker;

        public NodeItem AppNodeInfo { get; set; }

        /// <summary>
        /// Returns the stored array itself, not a copy, so callers see the suffixes of whichever
        /// generated command ran last.
        /// </summary>
        public int[] CurrentSuffixes()
        {
            return currentSuffixes;
        }

        /// <summary>
        /// Session of the generated command that ran last, set together with the suffix array by
        /// the CreateFirstAction delegates.
        /// </summary>
        public SessionId CurrentSessionId { get; set; }

        public bool CanThrowException { get; set; }

        static ScpiBuilder()
        {
            // Registers this assembly's error message resources with the status system once per
            // process, before any builder is created.
            StatusSystem.RegisterMessageCatalog(typeof(Agilent.SS.Framework.Errors.Properties.ErrorMessages), Agilent.SS.Framework.Properties.ErrorMessages.ResourceManager);

            // The binding flags include NonPublic, so the property is found whether or not it is
            // public.
            PropertyInfo internalValueProperty = typeof(NumericSuffixDataElement).GetProperty("InternalValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            s_InternalValueInvoker = new PropertyInvoker<NumericSuffixDataElement, IScpiInt32>(internalValueProperty);
        }

        /// <summary>
        /// Cache from anchor path (ending in ':X') to node, filled by PreBuildScpiCommand so that
        /// AddComplexCommandQueryNode can reuse the same anchor without looking it up again.
        /// </summary>
        private Dictionary<string, ScpiNode> _baseNodeDict = new Dictionary<string, ScpiNode>();

        public override void AddFeatureScpiToEngine()
        { }

        /// <summary>
        /// Looks up a node in the running application's tree, or returns null when there is no
        /// engine or tree.
        /// </summary>
        public static ScpiNode FindScpiNode(string name)
        {
            ScpiTree tree = GetAppTree();
            if (tree == null) return null;
            //if user pass paramters name as X:Y:Z:CommandName|IN of OUT,|MODE, just need first part
            name = name.Split('|')[0];
            // Brackets are removed but their contents kept, so "[:SENSe]:FREQuency" is searched as
            // ":SENSe:FREQuency".
            return tree.FindNode(name.Replace("[", "").Replace("]", ""));
        }

        /// <summary>
        /// Returns null instead of throwing when either the engine or its tree is missing, which
        /// lets FindScpiNode and RemoveNode do nothing in that case.
        /// </summary>
        private static ScpiTree GetAppTree()
        {
            if (InstrumentApplicationBase.ApplicationScpiEngine == null)
            {
                return null;
            }
            if (InstrumentApplicationBase.ApplicationScpiEngine.ScpiTree == null)
            {
                return null;
            }
            return InstrumentApplicationBase.ApplicationScpiEngine.ScpiTree;
        }

        /// <summary>
        /// Does nothing when the name is not found or the node has no parent, so the root can't be
        /// removed this way.
        /// </summary>
        public static void RemoveNode(string scpiName)
        {
            ScpiNode node = FindScpiNode(scpiName);
            if (node != null)
            {
                ScpiNode parentNode = node.Parent;
                if (parentNode != null) parentNode.DeleteGrandchild(node);
            }
        }

        //Build the scpiNode base on dictionary cache
        public void BuildScpiTree(ScpiReflector scpiReflector, string format)
        {
            // Removes every node tagged with this group name first, so calling the method again
            // for the same format rebuilds that group instead of adding duplicates.
            base.ApplicationScpiEngine.ScpiTree.RemoveGroup(format);
            AppNodeInfo = scpiReflector.AppNodeInfo;

            //Rebuild the Dictionary
            if (_baseNodeDict != null) _baseNodeDict.Clear();

            //Create scpi nodes.
            foreach (var item in scpiReflector.CacheDict)
            {
                // Full names of the cache's properties and methods are built from this base path
                // by each creator.
                string currentScpiName = item.Value.ScpiName;

                //Create scpi property node
                List<ScpiPropertyCreator> propertyList = item.Value.PropertyList;
                for (int i = 0; i < propertyList.Count; i++)
                {
                    ScpiPropertyCreator creator = propertyList[i];
                    // The creator gets this builder before MakeScpiNode is called, so node
                    // creation can use it.
                    creator.ScpiBuilder = this;

                    string completeScpiName = creator.BuildFullScpiName(currentScpiName);

                    ScpiNode n = creator.MakeScpiNode(completeScpiName);
                    if (n != null)
                    {
                        // A node is visible unless its attribute's Option flags include
                        // CustomerInvisible.
                        n.CustomerVisible = !((creator.Attribute.Option & ScpiNameOption.CustomerInvisible) == ScpiNameOption.CustomerInvisible);
                        n.GroupName = format;
                    }
                }

                //Create scpi method node
                List<ScpiMethodCreator> methodList = item.Value.MethodList;
                for (int i = 0; i < methodList.Count; i++)
                {
                    ScpiMethodCreator creator = methodList[i];
                    string completeScpiName = creator.BuildFullScpiName(currentScpiName);

                    // Here the builder is set after BuildFullScpiName but still before
                    // MakeScpiNode.
                    creator.ScpiBuilder = this;

                    ScpiNode n = creator.MakeScpiNode(completeScpiName);

                    if (n != null)
                    {
                        n.CustomerVisible = !((creator.Attribute.Option & ScpiNameOption.CustomerInvisible) == ScpiNameOption.CustomerInvisible);
                        n.GroupName = format;
                    }
                }
            }

            //Get these Dictionary Cache with suffix value
            foreach (var item in scpiReflector.CacheDict)
            {
                PropertyCache cache = item.Value;
                // Only caches that have a suffix element and have not yet been handled are
                // processed, so a cache that one path has already updated is not processed again.
                if (cache.ListSuffix != null && !cache.SuffixUpdated)
                {
                    ScpiNodeNameAttribute attr = cache.Attribute;
                    // An empty attribute name is treated as a customer-defined suffix whose
                    // element is handed down to the child caches.
                    bool isCustomerDefinedSuffix = attr.Name.Length == 0;
                    string suffixRelocation = attr.SuffixRelocation;
                    if (!String.IsNullOrEmpty(suffixRelocation))    //This means we'd like to use the suffix in the other node's scpi path
                    {
                        // The path is given ':X' and passed through ExtractSimpleScpi, so the
                        // suffix attaches to the anchor for the relocation path; the cache then
                        // adopts that anchor's suffix instead of keeping its own.
                        ScpiNode node = base.FindOrCreateAnchor(ExtractSimpleScpi(suffixRelocation + ":X"));
                        if (node.NumericSuffix == null)
                        {
                            // An anchor without a suffix gets a new element built from an
                            // IntDataElement of 1 with the Min and Max constraints, so later
                            // caches that relocate to the same path share it.
                            node.NumericSuffix = new NumericSuffixDataElement(new IntDataElement(1, NumericConstraint.Min, NumericConstraint.Max));
                        }
                        cache.ListSuffix = node.NumericSuffix;
                        // The cache also keeps the IntDataElement inside the shared suffix,
                        // through the reflective invoker, so it reads the same current value as
                        // the node.
                        cache.ListSuffixValue = s_InternalValueInvoker.GetValue(node.NumericSuffix) as IntDataElement;
                        cache.SuffixMapping = scpiReflector.FindSuffixMapping(suffixRelocation);
                        cache.SuffixUpdated = true;
                    }
                    else
                    {
                        if (!isCustomerDefinedSuffix)
                        {
                            //We create/share the suffix DE with one scpi name, we should remark the corresponding node is revisible with suffix
                            ScpiNode node = base.FindOrCreateAnchor(ExtractSimpleScpi(cache.ScpiName + ":X"));
                            // The first cache to reach this anchor installs its own suffix
                            // element; every later cache with the same name takes the anchor's
                            // element instead, so all of them read one shared suffix value.
                            if (node.NumericSuffix == null)
                            {
                                node.NumericSuffix = cache.ListSuffix;
                                node.GroupName = format;
                            }
                            else
                            {
                                cache.ListSuffix = node.NumericSuffix;
                                cache.ListSuffixValue = s_InternalValueInvoker.GetValue(node.NumericSuffix) as IntDataElement;
                            }
                        }
                        else
                        {
                            // Each child's anchor receives this cache's suffix element, replacing
                            // any suffix the anchor already had.
                            List<PropertyCache> children = cache.Children;
                            for (int i = 0; i < children.Count; i++)
                            {
                                PropertyCache childCache = children[i];
                                //We create/share the suffix DE with different scpi name, we should remark the corresponding node is revisible with suffix
                                ScpiNode node = base.FindOrCreateAnchor(ExtractSimpleScpi(childCache.ScpiName + ":X"));
                                node.NumericSuffix = cache.ListSuffix;
                            }
                        }
                        // Set on both the named and the customer-defined path so the cache is not
                        // processed again.
                        cache.SuffixUpdated = true;
                    }
                }
            }

            //Add the internal command and query's delegate and build scpi node
            AddScpiCallbacks(scpiReflector, format);

            AddCustomScpiCallbacks(scpiReflector, format);

            // Anchors cached during this build are dropped so a later build can't reuse nodes from
            // a removed group.
            _baseNodeDict.Clear();
        }

        /// <summary>
        /// Empty hook, called after the built-in callbacks, for subclasses that add their own nodes
        /// to the same group.
        /// </summary>
        protected virtual void AddCustomScpiCallbacks(ScpiReflector scpiReflector, string format)
        { }

        /// <summary>
        /// Builds one hidden node for each command key, paired with a query when one has the same
        /// key, and then one hidden node for each query that has no matching command.
        /// </summary>
        private void AddScpiCallbacks(ScpiReflector scpiReflector, string format)
        {
            //Create Nodes using the command and query callback dictionaries.
            foreach (var callback in scpiReflector.CommandCallbackDict)
            {
                ScpiNode node = null;

                //Deal with command delegate
                ScpiNode tmp = FindOrCreateAnchor(callback.Key);
                List<DataElement> deList = new List<DataElement>();
                do
                {
                    if (tmp.NumericSuffix != null)
                    {
                        deList.Add(tmp.NumericSuffix);
                    }
                    tmp = tmp.Parent;
                }
                while (tmp != null);

                int suffixCount = deList.Count;

                // After reversing, the outermost suffix comes first; for example an anchor under
                // SOURce<n> and CHANnel<m> gives [SOURce suffix, CHANnel suffix], and with the
                // session id added, [SOURce, CHANnel, SessionId].
                deList.Reverse();    //dealist.count == 0 means this command is the root one.

                deList.Add(SessionIdDataElement.Instance);     //Internal command must contains the SessionId as final parameter

                Delegate commandDelegate = callback.Value;

                ParameterInfo[] parameters = commandDelegate.Method.GetParameters();
                //Array here is fix length not the empty
                DataElement[] paraDeArray = parameters.Select(pi => ScpiNodeCreator.CreateDataElement(pi.ParameterType)).ToArray();
                DataElement[] commandDeArray = null;
                Delegate actionDelegate = null;
                Delegate createFirstAction = CreateFirstAction(suffixCount);
                // CreateFirstAction returns null for more than three suffixes; in that case the
                // suffix and session elements are dropped and the raw delegate only takes its own
                // parameters.
                if (createFirstAction == null)
                {
                    commandDeArray = paraDeArray;
                    actionDelegate = commandDelegate;
                }
                else
                {
                    // For two suffixes and a double parameter the elements become [suffix1,
                    // suffix2, SessionId, double]; ConvertMyAction combines the Action<int, int,
                    // SessionId> that records these values with the command delegate.
                    commandDeArray = deList.Concat(paraDeArray).ToArray();
                    actionDelegate = MyActionConverter.ConvertMyAction(createFirstAction, commandDelegate);
                }
                CommandUIAction commandAction = CreateCommandAction(commandDeArray, actionDelegate);

                DataElement[] queryDeArray = null;
                DataElement[] returnDe = null;
                QueryUIAction queryAction = QueryUIAction.Empty;
                //Deal with query delegate
                Delegate queryDelegate;
                // The query side gets neither suffix nor session elements; only its own parameters
                // and its return type are mapped.
                if (scpiReflector.QueryCallbackDict.TryGetValue(callback.Key, out queryDelegate))
                {
                    parameters = queryDelegate.Method.GetParameters();
                    queryDeArray = parameters.Select(pi => ScpiNodeCreator.CreateDataElement(pi.ParameterType)).ToArray();
                    returnDe = new DataElement[1] { ScpiNodeCreator.CreateDataElement(queryDelegate.Method.ReturnType) };
                    queryAction = CreateQueryAction(returnDe[0], queryDeArray, queryDelegate);
                }

                ScpiCommand command;
                ScpiQuery unusedQuery;
                ScpiCommand unusedCommand;
                ScpiQuery query;

                // CreateParameters is called twice: the first call gives the command from the
                // parameter elements and the second gives the query from the return element, and
                // the other output of each call is discarded.
                ScpiNodeCreator.CreateParameters(paraDeArray, commandAction, queryAction, out command, out unusedQuery);
                ScpiNodeCreator.CreateParameters(returnDe, queryDeArray, commandAction, queryAction, out unusedCommand, out query);

                node = AddComplexCommandQueryNode(callback.Key, command, query);
                if (node != null)
                {
                    node.GroupName = format;
                    // Setting CustomerVisible to false hides these generated nodes from users.
                    node.CustomerVisible = false; //make you not possible to appear on the scpiLogview.
                }
            }

            //go through the left query delegate
            foreach (var callback in scpiReflector.QueryCallbackDict)
            {
                //find out whether this query delegate is contained in the command delegate dictionary
                if (scpiReflector.CommandCallbackDict.ContainsKey(callback.Key)) continue;

                ScpiNode node = null;
                ParameterInfo[] parameters = callback.Value.Method.GetParameters();
                //Array here is fix length not the empty
                DataElement paraDe = ScpiNodeCreator.CreateDataElement(callback.Value.Method.ReturnType);
                // When no data element can be made from the return type, no node is created for
                // this query.
                if (paraDe != null)
                {
                    DataElement[] queryDeArray = parameters.Select(pi => ScpiNodeCreator.CreateDataElement(pi.ParameterType)).ToArray();
                    QueryUIAction queryAction = CreateQueryAction(paraDe, queryDeArray, callback.Value);
                    DataElement[] returnDe = new DataElement[1] { paraDe };
                    ScpiCommand command = null;
                    ScpiCommand unusedCommand;
                    ScpiQuery query;

                    ScpiNodeCreator.CreateParameters(returnDe, queryDeArray, CommandUIAction.Empty, queryAction, out unusedCommand, out query);
                    node = AddComplexCommandQueryNode(callback.Key, command, query);
                }
                if (node != null)
                {
                    node.GroupName = format;
                    node.CustomerVisible = false; //make you not possible to appear on the scpiLogview.
                }
            }
        }

        /// <summary>
        /// Builds the delegate that stores the session id and the suffix values; for 0 to 3
        /// suffixes its parameters are that many ints followed by a SessionId, and for any other
        /// count it returns null.
        /// </summary>
        Delegate CreateFirstAction(int numberOfSuffixs)
        {
            Delegate retValue = null;
            if (numberOfSuffixs == 0)
            {
                retValue = new Action<SessionId>(id =>
                {
                    CurrentSessionId = id;
                    // Even with no suffixes the array is replaced by an empty one, so a value left
                    // by an earlier command does not remain.
                    currentSuffixes = new int[] { };
                });
            }
            else if (numberOfSuffixs == 1)
            {
                retValue = new Action<int, SessionId>((i, id) =>
                {
                    CurrentSessionId = id;
                    currentSuffixes = new int[] { i };
                });
            }
            else if (numberOfSuffixs == 2)
            {
                retValue = new Action<int, int, SessionId>((i, j, id) =>
                {
                    CurrentSessionId = id;
                    currentSuffixes = new int[] { i, j };
                });
            }
            else if (numberOfSuffixs == 3)
            {
                retValue = new Action<int, int, int, SessionId>((i, j, k, id) =>
                {
                    CurrentSessionId = id;
                    currentSuffixes = new int[] { i, j, k };
                });
            }
            return retValue;
        }

        static CommandUIAction CreateCommandAction(DataElement[] deArray, Delegate commandDelegate)
        {
            // When the last element is a list, the callback is wrapped so that it receives the
            // ListValue as a byte array.
            if (deArray.Length > 0 && deArray[deArray.Length - 1] is ListDataElement)
            {
                return new CommandUIAction(ConvertByteArrayCommandCallback(commandDelegate), null, deArray);
            }
            else
            {
                return new CommandUIAction(commandDelegate, null, deArray);
            }
        }

        static Delegate ConvertByteArrayCommandCallback(Delegate inputDelegate)
        {
            // A plain Action<byte[]> is wrapped directly; any other delegate that returns void
            // goes through ActionConverter, and delegates that return a value throw
            // NotSupportedException.
            if (inputDelegate is Action<byte[]>)
            {
                Action<byte[]> ba = inputDelegate as Action<byte[]>;
                return new Action<ListValue>(listValue => ba(listValue.ToArray() as byte[]));
            }
            else if (inputDelegate.Method.ReturnType == typeof(void))
            {
                return ActionConverter.CreateAction<ListValue, byte[]>(inputDelegate, listValue => listValue.ToArray() as byte[], -1);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// A list return element switches to a wrapper that writes the byte array result into that
        /// element itself, so no return element is given to QueryUIAction.
        /// </summary>
        static QueryUIAction CreateQueryAction(DataElement de, DataElement[] deArray, Delegate queryDelegate)
        {
            if (de is ListDataElement)
            {
                return new QueryUIAction(ConvertByteArrayQueryCallback(de, queryDelegate), null, deArray);
            }
            else
            {
                return new QueryUIAction(queryDelegate, de, deArray);
            }
        }

        private static Delegate ConvertByteArrayQueryCallback(DataElement de, Delegate inputDelegate)
        {
            // Func<byte[]> is matched exactly; any other Func type is recognised only by its type
            // name prefix and goes through FuncConverter, which turns a null result into an empty
            // byte array.
            if (inputDelegate is Func<byte[]>)
            {
                var func = inputDelegate as Func<byte[]>;
                return new Action(() => ScpiNodeCreator.SetDataElementValue(de, func()));
            }
            else if (inputDelegate.GetType().ToString().StartsWith("System.Func", StringComparison.Ordinal))
            {
                var func = inputDelegate;
                return FuncConverter.CreateAction<byte[]>(func, x => ScpiNodeCreator.SetDataElementValue(de, x ?? new byte[0]));
            }

            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Returns the parsed suffix number of the anchor at scpiName plus ':X', or -1 when there
        /// is no anchor, no suffix or no inner IntDataElement; the anchor is created if it is
        /// missing.
        /// </summary>
        public int ExtractSuffixValue(string scpiName)
        {
            int result = -1;
            //if anchor not exist, create now
            ScpiNode anchorNode = FindOrCreateAnchor(scpiName + ":X");
            if (anchorNode != null)
            {
                DataElement parsedSuffix = anchorNode.NumericSuffix;
                if (parsedSuffix != null)
                {
                    var internalValue = s_InternalValueInvoker.GetValue(parsedSuffix) as IntDataElement;
                    if (internalValue != null)
                    {
                        result = (int)AccessorHelper.GetValue(internalValue);
                    }
                }
            }
            return result;
        }

        //The anchor part: '[:SENSe]:CORRection:ALLChannels:ABORt' means use the '[:SENSe]:CORRection' as the Tree anchor; 
        public ScpiNode AddComplexCommandQueryNode(string scpiCommand, ScpiCommand command, ScpiQuery query)
        {
            ScpiNode result = null;
            try
            {
                string baseAnchor = string.Empty;
                //Check pre build node, endwith ':X'  eg.[:SENSe<CMIN|CSU:X>:CORRection:ALLChannels:ABORt']
                string preBuildScpiName = PreBuildScpiCommand(scpiCommand);

                //Split out the command part,  base on CommandAttribute, name is 'ABORt' eg. [:SENSe]:CORRection:ALLChannels:ABORt
                string commandString = ExtractCommandString(preBuildScpiName);

                // A leading '[' is trimmed so "[:STATe]" is searched as ":STATe]", which lines up
                // with the combined path text.
                int index = preBuildScpiName.LastIndexOf(commandString.TrimStart('['), StringComparison.Ordinal);
                if (index > 0)
                {
                    // Dropping one more character removes the ':' or '[' before the keyword:
                    // "[:SENSe]:CORRection:ALLChannels:ABORt" gives
                    // "[:SENSe]:CORRection:ALLChannels:X", and "SOURce1:LOCal[:STATe]" gives
                    // "SOURce1:LOCal:X".
                    string anchor = preBuildScpiName.Substring(0, index - 1);
                    baseAnchor = anchor.TrimEnd(new char[] { '[', ':' });
                    baseAnchor = (baseAnchor + ":X").Replace("::", ":");
                }

                ScpiNode baseNode = null;
                // An index of 0 or less means the keyword was found at the start of the path or
                // not at all, so no parent path is used and the child goes on the anchor for the
                // whole path.
                if (string.IsNullOrEmpty(baseAnchor))
                {
                    baseNode = FindOrCreateAnchor(preBuildScpiName);
                    return baseNode.AddChild(commandString, command, query);
                }

                // Anchors cached by PreBuildScpiCommand are reused; others are looked up or
                // created here.
                if (!_baseNodeDict.ContainsKey(baseAnchor))
                {
                    try
                    {
                        baseNode = FindOrCreateAnchor(baseAnchor);
                    }
                    catch (Exception ex)
                    {
                        // * if useAnchor not found then children will not be created
                        Trace.Write(ex.Message);
                    }
                }
                else
                {
                    baseNode = _baseNodeDict[baseAnchor];
                }
                
                try
                {
                    // If the anchor could not be found or created, baseNode is still null and this
                    // call fails; the failure is written to Trace and the method returns null.
                    result = baseNode.AddChild(commandString, command, query);
                }
                catch (Exception e)
                {
                    Trace.Write(e.Message);
                }
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
            }
            return result;
        }

        /// <summary>
        /// This overload and the next two only remove the '|' markers through PreBuildScpiCommand
        /// and then pass everything to the base class's simple methods.
        /// </summary>
        public ScpiNode AddComplexCommandQueryNode(string scpiCommand, CommandUIAction commandAction, QueryUIAction queryAction, params DataElement[] dataElements)
        {
            string preBuildSCPI = PreBuildScpiCommand(scpiCommand);
            ScpiNode result = base.AddSimpleCommandQueryNode(preBuildSCPI, commandAction, queryAction, dataElements);
            return result;
        }

        public  ScpiNode AddComplexCommandQueryNode(string scpiCommand, CommandUIAction commandAction, QueryUIAction queryAction, params ScpiParameter[] scpiParameters)
        {
            string preBuildSCPI = PreBuildScpiCommand(scpiCommand);
            ScpiNode result = base.AddSimpleCommandQueryNode(preBuildSCPI, commandAction, queryAction, scpiParameters);
            return result;
        }

        public ScpiNode AddComplexParameterlessCommand(string scpiCommand, CommandUIAction commandAction)
        {
            string preBuildSCPI = PreBuildScpiCommand(scpiCommand);
            ScpiNode result = base.AddSimpleParameterlessCommand(preBuildSCPI, commandAction);
            return result;
        }

        /// <summary>
        /// Every part except the last that has '|' after its first character adds an anchor ending
        /// in ':X', cached by its full anchor path; for parts SOURce1, BURSt|N and EXTernal the
        /// anchor is "SOURce1:BURSt|N:X" and the returned path is "SOURce1:BURSt:EXTernal".
        /// </summary>
        public string PreBuildScpiCommand(string scpiCommand)
        {
            string[] preBuildStringSplitArray = SplitScpiString(scpiCommand);
            string result = scpiCommand;
            // A path with only one part is returned unchanged, markers included.
            if (preBuildStringSplitArray.Length > 1)
            {
                for (int i = 0; i < preBuildStringSplitArray.Length - 1; i++)
                {
                    string temp = preBuildStringSplitArray[i];
                    if (temp.IndexOf('|') > 0)
                    {
                        //tempAnchor contains strings from begining to the anchor strings
                        //eg: [:SENSe<CMIM|CSU:X>:AMPLitude:FACTory]| tempAnchor value is:[:SENSe<CMIM|CSU:X>
                        string tempAnchor = i == 0 ? string.Empty : CombineSimpleScpiString(preBuildStringSplitArray.Take(i).ToArray());
                        string anchorWithIndex;
                        if (temp[0] == '[')
                        {
                            //this is case like :[SYSTem:ERRor[:NEXT:X]]:X
                            if (temp[1] == ':')
                            {
                                anchorWithIndex = tempAnchor + temp + ":X";
                            }
                            else
                            {
                                //this is case like: [SOURce[1:X]][:AMPLitude[:STEP:INCRement:X]]
                                //            original string: [SOURce[1]][:AMPLitude[:STEP:INCRement]
                                anchorWithIndex = tempAnchor + "[:" + temp.Substring(1) + ":X";
                            }
                        }
                        else
                        {
                            //this is case like SOURce1:BURSt:X:EXTernal:LOCal[:STATe]
                            anchorWithIndex = tempAnchor + ":" + temp + ":X";
                        }

                        // Each anchor is created only once per build, because the dictionary is
                        // cleared only at the start and end of BuildScpiTree.
                        if (!_baseNodeDict.ContainsKey(anchorWithIndex))
                        {
                            ScpiNode tempNode = FindOrCreateAnchor(anchorWithIndex);
                            if (tempNode != null)
                            {
                                _baseNodeDict.Add(anchorWithIndex, tempNode);
                            }
                        }
                    }
                }
                result = CombineSimpleScpiString(preBuildStringSplitArray);
            }
            return result;
        }

        /// <summary>
        /// The last keyword of a path with its bracket form: "ABORt" from
        /// "[:SENSe]:CORRection:ALLChannels:ABORt", "[:STATe]" from "SOURce1:LOCal[:STATe]".
        /// </summary>
        public string ExtractCommandString(string scpiCommand)
        {
            // SplitScpiString has already turned "[:STATe]" into "[STATe]", so the ':' is put back
            // after the bracket here; an empty path gives an empty string.
            string[] parts = SplitScpiString(scpiCommand);
            string last = parts.Length == 0 ? string.Empty : parts[parts.Length - 1];
            return last.StartsWith("[", StringComparison.Ordinal) ? "[:" + last.Substring(1) : last;
        }

        /// <summary>
        /// Removes '|' markers and normalises brackets, except when the path has only one part,
        /// which is returned as given.
        /// </summary>
        public static string ExtractSimpleScpi(string scpiCommand)
        {
            string[] preBuildStringSplitArray = SplitScpiString(scpiCommand);
            string result = scpiCommand;
            if (preBuildStringSplitArray.Length > 1)
            {
                result = CombineSimpleScpiString(preBuildStringSplitArray);
            }
            return result;
        }

        public static string[] SplitScpiString(string scpi)
        {
            if (scpi == null) throw new ArgumentNullException("scpi");
            // Moving ':' in front of '[' makes each optional keyword its own part:
            // "[:SENSe]:CORRection:ABORt" becomes ":[SENSe]:CORRection:ABORt" and splits into
            // "[SENSe]", "CORRection" and "ABORt", with empty parts dropped.
            string pattern = scpi.Replace("[:", ":[");
            string[] tempArray = pattern.Split(new char[] { ':' });
            string[] result = tempArray.Where(s => s.Length != 0).ToArray();
            return result;
        }

        /// <summary>
        /// Reverses SplitScpiString, keeping only the text before any '|' in each part: "[SENSe]",
        /// "CORRection", "ABORt" become "[:SENSe]:CORRection:ABORt".
        /// </summary>
        public static string CombineSimpleScpiString(string[] array)
        {
            if (array == null) throw new ArgumentNullException("array");
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                string s = array[i];
                if (s.Length == 0) continue;

                string[] temp = s.Split(new char[] { '|' }); 

                if (temp.Length > 0)
                {
                    string items = temp[0];
                    if (items.StartsWith("[", StringComparison.Ordinal))
                    {
                        sb.Append('[');
                        // A part that already starts with "[:" is appended as it is; otherwise ':'
                        // goes after the bracket.
                        if (items[1] == ':') {}
                        else
                        {
                            sb.Append(':');
                        }

                        sb.Append(items.Substring(1));
                    }
                    else
                    {
                        // A ':' is added only between keywords, so the result never starts with
                        // one unless the part itself does.
                        if (sb.Length != 0 && items[0] != ':') sb.Append(':');
                        sb.Append(items);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
