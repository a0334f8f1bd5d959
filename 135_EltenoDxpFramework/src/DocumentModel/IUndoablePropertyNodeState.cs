/*
 * Per-node state of an undoable property: the value, its trigger manager, and a lookup of the
 * keyed collection listener for a given undoable property.
 */
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoablePropertyNodeState<T>
    {
        T Value { get; set; }

        IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty);

        MutablePropertyTriggerManager<T> MutablePropertyTriggerManager { get; set; }
    }
}
