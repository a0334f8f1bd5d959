/*
 * Wraps an IndexSet in its read-only form so it can sit in immutable, persisted models, and
 * serializes only that set.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A wrapper around an IndexSet.
    /// Serializes as the wrapped value.
    /// </summary>
    [Framework.DocumentModel.Immutable]
    [Serializable]
    [Framework.Persistence.PersistenceVersion(11)]
    internal sealed class ImmutableIndexSet : ISerializable
    {
        private readonly IndexSet indexSet;

        public ImmutableIndexSet(IndexSet indexSet)
        {
            // Stores the AsReadOnly form of the given set rather than the set itself.
            this.indexSet = indexSet.AsReadOnly();
        }

        private ImmutableIndexSet(SerializationInfo info, StreamingContext context)
        {
            // The cast with as yields null when the stored value is not an IndexSet.
            indexSet = info.GetValue("IndexSet", typeof(IndexSet)) as IndexSet;
        }

        public IndexSet IndexSet
        {
            get { return indexSet; }
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IndexSet", indexSet);
        }
    }
}
