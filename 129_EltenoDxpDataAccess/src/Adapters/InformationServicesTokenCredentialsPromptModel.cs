using System;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Prompt model for signing in to an information services data source with OAuth2 tokens.
	/// The prompt view runs the browser login with the given settings and service, and answers
	/// the browser's redirect with the page that <see cref="ResponsePageHandler"/> gives.
	/// </summary>
	public sealed class InformationServicesTokenCredentialsPromptModel : TokenCredentialsPromptModelBase
	{
		internal InformationServicesTokenCredentialsPromptModel(
			ITokenAuthenticationService tokenAuthenticationService,
			TokenAuthenticationSettings tokenAuthenticationSettings,
			Func<bool, string, string> responsePageHandler,
			CredentialsPromptOptions options)
		{
			Robustness.ValidateArgumentNotNull(nameof(tokenAuthenticationSettings), tokenAuthenticationSettings);
			Robustness.ValidateArgumentNotNull(nameof(responsePageHandler), responsePageHandler);
			Robustness.ValidateArgumentNotNull(nameof(options), options);

			TokenAuthenticationService = tokenAuthenticationService;
			TokenAuthenticationSettings = tokenAuthenticationSettings;
			ResponsePageHandler = responsePageHandler;
			Options = options;
		}

		/// <summary>The service that runs the token authentication.</summary>
		public ITokenAuthenticationService TokenAuthenticationService { get; }

		/// <summary>The OAuth2 settings of the data source (issuer, scope, resource).</summary>
		public TokenAuthenticationSettings TokenAuthenticationSettings { get; }

		/// <summary>
		/// Gives the page shown in the browser after the login: the arguments are whether the
		/// login failed and an error message (or null).
		/// </summary>
		public Func<bool, string, string> ResponsePageHandler { get; }

		/// <summary>The options of the prompt: the name and the data source information shown.</summary>
		public CredentialsPromptOptions Options { get; }

		/// <summary>The text of the sign-in button.</summary>
		public string SignInButtonText
		{
			get { return Properties.Resources.OAuth2PromptModel_SignInButtonText; }
		}

		/// <summary>The image of the sign-in button.</summary>
		public string SignInButtonSvg
		{
			get { return "Images/Application/LandingPage/externalLink_16x16.svg"; }
		}
	}
}
