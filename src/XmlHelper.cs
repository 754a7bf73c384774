/*
 * Writes a tree of XElementContext elements to a stream as UTF-8 XML and parses such bytes back
 * into a tree, handling the text byte by byte. Save emits the preamble and the Header line, then
 * WriteTo walks elements and attributes recursively, staging bytes in a 2048-byte block that is
 * flushed to the stream whenever it fills. Load checks the same header prefix, finds the root tag
 * and hands it to Parse. Parse recurses through ParseValue, ParseNext and AddAttribute, all
 * sharing one position index into the input array. parseBuffer and buffer are scratch arrays
 * shared by these methods.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;

    public class XmlHelper
    {
        /// <summary>
        /// Size of the staging block in Save. Every write into the block is followed by a check
        /// that writes all 2048 bytes and resets position to 0 once it is full, so position is
        /// always a valid index for the next byte.
        /// </summary>
        public const int BlockLength = 2048;
        /// <summary>
        /// Scratch bytes that hold UTF-8 encoded non-ASCII text in Save and text bytes to decode in
        /// ParseValue. It is replaced by a larger array when text exceeds it, and the larger array
        /// is kept afterwards.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Holds element names and short ASCII text while parsing; Load reallocates it at 1024
        /// chars, which also limits how long an element name can be.
        /// </summary>
        private char[] parseBuffer;
        /// <summary>
        /// Number of spaces AddNewlineAndIndent writes; WriteTo raises it by Indent around child
        /// nodes and lowers it afterwards.
        /// </summary>
        private int currentIndent;
        private Stream stream;
        /// <summary>
        /// Passed to the root element that Parse creates; child elements take their parent's
        /// Settings instead.
        /// </summary>
        private SerializationSettings serializationSettings;

        /// <summary>
        /// When false, which is the default, no line breaks or indentation are written.
        /// </summary>
        public bool Indented { get; set; }

        public int Indent { get; set; }

        public string Header { get; set; }

        /// <summary>
        /// Save writes to the stream given here, and Indent starts at 2. Load works on a byte array
        /// and does not use the stream.
        /// </summary>
        public XmlHelper(Stream stream)
        {
            this.stream = stream;
            Indent = 2;
            Header = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            buffer = new byte[1024];
        }

        /// <summary>
        /// No stream is set, so this instance serves Load, whose root element receives these
        /// settings; Indent stays 0.
        /// </summary>
        public XmlHelper(SerializationSettings serializationSettings)
        {
            this.serializationSettings = serializationSettings;
            Header = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            buffer = new byte[1024];
        }

        public void Save(XElementContext element)
        {
            // Indentation starts at zero for each document.
            currentIndent = 0;
            byte[] header = GetXmlHeader();
            stream.Write(header, 0, header.Length);
            byte[] block = new byte[BlockLength];
            int position = 0;
            WriteTo(element, block, ref position);
            // Writes the partial block left after the last full-block write.
            if (position > 0)
            {
                stream.Write(block, 0, position);
                position = 0;
            }
        }

        #region Save
        /// <summary>
        /// Writes one element: the start tag with its attributes, then a self-closing end, escaped
        /// text, or the child nodes at one more indent level, followed by the end tag.
        /// </summary>
        private void WriteTo(XElementContext element, byte[] block, ref int position)
        {
            if (Indented) AddNewlineAndIndent(block, ref position);
            block[position++] = (byte)'<';
            // This check follows every single-byte write in the class: on reaching BlockLength the
            // full block is written and position restarts at 0.
            if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
            WriteString(element.Name, block, ref position);

            // Attributes form a linked list read through NextAttribute. Each one is written as a
            // space, the name, =, and the value in quotes, with the value written as is.
            if (element.FirstAttribute != null)
            {
                XElementAttribute attr = element.FirstAttribute;
                while (attr != null)
                {
                    block[position++] = (byte)' ';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    WriteString(attr.Name, block, ref position);
                    block[position++] = (byte)'=';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    block[position++] = (byte)'\"';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    WriteString(attr.Value, block, ref position);
                    block[position++] = (byte)'\"';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }

                    attr = attr.NextAttribute;
                }
            }

            if (element.FirstNode == null)
            {
                if (string.IsNullOrEmpty(element.Value))
                {
                    // The space is written only when there are no attributes, giving '<Name />' as
                    // opposed to '<Name a="1"/>'.
                    if (element.FirstAttribute == null)
                        block[position++] = (byte)' ';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    block[position++] = (byte)'/';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    block[position++] = (byte)'>';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                }
                else
                {
                    block[position++] = (byte)'>';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    // & is replaced first, so the & in the entities added for < and > is not
                    // escaped again; 'a<b' becomes 'a&lt;b'.
                    string s = element.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                    WriteString(s, block, ref position);
                    block[position++] = (byte)'<';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    block[position++] = (byte)'/';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    WriteString(element.Name, block, ref position);
                    block[position++] = (byte)'>';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                }
            }
            else
            {
                block[position++] = (byte)'>';
                if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                XElementNode node = element.FirstNode;
                // A non-null Value takes precedence over children: it is written as the text, and
                // the child nodes are not written.
                string s = element.Value?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

                if (s != null)
                {
                    WriteString(s, block, ref position);
                    block[position++] = (byte)'<';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    block[position++] = (byte)'/';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    WriteString(element.Name, block, ref position);
                    block[position++] = (byte)'>';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }

                }
                else
                {
                    // Children sit one Indent deeper; the matching decrease follows the loop,
                    // before the end tag.
                    currentIndent += Indent;
                    while (node != null)
                    {
                        // Nested XElementContext children recurse; any other node is written as a
                        // leaf tag that holds only its escaped Value.
                        XElementContext childElement = node as XElementContext;
                        if (childElement != null)
                        {
                            WriteTo(childElement, block, ref position);
                        }
                        else
                        {
                            if (Indented) AddNewlineAndIndent(block, ref position);
                            block[position++] = (byte)'<';
                            if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                            WriteString(node.Name, block, ref position);
                            string value = node.Value;
                            // A null or empty leaf value gives a self-closing tag with a space
                            // before the slash.
                            if (value == null || value.Length == 0)
                            {
                                block[position++] = (byte)' ';
                                if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                                block[position++] = (byte)'/';
                                if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                                block[position++] = (byte)'>';
                                if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                            }
                            else
                            {
                                block[position++] = (byte)'>';
                                if (position >= BlockLength)
                                { position = 0; stream.Write(block, 0, BlockLength); }
                                int byteCount = Encoding.UTF8.GetByteCount(value);
                                // Equal char and byte counts mean every char is ASCII, since any
                                // other char encodes to two or more UTF-8 bytes. Only then is each
                                // char stored as one byte, with the five XML special characters
                                // written as entities.
                                if (value.Length == byteCount)
                                {
                                    for (int i = 0; i < byteCount; i++)
                                    {
                                        if (value[i] == '<') WriteString("&lt;", block, ref position);
                                        else if (value[i] == '>') WriteString("&gt;", block, ref position);
                                        else if (value[i] == '&') WriteString("&amp;", block, ref position);
                                        else if (value[i] == '\'') WriteString("&apos;", block, ref position);
                                        else if (value[i] == '\"') WriteString("&quot;", block, ref position);
                                        else
                                        {
                                            block[position++] = (byte)value[i];
                                            if (position >= BlockLength)
                                            {
                                                position = 0; stream.Write(block, 0, BlockLength);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-ASCII text is escaped as above and written directly to the
                                    // stream, after the pending block bytes so the order is kept.
                                    value = System.Security.SecurityElement.Escape(value);
                                    byteCount = Encoding.UTF8.GetByteCount(value);
                                    // The buffer grows to fit, and the larger array is kept for
                                    // later text.
                                    if (byteCount > buffer.Length)
                                        buffer = new byte[byteCount];
                                    Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, 0);
                                    if (position > 0)
                                    {
                                        stream.Write(block, 0, position);
                                        position = 0;
                                    }
                                    stream.Write(buffer, 0, byteCount);
                                }
                                block[position++] = (byte)'<';
                                if (position >= BlockLength)
                                {
                                    position = 0; stream.Write(block, 0, BlockLength);
                                }
                                block[position++] = (byte)'/';
                                if (position >= BlockLength)
                                {
                                    position = 0; stream.Write(block, 0, BlockLength);
                                }
                                WriteString(node.Name, block, ref position);
                                block[position++] = (byte)'>';
                                if (position >= BlockLength)
                                {
                                    position = 0; stream.Write(block, 0, BlockLength);
                                }
                            }
                        }
                        node = node.NextNode;
                    }
                    // Returns to the parent's depth so the end tag lines up with its start tag.
                    currentIndent -= Indent;
                    if (Indented) AddNewlineAndIndent(block, ref position);
                    block[position++] = (byte)'<';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    block[position++] = (byte)'/';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                    WriteString(element.Name, block, ref position);
                    block[position++] = (byte)'>';
                    if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
                }
            }
        }

        /// <summary>
        /// Writes CR LF and then currentIndent spaces; with Indent 2, an element two levels below
        /// the root gets four spaces.
        /// </summary>
        private void AddNewlineAndIndent(byte[] block, ref int position)
        {
            block[position++] = (byte)'\r';
            if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
            block[position++] = (byte)'\n';
            if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
            for (int i = 0; i < currentIndent; i++)
            {
                block[position++] = (byte)' ';
                if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
            }
        }

        /// <summary>
        /// Stores each char as one byte by casting, which suits ASCII text; each byte goes through
        /// the usual flush check.
        /// </summary>
        private void WriteString(string s, byte[] block, ref int position)
        {
            for (int i = 0; i < s.Length; i++)
            {
                block[position++] = (byte)s[i];
                if (position >= BlockLength) { position = 0; stream.Write(block, 0, BlockLength); }
            }
        }
        #endregion

        #region Load
        /// <summary>
        /// Parses a complete document held in inputBlock and returns the root element. It returns
        /// null when the input ends before the root tag, inside a tag name or in an attribute area;
        /// ParseValue, ParseNext and AddAttribute throw XmlException instead.
        /// </summary>
        public XElementContext Load(byte[] inputBlock)
        {
            if (inputBlock == null)
                throw new ArgumentNullException("inputBlock");
            int position = 0;
            // Reallocated on every call; the limits on name length and on buffered ASCII text are
            // measured against this size.
            parseBuffer = new char[1024];
            byte[] header = GetXmlHeader();
            // headerError stays true only while each input byte matches the header. A mismatch, or
            // input no longer than the header, sets it false and Load throws.
            bool headerError = true;
            for (int i = 0; i < header.Length; i++)
            {
                byte b = inputBlock[position++];
                if (position >= inputBlock.Length) { headerError = false; break; }
                if (header[i] != b) { headerError = false; break; }
            }
            if (!headerError) throw new XmlException("Invalid format.");

            // Each read takes a byte, advances position, and treats position reaching the array
            // length as the end of input. Here, bytes after the header are skipped up to the
            // root's '<'.
            int value = inputBlock[position++];
            if (position >= inputBlock.Length) { return null; }
            while (value != '<')
            {
                value = inputBlock[position++];
                if (position >= inputBlock.Length) { return null; }
            }

            // The first byte of the root's name, handed to Parse as the current value.
            value = inputBlock[position++];
            if (position >= inputBlock.Length) { return null; }

            XElementContext element = Parse(null, value, inputBlock, ref position);
            return element;
        }

        /// <summary>
        /// The UTF-8 preamble followed by Header encoded as UTF-8. Save writes it and Load requires
        /// it at the start, so both sides must use the same Header.
        /// </summary>
        private byte[] GetXmlHeader()
        {
            byte[] bom = Encoding.UTF8.GetPreamble();
            byte[] headerBlock = Encoding.UTF8.GetBytes(Header);
            byte[] header = Function.Combine(bom, headerBlock);
            return header;
        }

        /// <summary>
        /// Parses one element whose name begins with value, attaching it to parentElement when one
        /// is given, and advances position past the element.
        /// </summary>
        private XElementContext Parse(XElementContext parentElement, int value, byte[] inputBlock, ref int position)
        {
            int i = 0;
            // The name ends at '>', a space or '/'; a name longer than parseBuffer throws.
            while (value != '>' && value != ' ' && value != '/')
            {
                if (i >= parseBuffer.Length)
                    throw new XmlException("Invalid format.");
                parseBuffer[i] = (char)value;
                i++;
                value = inputBlock[position++];
                if (position >= inputBlock.Length) { return null; }
            }
            string elementName = new String(parseBuffer, 0, i);

            XElementContext element;
            // The root takes the helper's settings. A child takes its parent's settings and is
            // added to the parent at once, before its content is read.
            if (parentElement == null)
            {
                element = new XElementContext(elementName, serializationSettings);
            }
            else
            {
                element = new XElementContext(elementName, parentElement.Settings);
                parentElement.Add(element);
            }

            if (value == '>') //Element
            {
                // ParseValue reads the text and then either the end tag (finished) or a first
                // child. After each child the loop skips to the next '<' and lets ParseNext read
                // another child or the end tag.
                bool finished = ParseValue(element, value, inputBlock, ref position);
                while (!finished)
                {
                    do
                    {
                        value = inputBlock[position++];
                        if (position >= inputBlock.Length) { return null; }
                    } while (value != '<');
                    finished = ParseNext(element, value, inputBlock, ref position);
                }
            }
            else if (value == ' ') //Attribute
            {
                // Spaces after the name are skipped; the writer's '<Name />' form arrives in this
                // branch and ends at the '/' check below.
                value = inputBlock[position++];
                if (position >= inputBlock.Length) { return null; }
                while (value == ' ')
                {
                    value = inputBlock[position++];
                    if (position >= inputBlock.Length) { return null; }
                }
                while (value != '>')
                {
                    // A '/' here means a self-closing tag such as '<A x="1"/>' or '<A />'; the
                    // element gets an empty Value and no content is read.
                    if (value == '/')
                    {
                        value = inputBlock[position++];
                        if (position >= inputBlock.Length && value != '>') { return null; }
                        while (value != '>')
                        {
                            value = inputBlock[position++];
                            if (position >= inputBlock.Length) { return null; }
                        }
                        element.Value = string.Empty;
                        return element;
                    }
                    else
                    {
                        // AddAttribute returns the first non-space byte after the pair: another
                        // attribute name, '/' or '>'.
                        value = AddAttribute(value, element, inputBlock, ref position);
                    }
                }


                // After '>' the content is read the same way as in the branch without attributes.
                bool finished = ParseValue(element, value, inputBlock, ref position);
                while (!finished)
                {
                    do
                    {
                        value = inputBlock[position++];
                        if (position >= inputBlock.Length) { return null; }
                    } while (value != '<');
                    finished = ParseNext(element, value, inputBlock, ref position);
                }

            }
            else if (value == '/') //"<PropertyAssembly/>"
            {
                // For '<Name/>' with no space, the code skips to '>' and the element gets one
                // empty XElementNode child, not an empty Value as in the attribute branch.
                value = inputBlock[position++];
                if (position >= inputBlock.Length) { return null; }
                while (value != '>')
                {
                    value = inputBlock[position++];
                    if (position >= inputBlock.Length) { return null; }
                }
                element.Add(new XElementNode(string.Empty));
                return element;
            }
            return element;
        }

        /// <summary>
        /// Reads the text after a start tag up to the next '&lt;'. If an end tag follows, it checks
        /// the name, stores the text as Content and returns true. If a child tag follows, it parses
        /// that child without keeping the text read so far and returns false.
        /// </summary>
        private bool ParseValue(XElementContext element, int value, byte[] inputBlock, ref int position)
        {
            List<byte> list = null;
            int i = 0;
            bool useAnsi = true;
            int ampersandCount = 0; //replace for later
            value = inputBlock[position++];
            if (position >= inputBlock.Length)
            { throw new XmlException("Invalid format."); }
            while (value != '<')
            {
                // Once a byte above 127 appears, or the text outgrows parseBuffer, bytes go to
                // list instead, seeded with the chars already buffered. Both conditions persist,
                // so every later byte also goes to list and the whole text is decoded as UTF-8.
                if (value > 127) useAnsi = false;
                // '&' bytes are counted so ReplaceAmpersand runs only when an entity may be
                // present, and so it can stop early.
                if (value == '&') ampersandCount++;
                if (i < parseBuffer.Length && useAnsi)
                {
                    parseBuffer[i] = (char)value;
                }
                else
                {
                    if (list == null)
                    {
                        list = new List<byte>();
                        for (int j = 0; j < i; j++)
                        {
                            list.Add((byte)parseBuffer[j]);
                        }
                    }
                    list.Add((byte)value);
                }

                value = inputBlock[position++];
                if (position >= inputBlock.Length)
                { throw new XmlException("Invalid format."); }
                i++;
            }
            value = inputBlock[position++];
            if (position >= inputBlock.Length)
            { throw new XmlException("Invalid format."); }
            // '</' must be followed by exactly this element's name and then '>'; anything else
            // throws.
            if (value == '/')//end "</tag>"
            {
                string endElementName = element.Name;
                for (int j = 0; j < endElementName.Length; j++)
                {
                    value = inputBlock[position++];
                    if (position >= inputBlock.Length)
                    { throw new XmlException("Invalid format."); }
                    if (value != endElementName[j]) throw new XmlException("Invalid format.");
                }
                value = inputBlock[position++];
                if (position >= inputBlock.Length && value != '>')
                { throw new XmlException("Invalid format."); }
                if (value != '>') throw new XmlException("Invalid format.");
                if (i > 0)
                {
                    string s;
                    // list is null only for ASCII text of at most 1024 chars held in parseBuffer.
                    if (list == null)
                    {
                        s = new string(parseBuffer, 0, i);
                    }
                    else
                    {
                        byte[] inBytes;
                        // The shared buffer is reused when it is large enough; otherwise a new
                        // array is made for this text only.
                        if (list.Count <= buffer.Length)
                        {
                            inBytes = buffer;
                            list.CopyTo(0, inBytes, 0, list.Count);
                        }
                        else
                        {
                            inBytes = list.ToArray();
                        }
                        s = Encoding.UTF8.GetString(inBytes, 0, list.Count);

                    }
                    if (ampersandCount > 0) s = ReplaceAmpersand(ampersandCount, s);
                    // Content is set only while the element has no child elements.
                    if (!element.HasElements) element.Content = s;
                }
                else
                {
                    // '<A></A>' gives an empty Content rather than leaving it unset.
                    if (!element.HasElements)
                        element.Content = string.Empty;
                }
                return true;
            }
            else
            {
                // A child start tag follows, so the text read before it, including indentation
                // whitespace written by Save, is not kept.
                Parse(element, value, inputBlock, ref position);
                return false;
            }
        }

        /// <summary>
        /// Called with position just past a '&lt;' between children. It either reads the element's
        /// end tag and returns true, or parses the next child and returns false.
        /// </summary>
        private bool ParseNext(XElementContext element, int value, byte[] inputBlock, ref int position)
        {
            value = inputBlock[position++];
            if (position >= inputBlock.Length)
            { throw new XmlException("Invalid format."); }
            if (value == '/')//end "</tag>"
            {
                string endElementName = element.Name;
                for (int j = 0; j < endElementName.Length; j++)
                {
                    value = inputBlock[position++];
                    if (position >= inputBlock.Length)
                    { throw new XmlException("Invalid format."); }
                    if (value != endElementName[j]) throw new XmlException("Invalid format.");
                }
                // Reaching the end of input right after the name counts as a completed end tag, so
                // the root's final '>' may be the last byte.
                value = inputBlock[position++];
                if (position >= inputBlock.Length)
                { return true; }
                if (value != '>') throw new XmlException("Invalid format.");
                return true;
            }
            else
            {
                Parse(element, value, inputBlock, ref position);
                return false;
            }
        }

        /// <summary>
        /// Replaces the five predefined entities in turn. &amp;amp; comes after &amp;lt; and
        /// &amp;gt;, so '&amp;amp;lt;' yields '&amp;lt;' and not '&lt;'. ampersandCount drops by
        /// one for each entity kind that shortened the string, not for each occurrence:
        /// 'x&amp;lt;y' (count 1) stops after the first kind, while 'a&amp;lt;b&amp;lt;c' (count 2)
        /// tries all five.
        /// </summary>
        private static string ReplaceAmpersand(int ampersandCount, string s)
        {
            string[] ampersandArray = new string[] { "&lt;", "&gt;", "&amp;", "&apos;", "&quot;" };
            string[] charArray = new string[] { "<", ">", "&", "'", "\"" };
            for (int i = 0; i < ampersandArray.Length; i++)
            {
                int oldLength = s.Length;
                s = s.Replace(ampersandArray[i], charArray[i]);
                if (s.Length < oldLength) ampersandCount--;
                if (ampersandCount <= 0) break;
            }
            return s;
        }

        /// <summary>
        /// Reads one name="value" pair and returns the first non-space byte after it. The name ends
        /// at the last '=' before the opening quote.
        /// </summary>
        private static int AddAttribute(int value, XElementContext element, byte[] inputBlock, ref int position)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            int i = 0;
            int indexEqual = -1;
            int indexFirstQuotes = -1;
            int indexSecondQuotes = -1;
            // sb holds the whole pair; i counts the bytes read after this first char, so a char
            // recorded at i sits at index i + 1 in sb.
            sb.Append((char)value);
            while (indexSecondQuotes < 0)
            {
                value = inputBlock[position++];
                if (position >= inputBlock.Length)
                { throw new XmlException("Invalid format."); }

                sb.Append((char)value);
                if (value == '\"')
                {
                    if (indexFirstQuotes < 0)
                        indexFirstQuotes = i;
                    else if (indexSecondQuotes < 0)
                        indexSecondQuotes = i;
                }
                else if (value == '=' && indexFirstQuotes < 0)
                {
                    indexEqual = i;
                }
                i++;
                // A pair whose closing quote is not found within 1025 bytes after its first char
                // throws.
                if (i > 1024) throw new XmlException("Invalid format.");
            }
            string name = sb.ToString();
            // For 'id="5"', '=' is recorded at i = 1, so the name is the first 2 chars, 'id'. The
            // quotes at i = 2 and 4 give Substring(4, 1), which is '5'. Each byte is taken as one
            // char, and no entity is replaced.
            string nameString = name.Substring(0, indexEqual + 1);
            string valueString = name.Substring(indexFirstQuotes + 2, indexSecondQuotes - indexFirstQuotes - 1);
            element.WriteAttribute(nameString, valueString);

            value = inputBlock[position++];
            if (position >= inputBlock.Length)
            { throw new XmlException("Invalid format."); }
            while (value == ' ')
            {
                value = inputBlock[position++];
                if (position >= inputBlock.Length)
                { throw new XmlException("Invalid format."); }
            }
            return value;
        }
        #endregion
    }
}
