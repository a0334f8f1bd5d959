/*
 * Fills the child panel of the trust review dialog for a signed external action. InitializeCore
 * gathers the action's name, description, icon, endpoint card, signature bundle and data-flow grid
 * settings into one "ActionCard" bundle. It then emits a client initializer script keyed by this
 * view's id. InvokeModifyCore handles "exportCertificate" and passes other methods to the base
 * handler, which does nothing.
 */
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using static Elteno.Dxp.Application.Actions.ExternalAction;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Data-bound WebView-control independent of WebView for showing the information that is displayed as
	/// part of the dialog in ManageTrust for external actions.
	/// </summary>
	internal sealed class ReviewExternalActionTrustControlWebView : ReviewTrustControlWebView<SignedExternalAction>
	{
		public ReviewExternalActionTrustControlWebView(AnalysisApplication analysisApplication, SignedExternalAction signedAction)
			: base(analysisApplication, signedAction)
		{
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			if ("exportCertificate".EqualsOrdinal(method))
			{
				var analysisApp = this.GetService<AnalysisApplication>();
				// The service lookup may return null, in which case a null document is passed to
				// the export tool.
				CertificateExportTool.ExportExternalActionCertificate(analysisApp?.Document, args);
				return;
			}
			base.InvokeModifyCore(method, args);
		}

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			var signedActionArchive = this.SignedEntity.SignedExternalActionArchive;
			var name = signedActionArchive.SignedExternalActionContent.Name;
			var description = signedActionArchive.SignedExternalActionContent.Description;
			SignatureTrustService trustService = this.RequireService<SignatureTrustService>();
			// The signature bundle is built with the trust service, so it reflects the current
			// trust state of the signer.
			var signatureBundle = ModDefinition.CreateSignatureBundle(SignedEntity.SignatureInfo, trustService);
			// Derives the data flow from the action's column origin and turns each grid setting
			// into a bundle. The sequence runs when ToArray is called below.
			var informationFlow =
				InformationFlowDiff.Create(signedActionArchive.SignedExternalActionContent.ExternalActionColumnOrigin)
					.CreateGridSettings().Select(v => v.ToBundle());

			var cardBundle = new JsonBundle()
				.Add("name", name)
				.Add("description", description)
				.Add("icon", ActionIcon.IconTypeToSvg(signedActionArchive.SignedExternalActionContent.IconType))
				.Add("action", signedActionArchive.SignedExternalActionContent.ExternalActionEndPoint.GetCardBundle())
				.Add("signature", signatureBundle)
				.Add("dataFlow", informationFlow.ToArray());
			var actionCardBundle = new JsonBundle { ["ActionCard"] = cardBundle };

			// The id is quoted as a string literal, and the bundle is inserted as raw JSON, so it
			// becomes an object literal in the script.
			scriptBuilder.AppendFormat("Elteno.Actions.ReviewExternalActionTrust.initialize('{0}', {1});",
				this.Id, actionCardBundle.ToJson());
		}
	}
}
