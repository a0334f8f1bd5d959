using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A property page for a legend.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class LegendPropertyPage : PropertyPage
	{
		/// <summary>
		/// Set to null in Dispose, so nothing may touch the legend once the page is disposed.
		/// </summary>
		private Legend legend;

		/// <summary>
		/// Set on the first user change only, so oldMaxValuesPerLegendItem keeps the value from
		/// before any edit and a single action is logged on dispose.
		/// </summary>
		private bool maxValuesPerLegendItemChanged;
		private int oldMaxValuesPerLegendItem;

		private IContainer components = null;
		private CheckBox showLegendCheckBox;
		private Label itemsLabel;
		private ListView legendItemsListView;
		private ColumnHeader columnHeader1;
		private GroupBox itemSettingsGroupBox;
		private CheckBox showAxisSelectorCheckBox;
		private CheckBox showTitleCheckBox;
		private RadioButton rightRadioButton;
		private RadioButton leftRadioButton;
		private Label positionLabel;
		private Label maxValuesPerLegendItemlabel;
		private NumericUpDown maxValuesPerLegendItemUpDown;
		private CheckBox dockItemsToLegendCheckBox;

		[SuppressMessage("Reliability", "RE0001:DisposableFieldsShouldBeDisposed", Justification = "Assigned null after being disposed")]
		private LegendPropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LegendPropertyPage"/> class.
		/// </summary>
		/// <param name="legend">The legend that this property page should be associated with.</param>
		/// <param name="topicId">A topic id that will be used when the Help button is pressed or F1 is pressed when the page is active.</param>
		[SuppressMessage("Reliability", "RE0001:DisposableFieldsShouldBeDisposed", Justification = "Property page is disposed by its container.")]
		public LegendPropertyPage(Legend legend, string topicId)
			: base(topicId)
		{
			// Checked before InitializeComponent because the item loop and triggers below read
			// legend at once.
			Robustness.ValidateArgumentNotNull("legend", legend);

			this.legend = legend;
			this.InitializeComponent();

			// Wrap legend items information.
			
			#region Create triggers
			List<Trigger> legendItemTriggers = new List<Trigger>();
			// The list is filled once here; the triggers refresh check states and settings but
			// never add or remove rows.
			foreach (LegendItem legendItem in legend.Items)
			{
				ItemWrapper wrapper = new ItemWrapper(legendItem);
				ListViewItem listViewItem = new ListViewItem
				{
					Name = wrapper.ToString(),
					Text = wrapper.ToString(),
					Tag = wrapper,
					Checked = legendItem.Visible,
					Selected = false
				};
				this.legendItemsListView.Items.Add(listViewItem);

				// Changes during one event won't trigger multiple events, so composite triggers aren't needed.
				legendItemTriggers.Add(Trigger.CreatePropertyTrigger(legendItem, LegendItem.PropertyNames.Visible));
				legendItemTriggers.Add(Trigger.CreatePropertyTrigger(legendItem, LegendItem.PropertyNames.ShowSubItemsInHorizontalLegend));
			}

			// One composite trigger, so a change to legend visibility, the item collection or any
			// item's visibility or horizontal layout refreshes every control at once.
			EventManager.AddEventHandler(
				new ExternalEventHandler(this.UpdateControls),
				new[] {
						Trigger.CreateCompositeTrigger(new[] {
						
						// Legend visibility, since this property page contains the control for it.
						Trigger.CreatePropertyTrigger(this.legend, Legend.PropertyNames.Visible),

						// New legend item
						Trigger.CreatePropertyTrigger(this.legend.Items, Legend.LegendItemCollection.PropertyNames.Items),

						// Triggers for VisibilityChanged and ShowSubItemsInHorizontalLegendChanged for each item  
						Trigger.CreateCompositeTrigger(legendItemTriggers.ToArray())})});
			#endregion

			// Narrows the designer's upper bound of 300 to 250; this runs after
			// InitializeComponent, so these limits are the ones that apply.
			this.maxValuesPerLegendItemUpDown.Minimum = 1;
			this.maxValuesPerLegendItemUpDown.Maximum = 250;
		}

		/// <summary>
		/// Occurs after this page have been loaded.
		/// </summary>
		/// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Hooked here, not in the designer, so selecting the first row below fires a single
			// refresh, and the Checked values set while the list was filled raise no handler.
			this.legendItemsListView.ItemChecked += this.LegendItemsListViewItemChecked;
			this.legendItemsListView.SelectedIndexChanged += this.LegendItemsListViewSelectedIndexChanged;

			// Selecting the first row raises SelectedIndexChanged, which refreshes the controls;
			// with no rows nothing would do that, so the refresh is called directly.
			if (this.legendItemsListView.Items.Count > 0)
			{
				this.legendItemsListView.Items[0].Selected = true;
			}
			else
			{
				this.UpdateControls();
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:LegendPropertyPage"/>:
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; False to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Runs whether or not disposing is true, and before legend is set to null, since it
			// reads legend for the new value and the visual type name.
			if (this.maxValuesPerLegendItemChanged)
			{
				AnalysisApplication.LogAction(
					AnalysisAction.ChangeMaxValuesPerLegendItem,
					true,
					this.oldMaxValuesPerLegendItem.ToString(),
					this.legend.MaxValuesPerLegendItem.ToString(),
					this.legend.GetAncestor<Visual>().TypeId.Name);
			}

			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				this.legend = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates this property pages controls to match the underlying document.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			this.showLegendCheckBox.Checked = this.legend.Visible;
			if (this.legend.Dock == LegendDock.Right)
			{
				this.rightRadioButton.Checked = true;
			}
			else
			{
				this.leftRadioButton.Checked = true;
			}

			// Assigning a value outside 1..250 makes NumericUpDown throw, so the legend value is
			// expected to lie in that range.
			this.maxValuesPerLegendItemUpDown.Value = this.legend.MaxValuesPerLegendItem;

			// Update the list with legend items.
			for (int i = 0; i < this.legendItemsListView.Items.Count; i++)
			{
				ListViewItem listViewItem = this.legendItemsListView.Items[i];
				// Item is read from the Tag, not matched by index, so the row order need not
				// follow legend.Items.
				LegendItem legendItem = ((ItemWrapper)listViewItem.Tag).Item;
				listViewItem.Checked = legendItem.Visible;
			}

			this.UpdateSettingsGroupBoxItems();
		}

		/// <summary>
		/// Updates the items in the settings group box.
		/// </summary>
		private void UpdateSettingsGroupBoxItems()
		{
			// With nothing selected the item settings keep their last state.
			if (this.legendItemsListView.SelectedItems.Count > 0)
			{
				LegendItem legendItem = ((ItemWrapper)this.legendItemsListView.SelectedItems[0].Tag).Item;

				if (legendItem == null)
				{
					return;
				}

				this.UpdateSettingsForLegendItem(legendItem);
			}
		}

		/// <summary>
		/// Updates the settings for a given legend item.
		/// </summary>
		/// <param name="legendItem">The legend item.</param>
		private void UpdateSettingsForLegendItem(LegendItem legendItem)
		{
			// Text, filtering and fitting model items have no title, axis selector or horizontal
			// layout, so all three boxes are cleared and disabled.
			if ((legendItem is LegendTextItem) || (legendItem is LegendFilteringsItem || (legendItem is LegendFittingModelCollectionItem)))
			{
				this.showTitleCheckBox.Enabled = false;
				this.showTitleCheckBox.Checked = false; 
				this.showAxisSelectorCheckBox.Enabled = false;
				this.showAxisSelectorCheckBox.Checked = false;

				this.dockItemsToLegendCheckBox.Enabled = false;
				this.dockItemsToLegendCheckBox.Checked = false;
			}
			else
			{
				this.showTitleCheckBox.Enabled = true;
				this.showTitleCheckBox.Checked = legendItem.ShowTitle;

				LegendAxisItem legendAxisItem = legendItem as LegendAxisItem;
				// Enabled follows CanBeHorizontal, but the check mark shows the stored value even
				// when the box is disabled.
				this.dockItemsToLegendCheckBox.Enabled = legendItem.CanBeHorizontal;
				this.dockItemsToLegendCheckBox.Checked = legendItem.ShowSubItemsInHorizontalLegend;

				if (legendAxisItem != null)  // colorAxis, sizeAxis, shapeAxis or splitAxis
				{
					// The selector box is enabled only when the axis item has a main or additional
					// selector.
					if (legendAxisItem.HasAxisSelector || legendAxisItem.HasAdditionalAxisSelectors)  // colorAxis, sizeAxis, shapeAxis 
					{
						this.showAxisSelectorCheckBox.Enabled = true;
						this.showAxisSelectorCheckBox.Checked = legendAxisItem.ShowAxisSelector;
					}
					else // splitAxis, time series, date axis
					{
						this.showAxisSelectorCheckBox.Checked = false;
						this.showAxisSelectorCheckBox.Enabled = false;
					}
				}
				else
				{
					this.showAxisSelectorCheckBox.Checked = false;
					this.showAxisSelectorCheckBox.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Occurs when the show legend check box is clicked.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void showLegendCheckBox_Click(object sender, EventArgs e)
		{
			// Click, not CheckedChanged, so programmatic updates don't write back; the IsUpdating
			// check also covers refreshes.
			if (this.IsUpdating)
			{
				return;
			}

			this.legend.Visible = this.showLegendCheckBox.Checked;
		}

		/// <summary>
		/// Handles the CheckedChanged event of the showTitleCheckBox control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void ShowTitleCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.legendItemsListView.SelectedItems.Count > 0)
			{
				((ItemWrapper)this.legendItemsListView.SelectedItems[0].Tag).Item.ShowTitle = this.showTitleCheckBox.Checked;
			}
		}

		/// <summary>
		/// Handles the CheckedChanged event of the showAxisSelectorCheckbox control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void ShowAxisSelectorCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.legendItemsListView.SelectedItems.Count > 0)
			{
				LegendAxisItem legendAxisItem = ((ItemWrapper)this.legendItemsListView.SelectedItems[0].Tag).Item as LegendAxisItem;
				if (legendAxisItem != null)
				{
					legendAxisItem.ShowAxisSelector = this.showAxisSelectorCheckBox.Checked;
				}
			}
		}

		/// <summary>
		/// Handles the CheckedChanged event of the dockItemsToLegendCheckbox control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void DockItemsToLegendCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.legendItemsListView.SelectedItems.Count > 0)
			{
				LegendItem legendItem = ((ItemWrapper)(this.legendItemsListView.SelectedItems[0].Tag)).Item;
				legendItem.ShowSubItemsInHorizontalLegend = this.dockItemsToLegendCheckBox.Checked;

				// The visualization is looked up only to name its type in the logged action.
				Visualization visualization = this.legend.Context.GetAncestor<Visualization>();
				AnalysisApplication.LogAction(AnalysisAction.LegendOrientation, true, visualization.TypeId.Name, legendItem.ShowSubItemsInHorizontalLegend ? "Horizontally" : "Vertically", "PropertiesDialog");
			}
		}

		private void LegendItemsListViewItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			((ItemWrapper)e.Item.Tag).Item.Visible = e.Item.Checked;
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the legendItemsListView control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void LegendItemsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			// A selection change only refreshes the controls; the document is left unchanged.
			if (this.IsUpdating)
			{
				return;
			}
			this.UpdateControls();
		}

		/// <summary>
		/// Occurs when the docked right checkbox changes state.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event arguments.</param>
		private void DockRightRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}
			// Radio buttons raise CheckedChanged both when checked and when unchecked, so this
			// also runs when Right loses its check; the other button's handler then sets the final
			// side.
			this.legend.Dock = LegendDock.Right;
		}

		/// <summary>
		/// Occurs when the docked left checkbox changes state.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event arguments.</param>
		private void DockLeftRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}
			this.legend.Dock = LegendDock.Left;
		}

		/// <summary>
		/// Writes straight to the legend on each value change; the change is logged only once, on
		/// dispose.
		/// </summary>
		private void MaxValuesPerLegendItemValueChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (!this.maxValuesPerLegendItemChanged)
			{
				this.oldMaxValuesPerLegendItem = this.legend.MaxValuesPerLegendItem;
				this.maxValuesPerLegendItemChanged = true;
			}

			this.legend.MaxValuesPerLegendItem = (int)this.maxValuesPerLegendItemUpDown.Value;
		}

		/// <summary>
		/// Creates and lays out the controls of this page.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LegendPropertyPage));
			this.showLegendCheckBox = new CheckBox();
			this.itemsLabel = new Label();
			this.legendItemsListView = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.itemSettingsGroupBox = new GroupBox();
			this.dockItemsToLegendCheckBox = new CheckBox();
			this.showAxisSelectorCheckBox = new CheckBox();
			this.showTitleCheckBox = new CheckBox();
			this.rightRadioButton = new RadioButton();
			this.leftRadioButton = new RadioButton();
			this.positionLabel = new Label();
			this.maxValuesPerLegendItemlabel = new Label();
			this.maxValuesPerLegendItemUpDown = new NumericUpDown();
			this.itemSettingsGroupBox.SuspendLayout();
			((ISupportInitialize)this.maxValuesPerLegendItemUpDown).BeginInit();
			this.SuspendLayout();
			// 
			// showLegendCheckBox
			// 
			resources.ApplyResources(this.showLegendCheckBox, "showLegendCheckBox");
			this.showLegendCheckBox.Name = "showLegendCheckBox";
			this.showLegendCheckBox.UseVisualStyleBackColor = true;
			this.showLegendCheckBox.Click += new EventHandler(this.showLegendCheckBox_Click);
			// 
			// itemsLabel
			// 
			resources.ApplyResources(this.itemsLabel, "itemsLabel");
			this.itemsLabel.Name = "itemsLabel";
			// 
			// legendItemsListView
			// 
			resources.ApplyResources(this.legendItemsListView, "legendItemsListView");
			this.legendItemsListView.CheckBoxes = true;
			this.legendItemsListView.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
			this.legendItemsListView.HeaderStyle = ColumnHeaderStyle.None;
			this.legendItemsListView.HideSelection = false;
			this.legendItemsListView.MultiSelect = false;
			this.legendItemsListView.Name = "legendItemsListView";
			this.legendItemsListView.ShowGroups = false;
			this.legendItemsListView.ShowItemToolTips = true;
			this.legendItemsListView.UseCompatibleStateImageBehavior = false;
			this.legendItemsListView.View = View.Details;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// itemSettingsGroupBox
			// 
			resources.ApplyResources(this.itemSettingsGroupBox, "itemSettingsGroupBox");
			this.itemSettingsGroupBox.Controls.Add(this.dockItemsToLegendCheckBox);
			this.itemSettingsGroupBox.Controls.Add(this.showAxisSelectorCheckBox);
			this.itemSettingsGroupBox.Controls.Add(this.showTitleCheckBox);
			this.itemSettingsGroupBox.Name = "itemSettingsGroupBox";
			this.itemSettingsGroupBox.TabStop = false;
			// 
			// dockItemsToLegendCheckBox
			// 
			resources.ApplyResources(this.dockItemsToLegendCheckBox, "dockItemsToLegendCheckBox");
			this.dockItemsToLegendCheckBox.Name = "dockItemsToLegendCheckBox";
			this.dockItemsToLegendCheckBox.UseVisualStyleBackColor = true;
			this.dockItemsToLegendCheckBox.CheckedChanged += new EventHandler(this.DockItemsToLegendCheckBoxCheckedChanged);
			// 
			// showAxisSelectorCheckBox
			// 
			resources.ApplyResources(this.showAxisSelectorCheckBox, "showAxisSelectorCheckBox");
			this.showAxisSelectorCheckBox.Name = "showAxisSelectorCheckBox";
			this.showAxisSelectorCheckBox.UseVisualStyleBackColor = true;
			this.showAxisSelectorCheckBox.CheckedChanged += new EventHandler(this.ShowAxisSelectorCheckBoxCheckedChanged);
			// 
			// showTitleCheckBox
			// 
			resources.ApplyResources(this.showTitleCheckBox, "showTitleCheckBox");
			this.showTitleCheckBox.Name = "showTitleCheckBox";
			this.showTitleCheckBox.UseVisualStyleBackColor = true;
			this.showTitleCheckBox.CheckedChanged += new EventHandler(this.ShowTitleCheckBoxCheckedChanged);
			// 
			// rightRadioButton
			// 
			resources.ApplyResources(this.rightRadioButton, "rightRadioButton");
			this.rightRadioButton.Name = "rightRadioButton";
			this.rightRadioButton.TabStop = true;
			this.rightRadioButton.UseVisualStyleBackColor = true;
			this.rightRadioButton.CheckedChanged += new EventHandler(this.DockRightRadioButtonCheckedChanged);
			// 
			// leftRadioButton
			// 
			resources.ApplyResources(this.leftRadioButton, "leftRadioButton");
			this.leftRadioButton.Name = "leftRadioButton";
			this.leftRadioButton.TabStop = true;
			this.leftRadioButton.UseVisualStyleBackColor = true;
			this.leftRadioButton.CheckedChanged += new EventHandler(this.DockLeftRadioButtonCheckedChanged);
			// 
			// positionLabel
			// 
			resources.ApplyResources(this.positionLabel, "positionLabel");
			this.positionLabel.Name = "positionLabel";
			// 
			// maxValuesPerLegendItemlabel
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemlabel, "maxValuesPerLegendItemlabel");
			this.maxValuesPerLegendItemlabel.Name = "maxValuesPerLegendItemlabel";
			// 
			// maxValuesPerLegendItemUpDown
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemUpDown, "maxValuesPerLegendItemUpDown");
			this.maxValuesPerLegendItemUpDown.Maximum = new decimal(new int[] { 300, 0, 0, 0 });
			this.maxValuesPerLegendItemUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.maxValuesPerLegendItemUpDown.Name = "maxValuesPerLegendItemUpDown";
			this.maxValuesPerLegendItemUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.maxValuesPerLegendItemUpDown.ValueChanged += new EventHandler(this.MaxValuesPerLegendItemValueChanged);
			// 
			// LegendPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.maxValuesPerLegendItemUpDown);
			this.Controls.Add(this.maxValuesPerLegendItemlabel);
			this.Controls.Add(this.positionLabel);
			this.Controls.Add(this.leftRadioButton);
			this.Controls.Add(this.rightRadioButton);
			this.Controls.Add(this.itemSettingsGroupBox);
			this.Controls.Add(this.legendItemsListView);
			this.Controls.Add(this.itemsLabel);
			this.Controls.Add(this.showLegendCheckBox);
			this.Name = "LegendPropertyPage";
			this.itemSettingsGroupBox.ResumeLayout(false);
			this.itemSettingsGroupBox.PerformLayout();
			((ISupportInitialize)this.maxValuesPerLegendItemUpDown).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region ItemWrapperClass

		/// <summary>
		/// Wrapper class for LegendItems. Used to present legend item ToString() representation.
		/// </summary>
		private class ItemWrapper
		{
			/// <summary>
			/// Returns the legend item.
			/// </summary>
			private readonly LegendItem item;

			/// <summary>
			/// Initializes a new instance of the <see cref="ItemWrapper"/> class.
			/// </summary>
			/// <param name="item">The legend item to wrap.</param>
			public ItemWrapper(LegendItem item)
			{
				this.item = item;
			}

			public LegendItem Item
			{
				get
				{
					return this.item;
				}
			}

			/// <summary>
			/// Returns a String that represents the current Object.
			/// </summary>
			/// <returns>A String that represents the current Object.</returns>
			public override string ToString()
			{
				// Access-key markers are removed so the title shows as plain text in the list.
				return this.item.Title.StripAccessKeys();
			}
		}

		#endregion
	}
}
