/*
 * Builds a sign-in prompt in which the user picks one of several identity providers, and then
 * checks a token against the chosen provider. The constructor settles the starting selection, or
 * records an InitializationError when it cannot. Each token check creates authentication settings
 * for the current SelectedProvider through the injected factory and passes them to the injected
 * test delegate. Only a token that passes is stored on the base class through SetValidToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal class TibcoCloudSignInPromptModel : TokenCredentialsPromptModelBase
	{
		private readonly Func<Uri, TokenAuthenticationSettings> settingsFactory;
		private readonly Func<TokenAuthenticationSettings, AdapterToken, DataAdapterError> testCredentials;

		public TibcoCloudSignInPromptModel(
			IDataAdapterExecutionContext executionContext,
			IReadOnlyList<OAuth2IdentityProviderDisplayInfo> identityProviders,
			Func<Uri, TokenAuthenticationSettings> settingsFactory,
			Func<TokenAuthenticationSettings, AdapterToken, DataAdapterError> testCredentials,
			Uri selectedIssuer,
			bool allowChangeProvider)
		{
			Robustness.ValidateArgumentNotNull(nameof(executionContext), executionContext);
			Robustness.ValidateArgumentNotNull(nameof(identityProviders), identityProviders);
			Robustness.ValidateArgumentNotNull(nameof(settingsFactory), settingsFactory);
			Robustness.ValidateArgumentNotNull(nameof(testCredentials), testCredentials);

			// With an empty provider list, SelectedProvider stays null, so IsRequired is true and
			// CreateAuthenticationSettings fails its Robustness.Validate check.
			if (!identityProviders.Any())
			{
				InitializationError = new Error(ErrorType.NoProviders, Resources.TibcoCloudSignIn_NoRegionsMessage, Resources.TibcoCloudSignIn_NoRegionsDetails);
			}
			else if (selectedIssuer == null)
			{
				SelectedProvider = identityProviders[0];
			}
			else
			{
				// Providers are matched by comparing Uri values with the Uri equality operator. A
				// null issuer was handled above, so it falls back to the first provider without
				// any lookup.
				var selectedProvider = identityProviders.FirstOrDefault(idp => idp.Issuer == selectedIssuer);
				if (selectedProvider == null)
				{
					// An issuer that is not in the list is replaced by the first provider only if
					// the user may change provider. Otherwise the prompt reports
					// ProviderUnavailable.
					if (allowChangeProvider)
					{
						SelectedProvider = identityProviders[0];
					}
					else
					{
						InitializationError = new Error(ErrorType.ProviderUnavailable, Resources.TibcoCloudSignIn_RegionNotAvailableMessage, Localization.Format(Resources.TibcoCloudSignIn_RegionNotAvailableDetails, selectedIssuer.OriginalString));
						// The placeholder entry uses the issuer's original string as its display
						// name, so the requested issuer can still be shown next to the error.
						SelectedProvider = new OAuth2IdentityProviderDisplayInfo(selectedIssuer, selectedIssuer.OriginalString);
					}
				}
				else
				{
					SelectedProvider = selectedProvider;
				}
			}

			ExecutionContext = executionContext;
			this.settingsFactory = settingsFactory;
			this.testCredentials = testCredentials;
			IdentityProviders = identityProviders;
			AllowChangeProvider = allowChangeProvider;

			SignInButtonText = Resources.TibcoCloudPromptModel_SignInButtonText;
			SignInButtonSvg = "Images/Data/SignInWithTibcoCloudButton32x32.svg";

		}

		public IReadOnlyList<OAuth2IdentityProviderDisplayInfo> IdentityProviders { get; }

		public string SignInButtonText { get; }

		public string SignInButtonSvg { get; }

		public string SignInButtonSvg32x32 => SignInButtonSvg;

		public IDataAdapterExecutionContext ExecutionContext { get; }

		public OAuth2IdentityProviderDisplayInfo SelectedProvider { get; set; }

		public Error InitializationError { get; }

		public bool AllowChangeProvider { get; }

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this reads as "nothing selected, or (more than
		/// one provider and changing is allowed)". Example: one provider that is already selected
		/// gives false; three providers with changing allowed gives true.
		/// </summary>
		public bool IsRequired => SelectedProvider == null || IdentityProviders.Count > 1 && AllowChangeProvider;

		public TokenAuthenticationSettings CreateAuthenticationSettings()
		{
			Robustness.Validate(SelectedProvider != null, "Issuer hasn't been set.");
			return settingsFactory.Invoke(SelectedProvider.Issuer);
		}


		/// <summary>
		/// A null token clears the stored token and counts as success. A token that fails the test
		/// is not stored, and the previous token is kept. The returned error is null on success.
		/// </summary>
		public DataAdapterError TrySetToken(AdapterToken token)
		{
			if (token == null)
			{
				SetValidToken(null);
				return null;
			}

			var error = testCredentials.Invoke(CreateAuthenticationSettings(), token);
			if (error == null)
			{
				SetValidToken(token);
			}
			return error;
		}

		public sealed class Error
		{
			public Error(ErrorType type, string message, string details)
			{
				Type = type;
				Message = message;
				Details = details;
			}

			public ErrorType Type { get; }

			public string Message { get; }

			public string Details { get; }
		}

		public enum ErrorType
		{
			NoProviders,
			ProviderUnavailable
		}
	}
}
