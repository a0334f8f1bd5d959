/*
 * Something into which a saved validity span can be put back.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.Commands
{
    internal interface IValiditySpanRestoreTarget
    {
        void RestoreValiditySpan(ValiditySpan validitySpan);
    }
}
