/*
 * Authentication handler for running as the current service account. It reports system-origin
 * credentials and never asks for a prompt. Its credentials info holds a service-account
 * impersonation policy and no cache key.
 */
#nullable enable

using System.Security.Principal;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Implements an authentication handler that uses the current service account without prompting.
	/// </summary>
	internal sealed class WindowsServiceUser : AuthenticationHandlerBase
	{
		public override CredentialsOrigin CredentialsOrigin => CredentialsOrigin.System;

		public WindowsServiceUser() => Logger.Debug("Using the current service account.");

		public override Either<NeedsToPromptResult, DataAdapterError>
			NeedsToPromptForCredentials(CancellationToken cancellationToken)
		{
			// This is the result side of the Either rather than the error side, with false meaning
			// no prompt is needed.
			return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(false));
		}

		protected override DataAdapterError GetCredentialsInfoCore(CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			// The second argument is null and CredentialsCacheKey.None is used; a null return
			// means no error.
			credentialsInfo = new CredentialsInfo(new SvcAccountImpersonationPolicy(), null, CredentialsCacheKey.None);
			return null;
		}
	}
}
