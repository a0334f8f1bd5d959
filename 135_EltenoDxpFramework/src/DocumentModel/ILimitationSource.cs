/*
 * Reports generation numbers of validity span holes; the nested hole lookup follows the
 * bool-plus-out Try pattern.
 */
using Elteno.Dxp.Framework.Commands;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal interface ILimitationSource
    {
        bool TryGetFirstGenerationOfNestedValiditySpanHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out int holeFirstGeneration);

        int FirstGenerationOfParentHole { get; }
    }
}
