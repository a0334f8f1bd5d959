/*
 * Wraps a hit on a scatter marker's label together with the marker and the panel bounds. Its
 * bounds come from the label. Its details depend on whether the label is text or an image. For
 * selection it hands back the marker's data table and rows, so picking the label selects the same
 * rows as the marker.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// Used by ScatterVisualization to get additional info about the marker label hit (additional to the marker themselves
	/// that are part of the result already)
	/// </summary>
	internal class PickedMarkerLabel : IPlotDetails, IVisualizationTableSelectionProvider
	{
		private readonly Marker marker;
		private readonly ScatterMarkerLabel markerLabel;
		private readonly RectangleF panelBounds;

		internal PickedMarkerLabel(Marker marker, ScatterMarkerLabel markerLabel, RectangleF panelBounds)
		{
			this.marker = marker;
			this.markerLabel = markerLabel;
			this.panelBounds = panelBounds;
		}

		public Marker Marker
		{
			get { return marker; }
		}

		public ScatterMarkerLabel MarkerLabel
		{
			get { return markerLabel; }
		}

		public RectangleF PanelBounds
		{
			get { return panelBounds; }
		}

		#region IPlotDetails implementation

		public RectangleF Bounds
		{
			get { return markerLabel.LabelBounds; }
		}

		public IList<IPlotDetail> Details
		{
			get
			{
				List<IPlotDetail> details = new List<IPlotDetail>();

				// A text label adds its full text only when it was truncated.
				ScatterMarkerLabelText markerLabelText = markerLabel as ScatterMarkerLabelText;
				if (markerLabelText != null && markerLabelText.Truncated)
				{
					details.Add(new TextPlotDetail(markerLabelText.Text, 100));
				}

				// A label that is neither text nor image with a tooltip gives an empty list. A new
				// list is built on every read.
				ScatterMarkerLabelImage markerLabelImage = markerLabel as ScatterMarkerLabelImage;
				if (markerLabelImage != null)
				{
					string tooltip = markerLabelImage.Tooltip;
					if (!string.IsNullOrEmpty(tooltip))
					{
						details.Add(new TextPlotDetail(tooltip, 300));
					}
				}

				return details;
			}
		}

		public string Id
		{
			// The prefix keeps this id different from the marker's own id.
			get { return "Label for:" + marker.Id; }
		}

		#endregion IPlotDetails implementation

		#region IVisualizationTableSelectionProvider implementation
		/// <summary>
		/// These are explicit implementations, reached only through the interface.
		/// </summary>
		IMarkableTable IVisualizationTableSelectionProvider.MarkableTable
		{
			get { return this.Marker.DataTable; }
		}

		IndexSet IVisualizationTableSelectionProvider.Rows
		{
			get { return this.Marker.Rows; }
		}
		#endregion
	}
}
