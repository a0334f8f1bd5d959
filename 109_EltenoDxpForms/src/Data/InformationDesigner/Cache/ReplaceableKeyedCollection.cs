using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache {
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class ReplaceableKeyedCollection<TKey, TValue> : ReplaceableCollection<TValue> {
		private readonly List<TValue> items;
		/// <summary>
		/// Maps each key to the item's position in items; every change to items must keep these
		/// indices in step, and keys must be unique or Dictionary.Add throws.
		/// </summary>
		private readonly Dictionary<TKey, int> map;
		public delegate TKey KeyGetter(TValue item);
		private readonly KeyGetter keyGetter;
		private bool eventsSuppressed;
		
		private readonly RegisterTriggers registerItemChangedTriggers;
		public delegate void RegisterTriggers(TValue item, EventHandler handler);
		private readonly DeregisterTriggers deregisterItemChangedTriggers;
		public delegate void DeregisterTriggers(TValue item, EventHandler handler);
		private readonly RegisterTriggers registerKeyChangedTriggers;
		private readonly DeregisterTriggers deregisterKeyChangedTriggers;
		
		/// <summary>Creates a new collection.</summary>
		/// <param name="keyGetter">A callback that maps TValue to TKey. Must not be null.</param>
		public ReplaceableKeyedCollection(KeyGetter keyGetter)
			: this (keyGetter, null, null) {
		}
		
		/// <summary>Creates a new collection with the items in items as its initial content.</summary>
		/// <param name="items">The initial items of the collection.</param>
		/// <param name="keyGetter">A callback that maps TValue to TKey. Must not be null.</param>
		public ReplaceableKeyedCollection(KeyGetter keyGetter, IEnumerable<TValue> items)
			: this (items, keyGetter, null, null) {
		}

		/// <summary>Creates a new collection.</summary>
		/// <param name="keyGetter">A callback that maps TValue to TKey. Must not be null.</param>
		/// <param name="registerItemChangedTrigger">Invoked when a new element is added and the handler should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregisterItemChangedTrigger">Invoked when an element is removed and the handler should be unhooked from the appropriate event in the element.</param>
		public ReplaceableKeyedCollection(KeyGetter keyGetter, RegisterTriggers registerItemChangedTrigger, DeregisterTriggers deregisterItemChangedTrigger)
			: this (keyGetter, null, null, registerItemChangedTrigger, deregisterItemChangedTrigger) {
		}

		/// <summary>Creates a new collection with the items in items as its initial content.</summary>
		/// <param name="items">The initial items of the collection.</param>
		/// <param name="keyGetter">A callback that maps TValue to TKey. Must not be null.</param>
		/// <param name="registerItemChangedTrigger">Invoked when a new element is added and the handler should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregisterItemChangedTrigger">Invoked when an element is removed and the handler should be unhooked from the appropriate event in the element.</param>
		public ReplaceableKeyedCollection(IEnumerable<TValue> items, KeyGetter keyGetter, RegisterTriggers registerItemChangedTrigger, DeregisterTriggers deregisterItemChangedTrigger)
			: this (items, keyGetter, null, null, registerItemChangedTrigger, deregisterItemChangedTrigger) {
		}

		/// <summary>Creates a new collection.</summary>
		/// <param name="keyGetter">A callback that maps TValue to TKey. Must not be null.</param>
		/// <param name="registerKeyChangedTrigger">Invoked when a new element is added and the handler should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregisterKeyChangedTrigger">Invoked when an element is removed and the handler should be unhooked from the appropriate event in the element.</param>
		/// <param name="registerItemChangedTrigger">Invoked when a new element is added and the handler should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregisterItemChangedTrigger">Invoked when an element is removed and the handler should be unhooked from the appropriate event in the element.</param>
		public ReplaceableKeyedCollection(KeyGetter keyGetter, RegisterTriggers registerKeyChangedTrigger, DeregisterTriggers deregisterKeyChangedTrigger, 
		                                  RegisterTriggers registerItemChangedTrigger, DeregisterTriggers deregisterItemChangedTrigger)
			: this (new List<TValue>(), keyGetter, registerKeyChangedTrigger, deregisterKeyChangedTrigger,
			        registerItemChangedTrigger, deregisterItemChangedTrigger) {
		}
		
		/// <summary>Creates a new collection containing the items in items as its intial content.</summary>
		/// <param name="items">The initial items of the collection.</param>
		/// <param name="keyGetter">A callback that maps TValue to TKey. Must not be null.</param>
		/// <param name="registerKeyChangedTrigger">Invoked when a new element is added and the handler should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregisterKeyChangedTrigger">Invoked when an element is removed and the handler should be unhooked from the appropriate event in the element.</param>
		/// <param name="registerItemChangedTrigger">Invoked when a new element is added and the handler should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregisterItemChangedTrigger">Invoked when an element is removed and the handler should be unhooked from the appropriate event in the element.</param>
		public ReplaceableKeyedCollection(IEnumerable<TValue> items, KeyGetter keyGetter, RegisterTriggers registerKeyChangedTrigger, DeregisterTriggers deregisterKeyChangedTrigger,
		                                  RegisterTriggers registerItemChangedTrigger, DeregisterTriggers deregisterItemChangedTrigger) {
			this.items = new List<TValue>(items);
			this.map = new Dictionary<TKey, int>();
			this.keyGetter = keyGetter;
			
			this.registerKeyChangedTriggers = registerKeyChangedTrigger;
			this.deregisterKeyChangedTriggers = deregisterKeyChangedTrigger;
			// The map is built before the item triggers are stored, and a duplicate key among the
			// initial items throws here.
			RepopulateMap();
			
			this.registerItemChangedTriggers = registerItemChangedTrigger;
			this.deregisterItemChangedTriggers = deregisterItemChangedTrigger;
			// Hooks both key and item triggers for the initial items, since both register
			// delegates are already set by now.
			AddTriggers(items);
		}
		
		/// <summary>Fired when an item in this collection changes.</summary>
		public event EventHandler ItemChanged;
		
		private void RepopulateMap() {
			map.Clear();
			int i = 0;
			foreach (TValue item in items) {
				map.Add(keyGetter(item), i);
				i++;
			}
		}
		
		/// <summary>
		/// Any key change rebuilds the whole map from the list order, because the old key of the
		/// item is no longer known.
		/// </summary>
		private void KeyChangedTrigged(object sender, EventArgs args) {
			RepopulateMap();
		}
		
		private void ItemTrigged(object sender, EventArgs args) {
			if (eventsSuppressed) return;
			if (ItemChanged != null) ItemChanged(sender, args);
		}
		
		private void AddTriggers(TValue item) {
			if (registerItemChangedTriggers != null) registerItemChangedTriggers(item, ItemTrigged);
			if (registerKeyChangedTriggers != null) registerKeyChangedTriggers(item, KeyChangedTrigged);
		}
		
		private void AddTriggers(IEnumerable<TValue> items) {
			foreach (TValue item in items) AddTriggers(item);
		}
		
		private void RemoveTriggers(TValue item) {
			if (deregisterItemChangedTriggers != null) deregisterItemChangedTriggers(item, ItemTrigged);
			if (deregisterKeyChangedTriggers != null) deregisterKeyChangedTriggers(item, KeyChangedTrigged);
		}
		
		private void RemoveTriggers(IEnumerable<TValue> items) {
			foreach (TValue item in items) RemoveTriggers(item);
		}
		
		/// <summary>Adds an item to this collection.</summary>
		/// <param name="item">The item to add.</param>
		public void Add(TValue item) {
			AddTriggers(item);
			items.Add(item);
			// The index is the position just appended, Count minus one after the add; a duplicate
			// key throws here after the item has already been appended and hooked.
			Map.Add(keyGetter(item), items.Count - 1);
			OnItemsChanged();
		}
		
		/// <summary>Gets the underlying map from TKey to the index of the item.</summary>
		private Dictionary<TKey, int> Map {
			get { return map; }
		}

		private void OnItemsChanged() {
			if (eventsSuppressed) return;
			if (ItemsChanged != null) ItemsChanged(this, EventArgs.Empty);
		}
		
		public IEnumerable<TKey> Keys {
			get { return Map.Keys; }
		}

		/// <summary>Suppresses events until <see cref="ResumeEvents"/> is called.</summary>
		/// <seealso cref="ResumeEvents"/>
		public void SuppressEvents() {
			eventsSuppressed = true;
		}
		
		/// <summary>Resumes events from a previous call to <see cref="SuppressEvents"/> without sending out an event.</summary>
		/// <seealso cref="SuppressEvents"/>
		public void ResumeEvents() {
			eventsSuppressed = false;
		}
		
		/// <summary>Resumes events from a previous call to <see cref="SuppressEvents"/> and sends out an event.</summary>
		/// <seealso cref="SuppressEvents"/>
		public void ReleaseEvents() {
			eventsSuppressed = false;
			OnItemsChanged();
		}
		
		
		/// <summary>
		/// Adds the elements of newItems to the end of this collection.<br/>
		/// An event is fired after all newItems have been added.
		/// </summary>
		public void AddRange(IEnumerable<TValue> newItems) {
			int index = items.Count;
			foreach (TValue newItem in newItems) {
				// Keys are mapped before the items are appended, so the indices continue from the
				// current count: with 3 items, new ones get 3, 4 and so on. A duplicate key throws
				// partway through and leaves some keys mapped without items.
				Map.Add(keyGetter(newItem), index);
				index++;
			}
			AddTriggers(newItems);
			// newItems is enumerated three times here, so it must yield the same sequence each
			// time.
			items.AddRange(newItems);
			OnItemsChanged();
		}
		
		/// <summary>Clears all elements from this collection.</summary>
		public void Clear() {
			RemoveTriggers(items);
			items.Clear();
			map.Clear();
			OnItemsChanged();
		}
		
		/// <summary>Determines whether an element is in this collection.</summary>
		public bool Contains(TValue item) {
			return Map.ContainsKey(keyGetter(item));
		}
		
		public bool ContainsKey(TKey key) {
			return Map.ContainsKey(key);
		}
		
		/// <summary>Gets or sets the element at the specified index.</summary>
		public TValue this[int index] {
			get { return items[index]; }
			set {
				// The indexer replaces the item, moving the map entry and the triggers from the old
				// item to the new value; a key already held by another item throws.
				if (!items[index].Equals(value)) {
					TValue oldItem = items[index];
					TKey oldKey = keyGetter(oldItem);
					TKey newKey = keyGetter(value);
					if (!Map.Comparer.Equals(oldKey, newKey)) {
						Map.Add(newKey, index);
						Map.Remove(oldKey);
					}
					RemoveTriggers(oldItem);
					items[index] = value;
					AddTriggers(value);
					OnItemsChanged();
				}
			}
		}
		
		/// <summary>Gets the element with the specified key.</summary>
		public TValue this[TKey key] {
			get { return items[Map[key]]; }
		}
		
		/// <summary>Returns the index of the item or -1 if the item was not found.</summary>
		public int IndexOf(TValue item) {
			int index = -1;
			if (Map.TryGetValue(keyGetter(item), out index)) return index;
			return -1;
		}
		
		/// <summary>Removes all items that matches the criteria in predicate.</summary>
		public void RemoveAll(Predicate<TValue> predicate) {
			// Triggers are removed while the items are still in the list, before RemoveAll drops
			// them.
			foreach (TValue v in items) //Must remove our triggers before removing from the list
				if (predicate(v))
					RemoveTriggers(v);
			items.RemoveAll(predicate);
			// Removal shifts positions, so all indices are rebuilt from scratch.
			RepopulateMap();
			OnItemsChanged();
		}
		
		/// <summary>Removes all items in the list.</summary>
		/// <param name="itemsToRemove">The items to remove.</param>
		public void Remove(IEnumerable<TValue> itemsToRemove) {
			Set<TValue> removeSet = new Set<TValue>();
			removeSet.AddRange(itemsToRemove);
			RemoveAll(item => removeSet.Contains(item));
		}
		
		/// <summary>Removes the element that maps to the specified key.</summary>
		public void Remove(TKey key) {
			// An unknown key throws KeyNotFoundException from the dictionary before anything is
			// changed.
			int index = Map[key];
			RemoveTriggers(items[index]);
			Map.Remove(key);
			// Each item after the removed one moves up one position, so its mapped index drops by
			// one: removing index 1 of 4 turns indices 2 and 3 into 1 and 2.
			for (int i = index+1; i < items.Count; i++) {
				Map[keyGetter(items[i])]--;
			}
			items.RemoveAt(index);
			OnItemsChanged();
		}
		
		/// <summary>Returns false if the key was not found.</summary>
		public bool TryGetValue(TKey key, out TValue value) {
			int index = 0;
			if (Map.TryGetValue(key, out index)) {
				value = items[index];
				return true;
			}
			value = default(TValue);
			return false;
		}
		
		/// <summary>Fired when an item is removed or added to this collection.</summary>
		public event EventHandler ItemsChanged;
		
		/// <summary>The number of elements in this collection.</summary>
		public int Count {
			get { return items.Count; }
		}
		
		/// <summary>Replaces the elements of this collection with the given items, in their order.</summary>
		public override void Replace(IEnumerable<TValue> items) {
			// Triggers are removed from the old items before the list is cleared; AddRange then
			// maps, hooks and raises a single ItemsChanged for the new ones.
			RemoveTriggers(this.items);
			this.map.Clear();
			this.items.Clear();
			this.AddRange(items);
		}

		/// <summary>Gets an enumerator for this collection.</summary>
		protected override IEnumerator<TValue> GetEnumeratorCore() {
			// Enumerating while the collection changes makes the underlying List enumerator throw.
			foreach (TValue item in items) yield return item;
		}
	}
}
