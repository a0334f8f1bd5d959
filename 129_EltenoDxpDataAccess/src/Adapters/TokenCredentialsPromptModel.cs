/*
 * Supplies a token prompt with its authentication service, options, consent flag and sign-in
 * button look. It forwards token checks to the injected validator and settings requests to the
 * injected computer, and it caches the result of neither.
 */
using Elteno.Dxp.Internal.Utilities;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal class TokenCredentialsPromptModel : TokenCredentialsPromptModelBase
	{
		private readonly TokenAuthenticationSettingsComputer settingsComputer;
		private readonly TokenValidator validator;

		internal TokenCredentialsPromptModel(
			ITokenAuthenticationService authenticationService,
			TokenAuthenticationSettingsComputer settingsComputer,
			CredentialsPromptOptions options, 
			TokenValidator validator, 
			bool consent, 
			string signInButtonText = null,
			string signInButtonSvg = "Images/Application/LandingPage/externalLink_16x16.svg")
		{
			AuthenticationService = authenticationService;
			this.settingsComputer = settingsComputer;
			Options = options;
			this.validator = validator;
			Consent = consent;
			// Only the text falls back to a resource string when null. An explicit null image path
			// stays null, because the default path applies only when the argument is omitted.
			SignInButtonText = signInButtonText ?? Properties.Resources.OAuth2PromptModel_SignInButtonText;
			SignInButtonSvg = signInButtonSvg;
		}

		public ITokenAuthenticationService AuthenticationService { get; }

		public CredentialsPromptOptions Options { get; }

		public bool Consent { get; }

		public string SignInButtonText { get; }

		public string SignInButtonSvg { get; }

		/// <summary>
		/// Each call runs the validator again. A null result means the token passed.
		/// </summary>
		public DataAdapterError TestCredentials(AdapterToken token, CancellationToken cancellationToken)
		{
			return validator.Invoke(token, cancellationToken);
		}

		/// <summary>
		/// Each call runs the computer again. Any caching, such as that in
		/// TokenAuthenticationSettingsHandle, must happen inside the delegate.
		/// </summary>
		public TokenAuthenticationSettings ComputeSettings(CancellationToken cancellationToken)
		{
			return settingsComputer.Invoke(cancellationToken);
		}
	}
}
