/*
 * Holds the credentials chosen for one executor key during a credentials prompt, together with an
 * optional validator. Initialize binds a credentials service and preloads any stored credentials
 * for the key that pass the validator. After that, SetCredentials keeps the credentials locally
 * and also stores them in that service.
 */
using System.Net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Model used in a prompt that requires credentials from the user. Has an optional validation method that can be
	/// provided to be invoked on a set of credentials before they are accepted.
	/// </summary>
	internal sealed class DataFunctionExecutorCredentialsPromptModel
	{
		private readonly DataFunctionExecutorCredentialsKey credentialsKey;
		/// <summary>
		/// May be null, in which case stored credentials are accepted as they are.
		/// </summary>
		private readonly ValidateCredentials validateCredentials;
		private ICredentials credentials;
		private CredentialsService credentialsService;

		public DataFunctionExecutorCredentialsPromptModel(DataFunctionExecutorCredentialsKey credentialsKey, ValidateCredentials validateCredentials)
		{
			Robustness.ValidateArgumentNotNull("credentialsKey", credentialsKey);

			this.credentialsKey = credentialsKey;
			this.validateCredentials = validateCredentials;
		}

		public bool HasCredentials
		{
			get
			{
				return credentials != null;
			}
		}

		public ICredentials Credentials
		{
			get
			{
				return this.credentials;
			}
		}

		public DataFunctionExecutorCredentialsKey CredentialsKey
		{
			get
			{
				return this.credentialsKey;
			}
		}

		public ValidateCredentials ValidateCredentials
		{
			get
			{
				return this.validateCredentials;
			}
		}

		internal void SetCredentials(ICredentials credentials)
		{
			this.credentials = credentials;
			// Before Initialize no service is bound, so credentials are only kept locally. Null
			// credentials clear the local value but leave the stored ones in the service
			// untouched.
			if (this.CredentialsService != null && credentials != null)
			{
				this.CredentialsService.SetCredentials(this.credentialsKey, credentials);
			}
		}

		internal void Initialize(CredentialsService credentialsService)
		{
			Robustness.ValidateArgumentNotNull("credentialsService", credentialsService);

			this.credentialsService = credentialsService;

			ICredentials credentials;
			if (this.credentialsService.TryGetCredentials(this.credentialsKey, out credentials))
			{
				// Stored credentials that the validator rejects are left unset, so HasCredentials
				// stays false.
				if (this.ValidateCredentials == null || this.ValidateCredentials(credentials))
				{
					this.credentials = credentials;
				}
			}
		}

		internal CredentialsService CredentialsService
		{
			get
			{
				return this.credentialsService;
			}
		}
	}
}
