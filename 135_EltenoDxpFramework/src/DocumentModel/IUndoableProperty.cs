/*
 * Undoable typed mutable property that exposes its validity span and can create one in the subtree
 * for a nullable property.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableProperty<T> : IMutableProperty<T>
    {
        void CreateValiditySpanInSubTreeForNullableProperty(ValiditySpan validitySpan);

        ValiditySpan ValiditySpan { get; }
    }
}
