/*
 * Holds the result of one label layout as two lists, auto-placed labels and labels the user moved,
 * plus a lookup from marker row index to label across both. Rendering draws one list at a time,
 * chosen by a flag, while highlighting and picking cover both. Each pass draws all tether lines
 * first, with antialiasing, and only then the labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// The result of a layout of a set of marker labels.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
	internal class ScatterLabelLayout
	{
		private readonly Dictionary<int, ScatterMarkerLabel> labelDictionary;

		/// <summary>
		/// the markers moved by the user
		/// </summary>
		private readonly List<ScatterMarkerLabel> movedLabels;

		/// <summary>
		/// the markers autolayed out
		/// </summary>
		private readonly List<ScatterMarkerLabel> autoPlacedLabels;

		public ScatterLabelLayout(List<ScatterMarkerLabel> autoPlacedlabels, List<ScatterMarkerLabel> movedLabels)
		{
			// Both lists are copied into new lists, so later changes to the caller's lists do not
			// alter this layout.
			this.autoPlacedLabels = new List<ScatterMarkerLabel>();
			this.movedLabels = new List<ScatterMarkerLabel>();

			this.autoPlacedLabels.AddRange(autoPlacedlabels);
			this.movedLabels.AddRange(movedLabels);

			// Dictionary.Add throws ArgumentException if a row index appears twice, even once in
			// each list, so each marker row may have at most one label.
			this.labelDictionary = new Dictionary<int, ScatterMarkerLabel>();
			foreach (var marker in this.autoPlacedLabels)
			{
				this.labelDictionary.Add(marker.MarkerRowIndex, marker);
			}
			foreach (var marker in this.movedLabels)
			{
				this.labelDictionary.Add(marker.MarkerRowIndex, marker);
			}
		}

		/// <summary>
		/// Renders the marker labels.
		/// </summary>
		/// <param name="renderContext">The rendering context.</param>
		/// <param name="box">The main bounding box.</param>
		public void Render(RenderContext renderContext, Box box, MarkerClass markerClass, bool movedLabels) {
			if (movedLabels) {
				Render(renderContext, box, markerClass, this.movedLabels);
			}
			else {
				Render(renderContext, box, markerClass, this.autoPlacedLabels);
			}
		}

		/// <summary>
		/// Every line is drawn before any label, so no line of this list is painted over a label.
		/// </summary>
		private static void Render(RenderContext renderContext, Box box, MarkerClass markerClass, IList<ScatterMarkerLabel> labels) {
			using (renderContext.UseAntiAlias(true)) {
				foreach (var marker in labels) {
					marker.RenderLine(renderContext, box, markerClass);
				}
			}

			foreach (var marker in labels) {
				marker.Render(renderContext, box);
			}
		}

		public void RenderHighlight(RenderContext ctx, Box box, MarkerClass markerClass, IEnumerable<int> rowIndices) {
			using (ctx.UseAntiAlias(true)) {
				// Row indices with no label, such as markers whose layout failed, are skipped.
				foreach (var rowIndex in rowIndices) {
					ScatterMarkerLabel marker;
					if (this.labelDictionary.TryGetValue(rowIndex, out marker)) {
						marker.RenderLineHighlight(ctx, box, markerClass);
					}
				}
			}

			foreach (var rowIndex in rowIndices) {
				ScatterMarkerLabel marker;
				if (this.labelDictionary.TryGetValue(rowIndex, out marker)) {
					marker.RenderHighlight(ctx, box);
				}
			}
		}

		/// <summary>
		/// Moved labels are searched before auto-placed ones, each list from its end, so within a
		/// list the label drawn last wins where bounds overlap; null means nothing was hit.
		/// </summary>
		public ScatterMarkerLabel Pick(PointF position)
		{
			for (int i = this.movedLabels.Count - 1; i >= 0; i--)
			{
				ScatterMarkerLabel marker = this.movedLabels[i];
				if (marker.LabelBoundsForPicking.Contains(position))
				{
					return marker;
				}
			}

			for (int i = this.autoPlacedLabels.Count - 1; i >= 0; i--)
			{
				ScatterMarkerLabel marker = this.autoPlacedLabels[i];
				if (marker.LabelBoundsForPicking.Contains(position))
				{
					return marker;
				}
			}

			return null;
		}
	}
}
