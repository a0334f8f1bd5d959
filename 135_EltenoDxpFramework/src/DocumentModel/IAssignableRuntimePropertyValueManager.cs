/*
 * Holds the value of an assignable runtime property as a shared component, can read a streaming
 * value from an initial one, produce a snapshot value manager, and react when an ancestor is
 * detached or invalidated.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IAssignableRuntimePropertyValueManager<T> : State.ISharedComponent
    {
        T Value { get; set; }

        T GetStreamingPropertyValue(T initialValue);

        SnapshotAssignableRuntimePropertyValueManager<T> GetSnapshotValueManager();

        void OnAncestorDetachedOrInvalidated();
    }
}
