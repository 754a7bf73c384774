using System;
using System.Globalization;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Wrapper for XElement
    /// </summary>
    public class XElementNode
    {
        /// <summary>
        /// Content holds either a string value or a child XElementNode, and Value reads only the
        /// string case.
        /// </summary>
        public object Content;   // The Value of this element. Can be either XElementNode or string.
        /// <summary>
        /// Forms a singly linked sibling chain that ReadNode searches.
        /// </summary>
        public XElementNode NextNode;  // The node to the next XElement in same order.
        private string name; // the name of this XElement

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of this node.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the value of this node.
        /// </summary>
        public string Value
        {
            get 
            {
                string str = this.Content as string;
                // Returns null when Content holds a child node instead of text.
                return str; 
            }
            set
            {
                this.Content = value; ;
            }
        }

        #endregion

        #region Constructors

        public XElementNode(string name)
        {
            this.Name = name;
        }

        public XElementNode()
        {
            // The default name is empty, so ReadNode("") matches a node built this way.
            Name = string.Empty;
        }

        #endregion

        #region Public Methods

        public XElementNode ReadNode(string name)
        {
            // The search starts with this node itself and only moves forward, so earlier siblings
            // are never found. A null name throws NullReferenceException.
            XElementNode node = this;
            do {
                // The comparison is ordinal and case-sensitive.
                if (name.Equals(node.Name)) return node;
                node = node.NextNode;
            } while (node != null);
            return null;
        }

        #endregion

        #region Overridden methods
        /// <summary>
        /// Prints out this node's name and value in a human-readable format.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Name = {0}, Value = {1}", this.Name, this.Value);
        }
        #endregion
    }


    /// <summary>
    /// Wrapper for XAttribute
    /// </summary>
    public class XElementAttribute : XElementNode
    {
        public XElementAttribute NextAttribute
        {
            get
            {
                // Gives null when the next node is a plain XElementNode, even if more attributes
                // follow it in the chain.
                return NextNode as XElementAttribute;
            }
            set
            {
                NextNode = value;
            }
        }

        #region Constructors

        public XElementAttribute()
            :base()
        {
        }

        #endregion
    }
}
