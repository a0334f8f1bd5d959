/*
 * Base for trellised visualizations. It owns a plot canvas created in the constructor and docked
 * to fill in `AttachChildren`. On mobile touch it also docks a trellis page selector on the right.
 * While the control lives, the marker size state reported by the canvas view is copied to the
 * legend view. `Dispose` detaches that handler and removes and disposes the page selector.
 * Subclasses can add an update-curve submenu built from a fitting model collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.Utilities;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Base class for plots that encapsulates common behavior of trellised visualizations.
	/// </summary>
	internal class TrellisedPlotWebControl<TModel, TCanvasWebView> : VisualizationWebControl<TModel>
		where TModel : TrellisVisualization
		where TCanvasWebView : CanvasWebView<TModel>
	{
		private readonly PlotCanvasWebControl<TModel, TCanvasWebView> plotCanvas;

		private TrellisPageSelectorWebControl pageSelector;

        /// <summary>
        /// Constructor for the web control base.
        /// </summary>
        /// <param name="plot">The plot.</param>
        public TrellisedPlotWebControl(TModel plot) : base(plot)
		{
			this.plotCanvas = new PlotCanvasWebControl<TModel, TCanvasWebView>(plot);
			// This subscription from the canvas view to this control is removed in `Dispose`.
			this.plotCanvas.View.MarkerSizeUpdated +=this.ViewOnMarkerSizeUpdated;
		}

		/// <summary>
		/// Gets the plot canvas.
		/// </summary>
		/// <value>The visualization.</value>
		protected PlotCanvasWebControl<TModel, TCanvasWebView> CanvasControl
		{
			get { return this.plotCanvas; }
		}

		/// <summary>
		/// Sets up the controls.
		/// </summary>
		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddPlotControl(this.plotCanvas, DockStyle.Fill);
			if (IsMobileTouch)
			{
				// The null check means repeated `AttachChildren` calls create and dock the page
				// selector only once.
				if (pageSelector == null)
				{
					pageSelector = new TrellisPageSelectorWebControl(this.VisualContent.Trellis);
					AddPlotControl(pageSelector, DockStyle.Right);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Makes a second `Dispose` call a no-op, so the handler removal and the selector
			// disposal run at most once.
			if (Disposed)
			{
				return;
			}

			if (disposing)
			{
				this.plotCanvas.View.MarkerSizeUpdated -= this.ViewOnMarkerSizeUpdated;

				if (pageSelector != null)
				{
					// The selector is removed from the plot area only if it is still among
					// `Controls`, then disposed and cleared either way.
					if (this.Controls.Contains(pageSelector))
					{
						RemovePlotControl(pageSelector);
					}
					
					pageSelector.Dispose();
					pageSelector = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the linear fits and curvefits drop down menu.
		/// </summary>
		/// <param name="statistics">The statistics collection to base it off of.</param>
		/// <returns>The linear fits menu.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Curve", Justification = "Curve is the most relevant word here.")]
		protected IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems(FittingModelCollection statistics)
		{
			var curvesAvailableForUpdate = new List<DropDownMenuItem>();

			foreach (FittingModel model in statistics)
			{
				// A model counts as having data only when its ancestor visualization has a data
				// table reference.
				bool hasData = model.Context.GetAncestor<Visualization>().Data.DataTableReference != null;

				// Lists only enabled, manually updated models whose fit results depend on data and
				// that have data.
				if (model.ManualUpdate && model.Enabled && model.FitResultsDependOnData() && hasData)
				{
					string displayName = model.DisplayName;
					// Models with no curves keep their own display name as the label.
					ReferenceCurve firstCurve = model.Curves.Count > 0 ? model.Curves[0] : null;

					// The first curve's name is paired with the model name only when the two
					// differ by ordinal comparison. Equal names keep the single model name.
					if (firstCurve != null && String.Compare(model.DisplayName, firstCurve.DisplayName, StringComparison.Ordinal) != 0)
					{
						displayName = Localization.Format(WebControlResources.FormatPairWithColonSeparator, model.DisplayName, firstCurve.DisplayName);
					}

					var item = new CurveFitDropDownMenuItem(model, displayName);

					curvesAvailableForUpdate.Add(item);
				}
			}

			// With no eligible models nothing is yielded. Otherwise a separator is followed by one
			// submenu holding every eligible item. The list is built when the sequence is first
			// enumerated.
			if (curvesAvailableForUpdate.Count > 0)
			{
				yield return DropDownMenuItem.CreateSeparator();
				yield return new DropDownMenuItem(Identifier.NewIdentifier(this), WebControlResources.DropDownMenuUpdateCurve, curvesAvailableForUpdate);
			}
		}

		protected override Guid GetPlotWebViewId()
		{
			return this.plotCanvas.View.Id;
		}

		private void ViewOnMarkerSizeUpdated(object sender, MarkerSizeState state)
		{
			// Copies the canvas view's marker size state to the legend view.
			this.LegendControl.View.MarkerSizeState = state;
		}
	}
}
