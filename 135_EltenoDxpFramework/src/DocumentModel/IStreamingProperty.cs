using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Streaming properties copy their state to snapshots through a shared value manager.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IStreamingProperty : INotPersistedProperty
    {
        /// <summary>
        /// Makes sure that the property value from a snapshotted streaming property is put into the shared value manager of
        /// the snapshot property.
        /// </summary>
        void TransferStateToSnapshot(IStreamingProperty streamingProperty);
    }
}
