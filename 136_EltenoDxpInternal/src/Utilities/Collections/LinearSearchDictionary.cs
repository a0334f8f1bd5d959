/*
 * Stores key/value pairs in an array sized to exactly the entry count and searches it linearly
 * with the key comparer. Once more than 50 entries exist, it moves them into a hash Dictionary
 * built with that same comparer. Every member first checks largeState: null means the array holds
 * the data, and non-null means the Dictionary does while the array is empty. The array grows or
 * shrinks by one slot per change, so its length is the count. Only Clear returns to array mode;
 * removing entries from the Dictionary does not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
/* Elteno.Dxp.Internal.Utilities.Collections.LinearSearchDictionary.cs */

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Implements Dictionary using linear search for lookups
	/// For dictionary with a small number of items, this is significantly more memory efficient. This has a much lower memory overhead than traditional Dictionary.
	/// </summary>
	internal class LinearSearchDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		/// <summary>
		/// Decides key equality in both modes; values are compared with
		/// EqualityComparer&lt;TValue&gt;.Default instead.
		/// </summary>
		private readonly IEqualityComparer<TKey> comparer;
		/// <summary>
		/// Array mode holds at most this many entries; the 51st insert triggers the move in
		/// SwitchIfLarge.
		/// </summary>
		private const int CutoffLimit = 50;

		/// <summary>
		/// Always exactly as long as the entry count, and empty once largeState is set.
		/// </summary>
		private KeyValuePair<TKey, TValue>[] state; // small state
		/// <summary>
		/// Null until the switch; while set, it is the only store of entries.
		/// </summary>
		private Dictionary<TKey, TValue> largeState; // large state

		public LinearSearchDictionary() : this(EqualityComparer<TKey>.Default)
		{
		}

		public LinearSearchDictionary(IEqualityComparer<TKey> comparer)
		{
			state = Array.Empty<KeyValuePair<TKey, TValue>>();
			this.comparer = comparer;
		}

		/// <summary>
		/// Each entry goes through Add, so two keys that are distinct in the source but equal under
		/// comparer throw ArgumentException; a source with more than 50 entries ends in Dictionary
		/// mode.
		/// </summary>
		public LinearSearchDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
			: this(comparer)
		{
			foreach (var i in dictionary)
			{
				Add(i);
			}
		}

		public int Count
		{
			get
			{
				if (largeState == null)
				{
					// Array length equals the entry count because adds and removes resize by
					// exactly one slot.
					return state.Length;
				}
				return largeState.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns a collection containing the keys in this dictionary.
		/// </summary>
		public ICollection<TKey> Keys
		{
			get
			{
				if (largeState == null)
				{
					// In array mode the returned read-only view reads this instance's array on
					// each call instead of copying the keys.
					return new KeyCollection(this);
				}
				else
				{
					return largeState.Keys;
				}
			}
		}

		/// <summary>
		/// Returns a collection containing the values in this dictionary.
		/// </summary>
		public ICollection<TValue> Values
		{
			get
			{
				if (largeState == null)
				{
					return new ValueCollection(this);
				}
				else
				{
					return largeState.Values;
				}
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				if (largeState == null)
				{
					var l = state.Length;
					for (var i = 0; i < l; i++)
					{
						if (comparer.Equals(state[i].Key, key))
						{
							return state[i].Value;
						}
					}
					throw new KeyNotFoundException();
				}
				else
				{
					return largeState[key];
				}
			}
			// Replaces the pair in place when the key is found, otherwise appends it; the getter,
			// by contrast, throws KeyNotFoundException for a missing key.
			set
			{
				if (largeState == null)
				{
					int l;
					{
						l = state.Length;
						for (var i = 0; i < l; i++)
						{
							if (comparer.Equals(state[i].Key, key))
							{
								state[i] = new KeyValuePair<TKey, TValue>(key, value);
								return;
							}
						}
					}
					// Example: with 50 entries, a new key gives length 51, and SwitchIfLarge then
					// moves all 51 into a Dictionary.
					var newLength = state.Length + 1;
					Array.Resize(ref state, newLength);
					l = newLength - 1;
					state[l] = new KeyValuePair<TKey, TValue>(key, value);
					SwitchIfLarge();
				}
				else
				{
					largeState[key] = value;
				}
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			if (largeState == null)
			{
				var l = state.Length;
				for (var i = 0; i < l; i++)
				{
					yield return state[i];
				}
			}
			else
			{
				foreach (var item in largeState)
				{
					yield return item;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// A duplicate key throws ArgumentException in array mode, and Dictionary.Add throws the
		/// same exception type in Dictionary mode.
		/// </summary>
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			if (largeState == null)
			{
				var l = state.Length;
				var key = item.Key;
				for (var i = 0; i < l; i++)
				{
					if (comparer.Equals(state[i].Key, key))
					{
						throw new ArgumentException("Key already exists");
					}
				}
				var newLength = state.Length + 1;
				Array.Resize(ref state, newLength);
				var index = newLength - 1;
				state[index] = new KeyValuePair<TKey, TValue>(key, item.Value);
				SwitchIfLarge();
			}
			else
			{
				largeState.Add(item.Key, item.Value);
			}
		}

		public void Clear()
		{
			state = Array.Empty<KeyValuePair<TKey, TValue>>();
			largeState = null;
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			if (largeState == null)
			{
				var l = state.Length;
				var key = item.Key;
				for (var i = 0; i < l; i++)
				{
					if (comparer.Equals(state[i].Key, key))
					{
						// The first key match decides: the pair counts as contained only if its
						// value is also equal under the default value comparer.
						return EqualityComparer<TValue>.Default.Equals(state[i].Value, item.Value);
					}
				}
				return false;
			}
			return ((ICollection<KeyValuePair<TKey, TValue>>)largeState).Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			if (largeState == null)
			{
				// Copies Count entries starting at arrayIndex; Array.Copy throws if the target
				// lacks room.
				Array.Copy(state, 0, array, arrayIndex, state.Length);
			}
			else
			{
				((ICollection<KeyValuePair<TKey, TValue>>)largeState).CopyTo(array, arrayIndex);
			}
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			if (largeState == null)
			{
				var l = state.Length;
				var key = item.Key;
				for (var i = 0; i < l; i++)
				{
					if (comparer.Equals(state[i].Key, key))
					{
						// A key match with a different value leaves the entry in place, and since
						// keys are unique the loop then ends with false.
						if (EqualityComparer<TValue>.Default.Equals(state[i].Value, item.Value))
						{
							// Builds an array one slot shorter, copying every entry except index i
							// so the rest keep their order; removing index 1 of [a,b,c] gives
							// [a,c].
							var newState = new KeyValuePair<TKey, TValue>[l - 1];
							{
								var pos = 0;
								for (var j = 0; j < l; j++)
								{
									if (j != i)
									{
										newState[pos++] = state[j];
									}
								}
							}
							state = newState;
							return true;
						}
					}
				}
				return false;
			}
			return ((ICollection<KeyValuePair<TKey, TValue>>)largeState).Remove(item);
		}

		public bool ContainsKey(TKey key)
		{
			if (largeState == null)
			{
				var l = state.Length;
				for (var i = 0; i < l; i++)
				{
					if (comparer.Equals(state[i].Key, key))
					{
						return true;
					}
				}
				return false;
			}
			return largeState.ContainsKey(key);
		}

		public void Add(TKey key, TValue value)
		{
			if (largeState == null)
			{
				{
					var l = state.Length;
					for (var i = 0; i < l; i++)
					{
						if (comparer.Equals(state[i].Key, key))
						{
							throw new ArgumentException("Key already exists");
						}
					}
				}
				var newLength = state.Length + 1;
				Array.Resize(ref state, newLength);
				var index = newLength - 1;
				state[index] = new KeyValuePair<TKey, TValue>(key, value);
				SwitchIfLarge();
			}
			else
			{
				largeState.Add(key, value);
			}
		}

		public bool Remove(TKey key)
		{
			if (largeState == null)
			{
				var l = state.Length;
				for (var i = 0; i < l; i++)
				{
					if (comparer.Equals(state[i].Key, key))
					{
						var newState = new KeyValuePair<TKey, TValue>[l - 1];
						{
							var pos = 0;
							for (var j = 0; j < l; j++)
							{
								if (j != i)
								{
									newState[pos++] = state[j];
								}
							}
						}
						state = newState;
						return true;
					}
				}
				return false;
			}
			// Dictionary mode never switches back, even when removals bring the count to 50 or
			// fewer.
			return largeState.Remove(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			if (largeState == null)
			{
				var l = state.Length;
				for (var i = 0; i < l; i++)
				{
					if (comparer.Equals(state[i].Key, key))
					{
						value = state[i].Value;
						return true;
					}
				}
				// On a miss, value is default(TValue), such as null or 0.
				value = default;
				return false;
			}
			else
			{
				return largeState.TryGetValue(key, out value);
			}
		}

		/// <summary>
		/// Runs after every append in array mode; the new Dictionary reuses comparer, so key
		/// equality stays the same after the switch.
		/// </summary>
		private void SwitchIfLarge()
		{
			if (state.Length > CutoffLimit)
			{
				largeState = new Dictionary<TKey, TValue>(comparer);
				foreach (var i in state)
				{
					largeState.Add(i.Key, i.Value);
				}
				// Emptying the array keeps the rule that only one store holds entries at a time.
				state = Array.Empty<KeyValuePair<TKey, TValue>>();
			}
		}

		/// <summary>
		/// Shared base for the read-only key and value views: Add, Clear and Remove always throw
		/// NotSupportedException.
		/// </summary>
		private abstract class HelperCollection<TKeyOrValue> : ICollection<TKeyOrValue>
		{
			public abstract int Count { get; }

			public bool IsReadOnly
			{
				get
				{
					return true;
				}
			}

			public void Add(TKeyOrValue item)
			{
				throw new NotSupportedException();
			}

			public void Clear()
			{
				throw new NotSupportedException();
			}

			public abstract bool Contains(TKeyOrValue item);

			public abstract void CopyTo(TKeyOrValue[] array, int arrayIndex);

			public bool Remove(TKeyOrValue item)
			{
				throw new NotSupportedException();
			}

			public abstract IEnumerator<TKeyOrValue> GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		private sealed class KeyCollection : HelperCollection<TKey>
		{
			private readonly LinearSearchDictionary<TKey, TValue> state;

			public KeyCollection(LinearSearchDictionary<TKey, TValue> state)
			{
				this.state = state;
			}

			/// <summary>
			/// Delegates to the owning dictionary's Count, which checks which mode is active.
			/// </summary>
			public override int Count
			{
				get
				{
					// ReSharper disable once PossibleNullReferenceException
					return state.Count;
				}
			}

			public override bool Contains(TKey item)
			{
				var l = state.state.Length;
				for (var i = 0; i < l; i++)
				{
					// Uses the owner's key comparer, so membership matches the dictionary's own
					// key lookup.
					if (state.comparer.Equals(item, state.state[i].Key))
					{
						return true;
					}
				}
				return false;
			}

			public override void CopyTo(TKey[] array, int arrayIndex)
			{
				var l = state.state.Length;
				for (var i = 0; i < l; i++)
				{
					// Writes keys in array order starting at arrayIndex; the caller must supply
					// room for Count keys.
					array[i + arrayIndex] = state.state[i].Key;
				}
			}

			public override IEnumerator<TKey> GetEnumerator()
			{
				var l = state.state.Length;
				for (var i = 0; i < l; i++)
				{
					yield return state.state[i].Key; ;
				}
			}
		}

		private class ValueCollection : HelperCollection<TValue>
		{
			private readonly LinearSearchDictionary<TKey, TValue> state;

			public ValueCollection(LinearSearchDictionary<TKey, TValue> state)
			{
				this.state = state;
			}

			public override int Count
			{
				get
				{
					return state.Count;
				}
			}

			public override bool Contains(TValue item)
			{
				var l = state.state.Length;
				for (var i = 0; i < l; i++)
				{
					// Values have no custom comparer, so membership uses
					// EqualityComparer<TValue>.Default and may scan every entry.
					if (EqualityComparer<TValue>.Default.Equals(item, state.state[i].Value))
					{
						return true;
					}
				}
				return false;
			}

			public override void CopyTo(TValue[] array, int arrayIndex)
			{
				var l = state.state.Length;
				for (var i = 0; i < l; i++)
				{
					array[i + arrayIndex] = state.state[i].Value;
				}
			}

			public override IEnumerator<TValue> GetEnumerator()
			{
				var l = state.state.Length;
				for (var i = 0; i < l; i++)
				{
					yield return state.state[i].Value; ;
				}
			}
		}
	}
}
