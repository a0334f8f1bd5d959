using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Describes a query transformation error.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterQueryTransformationError : DataAdapterMethodError
    {
        private readonly string detailedError;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="detailedError">A string describing the error in detail.</param>
        public DataAdapterQueryTransformationError(string detailedError)
        {
            this.detailedError = detailedError;
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterQueryTransformationError;
        }

        /// <summary>
        /// <see cref="DataAdapterError.AddErrorDetailsCore"/>
        /// </summary>
        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // A null or empty detail adds no entry, so the details list stays empty instead of
            // showing a blank label.
            if (!string.IsNullOrEmpty(detailedError))
            {
                errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterQueryTransformationError_TransformationErrorLabel, detailedError));
            }
        }

        /// <summary>
        /// <see cref="DataAdapterError.AddErrorContextCore"/>
        /// </summary>
        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
