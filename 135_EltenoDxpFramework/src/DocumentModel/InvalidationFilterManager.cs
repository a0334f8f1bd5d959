/*
 * Keeps a map from invalidation targets to their view property invalidation filters, split between
 * a shared baseline and per-session changes. Until ToShared runs, Add, Remove and
 * TryGetInvalidationFilter work directly on the instance's own dictionary. After ToShared, that
 * dictionary becomes the shared baseline. The first Add or Remove in a session copies it into an
 * override stored in SessionOverrides under this instance, and later edits and lookups in that
 * session use the copy. ToShared and FromShared both rebuild the dictionary through the
 * SharedComponentFactory and differ only in the mode flag they leave set.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class InvalidationFilterManager : ISharedComponent
    {
        /// <summary>
        /// Holds the instance's own entries; once shared, it is the baseline that session overrides
        /// are copied from, and Add and Remove no longer edit it.
        /// </summary>
        private Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> invalidationFilters;
        /// <summary>
        /// Set by ToShared and cleared by FromShared; decides whether edits go to the own
        /// dictionary or to the current session's override.
        /// </summary>
        private bool isShared;

        public InvalidationFilterManager()
        {
            this.invalidationFilters = new Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>();
            this.isShared = false;
        }

        /// <summary>
        /// Counts only the own dictionary, so entries added to a session override after sharing are
        /// not reflected here.
        /// </summary>
        public bool IsEmpty => this.invalidationFilters.Count == 0;

        public void Add(IThreadSafeInvalidationTarget target, ViewPropertyInvalidationFilter invalidationFilter)
        {
            if (!this.isShared)
            {
                // Dictionary.Add throws ArgumentException if the target already has a filter, so a
                // target must be removed before it is registered again.
                this.invalidationFilters.Add(target, invalidationFilter);
                return;
            }

            // GetOrAdd creates the override on first use by copying the shared entries, so the
            // session starts from the baseline and builds on it.
            Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> overridenInvalidationFilters = (Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>)SessionOverrides.CurrentOverrides.InvalidationFiltersMapping.GetOrAdd(this, CreateOverride);
            overridenInvalidationFilters.Add(target, invalidationFilter);
        }

        public void Remove(IThreadSafeInvalidationTarget target)
        {
            if (!this.isShared)
            {
                this.invalidationFilters.Remove(target);
                return;
            }

            // Removal also creates the override, so even removing an absent target gives the
            // session its own copy, and later lookups in that session stop reading the baseline.
            Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> overridenInvalidationFilters = (Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>)SessionOverrides.CurrentOverrides.InvalidationFiltersMapping.GetOrAdd(this, CreateOverride);
            overridenInvalidationFilters.Remove(target);
        }

        public bool TryGetInvalidationFilter(IThreadSafeInvalidationTarget target, out ViewPropertyInvalidationFilter invalidationFilter)
        {
            if (!this.isShared)
            {
                return this.invalidationFilters.TryGetValue(target, out invalidationFilter);
            }
            else
            {
                object overridenInvalidationFiltersObject;
                // Lookups never create an override: a session that has made no edits reads
                // straight from the shared baseline.
                if (SessionOverrides.CurrentOverrides.InvalidationFiltersMapping.TryGetValue(this, out overridenInvalidationFiltersObject))
                {
                    Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> overridenInvalidationFilters = (Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>)overridenInvalidationFiltersObject;
                    return overridenInvalidationFilters.TryGetValue(target, out invalidationFilter);
                }
                else
                {
                    return this.invalidationFilters.TryGetValue(target, out invalidationFilter);
                }
            }
        }

        /// <summary>
        /// Returns this same instance, now unshared, with each key and value replaced by what the
        /// factory hands back for it.
        /// </summary>
        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
        {
            Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> newInvalidationFilters = new Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>();

            foreach (KeyValuePair<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> invalidationFilterEntry in this.invalidationFilters)
            {
                // Performance opt to avoid allocating lots of closures (if invalidationFilters is empty then this is a waste)
                var entry = new LazyDictionaryEntry<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>(newInvalidationFilters);
                // Key and value arrive through separate callbacks; the entry object collects both
                // and inserts the pair once each side is known, in either order.
                sharedComponentFactory.Get(
                    invalidationFilterEntry.Key,
                    sharedKey =>
                    {
                        entry.SetKey(sharedKey);
                    }
                );
                sharedComponentFactory.Get(
                    invalidationFilterEntry.Value,
                    sharedValue =>
                    {
                        entry.SetValue(sharedValue);
                    }
                );
            }

            // After the field is replaced, later edits and lookups see only the pairs that the
            // callbacks inserted into the new dictionary.
            this.invalidationFilters = newInvalidationFilters;
            this.isShared = false;
            return this;
        }

        public void RemoveSessionOverrides()
        {
            // Do nothing as this component should never be used with SharedComponentsMode.RemoveAlsoSessionOverrides.
        }

        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> newInvalidationFilters = new Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>();

            foreach (KeyValuePair<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> invalidationFilterEntry in this.invalidationFilters)
            {
                // Performance opt to avoid allocating lots of closures (if invalidationFilters is empty then this is a waste)
                var entry = new LazyDictionaryEntry<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>(newInvalidationFilters);
                sharedComponentFactory.Get(
                    invalidationFilterEntry.Key,
                    sharedKey =>
                    {
                        entry.SetKey(sharedKey);
                    }
                );
                sharedComponentFactory.Get(
                    invalidationFilterEntry.Value,
                    sharedValue =>
                    {
                        entry.SetValue(sharedValue);
                    }
                );
            }

            this.invalidationFilters = newInvalidationFilters;
            // From here on, Add and Remove stop touching invalidationFilters and write to session
            // overrides instead.
            this.isShared = true;
            return this;
        }

        /// <summary>
        /// Static adapter passed to GetOrAdd as the factory, so the override is built from the
        /// instance it is keyed by.
        /// </summary>
        private static Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> CreateOverride(InvalidationFilterManager invalidationFilterManager)
        {
            return invalidationFilterManager.CreateOverride();
        }

        private Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter> CreateOverride()
        {
            // Copies the current entries, so later edits to the override do not alter the shared
            // baseline.
            return new Dictionary<IThreadSafeInvalidationTarget, ViewPropertyInvalidationFilter>(this.invalidationFilters);
        }

        // Performance opt to avoid allocating lots of closures
        private class LazyDictionaryEntry<TKey, TValue>
        {
            /// <summary>
            /// Destination for the pair; all entries created in one FromShared or ToShared pass
            /// share the same dictionary instance.
            /// </summary>
            private readonly IDictionary<TKey, TValue> dictionary;

            private TKey key;
            private TValue value;

            public LazyDictionaryEntry(IDictionary<TKey, TValue> dictionary)
            {
                this.dictionary = dictionary;
            }

            /// <summary>
            /// Adds the pair only if the value is already present; otherwise SetValue inserts it
            /// when the value arrives. If either side never gets a non-null item, the pair is left
            /// out.
            /// </summary>
            internal void SetKey(TKey key)
            {
                this.key = key;
                if (this.value != null)
                {
                    this.dictionary.Add(this.key, this.value);
                }
            }

            internal void SetValue(TValue value)
            {
                this.value = value;
                if (this.key != null)
                {
                    this.dictionary.Add(this.key, this.value);
                }
            }
        }
    }
}
