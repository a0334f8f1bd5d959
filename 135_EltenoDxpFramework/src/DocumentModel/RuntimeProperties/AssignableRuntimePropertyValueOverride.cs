/*
 * immutable record of how an assignable value's validity span ended, meaning its last generation,
 * whether streaming set that limit, and the user modification manager in effect at that time;
 * these are the same three items the non-shared value stores when its span is closed.
 */
using System;

using Elteno.Dxp.Framework.DocumentModel.State;


namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class AssignableRuntimePropertyValueOverride {
        /// <summary>
        /// may be null when no user modification has been recorded yet
        /// </summary>
        private readonly AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager;

        private readonly Boolean isLastGenerationLimitedByStreaming;

        /// <summary>
        /// last generation for which the overridden value stayed valid
        /// </summary>
        private readonly Int32 lastGeneration;

          
        public AssignableRuntimePropertyValueOverride(Int32 lastGeneration, Boolean isLastGenerationLimitedByStreaming, AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager) {
            this.lastGeneration = lastGeneration;
            this.isLastGenerationLimitedByStreaming = isLastGenerationLimitedByStreaming;
            this.assignableRuntimePropertyUserModificationManager = assignableRuntimePropertyUserModificationManager;
        }

        public AssignableRuntimePropertyUserModificationManager AssignableRuntimePropertyUserModificationManager {
            get { return assignableRuntimePropertyUserModificationManager; }
        }

        public Boolean IsLastGenerationLimitedByStreaming {
            get { return isLastGenerationLimitedByStreaming; }
        }

        public Int32 LastGeneration {
            get { return lastGeneration; }
        }
    }
}
