/*
 * Gives authentication handlers a shared way to produce credentials information.
 * GetCredentialsInfo first asks the subclass whether a prompt is needed, then calls one of the two
 * GetCredentialsInfoCore overloads, and turns an empty outcome into a not-available error.
 * Subclasses supply CredentialsOrigin and the prompt decision, and override the core overloads and
 * the prompt and export hooks as needed.
 */
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Authentication
{
	internal abstract class AuthenticationHandlerBase : IAuthenticationHandler
	{
		protected ILog Logger { get; }

		public abstract CredentialsOrigin CredentialsOrigin { get; }

		protected AuthenticationHandlerBase()
		{
			// GetType() names the logger after the concrete subclass, not after this base class.
			Logger = LogManager.GetLogger(GetType());
		}

		public abstract Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(CancellationToken cancellationToken);

		public DataAdapterError GetCredentialsInfo(AdapterCredentials transientCredentials, CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			credentialsInfo = null;

			var needsToPrompt = NeedsToPromptForCredentials(cancellationToken);
			// The Right side carries the error, so the lookup stops before any credentials are
			// read.
			if (needsToPrompt.IsRight)
			{
				Logger.Debug("Failed to determine whether prompting for credentials is needed.");
				return needsToPrompt.Right;
			}

			// With a prompt, the caller's transient credentials are passed on. Without one, the
			// overload that takes none is used, and by default it forwards null to the other
			// overload.
			var error = needsToPrompt.Left.NeedsToPrompt
				? GetCredentialsInfoCore(transientCredentials, cancellationToken, out credentialsInfo)
				: GetCredentialsInfoCore(cancellationToken, out credentialsInfo);

			error?.Log(Logger, "Failed to get credentials information.");

			// If neither core overload is overridden, both defaults return no error and no info,
			// so the result here is a not-available error.
			if (error == null && credentialsInfo == null)
			{
				Logger.Debug("Handler returned neither error nor credentials info.");
				error = new DataAdapterCredentialsNotAvailableError();
			}

			return error;
		}

		public virtual AdapterCredentials HandleCredentialsPromptResult(AdapterCredentials credentials)
		{
			return credentials;
		}

		/// <summary>
		/// Called just before credentials are saved to the authentication cache. Can be used to remove credentials. Not called if the user cancels the login prompt.
		/// </summary>
		/// <returns>True if exported credentials should be saved.</returns>
		public virtual bool TryExportCredentials(AdapterCredentials transientCredentials, out AdapterCredentials credentials)
		{
			credentials = null;
			return false;
		}

		protected virtual DataAdapterError GetCredentialsInfoCore(CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			return GetCredentialsInfoCore(null, cancellationToken, out credentialsInfo);
		}

		protected virtual DataAdapterError GetCredentialsInfoCore(AdapterCredentials transientCredentials, CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			credentialsInfo = null;
			return null;
		}
	}
}
