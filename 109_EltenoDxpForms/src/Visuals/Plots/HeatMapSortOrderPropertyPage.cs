using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using SortOrder = Elteno.Dxp.Data.SortOrder;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// PropertyPage for setting the SortOrder and SortBy properties of a Heat Map.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	[DesignTimeVisible(false)]
	internal class HeatMapSortOrderPropertyPage : PropertyPage
	{
		#region Constructor

		/// <summary>
		/// Constructs a property page for setting the sort orders of a heat map.
		/// </summary>
		public HeatMapSortOrderPropertyPage()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Constructs a property page for setting the sort orders of a heat map.
		/// </summary>
		/// <param name="heatMap">The heat map on which the sort orders are set.</param>
		public HeatMapSortOrderPropertyPage(HeatMap heatMap, string topicId)
			: base(topicId)
		{
			InitializeComponent();
			// Checked after InitializeComponent, so the controls exist even when this throws.
			Robustness.ValidateArgumentNotNull("heatMap", heatMap);

			this.heatMap = heatMap;

			// Setup triggers and callback
			var triggerTrellisingState = Trigger.CreateCompositeTrigger(new Trigger[]
			{
				Trigger.CreatePropertyTrigger(heatMap.Trellis, Trellis.PropertyNames.TrellisMode),
				Trigger.CreatePropertyTrigger(heatMap.Trellis.RowAxis, Axis.PropertyNames.PlotExpression), 
				Trigger.CreatePropertyTrigger(heatMap.Trellis.ColumnAxis, Axis.PropertyNames.PlotExpression), 
				Trigger.CreatePropertyTrigger(heatMap.Trellis.PageAxis, Axis.PropertyNames.PlotExpression), 
				Trigger.CreatePropertyTrigger(heatMap.Trellis.PanelAxis, Axis.PropertyNames.PlotExpression), 
			});
			// Refreshes the controls whenever an input of the enable rules changes: the sort
			// settings, the measure and X axis data configuration, row dendrogram visibility, or
			// the trellis mode and axes.
			EventManager.AddEventHandler(base.UpdateControls,
				Trigger.CreatePropertyTrigger(this.heatMap, new PropertyName[] {HeatMap.PropertyNames.SortOrder, HeatMap.PropertyNames.SortBy}),
				Trigger.CreatePropertyTrigger(this.heatMap.MeasureAxis, Axis.PropertyNames.DataConfiguration),
				Trigger.CreatePropertyTrigger(this.heatMap.XAxis, Axis.PropertyNames.DataConfiguration),
				Trigger.CreatePropertyTrigger(this.heatMap.RowDendrogram, Dendrogram.PropertyNames.Visible),
				triggerTrellisingState);
			
			// Initial sync from the model.
			UpdateControls();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">Whether a managed resources should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Remove references
				heatMap = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the controls based on the current state.
		/// </summary>
		protected override void OnUpdateControls()
		{
			// The combo box is refilled first so that SelectedIndex below reflects the current
			// SortBy.
			UpdateComboBox();
			UpdateRadioButtons();

			var hasData = heatMap.Data.DataTableReference != null;
			var xAxisExpressionIsEmpty = heatMap.XAxis.PlotExpression.IsEmpty;
			var dendrogramVisible = heatMap.RowDendrogram.Visible;
			var isTrellising = heatMap.Trellis.IsTrellising;
			var isSortable = !heatMap.SortBy.IsEmpty;
			// Index 0 is the None row.
			var hasSortAxis = SortByComboBox.SelectedIndex != 0;

			// Sorting is offered only with data, an empty X axis, a hidden row dendrogram and no
			// trellising. The direction also needs a non-empty SortBy and a real column selected.
			SortByComboBox.Enabled = hasData && xAxisExpressionIsEmpty && !dendrogramVisible && !isTrellising;
			ascendingRadioButton.Enabled = hasData && xAxisExpressionIsEmpty && isSortable && hasSortAxis && !dendrogramVisible && !isTrellising;
			descendingRadioButton.Enabled = hasData && xAxisExpressionIsEmpty && isSortable && hasSortAxis && !dendrogramVisible && !isTrellising;
		}

		#endregion

		#region Update methods

		/// <summary>
		/// Updates the content of the current sort axis combobox to match the measure axis expression.
		/// </summary>
		private void UpdateComboBox()
		{
			// Get all the column names in the measure axis
			var items = heatMap.MeasureAxis.PlotExpression.AxisExpressions;
			// One extra slot for the None row.
			var measureAxisColumnNames = new System.Collections.Generic.List<string>(items.Count + 1);
			foreach (var axisExpression in items)
			{
				measureAxisColumnNames.Add(axisExpression.GetDisplayName(null, false, false, null));
			}

			SortByComboBox.BeginUpdate();

			// Clear items
			SortByComboBox.Items.Clear();

			// Add None as a first row
			SortByComboBox.Items.Add(Elteno.Dxp.Forms.Properties.Resources.NoneString);

			// and add the rest
			foreach (var columnName in measureAxisColumnNames)
			{
				SortByComboBox.Items.Add(columnName);
			}

			// Select matching column name
			if (heatMap.SortBy.IsEmpty)
			{
				SortByComboBox.SelectedIndex = 0;
			}
			else
			{
				// FindString returns the first item that starts with the text, ignoring case. If
				// nothing matches, None is shown and the model is left unchanged.
				var index = SortByComboBox.FindString(heatMap.SortBy.ToString());
				if (index == -1)
				{
					SortByComboBox.SelectedIndex = 0;
				}
				else
				{
					SortByComboBox.SelectedIndex = index;
				}
			}

			SortByComboBox.EndUpdate();
		}

		/// <summary>
		/// Updates the checked property of the radio buttons.
		/// </summary>
		private void UpdateRadioButtons()
		{
			// Both buttons end up unchecked when SortOrder is neither value.
			ascendingRadioButton.Checked = heatMap.SortOrder == SortOrder.Ascending;
			descendingRadioButton.Checked = heatMap.SortOrder == SortOrder.Descending;
		}

		#endregion

		#region Event handler methods

		/// <summary>
		/// Updates the model based on the new sort axis.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event information since the last event.</param>
		private void SortBy_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skips model writes while the controls are being refreshed from the model.
			if (IsUpdating)
			{
				// Do nothing
				return;
			}

			if (SortByComboBox.SelectedIndex > 0) // First row: None
			{
				var columnName = SortByComboBox.SelectedItem.ToString();
				// The key holds the column's display name as its single value.
				heatMap.SortBy = new CategoryKey(new object[] { columnName });
			}
			else
			{
				heatMap.SortBy = CategoryKey.Empty;
			}
		}

		/// <summary>
		/// Updates the model based on the new sort order.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event information since the last event.</param>
		private void Ascending_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				// Do nothing!
				return;
			}

			// The only handler for both buttons, since they toggle together. The order is written
			// only when a sort column is selected.
			if (SortByComboBox.SelectedIndex > 0)
			{
				heatMap.SortOrder = ascendingRadioButton.Checked ? SortOrder.Ascending : SortOrder.Descending;
			}
		}

		#endregion

		#region Windows Form Designer generated code - should not be manually edited after here

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapSortOrderPropertyPage));
			this.descendingRadioButton = new System.Windows.Forms.RadioButton();
			this.ascendingRadioButton = new System.Windows.Forms.RadioButton();
			this.SortByComboBox = new System.Windows.Forms.ComboBox();
			this.label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// descendingRadioButton
			// 
			resources.ApplyResources(this.descendingRadioButton, "descendingRadioButton");
			this.descendingRadioButton.Name = "descendingRadioButton";
			this.descendingRadioButton.UseVisualStyleBackColor = true;
			// 
			// ascendingRadioButton
			// 
			resources.ApplyResources(this.ascendingRadioButton, "ascendingRadioButton");
			this.ascendingRadioButton.Checked = true;
			this.ascendingRadioButton.Name = "ascendingRadioButton";
			this.ascendingRadioButton.TabStop = true;
			this.ascendingRadioButton.UseVisualStyleBackColor = true;
			this.ascendingRadioButton.CheckedChanged += new System.EventHandler(this.Ascending_CheckedChanged);
			// 
			// SortByComboBox
			// 
			resources.ApplyResources(this.SortByComboBox, "SortByComboBox");
			this.SortByComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SortByComboBox.FormattingEnabled = true;
			this.SortByComboBox.Name = "SortByComboBox";
			this.SortByComboBox.SelectedIndexChanged += new System.EventHandler(this.SortBy_SelectedIndexChanged);
			// 
			// label
			// 
			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";
			// 
			// HeatMapSortOrderPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ascendingRadioButton);
			this.Controls.Add(this.descendingRadioButton);
			this.Controls.Add(this.SortByComboBox);
			this.Controls.Add(this.label);
			this.Name = "HeatMapSortOrderPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private HeatMap heatMap;
		private System.ComponentModel.IContainer components;
		private RadioButton descendingRadioButton;
		private RadioButton ascendingRadioButton;
		private ComboBox SortByComboBox;
		private Label label;

		#endregion
	}
}
