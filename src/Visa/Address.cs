/*
 * Address holding an array of child objects. Its equality and hash ignore the order of the
 * children, and its text form joins them with commas.
 */
using System;
using System.Collections;
using System.Text;

namespace Agilent.SS.Framework.Visa
{
    [Serializable]
    public class Address
    {
        private object[] _Children;

        public Address(object[] children)
        {
            _Children = children;
        }

        public object[] Children
        {
            get { return _Children; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj.GetType() != GetType())
                return false;

            // Compares as a multiset: each child of this address removes one equal entry from a
            // copy of the other's children. So {a, b, a} equals {a, a, b}, while {a, b} against
            // {a, b, b} leaves one entry and is unequal.
            ArrayList remaining = new ArrayList(((Address)obj).Children);
            foreach (object child in _Children)
            {
                if (!remaining.Contains(child))
                    return false;
                remaining.Remove(child);
            }
            return remaining.Count == 0;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (object child in _Children)
            {
                // Summing does not depend on order, which keeps the hash consistent with the
                // order-free Equals.
                hash += child.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;
            foreach (object child in _Children)
            {
                if (first)
                    first = false;
                else
                    builder.Append(",");
                builder.Append(child.ToString());
            }
            return builder.ToString();
        }
    }
}
