/*
 * Builds legend sub-items that pair an icon (a line sample or a marker shape) with a text label,
 * writes the icon data into JSON bundles, and draws a laid-out section of these items. The
 * Create*SubItems methods build at most maxSubItems + 1 boxes and hand them to
 * LegendItem.TruncateSubItems. RenderSubItemSection places the section at the top-left of the
 * bounds, lays it out, and draws each box. While drawing it refills the view context's Details
 * list with the label regions used for hit testing, and paints the icons. Each item box carries
 * its ShapeInfo or LineAttributes in Data, which is how rendering tells the item kinds apart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal static class LegendShapeUtilities
	{
		[DoNotUseOutsideAssembly]
		internal class LineIconBox : Box
		{
			public LineIconBox(Box parent, LineAttributes lineAttributes) : base(ContainmentModel.Icon, parent)
			{
				LineAttributes = lineAttributes;
			}

			public LineAttributes LineAttributes { get; private set; }

			/// <summary>
			/// A line icon is two font heights wide and one tall, so a 12-pixel font gives a 24x12
			/// sample.
			/// </summary>
			public override Size GetPreferredInnerSize(Size proposedInnerSize)
			{
				var h = this.GetFontHeight();
				return new Size(2 * h, h);
			}

			protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
			{
				base.AppendToBundle(bundle, includeClasses);

				// Adds the line's CSS color, style and width after the base fields, so both kinds
				// of data reach the same bundle.
				bundle["currentColor"] = LineAttributes.Color.ToCssColor();
				bundle["lineStyle"] = LineAttributes.LineStyle;
				bundle["lineWidth"] = LineAttributes.Width;
			}
		}

		[DoNotUseOutsideAssembly]
		internal class ShapeIconBox : Box
		{
			public ShapeIconBox(Box parent, ShapeInfo shapeInfo) : base(ContainmentModel.Icon, parent)
			{
				ShapeInfo = shapeInfo;
			}

			public ShapeInfo ShapeInfo { get; private set; }

			/// <summary>
			/// A shape icon is a square one font height on each side.
			/// </summary>
			public override Size GetPreferredInnerSize(Size proposedInnerSize)
			{
				var h = this.GetFontHeight();
				return new Size(h, h);
			}

			protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
			{
				base.AppendToBundle(bundle, includeClasses);

				// Sends the marker's SVG path, whether it is a solid marker, and its CSS color.
				bundle["svg"] = GetMarkerUrl(ShapeInfo.shape.MarkerType);
				bundle["solid"] = MarkerShape.IsSolid(ShapeInfo.shape.MarkerType);
				bundle["currentColor"] = ShapeInfo.color.ToCssColor();
			}
		}

		[DoNotUseOutsideAssembly]
		internal class LineAttributes
		{
			public ColorInfo Color;
			public string Label;
			public LineStyle LineStyle;
			public float Width;

			public LineAttributes(LineStyle lineStyle, float width, ColorInfo color, string label)
			{
				LineStyle = lineStyle;
				Width = width;
				Color = color;
				Label = label;
			}
		}

		public static Box CreateLineSubItem(Box subItemGroupBox, LineAttributes line)
		{
			// The icon and text factories get the new IconTextBox as their parent. Data is set to
			// the line so that RenderSubItemSection can recognize it and record its label.
			return new IconTextBox(ContainmentModel.SubItem, subItemGroupBox, p => new LineIconBox(p, line), p => new TextValueBox(p, line.Label), IconTextBox.Layout.Icon)
			{
				Data = line,
			};
		}

		public static IList<Box> CreateLineSubItems(Box subItemGroupBox, IEnumerable<LineAttributes> lineAttributes, int maxSubItems)
		{
			// Take(maxSubItems + 1) stops enumeration after one item past the limit;
			// LegendItem.TruncateSubItems then decides the final list.
			var subItems = lineAttributes.Take(maxSubItems + 1)
					.Select(line => CreateLineSubItem(subItemGroupBox, line))
					.ToList();

			return LegendItem.TruncateSubItems(subItemGroupBox, subItems, maxSubItems);
		}

		public static Box CreateShapeSubItem(Box subItemGroupBox, ShapeInfo shape)
		{
			// Unlike line items, shape items set SizeIconByText.
			return new IconTextBox(ContainmentModel.SubItem, subItemGroupBox,
				p => new ShapeIconBox(p, shape), 
				p => new TextValueBox(p, shape.text), 
				IconTextBox.Layout.Icon)
			{
				SizeIconByText = true,
				Data = shape,
			};
		}

		public static string GetMarkerUrl(MarkerType marker)
		{
			// The marker enum name is placed into the path with invariant formatting, giving
			// Images/Legend/Shapes/<name>.svg.
			return Localization.FormatInvariant("Images/Legend/Shapes/{0}.svg", marker.ToString());
		}

		public static JsonBundle GetMarkerBundle(MarkerType marker)
		{
			// The bundle holds the neutral palette marker color, the marker's numeric enum value
			// as id, and the same image path as GetMarkerUrl.
			return new JsonBundle()
			{
				["color"] = ColorPalette.NeutralMarkerColor.ToCssColor(),
				["id"] = (int)marker,
				["image"] = GetMarkerUrl(marker)
			};
		}

		public static IList<Box> CreateShapeSubItems(Box subItemGroupBox, IEnumerable<ShapeInfo> visibleShapes, int maxSubItems)
		{
			var markers = visibleShapes.Take(maxSubItems + 1)
				.Select(shape => CreateShapeSubItem(subItemGroupBox, shape))
				.ToList();
			return LegendItem.TruncateSubItems(subItemGroupBox, markers, maxSubItems);
		}

		public static void RenderSubItemSection(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, VerticalSequenceContainerBox subItemSectionBox)
		{
			// The explicit cast throws if the context is not a LegendViewContext<RenderedLabel>.
			// Clearing Details first means the list holds only the labels from this render.
			var labels = ((LegendViewContext<RenderedLabel>)viewContext).Details;
			labels.Clear();

			var clipSubBounds = bounds;

			subItemSectionBox.Position = new Point(bounds.Left, bounds.Top);
			subItemSectionBox.PositioningMethod = BoxPositioningMethod.Global;
			// Layout uses the bounds' width and a fixed height of 10000, so the height of the
			// bounds does not limit the layout.
			subItemSectionBox.PerformLayout(clipSubBounds.Width, 10000);

			subItemSectionBox.DrawSubTree(graphics, (box, g) =>
			{
				// Each box draws itself first; icons and label records are then added on top of
				// it.
				box.DrawBox(g);

				var textBox = box as IconTextBox;
				if (textBox != null)
				{
					// A shape item records its text bounds and icon bounds separately, along with
					// its ShapeInfo. A line item records only the bounds of the whole item and its
					// label.
					if (textBox.Data is ShapeInfo shapeInfo)
					{
						labels.Add(new RenderedLabel<ShapeInfo>(textBox.TextBox.GetGlobalBounds(), textBox.IconBox.GetGlobalBounds(), shapeInfo.text, shapeInfo));
					}
					if (textBox.Data is LineAttributes lineAttributes)
					{
						labels.Add(new RenderedLabel(textBox.GetGlobalBounds(), lineAttributes.Label));
					}
				}

				if (box is ShapeIconBox shapeIcon)
				{
					var iconBounds = shapeIcon.GetGlobalInnerBounds();
					DrawMarkerShape(g, shapeIcon.ShapeInfo.shape, iconBounds, shapeIcon.ShapeInfo.color);
				}

				if (box is LineIconBox lineIcon)
				{
					var iconBounds = lineIcon.GetGlobalInnerBounds();

					var lineAttributes = lineIcon.LineAttributes;
					// The line sample runs the full icon width at the icon's vertical middle, with
					// a size of zero height.
					var y = iconBounds.Top + iconBounds.Height / 2;
					var attributes = new DrawableItemAttributes(lineAttributes.Color, new PointF(iconBounds.Left, y),
						new SizeF(iconBounds.Width, 0));
					// A width of zero or less falls back to the default width for that line style.
					DrawLineStyle(graphics, lineAttributes.LineStyle, lineAttributes.Width > 0 ? lineAttributes.Width : LineStyleRenderer.GetDefaultWidth(lineAttributes.LineStyle), attributes);
				}
			});
		}

		private static void DrawLineStyle(SfGraphics g, LineStyle lineStyle, float width, DrawableItemAttributes attributes)
		{
			// The renderer is disposed as soon as this single line is drawn.
			using (var renderer = new LineStyleRenderer(lineStyle, width))
			{
				renderer.Render(g, attributes);
			}
		}

		private static void DrawMarkerShape(SfGraphics g, MarkerShape shape, RectangleF bounds, ColorInfo color)
		{
			// The height is reduced by one before centering, and the marker takes 90% of that. For
			// example, a height of 12 becomes 11, the marker size is 9.9, and the center sits 5.5
			// below the top.
			bounds.Height -= 1;

			var x = bounds.Left + (bounds.Width) / 2.0f;
			var y = bounds.Top + (bounds.Height) / 2.0f;
			var size = .9f * bounds.Height;

			var attributes = new DrawableItemAttributes(color, new PointF(x, y), new SizeF(size, size));
			var renderer = new MarkerShapeRenderer(shape);
			renderer.Render(g, attributes, bounds);
		}
	}
}
