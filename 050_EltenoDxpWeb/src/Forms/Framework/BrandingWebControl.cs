using System.Drawing;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Framework
{
	/// <summary>
	/// A small branding bar that shows a watermark image.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class BrandingWebControl : WebControlBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BrandingWebControl"/> class.
		/// </summary>
		internal BrandingWebControl()
		{
		}

		/// <summary>
		/// Keeps the proposed width but fixes the height at 14 pixels, whatever height the layout
		/// proposes.
		/// </summary>
		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			return new Size(proposedInnerSize.Width, 14);
		}

		/// <inheritdoc/>
		protected override HtmlDiv GetContent()
		{
			HtmlDiv contents = base.GetContent();
			contents.Style[HtmlTextWriterStyle.BackgroundColor] = "#F3F3F3";

			HtmlImage image = new HtmlImage();
			image.ImageUrl = "Images/Watermark.png";
			// Absolute positioning pins the watermark 2px from the bottom and 6px from the left of
			// the bar, independent of the bar's own flow layout.
			image.Style[HtmlTextWriterStyle.Position] = "absolute";
			image.Style["bottom"] = "2px";
			image.Style["left"] = "6px";

			contents.Controls.Add(image);
			return contents;
		}
	}
}
