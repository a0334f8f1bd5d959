/*
 * Untyped trigger control for a mutable property: activate and unfold, fold and inactivate, and
 * check that its trigger manager is empty.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IMutableProperty
    {
        void ActivateAndUnfoldMutablePropertyTriggers();

        void FoldAndInactivateMutablePropertyTriggers();

        void ValidateThatTriggerManagerIsEmpty();
    }
}
