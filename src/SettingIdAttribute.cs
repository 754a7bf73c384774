/*
 * Attribute that carries a required setting id plus optional alias ids; equality compares only Id,
 * so aliases are ignored.
 */
using System;
using System.Collections.Generic;

namespace Agilent.SS.Framework
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public sealed class SettingIdAttribute : Attribute
    {
        List<string> _aliasList = new List<string>();

        string id;

        public string Id
        {
            get { return id; }
            private set { id = value; }
        }

        public IEnumerable<string> AliasIds
        {
            get { return _aliasList; }
        }

        /// <summary>
        /// Rejects null with ArgumentNullException and an empty string with
        /// ArgumentOutOfRangeException; whitespace ids are accepted.
        /// </summary>
        public SettingIdAttribute(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("Id", "Setting Id cannot be null.");
            }
            if (id == String.Empty)
            {
                throw new ArgumentOutOfRangeException("Id", "Setting Id cannot be empty.");
            }

            Id = id;
        }

        public SettingIdAttribute(string id, params string[] aliasIdList) : this(id)
        {
            // Aliases are appended in the given order after the id check; an explicitly null alias
            // array makes AddRange throw ArgumentNullException.
            _aliasList.AddRange(aliasIdList);
        }

        public override bool Equals(object obj)
        {
            SettingIdAttribute attribute = obj as SettingIdAttribute;
            if (attribute == null) return false;

            return Id == attribute.Id;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
