using System;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    /// <summary>
    /// implements an assignable runtime property value which is owned by a thread-transaction only and to which a document node owning 
    /// this value can assign a new value
    /// </summary>
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal sealed class NonSharedAssignableRuntimePropertyValue<T> : AssignableRuntimePropertyValue<T> {

        /// <summary>
        /// last generation for which the encapsulated value is known to be valid;
        /// in each transaction, there is exactly one validity span that is not closed;
        /// no hole can separate components assigned in the same transaction by different users
        /// </summary>
        /// <remarks>in live, there is exacly one component that does not have its limit set</remarks>
        private Int32 lastGeneration;


        /// <summary>
        /// indicates how the validity span projects onto the generation axis:
        /// in the case it does not extend all the way to infinity, it can either be due to a streaming transaction or
        /// another user having modified this value in a later overlapping session
        /// </summary>
        private Boolean isLastGenerationLimitedByStreaming;


        /// <summary>
        /// represents modifications to the assignable runtime property value
        /// </summary>
        /// <remarks>
        /// the modifications can be revert
        /// 
        /// this field is heap-nullable and is null until the first userModification has been created
        /// </remarks>
        private AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager;


        /// <summary>
        /// initializes the instance
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="firstGeneration">first generation</param>
        public NonSharedAssignableRuntimePropertyValue(T value, Int32 firstGeneration, Int32 firstGenerationIgnoringStreaming) : base(value, firstGeneration, firstGenerationIgnoringStreaming) {
            // A new value stays valid up to Int32.MaxValue, an open span, until CloseValiditySpan
            // sets its end.
            lastGeneration = Int32.MaxValue;
            isLastGenerationLimitedByStreaming = false;
            assignableRuntimePropertyUserModificationManager = null;
        }

        public NonSharedAssignableRuntimePropertyValue(SharedAssignableRuntimePropertyValue<T> sharedAssignableRuntimePropertyValue) : base(sharedAssignableRuntimePropertyValue) {
            // A value unshared from a shared copy reopens its span; the streaming flag and
            // modification manager keep their defaults, false and null.
            lastGeneration = Int32.MaxValue;
        }

        protected override void GetInvalidationState(out Int32 lastGeneration, out Boolean isLastGenerationLimitedByStreaming, out Int32 mostRecentGenerationAffectedByUser) {
            lastGeneration = this.lastGeneration;

            isLastGenerationLimitedByStreaming = this.isLastGenerationLimitedByStreaming;

            if (assignableRuntimePropertyUserModificationManager != null) {
                mostRecentGenerationAffectedByUser = assignableRuntimePropertyUserModificationManager.MostRecentGenerationAffectedByUser;
            }
            else {
                // With no user modifications, generation 0 is used, so the value counts as valid
                // in live apart from streaming.
                mostRecentGenerationAffectedByUser = 0;
            }
        }

        /// <summary>
        /// implements Dispose, as declared by IDisposableRuntimeProperty
        /// </summary>
        public override void Dispose() {
            // dispose value
            if (RawValue is IDisposableRuntimePropertyValue) {
                ((IDisposableRuntimePropertyValue)RawValue).Dispose();
            }
        }

        /// <summary>
        /// Closing sets the last valid generation to previousGeneration and records whether a
        /// streaming transaction caused the limit.
        /// </summary>
        protected override void CloseValiditySpan(Int32 previousGeneration, bool isStreamingTransaction, AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager) {
            lastGeneration = previousGeneration;

            isLastGenerationLimitedByStreaming = isStreamingTransaction;
            this.assignableRuntimePropertyUserModificationManager = assignableRuntimePropertyUserModificationManager;
        }

        public override ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory) {
            return new SharedAssignableRuntimePropertyValue<T>(this);
        }

        public override ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory) {
            // This value is already unshared; only ToShared converts it.
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }
    }
}
