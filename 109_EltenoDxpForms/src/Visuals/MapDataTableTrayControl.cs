/*
 * A tray control with one drop-down button that names the data table behind a map chart's feature
 * layer. The user can switch that table through the drop-down menu, the Up/Down keys, or by
 * dropping a single data table on the control. Init must be called exactly once with the chart. It
 * resolves the DataManager, decides from license features whether changes are allowed, subscribes
 * UpdateAll to relevant model changes and builds the button. Every switch goes through
 * ChangeTable, which rebuilds the chart's layers inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A control that lets the user switch DataTable for a MapChart.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MapDataTableTrayControl : TrayControl
	{
		#region instance members
		private MapChart mapChart;
		private DataManager dataManager;
		/// <summary>
		/// True when any of three license features is enabled. It gates the context menu, drops and
		/// the button's arrow.
		/// </summary>
		private bool isChangeSelectorAvailable;
		private System.ComponentModel.IContainer components;
		#endregion

		#region construction
		public MapDataTableTrayControl() : base(true)
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Constructs a tray control with the specified style - e.g. vertical or horizontal.
		/// </summary>
		public MapDataTableTrayControl(bool controlStyle)
			: base(controlStyle)
		{
			this.InitializeComponent();
		}

		internal void Init(MapChart mapChart)
		{
			Robustness.ValidateArgumentNotNull("mapChart", mapChart);

			// A second call throws, so the event handlers below are registered only once.
			if (this.mapChart != null) throw new InvalidOperationException(Localization.Format("Init called twice."));

			this.mapChart = mapChart;
			dataManager = this.mapChart.Context.GetService<DataManager>();
			var lm = this.mapChart.Context.GetService<LicenseManager>();
			isChangeSelectorAvailable = lm.IsEnabled(LicensedFeatures.SimpleVisualizationProperties) ||
										lm.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties) ||
										lm.IsEnabled(LicensedFeatures.ChangeColumnSelector);
			contextMenu.Enabled = isChangeSelectorAvailable;

			// UpdateAll runs when a data table's Name changes, when any map layer's DataTable
			// changes, or when the background's layer collection changes its Items.
			EventManager.AddEventHandler(UpdateAll,
					Trigger.CreateSubTreeTrigger(mapChart.Context.GetService<DataManager>(), typeof(DataTable), DataTable.PropertyNames.Name),
					Trigger.CreateSubTreeTrigger(mapChart.MapBackground.Layers, typeof(MapLayer), MapLayer.PropertyNames.DataTable),
					Trigger.CreateSubTreeTrigger(mapChart.MapBackground, typeof(MapLayerCollection), MapLayerCollection.PropertyNames.Items));

			UpdateAll();
		}
		#endregion

		#region action handlers

		/// <summary>
		/// Starts dragging the selected DataTable from the button
		/// </summary>
		private void button_BeginDrag(object sender, EventArgs e)
		{
			// A drag starts only when a feature table exists. That table is placed in the drag
			// data as a copy.
			DataTable selectedTable = GetFeatureDataTable();
			if (selectedTable != null)
			{
				DataObject data = new DataObject();
				DragDropHelper.SetDataTable(data, selectedTable);
				((DropDownButton)sender).DoDragDrop(data, DragDropEffects.Copy);
			}
		}
		#endregion

		#region TrayControl abstract method implementations

		/// <summary>
		/// Called when something is dragged over the tray control
		/// </summary>
		protected override bool AcceptsDropCore(DragEventArgs dragEvent)
		{
			// Without the license, nothing can be dropped.
			if (!isChangeSelectorAvailable)
			{
				return false;
			}

			// The effect and index are reset on every check, so a rejected drag leaves no stale
			// drop state.
			dragEvent.Effect = DragDropEffects.None;
			dropIndex = -1;

			DataTable selectedTable = null;
			selectedTable = GetFeatureDataTable();

			IList<DataTable> dataTables = DragDropHelper.GetDataTables(dragEvent.Data);
			// A drop is accepted only for exactly one table that differs from the current one and
			// passes MapLayer.ValidateDataTable. Index 0 is used because the control has a single
			// button.
			if (dataTables != null && dataTables.Count == 1 && selectedTable != dataTables[0] && MapLayer.ValidateDataTable(dataTables[0]))
			{
				dragEvent.Effect = DragDropEffects.Copy;
				dropAction = DropAction.Merge;
				dropIndex = 0;

				Invalidate();
			}
			return dragEvent.Effect != DragDropEffects.None;
		}

		/// <summary>
		/// Called when a dragged template is dropped in the tray control
		/// </summary>
		protected override void PerformDropCore(DragEventArgs dragEvent, int dropIndex)
		{
			IList<DataTable> dataTables = DragDropHelper.GetDataTables(dragEvent.Data);
			// Lists with any other count are ignored.
			if (dataTables != null && dataTables.Count == 1)
			{
				DataTable dataTable = dataTables[0];
				ChangeTable(dataTable);
			}
		}

		/// <summary>
		/// Called when right-clicking on the tray control
		/// </summary>
		protected override void BuildContextMenu(ContextMenuStrip contextMenu, int index)
		{
			// No standard context menu
		}

		/// <summary>
		/// Called when clicking on a dropdown button
		/// </summary>
		protected override void BuildDropDownMenu(ContextMenuStrip contextMenu, int buttonIndex)
		{
			string selectedTableName = "";

			DataTable dataTable = GetFeatureDataTable();
			if (dataTable != null)
			{
				selectedTableName = dataTable.Name;
			}

			// Only tables that pass MapLayer.ValidateDataTable are listed, in the DataManager's
			// order.
			foreach (DataTable dt in dataManager.Tables)
			{
				if (MapLayer.ValidateDataTable(dt))
				{
					ToolStripMenuItem item = new ToolStripMenuItem(dt.Name);
					item.Tag = dt;
					item.Click += dropDownMenuItem_Click;
					// The current table is matched by name, not by reference.
					item.Checked = dt.Name == selectedTableName;
					contextMenu.Items.Add(item);
				}
			}
		}

		#endregion

		#region buttons layout and painting

		/// <summary>
		/// Rebuilds the buttons
		/// </summary>
		protected override void RebuildButtons(bool setTooltip)
		{
			host.ClearItems();

			// Without Init, as in the designer, a placeholder button with a no-op handler is shown
			// instead.
			if (mapChart == null)
			{
				DropDownButton dummyButton = new DropDownButton();
				dummyButton.Text = "Designer Button";
				AddButton(dummyButton, new EventHandler((sender, e) => { }));
				return;
			}

			DataTable featureTable = GetFeatureDataTable();
			bool isTableSet = featureTable != null;

			DropDownButton button = new DropDownButton();
			button.Text = isTableSet ? featureTable.Name : Properties.Resources.NoneString;
			button.Tag = 0;
			button.Draggable = isTableSet;
			// Vertical trays open their menu to the left; horizontal trays open it downward.
			button.DropDirection = Vertical ? DropDownButton.DropDownDirection.Left : DropDownButton.DropDownDirection.Down;
			button.ArrowVisible = isChangeSelectorAvailable;
			if (featureTable != null) button.SetIconPainter(OnPaintIcon);
			SetButtonColor(button, isTableSet);
			AddButton(button, new EventHandler(button_BeginDrag));
		}

		/// <summary>
		/// Paint icon
		/// </summary>
		private void OnPaintIcon(Graphics graphics, Rectangle bounds)
		{
			if (!this.CanPaintDocumentModel()) return;
			Bitmap icon = Properties.Resources.DataTableTrayIcon;
			graphics.DrawImage(icon, bounds);
		}

		#endregion

		#region keystroke navigation
		/// <summary>
		/// Handles key strokes that are used wheter focus is on the TrayControl
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Up and Down are consumed even when the selection cannot move further.
			if (keyData == Keys.Up)
			{
				SelectTable(false);
				return true;
			}
			else if (keyData == Keys.Down)
			{
				SelectTable(true);
				return true;
			}
			else
			{
				return base.ProcessDialogKey(keyData);
			}
		}

		/// <summary>
		/// Select next table to display
		/// </summary>
		private void SelectTable(bool next)
		{
			List<DataTable> tables = new List<DataTable>();
			foreach (DataTable dt in dataManager.Tables)
			{
				if (MapLayer.ValidateDataTable(dt))
				{
					tables.Add(dt);
				}
			}

			if (tables.Count == 0)
			{
				return;
			}

			DataTable selectedTable = GetFeatureDataTable();
			// If the current table is not in the list, IndexOf gives -1. Down then gives 0, and Up
			// gives -2, which clamps to 0; both differ from -1, so the first table is chosen. With
			// three tables and the current one at index 2, Down gives 3, which clamps to 2 and
			// changes nothing.
			int tableIndex = tables.IndexOf(selectedTable);

			int newIndex = tableIndex + (next ? 1 : -1);

			// Ensure newIndex is between 0 and tables.Count-1
			newIndex = Math.Max(0, Math.Min(newIndex, tables.Count - 1));

			if (tableIndex != newIndex)
			{
				ChangeTable(tables[newIndex]);
			}
		}

		private DataTable GetFeatureDataTable()
		{
			FeatureLayer featureLayer = this.mapChart.FindFeatureLayer();
			if (featureLayer == null)
				return null;

			return featureLayer.FeatureTableReference;
		}

		private void ChangeTable(DataTable dataTable)
		{
			if (dataTable == null)
				return;

			// Clearing and re-adding run as one transaction. Coordinate-system maps get only a
			// feature layer; interactive maps also get a marker layer. Any other background type
			// is left with no layers.
			mapChart.Transactions.ExecuteTransaction(() =>
				{
					mapChart.ClearLayers();

					if (mapChart.BackgroundType == BackgroundType.CoordinateSystem)
					{
						mapChart.AddFeatureLayer(dataTable);
					}
					else if (mapChart.BackgroundType == BackgroundType.InteractiveMap)
					{
						mapChart.AddFeatureLayer(dataTable);
						mapChart.AddMarkerLayer();
					}
				});
		}

		#endregion

		#region event handlers
		private void dropDownMenuItem_Click(object sender, EventArgs e)
		{
			// ChangeTable ignores a null, so an item without a DataTable tag does nothing.
			DataTable dataTable = ((ToolStripMenuItem)sender).Tag as DataTable;
			ChangeTable(dataTable);
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
	}
}
