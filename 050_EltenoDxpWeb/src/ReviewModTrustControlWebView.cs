/*
 * Child panel for reviewing a mod's trust. InitializeCore wraps the mod's card bundle as "ModCard"
 * and emits the client initializer script. "exportCertificate" exports the certificate of this mod
 * from the current document. Background reads go first to ModSvgIcon, with the mod as the only
 * card data, and fall back to the base only when that returns null.
 */
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web
{
	/// <summary>
	///     Data-bound WebView-control independent of WebView for showing the information that is displayed as
	///     part of the dialog in ManageTrust.
	/// </summary>
	internal sealed class ReviewModTrustControlWebView : ReviewTrustControlWebView<ModDefinition>
	{
		private readonly AnalysisApplication analysisApplication;
		private readonly ModDefinition modDefinition;

		public ReviewModTrustControlWebView(AnalysisApplication analysisApplication, ModDefinition modDefinition)
			: base(analysisApplication, modDefinition)
		{
			this.modDefinition = modDefinition;
			this.analysisApplication = analysisApplication;
		}

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			var cardBundle = SignedEntity.GetCardBundle();
			var modCardBundle = new JsonBundle { ["ModCard"] = cardBundle };

			scriptBuilder.AppendFormat("Elteno.Mods.ReviewModTrust.initialize('{0}', {1});",
				Id, modCardBundle.ToJson());
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			// Other method names are ignored here and are not passed to the base.
			if (method == "exportCertificate")
			{
				CertificateExportTool.ExportModCertificate(analysisApplication?.Document, modDefinition);
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			// A null result means ModSvgIcon did not handle this method.
			var readResult = ModSvgIcon.WebViewRead(method, args, new IModCardData[] { SignedEntity });
			return readResult ?? base.InvokeReadOnBackgroundThreadCore(method, args);
		}
	}
}
