/*
 * Represents the outcome of a consistency check: a null error object means consistent, and a
 * non-null one holds the collected errors. Instances come only from the static factories.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class ConsistencyVerificationResult
    {
        private readonly ConsistencyVerificationError error;

        private ConsistencyVerificationResult(ConsistencyVerificationError error)
        {
            this.error = error;
        }

        public bool IsConsistent()
        {
            return IsConsistent(out var _);
        }

        public bool IsConsistent(out ConsistencyVerificationError error)
        {
            error = this.error;
            return this.error == null;
        }

        public static ConsistencyVerificationResult CreateConsistent()
        {
            return new ConsistencyVerificationResult(null);
        }

        /// <summary>
        /// An empty sequence still gives an inconsistent result here;
        /// ConsistencyVerificationContext calls this only when it has errors.
        /// </summary>
        public static ConsistencyVerificationResult CreateInconsistent(IEnumerable<ConsistencyError> errors)
        {
            return new ConsistencyVerificationResult(new ConsistencyVerificationError(new ImmutableList<ConsistencyError>(errors)));
        }

        public static ConsistencyVerificationResult CreateInconsistentTODO()
        {
            var context = new ConsistencyVerificationContext(null, null);
            context.AddErrorTODO();
            return context.GetVerificationResult();
        }
    }
}
