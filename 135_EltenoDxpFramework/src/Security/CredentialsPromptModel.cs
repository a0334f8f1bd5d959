/*
 * Pairs a credentials key with a CredentialsService and an optional validator, and exposes the
 * credentials currently accepted. The constructor preloads stored credentials only if the
 * validator accepts them. A null validator accepts everything.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Security
{
	internal class CredentialsPromptModel<TKey, TCredentials> where TCredentials : class
	{
		private readonly CredentialsValidator<TCredentials> validator;

		internal CredentialsPromptModel(CredentialsService credentialsService, TKey credentialsKey, CredentialsValidator<TCredentials> validator)
		{
			Robustness.ValidateArgumentNotNull("credentialsService", credentialsService);
			Robustness.ValidateArgumentNotNull("credentialsKey", credentialsKey);
			CredentialsService = credentialsService;
			CredentialsKey = credentialsKey;

			this.validator = validator ?? (credentials => true);

			TCredentials credentials;
			if (this.CredentialsService.TryGetCredentials(CredentialsKey, out credentials))
			{
				if (Validate(credentials))
				{
					Credentials = credentials;
				}
			}
		}

		internal CredentialsService CredentialsService { get; private set; }

		internal TKey CredentialsKey { get; private set; }

		internal TCredentials Credentials { get; private set; }

		internal void SetCredentials(TCredentials credentials)
		{
			Credentials = credentials;
			// Null clears the in-memory credentials but leaves the stored ones in place.
			if (credentials != null)
			{
				CredentialsService.SetCredentials(CredentialsKey, credentials);
			}
		}

		internal bool Validate(TCredentials credentials)
		{
			return validator(credentials);
		}
	}
}
