using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A dictionary that refuses null keys and null values, whether added or set.
	/// </summary>
	/// <typeparam name="TKey">The key type.</typeparam>
	/// <typeparam name="TValue">The value type.</typeparam>
	public class ValidatingDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> dictionary;

		/// <summary>
		/// Creates an empty dictionary.
		/// </summary>
		public ValidatingDictionary()
		{
			this.dictionary = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// Creates an empty dictionary that compares keys with the given comparer.
		/// </summary>
		public ValidatingDictionary(IEqualityComparer<TKey> comparer)
		{
			this.dictionary = new Dictionary<TKey, TValue>(comparer);
		}

		/// <summary>
		/// Gets the key comparer.
		/// </summary>
		public IEqualityComparer<TKey> Comparer => this.dictionary.Comparer;

		/// <inheritdoc />
		public TValue this[TKey key]
		{
			get => this.dictionary[key];
			set
			{
				Validate(key, value);
				this.dictionary[key] = value;
			}
		}

		/// <inheritdoc />
		public ICollection<TKey> Keys => this.dictionary.Keys;

		/// <inheritdoc />
		public ICollection<TValue> Values => this.dictionary.Values;

		/// <inheritdoc />
		public int Count => this.dictionary.Count;

		/// <inheritdoc />
		public bool IsReadOnly => false;

		/// <inheritdoc />
		public void Add(TKey key, TValue value)
		{
			Validate(key, value);
			this.dictionary.Add(key, value);
		}

		/// <inheritdoc />
		public void Add(KeyValuePair<TKey, TValue> item) => this.Add(item.Key, item.Value);

		/// <inheritdoc />
		public void Clear() => this.dictionary.Clear();

		/// <inheritdoc />
		public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Contains(item);

		/// <inheritdoc />
		public bool ContainsKey(TKey key) => this.dictionary.ContainsKey(key);

		/// <inheritdoc />
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).CopyTo(array, arrayIndex);

		/// <inheritdoc />
		public bool Remove(TKey key) => this.dictionary.Remove(key);

		/// <inheritdoc />
		public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Remove(item);

		/// <inheritdoc />
		public bool TryGetValue(TKey key, out TValue value) => this.dictionary.TryGetValue(key, out value);

		/// <inheritdoc />
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.dictionary.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		private static void Validate(TKey key, TValue value)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
		}
	}
}
