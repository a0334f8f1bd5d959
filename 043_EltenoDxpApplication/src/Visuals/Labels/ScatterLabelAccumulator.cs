using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using System;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// An object you add markers to, and then get a layout from.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
	internal class ScatterLabelAccumulator
	{
		private List<ScatterMarkerLabel> markers;

		internal ScatterLabelAccumulator()
		{
			this.markers = new List<ScatterMarkerLabel>();
		}

		internal void AddTextMarkerLabel(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, string labelText, SizeF layoutSize, LabelledMarkerIdentifier markerIdentifier,
			bool truncated, ColorInfo markerColor, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize)
		{
			// The marker list is null after either layout call. Adding a marker after that is an
			// error.
			if (this.markers == null)
				throw new InvalidOperationException("Attempt to add a marker after layout has already been performed.");
			var marker = new ScatterMarkerLabelText(markerX, markerY, markerSize, markerRowIndex, interactive, labelText, layoutSize, markerIdentifier, truncated, markerColor, markerLabelLayout, lastTiledMarkerSize);
			this.markers.Add(marker);
		}

		internal void AddTextMarkerLabel(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, AsyncValueRendererResult rendererResult, SizeF layoutSize, LabelledMarkerIdentifier markerIdentifier,
			ColorInfo markerColor, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize, RenderContext renderContext)
		{
			if (this.markers == null)
				throw new InvalidOperationException("Attempt to add a marker after layout has already been performed.");
			var marker = new ScatterMarkerLabelText(markerX, markerY, markerSize, markerRowIndex, interactive, rendererResult, layoutSize, markerIdentifier, markerColor, markerLabelLayout, lastTiledMarkerSize, renderContext);
			this.markers.Add(marker);
		}

		internal void AddLinkMarkerLabel(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, AsyncValueRendererResult rendererResult, SizeF layoutSize, bool useActualSizeForLayout, LabelledMarkerIdentifier markerIdentifier,
			MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize, RenderContext renderContext)
		{
			if (this.markers == null)
				throw new InvalidOperationException("Attempt to add a marker after layout has already been performed.");
			var marker = new ScatterMarkerLabelLink(markerX, markerY, markerSize, markerRowIndex, interactive, rendererResult, layoutSize, useActualSizeForLayout, markerIdentifier, markerLabelLayout, lastTiledMarkerSize, renderContext);
			this.markers.Add(marker);
		}

		public void AddImageMarkerLabel(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, SizeF layoutSize , AsyncValueRendererResult rendererResult, LabelledMarkerIdentifier markerIdentifier,
			MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize)
		{
			if (this.markers == null)
				throw new InvalidOperationException("Attempt to add a marker after layout has already been performed.");
			var marker = new ScatterMarkerLabelImage(markerX, markerY, markerSize, markerRowIndex, interactive, layoutSize, markerIdentifier, rendererResult, markerLabelLayout, lastTiledMarkerSize);
			this.markers.Add(marker);
		}

		internal int Count
		{
			get
			{
				return this.markers.Count;
			}
		}

		internal ScatterLabelLayout PerformCenterLayout() {
			foreach (var marker in this.markers) {
				// Centres each label on its marker without any collision checks.
				float x = marker.MarkerCenter.X - marker.LabelWidth / 2;
				float y = marker.MarkerCenter.Y - marker.LabelHeight / 2;
				marker.LayOut(LabelCorner.UpperLeft, new System.Drawing.PointF(x, y));
			}

			var result = new ScatterLabelLayout(this.markers, new List<ScatterMarkerLabel>(0));
			this.markers = null; // To prevent users from continuing to add markers, or doing more layout operations.
			return result;
		}

		internal ScatterLabelLayout PerformLayout(LabelPlacementBitmap labelPlacementBitmap, MovedLabelCollection movedLabels)
		{
			var placer = new ScatterLabelPlacer(labelPlacementBitmap);
			// The placer lays out only the markers the user has not moved; the moved ones
			// are laid out below.
			// In scatter plots, moved labels does not cause marker dropping. So we need to perform a label layout of
			// all marker labels that was not moved, e.g. those we lay out with the placer below.
			// We then perform a label layout for all moved labels too.
			var movedLabelMarkers = new HashSet<LabelledItemIdentifier>();
			foreach (MovedLabel movedLabel in movedLabels) {
				movedLabelMarkers.Add(movedLabel.LabelledItemIdentifier);
			}
			foreach (var marker in this.markers) {
				// The placer reserves only the markers it lays out, so the markers of moved labels
				// are reserved here and no placed label covers them.
				if (movedLabelMarkers.Contains(marker.MarkerIdentifier)) {
					labelPlacementBitmap.AllocateArea(new RectangleF(marker.MarkerCenter.X - marker.MarkerSize / 2, marker.MarkerCenter.Y - marker.MarkerSize / 2, marker.MarkerSize, marker.MarkerSize));
				}
			}
			placer.PlaceLabels(this.markers.Where(m => !movedLabelMarkers.Contains(m.MarkerIdentifier)).ToList());

			var unmovedLabels = new List<ScatterMarkerLabel>();
			var moveLabelMarkers = new Dictionary<LabelledItemIdentifier, ScatterMarkerLabel>();
			foreach (var marker in this.markers) {
				LabelledItemIdentifier markerIdentifier = marker.MarkerIdentifier;
				// Moved labels are routed by their identifier. Unmoved labels that the placer
				// could not fit are dropped from the result.
				if (movedLabelMarkers.Contains(markerIdentifier)) {
					moveLabelMarkers.Add(markerIdentifier, marker);
				}
				else if (marker.LayedOutSuccesfully) {
					unmovedLabels.Add(marker);
				}
			} 

			var allMovedLabels = new List<ScatterMarkerLabel>();
			// Iterating over movedLabels keeps the user's order, which decides paint order and
			// picking priority. Moved entries with no matching marker are ignored.
			foreach (MovedLabel movedLabel in movedLabels) {
				ScatterMarkerLabel marker;
				if (moveLabelMarkers.TryGetValue(movedLabel.LabelledItemIdentifier, out marker)) {
					marker.LayOut(movedLabel.Corner, movedLabel.CornerPositionOnPanel(labelPlacementBitmap.Bounds, marker.MarkerCenter));
					allMovedLabels.Add(marker);
				}
			}
			var result = new ScatterLabelLayout(unmovedLabels, allMovedLabels);
			this.markers = null; // To prevent users from continuing to add markers, or doing more layout operations.
			return result;
		}
	}
}
