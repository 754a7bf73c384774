using System;
using System.Reflection;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Provides extension methods that allow the developer to easily 
    /// manage the serialization of xml files
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Get the element's type id is one is specified.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetTypeId(this XElement element)
        {
            // Returns null when the element carries no xsiType attribute, so callers can tell "no
            // type id" apart from an empty one.
            XAttribute attribute = element.Attribute(XElementContext2.xsiType);
            return (attribute != null) ? attribute.Value : null;
        }

        /// <summary>
        /// Set this element's type id
        /// </summary>
        /// <param name="element"></param>
        /// <param name="id"></param>
        public static void SetTypeId(this XElement element, string id)
        {
            // SetAttributeValue removes the attribute when id is null, so passing null clears the
            // type id.
            element.SetAttributeValue(XElementContext2.xsiType, id);
        }

        /// <summary>
        /// Return all the element's children as a IList. This provides backwards
        /// compatibility with the .NET 3.5 version of LinqToXml.
        /// </summary>
        /// <param name="element">This element</param>
        /// <returns></returns>
        public static IList<XElement> Children(this XElement element)
        {
            // The list is a live, read-only view over the element's direct child elements, and
            // every call walks the current children again.
            return new XElementList(element);
        }

        /// <summary>
        /// Find a subelement of this element by name.  If the subelement is not found, the 
        /// method will create one, add it to this element, and return it.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static XElement FindOrCreateSubElement(this XElement element, string key)
        {
            // Only the first child with this name is returned; later siblings of the same name are
            // never reached.
            XElement subElement = element.Element(key);
            if (subElement == null)
            {
                subElement = new XElement(key);
                element.Add(subElement);
            }

            return subElement;
        }

        /// <summary>
        /// Find a subelement of this element by name.  If the subelement is not found, the 
        /// method will create one, add it to this element, and return it.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static XElement FindOrCreateSubElement(this XElement element, params string[] keys)
        {
            // A null element is rejected up front, while a null keys array returns null instead of
            // throwing.
            if (element == null)
                throw new ArgumentNullException("element");

            if (keys == null)
                return null;  // at least one keys must be provided
                    
            // The walk starts at the element itself, and each key moves one level down, creating
            // missing levels as it goes.
            XElement subele = element;
            foreach (string key in keys) {
                // A null key anywhere in the path ends the walk and makes the whole call return
                // null.
                if (key == null)
                    subele = null;

                // As long as the element is found, iterate thru the subelements provided 
                // by "keys".  
                if (subele == null)
                    break;    // quit the foreach loop

                if (key != null)  // for C# compiler 
                {
                    // A key with no space is a plain element name. A key with a space is read as
                    // "name index", for example "Datum 3" selects the fourth child.
                    if (!key.Contains(' '))  // there is no space in this key
                    {
                        // Find an existing node or create a new node and re-iterate the loop
                        XElement foundele = subele.Element(key);
                        if (foundele == null) {
                            foundele = new XElement(key);
                            subele.Add(foundele);
                        }
                        subele = foundele;
                    }
                    else 
                    {
                        // for string such as "Datum 3", split the string and get the arrayIndex.
                        string[] nameIndex = key.Split(' ');

                        // Keys that split into more or fewer than two parts, for example "a b c",
                        // leave the current element unchanged and the walk goes on from it.
                        if (nameIndex.Length == 2) {
                            // A non-numeric index stays at -1, so that key is skipped and the
                            // current element is kept.
                            int arrayIndex = -1;
                            try {
                                // Only FormatException is caught, so an index too large for int
                                // raises OverflowException to the caller.
                                arrayIndex = int.Parse(nameIndex[1], NumberStyles.Integer, null);
                            } catch (System.FormatException) {
                            }
                            // Find the firstNode of the XML doc
                            XElement subele2 = subele.FirstNode as XElement;

                            // Positions count the first child node and its next siblings whatever
                            // their names, so only nameIndex[0] is used when new elements are
                            // created.
                            if (arrayIndex >= 0)  // only meaningful when the specified arrayIndex >= 0
                            {
                                // if there is no firstnode, create one
                                if (subele2 == null) {
                                    subele2 = new XElement(nameIndex[0]);
                                    subele.Add(subele2);
                                }

                                // if there are multiple nodes of the same Name
                                int matchIdx = 0;
                                while (matchIdx < arrayIndex)
                                {
                                    // A non-element node, such as text or a comment, ends the
                                    // chain, and a new element is appended to the end of the
                                    // parent, not inserted after the current one.
                                    XElement xe2 = subele2.NextNode as XElement;
                                    if (xe2 == null)
                                    {
                                        xe2 = new XElement(nameIndex[0]);
                                        subele.Add(xe2);
                                    }
                                    subele2 = xe2;
                                    matchIdx++;
                                } 
                                subele = subele2;
                            }
                        }
                    }
                }
                else {
                    subele = null;
                }
            } // end of outer foreach

            // If no subelement is found
            if (subele != null && object.ReferenceEquals(element, subele)) 
                subele = null;

            return subele;
        }

        /// <summary>
        /// Find the subelement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="keys">Keys must be either a string or a number.</param>
        /// <returns></returns>
        public static XElement FindSubElement(this XElement element, params object[] keys)
        {
            // Same path rules as FindOrCreateSubElement, but nothing is ever created; any missing
            // step gives null.
            if (element == null)
                throw new ArgumentNullException("element");

            if (keys == null)
                return null;  // at least one keys must be provided. 
                  
            XElement subele = element;
            foreach (object key in keys)
            {
                if (key == null)
                    subele = null;

                // As long as the element is found, iterate thru the subelements provided 
                // by "keys".  
                if (subele == null)
                    break;    // quit the foreach loop

                // if key is a string
                string name = key as string;
                // Keys may be a string name, a "name index" string, or a boxed int position; any
                // other type gives null.
                if (name != null) 
                {
                    if (!name.Contains(' '))
                        subele = subele.Element(name);
                    else {
                        // for string such as "Datum 3", split the string and get the arrayIndex.
                        string[] nameIndex = name.Split(' ');

                        // A string that splits into more or fewer than two parts leaves the
                        // current element in place.
                        if (nameIndex.Length == 2)
                            {
                                // An unparsable index stays -1, so the first child node is
                                // returned, unlike FindOrCreateSubElement, which keeps the current
                                // element.
                                int arrayIndex = -1;
                                try {
                                    arrayIndex = int.Parse(nameIndex[1], NumberStyles.Integer, null);
                                } catch (System.FormatException) {}

                                // Find the firstNode of the XML doc
                                subele = subele.FirstNode as XElement;

                                if (subele != null && arrayIndex >= 0)  // only meaningful when the specified arrayIndex >= 0
                                {
                                    int idx = 0;    
                                    // When there are fewer siblings than the index, the walk runs
                                    // off the end and the result is null.
                                    while (idx < arrayIndex)  // if there are multiple nodes of the same Name
                                    {
                                        subele = subele.NextNode as XElement;
                                        if (subele == null)
                                            break;
                                        idx ++;
                                    }
                                }
                            }
                    }
                }
                else if (key is int) // index
                {
                    // An int key is a zero-based position among the current element's children.
                    // For example, 2 gives the third child.
                    int arrayIndex = (int)key;
                    subele = subele.FirstNode as XElement;

                    // A negative int key returns the first child.
                    if (subele != null && arrayIndex >= 0)  // only meaningful when the specified arrayIndex >= 0
                    {
                        int idx = 0;    
                        while (idx < arrayIndex) // when there are multiple nodes of the same Name
                        {
                            subele = subele.NextNode as XElement;
                            if (subele == null)
                                break;
                            idx ++;
                        }
                    }
                }
                else {  
                    subele = null;
                }
            }

            // If no subelement is found
            if (subele != null && object.ReferenceEquals(element, subele)) 
                subele = null;

            return subele;
        }


        /// <summary>
        /// If parsing is supported, returns the element's parsed value
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Read(this XElement element, string key, Type type)
        {
            // Types not listed here, including string and enums, give null. Unlike Parse(Type),
            // this method does not handle them.
            object result = null;
            if (type == typeof(bool)) {
                result = element.Read(key, false);
            } else if (type == typeof(int)) {
                result = element.Read(key, 0);
            } else if (type == typeof(uint)) {
                result = element.Read(key, (uint)0);
            } else if (type == typeof(double)) {
                result = element.Read(key, (double)0.0);
            } else if (type == typeof(float)) {
                result = element.Read(key, (float)0.0);
            } else if (type == typeof(decimal)) {
                result = element.Read(key, (decimal)0);
            } else if (type == typeof(byte)) {
                result = element.Read(key, (byte)0);
            } else if (type == typeof(sbyte)) {
                result = element.Read(key, (sbyte)0);
            } else if (type == typeof(short)) {
                result = element.Read(key, (short)0);
            } else if (type == typeof(ushort)) {
                result = element.Read(key, (ushort)0);
            } else if (type == typeof(long)) {
                result = element.Read(key, (long)0);
            } else if (type == typeof(ulong)) {
                result = element.Read(key, (ulong)0);
            } else if (type == typeof(char)) {
                result = element.Read(key, '\0');
            }
            return result;
        }


        /// <summary>
        /// If the value element is a bool, this method will attempt to read the element and return 
        /// the value.  If the value is not a bool, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static bool Read(this XElement element, string key, bool currentValue)
        {
            // A missing child returns currentValue unchanged, while a present but empty child
            // falls through to parsing.
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue; 

            // Only FormatException is caught, so out-of-range numbers in the integer overloads
            // throw OverflowException.
            try 
            {     
                // bool.Parse accepts only "True" or "False" in any case, with surrounding
                // whitespace, so "1" keeps currentValue.
                currentValue = bool.Parse(str);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a double, this method will attempt to read the element and return 
        /// the value.  If the value is not a double, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static double Read(this XElement element, string key, double currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;
            
            try 
            {     
                // A null provider means the current thread culture is used, so the decimal and
                // thousands separators depend on the machine locale.
                currentValue = double.Parse(str, NumberStyles.Float | NumberStyles.AllowThousands, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a float, this method will attempt to read the element and return 
        /// the value.  If the value is not a float, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static float Read(this XElement element, string key, float currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {
                // AllowThousands is not set here, unlike the double overload, so "1,000" keeps
                // currentValue.
                currentValue = float.Parse(str, NumberStyles.Float, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is an int, this method will attempt to read the element and return 
        /// the value.  If the value is not an int, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static int Read(this XElement element, string key, int currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = int.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a uint, this method will attempt to read the element and return 
        /// the value.  If the value is not a uint, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static uint Read(this XElement element, string key, uint currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = uint.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a long, this method will attempt to read the element and return 
        /// the value.  If the value is not a long, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static long Read(this XElement element, string key, long currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = long.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a ulong, this method will attempt to read the element and return 
        /// the value.  If the value is not a ulong, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static ulong Read(this XElement element, string key, ulong currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = ulong.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a byte, this method will attempt to read the element and return 
        /// the value.  If the value is not a byte, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static byte Read(this XElement element, string key, byte currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = byte.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is an sbyte, this method will attempt to read the element and return 
        /// the value.  If the value is not an sbyte, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static sbyte Read(this XElement element, string key, sbyte currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = sbyte.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a short, this method will attempt to read the element and return 
        /// the value.  If the value is not a short, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static short Read(this XElement element, string key, short currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = short.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a ushort, this method will attempt to read the element and return 
        /// the value.  If the value is not a ushort, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static ushort Read(this XElement element, string key, ushort currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                currentValue = ushort.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is a decimal, this method will attempt to read the element and return 
        /// the value.  If the value is not a decimal, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static decimal Read(this XElement element, string key, decimal currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                // NumberStyles.Number allows thousands separators and a trailing sign, but no
                // exponent.
                currentValue = decimal.Parse(str, NumberStyles.Number, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the value element is an char, this method will attempt to read the element and return 
        /// the value.  If the value is not an char, the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static char Read(this XElement element, string key, char currentValue)
        {
            XElement child = element.Element(key);
            string str = (child != null) ? child.Value : null;

            if (str == null)
                return currentValue;

            try 
            {     
                // The text is a numeric code from 0 to 255, not a character. For example, "65"
                // gives 'A'. A literal "A" keeps currentValue, and "300" throws OverflowException.
                byte val = byte.Parse(str, NumberStyles.Integer, null);
                currentValue = (char)val;
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }


        /// <summary>
        /// If parsing is supported, returns the given element's parsed value
        /// </summary>
        /// <param name="element"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Parse(this XElement element, Type type)
        {
            // Type names not listed return null. Enums are tested first because an enum type never
            // equals the primitive types below.
            object result = null;

            if (type.IsEnum) {
                // Enum.Parse is case-sensitive here and throws on unknown names. It has no
                // fallback, unlike the numeric branches.
                result = Enum.Parse(type, element.Value, false);
            } else if (type == typeof(double)) {
                result = element.Parse(0.0);
            } else if (type == typeof(int)) {
                result = element.Parse(0);
            } else if (type == typeof(string)) {
                // Strings are returned as is, including an empty string for an element with no
                // text.
                result = element.Value;
            } else if (type == typeof(bool)) {
                result = element.Parse(false);
            } else if (type == typeof(uint)) {
                result = element.Parse((uint)0);
            } else if (type == typeof(float)) {
                result = element.Parse((float)0.0);
            } else if (type == typeof(decimal)) {
                result = element.Parse((decimal)0);
            } else if (type == typeof(byte)) {
                result = element.Parse((byte)0);
            } else if (type == typeof(sbyte)) {
                result = element.Parse((sbyte)0);
            } else if (type == typeof(short)) {
                result = element.Parse((short)0);
            } else if (type == typeof(ushort)) {
                result = element.Parse((ushort)0);
            } else if (type == typeof(long)) {
                result = element.Parse((long)0);
            } else if (type == typeof(ulong)) {
                result = element.Parse((ulong)0);
            } else if (type == typeof(char)) {
                result = element.Parse('\0');
            }

            return result;
        }
        
        /// <summary>
        /// If the element is a bool, this method will attempt to return
        /// the element's parsed value.  If the value is not a bool,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static bool Parse(this XElement element, bool currentValue)
        {
            // XElement.Value concatenates all descendant text, so an element with children is
            // parsed over their joined text.
            string str = element.Value;

            // element.Value is an empty string, not null, for an empty element, so this guard does
            // not trigger for empty elements. Empty text reaches Parse, throws FormatException,
            // and currentValue is kept.
            if (str == null)
                return currentValue;

            try
            {
                currentValue = bool.Parse(str);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }


        /// <summary>
        /// If the element is a double, this method will attempt to return
        /// the element's parsed value.  If the value is not a double,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static double Parse(this XElement element, double currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = double.Parse(str, NumberStyles.Float | NumberStyles.AllowThousands, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a float, this method will attempt to return
        /// the element's parsed value.  If the value is not a float,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static float Parse(this XElement element, float currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = float.Parse(str, NumberStyles.Float, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is an int, this method will attempt to return
        /// the element's parsed value.  If the value is not an int,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static int Parse(this XElement element, int currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = int.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a uint, this method will attempt to return
        /// the element's parsed value.  If the value is not a uint,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static uint Parse(this XElement element, uint currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = uint.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a long, this method will attempt to return
        /// the element's parsed value.  If the value is not a long,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static long Parse(this XElement element, long currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = long.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a ulong, this method will attempt to return
        /// the element's parsed value.  If the value is not a ulong,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static ulong Parse(this XElement element, ulong currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = ulong.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a byte, this method will attempt to return
        /// the element's parsed value.  If the value is not a byte,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static byte Parse(this XElement element, byte currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = byte.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a sbyte, this method will attempt to return
        /// the element's parsed value.  If the value is not a sbyte,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static sbyte Parse(this XElement element, sbyte currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = sbyte.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a short, this method will attempt to return
        /// the element's parsed value.  If the value is not a short,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static short Parse(this XElement element, short currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = short.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a ushort, this method will attempt to return
        /// the element's parsed value.  If the value is not a ushort,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static ushort Parse(this XElement element, ushort currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = ushort.Parse(str, NumberStyles.Integer, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a decimal, this method will attempt to return
        /// the element's parsed value.  If the value is not a decimal,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static decimal Parse(this XElement element, decimal currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                currentValue = decimal.Parse(str, NumberStyles.Number, null);
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }

        /// <summary>
        /// If the element is a char, this method will attempt to return
        /// the element's parsed value.  If the value is not a char,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static char Parse(this XElement element, char currentValue)
        {
            string str = element.Value;

            if (str == null)
                return currentValue;

            try
            {
                byte val = byte.Parse(str, NumberStyles.Integer, null);
                currentValue = (char)val;
            }
            catch (System.FormatException)
            {
            }

            return currentValue;
        }


        /// <summary>
        /// If the subelement is a bool, this method will attempt to return
        /// the subelement's parsed value.  If the value is not a bool,
        /// the passed value will be returned.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="currentValue"></param>
        /// <param name="keys">Keys must be either a string or a number</param>
        /// <returns></returns>
        public static T Parse<T>(this XElement element, T currentValue, params object[] keys) where T : struct
        {
            // The keys follow FindSubElement rules, and any missing step returns currentValue
            // unchanged.
            XElement child = element.FindSubElement(keys);
            if (child == null)
                return currentValue;

            // The typed overload, e.g. Parse(element, int), keeps currentValue for text that is not a T;
            // other types go through Parse(Type).
            var typed = typeof(XElementExtensions).GetMethod("Parse", BindingFlags.Public | BindingFlags.Static | BindingFlags.ExactBinding,
                null, new[] { typeof(XElement), typeof(T) }, null);
            object value = typed != null ? typed.Invoke(null, new object[] { child, currentValue }) : child.Parse(typeof(T));
            return value == null ? currentValue : (T)value;
        }

        /// <summary>
        /// Read an attribute with a given name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static string ReadAttribute(this XElement element, string attributeName)
        {
            // The name is used without a namespace, so namespaced attributes are not matched. A
            // missing attribute gives null.
            XAttribute attrib = element.Attribute(XName.Get(attributeName));
            return (attrib != null) ? attrib.Value : null;
        }

        /// <summary>
        /// Set the value of an attribute with a given name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        public static void SetAttribute(this XElement element, string attributeName, string attributeValue)
        {
            // A null value removes the attribute.
            element.SetAttributeValue(XName.Get(attributeName), attributeValue);
        }

        #region XElementList (private)

        /// <summary>
        /// A read-only IList view. Mutating members throw NotSupportedException, and indexing,
        /// Count and CopyTo walk sibling links on each call, which is O(n).
        /// </summary>
        private class XElementList : IList<XElement>
        {
            #region Members

            private XElement parent;

            #endregion

            #region Constructors

            public XElementList(XElement parent)
            {
                this.parent = parent;
            }

            #endregion

            #region IList Members

            /// <summary>
            /// Adding elements is not supported.
            /// </summary>
            /// <param name="item"></param>
            public void Add(XElement item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Clearing is not support.
            /// </summary>
            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(XElement item)
            {
                return this.IndexOf(item) >= 0;
            }

            public void CopyTo(XElement[] array, int arrayIndex)
            {
                if (array == null)
                    throw new ArgumentNullException("array");

                // An arrayIndex equal to array.Length is rejected, even when there are no children
                // to copy.
                if (arrayIndex >= array.Length)
                    throw new ArgumentOutOfRangeException("arrayIndex");

                XElement element = this.parent.Elements().FirstOrDefault();
                // Copying stops at the array end without error, so any extra children are silently
                // dropped.
                for (int idx = arrayIndex; idx < array.Length; idx++) {
                    if (element != null) {
                        array[idx] = element;
                        element = element.ElementsAfterSelf().FirstOrDefault();
                    }
                    else {
                        break;
                    }
                }
            }

            public int Count
            {
                get {
                    // Text and comment nodes between the elements are skipped, as in Elements().
                    XElement element = this.parent.Elements().FirstOrDefault();
                    int count = 0;
                    while (element != null) {
                        element = element.ElementsAfterSelf().FirstOrDefault();
                        count++;
                    }
                    return count;
                }
            }

            /// <summary>
            /// This implementation does not support adding or removing elements.
            /// </summary>
            public bool IsReadOnly
            {
                get { return true; }
            }

            /// <summary>
            /// Removing elements is not supported.
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            public bool Remove(XElement item)
            {
                throw new NotSupportedException();
            }

            #endregion


            #region IList<XElement> Members

            public int IndexOf(XElement item)
            {
                int index = -1;
                int count = 0;

                // The loop goes over Elements(), which skips non-element nodes, as the indexer does.
                foreach (XElement xe in this.parent.Elements())
                {
                    if (item == xe)
                    {
                        index = count;
                        break;
                    }
                    count++;
                }

                return index;
            }

            public void Insert(int index, XElement item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removing elements is not supported.
            /// </summary>
            /// <param name="index"></param>
            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Setting elements is not supported.
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public XElement this[int index]
            {
                get 
                {
                    // Out-of-range indexes return null instead of throwing, and so do indexes at
                    // or past the end.
                    if (index < 0)
                        return null;

                    XElement element = this.parent.Elements().FirstOrDefault();
                    int count = 0;
                    while (element != null && count < index)
                    {
                        element = element.ElementsAfterSelf().FirstOrDefault();
                        count++;
                    }

                    return element;
                }
                set { throw new NotSupportedException(); }
            }

            #endregion

            #region IEnumerable<XElement> Members

            public IEnumerator<XElement> GetEnumerator()
            {
                return this.parent.Elements().GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                // The non-generic enumerator forwards to the generic one. Reset on a LINQ to XML
                // iterator throws NotSupportedException.
                return new XElementEnumerator(this.GetEnumerator());
            }

            private class XElementEnumerator : System.Collections.IEnumerator
            {
                private System.Collections.Generic.IEnumerator<XElement> target;

                public XElementEnumerator(System.Collections.Generic.IEnumerator<XElement> target)
                {
                    this.target = target;
                }

                public object Current
                {
                    get { return this.target.Current; }
                }

                public bool MoveNext()
                {
                    return this.target.MoveNext();
                }

                public void Reset()
                {
                    this.target.Reset();
                }
            }

            #endregion
        }

        #endregion
    }
}
