/*
 * Describes a token error whose display message, detail pairs and irrevocable flag are fixed when
 * it is built. The factories pick the resource message and wrap an optional details string, and
 * the overrides hand these stored values back to the base error-reporting hooks.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter method error describing an error concerning refreshing of access tokens, or some other not further specified problem with session or authentication tokens.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterTokenError : DataAdapterMethodError
    {
        private readonly bool isIrrevocable;
        private readonly string shortDisplayMessage;
        private readonly IEnumerable<LocalizedKeyValuePair> errorDetails;

        internal DataAdapterTokenError(string shortDisplayMessage, IEnumerable<LocalizedKeyValuePair> errorDetails, bool isIrrevocable)
        {
            this.shortDisplayMessage = shortDisplayMessage;

            // ToArray takes a snapshot, so later changes to the caller's sequence do not alter
            // this error; a null sequence becomes empty.
            var errorDetailsArray = errorDetails?.ToArray();
            this.errorDetails = errorDetailsArray ?? Enumerable.Empty<LocalizedKeyValuePair>();
            this.isIrrevocable = isIrrevocable;
        }

        private DataAdapterTokenError(string shortDisplayMessage, string? errorDetails, bool isIrrevocable)
        {
            this.shortDisplayMessage = shortDisplayMessage;
            // A null or empty details string adds no detail pair; any other text becomes one pair
            // under the generic details label.
            this.errorDetails = string.IsNullOrEmpty(errorDetails)
                ? Enumerable.Empty<LocalizedKeyValuePair>()
                : new[] {new LocalizedKeyValuePair(Resources.DataAdapterErrorDetailsLabel, errorDetails)};
            this.isIrrevocable = isIrrevocable;
        }

        internal static DataAdapterTokenError Create(string? details)
        {
            // A plain token error is created with the irrevocable flag false.
            return new DataAdapterTokenError(Resources.DataAdapterTokenError, details, false);
        }

        internal static DataAdapterTokenError CreateRefreshError(string? details, bool isIrrevocable)
        {
            return new DataAdapterTokenError(Resources.DataAdapterTokenRefreshError, details, isIrrevocable);
        }

        /// <summary>
        /// Returns the flag given at construction; only CreateRefreshError and the internal
        /// constructor can set it to true.
        /// </summary>
        internal override bool IsIrrevocable()
        {
            return isIrrevocable;
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            return shortDisplayMessage;
        }

        /// <summary>
        /// <see cref="DataAdapterError.AddErrorDetailsCore"/>
        /// </summary>
        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // Appends the stored pairs in their stored order to the caller's list, without
            // clearing what is already in it.
            foreach(var keyValuePair in this.errorDetails)
            {
                errorDetails.Add(keyValuePair);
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
