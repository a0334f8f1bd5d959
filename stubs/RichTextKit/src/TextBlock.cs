// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using System;
using System.Collections.Generic;
using System.Text;
using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// A block of styled text laid out on Skia: lines break at spaces (or inside a word too long
	/// for a line) to fit MaxWidth and at line feeds; MaxLines and MaxHeight drop the lines past
	/// them, which marks the block Truncated and, with EllipsisEnabled, ends the last shown line
	/// with an ellipsis. Characters the style's typeface lacks are drawn with the typeface
	/// FontFallback.CharacterMatcher finds. Layout runs again on the first read after a change.
	/// </summary>
	public class TextBlock
	{
		private const string Ellipsis = "\u2026";

		private readonly List<(string Text, IStyle Style)> texts = new List<(string, IStyle)>();
		private readonly List<Line> lines = new List<Line>();
		private float? maxWidth;
		private float? maxHeight;
		private int? maxLines;
		private bool ellipsisEnabled = true;
		private bool lineLimit;
		private TextAlignment alignment = TextAlignment.Auto;
		private bool laidOut;
		private bool truncated;
		private float measuredWidth;
		private float measuredHeight;
		private int measuredLength;

		/// <summary>
		/// Null means no limit.
		/// </summary>
		public float? MaxWidth { get => maxWidth; set { maxWidth = value; laidOut = false; } }

		/// <summary>
		/// Null means no limit; a line that would end below it is dropped.
		/// </summary>
		public float? MaxHeight { get => maxHeight; set { maxHeight = value; laidOut = false; } }

		public int? MaxLines { get => maxLines; set { maxLines = value; laidOut = false; } }

		public bool EllipsisEnabled { get => ellipsisEnabled; set { ellipsisEnabled = value; laidOut = false; } }

		/// <summary>
		/// Keeps every line inside MaxHeight; set by callers that want only whole lines shown.
		/// </summary>
		public bool LineLimit { get => lineLimit; set { lineLimit = value; laidOut = false; } }

		public TextAlignment Alignment { get => alignment; set { alignment = value; laidOut = false; } }

		public float MeasuredWidth { get { Layout(); return measuredWidth; } }

		public float MeasuredHeight { get { Layout(); return measuredHeight; } }

		/// <summary>
		/// How many characters of the text the shown lines hold.
		/// </summary>
		public int MeasuredLength { get { Layout(); return measuredLength; } }

		public int LineCount { get { Layout(); return lines.Count; } }

		/// <summary>
		/// True when lines were dropped for MaxLines or MaxHeight.
		/// </summary>
		public bool Truncated { get { Layout(); return truncated; } }

		public void AddText(string text, IStyle style)
		{
			texts.Add((text ?? string.Empty, style));
			laidOut = false;
		}

		public void Clear()
		{
			texts.Clear();
			laidOut = false;
		}

		/// <summary>
		/// Draws the shown lines with the block's top left corner at position.
		/// </summary>
		public void Paint(SKCanvas canvas, SKPoint position, TextPaintOptions options = null)
		{
			Layout();
			var edging = options?.Edging ?? SKFontEdging.Antialias;
			foreach (var line in lines)
			{
				var x = position.X + line.X;
				var baseline = position.Y + line.Top + line.Ascent;
				foreach (var run in line.Runs)
				{
					using (var font = new SKFont(run.Typeface, run.Style.FontSize) { Edging = edging, Subpixel = true })
					using (var paint = new SKPaint { Color = run.Style.TextColor, IsAntialias = edging != SKFontEdging.Alias })
					{
						canvas.DrawText(run.Text, x, baseline, font, paint);
						var thickness = Math.Max(1f, run.Style.FontSize / 14f);
						paint.StrokeWidth = thickness;
						if (run.Style.Underline != UnderlineStyle.None)
						{
							var y = baseline + (font.Metrics.UnderlinePosition ?? thickness * 1.5f);
							canvas.DrawLine(x, y, x + run.Width, y, paint);
						}

						if (run.Style.StrikeThrough != StrikeThroughStyle.None)
						{
							var y = baseline + (font.Metrics.StrikeoutPosition ?? -run.Style.FontSize * 0.3f);
							canvas.DrawLine(x, y, x + run.Width, y, paint);
						}
					}

					x += run.Width;
				}
			}
		}

		private void Layout()
		{
			if (laidOut)
			{
				return;
			}

			laidOut = true;
			lines.Clear();
			truncated = false;

			var glyphs = Shape();
			var allLines = BreakLines(glyphs);

			float top = 0;
			foreach (var line in allLines)
			{
				var fitsLines = maxLines == null || lines.Count < maxLines.Value;
				var fitsHeight = maxHeight == null || top + line.Height <= maxHeight.Value + 0.001f;
				if (!fitsLines || !fitsHeight)
				{
					truncated = true;
					break;
				}

				line.Top = top;
				top += line.Height;
				lines.Add(line);
			}

			if (truncated && ellipsisEnabled && lines.Count > 0)
			{
				AddEllipsis(lines[lines.Count - 1]);
			}

			measuredHeight = top;
			measuredWidth = 0;
			measuredLength = 0;
			foreach (var line in lines)
			{
				measuredWidth = Math.Max(measuredWidth, line.Width);
				measuredLength += line.Length;
			}

			var boxWidth = maxWidth ?? measuredWidth;
			foreach (var line in lines)
			{
				line.X = alignment switch
				{
					TextAlignment.Center => (boxWidth - line.Width) / 2,
					TextAlignment.Right => boxWidth - line.Width,
					_ => 0,
				};
			}
		}

		/// <summary>
		/// One entry a code point: its text, style, typeface (fallback included) and advance.
		/// </summary>
		private List<Glyph> Shape()
		{
			var result = new List<Glyph>();
			foreach (var (text, style) in texts)
			{
				var typeface = FontMapper.Default.TypefaceFromStyle(style, false) ?? SKTypeface.Default;
				for (var i = 0; i < text.Length; i++)
				{
					var length = char.IsSurrogatePair(text, i) ? 2 : 1;
					var codepoint = char.ConvertToUtf32(text, i);
					var face = typeface;
					if (!char.IsWhiteSpace(text, i) && typeface.GetGlyph(codepoint) == 0)
					{
						var slant = style.FontItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
						face = FontFallback.CharacterMatcher?.MatchCharacter(style.FontFamily, style.FontWeight, (int)style.FontWidth, slant, null, codepoint) ?? typeface;
					}

					var piece = text.Substring(i, length);
					float advance;
					using (var font = new SKFont(face, style.FontSize) { Subpixel = true })
					{
						advance = piece == "\n" || piece == "\r" ? 0 : font.MeasureText(piece);
					}

					result.Add(new Glyph(piece, style, face, advance));
					i += length - 1;
				}
			}

			return result;
		}

		private List<Line> BreakLines(List<Glyph> glyphs)
		{
			var result = new List<Line>();
			var limit = maxWidth ?? float.PositiveInfinity;
			var start = 0;
			while (start < glyphs.Count || (start == 0 && result.Count == 0))
			{
				float width = 0;
				var end = start;
				var lastBreak = -1;
				var hardBreak = false;
				while (end < glyphs.Count)
				{
					var g = glyphs[end];
					if (g.Text == "\n")
					{
						hardBreak = true;
						break;
					}

					if (g.Text == " " || g.Text == "\t")
					{
						lastBreak = end;
					}
					else if (width + g.Advance > limit && end > start)
					{
						break;
					}

					width += g.Advance;
					end++;
				}

				var next = end;
				if (!hardBreak && end < glyphs.Count)
				{
					if (lastBreak >= start)
					{
						// Break after the last space; the space stays on this line but adds no width.
						end = lastBreak;
						next = lastBreak + 1;
					}
				}
				else if (hardBreak)
				{
					next = end + 1;
				}

				result.Add(MakeLine(glyphs, start, end, next - start));
				start = next;
				if (start >= glyphs.Count && hardBreak)
				{
					// A line feed at the very end starts an empty last line.
					result.Add(MakeLine(glyphs, start, start, 0, glyphs.Count > 0 ? glyphs[glyphs.Count - 1].Style : null));
					break;
				}

				if (glyphs.Count == 0)
				{
					break;
				}
			}

			return result;
		}

		private Line MakeLine(List<Glyph> glyphs, int start, int end, int consumed, IStyle emptyStyle = null)
		{
			var line = new Line { Length = 0 };
			for (var i = start; i < start + consumed && i < glyphs.Count; i++)
			{
				line.Length += glyphs[i].Text.Length;
			}

			Run run = null;
			for (var i = start; i < end; i++)
			{
				var g = glyphs[i];
				if (g.Text == "\r")
				{
					continue;
				}

				if (run == null || run.Typeface != g.Typeface || run.Style != g.Style)
				{
					run = new Run { Style = g.Style, Typeface = g.Typeface };
					line.Runs.Add(run);
				}

				run.Builder.Append(g.Text);
				run.Width += g.Advance;
			}

			// Trailing spaces don't count toward the line's width.
			while (line.Runs.Count > 0)
			{
				var last = line.Runs[line.Runs.Count - 1];
				var text = last.Text;
				var trimmed = text.TrimEnd(' ', '\t');
				if (trimmed.Length == text.Length)
				{
					break;
				}

				using (var font = new SKFont(last.Typeface, last.Style.FontSize) { Subpixel = true })
				{
					last.Builder.Length = trimmed.Length;
					last.Width = font.MeasureText(trimmed);
				}

				if (trimmed.Length > 0)
				{
					break;
				}

				line.Runs.RemoveAt(line.Runs.Count - 1);
			}

			foreach (var r in line.Runs)
			{
				line.Width += r.Width;
			}

			SetMetrics(line, emptyStyle ?? (start < glyphs.Count ? glyphs[Math.Min(start, glyphs.Count - 1)].Style : (texts.Count > 0 ? texts[0].Style : null)));
			return line;
		}

		private static void SetMetrics(Line line, IStyle fallbackStyle)
		{
			float ascent = 0, descent = 0, gap = 0;
			var any = false;
			foreach (var run in line.Runs)
			{
				var m = FontMetricsMapper.Default.GetVerticalMetrics(run.Typeface, run.Style.FontSize);
				ascent = Math.Min(ascent, m.Ascent);
				descent = Math.Max(descent, m.Descent);
				gap = Math.Max(gap, m.LineGap);
				any = true;
			}

			if (!any && fallbackStyle != null)
			{
				var typeface = FontMapper.Default.TypefaceFromStyle(fallbackStyle, false) ?? SKTypeface.Default;
				var m = FontMetricsMapper.Default.GetVerticalMetrics(typeface, fallbackStyle.FontSize);
				ascent = m.Ascent;
				descent = m.Descent;
				gap = m.LineGap;
			}

			line.Ascent = -ascent;
			line.Height = -ascent + descent + gap;
		}

		/// <summary>
		/// Ends the line with an ellipsis, dropping characters from its end until it fits.
		/// </summary>
		private void AddEllipsis(Line line)
		{
			if (line.Runs.Count == 0)
			{
				return;
			}

			var last = line.Runs[line.Runs.Count - 1];
			using (var font = new SKFont(last.Typeface, last.Style.FontSize) { Subpixel = true })
			{
				var ellipsisWidth = font.MeasureText(Ellipsis);
				var limit = maxWidth ?? float.PositiveInfinity;
				while (line.Runs.Count > 0 && line.Width + ellipsisWidth > limit)
				{
					last = line.Runs[line.Runs.Count - 1];
					if (last.Builder.Length == 0)
					{
						line.Runs.RemoveAt(line.Runs.Count - 1);
						continue;
					}

					var cut = last.Builder.Length >= 2 && char.IsLowSurrogate(last.Builder[last.Builder.Length - 1]) ? 2 : 1;
					last.Builder.Length -= cut;
					line.Length -= cut;
					line.Width -= last.Width;
					using (var runFont = new SKFont(last.Typeface, last.Style.FontSize) { Subpixel = true })
					{
						last.Width = runFont.MeasureText(last.Text);
					}

					line.Width += last.Width;
				}

				if (line.Runs.Count == 0)
				{
					return;
				}

				last = line.Runs[line.Runs.Count - 1];
				last.Builder.Append(Ellipsis);
				last.Width += ellipsisWidth;
				line.Width += ellipsisWidth;
			}
		}

		private sealed class Glyph
		{
			public Glyph(string text, IStyle style, SKTypeface typeface, float advance)
			{
				Text = text;
				Style = style;
				Typeface = typeface;
				Advance = advance;
			}

			public string Text { get; }
			public IStyle Style { get; }
			public SKTypeface Typeface { get; }
			public float Advance { get; }
		}

		private sealed class Run
		{
			public StringBuilder Builder { get; } = new StringBuilder();
			public string Text => Builder.ToString();
			public IStyle Style { get; set; }
			public SKTypeface Typeface { get; set; }
			public float Width { get; set; }
		}

		private sealed class Line
		{
			public List<Run> Runs { get; } = new List<Run>();
			public float Width { get; set; }
			public float Height { get; set; }
			public float Ascent { get; set; }
			public float Top { get; set; }
			public float X { get; set; }
			public int Length { get; set; }
		}
	}
}
