/*
 * Shows and edits the data settings of a map data layer: which marking its visualization uses, the
 * layer's coordinate reference system, and automatic geocoding. The constructor binds the
 * designer's controls to the layer's visualization and registers a handler that refreshes the page
 * when data configuration, geocoding, either projection, appearance or the markings change.
 * OnUpdateControls rebuilds the marking and CRS lists from the model. The selection handlers write
 * the user's choice back to the model, but return early while IsUpdating is true.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// Property page for layer data using a Configure handler to customize the contents of the page.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class LayerDataPropertyPage : PropertyPage
	{
		/// <summary>
		/// Set by the constructor and cleared in Dispose.
		/// </summary>
		private MapChartDataLayer layer;

		/// <summary>
		/// Constructor for creation with known model item.
		/// </summary>
		public LayerDataPropertyPage(MapChartDataLayer layer, string topicId) : base(topicId)
		{
			this.layer = layer;
			InitializeComponent();

			var visualization = this.layer.Visualization;
			dataTableTrayControl.Init(visualization);
			dataTableTrayControl.AutoSize = false;
			dataLimitingControl.Init(visualization);
			multipleTablesPropertyControl1.Visualization = visualization;
			var dataManager = this.layer.Context.GetService<DataManager>();
			// Any of the triggers below can fire this handler, but calls with isStreaming true are
			// ignored, so the page refreshes only when streaming is off.
			EventManager.AddThreadSafeStreamingEventHandler(delegate (bool isStreaming)
				{
					if (!isStreaming)
					{
						if (this.layer != null && this.layer.IsAttached) // We might be in delayed streaming state which means that Dispose might have been called. Only update if we are certain that the control is really live.
							UpdateControls();
					}
				},
				Trigger.CreatePropertyTrigger(visualization, Visualization.PropertyNames.DataConfiguration),
				Trigger.CreatePropertyTrigger(visualization, LayerVisualization.PropertyNames.GeocodingConfiguration),
				Trigger.CreatePropertyTrigger(this.layer, MapChartLayer.PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(this.layer.Context.GetAncestor<MapChart>(), MapChart.PropertyNames.Projection),
				visualization.AppearanceTrigger,
				Trigger.CreatePropertyTrigger(dataManager.Markings, DataMarkingSelectionCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(dataManager.Markings, typeof(DataMarkingSelection), DataSelection.PropertyNames.Name, DataMarkingSelection.PropertyNames.Color));

			// Fills the controls once at creation, since the handler above only runs on later
			// changes.
			UpdateControls();
		}

		/// <summary>
		/// Parameterless constructor that only builds the controls and leaves layer null.
		/// </summary>
		private LayerDataPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="Control"></see> class and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
		/// unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;	
				}
				// Clearing layer makes the streaming handler's null check skip updates that arrive
				// after disposal.
				layer = null;
			}
			base.Dispose(disposing);
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			dataTableTrayControl.Invalidate();
			applyAutomaticGeocodingButton.Enabled = layer.Visualization.CanApplyAutomaticGeocoding;
			UpdateMarkingComboBox();
			UpdateCrsComboBox();
		}

		protected override void NavigateToCore(PropertyContext context)
		{
			// Only navigation to visualization relations is handled; other targets leave the
			// scroll position unchanged.
			if (context.Target is VisualizationRelations)
				ScrollControlIntoView(multipleTablesPropertyControl1);
		}

		private void UpdateCrsComboBox()
		{
			crsComboBox.BeginUpdate();
			crsComboBox.Items.Clear();
			foreach (ProjectionItem projectionItem in layer.SavedProjections)
			{
				// Estimates how many characters fit, assuming an even width per character; e.g.
				// width 200, arrow width 17, and a 40-character name measuring 300 px gives 183 *
				// 40 / 300 = 24 characters.
				int maxLength = (crsComboBox.Width - SystemInformation.HorizontalScrollBarArrowWidth) * projectionItem.DisplayName.Length / TextRenderer.MeasureText(projectionItem.DisplayName, crsComboBox.Font).Width;
				// The combo gets a copy with the shortened name, keeping the identifier and Proj4
				// of the saved projection.
				crsComboBox.Items.Add(new ProjectionItem(projectionItem.Identifier, Strings.EnforceMaxLength(projectionItem.DisplayName, maxLength, true, true), projectionItem.Proj4));
				// One item is added per saved projection, in order, so the index in
				// SavedProjections is also the combo index; if none matches the layer's
				// projection, nothing is selected after Clear.
				if (projectionItem.IsEqualTo(layer.Projection))
					crsComboBox.SelectedIndex = layer.SavedProjections.IndexOf(projectionItem);
			}
			crsComboBox.EndUpdate();
		}

		private void UpdateMarkingComboBox()
		{
			markingComboBox.BeginUpdate();
			markingComboBox.Items.Clear();
			// Index 0 is the "none" entry with a null tag; it is selected when the visualization
			// has no marking reference.
			markingComboBox.Items.Add(new ColorAndTextItem(Color.Transparent, Properties.Resources.NoneString, null));
			var visualization = layer.Visualization;
			foreach (var marking in visualization.Context.GetService<DataManager>().Markings)
			{
				markingComboBox.Items.Add(new ColorAndTextItem(marking.Color, marking.Name, marking));
			}
			markingComboBox.SelectedIndex = visualization.Data.MarkingReference != null ? markingComboBox.GetIndexByTag(visualization.Data.MarkingReference) : 0;
			markingComboBox.EndUpdate();
		}

		private void OnApplyAutomaticGeocodingButtonClicked(object sender, EventArgs e)
		{
			layer.Visualization.AutoConfigureGeocodingWithProgress(true, true, true);
		}

		private void CrsComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// Skipped during refreshes, and when the chosen item already equals the layer's
			// projection.
			if (IsUpdating)
				return;
			ProjectionItem selectedProjection = crsComboBox.SelectedItem as ProjectionItem;
			if (selectedProjection != null && selectedProjection.IsEqualTo(layer.Projection))
				return;
			ProjectionService.SetProjection(layer, selectedProjection);
		}

		private void MarkingComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;
			layer.Visualization.Data.MarkingReference = markingComboBox.GetSelectedItemTag<DataMarkingSelection>();
		}

		private void OtherCrsButtonClick(object sender, EventArgs e)
		{
			// The dialog is a view created for this layer; its coordinate system is applied only
			// when it closes with OK.
			var dialog = layer.Context.GetService<ViewRegistry>().CreateView<ICrsProvider>(layer);
			dialog.ShowDialog();
			if (dialog.DialogResult != DialogResult.OK)
				return;
			ProjectionService.SetProjection(layer, dialog.SelectedCoordinateSystem);
		}

		private void LayerDataPropertyPage_Resize(object sender, EventArgs e)
		{
			// The shortened display names depend on the combo width, so they are recomputed on
			// every resize.
			UpdateCrsComboBox();
		}
	}
}
