using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// This view property has one Target and a read-only list of Targets.
    /// </summary>
    internal interface IUndoableCrossReferenceViewProperty
    {
        DocumentNode Target { get; set; }
        /// <summary>
        /// The list has no setter; only its contents can change.
        /// </summary>
        IList<DocumentNode> Targets { get; }

        /// <summary>
        /// A method of getting the SnapshotMultiplexor of this cross reference.
        /// </summary>
        ///
        ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>>
            GetSnapshotValueInfoMultiplexor();

        /// <summary>
        /// A method of setting the value of the SnapshotMultiplexor of this cross reference.
        /// </summary>
        ///
        void SetSnapshotValueInfoMultiplexor(
            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueInfoMultiplexor);
    }
}
