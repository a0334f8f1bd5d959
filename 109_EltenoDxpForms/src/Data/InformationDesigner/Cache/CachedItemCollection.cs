/*
 * Holds cached items for a tree node and keeps the list current when an item is deleted elsewhere.
 * Each item is wrapped in a CachedItemReference<T> that registers itself as a cross-reference on
 * the item. The references are stored in an inner keyed collection whose key is the referenced
 * item. When the item's deletion clears a reference, r_ItemChanged removes that entry by the old
 * item. Changes from the inner collection and from its references are raised as ItemsChanged, and
 * SuppressEvents holds them back until ResumeEvents or ReleaseEvents is called.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// A collection for cached items, an item can be replace in the collection, and if the item is deleted,
	/// the collection will be updated.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedItemCollection<T> : ReplaceableCollection<T>, IDisposable
		where T : CachedItem
	{
		/// <summary>
		/// Keyed by each reference's current Value through KeyGetter, so Contains and Remove look
		/// entries up by item, not by reference.
		/// </summary>
		private readonly ReplaceableKeyedCollection<T, CachedItemReference<T>> _collection;
		private bool _eventsSuppressed;
		private readonly RegisterTriggers _registerTriggers;
		private readonly DeregisterTriggers _deregisterTriggers;

		/// <summary>
		/// Occurs when the content of an item in the collection is changed.
		/// </summary>
		public event EventHandler ItemChanged;

		public delegate void RegisterTriggers(T item, EventHandler handler);
		public delegate void DeregisterTriggers(T item, EventHandler handler);

		/// <summary>
		/// Non-null only while r_ItemChanged removes a deleted item, so DeregisterTrigger can still
		/// reach the item after its reference has been cleared.
		/// </summary>
		private T _oldValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedItemCollection{T}"/> class.
		/// </summary>
		public CachedItemCollection()
			: this(new List<T>())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedItemCollection{T}"/> class.
		/// </summary>
		public CachedItemCollection(IEnumerable<T> items)
			: this(items, DefaultRegisterTrigger, DefaultDeregisterTrigger)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedItemCollection{T}"/> class.
		/// </summary>
		public CachedItemCollection(RegisterTriggers registerTriggers, DeregisterTriggers deRegisterTriggers)
			: this(new List<T>(), registerTriggers, deRegisterTriggers)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedItemCollection{T}"/> class.
		/// </summary>
		public CachedItemCollection(IEnumerable<T>  items, RegisterTriggers registerTriggers, DeregisterTriggers deRegisterTriggers)
		{
			var cachedReferences = new List<CachedItemReference<T>>();
			foreach (var item in items)
			{
				cachedReferences.Add(Create(item));
			}
			this._registerTriggers = registerTriggers;
			_deregisterTriggers = deRegisterTriggers;
			// The inner collection calls RegisterTrigger and DeregisterTrigger as references are
			// added and removed; these pass the referenced item on to the caller's delegates.
			_collection = new ReplaceableKeyedCollection<T, CachedItemReference<T>>(cachedReferences, KeyGetter, RegisterTrigger, DeregisterTrigger);
			_collection.ItemsChanged += collection_ItemsChanged;
			_collection.ItemChanged += collection_ItemChanged;
		}

		private void collection_ItemChanged(object sender, EventArgs e)
		{
			if (!_eventsSuppressed)
				if (this.ItemChanged != null)
					this.ItemChanged(this, EventArgs.Empty);
		}

		private void RegisterTrigger(CachedItemReference<T> item, EventHandler handler)
		{
			_registerTriggers(item.Value, handler);
		}

		private void DeregisterTrigger(CachedItemReference<T> item, EventHandler handler)
		{
			// Undoes the subscription made in Create, so a removed reference no longer reports to
			// this collection.
			item.ItemChanged -= r_ItemChanged;
			// Value is null when the reference was cleared by a deletion; in that case the item
			// saved in _oldValue is used to unhook its triggers.
			if (item.Value != null)
				_deregisterTriggers(item.Value, handler);
			else
				_deregisterTriggers(_oldValue, handler);
		}

		/// <summary>
		/// Used when no trigger delegates are given: a child's Refreshed event then serves as its
		/// change trigger.
		/// </summary>
		private static void DefaultRegisterTrigger(T item, EventHandler handler)
		{
			item.Refreshed += handler;
		}

		private static void DefaultDeregisterTrigger(T item, EventHandler handler)
		{
			item.Refreshed -= handler;
		}

		private static T KeyGetter(CachedItemReference<T> r)
		{
			return r.Value;
		}

		private CachedItemReference<T> Create(T item)
		{
			var cachedReference = new CachedItemReference<T>(item);
			cachedReference.ItemChanged += r_ItemChanged;
			return cachedReference;
		}

		private void r_ItemChanged(object sender, CachedItemChangedEventArgs e)
		{
			// A null Value means ClearReference ran because the item was deleted. Any other change
			// means the reference now points to a different item, so only ItemsChanged is raised.
			if (((CachedItemReference<T>)sender).Value == null)
			{
				// Object is deleted!
				_oldValue = (T)e.OldValue;
				_collection.Remove((T)e.OldValue);
				_oldValue = default(T);
			}
			else
				OnItemsChanged();
		}

		private void collection_ItemsChanged(object sender, EventArgs e)
		{
			OnItemsChanged();
		}

		public void Add(T item)
		{
			_collection.Add(Create(item));
		}

		private void OnItemsChanged()
		{
			if (!_eventsSuppressed)
				if (this.ItemsChanged != null)
					this.ItemsChanged(this, EventArgs.Empty);
		}

		public void SuppressEvents()
		{
			_eventsSuppressed = true;
			_collection.SuppressEvents();
		}

		public void ResumeEvents()
		{
			_eventsSuppressed = false;
			_collection.ResumeEvents();
		}

		public void ReleaseEvents()
		{
			_eventsSuppressed = false;
			_collection.ReleaseEvents();
		}

		public void AddRange(IEnumerable<T> newItems)
		{
			var cachedReferences = new List<CachedItemReference<T>>();
			foreach (var item in newItems)
			{
				cachedReferences.Add(Create(item));
			}
			_collection.AddRange(cachedReferences);
		}

		public void Clear()
		{
			_collection.Clear();
		}

		public bool Contains(T item)
		{
			return _collection.ContainsKey(item);
		}

		public T this[int index]
		{
			get
			{
				return _collection[index].Value;
			}
			set
			{
				// Check if different
				var oldElement = _collection[index];
				// Assigning through Value moves the cross-reference to the new item, and its
				// ItemChanged reaches r_ItemChanged, which raises ItemsChanged. The check skips
				// that work when the item is unchanged.
				if (!oldElement.Value.Equals(value))
					_collection[index].Value = value;
			}
		}

		public void RemoveAll(Predicate<T> predicate)
		{
			_collection.RemoveAll(r => predicate(r.Value));
		}

		public void Remove(IEnumerable<T> itemsToRemove)
		{
			var removeSet = new Set<T>();
			removeSet.AddRange(itemsToRemove);
			// The items are collected into a set first, so the predicate checks each stored item
			// against the set, and duplicates in itemsToRemove have no extra effect.
			RemoveAll(item => removeSet.Contains(item));
		}

		public event EventHandler ItemsChanged;

		public int Count
		{
			get { return _collection.Count; }
		}

		/// <summary>
		/// A new reference is created for every item, including items that are already present.
		/// </summary>
		public override void Replace(IEnumerable<T> items)
		{
			var cachedReferences = new List<CachedItemReference<T>>();
			foreach (var item in items)
			{
				cachedReferences.Add(Create(item));
			}
			_collection.Replace(cachedReferences);
		}

		protected override IEnumerator<T> GetEnumeratorCore()
		{
			foreach (CachedItemReference<T> r in _collection)
			{
				yield return r.Value;
			}
		}

		public void Dispose()
		{
			// The copy is needed because Clear empties the collection before the loop. Disposing
			// each reference then removes it from its item's cross-references.
			var collectionCopy = new List<CachedItemReference<T>>(_collection);
			_collection.SuppressEvents();
			_collection.Clear();
			foreach (var cachedItem in collectionCopy)
			{
				((IDisposable)cachedItem).Dispose();
			}
		}
	}
}
