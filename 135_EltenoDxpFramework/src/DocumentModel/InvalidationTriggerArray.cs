/*
 * Maintains a copy-on-write array of trigger keys, each paired with an immutable bag that counts
 * how many times each invalidation target registered for that key. Add and Remove never change the
 * array they receive; they return a new one, and the caller must store the result. A null array
 * stands for no triggers: Add turns it into a one-slot array, and Remove returns null again once
 * the last reference goes. GetTriggerCount sums the counts, and CloneForSharing rebuilds the
 * structure with targets swapped for their shared counterparts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal static class InvalidationTriggerArray<TKey>
    {
        /// <summary>
        /// Bag for a target seen once, e.g. {t: 1}.
        /// </summary>
        private static ImmutableDictionary<IThreadSafeInvalidationTarget, int> CreateSingletonBag(IThreadSafeInvalidationTarget target)
        {
            ImmutableDictionary<IThreadSafeInvalidationTarget, int>.Builder bagBuilder = ImmutableDictionary.CreateBuilder<IThreadSafeInvalidationTarget, int>();
            bagBuilder.Add(target, 1);
            return bagBuilder.ToImmutable();
        }

        /// <summary>
        /// Counts a repeat registration instead of failing: {t: 1} becomes {t: 2}, and an unseen
        /// target u turns it into {t: 2, u: 1}. The bag is immutable, so the result is always a new
        /// bag.
        /// </summary>
        private static ImmutableDictionary<IThreadSafeInvalidationTarget, int> InsertTargetInBag(ImmutableDictionary<IThreadSafeInvalidationTarget, int> bag, IThreadSafeInvalidationTarget target)
        {
            if (bag.TryGetValue(target, out int refCount))
            {
                return bag.SetItem(target, refCount + 1);
            }

            return bag.Add(target, 1);
        }

        public static KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] CreateSingletonArray(TKey key, IThreadSafeInvalidationTarget target)
        {
            var slot = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[1];
            var targetBag = InvalidationTriggerArray<TKey>.CreateSingletonBag(target);
            slot[0] = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>(key, targetBag);
            return slot;
        }

        /// <summary>
        /// Matches keys with Equals in a linear scan, so each key occupies at most one slot as long
        /// as all changes go through this method.
        /// </summary>
        public static KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] Add(KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] triggerArray, IThreadSafeInvalidationTarget target, TKey key)
        {
            if (triggerArray == null)
            {
                return InvalidationTriggerArray<TKey>.CreateSingletonArray(key, target);
            }

            int oldLength = triggerArray.Length;

            for (int i = 0; i < oldLength; i++)
            {
                var entry = triggerArray[i];
                // An existing key keeps its position and only its bag is replaced, so the array
                // length stays the same.
                if (entry.Key.Equals(key))
                {
                    var newSlot = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[oldLength];
                    for (int j = 0; j < i; j++)
                    {
                        newSlot[j] = triggerArray[j];
                    }

                    var updatedBag = InvalidationTriggerArray<TKey>.InsertTargetInBag(entry.Value, target);
                    newSlot[i] = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>(key, updatedBag);

                    // Performance opt: Use loop instead of Array.Copy() since that seems to be CPU-expensive
                    for (int j = i + 1; j < oldLength; j++)
                    {
                        newSlot[j] = triggerArray[j];
                    }

                    return newSlot;
                }
            }

            // Unknown key: all slots are copied and a new one is appended, e.g. [(A, …)] plus key
            // B gives [(A, …), (B, {t: 1})].
            var appendedLength = oldLength + 1;
            var appendedSlots = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[appendedLength];

            // Performance opt: Use loop instead of Array.Copy() since that seems to be CPU-expensive
            for (int j = 0; j < oldLength; j++)
            {
                appendedSlots[j] = triggerArray[j];
            }

            var appendedBag = InvalidationTriggerArray<TKey>.CreateSingletonBag(target);
            appendedSlots[oldLength] = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>(key, appendedBag);

            return appendedSlots;
        }

        /// <summary>
        /// Undoes one Add of target under key. A null array, a missing key, or a target absent from
        /// that key's bag each throw the exception built from the key, and the input array is left
        /// untouched.
        /// </summary>
        public static KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] Remove(KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] triggerArray, IThreadSafeInvalidationTarget target, TKey key, Func<TKey, InvalidOperationException> exceptionBuilder)
        {
            if (triggerArray == null)
            {
                throw exceptionBuilder(key);
            }

            int oldLength = triggerArray.Length;
            for (int i = 0; i < oldLength; i++)
            {
                KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>> entry = triggerArray[i];
                if (entry.Key.Equals(key))
                {
                    var updatedBag = entry.Value;
                    if (!updatedBag.TryGetValue(target, out int refCount))
                    {
                        throw exceptionBuilder(key);
                    }

                    var bagSize = updatedBag.Count;

                    // Only the final reference of the only target empties the bag, so only then is
                    // the whole slot dropped rather than kept with an empty bag.
                    if (refCount == 1 && bagSize == 1)
                    {
                        if (oldLength == 1)
                        {
                            // Removing the sole remaining slot yields null, the same empty state
                            // that Add starts from.
                            return null;
                        }

                        var newLength = oldLength - 1;
                        var removedSlots = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[newLength];

                        // Performance opt: Use loop instead of Array.Copy() since that seems to be CPU-expensive
                        for (int ind = 0; ind < i; ind++)
                        {
                            removedSlots[ind] = triggerArray[ind];
                        }

                        // Slots after i shift left by one: removing index 1 from [A, B, C] gives
                        // [A, C].
                        for (int ind = i; ind < newLength; ind++)
                        {
                            removedSlots[ind] = triggerArray[ind + 1];
                        }

                        return removedSlots;
                    }
                    else
                    {
                        // With more references left, the count drops by one, e.g. {t: 2, u: 1}
                        // becomes {t: 1, u: 1}; at the last reference of one of several targets,
                        // that target leaves the bag, e.g. {t: 1, u: 1} becomes {u: 1}.
                        ImmutableDictionary<IThreadSafeInvalidationTarget, int> updatedDictionary = refCount > 1 ? updatedBag.SetItem(target, refCount - 1) : updatedBag.Remove(target);
                        var updatedSlot = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[oldLength];
                        for (int j = 0; j < i; j++)
                        {
                            updatedSlot[j] = triggerArray[j];
                        }

                        updatedSlot[i] = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>(key, updatedDictionary);

                        // Performance opt: Use loop instead of Array.Copy() since that seems to be CPU-expensive
                        for (int j = i + 1; j < oldLength; j++)
                        {
                            updatedSlot[j] = triggerArray[j];
                        }

                        return updatedSlot;
                    }
                }
            }

            throw exceptionBuilder(key);
        }

        /// <summary>
        /// Totals every reference count across all slots, so a target registered twice counts
        /// twice: [(A, {t: 1}), (B, {t: 2, u: 1})] gives 1 + 2 + 1 = 4.
        /// </summary>
        public static int GetTriggerCount(KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] triggerArray)
        {
            if (triggerArray == null)
            {
                return 0;
            }

            var arrayLength = triggerArray.Length;

            var count = 0;
            for (var i = 0; i < arrayLength; i++)
            {
                var refCounts = triggerArray[i].Value;

                foreach (var refCount in refCounts.Values)
                {
                    count += refCount;
                }
            }

            return count;
        }

        /// <summary>
        /// Builds a new array with the same keys, counts and order, with each target replaced by
        /// the shared component the factory returns for it; a null array stays null.
        /// </summary>
        public static KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] CloneForSharing(KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] triggerArray, SharedComponentFactory sharedComponentFactory)
        {
            if (triggerArray == null)
            {
                return null;
            }

            int arrayLength = triggerArray.Length;
            var clone = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[arrayLength];

            for (int entryIndex = 0; entryIndex < arrayLength; entryIndex++)
            {
                KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>> entry = triggerArray[entryIndex];

                TKey entryKey = entry.Key;
                ImmutableDictionary<IThreadSafeInvalidationTarget, int> entryValue = entry.Value;
                ImmutableDictionary<IThreadSafeInvalidationTarget, int>.Builder clonedTargetTriggerCount = ImmutableDictionary.CreateBuilder<IThreadSafeInvalidationTarget, int>();

                foreach (KeyValuePair<IThreadSafeInvalidationTarget, int> targetTriggerCount in entryValue)
                {
                    IThreadSafeInvalidationTarget key = targetTriggerCount.Key;
                    var value = targetTriggerCount.Value;

                    // The counterpart comes back directly rather than through a callback. If two
                    // targets map to the same counterpart, Builder.Add throws on the duplicate
                    // key.
                    var cloneKey = sharedComponentFactory.LookupSharedComponentDuringPostProcess(key);
                    clonedTargetTriggerCount.Add(cloneKey, value);
                }

                clone[entryIndex] = new KeyValuePair<TKey, ImmutableDictionary<IThreadSafeInvalidationTarget, int>>(entryKey, clonedTargetTriggerCount.ToImmutable());
            }

            return clone;
        }
    }
}
