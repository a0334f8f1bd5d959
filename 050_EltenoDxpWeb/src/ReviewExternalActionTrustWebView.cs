/*
 * Configures the outer trust review dialog for signed external actions. It pairs the generic
 * dialog with a child panel built for the same action. It also supplies the sizes, texts, license
 * function and help id that the base class reads when it builds the client settings.
 */
using System.Drawing;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web
{
	internal sealed class ReviewExternalActionTrustWebView : ReviewTrustWebView<SignedExternalAction>
	{
		/// <summary>
		/// The child panel is created here, and the base constructor attaches it with AddChild and
		/// later passes its id to the client.
		/// </summary>
		public ReviewExternalActionTrustWebView(AnalysisApplication analysisApplication, bool wrapInForm,SignedExternalAction signedAction)
			: base(analysisApplication, wrapInForm,signedAction, new ReviewExternalActionTrustControlWebView(analysisApplication, signedAction))
		{
		}

		/// <summary>
		/// The base sends the preferred 720 by 600 size as width and height, and the 460 by 400
		/// minimum as the bounds.
		/// </summary>
		public override Size PreferredDialogSize => new Size(720, 600);

		public override Size MinimumDialogSize => new Size(460, 400);

		public override string TitleText => Resources.ReviewExternalActionTitle;

		protected override string CheckboxText => Resources.ReviewExternalActionCheckboxText;

		protected override LicensedFunction LicensedFunction => Functions.ExternalActionUseTrust;

		protected override string UserHasNoLicenseText => Resources.ReviewTrustNoPermissionTrustExternalActionTooltip;

		protected override string AuthorCouldNotBeTrustedMessage => WebControlResources.ManageTrustAuthorCouldNotBeTrusted_ExternalActions;

		protected override string HelpId => "450007";
	}
}
