/*
 * Shows a map chart's secondary data layers in a grid while the chart is trellised, and lets the
 * user toggle each layer's TrellisingFollowsMainLayer flag or ask to view its matches. Initialize
 * must be called before the control is used: it stores the chart, registers UpdateLayerList on
 * trellis, data table, layer list, trellis layer and layer title or matching changes, then fills
 * the grid. Each row keeps its layer in Tag, and the click handlers and the selection restore use
 * that Tag to map a row back to its layer. Cell values are written only in UpdateLayerList.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	using System;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Maps;
	using Elteno.Dxp.Forms.SharedComponents.Properties;
	using Elteno.Dxp.Framework.DocumentModel;
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
	using MapChartLayerCollection = Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;

	/// <summary>
	/// Contains a datagridview that shows map chart layers in a trellised visualization.
	/// </summary>
	internal partial class MapChartTrellisGridView : UserControl
	{

		/// <summary>
		/// Shared 1x1 bitmap put in the icon cell when a layer has neither a warning nor an
		/// information icon.
		/// </summary>
		static readonly Bitmap emptyIcon = new Bitmap(1, 1);
		/// <summary>
		/// These indices must match the order in which InitializeComponent adds the columns.
		/// </summary>
		internal const int CheckboxColumnIndex = 0;
		internal const int LayerColumnIndex = 1;
		internal const int DataTableColumnIndex = 2;
		internal const int IconColumnIndex = 3;
		internal const int LinkColumnIndex = 4;

		/// <summary>
		/// Holds the trigger subscriptions made in Initialize and is disposed with the control.
		/// </summary>
		private ExternalEventManager eventManager;
		private MapChart mapChart;

		/// <summary>
		/// Creates a new <see cref="MapChartTrellisGridView"/>.
		/// </summary>
		public MapChartTrellisGridView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Called when the link to view a trellis layer in the grid is clicked.
		/// </summary>
		public event EventHandler<LayerVisualization> ViewMatchesClicked;

		/// <summary>
		/// Initialize the <see cref="MapChartTrellisGridView"/> by adding event triggers that keep the layer list up to date.
		/// </summary>
		/// <param name="mapChart">
		/// The visualization from which information and results are fetched.
		/// </param>
		public void Initialize(MapChart mapChart)
		{
			this.mapChart = mapChart;
			this.eventManager = new ExternalEventManager();
			// Any one of these triggers calls UpdateLayerList, so the rows follow changes to the
			// trellis, the data tables, the layer list, the chosen trellis layer, the per-layer
			// trellis settings and the layer titles.
			this.eventManager.AddEventHandler(
				this.UpdateLayerList,
				Trigger.CreatePropertyTrigger(
					this.mapChart.Trellis,
					new PropertyName[]
					{
					Trellis.PropertyNames.FullTrigger,
					}),
				Trigger.CreateSubTreeTrigger(
					this.mapChart,
					typeof(VisualizationData),
					new PropertyName[]
					{
					VisualizationData.PropertyNames.DataTableReference,
					}),
				Trigger.CreatePropertyTrigger(
					this.mapChart.Layers,
					new PropertyName[]
					{
					MapChartLayerCollection.PropertyNames.Items,
					}),
				Trigger.CreatePropertyTrigger(
					this.mapChart,
					new PropertyName[]
					{
					MapChart.PropertyNames.TrellisLayerReference,
					}),
				Trigger.CreateSubTreeTrigger(
					this.mapChart,
					typeof(LayerVisualization),
					new PropertyName[]
					{
					LayerVisualization.PropertyNames.TrellisingFollowsMainLayer,
					LayerVisualization.PropertyNames.TrellisMatches,
					}),
				Trigger.CreateSubTreeTrigger(
					this.mapChart,
					typeof(MapChartLayer),
					new PropertyName[]
					{
					MapChartLayer.PropertyNames.Title,
					}));

			// Have to override the underlying drawing of the DataGridView since it overrides the background color when the control loses focus
			foreach (DataGridViewColumn column in this.dataGridView.Columns)
			{
				column.DefaultCellStyle.SelectionBackColor = Color.White;
				column.DefaultCellStyle.SelectionForeColor = Color.Black;
			}

			// Initial fill. Without it the grid stays empty until a trigger fires.
			this.UpdateLayerList();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// true if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.components?.Dispose();
				// The null check covers a control that is disposed before Initialize ever ran.
				this.eventManager?.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns an empty string when the layer has no data table reference.
		/// </summary>
		private static string GetDataTableText(MapChartDataLayer layer)
			=> layer.Visualization.Data.DataTableReference?.Name ?? string.Empty;

		private void DataGridViewCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Header clicks give a RowIndex of -1 and are ignored by the row checks.
			if (e.RowIndex >= 0 && e.ColumnIndex == LinkColumnIndex)
			{
				this.ViewMatchesClicked?.Invoke(this, this.GetLayer(e.RowIndex).Visualization);
			}
			else if (e.RowIndex >= 0 && e.ColumnIndex == CheckboxColumnIndex)
			{
				MapChartDataLayer layer = this.GetLayer(e.RowIndex);
				// The grid edits only from code, so the toggle is written to the model. The
				// checkbox shows the new value only after UpdateLayerList rewrites the row.
				layer.Visualization.TrellisingFollowsMainLayer = !layer.Visualization.TrellisingFollowsMainLayer;
			}
		}

		/// <summary>
		/// Gives null when the row's Tag is not a MapChartDataLayer.
		/// </summary>
		private MapChartDataLayer GetLayer(int rowIndex)
			=> this.dataGridView.Rows[rowIndex].Tag as MapChartDataLayer;

		private MapChartDataLayer GetSelectedLayer()
		{
			if (this.dataGridView.SelectedRows.Count > 0)
			{
				return (MapChartDataLayer)this.dataGridView.SelectedRows[0].Tag;
			}

			return null;
		}

		private void UpdateLayerList()
		{
			// The selected layer is captured before the rows are reused, so the selection can
			// follow the layer itself rather than its row position.
			MapChartDataLayer selectedLayer = this.GetSelectedLayer();
			int layerIdx = 0;
			int selectedRow = -1;
			if (this.mapChart.Trellis.IsTrellising)
			{
				// Go through the layers in reverse order to get the correct priority display
				foreach (MapChartDataLayer layer in this.mapChart.Layers.OfType<MapChartDataLayer>().Reverse())
				{
					if (this.mapChart.TrellisLayerReference == layer)
					{
						// The main trellis layer is left out, so the rows list only secondary
						// layers.
						continue; // Only show secondary layers
					}

					// Existing rows are reused in order, and a row is added only when there are
					// more layers than rows.
					if (layerIdx >= this.dataGridView.Rows.Count)
					{
						this.dataGridView.Rows.Add();
					}

					DataGridViewRow row = this.dataGridView.Rows[layerIdx];
					row.Tag = layer;
					if (layer == selectedLayer)
					{
						selectedRow = layerIdx;
					}

					bool isTrellisingFollowsMainLayer = layer.Visualization.TrellisingFollowsMainLayer;
					row.Cells[CheckboxColumnIndex].Value = isTrellisingFollowsMainLayer;
					row.Cells[LayerColumnIndex].Value = layer.Title;
					row.Cells[DataTableColumnIndex].Value = GetDataTableText(layer);
					if (layer.Visualization.HasTrellisMismatches)
					{
						row.Cells[IconColumnIndex].Value = Resources.Warning_24x24;
						row.Cells[IconColumnIndex].ToolTipText = Properties.Resources.MapChartTrellisGridView_ColumnMismatchTooltip;
					}
					else
					{
						if (layer.CanBeSecondaryTrellisLayer)
						{
							row.Cells[IconColumnIndex].Value = Resources.Information_16x16;
							row.Cells[IconColumnIndex].ToolTipText = Properties.Resources.MapChartTrellisGridView_CanTrellisLayerTooltip;
						}
						else
						{
							row.Cells[IconColumnIndex].Value = emptyIcon;
							row.Cells[IconColumnIndex].ToolTipText = string.Empty;
						}
					}

					// The link appears only when the layer follows the main layer and uses a
					// different data table. If its table is the chart's own table, the cell is
					// left empty.
					bool isSameDataTable = layer.Visualization.Data.DataTableReference == this.mapChart.Data.DataTableReference;
					row.Cells[LinkColumnIndex].Value = isTrellisingFollowsMainLayer && !isSameDataTable
						? Properties.Resources.MapChartTrellisGridView_ColumnMatchLink
						: string.Empty;
					layerIdx++;
				}
			}

			// If the previously selected layer is no longer listed, selectedRow stays -1 and no
			// row is reselected.
			if (selectedRow >= 0)
			{
				this.dataGridView.Rows[selectedRow].Selected = true;
			}

			// Removes the rows left over from an earlier, longer list. For example, with 5 rows
			// and layerIdx 3, i runs 2 then 1 and the last two rows are removed. When the chart is
			// not trellised, layerIdx is 0 and every row is removed.
			for (int i = this.dataGridView.Rows.Count - layerIdx; i > 0; i--)
			{
				this.dataGridView.Rows.RemoveAt(this.dataGridView.Rows.Count - 1);
			}
		}
	}
}
