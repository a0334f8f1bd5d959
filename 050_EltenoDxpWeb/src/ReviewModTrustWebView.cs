using System.Drawing;
using Elteno.Dxp.Application;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Trust dialog for mods.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReviewModTrustWebView : ReviewTrustWebView<ModDefinition>
	{
		public ReviewModTrustWebView(AnalysisApplication analysisApplication, bool wrapInForm, ModDefinition modDefinition) : base(analysisApplication, wrapInForm, modDefinition, new ReviewModTrustControlWebView(analysisApplication, modDefinition))
		{
		}

		public override Size PreferredDialogSize => new Size(600, 420);

		public override Size MinimumDialogSize => new Size(460, 400);

		public override string TitleText => WebControlResources.ReviewModTitle;

		protected override string CheckboxText => WebControlResources.ReviewModCheckboxText;

		protected override LicensedFunction LicensedFunction => Functions.ModsUseTrust;

		protected override string UserHasNoLicenseText => WebControlResources.ReviewTrustNoPermissionTrustModsTooltip;

		protected override string AuthorCouldNotBeTrustedMessage => WebControlResources.ManageTrustAuthorCouldNotBeTrusted_Mods;

		/// <summary>
		/// Help topic id passed to the browser as is.
		/// </summary>
		protected override string HelpId => "5001059";
	}
}
