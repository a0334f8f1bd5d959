using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents a read only collection of a particular type of a virtual data table schema.
	/// </summary>
	/// <typeparam name="T">The type of objects in the collection.</typeparam>
	[DataAccessApi]
	[ImmutableObject(true)]
	public abstract class NamedObjectReadOnlyCollection<T> : IReadOnlyCollection<T> where T : class, INamedObject
	{
		/// <summary>
		/// The list keeps insertion order for index access and enumeration, while the dictionary
		/// gives lookup by name; both hold the same items.
		/// </summary>
		private readonly Dictionary<string, T> dict = new Dictionary<string, T>();
		private readonly List<T> list = new List<T>();

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="items">The items of the collection.</param>
		[Protected]
		internal NamedObjectReadOnlyCollection(IEnumerable<T> items)
		{
			// Dictionary.Add throws on a duplicate or null name, so construction fails rather than
			// letting one item shadow another.
			foreach (var item in items)
			{
				list.Add(item);
				dict.Add(item.Name, item);
			}
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return list.Count; }
		}

		/// <summary>
		/// Gets the item at the specified index.
		/// </summary>
		public T this[int index]
		{
			get { return list[index]; }
		}

		/// <summary>
		/// Gets the item stored with the specified name.
		/// </summary>
		/// <exception cref="KeyNotFoundException">If the name is not found in the dictionary.</exception>
		public T this[string name]
		{
			// The name indexer throws KeyNotFoundException; use TryGet or ContainsKey when the
			// name may be missing.
			get { return dict[name]; }
		}

		/// <summary>
		/// Determines whether a specified item is present in this collection.
		/// </summary>
		/// <param name="name">The name of the tested item.</param>
		/// <returns>True if the item is in the collection, false otherwise.</returns>
		public bool ContainsKey(string name)
		{
			return dict.ContainsKey(name);
		}

		/// <summary>
		/// Tries to get the column with the given name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <param name="result">The column or null if it is not present.</param>
		/// <returns>True if the column was retreived, false otherwise.</returns>
		public bool TryGet(string name, out T result)
		{
			return dict.TryGetValue(name, out result);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets an enumerator for this collection.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
