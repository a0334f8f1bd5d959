using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a structured error reported by an external data source.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterExternalError : DataAdapterMethodError
    {
        /// <summary>
        /// Null or empty means the resource returned no text; no detail row is added for it then.
        /// </summary>
        private readonly string externalError;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterExternalError"/> class.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource</param>
        protected DataAdapterExternalError(string externalError)
        {
            this.externalError = externalError;
        }

        /// <summary>
        /// Adds details about the error to the specified list.
        /// </summary>
        /// <param name="errorDetails">The list of details</param>
        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // Empty and null are treated alike, so a blank external message never shows as an
            // empty labelled row.
            if (!string.IsNullOrEmpty(externalError))
            {
                errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterExternalError_ExternalErrorLabel,
                    externalError));
            }
        }

        /// <summary>
        /// Gets information about the context in which the error occurred.
        /// </summary>
        /// <param name="errorContext">For a custom error, this list can include custom information that can be displayed
        /// to users.</param>
        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // No additional information is available.
        }
    }
}
