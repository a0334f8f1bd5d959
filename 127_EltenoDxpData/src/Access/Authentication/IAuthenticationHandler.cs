/*
 * Contract for one adapter's authentication. It decides whether to prompt for credentials and
 * turns the answer of a prompt into the credentials to use. It also looks up information about
 * transient credentials and tries to export them. The prompt check returns an Either holding a
 * prompt result or an adapter error, and the check and the lookup both accept a cancellation
 * token.
 */
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Authentication
{
	internal interface IAuthenticationHandler
	{
		CredentialsOrigin CredentialsOrigin { get; }
		Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(CancellationToken cancellationToken);
		AdapterCredentials HandleCredentialsPromptResult(AdapterCredentials credentials);
		/// <summary>
		/// Returns the error object directly and passes the credentials information out through the
		/// out parameter.
		/// </summary>
		DataAdapterError GetCredentialsInfo(AdapterCredentials transientCredentials, CancellationToken cancellationToken, out CredentialsInfo credentialsInfo);
		bool TryExportCredentials(AdapterCredentials transientCredentials, out AdapterCredentials exportedCredentials);
	}
}
