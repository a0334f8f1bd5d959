/*
 * Draws the marking legend entry. When exporting it can first draw a header line, then a single
 * line with either the none-selected text or a colored swatch followed by the marking's name. The
 * drawn text's bounds are recorded in the view context. Height comes from the font's line height
 * plus fixed margins. The item reports content only while the parent visualization's data holds a
 * marking reference, and re-checks whenever that property changes.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend item that shows the row selection.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Already public in 7.0.")]
	public sealed class LegendMarkingItem : LegendItem
	{
		/// <summary>
		/// Pixel padding used at the top, left and right of the drawn content; GetHeight adds it
		/// twice, so a 15-pixel line gives a height of 23.
		/// </summary>
		[NonSerialized]
		private const int margin = 4;

		[DoNotUseOutsideAssembly]
		internal LegendMarkingItem(bool visible)
			: base(visible)
		{
		}

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		public override string Title
		{
			get { return Resources.LegendMarkingTitle; }
		}

		internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
		{
			// OnRender casts the context back to this generic type to reach its label list, so the
			// two must stay in step.
			return new LegendViewContext<RenderedLabel>(markerSizeState);
		}

		internal override Size OnGetPreferredSize(LegendViewContext viewContext, Elteno.Dxp.Drawing.SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			return new Size(proposedSize.Width, GetHeight(graphics, purpose == RenderPurpose.Export));
		}

		internal override void OnRender(LegendViewContext viewContext, Elteno.Dxp.Drawing.SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			// The list is cleared on every render so it holds only the label drawn in this pass
			// instead of adding one per render.
			List<RenderedLabel> infos = ((LegendViewContext<RenderedLabel>)viewContext).Details;
			infos.Clear();
			DataMarkingSelection markingSelection = Context.GetAncestor<Visualization>().Data.MarkingReference;
			Elteno.Dxp.Drawing.SfFont font = GetFontInternal();
			using (Elteno.Dxp.Drawing.SfBrush brush = new Elteno.Dxp.Drawing.SfSolidBrush(itemBox.Color.ToColor()))
			{
				int top = bounds.Top + margin;
				string headerPart = Resources.LegendMarkingHeader + Resources.ColonWithoutSpaceStringForDisplay;
				Size headerSize = Size.Empty;
				// The header is drawn only when exporting with the title shown, matching the extra
				// line GetHeight reserves in that case; otherwise headerSize stays empty and
				// advancing top adds nothing.
				if (ShowTitle && purpose == RenderPurpose.Export)
				{
					headerSize = Size.Ceiling(graphics.MeasureString(headerPart, font));
					graphics.DrawString(headerPart, font, brush, new RectangleF(new PointF(bounds.Left + 1, top), new SizeF(bounds.Width - 1, headerSize.Height)));
				}
				int left = bounds.Left + margin;
				top += headerSize.Height;
				int right = bounds.Right - margin;
				// Height of one text line, measured from a single capital letter; both the swatch
				// and the text rectangle are sized from it.
				int boundsHeight = (int)Math.Ceiling(graphics.MeasureString("A", font).Height);
				using (Elteno.Dxp.Drawing.SfStringFormat stringFormat = new Elteno.Dxp.Drawing.SfStringFormat())
				{
					stringFormat.Trimming = Elteno.Dxp.Drawing.Enums.SfStringTrimming.EllipsisWord;
					stringFormat.LineAlignment = Elteno.Dxp.Drawing.Enums.SfStringAlignment.Center;
					string text;
					Rectangle textBounds;
					if (markingSelection == null)
					{
						text = Resources.NoneSelectedOptionText;
						textBounds = new Rectangle(left, top, right - left, boundsHeight);
					}
					else
					{
						// The swatch is a square four pixels smaller than the line, shifted two
						// pixels down to sit centered. With a 16-pixel line it is 12 by 12, spans
						// top+2 to top+14, and the text starts one pixel past its right edge.
						Rectangle markerBounds = new Rectangle(left, top + 2, boundsHeight - 4, boundsHeight - 4);
						textBounds = new Rectangle(markerBounds.Right + 1, top, right - (markerBounds.Right + 1), boundsHeight);

						Color color = markingSelection.Color;

						// The border is the marking color darkened to three quarters per channel,
						// so R 200 becomes 150; the three-argument FromArgb makes the pen fully
						// opaque.
						using (Elteno.Dxp.Drawing.SfPen borderPen = new Elteno.Dxp.Drawing.SfPen(Color.FromArgb(color.R * 3 / 4, color.G * 3 / 4, color.B * 3 / 4)))
						using (Elteno.Dxp.Drawing.SfBrush markerBrush = new Elteno.Dxp.Drawing.SfSolidBrush(markingSelection.Color))
						{
							graphics.FillRectangle(markerBrush, markerBounds);
							graphics.DrawRectangle(borderPen, markerBounds);
						}
						text = markingSelection.Name;
					}
					graphics.DrawString(text, font, brush, textBounds);
					infos.Add(new RenderedLabel(textBounds, text));
				}
			}
		}

		private int GetHeight(Elteno.Dxp.Drawing.SfGraphics graphics, bool includeTitle)
		{
			int lineHeight = GetFontHeight(graphics);
			if (ShowTitle && includeTitle)
			{
				// Two lines, for header and value, plus the margin counted twice.
				return lineHeight * 2 + (margin * 2);
			}
			else
			{
				return lineHeight + (margin * 2);
			}
		}

		#region Serialization and cloning

		private LegendMarkingItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Called by the framework to serialize this item.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
		#endregion

		#region ILegendItem Members

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal override bool GetHasContentCore()
		{
			Visualization visualization = Context.GetAncestor<Visualization>();
			if (visualization == null)
			{
				return false;
			}
			else
			{
				// Content exists exactly when a marking is set; without a visualization ancestor
				// there is none.
				return (visualization.Data.MarkingReference != null);
			}
		}

		///<exclude/>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override Trigger GetHasContentTriggerCore()
		{
			Visualization visualization = Context.GetAncestor<Visualization>();
			if (visualization == null)
			{
				return Trigger.NeverTrigger;
			}
			else
			{
				// Content is re-evaluated whenever the data's MarkingReference property changes,
				// the same property GetHasContentCore tests.
				return Trigger.CreatePropertyTrigger(visualization.Data, VisualizationData.PropertyNames.MarkingReference);
			}
		}
		#endregion
	}
}
