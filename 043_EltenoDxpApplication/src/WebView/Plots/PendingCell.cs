/*
 * Holds the optional display attributes of one miniature cell and writes the ones that are set
 * into a JsonBundle for the browser. Null properties are left out of the bundle, so the client
 * only receives the keys that apply.
 */
using System;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Application.WebView.Plots
{
	
	[DoNotUseOutsideAssembly]
	internal class PendingCell
	{
		public ColorInfo? Color { get; set; }
		public SfFontStyle? FontStyle { get; set; }
		public string Text { get; set; }
		public SfStringAlignment? HorizontalAlignment { get; set; }
		public bool? ActionEnabled { get; set; }
		public string ImageBase64 { get; set; }
		public Uri ImageUrl { get; set; }
		/// <summary>
		/// A non-nullable struct, so it is always present and is written whenever an image or
		/// render bundle is.
		/// </summary>
		public System.Drawing.Size ImageSize { get; set; }
		public string Tooltip { get; set; }
		public JsonBundle RenderBundle { get; set; }

		internal JsonBundle ToJsonBundle()
		{
			var bundle = new JsonBundle();

			if (Text != null)
			{
				bundle["text"] = Text;
			}
			if (Color != null)
			{
				bundle["color"] = Color.Value.ToCssColor();
			}
			// Only Bold and Italic map to CSS keys; any other style adds nothing.
			if (FontStyle != null)
			{
				switch (FontStyle)
				{
					case SfFontStyle.Bold:
						bundle["fontWeight"] = "bold";
						break;
					case SfFontStyle.Italic:
						bundle["fontStyle"] = "italic";
						break;
				}
			}

			// A base64 image and an image URL can both be set; each writes its own key plus
			// imageSize.
			if (ImageBase64 != null)
			{
				bundle["imageBase64"] = ImageBase64;
				bundle["imageSize"] = ImageSize.ToBundle();
			}

			if (ImageUrl != null)
			{
				bundle["imageUrl"] = ImageUrl.ToString();
				bundle["imageSize"] = ImageSize.ToBundle();
			}

			if (RenderBundle != null)
			{
				bundle["renderBundle"] = RenderBundle;
			}

			if (ActionEnabled != null)
			{
				bundle["actionEnabled"] = ActionEnabled.Value;
			}

			if (HorizontalAlignment != null)
			{
				// Near, Center and Far become CSS left, center and right; other values add no
				// textAlign.
				switch (HorizontalAlignment)
				{
					case SfStringAlignment.Near:
						bundle["textAlign"] = "left";
						break;
					case SfStringAlignment.Center:
						bundle["textAlign"] = "center";
						break;
					case SfStringAlignment.Far:
						bundle["textAlign"] = "right";
						break;
				}
			}

			// Unlike Text, an empty tooltip is left out, so only non-empty tooltips reach the
			// client.
			if (!string.IsNullOrEmpty(Tooltip))
			{
				bundle["tooltip"] = Tooltip;
			}

			// A render bundle also carries imageSize, so the client has a size to render it at.
			if (RenderBundle != null)
			{
				bundle["renderBundle"] = RenderBundle;
				bundle["imageSize"] = ImageSize.ToBundle();
			}

			return bundle;
		}
	}
}
