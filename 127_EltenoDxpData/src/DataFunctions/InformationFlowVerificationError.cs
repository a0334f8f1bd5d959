using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Wraps the different types of errors that may be returned by the information checker during a consistency check.
    /// </summary>
    sealed internal class InformationFlowVerificationError
    {
        /// <summary>
        /// Exactly one of the three fields is set by the factory methods below; the other two stay
        /// null, and the getters use null to tell the kinds apart.
        /// </summary>
        readonly IList<PreprocessorException> preprocessorExceptions;
        readonly ConsistencyError consistencyError;
        readonly HashSet<string> unsupportedColumnOriginErrors;

        /// <summary>
        /// Creates an information flow verification error of an unknown type. Use the static methods <code>create</code> <code>*</code> to create instances with a specific type.
        /// </summary>
        /// <param name="consistencyError"><code>null</code> if there are no inconsistencies.</param>
        private InformationFlowVerificationError(IList<PreprocessorException> preprocessorExceptions, ConsistencyError consistencyError, HashSet<string> unsupportedColumnOriginErrors)
        {
            // No copy is made, so later changes to the passed collections show through this
            // instance.
            this.preprocessorExceptions = preprocessorExceptions;
            this.consistencyError = consistencyError;
            this.unsupportedColumnOriginErrors = unsupportedColumnOriginErrors;
        }

        /// <summary>
        /// Check for and get the preproccessor exceptions.
        /// </summary>
        /// <param name="preprocessorExceptions">The preprocession exceptions, or <code>null</code> if this is not a preprocessor error.</param>
        /// <returns><code>true</code> if these are the preprocessor exceptions. <code>false</code> if out preprocessorExceptions <code>== null</code>.</returns>
        public bool TryGetPreproccessorExceptions(out IList<PreprocessorException> preprocessorExceptions)
        {
            preprocessorExceptions = this.preprocessorExceptions;
            return preprocessorExceptions != null;
        }

        /// <summary>
        /// Check for and get the consistencyError.
        /// </summary>
        /// <param name="consistencyError">The consistencyError, or <code>null</code> if this is not a consistency error.</param>
        /// <returns><code>true</code> if this is a real <code>ConsistencyError</code>. <code>false</code> if out consistencyError <code>== null</code>.</returns>
        public bool TryGetConsistencyError(out ConsistencyError consistencyError)
        {
            consistencyError = this.consistencyError;
            return consistencyError != null;
        }

        /// <summary>
        /// Check for and get the unsupported column origin errors.
        /// </summary>
        /// <param name="unsupportedColumnOriginErrors">The unsupported column origin errors, or <code>null</code> if this is not a unsupported column origin errorsr.</param>
        /// <returns><code>true</code> if these are the unsupported column origin errors. <code>false</code> if out unsupportedColumnOriginErrors <code>== null</code>.</returns>
        public bool TryGetUnsupportedColumnOriginErrors(out HashSet<string> unsupportedColumnOriginErrors)
        {
            unsupportedColumnOriginErrors = this.unsupportedColumnOriginErrors;
            return unsupportedColumnOriginErrors != null;
        }

        /// <summary>
        /// Creates an information flow verification error that stems from unsupported column origins.
        /// </summary>
        /// <param name="invalidReasons">Mapping of unsupported columns.</param>
        public static InformationFlowVerificationError CreateColumnOriginError(HashSet<string> invalidReasons)
        {
            return new InformationFlowVerificationError(null, null, invalidReasons);
        }

        /// <summary>
        /// Creates an information flow verification error that stems from preprocessor exceptions.
        /// </summary>
        public static InformationFlowVerificationError CreatePreprocessorError(IList<PreprocessorException> preprocessorExceptions)
        {
            return new InformationFlowVerificationError(preprocessorExceptions, null, null);
        }

        /// <summary>
        /// Creates an information flow verification error that stems from an inconsistent action.
        /// </summary>
        public static InformationFlowVerificationError CreateInconsistencyError(ConsistencyError consistencyError)
        {
            return new InformationFlowVerificationError(null, consistencyError, null);
        }

        /// <summary>
        /// Gets a message suitable for logging. A one-line summary of what is wrong with this action.
        /// </summary>
        public string GetLogMessage()
        {
            // Checked in the same order as the factories are listed; with all three null the
            // message falls back to "Unknown error".
            if (preprocessorExceptions != null)
            {
                // One line per exception, using the user message when there is one, under a single
                // heading line.
                return "An expression used in the action could not be preprocessed:" + System.Environment.NewLine
                    + string.Join(System.Environment.NewLine, preprocessorExceptions.Select(x => x.GetUserMessageOrMessage()).ToList());
            }
            else if (consistencyError != null)
            {
                return "The action is inconsistent:" + System.Environment.NewLine
                    + consistencyError.GetLogMessage();
            }
            else if (unsupportedColumnOriginErrors != null)
            {
                // Reasons come out in hash set order, which is not stable between runs.
                return "The action uses unsupported column origins:" + System.Environment.NewLine
                    + string.Join(System.Environment.NewLine, unsupportedColumnOriginErrors);
            }
            else
            {
                return "Unknown error";
            }
        }
    }
}
