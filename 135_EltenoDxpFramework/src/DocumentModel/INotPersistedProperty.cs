using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{

    /// <summary>
    /// An interface that derived classes must use to be possible to share and to be multiplexed.
    /// All subclasses must implement SharedComponentFactory.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface INotPersistedProperty : IDocumentNodeChild, State.ISharedComponent
    {
        /// <summary>
        /// The first generation is the point from which the property becomes active.
        /// </summary>
        void Activate(int firstGeneration);

        /// <summary>
        /// This is a separate activation path used during configure for runtime attach.
        /// </summary>
        void ActivateForConfigureForRuntimeAttach();

        /// <summary>
        /// This releases the property's value manager.
        /// </summary>
        void ReleaseValueManager();

        PropertyName PropertyName { get; }

        /// <summary>
        /// The streaming flag tells a streaming invalidation apart from others.
        /// </summary>
        void OnAncestorDetachedOrInvalidated(bool isStreaming);

        /// <summary>
        /// This variant applies only during configure for runtime attach.
        /// </summary>
        void OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach();
    }
}
