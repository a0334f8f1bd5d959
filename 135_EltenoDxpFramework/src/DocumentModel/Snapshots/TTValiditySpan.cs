/*
 * validity span bound to a thread-safe transient transaction context that also records the first
 * generation of the hole it belongs to; overriding the context and parent-hole members lets
 * base-class code tell such a span apart from a plain live span.
 */
using System;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;


namespace Elteno.Dxp.Framework.DocumentModel.Snapshots {
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class TTValiditySpan : ValiditySpan {

        private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;

        private readonly Int32 firstGenerationOfParentHole;


        /// <summary>
        /// the base is given only the current generation number, leaving its last generation to the
        /// base class
        /// </summary>
        public TTValiditySpan(Int32 firstGenerationOfParentHole, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, Int32 currentGenerationNumber) : base(currentGenerationNumber) {
            this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
            this.firstGenerationOfParentHole = firstGenerationOfParentHole;
        }

        /// <summary>
        /// takes explicit first and last generations, as needed when copying an existing span
        /// </summary>
        public TTValiditySpan(Int32 firstGenerationOfParentHole, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, Int32 firstGeneration, Int32 lastGeneration) : base(firstGeneration, lastGeneration) {
            this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
            this.firstGenerationOfParentHole = firstGenerationOfParentHole;
        }

        internal override ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext {
            get { return threadSafeTransientTransactionContext; }
        }

        protected override Int32 FirstGenerationOfParentHoleCore {
            get { return firstGenerationOfParentHole; }
        }

        /// <summary>
        /// copies the context reference, parent hole and both generation bounds, so the clone is an
        /// independent object over the same range
        /// </summary>
        public override ValiditySpan Clone() {
            return new TTValiditySpan(firstGenerationOfParentHole, threadSafeTransientTransactionContext, FirstGeneration, LastGeneration);
        }
    }
}
