using System;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// Represents a single label
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ScatterMarkerLabelText : ScatterMarkerLabel
	{
		private readonly ColorInfo markerColor;
		private readonly AsyncValueRendererResult rendererResult;
		private readonly RenderContext renderContext;

		/// <summary>
		/// text doubles as the fetched flag: it stays null until AssertRendererResultFetched fills
		/// it, so it must never be set back to null once fetched.
		/// </summary>
		private string text;
		private bool truncated;
		private SizeF adaptedSize;

		/// <summary>
		/// Creates a new label
		/// </summary>
		/// <param name="markerX">The x coordinate of the label</param>
		/// <param name="markerY">The y coordinate of the label</param>
		/// <param name="markerSize">The diameter of the marker the label relates to</param>
		/// <param name="markerRowIndex">The index of the row the marker represents</param>
		/// <param name="interactive">True if the user will be able to drag the label, false otherwise</param>
		/// <param name="text">The text the label shows</param>
		/// <param name="layoutSize">The size of the label</param>
		/// <param name="markerIdentifier">The identifier of the marker related to the label</param>
		/// <param name="truncated">True if the label text is truncated, false otherwise</param>
		/// <param name="markerColor">The color of the marker the label relates to</param>
		/// <param name="markerLabelLayout">The calculated marker label layout</param>
		/// <param name="lastTiledMarkerSize">Size of the last marker painted in the element heat map last pass</param>
		public ScatterMarkerLabelText(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, string text, SizeF layoutSize, 
			LabelledMarkerIdentifier markerIdentifier, bool truncated, ColorInfo markerColor, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize)
			: base(markerX, markerY, markerSize, markerRowIndex, interactive, layoutSize, false, markerIdentifier, markerLabelLayout, lastTiledMarkerSize)
		{
			this.text = text;
			this.truncated = truncated;
			this.markerColor = markerColor;
			this.adaptedSize = layoutSize;
		}

		/// <summary>
		/// Creates a new label
		/// </summary>
		/// <param name="markerX">The x coordinate of the label</param>
		/// <param name="markerY">The y coordinate of the label</param>
		/// <param name="markerSize">The diameter of the marker the label relates to</param>
		/// <param name="markerRowIndex">The index of the row the marker represents</param>
		/// <param name="interactive">True if the user will be able to drag the label, false otherwise</param>
		/// <param name="rendererResult">The rendererer result that generates the text the label shows</param>
		/// <param name="layoutSize">The size of the label</param>
		/// <param name="markerIdentifier">The identifier of the marker related to the label</param>
		/// <param name="markerColor">The color of the marker the label relates to</param>
		/// <param name="markerLabelLayout">The calculated marker label layout</param>
		/// <param name="lastTiledMarkerSize">Size of the last marker painted in the element heat map last pass</param>
		/// <param name="renderContext">Render context</param>
		public ScatterMarkerLabelText(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, AsyncValueRendererResult rendererResult, SizeF layoutSize, 
			LabelledMarkerIdentifier markerIdentifier, ColorInfo markerColor, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize, RenderContext renderContext)
			: base(markerX, markerY, markerSize, markerRowIndex, interactive, layoutSize, false, markerIdentifier, markerLabelLayout, lastTiledMarkerSize)
		{
			// text is left null here so the renderer result is only waited on and measured the
			// first time Text, Truncated or the label size is read.
			this.rendererResult = rendererResult;
			this.markerColor = markerColor;
			this.renderContext = renderContext;
		}

		/// <summary>
		/// Returns true if this label is truncated.
		/// </summary>
		public bool Truncated
		{
			get
			{
				// Truncated is only computed during the fetch, so reading the field before it
				// would give the default false.
				AssertRendererResultFetched();
				return this.truncated;
			}
		}

		/// <summary>
		/// The shown text
		/// </summary>
		public string Text
		{
			get
			{
				AssertRendererResultFetched();
				return this.text;
			}
		}

		/// <summary>
		/// The scaled width of the tooltip,
		/// which is rounded up
		/// </summary>
		public override float LabelWidth
		{
			// Before the fetch adaptedSize is empty, so the size is only valid after the renderer
			// result has been read.
			get
			{
				AssertRendererResultFetched();
				return adaptedSize.Width;
			}
		}

		/// <summary>
		/// The scaled height of tooltip,
		/// which is rounded up.
		/// </summary>
		public override float LabelHeight
		{
			get
			{
				AssertRendererResultFetched();
				return adaptedSize.Height;
			}
		}

		/// <summary>
		/// Renders a marker label that uses the visual's style.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="box"></param>
		public override void Render(RenderContext ctx, Box box)
		{
			//Fetch a color for the border
			ColorInfo backgroundColor = box.GetBackgroundColorInHierarchy();
			ColorInfo textColor = box.Color;
			// The border sits 60% of the way from the background toward the text color, which
			// keeps it softer than the text.
			ColorInfo borderColor = ColorInfo.Interpolate(backgroundColor, textColor, 0.6);
			DrawLabel(ctx, borderColor, 1, box);
		}

		/// <summary>
		/// Renders a highlight for a marker label.
		/// </summary>
		internal override void RenderHighlight(RenderContext ctx, Box box)
		{
			DrawLabel(ctx, box.Color, 2f, box);
		}

		private void DrawLabel(RenderContext ctx, ColorInfo borderColor, float borderWidth, Box box)
		{
			using (SfPen pen = new SfPen(borderColor.ToColor(), borderWidth))
			{
				using (ctx.UseNewStringFormat(false))
				{
					using (ctx.UseAntiAlias(true))
					{
						ctx.StringFormat.LineAlignment = Drawing.Enums.SfStringAlignment.Center; //All labels are centered on the Y-axis
						ctx.StringFormat.Trimming = Drawing.Enums.SfStringTrimming.Word; //We only add the bit we need to fit the text into the marker

						// This read may block on the asynchronous renderer result and also fixes
						// the label size that LabelBounds may depend on.
						string text = this.Text; //Will apply lazy loading of the text

						//Set the text alignment to near if there is a line break in the string, otherwise center it
						ctx.StringFormat.Alignment = text.ContainsOrdinal("\n") || text.ContainsOrdinal("\r") ? Drawing.Enums.SfStringAlignment.Near : Drawing.Enums.SfStringAlignment.Center;

						if (!IsTileMarkerLabel)
						{
							ctx.FillRectangle(box.GetBackgroundColorInHierarchy(), this.LabelBounds);
							ctx.DrawRectangle(pen, this.LabelBounds);
							ctx.DrawString(box.Color, text, this.LabelBounds);
						}
						else
						{
							// Two units are kept free as an inner margin, so a 20-wide tile with a
							// 30-wide label leaves 18 units for text.
							var markerDrawningWidth = Math.Min(this.LabelBounds.Width, LastTiledMarkerSize.Width) - 2; //tile marker label should only be done if there is space that will fit the first char
							var markerDrawingHeigth = Math.Min(this.LabelBounds.Height, LastTiledMarkerSize.Height) - 2; //tile marker label should only be done if there is space that will fit the first char

							//Determine if it is ok to add the character
							//do not want to add a character if a to small part of the character will fit into the marker
							SizeF charSize = ctx.MeasureString(text.Substring(0, 1), 0);
							// If not even the first character fits, nothing is drawn, and the
							// picking bounds from earlier passes are kept.
							if (markerDrawningWidth <= charSize.Width)
							{
								return;
							}

							//for the tile label we use another bound than the maker label
							RectangleF bounds = new RectangleF(this.MarkerCenter.X - (markerDrawningWidth / 2), this.MarkerCenter.Y - (markerDrawingHeigth / 2), markerDrawningWidth, markerDrawingHeigth);

							//The tile marker labels should not be used for picking
							this.LabelBoundsForPicking = RectangleF.Empty;

							// The text sits on the marker fill instead of the box background, so
							// its color is picked against the marker color.
							ColorInfo textDrawingColor = ColorInfo.GetBestReadabilityColor(this.markerColor, box.GetBackgroundColorInHierarchy(), box.Color); //For tile marker labels we should always use the entity color as base
							ctx.DrawString(textDrawingColor, text, bounds, false); //No trimming since already done
						}
					}
				}
			}
		}

		private void AssertRendererResultFetched()
		{
			// A non-null text means the result was fetched already, or the label was built with
			// fixed text and a known truncation.
			if (this.text != null)
			{
				return; //Already fetched
			}
					
			// Result may block until the asynchronous renderer is done, and this method runs
			// lazily from property getters.
			ValueRendererResult result = this.rendererResult.Result;

			// The missing-renderer text stays when the result has neither text nor tooltip.
			this.text = Resources.RendererMissing;			
			if (result.HasText)
			{
				this.text = result.Text;
			}
			else if (result.HasToolTip)
			{
				this.text = result.ToolTip; //This means that we got the tooltip instead			
			}

			SizeF s = renderContext.MeasureString(this.text, 0);

			float realWidth = s.Width;
			// Six units of padding are added and the layout width caps the total: text 40 wide
			// with layout 100 gives 46; text 120 wide gives 100.
			float preferredWidth = (float)Math.Ceiling(Math.Min(this.OriginalLabelLayoutSize.Width, realWidth + 6));
			// The height is at least one font line so single-line or empty text keeps a readable
			// height, and it never goes past the layout height.
			float preferredHeight = (float)Math.Ceiling(Math.Min(this.OriginalLabelLayoutSize.Height, Math.Max(renderContext.FontHeight, s.Height)));

			// A two-unit tolerance keeps text only slightly wider than the cap from counting as
			// truncated: 101 against 100 is not, 103 is.
			this.truncated = realWidth > preferredWidth + 2;
			this.adaptedSize = new SizeF(preferredWidth, preferredHeight);
		}
	}
}
