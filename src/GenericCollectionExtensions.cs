using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Collections.Specialized;
using System.Threading;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Extension methods for commonly used generic collection types.
    /// </summary>
    public static class GenericCollectionExtensions
    {
        /// <summary>
        /// Reads values from a specified table row and writes the name/value pairs to the target dictionary.
        /// </summary>
        /// <typeparam name="T">The object type being stored as values in the dictionary.</typeparam>
        /// <param name="dictionary">The target dictionary.</param>
        /// <param name="dataRow">The source data row.</param>
        public static void ReadFrom<T>(this IDictionary<string, T> dictionary, DataRow dataRow)
        {
            // Copies every column of the row into the dictionary, keyed by column name. DBNull
            // removes the key, so stale values from an earlier row do not remain.
            if (dataRow == null)
                throw new ArgumentNullException("dataRow");

            // make sure DataRow has values
            if (dataRow.Table == null || dataRow.Table.Columns == null)
                throw new ArgumentOutOfRangeException("dataRow");

            var columns = dataRow.Table.Columns;

            for (int i = 0; i < columns.Count; i++)
            {
                var col = columns[i];
                object value = dataRow[col];


                if (value is DBNull)
                {
                    if (dictionary.ContainsKey(col.ColumnName))
                        dictionary.Remove(col.ColumnName);
                }
                else
                {
                    // Throws InvalidCastException if a column value is not a T.
                    dictionary[col.ColumnName] = (T)value;
                }

            }
        }

        /// <summary>
        /// Reads values from a specified table row and writes the name/value pairs to the target dictionary.
        /// </summary>
        /// <param name="dictionary">The target dictionary.</param>
        /// <param name="dataRow">The source data row.</param>
        public static void ReadFrom(this IDictionary dictionary, DataRow dataRow)
        {
            if (dataRow == null)
                throw new ArgumentNullException("dataRow");

            // make sure DataRow has values
            if (dataRow.Table == null || dataRow.Table.Columns == null)
                throw new ArgumentOutOfRangeException("dataRow");

            var columns = dataRow.Table.Columns;

            for (int i = 0; i < columns.Count; i++)
            {
                var col = columns[i];
                object value = dataRow[col];

                if (value is DBNull)
                {
                    if (dictionary.Contains(col.ColumnName))
                        dictionary.Remove(col.ColumnName);
                }
                else
                {
                    dictionary[col.ColumnName] = value;
                }
            }
        }

        /// <summary>
        /// Existing keys are overwritten by source values; keys only in the target are kept.
        /// Copying a dictionary into itself returns at once.
        /// </summary>
        public static void ReadFrom(this IDictionary dictionary, IDictionary source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (object.ReferenceEquals(dictionary, source))
                return;

            foreach (DictionaryEntry entry in source)
            {
                dictionary[entry.Key] = entry.Value;
            }
        }

        public static void ReadFrom(this IDictionary dictionary, NameValueCollection source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // NameValueCollection joins multiple values for a key with commas, so the target
            // receives one string per key.
            foreach (var key in source.AllKeys)
            {
                dictionary[key] = source[key];
            }
        }

        public static void ReadFrom(this IDictionary<string, string> dictionary, NameValueCollection source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            foreach (var key in source.AllKeys)
            {
                dictionary[key] = source[key];
            }
        }

        /// <summary>
        /// Gets a value associated with a given key.
        /// </summary>
        /// <typeparam name="TKey">The type used for the key.</typeparam>
        /// <typeparam name="TValue">The type used for the value.</typeparam>
        /// <param name="dictionary">The source dictionary.</param>
        /// <param name="key">The item key.</param>
        /// <param name="defaultValue">The default value if the key does not exist in the dictionary.</param>
        /// <returns>The stored value; otherwise <paramref name="defaultValue"/>.</returns>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            // A missing key returns defaultValue, but a key stored with a null or default value
            // returns that stored value.
            if (key == null)
                throw new ArgumentNullException("key");

            TValue value;

            if (dictionary.TryGetValue(key, out value))
            {
                return value;
            }
            else
                return defaultValue;
        }

        /// <summary>
        /// Gets a value associated with a given key.
        /// </summary>
        /// <param name="dictionary">The source dictionary.</param>
        /// <param name="key">The item key.</param>
        /// <returns>The stored value.</returns>
        public static object GetValue(this IDictionary dictionary, string key)
        {
            // Locks on the dictionary instance itself, so other code must lock the same object for
            // this to serialize access. A missing key returns whatever the dictionary indexer
            // gives; Hashtable gives null.
            if (key == null)
                throw new ArgumentNullException("key");

            object value;

            bool taken = false;

            try
            {
                // The ref taken flag ensures Exit runs only if Enter succeeded, even if an
                // exception interrupts Enter.
                Monitor.Enter(dictionary, ref taken);
                value = dictionary[key];
            }
            finally
            {
                if (taken)
                    Monitor.Exit(dictionary);
            }

            return value;
        }

        /// <summary>
        /// Gets a value associated with a given key.
        /// </summary>
        /// <typeparam name="T">The type of the value to be fetched.</typeparam>
        /// <param name="dictionary">The source dictionary.</param>
        /// <param name="key">The item key.</param>
        /// <param name="defaultValue">The default value if the key does not exist in the dictionary.</param>
        /// <returns>The stored value; otherwise <paramref name="defaultValue"/>.</returns>
        public static T GetValue<T>(this IDictionary dictionary, string key, T defaultValue)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            object value;
            bool taken = false;

            try
            {
                Monitor.Enter(dictionary, ref taken);
                value = dictionary[key];
                // A stored null and a missing key both yield defaultValue. A stored value of
                // another type throws InvalidCastException inside the lock, and the lock is
                // released by the finally block.
                if (value != null)
                    return (T)value;
            }
            finally
            {
                if (taken)
                    Monitor.Exit(dictionary);
            }

            return defaultValue;
        }

        /// <summary>
        /// Sets the value for a given key.
        /// </summary>
        /// <param name="dictionary">The target dictionary.</param>
        /// <param name="key">The item key.</param>
        /// <param name="value">The value to write.</param>
        public static void SetValue(this IDictionary dictionary, string key, object value)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            bool taken = false;

            try
            {
                Monitor.Enter(dictionary, ref taken);
                dictionary[key] = value;
            }
            finally
            {
                if (taken)
                    Monitor.Exit(dictionary);
            }
        }

        /// <summary>
        /// Appends a set of objects to one-dimensional collection.
        /// </summary>
        /// <typeparam name="T">The type of the items in the collection.</typeparam>
        /// <param name="genericCollection">The target collection.</param>
        /// <param name="collection">The collection of items to be added.</param>
        public static void AddRange<T>(this Collection<T> genericCollection, IEnumerable<T> collection)
        {
            // Items are added one at a time through Add, so Collection<T> overrides of InsertItem
            // run for each item.
            if (collection == null)
                throw new ArgumentNullException("collection");

            foreach (var item in collection)
            {
                genericCollection.Add(item);
            }
        }
    }
}
