using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a structured error reported by an external data source.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterExternalQueryError : DataAdapterExternalError
    {
        /// <summary>
        /// Stored as given; null is not replaced, so the submitted-query row can carry a null
        /// value.
        /// </summary>
        private readonly string externalQueryString;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterExternalQueryError"/> class.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource.</param>
        /// <param name="externalQueryString">The untranslated string containing the submitted query causing the error</param>
        protected DataAdapterExternalQueryError(string externalError, string externalQueryString)
            : base(externalError)
        {
            this.externalQueryString = externalQueryString;
        }

        /// <summary>
        /// Gets information about the context in which the error occurred.
        /// </summary>
        /// <param name="errorContext">For a custom error, this list can include custom information that can be displayed
        /// to users.</param>
        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // Base contributes nothing today, but calling it first keeps any context added later
            // above the query row.
            base.AddErrorContextCore(errorContext);
            // Unlike the external error detail, this row is added even when the query string is
            // null or empty.
            errorContext.Add(new LocalizedKeyValuePair(Resources.DataAdapterExternalQueryError_SubmittedQueryLabel,
                externalQueryString));
        }
    }
}
