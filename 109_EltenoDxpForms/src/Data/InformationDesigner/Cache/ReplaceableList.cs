using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache {
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class ReplaceableList<T> : ReplaceableCollection<T> {
		private readonly List<T> items;
		/// <summary>
		/// Mirrors items as a set so Contains does not need a list scan; items are expected to be
		/// distinct, since removing one of them drops it from the set entirely.
		/// </summary>
		private readonly Set<T> map;
		private bool eventsSuppressed;
				
		private readonly RegisterTriggers registerTriggers;
		public delegate void RegisterTriggers(T item, EventHandler handler);
		private readonly DeregisterTriggers deregisterTriggers;
		public delegate void DeregisterTriggers(T item, EventHandler handler);
		
		/// <summary>Creates a new collection.</summary>
		public ReplaceableList()
			: this (new List<T>(), null, null) {
		}
		
		/// <summary>Creates a new collection.</summary>
		/// <param name="register">Invoked when a new element is added. The trigger should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregister">Invoked when an element is removed. The trigger should be unhooked from the appropriate event in the element.</param>
		public ReplaceableList(RegisterTriggers register, DeregisterTriggers deregister)
			: this(new List<T>(), register, deregister) {}
		
		/// <summary>Creates a new collection with the items in items as its initial content.</summary>
		/// <param name="items">The initial items of the collection.</param>
		public ReplaceableList(IEnumerable<T> items)
			: this(items, null, null) {
		}

		/// <summary>Creates a new collection with the items in items as its initial content.</summary>
		/// <param name="items">The initial items of the collection.</param>
		/// <param name="register">Invoked when a new element is added. The trigger should be hooked up to the appropriate event in the element.</param>
		/// <param name="deregister">Invoked when an element is removed. The trigger should be unhooked from the appropriate event in the element.</param>
		public ReplaceableList(IEnumerable<T> items, RegisterTriggers register, DeregisterTriggers deregister) {
			this.items = new List<T>(items);
			this.map = new Set<T>();
			this.map.AddRange(items);
			registerTriggers = register;
			deregisterTriggers = deregister;
			AddTriggers(items);
		}
		
		/// <summary>Fired when an item in this collection changes.</summary>
		public event EventHandler ItemChanged;
		
		private void ItemTrigged(object sender, EventArgs args) {
			if (eventsSuppressed) return;
			if (ItemChanged != null) ItemChanged(sender, args);
		}

		private void AddTriggers(T item) {
			if (registerTriggers != null) registerTriggers(item, ItemTrigged);
		}
		
		private void AddTriggers(IEnumerable<T> items) {
			// The null check is made once instead of per item.
			if (registerTriggers != null)
				foreach (T item in items) AddTriggers(item);
		}
		
		private void RemoveTriggers(T item) {
			if (deregisterTriggers != null) deregisterTriggers(item, ItemTrigged);
		}
		
		private void RemoveTriggers(IEnumerable<T> items) {
			if (deregisterTriggers != null)
				foreach (T item in items) RemoveTriggers(item);
		}
		
		/// <summary>Adds an item to this collection.</summary>
		/// <param name="item">The item to add.</param>
		public void Add(T item) {
			AddTriggers(item);
			items.Add(item);
			map.Add(item);
			OnItemsChanged();
		}
		
		private void OnItemsChanged() {
			if (eventsSuppressed) return;
			if (ItemsChanged != null) ItemsChanged(this, EventArgs.Empty);
		}
		
		/// <summary>Suppresses events until <see cref="ResumeEvents"/> is called.</summary>
		public void SuppressEvents() {
			eventsSuppressed = true;
		}
		
		/// <summary>Resumes events from a previous call to <see cref="SuppressEvents"/> without sending out an event.</summary>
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
		public void AddRange(IEnumerable<T> newItems) {
			AddTriggers(newItems);
			// newItems is enumerated three times, so it must yield the same sequence each time.
			map.AddRange(newItems);
			items.AddRange(newItems);
			OnItemsChanged();
		}
		
		/// <summary>Clears all elements from this collection.</summary>
		public void Clear() {
			// An empty list raises no event when cleared, unlike the keyed collection.
			if (items.Count == 0) return;
			RemoveTriggers(items);
			items.Clear();
			map.Clear();
			OnItemsChanged();
		}
		
		/// <summary>Determines whether an element is in this collection.</summary>
		public bool Contains(T item) {
			return map.Contains(item);
		}
		
		/// <summary>Gets the element at the specified index.</summary>
		public T this[int index] {
			get { return items[index]; }
		}
		
		/// <summary>Inserts an item to this collection at the specified index.<br/>
		/// <c>item</c> must not be an element already in the collection.</summary>
		public void Insert(int index, T item) {
			AddTriggers(item);
			items.Insert(index, item);
			// Inserting an item that is already present leaves the set unchanged while the list
			// holds it twice, so later removals would leave the two out of step.
			map.Add(item);
			OnItemsChanged();
		}		
		
		/// <summary>Removes all items that matches the criteria in predicate.</summary>
		public void RemoveAll(Predicate<T> predicate) {
			// Triggers are removed and the set is updated while the items are still in the list,
			// before RemoveAll drops them.
			foreach (T v in items) //Must remove our triggers before removing from the list and Map
				if (predicate(v)) {
					RemoveTriggers(v);
					map.Remove(v);
				}
			items.RemoveAll(predicate);
			OnItemsChanged();
		}
		
		/// <summary>Removes an item from this collection.</summary>
		/// <param name="item">The item to remove.</param>
		public void Remove(T item) {
			RemoveTriggers(item);
			map.Remove(item);
			// List.Remove drops only the first occurrence, and ItemsChanged is raised even if the
			// item was not present.
			items.Remove(item);
			OnItemsChanged();
		}
		
		/// <summary>Removes all items in the list.</summary>
		/// <param name="itemsToRemove">The items to remove.</param>
		public void Remove(IEnumerable<T> itemsToRemove) {
			Set<T> removeSet = new Set<T>();
			removeSet.AddRange(itemsToRemove);
			RemoveAll(item => removeSet.Contains(item));
		}
		
		/// <summary>Fired when an item is removed or added to this collection.</summary>
		public event EventHandler ItemsChanged;
		
		/// <summary>The number of elements in this collection.</summary>
		public int Count {
			get { return items.Count; }
		}

		/// <summary>Replaces the elements of this collection with the single given item.</summary>
		public void Replace(T item) {
			Replace(new T[] {item});
		}
		
		/// <summary>Replaces the elements of this collection with the given items, in their order.</summary>
		public override void Replace(IEnumerable<T> items) {
			// Triggers are removed from the old items before clearing; AddRange then hooks the new
			// ones and raises a single ItemsChanged.
			RemoveTriggers(this.items);
			map.Clear();
			this.items.Clear();
			this.AddRange(items);
		}

		/// <summary>Gets an enumerator for this collection.</summary>
		protected override IEnumerator<T> GetEnumeratorCore() {
			foreach (T item in items) yield return item;
		}
	}
}
