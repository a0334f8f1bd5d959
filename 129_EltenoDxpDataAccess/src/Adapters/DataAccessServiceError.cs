/*
 * Reports a data access service failure as an adapter error. The short message is the localized
 * label plus the error code's name, and the details carry the external error text only when one
 * was given.
 */
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	using System.Collections.Generic;

	internal sealed class DataAccessServiceError : DataAdapterError
	{
		private readonly ErrorCode errorCode;
		private readonly string externalError;

		public DataAccessServiceError(ErrorCode errorCode, string externalError)
		{
			this.errorCode = errorCode;
			this.externalError = externalError;
		}

		public enum ErrorCode
		{
			NoServices,
			ServiceIsDown,
			Unexpected
		}

		protected override string GetShortDisplayMessageCore()
		{
			// The enum is formatted by its name, so ServiceIsDown yields the label, a colon and
			// "ServiceIsDown".
			return Localization.FormatInvariant(
				"{0}: {1}",
				Resources.DataAdapterDataAccessServiceError,
				this.errorCode);
		}

		protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
		{
			if (this.externalError != null)
			{
				errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterExternalError_ExternalErrorLabel, this.externalError));
			}
		}

		/// <summary>
		/// Adds no context entries; the code and external text already cover this error.
		/// </summary>
		protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
		{
		}
	}
}
