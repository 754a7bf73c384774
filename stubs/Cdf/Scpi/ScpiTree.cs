// Stand-in for outside code (the host's SCPI engine): the node tree, commands and queries, and
// the engine that parses one SCPI line, dispatches it to a node's action and formats the reply.
// Written from this library's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    public class ScpiCommand
    {
        public ScpiCommand(ScpiParameter[] parameters, CommandUIAction action)
        {
            Parameters = (parameters ?? new ScpiParameter[0]).Where(p => p != null).ToArray();
            Action = action;
        }

        public ScpiCommand(ScpiParameter parameter, CommandUIAction action)
            : this(new[] { parameter }, action)
        {
        }

        public ScpiParameter[] Parameters { get; private set; }

        internal CommandUIAction Action { get; private set; }
    }

    public class ScpiQuery
    {
        /// <summary>arguments may be null (no arguments); responses are joined with commas.</summary>
        public ScpiQuery(ScpiParameter[] arguments, QueryUIAction action, params ScpiParameter[] responses)
        {
            Arguments = (arguments ?? new ScpiParameter[0]).Where(p => p != null).ToArray();
            Action = action;
            Responses = (responses ?? new ScpiParameter[0]).Where(p => p != null).ToArray();
        }

        internal ScpiParameter[] Arguments { get; private set; }

        internal ScpiParameter[] Responses { get; private set; }

        internal QueryUIAction Action { get; private set; }
    }

    /// <summary>One keyword of a header path ("RADio", "CHANnel3"); optional when written in brackets.</summary>
    internal sealed class Keyword
    {
        internal Keyword(string text, bool optional)
        {
            int end = text.Length;
            while (end > 0 && char.IsDigit(text[end - 1]))
                end--;
            string mnemonic = end == 0 ? text : text.Substring(0, end);
            if (end > 0 && end < text.Length)
                FixedSuffix = int.Parse(text.Substring(end), CultureInfo.InvariantCulture);
            Text = mnemonic;
            Long = mnemonic.ToUpperInvariant();
            string shortForm = new string(mnemonic.Where(c => !char.IsLower(c)).ToArray());
            Short = shortForm.Length == 0 ? Long : shortForm.ToUpperInvariant();
            Optional = optional;
        }

        internal string Text { get; private set; }
        internal string Long { get; private set; }
        internal string Short { get; private set; }
        internal int? FixedSuffix { get; private set; }
        internal bool Optional { get; private set; }

        internal bool SameAs(Keyword other)
        {
            return Long == other.Long && FixedSuffix == other.FixedSuffix;
        }

        internal bool Matches(string mnemonic)
        {
            return mnemonic == Long || mnemonic == Short;
        }

        public override string ToString()
        {
            string text = Text + (FixedSuffix.HasValue ? FixedSuffix.Value.ToString(CultureInfo.InvariantCulture) : "");
            return Optional ? "[:" + text + "]" : text;
        }

        /// <summary>
        /// Splits a path such as "[:SOURce]:RADio:WAVeform" or "[SOURce[1]][:AMPLitude]" into
        /// keywords. Text after '|' in a part (alternatives, options) is ignored.
        /// </summary>
        internal static List<Keyword> ParsePath(string path)
        {
            List<Keyword> result = new List<Keyword>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            bool optional = false;
            bool skipping = false;
            Action flush = () =>
            {
                if (current.Length > 0)
                    result.Add(new Keyword(current.ToString(), optional));
                current.Length = 0;
                skipping = false;
            };
            foreach (char c in path ?? string.Empty)
            {
                if (c == '[')
                {
                    flush();
                    depth++;
                }
                else if (c == ']')
                {
                    flush();
                    depth = Math.Max(0, depth - 1);
                }
                else if (c == ':')
                {
                    flush();
                }
                else if (c == '|' || c == '<' || c == '>')
                {
                    skipping = true;
                }
                else if (!skipping && (char.IsLetterOrDigit(c) || c == '_' || c == '*'))
                {
                    if (current.Length == 0)
                        optional = depth > 0;
                    current.Append(c);
                }
            }
            flush();
            return result;
        }
    }

    /// <summary>A node of the SCPI tree: a keyword with its command and/or query.</summary>
    public class ScpiNode
    {
        private readonly List<ScpiNode> children = new List<ScpiNode>();
        private string groupName;

        internal ScpiNode(ScpiNode parent, Keyword keyword)
        {
            Parent = parent;
            Keyword = keyword;
            CustomerVisible = true;
        }

        public ScpiNode Parent { get; private set; }

        internal Keyword Keyword { get; private set; }

        internal List<ScpiNode> Children
        {
            get { return children; }
        }

        internal ScpiCommand Command { get; set; }

        internal ScpiQuery Query { get; set; }

        /// <summary>Whether the node is listed to customers; hidden nodes still work.</summary>
        public bool CustomerVisible { get; set; }

        /// <summary>The group the node belongs to; ScpiTree.RemoveGroup removes the whole group.</summary>
        public string GroupName
        {
            get { return groupName; }
            set
            {
                groupName = value;
                Grouped = true;
            }
        }

        internal bool Grouped { get; private set; }

        /// <summary>Numeric suffix the keyword takes (RADio&lt;n&gt;); null for none.</summary>
        public NumericSuffixDataElement NumericSuffix { get; set; }

        /// <summary>
        /// The node for the path (relative to this node) with its command and query; nodes on the
        /// way are created where missing. A null command or query leaves that side as it was.
        /// </summary>
        public ScpiNode AddChild(string command, ScpiCommand scpiCommand, ScpiQuery scpiQuery)
        {
            ScpiNode node = this;
            foreach (Keyword keyword in Keyword.ParsePath(command))
                node = node.GetOrAdd(keyword);
            if (scpiCommand != null)
                node.Command = scpiCommand;
            if (scpiQuery != null)
                node.Query = scpiQuery;
            return node;
        }

        /// <summary>Removes the node from anywhere below this one.</summary>
        public void DeleteGrandchild(ScpiNode node)
        {
            if (children.Remove(node))
                return;
            foreach (ScpiNode child in children)
                child.DeleteGrandchild(node);
        }

        internal ScpiNode GetOrAdd(Keyword keyword)
        {
            ScpiNode child = children.FirstOrDefault(c => c.Keyword.SameAs(keyword));
            if (child == null)
            {
                child = new ScpiNode(this, keyword);
                children.Add(child);
            }
            return child;
        }

        internal string Path
        {
            get { return Parent == null ? string.Empty : Parent.Path + (Keyword.Optional ? "[:" + Keyword.Text + "]" : ":" + Keyword.Text); }
        }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>The engine's node tree.</summary>
    public class ScpiTree
    {
        private readonly ScpiNode root = new ScpiNode(null, new Keyword("ROOT", false));

        internal ScpiNode Root
        {
            get { return root; }
        }

        /// <summary>The node at the path (brackets optional, a trailing ":X" ignored), or null.</summary>
        public ScpiNode FindNode(string path)
        {
            List<Keyword> keywords = Keyword.ParsePath(path);
            if (keywords.Count > 0 && keywords[keywords.Count - 1].Long == "X")
                keywords.RemoveAt(keywords.Count - 1);
            ScpiNode node = root;
            foreach (Keyword keyword in keywords)
            {
                node = node.Children.FirstOrDefault(c => c.Keyword.SameAs(keyword));
                if (node == null)
                    return null;
            }
            return node;
        }

        /// <summary>Removes the nodes of a group, and the nodes left with nothing to do.</summary>
        public void RemoveGroup(string groupName)
        {
            RemoveGroup(root, groupName);
        }

        private static void RemoveGroup(ScpiNode node, string groupName)
        {
            node.Children.RemoveAll(c => c.Grouped && c.GroupName == groupName);
            foreach (ScpiNode child in node.Children)
                RemoveGroup(child, groupName);
            node.Children.RemoveAll(c => c.Children.Count == 0 && c.Command == null && c.Query == null && c.NumericSuffix == null);
        }

        internal ScpiNode FindOrCreateAnchor(string path)
        {
            List<Keyword> keywords = Keyword.ParsePath(path);
            ScpiNode node = root;
            for (int i = 0; i < keywords.Count - 1; i++)
                node = node.GetOrAdd(keywords[i]);
            return node;
        }

        internal static string LastPart(string path)
        {
            List<Keyword> keywords = Keyword.ParsePath(path);
            return keywords.Count == 0 ? string.Empty : keywords[keywords.Count - 1].ToString();
        }

        /// <summary>
        /// The node a header (without '?') addresses, with the numeric suffixes it gives. Optional
        /// keywords may be left out. Throws -113 for an unknown header, -114 for a suffix outside
        /// its range.
        /// </summary>
        internal ScpiNode Resolve(string header, bool query, IDictionary suffixes)
        {
            string[] parts = header.TrimStart(':').Split(':');
            if (parts.Any(p => p.Length == 0))
                throw ScpiParameter.Error(ScpiStatusNumber.UndefinedHeader, header);
            List<KeyValuePair<NumericSuffixDataElement, int>> found = null;
            bool outOfRange = false;
            ScpiNode node = Match(root, parts, 0, query, new List<KeyValuePair<NumericSuffixDataElement, int>>(), ref found, ref outOfRange)
                ?? Match(root, parts, 0, !query, new List<KeyValuePair<NumericSuffixDataElement, int>>(), ref found, ref outOfRange);
            if (node == null)
                throw ScpiParameter.Error(outOfRange ? ScpiStatusNumber.HeaderSuffixOutOfRange : ScpiStatusNumber.UndefinedHeader, header);
            foreach (var pair in found)
                suffixes[pair.Key] = pair.Value;
            return node;
        }

        private static ScpiNode Match(ScpiNode node, string[] parts, int index, bool query,
            List<KeyValuePair<NumericSuffixDataElement, int>> path,
            ref List<KeyValuePair<NumericSuffixDataElement, int>> found, ref bool outOfRange)
        {
            if (index == parts.Length && node.Parent != null && (query ? node.Query != null : node.Command != null))
            {
                found = path;
                return node;
            }
            foreach (ScpiNode child in node.Children)
            {
                if (index < parts.Length)
                {
                    List<KeyValuePair<NumericSuffixDataElement, int>> next = path;
                    if (MatchPart(child, parts[index], ref next, ref outOfRange))
                    {
                        ScpiNode result = Match(child, parts, index + 1, query, next, ref found, ref outOfRange);
                        if (result != null)
                            return result;
                    }
                }
                if (child.Keyword.Optional)
                {
                    ScpiNode result = Match(child, parts, index, query, path, ref found, ref outOfRange);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        private static bool MatchPart(ScpiNode node, string part, ref List<KeyValuePair<NumericSuffixDataElement, int>> path, ref bool outOfRange)
        {
            int end = part.Length;
            while (end > 0 && char.IsDigit(part[end - 1]))
                end--;
            if (!node.Keyword.Matches(part.Substring(0, end).ToUpperInvariant()))
                return false;
            string digits = part.Substring(end);
            int suffix;
            if (digits.Length > 0 && !int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out suffix))
                return false;
            suffix = digits.Length > 0 ? int.Parse(digits, CultureInfo.InvariantCulture) : -1;
            if (node.Keyword.FixedSuffix.HasValue)
                return suffix == node.Keyword.FixedSuffix.Value || (suffix < 0 && node.Keyword.FixedSuffix.Value == 1);
            if (node.NumericSuffix != null)
            {
                if (suffix < 0)
                    return true;
                if (suffix < node.NumericSuffix.MinValue || suffix > node.NumericSuffix.MaxValue)
                {
                    outOfRange = true;
                    return false;
                }
                path = new List<KeyValuePair<NumericSuffixDataElement, int>>(path) { new KeyValuePair<NumericSuffixDataElement, int>(node.NumericSuffix, suffix) };
                return true;
            }
            return suffix < 0;
        }
    }

    /// <summary>
    /// The application's SCPI engine: keeps the node tree and executes SCPI lines against it.
    /// </summary>
    public class ScpiEngine
    {
        private readonly ScpiTree tree = new ScpiTree();
        private readonly object sync = new object();
        private readonly SessionId defaultSession = new SessionId("SCPI");

        public ScpiTree ScpiTree
        {
            get { return tree; }
        }

        /// <summary>
        /// Executes one SCPI line (a header, '?' for a query, then comma-separated arguments) and
        /// returns the reply of a query, or null for a command. A refused line throws an
        /// InstrumentException with its SCPI error number.
        /// </summary>
        public string Execute(string line, SessionId session = null)
        {
            if (line == null)
                throw new ArgumentNullException("line");
            line = line.TrimStart().TrimEnd('\r', '\n');
            if (line.Length == 0)
                return null;
            int space = 0;
            while (space < line.Length && !char.IsWhiteSpace(line[space]))
                space++;
            string header = line.Substring(0, space);
            string[] arguments = SplitArguments(line.Substring(space).TrimStart());
            bool isQuery = header.EndsWith("?", StringComparison.Ordinal);
            if (isQuery)
                header = header.Substring(0, header.Length - 1);

            lock (sync)
            {
                Hashtable data = new Hashtable();
                ScpiNode node = tree.Resolve(header, isQuery, data);
                if (isQuery && node.Query == null)
                    throw ScpiParameter.Error(ScpiStatusNumber.UndefinedHeader, "no query form");
                if (!isQuery && node.Command == null)
                    throw ScpiParameter.Error(ScpiStatusNumber.CommandError, "query only");

                ScpiParameter[] parameters = isQuery ? node.Query.Arguments : node.Command.Parameters;
                UIAction action = isQuery ? (UIAction)node.Query.Action : node.Command.Action;
                try
                {
                    FillParameters(parameters, arguments);
                    UpdateSuffixValues(node, data);
                    if (action != null)
                        action.Invoke(data, session ?? defaultSession);
                    return isQuery ? string.Join(",", node.Query.Responses.Select(r => r.Format()).ToArray()) : null;
                }
                catch (InstrumentException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    ScpiStatusNumber number = isQuery ? ScpiStatusNumber.QueryError : ScpiStatusNumber.ExecutionError;
                    throw new InstrumentException(number, StatusSystem.GetText(number) + "; " + ex.Message);
                }
            }
        }

        private static void FillParameters(ScpiParameter[] parameters, string[] arguments)
        {
            if (arguments.Length > parameters.Length)
                throw ScpiParameter.Error(ScpiStatusNumber.ParameterNotAllowed, null);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i < arguments.Length)
                    parameters[i].Parse(arguments[i]);
                else if (parameters[i].IsOptional)
                    parameters[i].ResetToInitial();
                else
                    throw ScpiParameter.Error(ScpiStatusNumber.MissingParameter, null);
            }
        }

        /// <summary>The suffix elements on the path hold the suffixes given, or their first value.</summary>
        private static void UpdateSuffixValues(ScpiNode node, IDictionary data)
        {
            for (ScpiNode n = node; n != null; n = n.Parent)
            {
                if (n.NumericSuffix != null)
                {
                    object given = data[n.NumericSuffix];
                    AccessorHelper.SetValue(n.NumericSuffix.Inner, given ?? n.NumericSuffix.Inner.InitialValue);
                }
            }
        }

        /// <summary>Splits at commas outside quoted strings and blocks; trims each argument.</summary>
        internal static string[] SplitArguments(string text)
        {
            List<string> result = new List<string>();
            if (text.Trim().Length == 0)
                return result.ToArray();
            StringBuilder current = new StringBuilder();
            bool verbatim = false;
            Action flush = () =>
            {
                string token = current.ToString().TrimStart();
                result.Add(verbatim ? token : token.TrimEnd());
                current.Length = 0;
                verbatim = false;
            };
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (verbatim && char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '"' || c == '\'')
                {
                    int close = i + 1;
                    while (close < text.Length && !(text[close] == c && (close + 1 >= text.Length || text[close + 1] != c)))
                        close += text[close] == c ? 2 : 1;
                    close = Math.Min(close, text.Length - 1);
                    current.Append(text, i, close - i + 1);
                    i = close + 1;
                    verbatim = true;
                }
                else if (c == '#' && i + 1 < text.Length && char.IsDigit(text[i + 1]))
                {
                    int digits = text[i + 1] - '0';
                    int length;
                    int end = i + 2;
                    if (digits == 0)
                        end = text.Length;
                    else if (i + 2 + digits <= text.Length && int.TryParse(text.Substring(i + 2, digits), NumberStyles.None, CultureInfo.InvariantCulture, out length))
                        end = Math.Min(text.Length, i + 2 + digits + length);
                    current.Append(text, i, end - i);
                    i = end;
                    verbatim = true;
                }
                else if (c == ',')
                {
                    flush();
                    i++;
                }
                else
                {
                    current.Append(c);
                    i++;
                }
            }
            flush();
            return result.ToArray();
        }
    }
}
