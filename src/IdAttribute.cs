using System;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Defines a global unique id of instances/types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class IdAttribute : Attribute
    {
        /// <summary>
        /// Gets the global unique id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Set true by the single-argument constructor; only the two-argument constructor can make
        /// it false.
        /// </summary>
        public bool AllowTypeName { get; private set; }

        /// <summary>
        /// Creates a new instance of the id attribute.
        /// </summary>
        /// <param name="id">A string instance, which contains a global unique id.</param>
        public IdAttribute(string id)
            : this(id, true)
        { }

        /// <summary>
        /// The id must be non-null and non-empty; null and empty strings throw different exception
        /// types.
        /// </summary>
        public IdAttribute(string id, bool allowTypeName)
        {
            if (id == null) throw new ArgumentNullException("id");
            if (id.Length == 0) throw new ArgumentOutOfRangeException("id");

            Id = id;
            AllowTypeName = allowTypeName;
        }
    }
}
