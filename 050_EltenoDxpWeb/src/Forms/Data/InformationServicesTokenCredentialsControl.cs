/*
 * Shared base for the Forms and Web Information Services sign-in controls. It passes the base
 * class a size that grows with the number of display-info entries, and it builds the JSON bundles
 * sent to page script for configuration and for errors.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Json;

#pragma warning disable ELTENO_INTERNAL
namespace Elteno.Dxp.Web.Forms.Data
{
	using Properties = global::Elteno.Dxp.Data.Access.Properties;

	/// <summary>
	/// A control that allows an Information Services data source
	/// to authenticate via the Forms or Web UI.
	/// </summary>
	internal abstract class InformationServicesTokenCredentialsControl : TokenCredentialsControlBase
	{
		/// <summary>
		/// The value grows by 18 per DisplayInfo entry above 290; for example, 3 entries give 344.
		/// </summary>
		protected InformationServicesTokenCredentialsControl(InformationServicesTokenCredentialsPromptModel model)
			: base(290 + (18 * model.Options.DisplayInfo.Count))
		{
		}

		protected static JsonBundle ToBundle(InformationServicesTokenCredentialsPromptModel model,
											 string formsHelpId,
											 string webHelpId)
		{
			var localizedKeyValuePairs = model.Options.DisplayInfo.Select(kvp => new JsonBundle
			{
				["key"] = kvp.Key, ["value"] = kvp.Value
			});

			var localizedTexts = new JsonBundle
			{
				["authProviderRedirectText"] = Properties.Resources.OAuth2CredentialsControl_AuthProviderRedirectText
			};
			var configuration = new JsonBundle
			{
				["allowSkip"] = model.Options.AllowSkip,
				["skipButtonText"] = model.Options.SkipButtonText,
				["signInButtonText"] = model.SignInButtonText,
				["signInButtonSvg"] = model.SignInButtonSvg,
				["webHelpContextId"] = webHelpId,

				["localizedTexts"] = localizedTexts,
				["localizedKeyValuePairs"] = localizedKeyValuePairs
			};

			// formsHelpTopicId is added only when non-blank.
			if (!string.IsNullOrWhiteSpace(formsHelpId))
			{
				configuration.Add("formsHelpTopicId", formsHelpId);
			}

			// webHelpContextId is already set above, so this only rewrites the same value; a blank
			// id stays in the bundle as given.
			if (!string.IsNullOrWhiteSpace(webHelpId))
			{
				configuration["webHelpContextId"] = webHelpId;
			}

			return configuration;
		}

		protected static JsonBundle OnError(InformationServicesAuthenticationError error)
		{
			return new JsonBundle
			{
				["success"] = false,
				["error"] = ToBundle(error)
			};
		}

		protected static JsonBundle ToBundle(InformationServicesAuthenticationError error)
		{
			// The title is always the fixed resource; only shortMessage and details come from the
			// error.
			return new JsonBundle
			{
				["title"] = Properties.Resources.OAuth2Login_ConnectErrorDetailsTitle,
				["shortMessage"] = error.ShortMessage,
				["details"] = error.Details
			};
		}

		protected sealed class InformationServicesAuthenticationError
		{
			public InformationServicesAuthenticationError(string shortMessage, string details)
			{
				ShortMessage = shortMessage;
				// Details always start with the label, a colon and a line break before the given
				// text.
				Details = Properties.Resources.DataAdapterErrorDetailsLabel + ": " + Environment.NewLine + details;
			}

			public string ShortMessage { get; }
			public string Details { get; }
		}
	}
}
#pragma warning restore ELTENO_INTERNAL
