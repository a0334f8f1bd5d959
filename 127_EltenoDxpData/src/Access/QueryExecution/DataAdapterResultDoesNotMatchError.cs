using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
    /// <summary>
    /// Represents an error that occurs when the adapter failed to execute the query.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DataAdapterResultDoesNotMatchError : DataAdapterError
    {
        /// <summary>
        /// Kept as given, possibly null; it is only shown when it has text.
        /// </summary>
        private readonly string detailedMessage;

        /// <summary>
        /// The error details about a data adapter error that is independent of any server framework code (like exceptions).
        /// For example: "Table A.B.Y does not exist" or "Number of columns did not match 12 vs. 18".
        /// </summary>
        /// <param name="detailedMessage">Detailed message about why the error occurred.</param>
        public DataAdapterResultDoesNotMatchError(string detailedMessage)
        {
            // No validation here; null or empty is accepted and handled when details are built.
            this.detailedMessage = detailedMessage;
        }

        /// <summary>
        /// Gets short description of the error.
        /// </summary>
        /// <returns>A localized short description of the error.</returns>
        protected override string GetShortDisplayMessageCore()
        {
            // The short message is the same localized text for every instance; the specific cause
            // goes only into the error details.
            return Resources.DataAdapterResultDoesNotMatchError;
        }

        /// <summary>
        /// Gets error details of the error.
        /// </summary>
        /// <param name="errorDetails">Details of the error.</param>
        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // A null or empty message adds no detail row at all, so the details list can stay
            // empty rather than show a blank label.
            if (!String.IsNullOrEmpty(this.detailedMessage))
            {
                errorDetails.Add(new LocalizedKeyValuePair(
                    Resources.DataAdapterResultDoesNotMatchError_DetailsLabel,
                    this.detailedMessage));
            }
        }

        /// <summary>
        /// Adds the error context to the error.
        /// </summary>
        /// <param name="errorContext">Context of the error.</param>
        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
