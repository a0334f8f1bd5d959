using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents a collection of mutable data hierarchy schemas.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableDataHierarchySchemaCollection : IList<MutableDataHierarchySchema>
    {
        private readonly CollectionImplementation collection = new CollectionImplementation();

        /// <summary>
        /// Gets the number of data hierarchy schemas in the collection.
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
        /// Gets or sets the data hierarchy schema at the specified position.
        /// </summary>
        /// <returns>A data hierarchy schema.</returns>
        public MutableDataHierarchySchema this[int index]
        {
            get { return collection[index]; }
            set { collection[index] = value; }
        }

        /// <summary>
        /// Gets the data hierarchy schema based on a certain hierarchy name key.
        /// </summary>
        /// <returns>A data hierarchy schema.</returns>
        public MutableDataHierarchySchema this[string key]
        {
            get { return collection[key]; }
        }

        /// <summary>
        /// Adds a mutable data hierarchy schema.
        /// </summary>
        public void Add(MutableDataHierarchySchema item)
        {
            collection.Add(item);
        }

        /// <summary>
        /// Clears the collection from all mutable data hierarchy schemas.
        /// </summary>
        public void Clear()
        {
            collection.Clear();
        }

        /// <summary>
        /// Checks if a certain mutable data hierarchy schema is contained in the collection.
        /// </summary>
        /// <returns><c>True</c> if contained, otherwise <c>False</c>.</returns>
        public bool Contains(MutableDataHierarchySchema item)
        {
            return collection.Contains(item);
        }
        /// <summary>
        /// Checks if a certain mutable data hierarchy schema is contained in the collection.
        /// </summary>
        /// <returns><c>True</c> if contained, otherwise <c>False</c>.</returns>
        public bool Contains(string key)
        {
            return collection.Contains(key);
        }

        /// <summary>
        /// Copies the contents of the collection to an array.
        /// </summary>
        public void CopyTo(MutableDataHierarchySchema[] array, int arrayIndex)
        {
            collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes a mutable data hierarchy schema from the collection.
        /// </summary>
        /// <returns><c>True</c> if the data hierarchy was found and removed, otherwise <c>False</c>.</returns>
        public bool Remove(MutableDataHierarchySchema item)
        {
            return collection.Remove(item);
        }

        /// <summary>
        /// Removes a mutable data hierarchy schema from the collection.
        /// </summary>
        /// <returns><c>True</c> if the data hierarchy was found and removed, otherwise <c>False</c>.</returns>
        public bool Remove(string key)
        {
            return collection.Remove(key);
        }

        /// <summary>
        /// Gets an enumerator for iterating over the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator for iterating over the collection.
        /// </summary>
        public IEnumerator<MutableDataHierarchySchema> GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        /// <summary>
        /// Gets the index of a certain data hierarchy schema in the collection.
        /// </summary>
        /// <returns>The index of the data hierarchy schema in the collection or, if the data hierarchy schema was not found, <c>-1</c>.</returns>
        public int IndexOf(MutableDataHierarchySchema item)
        {
            return collection.IndexOf(item);
        }

        /// <summary>
        /// Inserts a data hierarchy schema in the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the data hierarchy schema. If <c>index</c> is <c>0</c>, the data hierarchy schema is prepended to the collection. If <c>index</c> is equal to <c>Count</c>, the data hierarchy schema is appended to the collection.</param>
        /// <param name="item">The data hierarchy schema to insert in the collection.</param>
        /// <exception cref="ArgumentNullException">If <c>item</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If <c>index</c> is less than zero or more than <c>Count</c>.</exception>
        /// <exception cref="ArgumentException">If data hierarchy schema with the same name is already present in the collection.</exception>
        public void Insert(int index, MutableDataHierarchySchema item)
        {
            collection.Insert(index, item);
        }

        /// <summary>
        /// Removes the data hierarchy schema at the specified index from the collection.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <c>index</c> is negative or exceeds <c>Count</c>-1.</exception>
        public void RemoveAt(int index)
        {
            collection.RemoveAt(index);
        }

        private class CollectionImplementation : KeyedCollection<string, MutableDataHierarchySchema>
        {
            protected override string GetKeyForItem(MutableDataHierarchySchema item)
            {
                return item.Name; // Key must be unique within the data hierarchy schema collection.
            }
        }
    }
}
