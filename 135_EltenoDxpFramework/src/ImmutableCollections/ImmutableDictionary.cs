using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// A dictionary that cannot be changed once created. It holds its own copy of the entries given
	/// to the constructor, so later changes to the source do not show through.
	/// </summary>
	/// <typeparam name="TKey">The key type.</typeparam>
	/// <typeparam name="TValue">The value type.</typeparam>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(1, 0)]
	public sealed class ImmutableDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>, IDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> dictionary;

		/// <summary>
		/// An empty dictionary.
		/// </summary>
		public static readonly ImmutableDictionary<TKey, TValue> Empty = new ImmutableDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());

		/// <summary>
		/// Creates an immutable dictionary holding a copy of the given entries.
		/// </summary>
		/// <param name="dictionary">The entries to hold.</param>
		public ImmutableDictionary(IDictionary<TKey, TValue> dictionary)
		{
			this.dictionary = new Dictionary<TKey, TValue>(dictionary, (dictionary as Dictionary<TKey, TValue>)?.Comparer);
		}

		/// <summary>
		/// Creates an empty immutable dictionary.
		/// </summary>
		public ImmutableDictionary()
		{
			this.dictionary = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// Creates an immutable dictionary holding a copy of the given entries, comparing keys with
		/// the given comparer.
		/// </summary>
		/// <param name="dictionary">The entries to hold.</param>
		/// <param name="comparer">The key comparer.</param>
		public ImmutableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
		{
			this.dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
		}

		/// <summary>
		/// Gets the number of entries.
		/// </summary>
		public int Count => this.dictionary.Count;

		/// <summary>
		/// Gets the keys.
		/// </summary>
		public IEnumerable<TKey> Keys => this.dictionary.Keys;

		/// <summary>
		/// Gets the values.
		/// </summary>
		public IEnumerable<TValue> Values => this.dictionary.Values;

		/// <summary>
		/// Gets the value of the given key.
		/// </summary>
		public TValue this[TKey key] => this.dictionary[key];

		/// <summary>
		/// Tells whether the dictionary holds the given key.
		/// </summary>
		public bool ContainsKey(TKey key) => this.dictionary.ContainsKey(key);

		/// <summary>
		/// Gets the value of the given key, if present.
		/// </summary>
		public bool TryGetValue(TKey key, out TValue value) => this.dictionary.TryGetValue(key, out value);

		/// <inheritdoc />
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.dictionary.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		#region IDictionary (read only; the changing members throw)

		ICollection<TKey> IDictionary<TKey, TValue>.Keys => this.dictionary.Keys;

		ICollection<TValue> IDictionary<TKey, TValue>.Values => this.dictionary.Values;

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => true;

		TValue IDictionary<TKey, TValue>.this[TKey key]
		{
			get => this.dictionary[key];
			set => throw ReadOnly();
		}

		void IDictionary<TKey, TValue>.Add(TKey key, TValue value) => throw ReadOnly();

		bool IDictionary<TKey, TValue>.Remove(TKey key) => throw ReadOnly();

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => throw ReadOnly();

		void ICollection<KeyValuePair<TKey, TValue>>.Clear() => throw ReadOnly();

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) => throw ReadOnly();

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) =>
			((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Contains(item);

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) =>
			((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).CopyTo(array, arrayIndex);

		private static System.NotSupportedException ReadOnly() => new System.NotSupportedException("The dictionary cannot be changed.");

		#endregion
	}
}
