/*
 * holds one immutable value together with the first generation of its validity span, and reports
 * that span to the current thread transaction whenever the value is read while a runtime property
 * is being evaluated; derived classes supply the last generation, the streaming flag and the user
 * modification state through GetInvalidationState and CloseValiditySpan. GetStreamingPropertyValue
 * first walks the chain of transient transaction contexts, innermost to outermost, looking for a
 * hole registered for this instance; when a hole that has already started is found it returns the
 * caller's initial value, otherwise it falls back to Value. CloseValiditySpanAndAssignOwner closes
 * the span in the derived class before registering this value with the snapshot document manager.
 */
using System;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;


namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    /// <summary>
    /// common base-class for SharedAssignableRuntimePropertyValue and NonSharedAssignableRuntimePropertyValue
    /// 
    /// since this is a generic class, specialization for different types of the generic parameter T
    /// must not require members, otherwise several implementations of the class will be instantiated
    /// </summary>
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal abstract class AssignableRuntimePropertyValue<T> : IAssignableRuntimePropertyValue, ILimitationSource {
        /// <summary>
        /// lower bound of the validity span; Value reports it to the evaluating property and
        /// AssignOwner receives it as the start of the owned range
        /// </summary>
        private readonly Int32 firstGeneration;

        /// <summary>
        /// lower bound of the span when streaming transactions are not counted; reported alongside
        /// firstGeneration when limiting generations
        /// </summary>
        private readonly Int32 firstGenerationIgnoringStreaming;

        /// <summary>
        /// readonly, so a new assignment means a new instance rather than a change to this one
        /// </summary>
        private readonly T value;


        protected AssignableRuntimePropertyValue(T value, int firstGeneration, int firstGenerationIgnoringStreaming) {
            this.value = value;
            this.firstGeneration = firstGeneration;
            this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
        }

        /// <summary>
        /// copies only the state held here; the derived constructor must set its own fields, such
        /// as the last generation
        /// </summary>
        protected AssignableRuntimePropertyValue(AssignableRuntimePropertyValue<T> assignableRuntimePropertyValue) {
            this.value = assignableRuntimePropertyValue.value;
            this.firstGeneration = assignableRuntimePropertyValue.firstGeneration;
            this.firstGenerationIgnoringStreaming = assignableRuntimePropertyValue.firstGenerationIgnoringStreaming;
        }

        /// <summary>
        /// gets the invalidation state of the encapsulated value
        /// </summary>
        /// <param name="lastGeneration">outputs</param>
        /// <param name="isLastGenerationLimitedByStreaming">outputs</param>
        /// <param name="mostRecentGenerationAffectedByUser">outputs</param>
        protected abstract void GetInvalidationState(out Int32 lastGeneration, out Boolean isLastGenerationLimitedByStreaming, out Int32 mostRecentGenerationAffectedByUser);

        /// <summary>
        /// implements Dispose, as declared by IDisposableRuntimeProperty
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// the non-shared subclass throws here because it cannot be unshared
        /// </summary>
        public abstract ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory);

        /// <summary>
        /// the non-shared subclass returns a new shared wrapper built from this instance
        /// </summary>
        public abstract ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory);

        /// <summary>
        /// called only through CloseValiditySpanAndAssignOwner, which also registers the owner
        /// afterwards
        /// </summary>
        protected abstract void CloseValiditySpan(Int32 previousGeneration, Boolean isStreamingTransaction, AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager);

        public Int32 FirstGenerationIgnoringStreaming {
            get { return firstGenerationIgnoringStreaming; }
        }

        /// <summary>
        /// returns the value without limiting the generations of any evaluating property, unlike
        /// Value
        /// </summary>
        public T RawValue {
            get { return value; }
        }

        /// <summary>
        /// returns initialValue when an active hole for this instance exists in any enclosing
        /// transient context, otherwise the regular value
        /// </summary>
        public T GetStreamingPropertyValue(T initialValue) {
            ThreadTransactionInfo threadTransactionInfo = ThreadTransactionInfo.CurrentInfo;

            ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext = threadTransactionInfo.ThreadSafeTransientTransactionContext;

            while (threadSafeTransientTransactionContext != null) {
                Int32 firstGenerationOfHole;

                // the hole mapping is keyed by this instance, so each assignable value has at most
                // one hole per context
                if (threadSafeTransientTransactionContext.StreamingPropertyTransientTransactionHoleMapping.TryGetValue(this, out firstGenerationOfHole)) {
                    Int32 generation = threadTransactionInfo.Generation;

                    // a hole counts only once it has started; for example a hole starting at 5
                    // applies in generation 7, but a hole starting at 9 does not, and the search
                    // moves on to the outer context
                    if (firstGenerationOfHole <= generation) {
                        ThreadTransactionInfo currentThreadTransactionInfo = ThreadTransactionInfo.CurrentThreadTransactionInfo;

                        if ((currentThreadTransactionInfo != null) && currentThreadTransactionInfo.IsEvaluatingRuntimeProperty) {
                            Int32 lastGenerationOfHole = threadSafeTransientTransactionContext.LastGeneration;

                            // a last generation of Int32.MaxValue means the context's span is
                            // still open, so the hole is still valid in live
                            Boolean isValidInLiveIgnoringStreaming = lastGenerationOfHole == Int32.MaxValue;

                            Boolean isLastGenerationOfHoleLimitedByStreaming = false;
                            //  it is known that this property value has had its last generation claimed in live, 
                            //  and that no assignment/value request has occurred after that;
                            //  the last generation of the validity span of the hole in the context is known at this point
                            //  to be equal to the last generation of this property value

                            currentThreadTransactionInfo.LimitGenerationsUsedByRuntimeProperty(new StreamingPropertyTransientTransactionValueValiditySpan(firstGenerationOfHole), threadSafeTransientTransactionContext, firstGenerationOfHole, lastGenerationOfHole, firstGenerationOfHole, isLastGenerationOfHoleLimitedByStreaming, isValidInLiveIgnoringStreaming);
                        }

                        // initialValue is returned whether or not a runtime property is being
                        // evaluated; only the limitation step depends on that
                        return initialValue;
                    }
                }

                //  CAVEAT: threadSafeTransientTransactionContext is not volatile

                threadSafeTransientTransactionContext = threadSafeTransientTransactionContext.OuterThreadSafeTransientTransactionContext;
            }

            // no context held an applicable hole, so the regular value and its span are used
            return Value;
        }

        public T Value {
            get {
                ThreadTransactionInfo currentThreadTransactionInfo = ThreadTransactionInfo.CurrentThreadTransactionInfo;

                if ((currentThreadTransactionInfo != null) && currentThreadTransactionInfo.IsEvaluatingRuntimeProperty) {
                    Int32 runtimePropertyValueLastGeneration;
                    Boolean runtimePropertyValueIsLastGenerationLimitedByStreaming;
                    Int32 mostRecentGenerationAffectedByUser;

                    // the derived class reports its last generation, whether that limit came from
                    // streaming, and the latest generation touched by a user
                    GetInvalidationState(out runtimePropertyValueLastGeneration, out runtimePropertyValueIsLastGenerationLimitedByStreaming, out mostRecentGenerationAffectedByUser);

                    // valid in live when no user change came after the span's end; for example
                    // last generation Int32.MaxValue with no user modification (0) gives true,
                    // while last generation 10 with a user change at 12 gives false
                    Boolean isValidInLiveIgnoringStreaming = mostRecentGenerationAffectedByUser <= runtimePropertyValueLastGeneration;

                    // passes this instance as the limitation source with no transient context,
                    // since this is a live read and not a hole
                    currentThreadTransactionInfo.LimitGenerationsUsedByRuntimeProperty(this, null, firstGeneration, runtimePropertyValueLastGeneration, firstGenerationIgnoringStreaming, runtimePropertyValueIsLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming);
                }

                return value;
            }
        }

        /// <summary>
        /// same lookup as GetStreamingPropertyValue, exposed so a limitation target can find this
        /// value's hole in a given context
        /// </summary>
        public bool TryGetFirstGenerationOfNestedValiditySpanHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out Int32 holeFirstGeneration) {
            return threadSafeTransientTransactionContext.StreamingPropertyTransientTransactionHoleMapping.TryGetValue(this, out holeFirstGeneration);
        }

        /// <summary>
        /// implements FirstGenerationOfParentHole, as declared by ILimitationSource
        /// </summary>
        public Int32 FirstGenerationOfParentHole {
            // -1 marks the absence of a parent hole; the nested span class returns a real
            // generation instead
            get { return -1; }
        }

        /// <summary>
        /// the span must be closed before AssignOwner so the owner is registered for the range
        /// firstGeneration to previousGeneration
        /// </summary>
        public void CloseValiditySpanAndAssignOwner(Int32 previousGeneration, Boolean isStreamingTransaction, AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager) {
            CloseValiditySpan(previousGeneration, isStreamingTransaction, assignableRuntimePropertyUserModificationManager);

            SessionOverrides.CurrentOverrides.CommandHistory.SnapshotDocumentManager.AssignOwner(this, firstGeneration, previousGeneration);
        }

        public void RemoveSessionOverrides() {
        }


        /// <summary>
        /// limitation source standing for a hole's span; it never has a nested hole of its own and
        /// reports the first generation of the hole it belongs to
        /// </summary>
        internal class StreamingPropertyTransientTransactionValueValiditySpan : ILimitationSource {
            private readonly Int32 firstGenerationOfParentHole;


            public StreamingPropertyTransientTransactionValueValiditySpan(Int32 firstGenerationOfParentHole) {
                this.firstGenerationOfParentHole = firstGenerationOfParentHole;
            }

            public bool TryGetFirstGenerationOfNestedValiditySpanHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out int holeFirstGeneration) {
                holeFirstGeneration = 0;

                // holeFirstGeneration is set only to satisfy the out parameter and carries no
                // meaning
                return false;
            }

            public Int32 FirstGenerationOfParentHole {
                get { return firstGenerationOfParentHole; }
            }
        }
    }
}
