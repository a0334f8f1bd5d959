/*
 * Presents a go-to-page operation as a localized label and an icon. The label uses the referenced
 * page's title, or a not-available text when the page reference is null.
 */
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	internal class GotoPageDocumentOperationView : DocumentOperationView
	{
		private GotoPageDocumentOperation operation;

		public GotoPageDocumentOperationView(GotoPageDocumentOperation operation)
		{
			this.operation = operation;
		}

		public override string DisplayName
		{
			get 
			{
				string pageName = string.Empty;
				if (operation.PageReference == null)
				{
					pageName = Elteno.Dxp.Forms.Properties.Resources.PageNotAvailable;
				}
				else
				{
					pageName = operation.PageReference.Title;
				}

				return Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.GotoPage, pageName);
			}
		}

		public override System.Drawing.Image Image
		{
			get 
			{
				// IsBroken is read on every access, so a broken operation gets a bottom-right
				// overlay on the page icon.
				if (operation.IsBroken)
				{
					return ImageUtility.OverlayImage(
						Resources.ActionLinkSpecificPageImage,
						Resources.BrokenOverlay_16x16,
						System.Drawing.ContentAlignment.BottomRight);

				}
				return Resources.ActionLinkSpecificPageImage;
			}
		}
	}
}
