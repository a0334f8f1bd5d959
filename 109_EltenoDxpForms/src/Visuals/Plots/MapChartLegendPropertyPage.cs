/*
 * Lets the user edit a map chart's legend: whether it shows, which side it docks to, the cap on
 * values per item, and the visibility and display options of each legend entry. RebuildControls
 * fills a tree with the chart's own legend items, then with each data or WMS layer and their
 * entries, tagging every node with the model object it stands for. It registers handlers that
 * rebuild the tree when the item lists change and refresh the controls when visibility or titles
 * change. OnUpdateControls copies model state into the controls, and the event handlers write user
 * changes back to the chart through the node tags. Dispose logs a changed value cap once, when the
 * page closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using static Elteno.Dxp.Application.Visuals.Legend;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Services;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
using MapChartLayerCollection = Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class MapChartLegendPropertyPage : PropertyPage
	{
		#region Fields
		/// <summary>
		/// Chart whose legend and layers the page reads and edits; set once in the public
		/// constructor.
		/// </summary>
		readonly MapChart mapChart;

		/// <summary>
		/// Set on the first user edit of the value cap, so Dispose knows to log the change.
		/// </summary>
		bool maxValuesPerLegendItemChanged;
		/// <summary>
		/// Cap value captured before the first edit, not updated by later edits.
		/// </summary>
		int oldMaxValuesPerLegendItem;

		/// <summary>
		/// Holds designer components; it is disposed only when disposing is true and it is not
		/// null.
		/// </summary>
		private IContainer components;
		private CheckBox showLegendCheckBox;
		private Label itemsLabel;
		private GroupBox itemSettingsGroupBox;
		private CheckBox showAxisSelectorCheckBox;
		private CheckBox showTitleCheckBox;
		private RadioButton rightRadioButton;
		private RadioButton leftRadioButton;
		private Label positionLabel;
		private TreeView legendItemsTreeView;
		private NumericUpDown maxValuesPerLegendItemUpDown;
		private Label maxValuesPerLegendItemlabel;
		private CheckBox dockItemsToLegendCheckBox;
		#endregion

		#region constructor

		/// <summary>
		/// Throws through ValidateArgumentNotNull on a null chart, before any control is built.
		/// </summary>
		public MapChartLegendPropertyPage(MapChart mapChart, string topicId)
			: base(topicId)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("mapChart", mapChart);

			this.mapChart = mapChart;

			InitializeComponent();

			// Replaces the designer range of 1 to 300, so the cap can be 1 to 250;
			// OnUpdateControls then assigns the legend's value, and NumericUpDown throws for a
			// value outside this range.
			this.maxValuesPerLegendItemUpDown.Minimum = 1;
			this.maxValuesPerLegendItemUpDown.Maximum = 250;
			// Clears the tree nodes loaded from resources by InitializeComponent and builds the
			// real ones before the first refresh.
			RebuildControls();
			UpdateControls();
		}

		/// <summary>
		/// Builds only the controls; mapChart stays null, so the members that read it cannot be
		/// used on an instance made this way.
		/// </summary>
		private MapChartLegendPropertyPage()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// Logs before base disposal, pairing the captured old cap with the legend's current
			// one: edits 10 to 20 to 30 log "10" and "30".
			if (this.maxValuesPerLegendItemChanged)
			{
				AnalysisApplication.LogAction(AnalysisAction.ChangeMaxValuesPerLegendItem, true, oldMaxValuesPerLegendItem.ToString(), this.mapChart.Legend.MaxValuesPerLegendItem.ToString(), this.mapChart.Legend.GetAncestor<Visual>().TypeId.Name);
			}
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region methods called by the framework

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			this.showLegendCheckBox.Checked = this.mapChart.Legend.Visible;
			this.leftRadioButton.Checked = this.mapChart.Legend.Dock == LegendDock.Left;
			this.rightRadioButton.Checked = this.mapChart.Legend.Dock == LegendDock.Right;
			this.maxValuesPerLegendItemUpDown.Value = this.mapChart.Legend.MaxValuesPerLegendItem;

			// Walks two levels only, matching the depth RebuildControls gives the tree: top-level
			// items or layers, then layer entries.
			foreach (TreeNode parentNode in this.legendItemsTreeView.Nodes)
			{
				UpdateNode(parentNode);

				foreach (TreeNode childNode in parentNode.Nodes)
				{
					UpdateNode(childNode);
				}
			}

			// Initialize the item settings group box.
			UpdateSettingsGroupBoxItems();
		}

		/// <summary>
		/// Refreshes a node's text and check state from its tag. LegendItem is tested first, then
		/// the two layer types; a tag of any other type leaves the node unchanged.
		/// </summary>
		static void UpdateNode(TreeNode node)
		{
			LegendItem legendItem = node.Tag as LegendItem;
			if (legendItem != null)
			{
				node.Text = legendItem.Title;
				node.Checked = legendItem.Visible;
				return;
			}

			MapChartDataLayer dataLayer = node.Tag as MapChartDataLayer;
			if (dataLayer != null)
			{
				// Layer nodes show the layer title combined with its layer type's display name via
				// a localized format; their check mirrors the layer legend's visibility, not the
				// layer's own.
				node.Text = Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.MapChartLegendPropertyPage_LayerNodeTextFormat, dataLayer.Title, MapChartLayerTypeIdentifiers.GetLayerType(dataLayer).DisplayName);
				node.Checked = dataLayer.Visualization.Legend.Visible;
				return;
			}

			WmsLayer webServiceLayer = node.Tag as WmsLayer;
			if (webServiceLayer != null)
			{
				node.Text = Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.MapChartLegendPropertyPage_LayerNodeTextFormat, webServiceLayer.Title, MapChartLayerTypeIdentifiers.GetLayerType(webServiceLayer).DisplayName);
				node.Checked = webServiceLayer.Legend.Visible;
			}
		}

		#endregion

		void RebuildControls()
		{
			// Runs first so each rebuild starts from a reset event manager before the new handlers
			// below are added.
			ResetEventManager();

			var rebuildTriggers = new System.Collections.Generic.List<Trigger>();
			var updateTriggers = new System.Collections.Generic.List<Trigger>();

			// Changes to the layer list, or to any LegendItemCollection's items under the chart,
			// need a full rebuild; the visibility and title triggers only need a refresh.
			rebuildTriggers.Add(Trigger.CreatePropertyTrigger(this.mapChart.Layers, MapChartLayerCollection.PropertyNames.Items));
			rebuildTriggers.Add(Trigger.CreateSubTreeTrigger(this.mapChart, typeof(LegendItemCollection), LegendItemCollection.PropertyNames.Items));

			updateTriggers.Add(Trigger.CreatePropertyTrigger(this.mapChart.Legend, Elteno.Dxp.Application.Visuals.Legend.PropertyNames.Visible));

            legendItemsTreeView.Nodes.Clear();

			foreach (LegendItem legendItem in this.mapChart.Legend.Items)
			{
				TreeNode legendItemNode = new TreeNode
				{
					Text = legendItem.Title,
					Tag = legendItem,
				};

				this.legendItemsTreeView.Nodes.Add(legendItemNode);

				updateTriggers.Add(Trigger.CreatePropertyTrigger(legendItem, LegendItem.PropertyNames.Visible));
			}

			// Layers are listed in reverse collection order after the chart's own items: layers
			// [A, B] give top-level nodes B then A. Layers that are neither data nor WMS layers
			// get no node.
			foreach (MapChartLayer layer in this.mapChart.Layers.Reverse())
			{
				MapChartDataLayer dataLayer = layer as MapChartDataLayer;
				if (dataLayer != null)
				{
					TreeNode dataLayerNode = new TreeNode
					{
						Text = dataLayer.Title,
						Tag = dataLayer,
					};

					this.legendItemsTreeView.Nodes.Add(dataLayerNode);

					updateTriggers.Add(Trigger.CreatePropertyTrigger(dataLayer.Visualization.Legend, Elteno.Dxp.Application.Visuals.Legend.PropertyNames.Visible));
					updateTriggers.Add(Trigger.CreatePropertyTrigger(dataLayer, MapChartLayer.PropertyNames.Title));

					foreach (LegendItem legendItem in dataLayer.Visualization.Legend.Items)
					{
						TreeNode legendItemNode = new TreeNode
						{
							Text = legendItem.Title,
							Tag = legendItem,
						};

						dataLayerNode.Nodes.Add(legendItemNode);

						updateTriggers.Add(Trigger.CreatePropertyTrigger(legendItem, LegendItem.PropertyNames.Visible));
					}
				}

				var serviceLayer = layer as WmsLayer;
				if (serviceLayer != null)
				{
					TreeNode webServiceLayerNode = new TreeNode
					{
						Text = serviceLayer.Title,
						Tag = serviceLayer,
					};

					this.legendItemsTreeView.Nodes.Add(webServiceLayerNode);

					// A WMS layer's node always gets exactly two children, its title item and its
					// style-images item, and both are watched for visibility.
					updateTriggers.Add(Trigger.CreatePropertyTrigger(serviceLayer.LegendStyleImagesItem, LegendItem.PropertyNames.Visible));
					updateTriggers.Add(Trigger.CreatePropertyTrigger(serviceLayer.LegendTitleItem, LegendItem.PropertyNames.Visible));
					updateTriggers.Add(Trigger.CreatePropertyTrigger(serviceLayer, MapChartLayer.PropertyNames.Title));

					TreeNode titleItemNode = new TreeNode
					{
						Text = serviceLayer.LegendTitleItem.Title,
						Tag = serviceLayer.LegendTitleItem,
					};
					webServiceLayerNode.Nodes.Add(titleItemNode);

					TreeNode imageItemNode = new TreeNode
					{
						Text = serviceLayer.LegendStyleImagesItem.Title,
						Tag = serviceLayer.LegendStyleImagesItem,
					};
					webServiceLayerNode.Nodes.Add(imageItemNode);
				}
			}

			EventManager.AddEventHandler(
				new ExternalEventHandler(RebuildControls),
				rebuildTriggers.ToArray());

			EventManager.AddEventHandler(
				new ExternalEventHandler(UpdateControls),
				updateTriggers.ToArray());

			// Selecting the first node raises AfterSelect, which refreshes the settings group for
			// that node unless IsUpdating is set.
			if (this.legendItemsTreeView.Nodes.Count > 0)
			{
				legendItemsTreeView.SelectedNode = legendItemsTreeView.Nodes[0];
			}
		}

		void UpdateSettingsGroupBoxItems()
		{
			// Get item that is currently selected in the tree view.
			if (this.legendItemsTreeView.SelectedNode == null)
			{
				return;
			}

			LegendItem legendItem = this.legendItemsTreeView.SelectedNode.Tag as LegendItem;

			// Layer nodes have no LegendItem tag, so all item settings are cleared and disabled.
			if (legendItem == null)
			{
				// The selected node is not a legend item.
				// Clear and disable all settings.
				this.showTitleCheckBox.Enabled = false;
				this.showTitleCheckBox.Checked = false;

				this.showAxisSelectorCheckBox.Enabled = false;
				this.showAxisSelectorCheckBox.Checked = false;

				this.dockItemsToLegendCheckBox.Enabled = false;
				this.dockItemsToLegendCheckBox.Checked = false;

				return;
			}

			if (legendItem is LegendTextItem || legendItem is LegendFilteringsItem || legendItem is LegendFittingModelCollectionItem)
			{
				// These types doesn't have any settings.
				this.showTitleCheckBox.Enabled = false;
				this.showTitleCheckBox.Checked = false;

				this.showAxisSelectorCheckBox.Enabled = false;
				this.showAxisSelectorCheckBox.Checked = false;

				this.dockItemsToLegendCheckBox.Enabled = false;
				this.dockItemsToLegendCheckBox.Checked = false;

				return;
			}

			// A LegendItem is selected in the tree view.
			// Update Show title checkbox.
			this.showTitleCheckBox.Enabled = true;
			this.showTitleCheckBox.Checked = legendItem.ShowTitle;

			// Horizontal docking is offered only for items that report CanBeHorizontal, but the
			// box still shows the item's stored value.
			this.dockItemsToLegendCheckBox.Enabled = legendItem.CanBeHorizontal;
			this.dockItemsToLegendCheckBox.Checked = legendItem.ShowSubItemsInHorizontalLegend;

			LegendAxisItem axisItem = legendItem as LegendAxisItem;
			// The axis selector option applies only to axis items that have a selector; every
			// other item gets the box cleared and disabled.
			if (axisItem != null && axisItem.HasAxisSelector)
			{
				this.showAxisSelectorCheckBox.Enabled = true;
				this.showAxisSelectorCheckBox.Checked = axisItem.ShowAxisSelector;
			}
			else
			{
				this.showAxisSelectorCheckBox.Enabled = false;
				this.showAxisSelectorCheckBox.Checked = false;
			}
		}

		void OnDockRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			// Returns early while IsUpdating is true, so control changes made while the page is
			// updating are not written to the chart.
			if (IsUpdating)
			{
				return;
			}
			// Both radio buttons share this handler, and the dock comes from the left button
			// alone: Left when it is checked, otherwise Right.
			this.mapChart.Legend.Dock = this.leftRadioButton.Checked ? LegendDock.Left : LegendDock.Right;
		}

		void OnShowAxisSelectorCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			if (this.legendItemsTreeView.SelectedNode != null)
			{
				LegendAxisItem legendItem = this.legendItemsTreeView.SelectedNode.Tag as LegendAxisItem;

				if (legendItem != null)
				{
					legendItem.ShowAxisSelector = this.showAxisSelectorCheckBox.Checked;
				}
			}
		}

		void OnShowTitleCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			if (this.legendItemsTreeView.SelectedNode != null)
			{
				LegendItem legendItem = this.legendItemsTreeView.SelectedNode.Tag as LegendItem;

				if (legendItem != null)
				{
					legendItem.ShowTitle = this.showTitleCheckBox.Checked;
				}
			}
		}

		void OnDockItemsToLegendCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			if (this.legendItemsTreeView.SelectedNode != null)
			{
				LegendItem legendItem = this.legendItemsTreeView.SelectedNode.Tag as LegendItem;

				if (legendItem != null)
				{
					// The item is updated first, so the logged orientation reads the new value.
					legendItem.ShowSubItemsInHorizontalLegend = this.dockItemsToLegendCheckBox.Checked;
					// Records the chosen orientation under the legend orientation action, tagged
					// with the chart type and the properties dialog as the source.
					AnalysisApplication.LogAction(AnalysisAction.LegendOrientation, true, mapChart.TypeId.Name, legendItem.ShowSubItemsInHorizontalLegend ? "Horizontally" : "Vertically", "PropertiesDialog");
				}
			}
		}

		/// <summary>
		/// Wired to Click rather than CheckedChanged, so setting Checked in code does not raise it.
		/// </summary>
		void OnShowLegendCheckBoxClicked(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			this.mapChart.Legend.Visible = this.showLegendCheckBox.Checked;
		}

		void OnLegendItemsTreeViewAfterCheck(object sender, TreeViewEventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// Tags are tested layers first, then items. Checking a layer node sets only that
			// layer's legend visibility; its child nodes keep their own check state.
			MapChartDataLayer dataLayer = e.Node.Tag as MapChartDataLayer;
			if (dataLayer != null)
			{
				dataLayer.Visualization.Legend.Visible = e.Node.Checked;
				return;
			}

			WmsLayer wmsLayer = e.Node.Tag as WmsLayer;
			if (wmsLayer != null)
			{
				wmsLayer.Legend.Visible = e.Node.Checked;
				return;
			}
			LegendItem legendItem = e.Node.Tag as LegendItem;
			if (legendItem != null)
			{
				legendItem.Visible = e.Node.Checked;
			}
		}

		void OnLegendItemsTreeViewAfterSelect(object sender, TreeViewEventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// A new selection refreshes all controls, which updates the settings group for the
			// selected node.
			UpdateControls();
		}

		void OnMaxValuesPerLegendItemUpDownValueChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// Captures the chart's value before writing the first edit, so Dispose can log the
			// original value.
			if (!this.maxValuesPerLegendItemChanged)
			{
				this.oldMaxValuesPerLegendItem = this.mapChart.Legend.MaxValuesPerLegendItem;
				this.maxValuesPerLegendItemChanged = true;
			}

			// The cast to int is exact because the control's range is whole numbers from 1 to 250.
			this.mapChart.Legend.MaxValuesPerLegendItem = (int)this.maxValuesPerLegendItemUpDown.Value;
		}

		#region Component Designer generated code

		/// <summary>
		/// Creates and lays out the controls from resources, then wires each control event to its
		/// handler. It also loads two tree nodes that RebuildControls later clears, and sets a cap
		/// range that the public constructor narrows.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MapChartLegendPropertyPage));
			this.showLegendCheckBox = new CheckBox();
			this.itemsLabel = new Label();
			this.itemSettingsGroupBox = new GroupBox();
			this.dockItemsToLegendCheckBox = new CheckBox();
			this.showAxisSelectorCheckBox = new CheckBox();
			this.showTitleCheckBox = new CheckBox();
			this.rightRadioButton = new RadioButton();
			this.leftRadioButton = new RadioButton();
			this.positionLabel = new Label();
			this.legendItemsTreeView = new TreeView();
			this.maxValuesPerLegendItemUpDown = new NumericUpDown();
			this.maxValuesPerLegendItemlabel = new Label();
			this.itemSettingsGroupBox.SuspendLayout();
			((ISupportInitialize)(this.maxValuesPerLegendItemUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// showLegendCheckBox
			// 
			resources.ApplyResources(this.showLegendCheckBox, "showLegendCheckBox");
			this.showLegendCheckBox.Name = "showLegendCheckBox";
			this.showLegendCheckBox.UseVisualStyleBackColor = true;
			this.showLegendCheckBox.Click += new EventHandler(this.OnShowLegendCheckBoxClicked);
			// 
			// itemsLabel
			// 
			resources.ApplyResources(this.itemsLabel, "itemsLabel");
			this.itemsLabel.Name = "itemsLabel";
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
			this.dockItemsToLegendCheckBox.CheckedChanged += new EventHandler(this.OnDockItemsToLegendCheckBoxCheckedChanged);
			// 
			// showAxisSelectorCheckBox
			// 
			resources.ApplyResources(this.showAxisSelectorCheckBox, "showAxisSelectorCheckBox");
			this.showAxisSelectorCheckBox.Name = "showAxisSelectorCheckBox";
			this.showAxisSelectorCheckBox.UseVisualStyleBackColor = true;
			this.showAxisSelectorCheckBox.CheckedChanged += new EventHandler(this.OnShowAxisSelectorCheckBoxCheckedChanged);
			// 
			// showTitleCheckBox
			// 
			resources.ApplyResources(this.showTitleCheckBox, "showTitleCheckBox");
			this.showTitleCheckBox.Name = "showTitleCheckBox";
			this.showTitleCheckBox.UseVisualStyleBackColor = true;
			this.showTitleCheckBox.CheckedChanged += new EventHandler(this.OnShowTitleCheckBoxCheckedChanged);
			// 
			// rightRadioButton
			// 
			resources.ApplyResources(this.rightRadioButton, "rightRadioButton");
			this.rightRadioButton.Name = "rightRadioButton";
			this.rightRadioButton.TabStop = true;
			this.rightRadioButton.UseVisualStyleBackColor = true;
			this.rightRadioButton.CheckedChanged += new EventHandler(this.OnDockRadioButtonCheckedChanged);
			// 
			// leftRadioButton
			// 
			resources.ApplyResources(this.leftRadioButton, "leftRadioButton");
			this.leftRadioButton.Name = "leftRadioButton";
			this.leftRadioButton.TabStop = true;
			this.leftRadioButton.UseVisualStyleBackColor = true;
			this.leftRadioButton.CheckedChanged += new EventHandler(this.OnDockRadioButtonCheckedChanged);
			// 
			// positionLabel
			// 
			resources.ApplyResources(this.positionLabel, "positionLabel");
			this.positionLabel.Name = "positionLabel";
			// 
			// legendItemsTreeView
			// 
			resources.ApplyResources(this.legendItemsTreeView, "legendItemsTreeView");
			this.legendItemsTreeView.CheckBoxes = true;
			this.legendItemsTreeView.HideSelection = false;
			this.legendItemsTreeView.Name = "legendItemsTreeView";
			this.legendItemsTreeView.Nodes.AddRange(new TreeNode[] {
				((TreeNode)(resources.GetObject("legendItemsTreeView.Nodes"))),
				((TreeNode)(resources.GetObject("legendItemsTreeView.Nodes1")))});
			this.legendItemsTreeView.AfterCheck += new TreeViewEventHandler(this.OnLegendItemsTreeViewAfterCheck);
			this.legendItemsTreeView.AfterSelect += new TreeViewEventHandler(this.OnLegendItemsTreeViewAfterSelect);
			// 
			// maxValuesPerLegendItemUpDown
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemUpDown, "maxValuesPerLegendItemUpDown");
			this.maxValuesPerLegendItemUpDown.Maximum = new decimal(new int[] { 300, 0, 0, 0 });
			this.maxValuesPerLegendItemUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.maxValuesPerLegendItemUpDown.Name = "maxValuesPerLegendItemUpDown";
			this.maxValuesPerLegendItemUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.maxValuesPerLegendItemUpDown.ValueChanged += new EventHandler(this.OnMaxValuesPerLegendItemUpDownValueChanged);
			// 
			// maxValuesPerLegendItemlabel
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemlabel, "maxValuesPerLegendItemlabel");
			this.maxValuesPerLegendItemlabel.Name = "maxValuesPerLegendItemlabel";
			// 
			// MapChartLegendPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.maxValuesPerLegendItemUpDown);
			this.Controls.Add(this.maxValuesPerLegendItemlabel);
			this.Controls.Add(this.legendItemsTreeView);
			this.Controls.Add(this.positionLabel);
			this.Controls.Add(this.leftRadioButton);
			this.Controls.Add(this.rightRadioButton);
			this.Controls.Add(this.itemSettingsGroupBox);
			this.Controls.Add(this.itemsLabel);
			this.Controls.Add(this.showLegendCheckBox);
			this.Name = "MapChartLegendPropertyPage";
			this.itemSettingsGroupBox.ResumeLayout(false);
			this.itemSettingsGroupBox.PerformLayout();
			((ISupportInitialize)(this.maxValuesPerLegendItemUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
