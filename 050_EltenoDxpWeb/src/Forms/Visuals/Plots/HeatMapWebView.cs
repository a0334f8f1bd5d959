/*
 * Shows a heat map in a web view and lets the user drag a dendrogram prune line. The constructor
 * ties the renderer-settings triggers of both axes' scale labels to one method, which gathers
 * their non-default value renderers and hands them to the base view. When a pick lands on a prune
 * line, a drag operation is installed and splitter geometry is added to the details bundle.
 * Dragging moves the line and can push highlight images; ending the drag sets the matching
 * dendrogram's pruning level.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Display an interactive HeatMap in a web view.
	/// </summary>
	internal sealed class HeatMapWebView : CanvasWebView<HeatMap>
	{
		/// <summary>
		/// Constructs a new <see cref="HeatMapWebView"/> object for the specified <paramref name="plot"/>.
		/// </summary>
		/// <param name="plot">The heat map to create the view for</param>
		public HeatMapWebView(HeatMap plot)
			: base(plot)
		{
			{
				Trigger trigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.XAxis);
				EventManager.AddEventHandler(new ExternalEventHandler(ConfigureScaleLabelImageFactory), trigger);
			}
			{
				Trigger trigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.YAxis);
				EventManager.AddEventHandler(new ExternalEventHandler(ConfigureScaleLabelImageFactory), trigger);
			}
			// Run once directly so the label image factories are set up before any settings change
			// fires either trigger.
			ConfigureScaleLabelImageFactory();
		}

		private void ConfigureScaleLabelImageFactory()
		{
			// X-axis renderers come before Y-axis ones in the combined list.
			List<ValueRendererSettings> v = new List<ValueRendererSettings>();
			v.AddRange(Model.XAxis.ScaleLabels.AllNonDefaultValueRenderers());
			v.AddRange(Model.YAxis.ScaleLabels.AllNonDefaultValueRenderers());

			ConfigureScaleLabelImageFactories(v);
		}


		/// <inheritdoc/>
		protected override void UpdatePickedElementCore(RenderResult<HeatMap> renderResult, Plot2dPickInfo pickInfo, JsonBundle detailsBundle)
		{
			base.UpdatePickedElementCore(renderResult, pickInfo, detailsBundle);

			if (pickInfo.HasPruneLine)
			{
				Dxp.Application.Visuals.HeatMapComponents.PruneLine pruneLine = pickInfo.PruneLine;
				// The callback is null unless PushImages is set, so Drag then skips drawing; each
				// pushed image carries the token of this pick's render result.
				CurrentDragOperation = new PruneLineDragOperation(Model, pruneLine, Point.Round(pickInfo.Position), Size, PushImages ? (image) => OnNewHighlightResult(new HighlightResult(image, renderResult.Token)) : (System.Action<SfBitmap>)null);

				Rectangle pl = pruneLine.Bounds;
				RectangleF db = pruneLine.DendrogramBounds;
				// Centre of the line across its thickness, using integer division: horizontal
				// bounds with Y=40 and Height=5 give 42.
				int linePos = pruneLine.IsHorizontal ? pl.Y + pl.Height / 2 : pl.X + pl.Width / 2;
				// Offsets are clamped at zero; with dendrogram Y=30 and Height=50, linePos 42
				// gives dist 12 and otherDist 38.
				float dist = System.Math.Max(0, pruneLine.IsHorizontal ? linePos - db.Y : linePos - db.X);
				float otherDist = System.Math.Max(0, pruneLine.IsHorizontal ? db.Height - dist : db.Width - dist);

				detailsBundle["splitter"] = CreateSplitterBundle(pruneLine.Bounds, pruneLine.IsHorizontal, dist, otherDist);
			}
		}

		#region Prune line handling
		private class PruneLineDragOperation : DragOperation
		{
			private readonly Dendrogram dendrogram;
			private readonly System.Action<SfBitmap> highightImageCallback;
			private readonly Size plotSize;
			private readonly Dxp.Application.Visuals.HeatMapComponents.PruneLine pruneLine;

			public PruneLineDragOperation(HeatMap heatMap, Dxp.Application.Visuals.HeatMapComponents.PruneLine pruneLine, Point point, Size plotSize, System.Action<SfBitmap> highightImageCallback)
				: base(point)
			{
				// A horizontal line prunes the column dendrogram, a vertical one the row
				// dendrogram.
				this.dendrogram = pruneLine.IsHorizontal ? heatMap.ColumnDendrogram : heatMap.RowDendrogram;
				this.pruneLine = pruneLine;
				this.plotSize = plotSize;
				this.highightImageCallback = highightImageCallback;
			}

			public override void Drag(DragArgs args)
			{
				pruneLine.SetLinePosition(args.Point);
				if (highightImageCallback != null)
				{
					// Bitmap and graphics are disposed once the callback returns, so the callback
					// has to use the image before then.
					using (SfBitmap highlightBitmap = new SfBitmap(plotSize.Width, plotSize.Height, SfPixelFormat.Format32bppPArgb))
					using (SfGraphics graphics = SfGraphics.FromImage(highlightBitmap))
					{
						graphics.TextRenderingHint = SfTextRenderingHint.AntiAliasGridFit;
						pruneLine.DrawMovingPruneLine(graphics);
						highightImageCallback(highlightBitmap);
					}
				}
			}

			public override void EndDrag(DragArgs args)
			{
				pruneLine.SetLinePosition(args.Point);
				// Only the end of the drag commits the level; intermediate drags just move the
				// line.
				dendrogram.PruningLevel = pruneLine.Level;
				// Passes a null image after the final position is applied.
				highightImageCallback?.Invoke(null);
			}
		}
		#endregion
	}
}
