/*
 * Lets the user edit a map chart's trellis settings on the data layer chosen as its trellis layer.
 * It covers the trellis layer itself, rows/columns or panels mode, the four axes, manual layout
 * counts, and layer notifications. The constructor subscribes UpdateControls to changes in the
 * chart. OnUpdateControls copies the model into the controls and then calls UpdateEnabledState.
 * Each control handler returns early while IsUpdating is true and otherwise writes back to the
 * Trellis that GetCurrentTrellis finds through mapChart.TrellisLayerReference. When that reference
 * is null there is no trellis, so no trellis values are written and the axis trays are disabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayerCollection = Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <exclude />
	[DesignTimeVisible(false), DoNotUseOutsideAssembly]
	internal class MapChartTrellisPropertyPage : PropertyPage
	{
		/// <summary>
		/// Chart whose TrellisLayerReference selects the trellis being edited. It is set only by
		/// the public constructor, which rejects null.
		/// </summary>
		private readonly MapChart mapChart;
		/// <summary>
		/// Callback supplied by the owner, invoked by ShowLayerDataProperties with a context for a
		/// layer's data relations.
		/// </summary>
		private readonly Action<PropertyContext> editLayerTrellisMatches;

		private System.ComponentModel.IContainer components;

		#region UI fields
		private System.Windows.Forms.Label labelRows;
		private AxisTrayControl axisTrayControlRows;
		private AxisTrayControl axisTrayControlColumns;
		private System.Windows.Forms.Label labelColumns;
		private System.Windows.Forms.RadioButton radioButtonRowsColumns;
		private System.Windows.Forms.NumericUpDown numericUpDownMaxRows;
		private System.Windows.Forms.Label labelMaxRows;
		private System.Windows.Forms.Label labelMaxColumns;
		private System.Windows.Forms.NumericUpDown numericUpDownMaxColumns;
		private System.Windows.Forms.RadioButton radioButtonPanels;
		private AxisTrayControl axisTrayControlPanels;
		private System.Windows.Forms.Label labelPages;
		private AxisTrayControl axisTrayControlPages;
		private System.Windows.Forms.Label splitByLabel;
		private System.Windows.Forms.Button rowsSettingsButton;
		private System.Windows.Forms.Button columnsSettingsButton;
		private System.Windows.Forms.Button pagesSettingsButton;
		private System.Windows.Forms.Button panelSettingsButton;
		private System.Windows.Forms.CheckBox checkboxManualLayout;
		private System.Windows.Forms.ComboBox trellisLayerComboBox;
		private System.Windows.Forms.Label trellisLayerLabel;
		private System.Windows.Forms.Label otherTrellisLayersLabel;
		private MapChartTrellisGridView mapChartTrellisGridView;
		private CheckBox showTrellisNotificationsCheckBox; 
		#endregion

		#region Ctor
		/// <summary>
		/// Runs only InitializeComponent and leaves mapChart null; every other method reads
		/// mapChart, so only the public constructor yields a working page.
		/// </summary>
		private MapChartTrellisPropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapChartTrellisPropertyPage"/> class.
		/// </summary>
		public MapChartTrellisPropertyPage(MapChart mapChart, Action<PropertyContext> editLayerTrellisMatches, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("mapChart", mapChart);
			this.mapChart = mapChart;
			this.editLayerTrellisMatches = editLayerTrellisMatches;
			this.InitializeComponent();

			// The combo box items are MapChartDataLayer objects, so it shows each layer's Title
			// property.
			trellisLayerComboBox.DisplayMember = "Title";

			// Fix for a bug in .NET Framework that makes this property visible and read/write
			this.axisTrayControlColumns.AutoSize = false;
			// Same AutoSize reset for the remaining three axis trays.
			this.axisTrayControlPages.AutoSize = false;
			this.axisTrayControlPanels.AutoSize = false;
			this.axisTrayControlRows.AutoSize = false;

			// Refreshes the page whenever any of these change: a Trellis mode, layout or count
			// anywhere under the chart, a data table reference under the chart, the chart's
			// trellis layer reference, or its layer list.
			EventManager.AddEventHandler(
				this.UpdateControls,
				Trigger.CreateSubTreeTrigger(this.mapChart, typeof (Trellis),
					Trellis.PropertyNames.TrellisMode,
					Trellis.PropertyNames.ManualLayout,
					Trellis.PropertyNames.ManualRowCount,
					Trellis.PropertyNames.ManualColumnCount),
				Trigger.CreateSubTreeTrigger(this.mapChart, typeof(VisualizationData),
					VisualizationData.PropertyNames.DataTableReference),
				Trigger.CreatePropertyTrigger(this.mapChart, MapChart.PropertyNames.TrellisLayerReference),
				Trigger.CreatePropertyTrigger(this.mapChart.Layers, MapChartLayerCollection.PropertyNames.Items)
			);

			// The grid view gets the same chart, and its "view matches" clicks go to the owner's
			// callback.
			this.mapChartTrellisGridView.Initialize(this.mapChart);
			this.mapChartTrellisGridView.ViewMatchesClicked += (sender, visualization) => ShowLayerDataProperties(visualization);

			// Initial fill, so the page shows the current model before any change event arrives.
			UpdateControls();
		}
		#endregion

		#region PropertyPage overrides
		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
				components = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Scrolls the specified child control into view.
		/// </summary>
		/// <returns>
		/// The upper left corner of the display area before scrolling to the control if scrolling was necessary; otherwise, the current upper left display corner.
		/// </returns>
		/// <param name="activeControl">The child control to scroll into view. </param>
		protected override Point ScrollToControl(Control activeControl)
		{
			// If the mouse button is pressed, let propertypage handle events instead (keep layout as is)
			if((MouseButtons & MouseButtons.Left) != 0)
				return this.DisplayRectangle.Location;

			// Ordinary focus scrolling happens only when the left mouse button is up.
			return base.ScrollToControl(activeControl);
		}

		/// <summary>
		/// Derives every Enabled flag from the radio buttons and the manual-layout checkbox, so it
		/// must run after their Checked values are current. For example, in Panels mode with manual
		/// layout off, the checkbox is enabled but both count boxes and their labels are disabled.
		/// </summary>
		private void UpdateEnabledState()
		{
			var trellis = this.GetCurrentTrellis();
			// With no trellis both radio buttons are cleared, which disables every mode-dependent
			// control below.
			if(trellis == null)
			{
				this.radioButtonRowsColumns.Checked = false;
				this.radioButtonPanels.Checked = false;
			}

			this.labelRows.Enabled = this.radioButtonRowsColumns.Checked;
			this.labelColumns.Enabled = this.radioButtonRowsColumns.Checked;
			// The pages label follows the rows/columns mode, not the panels mode.
			this.labelPages.Enabled = this.radioButtonRowsColumns.Checked;

			// A settings button also needs a trellis and an axis that
			// AxisAdvancedSettingsDialog.CanEdit accepts.
			this.rowsSettingsButton.Enabled = this.radioButtonRowsColumns.Checked && trellis != null && AxisAdvancedSettingsDialog.CanEdit(trellis.RowAxis);
			this.columnsSettingsButton.Enabled = this.radioButtonRowsColumns.Checked && trellis != null && AxisAdvancedSettingsDialog.CanEdit(trellis.ColumnAxis);
			this.pagesSettingsButton.Enabled = this.radioButtonRowsColumns.Checked && trellis != null && AxisAdvancedSettingsDialog.CanEdit(trellis.PageAxis);

			this.splitByLabel.Enabled = this.radioButtonPanels.Checked;
			this.panelSettingsButton.Enabled = this.radioButtonPanels.Checked && trellis != null && AxisAdvancedSettingsDialog.CanEdit(trellis.PanelAxis);

			this.checkboxManualLayout.Enabled = this.radioButtonPanels.Checked;

			// Count boxes are usable only in Panels mode with manual layout checked.
			this.numericUpDownMaxRows.Enabled = this.checkboxManualLayout.Enabled && this.checkboxManualLayout.Checked;
			this.numericUpDownMaxColumns.Enabled = this.checkboxManualLayout.Enabled && this.checkboxManualLayout.Checked;

			this.labelMaxRows.Enabled = this.numericUpDownMaxRows.Enabled;
			this.labelMaxColumns.Enabled = this.numericUpDownMaxColumns.Enabled;

			// The axis trays depend only on a trellis existing, not on the mode.
			this.axisTrayControlRows.Enabled = trellis != null;
			this.axisTrayControlColumns.Enabled = trellis != null;
			this.axisTrayControlPages.Enabled = trellis != null;
			this.axisTrayControlPanels.Enabled = trellis != null;
		}

		/// <summary>
		/// Update the controls in the property page, using the current state of the selection.
		/// The method will only be called whenever the selection is changed. Therefore is should not be needed to call this method explicitly
		/// when changes are done in the control (make sure the SilentlySetValue method is used within the property page to update the object). 
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			var trellis = this.GetCurrentTrellis();

			if(trellis != null)
			{
				// Each refresh binds the trays to fresh adapters over the current trellis axes.
				// With no trellis the trays keep their previous adapters but are disabled by
				// UpdateEnabledState.
				this.axisTrayControlRows.ReplaceExpressionAdapter(new PlotAxisExpressionAdapter(trellis.RowAxis));
				this.axisTrayControlColumns.ReplaceExpressionAdapter(new PlotAxisExpressionAdapter(trellis.ColumnAxis));
				this.axisTrayControlPages.ReplaceExpressionAdapter(new PlotAxisExpressionAdapter(trellis.PageAxis));
				this.axisTrayControlPanels.ReplaceExpressionAdapter(new PlotAxisExpressionAdapter(trellis.PanelAxis));
			}

			UpdateTrellisLayerComboBox();

			this.radioButtonRowsColumns.Checked = trellis != null && trellis.TrellisMode == TrellisMode.RowsColumns;
			this.radioButtonPanels.Checked = trellis != null && trellis.TrellisMode == TrellisMode.Panels;
			this.checkboxManualLayout.Checked = trellis != null && trellis.ManualLayout;

			// The numeric boxes accept 1 to 1000. A stored count outside that range makes the
			// Value setter throw, and the box keeps its previous value.
			if(trellis != null)
			{
				try
				{
					this.numericUpDownMaxRows.Value = trellis.ManualRowCount;
				}
				catch (ArgumentOutOfRangeException)//set automatically back to min/max in case of invalid value.
				{
				}

				try
				{
					this.numericUpDownMaxColumns.Value = trellis.ManualColumnCount;
				}
				catch (ArgumentOutOfRangeException)
				{
				}
			}

			// Read from the chart itself, so it is set even when there is no trellis.
			showTrellisNotificationsCheckBox.Checked = mapChart.ShowTrellisLayerNotifications;

			this.UpdateEnabledState();
		}

		/// <summary>
		/// Rebuilds the list from the chart's data layers in reverse order and selects the one that
		/// equals TrellisLayerReference. If the reference is null or not among them, nothing is
		/// selected. The box is disabled when there are no data layers.
		/// </summary>
		private void UpdateTrellisLayerComboBox()
		{
			trellisLayerComboBox.Items.Clear();
			var selection = mapChart.TrellisLayerReference;
			foreach(var layer in mapChart.DataLayers.Reverse())
			{
				trellisLayerComboBox.Items.Add(layer);
				if(layer == selection)
					trellisLayerComboBox.SelectedItem = layer;
			}

			trellisLayerComboBox.Enabled = trellisLayerComboBox.Items.Count > 0;
		} 
		#endregion

		#region Click handlers
		private void radioButtonRowsColumns_CheckedChanged(object sender, EventArgs e)
		{
			// Enabled state is recomputed even during a refresh, before the IsUpdating check.
			this.UpdateEnabledState();

			if(this.IsUpdating)
			{
				return;
			}

			var trellis = this.GetCurrentTrellis();
			// The mode is written only when it differs from the current one.
			if(trellis != null && trellis.TrellisMode != TrellisMode.RowsColumns)
			{
				trellis.TrellisMode = TrellisMode.RowsColumns;
			}
		}

		private void radioButtonPanels_CheckedChanged(object sender, EventArgs e)
		{
			this.UpdateEnabledState();

			if(this.IsUpdating)
			{
				return;
			}

			var trellis = this.GetCurrentTrellis();
			if(trellis != null && trellis.TrellisMode != TrellisMode.Panels)
			{
				trellis.TrellisMode = TrellisMode.Panels;
			}
		}

		private void numericUpDownMaxRows_ValueChanged(object sender, EventArgs e)
		{
			if(this.IsUpdating)
			{
				return;
			}

			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				// The box has whole-number steps from 1 to 1000, so the cast keeps the value
				// exactly.
				trellis.ManualRowCount = (int)this.numericUpDownMaxRows.Value;
			}
		}

		private void numericUpDownMaxColumns_ValueChanged(object sender, EventArgs e)
		{
			if(this.IsUpdating)
			{
				return;
			}

			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				trellis.ManualColumnCount = (int)this.numericUpDownMaxColumns.Value;
			}
		}

		private void rowsSettingsButton_Click(object sender, EventArgs e)
		{
			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				// Modal dialog over the row axis; its result is not used here.
				var dialog = new AxisAdvancedSettingsDialog(trellis.RowAxis);
				dialog.ShowDialog(this);
			}
		}

		private void columnsSettingsButton_Click(object sender, EventArgs e)
		{
			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				var dialog = new AxisAdvancedSettingsDialog(trellis.ColumnAxis);
				dialog.ShowDialog(this);
			}
		}

		private void pagesSettingsButton_Click(object sender, EventArgs e)
		{
			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				var dialog = new AxisAdvancedSettingsDialog(trellis.PageAxis);
				dialog.ShowDialog(this);
			}
		}

		private void panelSettingsButton_Click(object sender, EventArgs e)
		{
			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				var dialog = new AxisAdvancedSettingsDialog(trellis.PanelAxis);
				dialog.ShowDialog(this);
			}
		}

		private void checkboxManualLayout_CheckedChanged(object sender, EventArgs e)
		{
			this.UpdateEnabledState();

			if(this.IsUpdating)
			{
				return;
			}

			var trellis = this.GetCurrentTrellis();
			if(trellis != null)
			{
				// Copies the checkbox state as is, unlike the notifications checkbox, which flips
				// its flag.
				trellis.ManualLayout = this.checkboxManualLayout.Checked;
			}
		}

		private void OnTrellisLayerComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// A cleared selection sets the reference to null, which makes GetCurrentTrellis return
			// null.
			mapChart.TrellisLayerReference = trellisLayerComboBox.SelectedItem as MapChartDataLayer;
		} 
		#endregion

		#region Helper methods
		private Trellis GetCurrentTrellis()
		{
			var layer = mapChart.TrellisLayerReference;
			// Only the layer is null-checked; a selected layer is expected to have a
			// visualization.
			return layer?.Visualization.Trellis;
		}

		private void ShowLayerDataProperties(LayerVisualization layerVisualization)
		{
			// Opens the relations of the layer's data, with no specific property in focus.
			var context = new PropertyContext(layerVisualization.Data.Relations, (PropertyName)null);
			this.editLayerTrellisMatches(context);
		}
		#endregion

		#region Windows form designer code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapChartTrellisPropertyPage));
            this.trellisLayerLabel = new System.Windows.Forms.Label();
            this.labelRows = new System.Windows.Forms.Label();
            this.axisTrayControlRows = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.axisTrayControlColumns = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.labelColumns = new System.Windows.Forms.Label();
            this.radioButtonRowsColumns = new System.Windows.Forms.RadioButton();
            this.numericUpDownMaxRows = new System.Windows.Forms.NumericUpDown();
            this.labelMaxRows = new System.Windows.Forms.Label();
            this.labelMaxColumns = new System.Windows.Forms.Label();
            this.numericUpDownMaxColumns = new System.Windows.Forms.NumericUpDown();
            this.radioButtonPanels = new System.Windows.Forms.RadioButton();
            this.axisTrayControlPanels = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.labelPages = new System.Windows.Forms.Label();
            this.axisTrayControlPages = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.splitByLabel = new System.Windows.Forms.Label();
            this.rowsSettingsButton = new System.Windows.Forms.Button();
            this.columnsSettingsButton = new System.Windows.Forms.Button();
            this.pagesSettingsButton = new System.Windows.Forms.Button();
            this.panelSettingsButton = new System.Windows.Forms.Button();
            this.checkboxManualLayout = new System.Windows.Forms.CheckBox();
            this.trellisLayerComboBox = new System.Windows.Forms.ComboBox();
            this.otherTrellisLayersLabel = new System.Windows.Forms.Label();
            this.mapChartTrellisGridView = new Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages.MapChartTrellisGridView();
            this.showTrellisNotificationsCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxRows)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxColumns)).BeginInit();
            this.SuspendLayout();
            // 
            // trellisLayerLabel
            // 
            resources.ApplyResources(this.trellisLayerLabel, "trellisLayerLabel");
            this.trellisLayerLabel.Name = "trellisLayerLabel";
            // 
            // labelRows
            // 
            resources.ApplyResources(this.labelRows, "labelRows");
            this.labelRows.Name = "labelRows";
            // 
            // axisTrayControlRows
            // 
            this.axisTrayControlRows.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlRows, "axisTrayControlRows");
            this.axisTrayControlRows.BackColor = System.Drawing.Color.White;
            this.axisTrayControlRows.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlRows.Centered = false;
            this.axisTrayControlRows.DisplayExpression = false;
            this.axisTrayControlRows.ExcludeExpressionAlias = false;
            this.axisTrayControlRows.Name = "axisTrayControlRows";
            this.axisTrayControlRows.ShowBorder = true;
            this.axisTrayControlRows.ShowCumulativeSum = false;
            this.axisTrayControlRows.Vertical = false;
            // 
            // axisTrayControlColumns
            // 
            this.axisTrayControlColumns.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlColumns, "axisTrayControlColumns");
            this.axisTrayControlColumns.BackColor = System.Drawing.Color.White;
            this.axisTrayControlColumns.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlColumns.Centered = false;
            this.axisTrayControlColumns.DisplayExpression = false;
            this.axisTrayControlColumns.ExcludeExpressionAlias = false;
            this.axisTrayControlColumns.Name = "axisTrayControlColumns";
            this.axisTrayControlColumns.ShowBorder = true;
            this.axisTrayControlColumns.ShowCumulativeSum = false;
            this.axisTrayControlColumns.Vertical = false;
            // 
            // labelColumns
            // 
            resources.ApplyResources(this.labelColumns, "labelColumns");
            this.labelColumns.Name = "labelColumns";
            // 
            // radioButtonRowsColumns
            // 
            resources.ApplyResources(this.radioButtonRowsColumns, "radioButtonRowsColumns");
            this.radioButtonRowsColumns.Name = "radioButtonRowsColumns";
            this.radioButtonRowsColumns.UseVisualStyleBackColor = true;
            this.radioButtonRowsColumns.CheckedChanged += new System.EventHandler(this.radioButtonRowsColumns_CheckedChanged);
            // 
            // numericUpDownMaxRows
            // 
            resources.ApplyResources(this.numericUpDownMaxRows, "numericUpDownMaxRows");
            this.numericUpDownMaxRows.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownMaxRows.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownMaxRows.Name = "numericUpDownMaxRows";
            this.numericUpDownMaxRows.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownMaxRows.ValueChanged += new System.EventHandler(this.numericUpDownMaxRows_ValueChanged);
            // 
            // labelMaxRows
            // 
            resources.ApplyResources(this.labelMaxRows, "labelMaxRows");
            this.labelMaxRows.Name = "labelMaxRows";
            // 
            // labelMaxColumns
            // 
            resources.ApplyResources(this.labelMaxColumns, "labelMaxColumns");
            this.labelMaxColumns.Name = "labelMaxColumns";
            // 
            // numericUpDownMaxColumns
            // 
            resources.ApplyResources(this.numericUpDownMaxColumns, "numericUpDownMaxColumns");
            this.numericUpDownMaxColumns.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownMaxColumns.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownMaxColumns.Name = "numericUpDownMaxColumns";
            this.numericUpDownMaxColumns.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownMaxColumns.ValueChanged += new System.EventHandler(this.numericUpDownMaxColumns_ValueChanged);
            // 
            // radioButtonPanels
            // 
            resources.ApplyResources(this.radioButtonPanels, "radioButtonPanels");
            this.radioButtonPanels.Name = "radioButtonPanels";
            this.radioButtonPanels.UseVisualStyleBackColor = true;
            this.radioButtonPanels.CheckedChanged += new System.EventHandler(this.radioButtonPanels_CheckedChanged);
            // 
            // axisTrayControlPanels
            // 
            this.axisTrayControlPanels.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlPanels, "axisTrayControlPanels");
            this.axisTrayControlPanels.BackColor = System.Drawing.Color.White;
            this.axisTrayControlPanels.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlPanels.Centered = false;
            this.axisTrayControlPanels.DisplayExpression = false;
            this.axisTrayControlPanels.ExcludeExpressionAlias = false;
            this.axisTrayControlPanels.Name = "axisTrayControlPanels";
            this.axisTrayControlPanels.ShowBorder = true;
            this.axisTrayControlPanels.ShowCumulativeSum = false;
            this.axisTrayControlPanels.Vertical = false;
            // 
            // labelPages
            // 
            resources.ApplyResources(this.labelPages, "labelPages");
            this.labelPages.Name = "labelPages";
            // 
            // axisTrayControlPages
            // 
            this.axisTrayControlPages.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlPages, "axisTrayControlPages");
            this.axisTrayControlPages.BackColor = System.Drawing.Color.White;
            this.axisTrayControlPages.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlPages.Centered = false;
            this.axisTrayControlPages.DisplayExpression = false;
            this.axisTrayControlPages.ExcludeExpressionAlias = false;
            this.axisTrayControlPages.Name = "axisTrayControlPages";
            this.axisTrayControlPages.ShowBorder = true;
            this.axisTrayControlPages.ShowCumulativeSum = false;
            this.axisTrayControlPages.Vertical = false;
            // 
            // splitByLabel
            // 
            resources.ApplyResources(this.splitByLabel, "splitByLabel");
            this.splitByLabel.Name = "splitByLabel";
            // 
            // rowsSettingsButton
            // 
            resources.ApplyResources(this.rowsSettingsButton, "rowsSettingsButton");
            this.rowsSettingsButton.Name = "rowsSettingsButton";
            this.rowsSettingsButton.UseVisualStyleBackColor = true;
            this.rowsSettingsButton.Click += new System.EventHandler(this.rowsSettingsButton_Click);
            // 
            // columnsSettingsButton
            // 
            resources.ApplyResources(this.columnsSettingsButton, "columnsSettingsButton");
            this.columnsSettingsButton.Name = "columnsSettingsButton";
            this.columnsSettingsButton.UseVisualStyleBackColor = true;
            this.columnsSettingsButton.Click += new System.EventHandler(this.columnsSettingsButton_Click);
            // 
            // pagesSettingsButton
            // 
            resources.ApplyResources(this.pagesSettingsButton, "pagesSettingsButton");
            this.pagesSettingsButton.Name = "pagesSettingsButton";
            this.pagesSettingsButton.UseVisualStyleBackColor = true;
            this.pagesSettingsButton.Click += new System.EventHandler(this.pagesSettingsButton_Click);
            // 
            // panelSettingsButton
            // 
            resources.ApplyResources(this.panelSettingsButton, "panelSettingsButton");
            this.panelSettingsButton.Name = "panelSettingsButton";
            this.panelSettingsButton.UseVisualStyleBackColor = true;
            this.panelSettingsButton.Click += new System.EventHandler(this.panelSettingsButton_Click);
            // 
            // checkboxManualLayout
            // 
            resources.ApplyResources(this.checkboxManualLayout, "checkboxManualLayout");
            this.checkboxManualLayout.Name = "checkboxManualLayout";
            this.checkboxManualLayout.UseVisualStyleBackColor = true;
            this.checkboxManualLayout.CheckedChanged += new System.EventHandler(this.checkboxManualLayout_CheckedChanged);
            // 
            // trellisLayerComboBox
            // 
            this.trellisLayerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.trellisLayerComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.trellisLayerComboBox, "trellisLayerComboBox");
            this.trellisLayerComboBox.Name = "trellisLayerComboBox";
            this.trellisLayerComboBox.SelectedIndexChanged += new System.EventHandler(this.OnTrellisLayerComboBoxSelectedIndexChanged);
            // 
            // otherTrellisLayersLabel
            // 
            resources.ApplyResources(this.otherTrellisLayersLabel, "otherTrellisLayersLabel");
            this.otherTrellisLayersLabel.Name = "otherTrellisLayersLabel";
            // 
            // mapChartTrellisGridView
            // 
            resources.ApplyResources(this.mapChartTrellisGridView, "mapChartTrellisGridView");
            this.mapChartTrellisGridView.Name = "mapChartTrellisGridView";
            // 
            // showTrellisNotificationsCheckBox
            // 
            resources.ApplyResources(this.showTrellisNotificationsCheckBox, "showTrellisNotificationsCheckBox");
            this.showTrellisNotificationsCheckBox.Name = "showTrellisNotificationsCheckBox";
            this.showTrellisNotificationsCheckBox.UseVisualStyleBackColor = true;
            this.showTrellisNotificationsCheckBox.CheckedChanged += new System.EventHandler(this.ShowTrellisNotificationsCheckBoxCheckedChanged);
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.showTrellisNotificationsCheckBox);
            this.Controls.Add(this.mapChartTrellisGridView);
            this.Controls.Add(this.otherTrellisLayersLabel);
            this.Controls.Add(this.trellisLayerLabel);
            this.Controls.Add(this.trellisLayerComboBox);
            this.Controls.Add(this.checkboxManualLayout);
            this.Controls.Add(this.panelSettingsButton);
            this.Controls.Add(this.pagesSettingsButton);
            this.Controls.Add(this.columnsSettingsButton);
            this.Controls.Add(this.rowsSettingsButton);
            this.Controls.Add(this.splitByLabel);
            this.Controls.Add(this.numericUpDownMaxColumns);
            this.Controls.Add(this.numericUpDownMaxRows);
            this.Controls.Add(this.radioButtonPanels);
            this.Controls.Add(this.radioButtonRowsColumns);
            this.Controls.Add(this.axisTrayControlPanels);
            this.Controls.Add(this.axisTrayControlPages);
            this.Controls.Add(this.axisTrayControlColumns);
            this.Controls.Add(this.labelMaxColumns);
            this.Controls.Add(this.labelPages);
            this.Controls.Add(this.labelMaxRows);
            this.Controls.Add(this.labelColumns);
            this.Controls.Add(this.labelRows);
            this.Controls.Add(this.axisTrayControlRows);
            this.Name = "MapChartTrellisPropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxRows)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxColumns)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion

        private void ShowTrellisNotificationsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            // Flips the chart flag on each user change instead of reading Checked. Because of
            // this, it matches the box only if the box was loaded from the flag in
            // OnUpdateControls.
            mapChart.ShowTrellisLayerNotifications = !mapChart.ShowTrellisLayerNotifications;
        }
    }
}
