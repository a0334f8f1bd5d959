using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents a collection of mutable data column schemas.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableDataColumnSchemaCollection : IList<MutableDataColumnSchema>
    {
        /// <summary>
        /// Keyed by column Name, so names must be unique. Add, Insert or an index set with a
        /// duplicate name throws ArgumentException.
        /// </summary>
        private readonly CollectionImplementation collection = new CollectionImplementation();

        /// <summary>
        /// Gets the number of column schemas in the collection.
        /// </summary>
        public int Count
        {
            get { return collection.Count; }
        }

        /// <summary>
        /// Gets a value indicating if the collection is read-only (true) or not (false).
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the column schema at the specified position.
        /// </summary>
        /// <returns>A mutable data column schema.</returns>
        public MutableDataColumnSchema this[int index]
        {
            get { return collection[index]; }
            // Replacing an item also replaces its key. The new name must not clash with another
            // item.
            set { collection[index] = value; }
        }

        /// <summary>
        /// Gets the column schema for a column based on a certain column name key.
        /// </summary>
        /// <returns>A data column schema.</returns>
        public MutableDataColumnSchema this[string key]
        {
            // Throws KeyNotFoundException when no column has this name.
            get { return collection[key]; }
        }

        /// <summary>
        /// Adds a mutable data column schema.
        /// </summary>
        public void Add(MutableDataColumnSchema item)
        {
            collection.Add(item);
        }

        /// <summary>
        /// Clears the collection from all mutable data column schemas.
        /// </summary>
        public void Clear()
        {
            collection.Clear();
        }

        /// <summary>
        /// Checks if a certain mutable data column schema is contained in the collection.
        /// </summary>
        /// <returns><c>True</c> if contained, otherwise <c>False</c>.</returns>
        public bool Contains(MutableDataColumnSchema item)
        {
            return collection.Contains(item);
        }

        /// <summary>
        /// Checks if a mutable data column schema with a certain name is contained in the collection.
        /// </summary>
        /// <returns><c>True</c> if contained, otherwise <c>False</c>.</returns>
        public bool Contains(string key)
        {
            // Looks up by name. Renaming a column after it was added does not update the stored
            // key.
            return collection.Contains(key);
        }

        /// <summary>
        /// Copies the contents of the collection to an array.
        /// </summary>
        public void CopyTo(MutableDataColumnSchema[] array, int arrayIndex)
        {
            collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes a mutable data column schema from the collection.
        /// </summary>
        /// <returns><c>True</c> if the column schema was found and removed, otherwise <c>False</c>.</returns>
        public bool Remove(MutableDataColumnSchema item)
        {
            return collection.Remove(item);
        }

        /// <summary>
        /// Removes a mutable data column schema from the collection.
        /// </summary>
        /// <returns><c>True</c> if the column schema was found and removed, otherwise <c>False</c>.</returns>
        public bool Remove(string key)
        {
            // Removes by the name the column had when it was added. Returns false if no such name
            // is found.
            return collection.Remove(key);
        }

        /// <summary>
        /// Gets an enumerator for iterating over the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator for iterating over the collection.
        /// </summary>
        public IEnumerator<MutableDataColumnSchema> GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        /// <summary>
        /// Gets the index of a certain column schema in the collection.
        /// </summary>
        /// <returns>The index of the column schema in the collection or, if the column schema was not found, <c>-1</c>.</returns>
        public int IndexOf(MutableDataColumnSchema item)
        {
            return collection.IndexOf(item);
        }

        /// <summary>
        /// Inserts a column schema in the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the column schema. If <c>index</c> is <c>0</c>, the column schema is prepended to the collection. If <c>index</c> is equal to <c>Count</c>, the column schema is appended to the collection.</param>
        /// <param name="item">The column schema to insert in the collection.</param>
        /// <exception cref="ArgumentNullException">If <c>item</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If <c>index</c> is less than zero or more than <c>Count</c>.</exception>
        /// <exception cref="ArgumentException">If column schema with the same name is already present in the collection.</exception>
        public void Insert(int index, MutableDataColumnSchema item)
        {
            collection.Insert(index, item);
        }

        /// <summary>
        /// Removes the column schema at the specified index from the collection.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <c>index</c> is negative or exceeds <c>Count</c>-1.</exception>
        public void RemoveAt(int index)
        {
            collection.RemoveAt(index);
        }

        /// <summary>
        /// KeyedCollection keeps both the order and a name lookup. It reads Name only when an item
        /// is added or replaced.
        /// </summary>
        private class CollectionImplementation : KeyedCollection<string, MutableDataColumnSchema>
        {
            protected override string GetKeyForItem(MutableDataColumnSchema item)
            {
                return item.Name; // Key must be unique within the data column schema collection.
            }
        }
    }
}
