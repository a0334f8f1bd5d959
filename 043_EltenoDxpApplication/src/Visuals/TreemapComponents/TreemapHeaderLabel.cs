/*
 * Holds one header label's text, font, color and bounds, and draws the text centered with ellipsis
 * inside those bounds. GetPreferredSize measures the text and keeps that size, which IsClipped
 * then compares with the bounds. Until GetPreferredSize has run, the kept size is zero.
 */
using System;
using Elteno.Dxp.Drawing;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	[DoNotUseOutsideAssembly]
	internal sealed class TreemapHeaderLabel
	{
		#region Private members

		private string text;
		private SfFont font;
		private RectangleF bounds;
		private object tag;
		private ColorInfo textColor;
		private SizeF preferredSize;
		/// <summary>
		/// One string format is built lazily per thread and shared by every label on that thread,
		/// including callers that read it for their own measuring, such as the composite header's
		/// separator.
		/// </summary>
		[ThreadStatic]
		static SfStringFormat stringFormat;
		#endregion

		#region Constructor

		public TreemapHeaderLabel(string text, SfFont font, ColorInfo textColor)
		{
			this.text = text;
			this.font = font;
			this.textColor = textColor;
		}

		#endregion 

		#region Properties

		public string Text { get { return text; } }
		public ColorInfo TextColor { get { return textColor; } }
		public SfFont Font { get { return font; } }
		public SfStringFormat StringFormat
		{
			get
			{
				if (stringFormat == null)
				{
					stringFormat = EltenoStringFormat.CreateEltenoEllipsedText();
					stringFormat.SuppressDisposeTracking();
					stringFormat.Alignment = SfStringAlignment.Center;
					stringFormat.LineAlignment = SfStringAlignment.Center;
				}
				return stringFormat;
			}
		}

		public RectangleF Bounds
		{
			get
			{
				return bounds;
			}

			set
			{
				bounds = value;
			}
		}

		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public bool IsClipped
		{
			get
			{
				// Either dimension overflowing counts: a preferred width of 80 in bounds 60 wide
				// reports true even if the height fits.
				return preferredSize.Width > bounds.Width || preferredSize.Height > bounds.Height;
			}
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Get the preferred size to display the string in one line.
		/// </summary>
		/// <returns>The measured size of the text.</returns>
		public SizeF GetPreferredSize(RenderContext ctx)
		{
			using (ctx.UseFont(font))
			{
				preferredSize = ctx.MeasureString(text, 0.0f);
				return preferredSize;
			}
		}
		#endregion

		#region Rendering

		public void Render(RenderContext ctx)
		{
			using (ctx.UseFont(font))
			{
				using (ctx.UseStringFormat(StringFormat))
				{
					ctx.DrawString(textColor, text, bounds);
				}
			}
		}

		/// <summary>
		/// Adds underline to the font's existing style, so bold or italic stays. If building or
		/// using that font throws ArgumentException, the text is drawn again with the plain font,
		/// so the label still shows without the underline.
		/// </summary>
		public void RenderHighlight(RenderContext ctx)
		{
			using (ctx.UseNewStringFormat(false))
			{
				try
				{
					using (ctx.UseFont(Font.WithStyle(null, SfFontStyle.Underline | Font.Style)))
					{
						using (ctx.UseStringFormat(StringFormat))
						{
							ctx.DrawString(textColor, text, bounds);
						}
					}
				}
				catch (ArgumentException)
				{
					// Fallback on the original font - the world is a place where unexpected things can happen.
					using (ctx.UseFont(Font))
					{
						using (ctx.UseStringFormat(StringFormat))
						{
							ctx.DrawString(textColor, text, bounds);
						}
					}
				}
			}
		}

		#endregion
	}
}
