/*
 * Authenticates as the current Windows user, so it never requests a prompt and passes no username
 * or password on. The current principal's identity name is used only to form the integrated cache
 * key, which keeps cached results separate for each user name.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Handles end-user credentials by letting the data provider use the current Windows user's account.
	/// </summary>
	internal sealed class CurrentWindowsUser : AuthenticationHandlerBase
	{
		public CurrentWindowsUser()
		{
			Logger.Debug("Authenticating using the current Windows account.");
		}

		public override CredentialsOrigin CredentialsOrigin => CredentialsOrigin.User;

		public override Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(CancellationToken cancellationToken)
		{
			return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(needsToPrompt: false));
		}

		protected override DataAdapterError GetCredentialsInfoCore(CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			NullImpersonationPolicy policy = new NullImpersonationPolicy();
			// The name comes from the current principal and feeds only the cache key; the
			// credentials argument below is null.
			string windowsUsernameFromCurrentUserStateContext = EltenoPrincipal.CurrentIPrincipal.Identity.Name;
			credentialsInfo = new CredentialsInfo(policy, null, CredentialsCacheKey.Integrated(windowsUsernameFromCurrentUserStateContext));
			return null;
		}
	}
}
