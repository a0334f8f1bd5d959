using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// A dictionary whose whole content can be replaced at once and that raises
    /// <see cref="ItemsChanged"/> when its content changes. Between <see cref="SuppressEvents"/>
    /// and <see cref="ResumeEvents"/> no event is raised, and resuming raises none (as
    /// <see cref="ReplaceableList{T}"/> resumes): loaded content is no edit.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReplaceableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> items;

        private int suppressCount;

        /// <summary>
        /// Creates an empty dictionary comparing keys with the given comparer.
        /// </summary>
        public ReplaceableDictionary(IEqualityComparer<TKey> comparer)
        {
            this.items = new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// Creates a dictionary holding a copy of the given items.
        /// </summary>
        public ReplaceableDictionary(IDictionary<TKey, TValue> initialItems)
        {
            this.items = initialItems == null ? new Dictionary<TKey, TValue>() : new Dictionary<TKey, TValue>(initialItems);
        }

        /// <summary>
        /// Raised when items are added, removed, set or replaced.
        /// </summary>
        public event EventHandler ItemsChanged;

        /// <summary/>
        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary/>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary/>
        public ICollection<TKey> Keys
        {
            get { return this.items.Keys; }
        }

        /// <summary/>
        public ICollection<TValue> Values
        {
            get { return this.items.Values; }
        }

        /// <summary/>
        public TValue this[TKey key]
        {
            get { return this.items[key]; }
            set
            {
                this.items[key] = value;
                this.OnItemsChanged();
            }
        }

        /// <summary>
        /// Replaces the whole content with a copy of the given items.
        /// </summary>
        public void Replace(IDictionary<TKey, TValue> newItems)
        {
            this.items.Clear();
            if (newItems != null)
            {
                foreach (KeyValuePair<TKey, TValue> item in newItems)
                {
                    this.items.Add(item.Key, item.Value);
                }
            }

            this.OnItemsChanged();
        }

        /// <summary>
        /// Stops raising <see cref="ItemsChanged"/> until the matching <see cref="ResumeEvents"/>.
        /// </summary>
        public void SuppressEvents()
        {
            this.suppressCount++;
        }

        /// <summary>
        /// Ends a <see cref="SuppressEvents"/> without raising <see cref="ItemsChanged"/> for what
        /// changed meanwhile.
        /// </summary>
        public void ResumeEvents()
        {
            if (this.suppressCount > 0)
            {
                this.suppressCount--;
            }
        }

        /// <summary/>
        public void Add(TKey key, TValue value)
        {
            this.items.Add(key, value);
            this.OnItemsChanged();
        }

        /// <summary/>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary/>
        public bool Remove(TKey key)
        {
            bool removed = this.items.Remove(key);
            if (removed)
            {
                this.OnItemsChanged();
            }

            return removed;
        }

        /// <summary/>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            bool removed = ((ICollection<KeyValuePair<TKey, TValue>>)this.items).Remove(item);
            if (removed)
            {
                this.OnItemsChanged();
            }

            return removed;
        }

        /// <summary/>
        public void Clear()
        {
            if (this.items.Count > 0)
            {
                this.items.Clear();
                this.OnItemsChanged();
            }
        }

        /// <summary/>
        public bool ContainsKey(TKey key)
        {
            return this.items.ContainsKey(key);
        }

        /// <summary/>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this.items).Contains(item);
        }

        /// <summary/>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.items.TryGetValue(key, out value);
        }

        /// <summary/>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this.items).CopyTo(array, arrayIndex);
        }

        /// <summary/>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void OnItemsChanged()
        {
            if (this.suppressCount > 0)
            {
                return;
            }

            EventHandler handler = this.ItemsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
