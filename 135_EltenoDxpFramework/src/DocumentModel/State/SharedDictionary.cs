/*
 * Presents a dictionary whose base contents are shared while each session sees its own changes on
 * top. The wrapped dictionary is never written. Writes go to a Delta kept in
 * SessionOverrides.CurrentOverrides for this instance, which records keys added or overwritten and
 * keys removed from the base. Reads consult that delta first and fall back to the wrapped
 * dictionary, and RemoveSessionOverrides discards the session's delta. The KeyValuePair members
 * inherited from ICollection throw NotImplementedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly IDictionary<TKey, TValue> wrapped;
		private readonly IEqualityComparer<TKey> comparer;

		public SharedDictionary(IDictionary<TKey, TValue> dictionary)
			: this(dictionary, EqualityComparer<TKey>.Default)
		{
		}

		public SharedDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
		{
			// A null dictionary becomes an empty one, so reads need no null checks.
			this.wrapped = dictionary ?? new Dictionary<TKey, TValue>(0);
			this.comparer = comparer;
		}

		public int Count
		{
			get
			{
				Delta delta;
				if (this.TryGetDeltaForInspection(out delta))
				{
					// Delta.Count is added entries minus removed base keys; overwriting base key k
					// puts k in both sets, so that key nets to zero.
					return this.wrapped.Count + delta.Count;
				}
				return this.wrapped.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public ICollection<TKey> Keys
		{
			get
			{
				// The array is sized from Count, so enumeration must yield exactly Count entries.
				TKey[] keys = new TKey[this.Count];
				int index = 0;
				foreach (var kvp in this)
				{
					keys[index] = kvp.Key;
					++index;
				}
				return keys;
			}
		}

		public ICollection<TValue> Values
		{
			get
			{
				TValue[] keys = new TValue[this.Count];
				int index = 0;
				foreach (var kvp in this)
				{
					keys[index] = kvp.Value;
					++index;
				}
				return keys;
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				Delta delta;
				if (this.TryGetDeltaForInspection(out delta))
				{
					TValue added;
					if (delta.TryGetAdded(key, out added))
					{
						return added;
					}
					// A key removed from the base and not re-added is absent for this session even
					// though wrapped still holds it.
					if (delta.IsRemovedOrOverwritten(key))
					{
						throw new KeyNotFoundException();
					}
				}
				return this.wrapped[key];
			}

			set
			{
				var delta = this.GetDeltaForModification();
				// Overwriting a base key marks it removed so enumeration skips the base entry and
				// yields the added one instead.
				if (this.wrapped.ContainsKey(key))
				{
					delta.AddRemoved(key);
				}
				delta.SetAdded(key, value);
			}
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			throw new NotImplementedException();
		}

		public void Clear()
		{
			throw new NotImplementedException();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			throw new NotImplementedException();
		}

		public void Add(TKey key, TValue value)
		{
			var delta = this.GetDeltaForModification();
			// A key removed in this session can be added again even though the base still has it.
			if (delta.IsRemovedOrOverwritten(key))
			{
				delta.AddAdded(key, value);
				return;
			}
			if (this.wrapped.ContainsKey(key))
			{
				throw ExceptionHelper.Argument("An element with the same key already exists in the Dictionary.");
			}

			delta.AddAdded(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			TValue dummy;
			return this.TryGetValue(key, out dummy);
		}

		public bool Remove(TKey key)
		{
			var delta = this.GetDeltaForModification();
			// Removing an overwritten base key drops only the added value and the key stays marked
			// removed, so it is then absent: after d[k] = v on base key k, Remove(k) returns true
			// and d[k] throws.
			if (delta.RemoveAdded(key))
			{
				return true;
			}
			if (this.wrapped.ContainsKey(key))
			{
				// Returns false when the key was already removed in this session.
				return delta.AddRemoved(key);
			}
			return false;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			Delta delta;
			if (this.TryGetDeltaForInspection(out delta))
			{
				if (delta.TryGetAdded(key, out value))
				{
					return true;
				}
				if (delta.IsRemovedOrOverwritten(key))
				{
					value = default(TValue);
					return false;
				}
			}

			return this.wrapped.TryGetValue(key, out value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			Delta delta;
			if (this.TryGetDeltaForInspection(out delta))
			{
				// Base entries come first, minus removed or overwritten keys, then the session's
				// added entries.
				foreach (var wrapped in this.wrapped)
				{
					if (!delta.IsRemovedOrOverwritten(wrapped.Key))
					{
						yield return wrapped;
					}
				}

				using (var added = delta.GetAddedEnumerator())
				{
					while (added.MoveNext())
					{
						yield return added.Current;
					}
				}
			}
			else
			{
				foreach (var item in this.wrapped)
				{
					yield return item;
				}
			}
		}

		public void RemoveSessionOverrides()
		{
			SessionOverrides.CurrentOverrides.RemoveDictionaryDeltaThreadSafe(this);
		}

		private Delta GetDeltaForModification()
		{
			var overrides = SessionOverrides.CurrentOverrides;
			Delta delta;
			// A delta is created on first write only; reads never create one.
			if (!overrides.TryGetDictionaryDeltaThreadSafe(this, out delta))
			{
				delta = new Delta(this.comparer);
				overrides.SetDictionaryDeltaThreadSafe(this, delta);
			}
			return delta;
		}

		private bool TryGetDeltaForInspection(out Delta delta)
		{
			return SessionOverrides.CurrentOverrides.TryGetDictionaryDeltaThreadSafe(this, out delta);
		}

		private class Delta
		{
			/// <summary>
			/// Null while empty; RemoveAdded resets it to null when its last entry goes.
			/// </summary>
			private IDictionary<TKey, TValue> added;
			private Set<TKey> removed;
			private readonly IEqualityComparer<TKey> comparer;

			public Delta(IEqualityComparer<TKey> comparer)
			{
				this.comparer = comparer;
			}

			public int Count
			{
				get
				{
					var addedCount = this.added != null ? this.added.Count : 0;
					var removedCount = (this.removed != null) ? this.removed.Count : 0;
					return addedCount - removedCount;
				}
			}

			public void AddAdded(TKey key, TValue value)
			{
				this.GetOrCreateAddedDictionary().Add(key, value);
			}

			/// <summary>
			/// Returns false if the key is already marked, so a removed key is counted once.
			/// </summary>
			public bool AddRemoved(TKey key)
			{
				if (this.removed == null)
				{
					this.removed = new Set<TKey>(this.comparer);
				}

				if (this.removed.Contains(key))
				{
					return false;
				}
				this.removed.Add(key);
				return true;
			}

			public IEnumerator<KeyValuePair<TKey, TValue>> GetAddedEnumerator()
			{
				if (this.added == null)
				{
					yield break;
				}

				foreach (var kvp in this.added)
				{
					yield return kvp;
				}
			}

			public bool IsRemovedOrOverwritten(TKey key)
			{
				return this.removed != null && this.removed.Contains(key);
			}

			public bool RemoveAdded(TKey key)
			{
				if (this.added == null)
				{
					return false;
				}

				if (this.added.Remove(key))
				{
					if (this.added.Count == 0)
					{
						this.added = null;
					}
					return true;
				}
				return false;
			}

			public void SetAdded(TKey key, TValue value)
			{
				this.GetOrCreateAddedDictionary()[key] = value;
			}

			public bool TryGetAdded(TKey key, out TValue value)
			{
				if (this.added == null)
				{
					value = default(TValue);
					return false;
				}
				return this.added.TryGetValue(key, out value);
			}

			private IDictionary<TKey, TValue> GetOrCreateAddedDictionary()
			{
				if (this.added == null)
				{
					// In this case I am making the assumption that we generally don't have many changes happening at the same time for a single conceptual dictionary.
					this.added = new LinearSearchDictionary<TKey, TValue>(this.comparer);
				}

				return this.added;
			}
		}
	}
}
