/*
 * A node that can have a validity span restored for one document view, chosen by its key.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal interface IViewProperty : INode
    {
        void RestoreValiditySpan(DocumentViewKey documentViewKey, ValiditySpan validitySpan);
    }
}
