/*
 * Handles connections that need no authentication. It never asks for a prompt and reports its
 * credentials as system-provided. It ignores any transient credentials and returns credentials
 * info with no credentials, a null impersonation policy and the empty cache key.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Use no credentials at all.
	/// </summary>
	internal sealed class NoCredentials : AuthenticationHandlerBase
	{
		public NoCredentials()
		{
			Logger.Debug("Using no credentials.");
		}

		public override CredentialsOrigin CredentialsOrigin => CredentialsOrigin.System;

		public override Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(CancellationToken cancellationToken)
		{
			return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(needsToPrompt: false));
		}

		protected override DataAdapterError GetCredentialsInfoCore(AdapterCredentials transientCredentials, CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			credentialsInfo = new CredentialsInfo(new NullImpersonationPolicy(), null, CredentialsCacheKey.None);
			return null;
		}
	}
}
