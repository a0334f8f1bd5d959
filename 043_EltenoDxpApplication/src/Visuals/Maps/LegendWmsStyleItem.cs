/*
 * Lists each WMS sublayer of the enclosing WmsLayer with its title and the legend image of its
 * chosen style, fetched from the server. Sizing, hit testing and drawing all walk the sublayers in
 * reverse order and share one vertical layout: each row is a title line of font size plus a third
 * plus padding, followed by the image if one loads. The client-rendered path builds boxes that
 * carry embedded image URLs instead of drawing. Each pass requests images anew through
 * RequestImageForSubLayer and disposes them afterwards. Nothing is sized or drawn until the layer
 * has cached capabilities and is valid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Maps {

	/// <summary>
	/// An item in the Legend that displays the style images of the WMS sublayers.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class LegendWmsStyleItem : LegendItem, IClientRenderedLegendItem {
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LegendWmsStyleItem));
		/// <summary>
		/// Pixels added to the right of each title when sizing and below each title line as
		/// spacing.
		/// </summary>
		private const int TitlePadding = 5;

		internal LegendWmsStyleItem(bool visible) : base(visible) {
		}

		private LegendWmsStyleItem(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <inheritdoc/>
		[ApiVersion("6.5.0")]
		public override string Title {
			get { return Resources.MapChartWebMapServiceLayerLegendStyleDescription; }
		}

		internal override bool GetHasContentCore() {
			// Counts sublayers only; capabilities and images are not consulted.
			return Context.GetAncestor<WmsLayer>().Sublayers.Count > 0;
		}

		/// <summary>
		/// Content is re-evaluated when sublayers are added or removed, when any sublayer's style
		/// name changes, when the layer is renamed, or when the visibility of the legend or of
		/// either layer legend item changes.
		/// </summary>
		internal override Trigger GetHasContentTriggerCore() {
			WmsLayer wmsLayer = Context.GetAncestor<WmsLayer>();
			if (wmsLayer == null) {
				return Trigger.NeverTrigger;
			}
			var triggerCollection =  new Trigger[] {
				Trigger.CreatePropertyTrigger(wmsLayer.Sublayers, WmsSublayerCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(wmsLayer.Sublayers, typeof(WmsSublayer), WmsSublayer.PropertyNames.StyleName),
				Trigger.CreatePropertyTrigger(wmsLayer, MapChartLayer.PropertyNames.Title),
				Trigger.CreatePropertyTrigger(wmsLayer.Legend, Legend.PropertyNames.Visible),
				Trigger.CreatePropertyTrigger(wmsLayer.LegendTitleItem, LegendItem.PropertyNames.Visible),
				Trigger.CreatePropertyTrigger(wmsLayer.LegendStyleImagesItem, LegendItem.PropertyNames.Visible)
			};

			return Trigger.CreateCompositeTrigger(triggerCollection);
		}

		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox) {
			Size size = new Size(0, 0);

			WmsLayer wmsLayer = Context.GetAncestor<WmsLayer>();
			// Until the capability handshake completes, the item takes no space.
			if (!wmsLayer.HasCachedCapabilities() || !wmsLayer.IsValid) {
				return size;
			}
			float baseFontSize = itemBox.FontSize;
			SfFontStyle fontStyle = itemBox.FontWeight == Elteno.Dxp.Framework.Styles.FontWeight.Bold ? SfFontStyle.Bold : SfFontStyle.Regular;
			var labelFont = FontInfo.SafeCreateCachedFont(itemBox.FontFamily, baseFontSize, fontStyle, SfGraphicsUnit.Pixel);
			// This reverse order must match OnPick and OnRender so that measured, hit-tested and
			// drawn rows line up.
			var enumerable = wmsLayer.Sublayers.Reverse();
			foreach (WmsSublayer sublayer in enumerable) {
				SfImage image = RequestImageForSubLayer(sublayer, wmsLayer);
				string title = sublayer.Name;
				// The title comes from the server description when its name matches exactly;
				// otherwise the raw sublayer name is kept.
				WebMapServiceLayerDescription wmsLayerDescription = wmsLayer.EnumerateAvailableSublayers()
					.FirstOrDefault(l => l.Name != null && l.Name.EqualsOrdinal(sublayer.Name));
				if (wmsLayerDescription != null) {
					title = wmsLayerDescription.Title;
				}
				Size labelSize = graphics.MeasureString(title, labelFont).ToSize();
				size.Width = Math.Max(labelSize.Width + TitlePadding, size.Width);
				// Title row height, the same value OnRender uses as padding. For a 12 px font it
				// is 12 + 4 + 5 = 21 px.
				size.Height += Convert.ToInt16(baseFontSize) + Convert.ToInt16(baseFontSize / 3) + TitlePadding;
				if (image != null) {
					// The image is only measured here, so it is disposed right away.
					using (image) {
						size.Width = Math.Max(image.Size.Width, size.Width);
						size.Height = size.Height + image.Size.Height;
					}
				}
			}
			return size;
		}

		internal override object OnPick(LegendViewContext viewContext, Point point) {
			WmsLayer wmsLayer = Context.GetAncestor<WmsLayer>();
			// Do not do labels of we have not completed the Wms handshake for capabilities
			int imageHeight = 0;
			// Without capabilities, the tooltip falls back to the layer title.
			if (!wmsLayer.HasCachedCapabilities() || !wmsLayer.IsValid) {
				return new RenderedLabel(new Rectangle(point, Size.Empty), wmsLayer.Title);
			}

			var enumerable = wmsLayer.Sublayers.Reverse();
			foreach (WmsSublayer sublayer in enumerable) {
				SfImage image = RequestImageForSubLayer(sublayer, wmsLayer);
				WebMapServiceLayerDescription wmsLayerDescription = wmsLayer.EnumerateAvailableSublayers()
					.FirstOrDefault(l => l.Name != null && l.Name.EqualsOrdinal(sublayer.Name));
				// Rows with no image or no description add nothing to the running height. Only
				// image heights accumulate, and the title lines are not counted.
				if (image != null && wmsLayerDescription != null) {
					using (image) {
						// only return a rendered label if it is over the image and not over the string.
						// Otherwise tooltip will show that it is over the image
						if (point.Y <= imageHeight + image.Size.Height) {
							return new RenderedLabel(new Rectangle(point, Size.Empty), wmsLayerDescription.Title ?? String.Empty);
						}
						// Moves the threshold past this image before the next sublayer is tested.
						imageHeight += image.Size.Height;
					}
				}
			}
			// A point below every counted image, or a layer with no images, reports the layer
			// title.
			return new RenderedLabel(new Rectangle(point, Size.Empty), wmsLayer.Title);
		}

		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox) {
			int imageHeight = 0;//The total height of the images
			WmsLayer wmsLayer = Context.GetAncestor<WmsLayer>();
			if (!wmsLayer.HasCachedCapabilities() || !wmsLayer.IsValid) {
				return;
			}
			SfFontStyle fontStyle = itemBox.FontWeight == Elteno.Dxp.Framework.Styles.FontWeight.Bold ? SfFontStyle.Bold : SfFontStyle.Regular;
			float baseFontSize = itemBox.FontSize;
			var labelFont = FontInfo.SafeCreateCachedFont(itemBox.FontFamily, baseFontSize, fontStyle, SfGraphicsUnit.Pixel);
			using (SfSolidBrush brush = new SfSolidBrush(itemBox.Color.ToColor())) {
				var enumerable = wmsLayer.Sublayers.Reverse();
				foreach (WmsSublayer sublayer in enumerable) {
					SfImage image = RequestImageForSubLayer(sublayer, wmsLayer);
					// Same title row height as in OnGetPreferredSize, for example 21 px for a 12
					// px font.
					int padding = Convert.ToInt16(baseFontSize) + Convert.ToInt16(baseFontSize / 3) + TitlePadding;
					string title = sublayer.Name;
					WebMapServiceLayerDescription wmsLayerDescription = wmsLayer.EnumerateAvailableSublayers()
						.FirstOrDefault(l => l.Name != null && l.Name.EqualsOrdinal(sublayer.Name));
					if (wmsLayerDescription != null) {
						title = wmsLayerDescription.Title;
					}
					// imageHeight is the running offset of all earlier rows, so each title is
					// drawn at the top of its own row.
					graphics.DrawString(title, labelFont, brush, bounds.X, bounds.Y+imageHeight);
					if (image == null) {
						// A row without an image takes only the title height.
						imageHeight += padding;
					} else {
						using (image) {
							// The image starts padding minus TitlePadding below the row top, just
							// under the title text. With a 12 px font and imageHeight 0, it begins
							// 16 px below bounds.Y.
							Rectangle destiantionRect = new Rectangle(bounds.X, bounds.Y + imageHeight + padding - TitlePadding, image.Width, image.Height);
							Rectangle sourceRect = new Rectangle(0, 0, image.Width, image.Height);
							graphics.DrawImage(image, destiantionRect, sourceRect);
							imageHeight += image.Size.Height + padding;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null before capabilities are ready; GetSubItemGroups treats that the same as an
		/// empty list.
		/// </summary>
		private List<Box> CreateSubItems(Box subItemGroupBox) {
			WmsLayer wmsLayer = Context.GetAncestor<WmsLayer>();
			if (!wmsLayer.HasCachedCapabilities() || !wmsLayer.IsValid) {
				return null;
			}
			List<Box> subItems = new List<Box>();
			var enumerable = wmsLayer.Sublayers.Reverse();
			foreach (WmsSublayer subLayer in enumerable) {
				WmsInfo wmsInfo;
				using (SfImage image = RequestImageForSubLayer(subLayer, wmsLayer)) {
					wmsInfo = new WmsInfo();
					wmsInfo.Description = wmsLayer.EnumerateAvailableSublayers()
						.FirstOrDefault(l => l.Name != null && l.Name.EqualsOrdinal(subLayer.Name));
					// The image is turned into an embedded URL before the using block disposes it,
					// so the row keeps only the URL and size.
					wmsInfo.ImgUrl = image?.ToEmbeddedImageUrl(false);
					wmsInfo.ImgSize = image?.Size ?? Size.Empty;
					wmsInfo.Label = wmsInfo.Description?.Title;
					Box itemBox;
					JsonBundle jsonBundle = new JsonBundle();
					// A sublayer whose legend image cannot be loaded becomes a dimmed text-only
					// row. Otherwise an icon box is paired with the label in the sub-image layout.
					if (image == null) {
						itemBox = new TextValueBox(ContainmentModel.SubItem, subItemGroupBox, wmsInfo.Label);
						jsonBundle["dimmed"] = true;
					} else {
						itemBox = new IconTextBox(ContainmentModel.SubItem, subItemGroupBox, p => new WmsIconBox(p, wmsInfo),
							p => new TextValueBox(p, wmsInfo.Label), IconTextBox.Layout.SubImg);
						jsonBundle["colorpicker"] = false;
						jsonBundle["hasSubImage"] = true;
						jsonBundle["dimmed"] = false;
					}
					jsonBundle["legendName"] = wmsInfo.Label;
					jsonBundle["hasIcon"] = false;
					// The style name keys the row on the client and can be empty when the server's
					// first style is used.
					jsonBundle["key"] = subLayer.StyleName;
					jsonBundle["type"] = "Wms";
					itemBox.Tag = jsonBundle;
					itemBox.Data = wmsInfo.Label;
					subItems.Add(itemBox);
				}
			}
			return subItems;
		}

		IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper,
			bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext) {

			VerticalSequenceContainerBox subItemGroupsBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);

			// Only a non-empty list is added, so pseudo-classes are assigned only when rows exist.
			var boxes = CreateSubItems(subItemGroupsBox);
			if (boxes != null && boxes.Count >= 1) {
				subItemGroupsBox.AddChildren(boxes);
				subItemGroupsBox.AssignPseudoClassesInSubtree();
			}
			// The group box is yielded even when empty, so callers always receive exactly one
			// group.
			yield return subItemGroupsBox;
		}

		/// <summary>
		/// This method is used to request the image for a specific wms style
		/// </summary>
		private SfImage RequestImageForSubLayer(WmsSublayer sublayer, WmsLayer wmsLayer) {
			// get style image url
			var styleOutput = wmsLayer.EnumerateAvailableSublayers()
				.FirstOrDefault(l => l.Name != null && l.Name.EqualsOrdinal(sublayer.Name));
			if (styleOutput == null || styleOutput.Style == null) {
				return null;
			}

			// An empty style name selects the first style the server lists. Otherwise the style is
			// matched by exact ordinal name, and a miss yields no image.
			WebMapServiceStyle style = String.IsNullOrEmpty(sublayer.StyleName) ? styleOutput.Style.FirstOrDefault() : 
				styleOutput.Style.FirstOrDefault(s => s.Name != null && s.Name.EqualsOrdinal(sublayer.StyleName));
			if (style == null || style.LegendUrl == null) {
				return null;
			}
			SfImage realImage;
			Exception realException;

			ImageFromUrlService imageService = Context.GetService<ImageFromUrlService>();
			// On failure the URL is logged at debug level and null is returned, so callers render
			// the row without an image.
			if (imageService.TryGetImageFromUrl(new Uri(style.LegendUrl.OnlineResource.Url), out realImage, out realException)) {
				// Return the real image
				return realImage;
			}
			if (Logger.IsDebugEnabled) {
				Logger.Debug("Failed to load Wms legend image from url \"" + style.LegendUrl.OnlineResource.Url + "\".");
			}
			return null;
		}

		/// <summary>
		/// One instance is shared by the text box and icon box of a row and is read when the icon
		/// serializes.
		/// </summary>
		class WmsInfo {
			public WebMapServiceLayerDescription Description { get; set; }
			public Size ImgSize { get; set; }
			public String ImgUrl { get; set; }
			public String Label { get; set; }
		}

		class WmsIconBox : Box {
			public WmsIconBox(Box parent, WmsInfo wmsInfo) : base(ContainmentModel.Icon, parent) {
				WmsInfo = wmsInfo;
			}
			public WmsInfo WmsInfo { get; private set; }

			/// <summary>
			/// Adds the embedded image URL and its size to the client bundle after the base fields.
			/// </summary>
			protected override void AppendToBundle(JsonBundle bundle, bool includeClasses) {
				base.AppendToBundle(bundle, includeClasses);
				bundle["src"] = WmsInfo.ImgUrl;
				bundle["size"] = WmsInfo.ImgSize.ToBundle();
			}
		}
	}
}
