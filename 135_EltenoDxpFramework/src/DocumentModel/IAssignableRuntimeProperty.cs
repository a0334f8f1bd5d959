using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// This runtime property also counts as not persisted, through INotPersistedProperty.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IAssignableRuntimeProperty : INotPersistedProperty
    {
        /// <summary>
        /// Makes sure that the property value from a snapshotted runtime property is put into the value manager of
        /// the snapshot property (which may have different ValidityInfo etc.)
        /// </summary>
        void TransferStateToSnapshot(IAssignableRuntimeProperty assignableRuntimeProperty);
    }
}
