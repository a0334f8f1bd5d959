using System;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A wrapper (syntax quirk for a) <see cref="SnapshotAssignableRuntimePropertyValueManager{T}"/> that holds shared state, useful when the shared state should not be published.
    /// </summary>
    /// <typeparam name="T">The type of the managed value.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class SharedSnapshotAssignableRuntimePropertyValueManager<T> : SnapshotAssignableRuntimePropertyValueManager<T>
    {
        /// <summary>
        /// Creates a new shared value manager.
        /// </summary>
        /// <param name="other">Won't be modified.</param>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        public SharedSnapshotAssignableRuntimePropertyValueManager(SnapshotAssignableRuntimePropertyValueManager<T> other, SharedComponentFactory sharedComponentFactory) : base(other, sharedComponentFactory) { }

        /// <summary>
        /// Creates a copy of this shared snapshot value manager.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        /// <returns>A copy of this shared snapshot value manager.</returns>
        public override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Unsharing gives a plain snapshot manager copied from this one.
            return new SnapshotAssignableRuntimePropertyValueManager<T>(this, sharedComponentFactory);
        }

        /// <summary>
        /// Throws an invalid operation exception.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        /// <returns>Never returns.</returns>
        public override ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Sharing twice is refused so that a shared wrapper is never nested inside another
            // shared wrapper.
            throw new InvalidOperationException("Attempt to share a snapshot value manager that is already shared.");
        }
    }
}
