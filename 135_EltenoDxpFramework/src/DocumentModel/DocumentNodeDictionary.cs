using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A dictionary node. Each change (add, set, remove, clear) is an undoable change of the
	/// <see cref="PropertyNames.Items"/> property, like the other document node collections.
	/// </summary>
	/// <typeparam name="TKey">The type of the keys.</typeparam>
	/// <typeparam name="TValue">The type of the values.</typeparam>
	[Serializable]
	[PersistenceVersion(2, 0)]
	public class DocumentNodeDictionary<TKey, TValue> : DocumentNode, IDictionary<TKey, TValue>
	{
		/// <summary>
		/// This class contains the list of names that correspond to the public properties in this class.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Contains the Name of the Items property.
			/// </summary>
			public static readonly PropertyName Items = CreatePropertyName(nameof(Items));
		}

		private readonly UndoableDictionary<TKey, TValue> items;

		/// <summary>
		/// Initializes a new, empty instance.
		/// </summary>
		public DocumentNodeDictionary()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="info"> Serialization info. </param>
		/// <param name="context"> Serialization context. </param>
		protected DocumentNodeDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		/// <summary>
		/// Gets or sets the value of <paramref name="key"/>; setting is an undoable change.
		/// </summary>
		public TValue this[TKey key]
		{
			get { return items[key]; }
			set { items[key] = value; }
		}

		/// <summary>
		/// Gets the keys.
		/// </summary>
		public ICollection<TKey> Keys => items.Keys;

		/// <summary>
		/// Gets the values.
		/// </summary>
		public ICollection<TValue> Values => items.Values;

		/// <summary>
		/// Gets the number of entries.
		/// </summary>
		public int Count => items.Count;

		/// <summary>
		/// Gets whether the dictionary is read only.
		/// </summary>
		public bool IsReadOnly => items.IsReadOnly;

		/// <summary>
		/// Adds an entry; a key already present throws.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			items.Add(key, value);
		}

		/// <summary>
		/// Adds an entry.
		/// </summary>
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Removes all entries.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Determines whether the entry is present.
		/// </summary>
		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Determines whether <paramref name="key"/> is present.
		/// </summary>
		public bool ContainsKey(TKey key)
		{
			return items.ContainsKey(key);
		}

		/// <summary>
		/// Copies the entries to <paramref name="array"/>, starting at <paramref name="arrayIndex"/>.
		/// </summary>
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes the entry of <paramref name="key"/>; returns whether it was present.
		/// </summary>
		public bool Remove(TKey key)
		{
			return items.Remove(key);
		}

		/// <summary>
		/// Removes the entry; returns whether it was present.
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return items.Remove(item);
		}

		/// <summary>
		/// Replaces all entries with those of <paramref name="collection"/> in one undoable change.
		/// </summary>
		public void ReplaceAll(IEnumerable<KeyValuePair<TKey, TValue>> collection)
		{
			items.ReplaceAll(collection);
		}

		/// <summary>
		/// Gets the value of <paramref name="key"/>; returns whether it was present.
		/// </summary>
		public bool TryGetValue(TKey key, out TValue value)
		{
			return items.TryGetValue(key, out value);
		}

		/// <summary>
		/// Returns an enumerator over the entries.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
