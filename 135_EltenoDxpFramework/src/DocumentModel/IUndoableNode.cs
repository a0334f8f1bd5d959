using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// An undoable node handles validity spans and the attach, detach and ownership of its items.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IUndoableNode : IUndoableNodeBase
    {
        /// <summary>
        /// This limits the generation that runtime properties use.
        /// </summary>
        void LimitGenerationUsedByRuntimeProperty();

        /// <summary>
        /// Closing the current span and dropping snapshots are done in one call.
        /// </summary>
        void CloseCurrentValiditySpanAndDropSnapshots();

        void CreateValiditySpan();

        /// <summary>
        /// Items are typed as object, so any item type is accepted.
        /// </summary>
        void AttachItemToUndoableNode(object item);

        void DetachItemFromUndoableNode(object item);

        /// <summary>
        /// This method makes this undoableNode the owner of the item
        /// and also sets up the internal eventhandlers for the item.
        /// </summary>
        void AddUndoableNodeAsOwnerToItem(object item);

        /// <summary>
        /// This method removes this undoableNode the owner of the item
        /// and also removes the associated internal event handlers.
        /// </summary>
        void RemoveUndoableNodeAsOwnerToItem(object item);
    }
}
