/*
 * A cross-reference that adds or removes its backwards pointer and reacts when a referenced
 * document node detaches.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    internal interface IUndoableNodeBaseCrossReference
    {
        void ReactToDetachOfReferencedNode(DocumentNode documentNode);

        void AddBackwardsPointer();

        void RemoveBackwardsPointer();

    }
}
