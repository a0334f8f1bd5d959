using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a structured error that occurred in the adapter for a method.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterMethodError : DataAdapterError
    {
        #region Factory methods

        /// <summary>
        /// Creates an error for an error reported by an external data source.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource.</param>
        public static DataAdapterMethodError CreateUnknownExternalError(string externalError)
            => new DataAdapterUnknownExternalError(externalError);

        /// <summary>
        /// Creates a query error for an error reported by an external data source.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource.</param>
        /// <param name="externalQueryString">The untranslated string containing the submitted query to to the resource causing the error.</param>
        public static DataAdapterMethodError CreateUnknownExternalQueryError(string externalError, string externalQueryString)
            => new DataAdapterUnknownExternalQueryError(externalError, externalQueryString);

        /// <summary>
        /// Creates an error for a transformation error.
        /// </summary>
        public static DataAdapterMethodError CreateQueryTransformationError()
            => new DataAdapterQueryTransformationError(null);

        /// <summary>
        /// Creates an error for a transformation error.
        /// </summary>
        /// <param name="detailedError">The detailed error.</param>
        public static DataAdapterMethodError CreateQueryTransformationError(string detailedError)
            => new DataAdapterQueryTransformationError(detailedError);

        /// <summary>
        /// Creates a query error for a complex query.
        /// </summary>
        public static DataAdapterMethodError CreateQueryTransformationComplexityError()
            => new DataAdapterQueryTransformationComplexityError();

        /// <summary>
        /// Creates a query error for a too complex query.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource.</param>
        /// <param name="externalQueryString">The untranslated string containing the submitted query to the resource causing the error.</param>
        public static DataAdapterMethodError CreateTooComplexExternalQueryError(string externalError, string externalQueryString)
            => new DataAdapterTooComplexExternalQueryError(externalError, externalQueryString);

        /// <summary>
        /// Creates a query error for an exceeded query execution timeout.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource.</param>
        /// <param name="externalQueryString">The untranslated string containing the submitted query to the resource causing the error.</param>
        public static DataAdapterMethodError CreateQueryTimeoutError(string externalError, string externalQueryString)
            => new DataAdapterQueryTimeoutError(externalError, externalQueryString);

        /// <summary>
        /// Creates a query error for an external error that Elteno does not support.
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the resource.</param>
        /// <param name="externalQueryString">The untranslated string containing the submitted query to the resource causing the error.</param>
        public static DataAdapterMethodError CreateUnsupportedExternalQueryError(string externalError, string externalQueryString)
            => new DataAdapterUnsupportedExternalQueryError(externalError, externalQueryString);

        /// <summary>
        /// Creates a connection error for a host error
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the driver</param>
        public static DataAdapterMethodError CreateConnectionHostError(string externalError)
            => new DataAdapterConnectionHostError(externalError);

        /// <summary>
        /// Creates a connection error for an external login issue
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the driver</param>
        public static DataAdapterMethodError CreateConnectionLoginError(string externalError)
            => new DataAdapterConnectionLoginError(externalError);


        /// <summary>
        /// Creates a connection error for an external password issue
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the driver</param>
        public static DataAdapterMethodError CreateConnectionPasswordError(string externalError)
            => new DataAdapterConnectionPasswordError(externalError);

        /// <summary>
        /// Creates a connection error for an external connection problem where no information about the cause is available
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the driver</param>
        public static DataAdapterMethodError CreateConnectionRefusedError(string externalError)
            => new DataAdapterConnectionRefusedError(externalError);

        /// <summary>
        /// Creates a connection error for an external version mismatch error
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the driver</param>
        public static DataAdapterMethodError CreateConnectionVersionError(string externalError)
            => new DataAdapterConnectionVersionError(externalError);

        /// <summary>
        /// Creates a connection error for an unknown external connection error
        /// </summary>
        /// <param name="externalError">The untranslated string returned from the driver</param>
        public static DataAdapterMethodError CreateConnectionUnknownError(string externalError)
            => new DataAdapterConnectionUnknownError(externalError);


        /// <summary>
        /// Creates an error for some kind of error related to the token.
        /// </summary>
        /// <param name="details">Further details as a string, or <value>null</value> if no further details exist.</param>
        public static DataAdapterMethodError CreateTokenError(string details)
            => DataAdapterTokenError.Create(details);

        /// <summary>
        /// Creates an error for some kind of error related to the token.
        /// </summary>
        /// <param name="localizedShortDisplayMessage">A localized error text.</param>
        /// <param name="localizedErrorDetails">Localized error details.</param>
        /// <param name="isIrrevocable">If set to <c>true</c> the exception was irrevocable and the caller should stop retrying.</param>
        /// <remarks>
        /// <para>
        /// The error is considered irrevocable if the caller should stop retrying.
        /// If the caller has obtained the token from a complex flow where the token
        /// component asked the user for a token it is considered irrevocable and hence
        /// the error should be marked irrevocable to stop the caller to call again
        /// and again leading to many token dialogs to the user.
        /// </para>
        /// <para>
        /// If the token was just cached it is considered a revocable error and the caller
        /// might retry. E.g. The caller retries if there was an expired token and the first
        /// token obtained by the token component was cached.
        /// </para>
        /// </remarks>
        public static DataAdapterMethodError CreateTokenError(
            string localizedShortDisplayMessage,
            IEnumerable<LocalizedKeyValuePair> localizedErrorDetails,
            bool isIrrevocable = false)
            => new DataAdapterTokenError(localizedShortDisplayMessage, localizedErrorDetails, isIrrevocable);

        /// <summary>
        /// Creates an error for some kind of error related to the token refresh request.
        /// </summary>
        /// <param name="details">Further details as a string, or <value>null</value> if no further details exist.</param>
        /// <param name="isIrrevocable">If set to <c>true</c> the exception was irrevocable and the caller should stop retrying;
        /// See <see cref="CreateTokenError(string, IEnumerable&lt;LocalizedKeyValuePair&gt;, bool)" />.</param>
        public static DataAdapterMethodError CreateTokenRefreshError(string details, bool isIrrevocable = false)
            => DataAdapterTokenError.CreateRefreshError(details, isIrrevocable);


        /// <summary>
        /// Creates an error for a known issue with the runtime environment.
        /// </summary>
        /// <param name="localizedShortDisplayMessage">The message to be displayed to the user.</param>
        public static DataAdapterMethodError CreateKnownRuntimeError(string localizedShortDisplayMessage)
            => CreateKnownRuntimeError(localizedShortDisplayMessage, null);

        /// <summary>
        /// Creates an error for a known issue with the runtime environment.
        /// </summary>
        /// <param name="localizedShortDisplayMessage">The message to be displayed to the user.</param>
        /// <param name="localizedErrorDetails">Additional information about the error.</param>
        public static DataAdapterMethodError CreateKnownRuntimeError(string localizedShortDisplayMessage, IList<LocalizedKeyValuePair> localizedErrorDetails)
            => new DataAdapterKnownRuntimeError(localizedShortDisplayMessage, localizedErrorDetails);

        /// <summary>
        /// Creates an error for a known issue with marking translation in runtime environment.
        /// </summary>
        /// <param name="localizedShortDisplayMessage">The message to be displayed to the user.</param>
        public static DataAdapterMethodError CreateMarkingTranslationError(string localizedShortDisplayMessage)
            => new DataAdapterMarkingTranslationError(localizedShortDisplayMessage);

        /// <summary>
        /// Creates an error for a exceeded limit of user connections.
        /// </summary>
        internal static DataAdapterMethodError CreateLimitExceededError()
            => new DataAdapterLimitExceededError();
        /// <summary>
        /// Creates a generic internal error.
        /// </summary>
        /// <param name="internalError">The untranslated string with the internal error message.</param>
        internal static DataAdapterMethodError CreateInternalError(string internalError)
            => new DataAdapterInternalError(internalError);

        #endregion
    }
}
