/*
 * Helpers for drawing trellis headers and boxes, counting header levels and creating the layer
 * manager. RenderHeader draws one text per hierarchy level inside a boxed rectangle. It also
 * records a tooltip label, which assumes a render has already created renderedLabels.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Font=Elteno.Dxp.Drawing.SfFont;
using Brush=Elteno.Dxp.Drawing.SfBrush;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal sealed partial class Plot2dLayout
	{
		private void RenderHeader(RenderContext ctx, IBoxStyle style, RectangleF rectangle, string text, bool horizontal)
		{
			// Wraps the single text in an array and draws it as a one-level header.
			RenderHeader(ctx, style, rectangle, new[] { text }, horizontal);
		}

		private static int HeaderLevelCount(IDataAxis axis)
		{
            // An axis without a row mapper has no levels, so headers for it take a span of 0.
            if (axis.Categorical.RowMapper == null)
                return 0;

			return axis.Categorical.RowMapper.LevelCount;
		}

		internal Size RemainingSizeUntilAutoHide
		{
			get
			{
				if (this.pageLayout == null)
				{
					return Size.Empty;
				}

				// The grid size minus the grid counts, the 50 pixel auto-hide minimum and 1; e.g.
				// a width of 300 with 3 columns gives 300 - 3 - 50 - 1 = 246. Before any layout it
				// is empty.
				return new Size(this.pageLayout.TrellisPanelsSize.Width - this.trellis.GetColumnCount() - minimumTrellisPanelSpan - 1, this.pageLayout.TrellisPanelsSize.Height - this.trellis.GetRowCount() - minimumTrellisPanelSpan - 1);
			}
		}

		private void RenderHeader(RenderContext ctx, IBoxStyle style, RectangleF rectangle, string[] texts, bool horizontal)
		{
			// Empty rectangles, such as the placeholder in joined headers, are skipped.
			if (rectangle.Height <= 0 || rectangle.Width <= 0)
			{
				return;
			}

			RectangleF clip = rectangle;
			// The clip is 1 pixel larger on each side, so the border lines on the rectangle's edge
			// are not cut off.
			clip.Inflate(1, 1);
			using (ctx.UseClip(clip, false, true))
			{
				RenderTrellisBox(ctx, style, rectangle);

				Font font = style.CreateCachedFont();
				using (ctx.UseFont(font))
				using (ctx.UseNewStringFormat(true))
				{
					ctx.StringFormat.Alignment = SfStringAlignment.Center;
					ctx.StringFormat.Trimming = SfStringTrimming.Word;
					// NoWrap keeps each level on one line, and word trimming shortens text that
					// does not fit.
					ctx.StringFormat.FormatFlags = ctx.StringFormat.FormatFlags | SfStringFormatFlags.NoWrap;

					// Each level gets one slot the height of the header font, truncated to whole
					// pixels.
					int levelHeight = (int)ctx.HeightOfFont(this.trellis.HeaderFontInternal);
					for (int i = 0; i < texts.Length; i++)
					{
						// if horizontal the labels go under each other on the top
						// if vertical the labels go sideways to the right of each other.
						RectangleF levelRect = horizontal ? new RectangleF(rectangle.X, rectangle.Y + i * levelHeight, rectangle.Width, levelHeight) : new RectangleF(rectangle.Right - (i + 1) * levelHeight, rectangle.Y, levelHeight, rectangle.Height);
						// Vertical headers place levels from the right edge inward: with a right
						// edge of 200 and 15 pixel levels, level 0 starts at 185 and level 1 at
						// 170.
						RenderString(texts[i], levelRect, horizontal, ctx, style);
					}
					string joinedString = String.Join(Environment.NewLine, texts);
					// One tooltip covers the whole header, with the level texts joined by
					// newlines.
					renderedLabels.Add(RenderedLabel.CreateWithLongTooltip(rectangle, joinedString));
				}
			}
		}

		private static void RenderString(string text, RectangleF rect, bool horizontal, RenderContext ctx, IBoxStyle style)
		{
			// Null or empty texts leave their slot blank.
			if (String.IsNullOrEmpty(text))
			{
				return;
			}

			if (horizontal)
			{
				ctx.DrawString(style.Color, text, rect);
				return;
			}

			ctx.DrawVerticalString(style.Color, text, rect, false);
		}

		private static void RenderTrellisBox(RenderContext ctx, IBoxStyle style, RectangleF rectangle)
		{
			// A style with no fill brush draws only the border, which always uses the right border
			// color.
			using (Brush brush = style.CreateFillBrush(rectangle))
			{
				if (brush != null)
				{
					ctx.FillRectangle(brush, rectangle);
				}
			}
			ctx.DrawRectangle(style.BorderRightColor, rectangle);
		}

		private void SetPanelYMappers(Plot2dPanel panel)
		{
			// Only called when a multi mapper provider is set, which AddPanel checks.
			this.primaryYMultiMapperProvider.SetMappers(panel);
		}

		private void CreateLayerManager(VisualizationIssueCollection issues)
		{
			// Without a TrellisVisualization service, layerManager keeps whatever value it held
			// before.
			TrellisVisualization vis = trellis.Context.GetService<TrellisVisualization>();
			if (vis != null)
			{
				layerManager = vis.CreateLayerManager(issues);
			}
		}
	}
}
