/*
 * A property page that lists a graphical table's miniature columns and hosts a tray control bound
 * to the table's row axis. Users can add, remove, reorder and configure columns. Each list item's
 * Tag holds its model column, and GetSelectedColumn reads it back. Handlers edit the model's
 * Columns collection and never patch the list view directly. OnUpdateControls rebuilds the list on
 * load and whenever the composite trigger fires. Per-column property dialogs are kept as
 * components in the page's Container and reused until their column is detached.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "User interface code in the dialog class.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "User interface code in the dialog class.")]
	internal class GraphicalTableAxesPropertyPage : PropertyPage
	{
		private readonly GraphicalTable model;
		private IContainer components;
		private Button moveDownButton;
		private Button moveUpButton;
		private Button removeButton;
		private Button addButton;
		private Label label1;
		private Button propertiesButton;
		private ContextMenuStrip addButtonContextMenuStrip;
		private ListView columnsListView;
		private ColumnHeader titleColumnHeader;
		private ColumnHeader typeColumnHeader;
		private AxisTrayControl rowAxisTrayControl;
		private Button rowAxisSettingsButton;
		private Label rowAxisLabel;

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicalTableAxesPropertyPage"/>.
		/// </summary>
		/// <param name="model">The parent task model.</param>
		public GraphicalTableAxesPropertyPage(GraphicalTable model, string topicId)
            : base(topicId)
		{
			InitializeComponent();
			// The event manager below is built on this container, so it must not be null when the
			// manager is created.
			if (components == null)
			{
				components = new Container();
			}
			this.model = model;
			this.rowAxisTrayControl.AutoSize = false;

			this.rowAxisTrayControl.Init(this.model.RowAxis);

			ExternalEventManager manager = new ExternalEventManager(this.components);
			// UpdateControls reruns whenever the composite trigger from UpdateControlsTrigger
			// fires.
			manager.AddEventHandler(this.UpdateControls, this.UpdateControlsTrigger());
		}

		/// <summary>
		/// Leaves model null, so any member that reads this.model would fail on an instance built
		/// this way.
		/// </summary>
		private GraphicalTableAxesPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Container is the IContainer this page is sited in. The nested column dialogs are stored
		/// there, not in the components field.
		/// </summary>
		private IContainer NestedPropertyDialogContainer
		{
			get
			{
				return this.Container;
			}
		}

        #region UpdateControls

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.UpdateControls();
        }

        protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			// Disposes dialogs whose column is no longer attached to the document, so
			// GetPropertyDialog will not hand back a stale one.
			foreach (var component in this.NestedPropertyDialogContainer.Components)
			{
				PropertyDialog propertyDialog = component as PropertyDialog;
				if (propertyDialog != null && propertyDialog.Model.IsAttached == false)
				{
					propertyDialog.Dispose();
				}
			}

			// The selection is captured before Clear and restored by reference during the rebuild.
			// If that column was removed, nothing ends up selected.
			GraphicalTableColumn oldSelection = GetSelectedColumn();
			this.columnsListView.Items.Clear();

			foreach (var column in this.model.Columns)
			{
				var item = new ListViewItem(new[] { column.Title, column.Visualization.TypeId.DisplayName });
				item.Tag = column;
				this.columnsListView.Items.Add(item);
				if (column == oldSelection)
				{
					this.columnsListView.SelectedIndices.Add(item.Index);
					item.EnsureVisible();
				}
			}

			// Runs after the rebuild because button states depend on the restored selection.
			this.UpdateButtonControls();
		}

		/// <summary>
		/// Picks the page to open first for a newly added column from its visualization's runtime
		/// type. Returns an empty string for null or an unrecognised type.
		/// </summary>
		private static string GetPropertyPage(GraphicalTableColumn selectedColumn)
		{
            if (selectedColumn == null) return string.Empty;
            MiniatureVisualization visualization = selectedColumn.Visualization;
			if (visualization is SparklineMiniatureVisualization) return Resources.SparklinesAxesPropertyPageTitle;
			if (visualization is CalculatedValueMiniatureVisualization) return Resources.CalculatedValueValuesPropertyDialogTitle;
			if (visualization is IconMiniatureVisualization) return Resources.IconStylePropertyDialogTitle;
			if (visualization is BulletGraphMiniatureVisualization) return Resources.BulletGraphAxesPropertyPageTitle;
			return string.Empty;
		}

		private void AddButtonContextMenuStripOpening(object sender, CancelEventArgs e)
		{
            // Ignores the opening while the page is refreshing itself.
            if (this.IsUpdating)
            {
                return;
            }

            this.addButtonContextMenuStrip.Items.Clear();
			GraphicalTableColumn selectedColumn = this.GetSelectedColumn();
			GraphicalTable table = this.model;
			// Sets the insertion point after the selected column, or at the end. Example: with 3
			// columns and index 1 selected, index becomes 2; with no selection it is 3.
			int index = table.Columns.Count;
			if (selectedColumn != null)
			{
				index = table.Columns.IndexOf(selectedColumn) + 1;
			}

			// The callback selects row index, which assumes the list already shows the new column
			// there. It then opens that column's settings on the page chosen by GetPropertyPage.
			var items = GraphicalTableContextMenuUtilities.CreateAddMiniVisMenuItems(
				table.Columns, index, () =>
															{
                                                                this.columnsListView.SelectedIndices.Add(index);
                                                                selectedColumn = this.GetSelectedColumn();
                                                                string propertyPage = GetPropertyPage(selectedColumn);
                                                                this.SettingsButtonClicked(this, EventArgs.Empty, propertyPage);
															});
            this.addButtonContextMenuStrip.Items.AddRange(items);
            // Cancels the menu when no add items were produced.
            e.Cancel = this.addButtonContextMenuStrip.Items.Count == 0;
		}

		private void AddButtonClick(object sender, EventArgs e)
		{
            // Opens the add menu directly below the button.
            this.addButtonContextMenuStrip.Show(this.addButton, 0, this.addButton.Height);
		}

		/// <summary>
		/// Reuses the dialog in the nested container whose Model is this column. Otherwise it
		/// creates one, registers it there and fills its pages with the populator the ViewRegistry
		/// creates for the visualization. The title is set on every call, so a renamed column shows
		/// its current name.
		/// </summary>
		private PropertyDialog GetPropertyDialog(GraphicalTableColumn gridColumn)
		{
			PropertyDialog propertyDialog = null;
			foreach (var component in this.NestedPropertyDialogContainer.Components)
			{
				var dialog = component as PropertyDialog;
				if (dialog != null && dialog.Model == gridColumn)
				{
					propertyDialog = dialog;
					break;
				}
			}

			if (propertyDialog == null)
			{
				propertyDialog = new PropertyDialog(gridColumn);
				this.NestedPropertyDialogContainer.Add(propertyDialog);

				IPropertyDialogPopulator populator = gridColumn.Context.GetService<ViewRegistry>().
                    CreateView<IPropertyDialogPopulator>(gridColumn.Visualization);
                populator.AddPagesTo(propertyDialog);
			}

			propertyDialog.Title = Localization.Format(Resources.NestedPropertyPageTitleFormat,
                    gridColumn.Visualization.TypeId.DisplayName, gridColumn.Title);
			return propertyDialog;
		}

		private GraphicalTableColumn GetSelectedColumn()
		{
		    // MultiSelect is false, so at most one item can be selected.
		    return this.columnsListView.SelectedIndices.Count > 0
                ? (GraphicalTableColumn)this.columnsListView.SelectedItems[0].Tag 
                : null;
		}

		private void MoveDownButtonClick(object sender, EventArgs e)
		{
			GraphicalTableColumn column = this.GetSelectedColumn();
			if (column != null)
			{
				GraphicalTable table = this.model;
				int oldIndex = table.Columns.IndexOf(column);
				// The last column cannot move down.
				if (oldIndex < (table.Columns.Count - 1))
				{
					table.Columns.Move(oldIndex, oldIndex + 1);
				}
			}
		}

		private void MoveUpButtonClick(object sender, EventArgs e)
		{
			GraphicalTableColumn column = this.GetSelectedColumn();
			if (column != null)
			{
				GraphicalTable table = this.model;
				int oldIndex = table.Columns.IndexOf(column);
				// The first column cannot move up.
				if (oldIndex > 0)
				{
					table.Columns.Move(oldIndex, oldIndex - 1);
				}
			}
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			GraphicalTable table = this.model;
			GraphicalTableColumn propertyDialog = this.GetSelectedColumn();
			if (propertyDialog != null)
			{
				int oldIndex = table.Columns.IndexOf(propertyDialog);
				table.Columns.Remove(propertyDialog);
				if (table.Columns.Count > 0)
				{
					// Selects the row that now sits at the removed index, or the new last row.
					// Example: removing index 2 of 3 leaves 2 columns, so Min(2, 1) selects index
					// 1.
					oldIndex = Math.Min(Math.Max(0, oldIndex), table.Columns.Count - 1);
                    this.columnsListView.SelectedIndices.Add(oldIndex);
				}
			}
		}

		private void RowAxisSettingsButtonClick(object sender, EventArgs e)
		{
			// Shown modally and disposed when closed.
			using (AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(model.RowAxis))
			{
				dialog.ShowDialog(this);
			}
		}

		private void SettingsButtonClick(object sender, EventArgs e)
		{
			this.SettingsButtonClicked(sender, e, null);
		}

		private void SettingsButtonClicked(object sender, EventArgs e, string propertyPage)
		{
			GraphicalTableColumn column = this.GetSelectedColumn();
			if (column == null)
			{
				return;
			}
			PropertyDialog dialog = this.GetPropertyDialog(column);
			PropertyContext context = null;
            // Only ShowPropertiesEventArgs carries a context. Button clicks and list double-clicks
            // pass plain EventArgs, so context stays null.
            ShowPropertiesEventArgs showProperties = e as ShowPropertiesEventArgs;
            if (showProperties != null)
            {
                context = showProperties.Context;
            }
			// A null page name falls back to the General page.
			dialog.ShowPage(propertyPage ?? Resources.GeneralPropertyDialogTitle, context, this.FindForm(), new Point(40, 50));
		}

		private void UpdateButtonControls()
		{
			GraphicalTableColumn column = this.GetSelectedColumn();
			// -1 stands for no selection, which disables both move buttons.
			int index = -1;
			if (column != null)
			{
				index = this.model.Columns.IndexOf(column);
			}
			this.removeButton.Enabled = column != null;
			this.moveUpButton.Enabled = index > 0;
			this.moveDownButton.Enabled = index > -1 && index < (this.model.Columns.Count - 1);
			this.propertiesButton.Enabled = column != null;
		}

		/// <summary>
		/// Fires on changes to the column collection's items, on any column's Title, and on the
		/// Title of any Visual under the table.
		/// </summary>
		private Trigger UpdateControlsTrigger()
		{
			var model = this.model;
			return Trigger.CreateCompositeTrigger(new[]
			{
				Trigger.CreatePropertyTrigger(model.Columns, GraphicalTableColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(model.Columns, typeof (GraphicalTableColumn), GraphicalTableColumn.PropertyNames.Title),
				Trigger.CreateSubTreeTrigger(model, typeof (Visual), Visual.PropertyNames.Title)
			});
		}

		/// <summary>
		/// A selection change only affects button states, so the list is not rebuilt.
		/// </summary>
		private void VisualizationsListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonControls();
		}
        #endregion UpdateControls

        #region Windows Forms designer code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        	components = new System.ComponentModel.Container();
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphicalTableAxesPropertyPage));
        	this.moveDownButton = new System.Windows.Forms.Button();
        	this.moveUpButton = new System.Windows.Forms.Button();
        	this.removeButton = new System.Windows.Forms.Button();
        	this.addButton = new System.Windows.Forms.Button();
        	this.label1 = new System.Windows.Forms.Label();
        	this.propertiesButton = new System.Windows.Forms.Button();
        	this.addButtonContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        	this.columnsListView = new System.Windows.Forms.ListView();
        	this.titleColumnHeader = new System.Windows.Forms.ColumnHeader();
        	this.typeColumnHeader = new System.Windows.Forms.ColumnHeader();
        	this.rowAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
        	this.rowAxisSettingsButton = new System.Windows.Forms.Button();
        	this.rowAxisLabel = new System.Windows.Forms.Label();
        	this.SuspendLayout();
        	// 
        	// moveDownButton
        	// 
        	resources.ApplyResources(this.moveDownButton, "moveDownButton");
        	this.moveDownButton.Name = "moveDownButton";
        	this.moveDownButton.UseVisualStyleBackColor = true;
        	this.moveDownButton.Click += new System.EventHandler(this.MoveDownButtonClick);
        	// 
        	// moveUpButton
        	// 
        	resources.ApplyResources(this.moveUpButton, "moveUpButton");
        	this.moveUpButton.Name = "moveUpButton";
        	this.moveUpButton.UseVisualStyleBackColor = true;
        	this.moveUpButton.Click += new System.EventHandler(this.MoveUpButtonClick);
        	// 
        	// removeButton
        	// 
        	resources.ApplyResources(this.removeButton, "removeButton");
        	this.removeButton.Name = "removeButton";
        	this.removeButton.UseVisualStyleBackColor = true;
        	this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
        	// 
        	// addButton
        	// 
        	resources.ApplyResources(this.addButton, "addButton");
        	this.addButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
        	this.addButton.Name = "addButton";
        	this.addButton.UseVisualStyleBackColor = true;
        	this.addButton.Click += new System.EventHandler(this.AddButtonClick);
        	// 
        	// label1
        	// 
        	resources.ApplyResources(this.label1, "label1");
        	this.label1.Name = "label1";
        	// 
        	// propertiesButton
        	// 
        	resources.ApplyResources(this.propertiesButton, "propertiesButton");
        	this.propertiesButton.Name = "propertiesButton";
        	this.propertiesButton.UseVisualStyleBackColor = true;
        	this.propertiesButton.Click += new System.EventHandler(this.SettingsButtonClick);
        	// 
        	// addButtonContextMenuStrip
        	// 
        	this.addButtonContextMenuStrip.Name = "addButtonContextMenuStrip";
        	resources.ApplyResources(this.addButtonContextMenuStrip, "addButtonContextMenuStrip");
        	this.addButtonContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.AddButtonContextMenuStripOpening);
        	// 
        	// columnsListView
        	// 
        	resources.ApplyResources(this.columnsListView, "columnsListView");
        	this.columnsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.titleColumnHeader,
            this.typeColumnHeader});
        	this.columnsListView.FullRowSelect = true;
        	this.columnsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        	this.columnsListView.HideSelection = false;
        	this.columnsListView.MultiSelect = false;
        	this.columnsListView.Name = "columnsListView";
        	this.columnsListView.UseCompatibleStateImageBehavior = false;
        	this.columnsListView.View = System.Windows.Forms.View.Details;
        	this.columnsListView.SelectedIndexChanged += new System.EventHandler(this.VisualizationsListBoxSelectedIndexChanged);
        	this.columnsListView.DoubleClick += new System.EventHandler(this.SettingsButtonClick);
        	// 
        	// titleColumnHeader
        	// 
        	resources.ApplyResources(this.titleColumnHeader, "titleColumnHeader");
        	// 
        	// typeColumnHeader
        	// 
        	resources.ApplyResources(this.typeColumnHeader, "typeColumnHeader");
        	// 
        	// rowAxisTrayControl
        	// 
        	this.rowAxisTrayControl.AllowDrop = true;
        	resources.ApplyResources(this.rowAxisTrayControl, "rowAxisTrayControl");
        	this.rowAxisTrayControl.BackColor = System.Drawing.Color.White;
        	this.rowAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
        	this.rowAxisTrayControl.Centered = false;
        	this.rowAxisTrayControl.DisplayExpression = false;
        	this.rowAxisTrayControl.ExcludeExpressionAlias = false;
        	this.rowAxisTrayControl.Name = "rowAxisTrayControl";
        	this.rowAxisTrayControl.PreventDrag = false;
        	this.rowAxisTrayControl.ShowBorder = true;
        	this.rowAxisTrayControl.ShowCumulativeSum = false;
        	this.rowAxisTrayControl.Vertical = false;
        	// 
        	// rowAxisSettingsButton
        	// 
        	resources.ApplyResources(this.rowAxisSettingsButton, "rowAxisSettingsButton");
        	this.rowAxisSettingsButton.Name = "rowAxisSettingsButton";
        	this.rowAxisSettingsButton.UseVisualStyleBackColor = true;
        	this.rowAxisSettingsButton.Click += new System.EventHandler(this.RowAxisSettingsButtonClick);
        	// 
        	// rowAxisLabel
        	// 
        	resources.ApplyResources(this.rowAxisLabel, "rowAxisLabel");
        	this.rowAxisLabel.Name = "rowAxisLabel";
        	// 
        	// GraphicalTableAxesPropertyPage
        	// 
        	resources.ApplyResources(this, "$this");
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.Controls.Add(this.rowAxisTrayControl);
        	this.Controls.Add(this.rowAxisLabel);
        	this.Controls.Add(this.rowAxisSettingsButton);
        	this.Controls.Add(this.addButton);
        	this.Controls.Add(this.columnsListView);
        	this.Controls.Add(this.propertiesButton);
        	this.Controls.Add(this.label1);
        	this.Controls.Add(this.moveUpButton);
        	this.Controls.Add(this.moveDownButton);
        	this.Controls.Add(this.removeButton);
        	this.Name = "GraphicalTableAxesPropertyPage";
        	this.ResumeLayout(false);
        	this.PerformLayout();

        }
        #endregion
    }
}
