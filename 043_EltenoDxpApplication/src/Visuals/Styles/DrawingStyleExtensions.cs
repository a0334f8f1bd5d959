/*
 * Extension helpers that derive HTML class lists for styled elements and draw boxes with
 * SfGraphics. DrawSubTree walks the tree depth-first and calls the given render delegate on each
 * box before its children. DrawBox paints the box through a StyledTextBox, then adds a colour icon
 * for colour boxes and any text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	internal static class DrawingStyleExtensions
	{


		// ReSharper disable once UnusedMember.Global
		public static IEnumerable<string> GetHtmlCssClasses(this IStyledElement element)
		{
			// For an element named "button" with class "main", this yields "sf-element",
			// "sf-element-button", then "sfc-main", and "sfc-style-root" when the element is a
			// style root.
			yield return CssStyleExtensions.ElementCssClass;
			yield return CssStyleExtensions.ElementCssPrefix + element.Name;
			if (element.IsStyleRoot)
				yield return CssStyleExtensions.StyleRootCssClass;

			foreach (string cls in element.EnumerateClasses())
				yield return "sfc-" + cls;

			foreach (string pcls in element.EnumeratePseudoClasses())
				yield return "sfpc-" + pcls;
		}

		public static int GetFontHeight(this IBoxStyle style)
		{
			return FontHeightCache.GetHeight(style.ToFontQuery());
		}

		public static void DrawBackground(this IBoxStyle style, RenderContext ctx, RectangleF rectangle)
		{
			using SfBrush brush = style.CreateFillBrush(Rectangle.Round(rectangle));
			if (brush != null)
				ctx.FillRectangle(brush, rectangle);
		}

		public static SfPen CreateStrokePen(this Shape shape)
		{
			// Returns null for a zero width or when no stroke colour is found, so callers must
			// handle null.
			if (shape.StrokeWidth == 0)
				return null;

			if (shape.TryGetStrokeColor(out ColorInfo color))
				return new SfPen(color.ToColor(), shape.StrokeWidth)
					   {
							EndCap = SfLineCap.Round,
							StartCap = SfLineCap.Round
					   };

			return null;
		}

		public static void DrawColorBoxIcon(ColorBox box, SfGraphics g)
		{
			var bounds = box.GetGlobalInnerBounds();
			// Shrinking by one pixel keeps the ellipse outline inside the bounds; boxes under one
			// pixel are skipped.
			bounds.Width -= 1;
			bounds.Height -= 1;
			if (bounds.Width < 1 || bounds.Height < 1)
				return;

			var col = box.ColorValue;
			// The outline uses the fill colour with its RGB channels scaled to 75%.
			var borderCol = col.MultiplyRgb(0.75f);
			using var brush = new SfSolidBrush(col.ToColor());
			using var pen = new SfPen(borderCol.ToColor());
			g.FillEllipse(brush, bounds);
			g.DrawEllipse(pen, bounds);
		}


		public static void DrawBox(this Box box, SfGraphics g, string text = null)
		{
			var styledTextBox = new StyledTextBox(box);
			styledTextBox.Bounds = box.GetGlobalBounds();
			styledTextBox.DrawBox(g);

			if (box is ColorBox cbox)
			{
				DrawColorBoxIcon(cbox, g);
			}

			// A TextValueBox always replaces the text argument with its own value.
			if (box is TextValueBox tbox)
				text = tbox.Value;

			if (text != null)
				styledTextBox.Text = text;

			// An empty string is assigned but not drawn.
			if (!string.IsNullOrEmpty(text))
				styledTextBox.DrawText(g);

		}


		/// <summary>
		/// Draws this box and has its children draw themselves.
		/// </summary>
		public static void DrawSubTree(this Box box, SfGraphics graphics, Action<Box, SfGraphics> render)
		{
			render(box, graphics);

			foreach (Box child in box.EnumerateChildren())
				child.DrawSubTree(graphics, render);

		}

	}
}
