/*
 * Supplies username and password credentials for a data connection. Credentials stored with the
 * connection win over ones entered at a prompt. When stored credentials exist, the origin is
 * System and no prompt is requested. Without them, the origin is User and a prompt is requested,
 * and its result reaches GetCredentialsInfoCore as transient credentials.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Handles basic authentication. The standard approach is to prompt the user for credentials if we do not have credentials available in the ADO.NET connection string.
	/// </summary>
	internal sealed class BasicCredentials : AuthenticationHandlerBase
	{
		private readonly AdapterCredentials storedCredentials;

		public BasicCredentials(AdapterCredentials storedCredentials)
		{
			Logger.DebugFormat("Using basic authentication (with stored credentials: {0}).", storedCredentials != null);
			this.storedCredentials = storedCredentials;
		}

		public override CredentialsOrigin CredentialsOrigin => storedCredentials != null ? CredentialsOrigin.System : CredentialsOrigin.User;

		public override Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(CancellationToken cancellationToken)
		{
			// The prompt is needed exactly when nothing was stored at construction; the answer
			// never depends on the cancellation token.
			return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(needsToPrompt: storedCredentials == null));
		}

		protected override DataAdapterError GetCredentialsInfoCore(AdapterCredentials transientCredentials, CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			Logger.Debug("Getting database credentials.");
			// Stored credentials are checked first, so they take precedence even when transient
			// credentials are also passed.
			if (storedCredentials != null)
			{
				credentialsInfo = new CredentialsInfo(new NullImpersonationPolicy(), storedCredentials, CredentialsCacheKey.From(storedCredentials));
				// A null error means success; the out value then carries the credentials and a
				// cache key derived from them.
				return null;
			}
			if (transientCredentials != null)
			{
				credentialsInfo = new CredentialsInfo(new NullImpersonationPolicy(), transientCredentials, CredentialsCacheKey.From(transientCredentials));
				return null;
			}
			Logger.Debug("Failed to get database credentials.");
			credentialsInfo = null;
			// Reached when nothing is stored and no transient credentials were supplied;
			// credentialsInfo is left null for the caller.
			return new DataAdapterCredentialsNotAvailableError();
		}
	}
}
