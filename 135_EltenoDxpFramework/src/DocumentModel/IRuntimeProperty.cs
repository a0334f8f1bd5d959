using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A runtime property is a not-persisted property whose multiplexor can be shared or created.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IRuntimeProperty : INotPersistedProperty
    {
        /// <summary>
        /// A sharing function, but can only be used when this object is a snapshot.
        /// </summary>
        void ShareMultiplexorFrom(IRuntimeProperty runtimeProperty);

        /// <summary>
        /// Two first generations are taken, one counting streaming and one ignoring it.
        /// </summary>
        void CreateMultiplexorForInvalidRuntimeProperty(int firstGeneration, int firstGenerationIgnoringStreaming, Commands.ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext);

        /// <summary>
        /// The last generation is sent to the whole subtree.
        /// </summary>
        void PropagateDeterminedLastGenerationInSubTreeToBePublished(int lastGeneration);
    }
}
