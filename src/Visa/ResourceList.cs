/*
 * A Resource collection over an untyped ArrayList, with typed add, remove, lookup and indexed
 * access, enumerable with foreach.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Agilent.SS.Framework.Visa
{
    public class ResourceList : System.Collections.IEnumerable
    {
        private ArrayList _ArrayList;
        public ResourceList()
        {
            _ArrayList = new ArrayList();
        }
        public Resource this[int index]
        {
            get
            {
                // Out-of-range indexes throw ArgumentOutOfRangeException from ArrayList.
                return (Resource)_ArrayList[index];
            }
        }
        public int Count
        {
            get
            {
                return _ArrayList.Count;
            }
        }
        public void Add(Resource resource)
        {
            _ArrayList.Add(resource);
        }
        public void AddRange(Resource[] resources)
        {
            // A null array throws ArgumentNullException; null elements are added as they are.
            _ArrayList.AddRange(resources);
        }
        public bool Contains(Resource resource)
        {
            return _ArrayList.Contains(resource);
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _ArrayList.GetEnumerator();
        }
        public void Remove(Resource resource)
        {
            // Removes only the first equal entry and does nothing if none matches.
            _ArrayList.Remove(resource);
        }
    }
}
