/*
 * Declares a dictionary interface that adds two keyed operations, a merge and a remove, to
 * IDictionary.
 */
using System.Collections.Generic;

namespace DraraNor.LiveView.API
{
    internal interface IThreadSafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        void MergeSafe(TKey key, TValue newValue);
        void RemoveSafe(TKey key);
    }
}
