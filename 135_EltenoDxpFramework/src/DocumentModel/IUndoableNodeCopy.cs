/*
 * Holds a copied document node subtree that can be read and replaced.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableNodeCopy
    {
        DocumentNode SubTree { get; set; }
    }
}
