/*
 * Builds a tree of named nodes in which each NodeItem owns a NodeItemCollection of children
 * created with that node as its parent. The collection's insert, remove, set and clear overrides
 * keep each child's Parent, its Number (its list position) and its dotted Path in step with the
 * list. They call NodeItem.BuildPath after the Parent link is set, so each path is formed from the
 * parent's current Path.
 */
using System;
using System.Collections.ObjectModel;

namespace Agilent.SS.Framework
{
    public class NodeItem
    {
        private NodeItemCollection children;
        public NodeItemCollection Children
        {
            get { return children; }
        }

        private string displayName;
        public  string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        private string propertyName;
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        private Object value;
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        private NodeItem parent;
        public NodeItem Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        private int number = 0;
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public NodeItem(string displayName, object value)
        {
            this.DisplayName = displayName;
            this.Value = value;
            // Children start empty and hold this node as their parent; this node's Path stays null
            // until it is inserted into some collection.
            this.children = new NodeItemCollection(this);
        }

        /// <summary>
        /// This method should be called whenever the parent value of a node item is changed
        /// to build full path down to this tree node item. It takes the parent's path and
        /// this node's name (property name, or display name if none) to concatenate them
        /// into "parent.child" format and have it stored in this.Path property.
        /// </summary>
        public static void BuildPath(NodeItem node)
        {
            string s;

            if (string.IsNullOrEmpty(node.PropertyName))
            {
                s = node.DisplayName;
            }
            else
            {
                s = node.PropertyName;
            }

            NodeItem parent = node.Parent;
            // A parent whose Path is still null contributes nothing: under a root never inserted
            // anywhere, a child named Gain gets the Path Gain, not a dotted one. Only this node's
            // Path is set; its own children keep their stored paths.
            if (parent != null && parent.Path != null)
            {
                node.Path = parent.Path + "." + s;
            }
            else
            {
                node.Path = s;
            }
        }
    }

    public class NodeItemCollection : Collection<NodeItem>
    {
        private NodeItem m_parent;
        public NodeItem Parent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// With no owner, inserted items get a null Parent, so their Path is just their own name.
        /// </summary>
        public NodeItemCollection()
        {
        }
        public NodeItemCollection(NodeItem parent)
        {
            m_parent = parent;
        }

        protected override void InsertItem(int index, NodeItem item)
        {
            if (item != null)
                item.Parent = m_parent;

            base.InsertItem(index, item);

            // Items from index on shifted up one place, so each gets its new position and a
            // rebuilt path: inserting at 0 into [a,b] gives the new item 0, a 1 and b 2.
            for (int i = index; i < Items.Count; i++)
            {
                Items[i].Number = i;
                NodeItem.BuildPath(Items[i]);
            }
        }

        protected override void RemoveItem(int index)
        {
            NodeItem item = Items[index];
            item.Parent = null;

            base.RemoveItem(index);
            // Items after the removed slot moved down, so they are renumbered from index; the
            // removed item keeps its old Number and Path.
            for (int i = index; i < Items.Count; i++)
            {
                Items[i].Number = i;
                NodeItem.BuildPath(Items[i]);
            }
        }

        protected override void SetItem(int index, NodeItem item)
        {
            NodeItem oldItem = Items[index];
            oldItem.Parent = null;

            item.Parent = m_parent;
            base.SetItem(index, item);

            // Only the replaced slot changes, so no other item is renumbered.
            item.Number = index;
            NodeItem.BuildPath(item);
        }

        protected override void ClearItems()
        {
            // Each child is detached before the list empties; Number and Path keep their last
            // values.
            foreach (NodeItem item in Items)
                item.Parent = null;

            base.ClearItems();
        }
    }
}
