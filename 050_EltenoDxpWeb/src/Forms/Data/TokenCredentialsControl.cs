/*
 * Shared helpers for token-based sign-in prompts. They shape the model's options, localized texts
 * and adapter errors into JSON bundles for the client dialog and record the outcome of a sign-in
 * on the model. OnSuccess stores the token and OnError clears it, and each returns the success
 * flag the client reads. The error bundle's title, shortMessage and details keys are the same keys
 * the base class reads back in its ShowErrorDialog handling.
 */
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using System.Linq;
using System;

namespace Elteno.Dxp.Web.Forms.Data
{
	internal abstract class TokenCredentialsControl : TokenCredentialsControlBase
	{
		/// <summary>
		/// The height is 330 plus 18 per displayed connection detail; for example, 3 entries give
		/// 384.
		/// </summary>
		protected TokenCredentialsControl(TokenCredentialsPromptModel model)
			: base(330 + 18 * model.Options.DisplayInfo.Count)
		{
		}

		protected static JsonBundle ToBundle(TokenCredentialsPromptModel model, string formsHelpId, string webHelpId)
		{
			// Select is lazy, so DisplayInfo is read when the bundle's sequence is enumerated, not
			// at this line.
			var localizedKeyValuePairs = model.Options.DisplayInfo.Select(kvp => new JsonBundle
			{
				{"key", kvp.Key},
				{"value", kvp.Value}
			});
			var localizedTexts = new JsonBundle
			{
				{"loginInWebBrowserText", Resources.OAuth2CredentialsControl_LoginToDataSourceText},
				{"connectionDetails", Resources.OAuth2CredentialsControl_ConnectionDetailsText},
				{"authProviderRedirectText", Resources.OAuth2CredentialsControl_AuthProviderRedirectText}
			};
			var result = new JsonBundle()
			{
				["allowSkip"] = model.Options.AllowSkip,
				["skipButtonText"] = model.Options.SkipButtonText,
				["signInButtonText"] = model.SignInButtonText,
				["signInButtonSvg"] = model.SignInButtonSvg,
				["webHelpContextId"] = webHelpId,
				["localizedTexts"] = localizedTexts,
				["localizedKeyValuePairs"] = localizedKeyValuePairs,
			};
			// formsHelpTopicId is included only when a non-blank id is given.
			if (!string.IsNullOrWhiteSpace(formsHelpId))
			{
				result.Add("formsHelpTopicId", formsHelpId);
			}
			if (!string.IsNullOrWhiteSpace(webHelpId))
			{
				// "webHelpContextId" is already set in the initializer above, so it is assigned
				// here rather than added.
				result["webHelpContextId"] = webHelpId;
			}
			return result;
		}

		protected static JsonBundle OnError(TokenCredentialsPromptModel model, DataAdapterError error)
		{
			// Clearing the token means a failed attempt does not leave an earlier token set on the
			// model.
			model.SetValidToken(null);
			return new JsonBundle
			{
				{"success", false},
				{"error", ToBundle(error)}
			};
		}

		protected static JsonBundle OnSuccess(TokenCredentialsPromptModel model, AdapterToken token)
		{
			model.SetValidToken(token);
			return new JsonBundle
			{
				{"success", true}
			};
		}

		protected static JsonBundle ToBundle(DataAdapterError error)
		{
			return new JsonBundle
			{
				{"title", Resources.OAuth2Login_ConnectErrorDetailsTitle},
				{"shortMessage", error.GetShortDisplayMessage()},
				{"details", error.GetDetailedError()},
			};
		}

		protected static JsonBundle ToBundle(string dataSource)
		{
			var bundle = new JsonBundle();
			bundle["consentHeadline"] = Resources.OAuth2DataSourceConsentHeadline;
			// The consent message is formatted with the data source name.
			bundle["consentMessage"] = Resources.OAuth2DataSourceConsent.Format(dataSource);
			return bundle;
		}
	}
}
