using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// Collects entries and then builds an <see cref="ImmutableDictionary{TKey, TValue}"/> of them.
	/// </summary>
	/// <typeparam name="TKey">The key type.</typeparam>
	/// <typeparam name="TValue">The value type.</typeparam>
	public sealed class ImmutableDictionaryBuilder<TKey, TValue> : Dictionary<TKey, TValue>
	{
		/// <summary>
		/// Creates an empty builder.
		/// </summary>
		public ImmutableDictionaryBuilder()
		{
		}

		/// <summary>
		/// Creates an empty builder with room for the given number of entries.
		/// </summary>
		public ImmutableDictionaryBuilder(int capacity)
			: base(capacity)
		{
		}

		/// <summary>
		/// Creates a builder that starts with the entries of the given dictionary.
		/// </summary>
		public ImmutableDictionaryBuilder(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
		}

		/// <summary>
		/// Creates an empty builder that compares keys with the given comparer.
		/// </summary>
		public ImmutableDictionaryBuilder(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{
		}

		/// <summary>
		/// Builds an immutable dictionary of the entries added so far (with this builder's key comparer).
		/// </summary>
		public ImmutableDictionary<TKey, TValue> Build() => new ImmutableDictionary<TKey, TValue>(this, this.Comparer);

		/// <summary>
		/// Adds the given entries; a key already held throws.
		/// </summary>
		public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> entries)
		{
			foreach (KeyValuePair<TKey, TValue> entry in entries)
			{
				this.Add(entry.Key, entry.Value);
			}
		}
	}
}
