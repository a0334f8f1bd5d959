using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Framework.DocumentModel.Triggers;


namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    /// <summary>
    /// class that implements capabilities of a runtime property value that is evaluating;
    /// the capabilities used to evaluate a runtime property which means that other runtime properties
    /// can declare dependencies on it
    /// </summary>
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class EvaluatingRuntimeProperty : ILimitationTarget {

        /// <summary>
        /// the runtime property represented by this wrapper
        /// </summary>
        private readonly INonSharedRuntimePropertyValue runtimePropertyValue;

        /// <summary>
        /// nested configure for runtime attach value managers;
        /// </summary>
        /// <remarks>
        /// the first element in this list corresponds to this wrapper;
        /// 
        /// from all elements, except the first one, triggers are extracted and set up on the new trigger 
        /// that is generated according to dependency declarer
        /// </remarks>
        private List<IConfigureForRuntimeAttachValueManager> nestedConfiguringRuntimeProperties;


        /// <summary>
        /// initializes the instance
        /// </summary>
        /// <param name="runtimePropertyValue">evaluating runtime property</param>
        public EvaluatingRuntimeProperty(INonSharedRuntimePropertyValue runtimePropertyValue) {
            this.runtimePropertyValue = runtimePropertyValue;
            this.nestedConfiguringRuntimeProperties = new List<IConfigureForRuntimeAttachValueManager>();
        }

        /// <summary>
        /// set up specified trigger on all simple runtime properties that are nested in this evaluating runtime property
        /// </summary>
        /// <param name="trigger">trigger to be set up</param>
        public void SetUpTriggersOnNestedRuntimeProperties(Trigger trigger) {
            // Every manager currently on the stack receives the trigger, because each outer value
            // contains the inner one being evaluated.
            foreach (IConfigureForRuntimeAttachValueManager configureForRuntimeAttachValueManager in nestedConfiguringRuntimeProperties) {
                configureForRuntimeAttachValueManager.SetUpTrigger(trigger);
            }
        }

        /// <summary>
        /// a configure for runtime attach value manager gets a value and associates the evaluating runtime property with it such that the latter
        /// can lift configure for runtime attach value managers in the evaluation into the value of the configure for runtime attach value manager
        /// </summary>
        /// <param name="configureForRuntimeAttachValueManager">configure for runtime attach value manager</param>
        /// <param name="executor">function returning the new value of the configure for runtime attach value manager</param>
        public void EvaluateRuntimePropertyDuringConfigureForRuntimeAttach(IConfigureForRuntimeAttachValueManager configureForRuntimeAttachValueManager, Executor executor) {
            // Works as a stack: the manager is pushed for the duration of executor and popped in
            // finally, even when executor throws. This keeps nesting correct through exceptions.
            nestedConfiguringRuntimeProperties.Add(configureForRuntimeAttachValueManager);

            try {
                executor();
            }
            finally {
                nestedConfiguringRuntimeProperties.RemoveAt(nestedConfiguringRuntimeProperties.Count - 1);
            }
        }

        /// <summary>
        /// a limitation source evaluated within the scope of this evaluating runtime property
        /// 
        /// if the limited validity span has not been released in the previous transaction, it
        /// can be referenced by the evaluating runtime property; this is in fact the only place 
        /// in the code where this is true
        /// 
        /// if the limited validity span has been released in the previous generation, the state 
        /// of this property value is in a separate step created
        /// as a consequence of releasing the limited resources, in which case the limited validity span
        /// must not be referenced on behalf of the evaluating runtime property
        /// </summary>
        public void LimitValiditySpanDueToEvaluation(ILimitationSource limitationSource, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, Int32 firstGeneration, Int32 lastGeneration, Int32 firstGenerationIgnoringStreaming, Boolean isLastGenerationLimitedByStreaming, Boolean isValidInLiveIgnoringStreaming, Boolean isOwningThread) {

            // Pure delegation: the wrapped property value decides how the span is limited.
            runtimePropertyValue.LimitValiditySpanDueToEvaluation(limitationSource, threadSafeTransientTransactionContext, firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, isOwningThread);
        }

        public void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(Int32 firstGeneration, Int32 lastGeneration, Int32 firstGenerationIgnoringStreaming, Boolean isLastGenerationLimitedByStreaming, Boolean isValidInLiveIgnoringStreaming, Boolean isOwningThread) {
            runtimePropertyValue.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, isOwningThread);
        }

        public void PropagateValiditySpanClosedDueToModificationInLive(Int32 currentGeneration, Boolean isStreaming) {
            runtimePropertyValue.PropagateValiditySpanDueToModificationInLive(currentGeneration, isStreaming);
        }
    }
}
