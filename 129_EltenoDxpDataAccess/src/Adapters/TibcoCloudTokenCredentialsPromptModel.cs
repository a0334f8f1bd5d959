/*
 * Configures the general token prompt model with consent turned off and a fixed sign-in button
 * text and image. It adds only a title and a tenant resource URL, which it stores unchanged. Token
 * checks and settings computation are left to the base model.
 */
using System;
using Elteno.Dxp.Data.Access.Properties;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal sealed class TibcoCloudTokenCredentialsPromptModel : TokenCredentialsPromptModel
	{
		internal TibcoCloudTokenCredentialsPromptModel(
			ITokenAuthenticationService authenticationService,
			TokenAuthenticationSettingsComputer authenticationSettingsComputer,
			CredentialsPromptOptions options,
			TokenValidator validator,
			string title,
			Uri tenantResourceUrl)
			: base(
				authenticationService,
				authenticationSettingsComputer,
				options,
				validator,
				consent: false,
				signInButtonText: Resources.TibcoCloudPromptModel_SignInButtonText,
				signInButtonSvg: "Images/Data/SignInWithTibcoCloudButton32x32.svg")
		{
			Title = title;
			TenantResourceUrl = tenantResourceUrl;
		}

		public string Title { get; }

		public Uri TenantResourceUrl { get; }
	}
}
