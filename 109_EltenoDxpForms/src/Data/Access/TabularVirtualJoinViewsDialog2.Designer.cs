using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

// ReSharper disable CheckNamespace
namespace Elteno.Dxp.Forms.Data.Access
{
	internal partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// Builds the dialog layout; layout is suspended until every child is added so the nested
		/// panels and tool strips lay out once at the end.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabularVirtualJoinViewsDialog2));
			System.Windows.Forms.ToolStripSeparator addRelatedSeparator;
			System.Windows.Forms.Label parametersLabel;
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.sourceTablesPanel = new System.Windows.Forms.Panel();
			this.sourceTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.sourceTablesTreeView = new Elteno.Dxp.Forms.Components.VirtualTreeView();
			this.editDataSourceButton = new System.Windows.Forms.Button();
			this.sourceTablesSearchTextBox = new System.Windows.Forms.TextBox();
			this.sourceTablesListLabel = new System.Windows.Forms.Label();
			this.addRemoveTablesPanel = new System.Windows.Forms.Panel();
			this.addTablesButton = new System.Windows.Forms.Button();
			this.removeTablesButton = new System.Windows.Forms.Button();
			this.virtualTablesPanel = new System.Windows.Forms.Panel();
			this.virtualTablesTreeView = new Elteno.Dxp.Forms.Data.Access.CustomizedTreeView();
			this.viewsListLabel = new System.Windows.Forms.Label();
			this.viewsToolStrip = new System.Windows.Forms.ToolStrip();
			this.RelationsToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.NewRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.EditRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AddRelatedTablesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AddAllRelatedTablesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.CustomQueryToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.NewCustomQueryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.EditCustomQueryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.columnsPanel = new System.Windows.Forms.Panel();
			this.parametersPanel = new System.Windows.Forms.Panel();
			this.parametersListView = new Elteno.Dxp.Forms.Components.ListViewNoHScrollbar();
			this.parameterNameColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.parameterIconColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.columnsListLabel = new System.Windows.Forms.Label();
			this.columnsToolStrip = new System.Windows.Forms.ToolStrip();
			this.primaryKeyToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.setPrimaryKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removePrimaryKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.definePromptingButton = new System.Windows.Forms.ToolStripButton();
			this.columnsListView = new Elteno.Dxp.Forms.Components.ListViewNoHScrollbar();
			this.columnNameColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.columnTypeColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.columnIconColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.columnsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.RenameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DataTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ColumnsContextMenuToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.SelectAllColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DeselectAllColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SetPrimaryKeyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RemovePrimaryKeyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.AddRelatedTablesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AddAllRelatedTablesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.NewRelationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.EditRelationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RelatedTablesSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.ModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.InDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ImportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.PreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ModeSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.EditUserDefinedSchemaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.EditTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DuplicateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RemoveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RepairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpButton = new System.Windows.Forms.Button();
			this.errorMessageLabel = new System.Windows.Forms.Label();
			this.unlockEditIcon = new System.Windows.Forms.PictureBox();
			this.unlockEditButton = new System.Windows.Forms.Button();
			this.editAllViewsToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.leftFooterPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.dataTypeContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.sourceTablesBusyIndicator = new Elteno.Dxp.Forms.Components.BusyIndicator(this.components);
			this.viewsBusyIndicator = new Elteno.Dxp.Forms.Components.BusyIndicator(this.components);
			this.columnsToolTip = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
			this.virtualTablesToolTip = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
			this.parametersToolTip = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
			addRelatedSeparator = new System.Windows.Forms.ToolStripSeparator();
			parametersLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.sourceTablesPanel.SuspendLayout();
			this.sourceTableLayoutPanel.SuspendLayout();
			this.addRemoveTablesPanel.SuspendLayout();
			this.virtualTablesPanel.SuspendLayout();
			this.viewsToolStrip.SuspendLayout();
			this.columnsPanel.SuspendLayout();
			this.parametersPanel.SuspendLayout();
			this.columnsToolStrip.SuspendLayout();
			this.columnsContextMenu.SuspendLayout();
			this.viewsContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.unlockEditIcon)).BeginInit();
			this.leftFooterPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// addRelatedSeparator
			// 
			addRelatedSeparator.Name = "addRelatedSeparator";
			resources.ApplyResources(addRelatedSeparator, "addRelatedSeparator");
			// 
			// parametersLabel
			// 
			resources.ApplyResources(parametersLabel, "parametersLabel");
			parametersLabel.Name = "parametersLabel";
			this.helpProvider.SetShowHelp(parametersLabel, ((bool)(resources.GetObject("parametersLabel.ShowHelp"))));
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.sourceTablesPanel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.addRemoveTablesPanel, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.virtualTablesPanel, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.columnsPanel, 3, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.helpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
			// 
			// sourceTablesPanel
			// 
			this.sourceTablesPanel.Controls.Add(this.sourceTableLayoutPanel);
			this.sourceTablesPanel.Controls.Add(this.sourceTablesSearchTextBox);
			this.sourceTablesPanel.Controls.Add(this.sourceTablesListLabel);
			resources.ApplyResources(this.sourceTablesPanel, "sourceTablesPanel");
			this.sourceTablesPanel.Name = "sourceTablesPanel";
			this.helpProvider.SetShowHelp(this.sourceTablesPanel, ((bool)(resources.GetObject("sourceTablesPanel.ShowHelp"))));
			// 
			// sourceTableLayoutPanel
			// 
			resources.ApplyResources(this.sourceTableLayoutPanel, "sourceTableLayoutPanel");
			this.sourceTableLayoutPanel.Controls.Add(this.sourceTablesTreeView, 0, 0);
			this.sourceTableLayoutPanel.Controls.Add(this.editDataSourceButton, 0, 1);
			this.sourceTableLayoutPanel.Name = "sourceTableLayoutPanel";
			// 
			// sourceTablesTreeView
			// 
			this.sourceTablesTreeView.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			resources.ApplyResources(this.sourceTablesTreeView, "sourceTablesTreeView");
			this.sourceTablesTreeView.DrawMarkingBorder = false;
			this.sourceTablesTreeView.DrawMarkingOnTextOnly = true;
			this.sourceTablesTreeView.ImageList = null;
			this.sourceTablesTreeView.Indent = 12;
			this.sourceTablesTreeView.Model = null;
			this.sourceTablesTreeView.Name = "sourceTablesTreeView";
			this.helpProvider.SetShowHelp(this.sourceTablesTreeView, ((bool)(resources.GetObject("sourceTablesTreeView.ShowHelp"))));
			this.sourceTablesTreeView.NodeMouseDoubleClick += new System.EventHandler(this.SourceTablesNodeDoubleClick);
			// 
			// editDataSourceButton
			// 
			resources.ApplyResources(this.editDataSourceButton, "editDataSourceButton");
			this.editDataSourceButton.Name = "editDataSourceButton";
			this.helpProvider.SetShowHelp(this.editDataSourceButton, ((bool)(resources.GetObject("editDataSourceButton.ShowHelp"))));
			this.editDataSourceButton.Click += new System.EventHandler(this.EditDataSourceClicked);
			// 
			// sourceTablesSearchTextBox
			// 
			resources.ApplyResources(this.sourceTablesSearchTextBox, "sourceTablesSearchTextBox");
			this.sourceTablesSearchTextBox.Name = "sourceTablesSearchTextBox";
			this.helpProvider.SetShowHelp(this.sourceTablesSearchTextBox, ((bool)(resources.GetObject("sourceTablesSearchTextBox.ShowHelp"))));
			this.sourceTablesSearchTextBox.TextChanged += new System.EventHandler(this.SearchTextBoxTextChanged);
			this.sourceTablesSearchTextBox.Enter += new System.EventHandler(this.SearchTextBoxEnter);
			this.sourceTablesSearchTextBox.Leave += new System.EventHandler(this.SearchTextBoxLeave);
			// 
			// sourceTablesListLabel
			// 
			resources.ApplyResources(this.sourceTablesListLabel, "sourceTablesListLabel");
			this.sourceTablesListLabel.Name = "sourceTablesListLabel";
			this.helpProvider.SetShowHelp(this.sourceTablesListLabel, ((bool)(resources.GetObject("sourceTablesListLabel.ShowHelp"))));
			// 
			// addRemoveTablesPanel
			// 
			this.addRemoveTablesPanel.Controls.Add(this.addTablesButton);
			this.addRemoveTablesPanel.Controls.Add(this.removeTablesButton);
			resources.ApplyResources(this.addRemoveTablesPanel, "addRemoveTablesPanel");
			this.addRemoveTablesPanel.Name = "addRemoveTablesPanel";
			this.helpProvider.SetShowHelp(this.addRemoveTablesPanel, ((bool)(resources.GetObject("addRemoveTablesPanel.ShowHelp"))));
			// 
			// addTablesButton
			// 
			resources.ApplyResources(this.addTablesButton, "addTablesButton");
			this.addTablesButton.Name = "addTablesButton";
			this.helpProvider.SetShowHelp(this.addTablesButton, ((bool)(resources.GetObject("addTablesButton.ShowHelp"))));
			this.addTablesButton.UseVisualStyleBackColor = true;
			this.addTablesButton.Click += new System.EventHandler(this.AddTablesButtonClick);
			// 
			// removeTablesButton
			// 
			resources.ApplyResources(this.removeTablesButton, "removeTablesButton");
			this.removeTablesButton.Name = "removeTablesButton";
			this.helpProvider.SetShowHelp(this.removeTablesButton, ((bool)(resources.GetObject("removeTablesButton.ShowHelp"))));
			this.removeTablesButton.UseVisualStyleBackColor = true;
			this.removeTablesButton.Click += new System.EventHandler(this.RemoveTableClick);
			// 
			// virtualTablesPanel
			// 
			this.virtualTablesPanel.Controls.Add(this.virtualTablesTreeView);
			this.virtualTablesPanel.Controls.Add(this.viewsListLabel);
			this.virtualTablesPanel.Controls.Add(this.viewsToolStrip);
			resources.ApplyResources(this.virtualTablesPanel, "virtualTablesPanel");
			this.virtualTablesPanel.Name = "virtualTablesPanel";
			this.helpProvider.SetShowHelp(this.virtualTablesPanel, ((bool)(resources.GetObject("virtualTablesPanel.ShowHelp"))));
			// 
			// virtualTablesTreeView
			// 
			resources.ApplyResources(this.virtualTablesTreeView, "virtualTablesTreeView");
			this.virtualTablesTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.virtualTablesTreeView.HideSelection = false;
			this.virtualTablesTreeView.LabelEdit = true;
			this.virtualTablesTreeView.Name = "virtualTablesTreeView";
			this.virtualTablesTreeView.ShouldNodeBeExpandable = null;
			this.helpProvider.SetShowHelp(this.virtualTablesTreeView, ((bool)(resources.GetObject("virtualTablesTreeView.ShowHelp"))));
			this.virtualTablesTreeView.ShowIcons = false;
			this.virtualTablesTreeView.Deselected += new System.Windows.Forms.TreeViewEventHandler(this.VirtualTablesTreeViewSelectedNodeChanged);
			this.virtualTablesTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.VirtualTablesTreeViewBeforeLabelEdit);
			this.virtualTablesTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.VirtualTablesTreeViewAfterLabelEdit);
			this.virtualTablesTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterExpand);
			this.virtualTablesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.VirtualTablesTreeViewSelectedNodeChanged);
			this.virtualTablesTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VirtualTablesTreeViewKeyDown);
			// 
			// viewsListLabel
			// 
			resources.ApplyResources(this.viewsListLabel, "viewsListLabel");
			this.viewsListLabel.Name = "viewsListLabel";
			this.helpProvider.SetShowHelp(this.viewsListLabel, ((bool)(resources.GetObject("viewsListLabel.ShowHelp"))));
			// 
			// viewsToolStrip
			// 
			resources.ApplyResources(this.viewsToolStrip, "viewsToolStrip");
			this.viewsToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
			this.viewsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.viewsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RelationsToolStripDropDownButton,
            this.CustomQueryToolStripDropDownButton});
			this.viewsToolStrip.Name = "viewsToolStrip";
			this.helpProvider.SetShowHelp(this.viewsToolStrip, ((bool)(resources.GetObject("viewsToolStrip.ShowHelp"))));
			// 
			// RelationsToolStripDropDownButton
			// 
			this.RelationsToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.RelationsToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewRelationToolStripMenuItem,
            this.EditRelationToolStripMenuItem,
            addRelatedSeparator,
            this.AddRelatedTablesToolStripMenuItem,
            this.AddAllRelatedTablesToolStripMenuItem});
			this.RelationsToolStripDropDownButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Relation;
			resources.ApplyResources(this.RelationsToolStripDropDownButton, "RelationsToolStripDropDownButton");
			this.RelationsToolStripDropDownButton.Name = "RelationsToolStripDropDownButton";
			// 
			// NewRelationToolStripMenuItem
			// 
			this.NewRelationToolStripMenuItem.Name = "NewRelationToolStripMenuItem";
			resources.ApplyResources(this.NewRelationToolStripMenuItem, "NewRelationToolStripMenuItem");
			this.NewRelationToolStripMenuItem.Click += new System.EventHandler(this.NewRelationMenuItemClick);
			// 
			// EditRelationToolStripMenuItem
			// 
			this.EditRelationToolStripMenuItem.Name = "EditRelationToolStripMenuItem";
			resources.ApplyResources(this.EditRelationToolStripMenuItem, "EditRelationToolStripMenuItem");
			this.EditRelationToolStripMenuItem.Click += new System.EventHandler(this.EditRelationMenuItemClick);
			// 
			// AddRelatedTablesToolStripMenuItem
			// 
			this.AddRelatedTablesToolStripMenuItem.Name = "AddRelatedTablesToolStripMenuItem";
			resources.ApplyResources(this.AddRelatedTablesToolStripMenuItem, "AddRelatedTablesToolStripMenuItem");
			this.AddRelatedTablesToolStripMenuItem.Click += new System.EventHandler(this.AddRelatedTablesClick);
			// 
			// AddAllRelatedTablesToolStripMenuItem
			// 
			this.AddAllRelatedTablesToolStripMenuItem.Name = "AddAllRelatedTablesToolStripMenuItem";
			resources.ApplyResources(this.AddAllRelatedTablesToolStripMenuItem, "AddAllRelatedTablesToolStripMenuItem");
			this.AddAllRelatedTablesToolStripMenuItem.Click += new System.EventHandler(this.AddAllRelatedTablesClicked);
			// 
			// CustomQueryToolStripDropDownButton
			// 
			this.CustomQueryToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.CustomQueryToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewCustomQueryToolStripMenuItem,
            this.EditCustomQueryToolStripMenuItem});
			this.CustomQueryToolStripDropDownButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Query;
			resources.ApplyResources(this.CustomQueryToolStripDropDownButton, "CustomQueryToolStripDropDownButton");
			this.CustomQueryToolStripDropDownButton.Name = "CustomQueryToolStripDropDownButton";
			this.CustomQueryToolStripDropDownButton.DropDownOpening += new System.EventHandler(this.CustomQueryToolStripDropDownOpening);
			// 
			// NewCustomQueryToolStripMenuItem
			// 
			this.NewCustomQueryToolStripMenuItem.Name = "NewCustomQueryToolStripMenuItem";
			resources.ApplyResources(this.NewCustomQueryToolStripMenuItem, "NewCustomQueryToolStripMenuItem");
			this.NewCustomQueryToolStripMenuItem.Click += new System.EventHandler(this.NewCustomQueryToolStripMenuItemClick);
			// 
			// EditCustomQueryToolStripMenuItem
			// 
			this.EditCustomQueryToolStripMenuItem.Name = "EditCustomQueryToolStripMenuItem";
			resources.ApplyResources(this.EditCustomQueryToolStripMenuItem, "EditCustomQueryToolStripMenuItem");
			this.EditCustomQueryToolStripMenuItem.Click += new System.EventHandler(this.EditCustomQueryToolStripMenuItemClick);
			// 
			// columnsPanel
			// 
			this.columnsPanel.Controls.Add(this.parametersPanel);
			this.columnsPanel.Controls.Add(this.columnsListLabel);
			this.columnsPanel.Controls.Add(this.columnsToolStrip);
			this.columnsPanel.Controls.Add(this.columnsListView);
			resources.ApplyResources(this.columnsPanel, "columnsPanel");
			this.columnsPanel.Name = "columnsPanel";
			this.helpProvider.SetShowHelp(this.columnsPanel, ((bool)(resources.GetObject("columnsPanel.ShowHelp"))));
			// 
			// parametersPanel
			// 
			resources.ApplyResources(this.parametersPanel, "parametersPanel");
			this.parametersPanel.Controls.Add(this.parametersListView);
			this.parametersPanel.Controls.Add(parametersLabel);
			this.parametersPanel.Name = "parametersPanel";
			this.helpProvider.SetShowHelp(this.parametersPanel, ((bool)(resources.GetObject("parametersPanel.ShowHelp"))));
			// 
			// parametersListView
			// 
			resources.ApplyResources(this.parametersListView, "parametersListView");
			this.parametersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.parameterNameColumnHeader,
            this.parameterIconColumnHeader});
			this.parametersListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.parametersListView.HideSelection = false;
			this.parametersListView.Name = "parametersListView";
			this.parametersListView.OwnerDraw = true;
			this.helpProvider.SetShowHelp(this.parametersListView, ((bool)(resources.GetObject("parametersListView.ShowHelp"))));
			this.parametersListView.UseCompatibleStateImageBehavior = false;
			this.parametersListView.View = System.Windows.Forms.View.Details;
			this.parametersListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.ParametersListViewDrawSubItem);
			this.parametersListView.Layout += new System.Windows.Forms.LayoutEventHandler(this.ParametersListViewLayout);
			// 
			// columnsListLabel
			// 
			resources.ApplyResources(this.columnsListLabel, "columnsListLabel");
			this.columnsListLabel.Name = "columnsListLabel";
			this.helpProvider.SetShowHelp(this.columnsListLabel, ((bool)(resources.GetObject("columnsListLabel.ShowHelp"))));
			// 
			// columnsToolStrip
			// 
			resources.ApplyResources(this.columnsToolStrip, "columnsToolStrip");
			this.columnsToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
			this.columnsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.columnsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.primaryKeyToolStripDropDownButton,
            this.definePromptingButton});
			this.columnsToolStrip.Name = "columnsToolStrip";
			this.helpProvider.SetShowHelp(this.columnsToolStrip, ((bool)(resources.GetObject("columnsToolStrip.ShowHelp"))));
			// 
			// primaryKeyToolStripDropDownButton
			// 
			this.primaryKeyToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.primaryKeyToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setPrimaryKeyToolStripMenuItem,
            this.removePrimaryKeyToolStripMenuItem});
			resources.ApplyResources(this.primaryKeyToolStripDropDownButton, "primaryKeyToolStripDropDownButton");
			this.primaryKeyToolStripDropDownButton.Name = "primaryKeyToolStripDropDownButton";
			this.primaryKeyToolStripDropDownButton.DropDownOpening += new System.EventHandler(this.PrimaryKeyMenuOpening);
			// 
			// setPrimaryKeyToolStripMenuItem
			// 
			this.setPrimaryKeyToolStripMenuItem.Name = "setPrimaryKeyToolStripMenuItem";
			resources.ApplyResources(this.setPrimaryKeyToolStripMenuItem, "setPrimaryKeyToolStripMenuItem");
			this.setPrimaryKeyToolStripMenuItem.Click += new System.EventHandler(this.SetPrimaryKeyMenuItemClick);
			// 
			// removePrimaryKeyToolStripMenuItem
			// 
			this.removePrimaryKeyToolStripMenuItem.Name = "removePrimaryKeyToolStripMenuItem";
			resources.ApplyResources(this.removePrimaryKeyToolStripMenuItem, "removePrimaryKeyToolStripMenuItem");
			this.removePrimaryKeyToolStripMenuItem.Click += new System.EventHandler(this.RemovePrimaryKeyMenuItemClick);
			// 
			// definePromptingButton
			// 
			this.definePromptingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.definePromptingButton, "definePromptingButton");
			this.definePromptingButton.Name = "definePromptingButton";
			this.definePromptingButton.Click += new System.EventHandler(this.DefinePromptingClick);
			// 
			// columnsListView
			// 
			resources.ApplyResources(this.columnsListView, "columnsListView");
			this.columnsListView.CheckBoxes = true;
			this.columnsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnNameColumnHeader,
            this.columnTypeColumnHeader,
            this.columnIconColumnHeader});
			this.columnsListView.ContextMenuStrip = this.columnsContextMenu;
			this.columnsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.columnsListView.HideSelection = false;
			this.columnsListView.LabelEdit = true;
			this.columnsListView.Name = "columnsListView";
			this.columnsListView.OwnerDraw = true;
			this.helpProvider.SetShowHelp(this.columnsListView, ((bool)(resources.GetObject("columnsListView.ShowHelp"))));
			this.columnsListView.UseCompatibleStateImageBehavior = false;
			this.columnsListView.View = System.Windows.Forms.View.Details;
			this.columnsListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ColumnsListViewAfterLabelEdit);
			this.columnsListView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ColumnsListViewBeforeLabelEdit);
			this.columnsListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.ColumnListViewDrawSubItem);
			this.columnsListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.ColumnsListViewItemChecked);
			this.columnsListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ColumnsListViewKeyDown);
			this.columnsListView.Layout += new System.Windows.Forms.LayoutEventHandler(this.ColumnListViewLayout);
			this.columnsListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ColumnsListViewMouseDown);
			this.columnsListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColumnsListViewMouseUp);
			// 
			// columnsContextMenu
			// 
			this.columnsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RenameToolStripMenuItem,
            this.DataTypeToolStripMenuItem,
            this.SetPrimaryKeyMenuItem,
            this.ColumnsContextMenuToolStripSeparator,
            this.RemovePrimaryKeyMenuItem,
            this.SelectAllColumnsToolStripMenuItem,
            this.DeselectAllColumnsToolStripMenuItem});
			this.columnsContextMenu.Name = "columnsContextMenu";
			this.helpProvider.SetShowHelp(this.columnsContextMenu, ((bool)(resources.GetObject("columnsContextMenu.ShowHelp"))));
			resources.ApplyResources(this.columnsContextMenu, "columnsContextMenu");
			this.columnsContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ColumnsContextMenuOpening);
			// 
			// RenameToolStripMenuItem
			// 
			this.RenameToolStripMenuItem.Name = "RenameToolStripMenuItem";
			resources.ApplyResources(this.RenameToolStripMenuItem, "RenameToolStripMenuItem");
			this.RenameToolStripMenuItem.Click += new System.EventHandler(this.RenameToolStripMenuItemClick);
			// 
			// DataTypeToolStripMenuItem
			// 
			this.DataTypeToolStripMenuItem.Name = "DataTypeToolStripMenuItem";
			resources.ApplyResources(this.DataTypeToolStripMenuItem, "DataTypeToolStripMenuItem");
			// 
			// ColumnsContextMenuToolStripSeparator
			// 
			this.ColumnsContextMenuToolStripSeparator.Name = "ColumnsContextMenuToolStripSeparator";
			resources.ApplyResources(this.ColumnsContextMenuToolStripSeparator, "ColumnsContextMenuToolStripSeparator");
			// 
			// SelectAllColumnsToolStripMenuItem
			// 
			this.SelectAllColumnsToolStripMenuItem.Name = "SelectAllColumnsToolStripMenuItem";
			resources.ApplyResources(this.SelectAllColumnsToolStripMenuItem, "SelectAllColumnsToolStripMenuItem");
			this.SelectAllColumnsToolStripMenuItem.Click += new System.EventHandler(this.SelectAllColumnsToolStripMenuItemClick);
			// 
			// DeselectAllColumnsToolStripMenuItem
			// 
			this.DeselectAllColumnsToolStripMenuItem.Name = "DeselectAllColumnsToolStripMenuItem";
			resources.ApplyResources(this.DeselectAllColumnsToolStripMenuItem, "DeselectAllColumnsToolStripMenuItem");
			this.DeselectAllColumnsToolStripMenuItem.Click += new System.EventHandler(this.DeselectAllColumnsToolStripMenuItemClick);
			// 
			// SetPrimaryKeyMenuItem
			// 
			this.SetPrimaryKeyMenuItem.Name = "SetPrimaryKeyMenuItem";
			resources.ApplyResources(this.SetPrimaryKeyMenuItem, "SetPrimaryKeyMenuItem");
			this.SetPrimaryKeyMenuItem.Click += new System.EventHandler(this.SetPrimaryKeyMenuItemClick);
			// 
			// RemovePrimaryKeyMenuItem
			// 
			this.RemovePrimaryKeyMenuItem.Name = "RemovePrimaryKeyMenuItem";
			resources.ApplyResources(this.RemovePrimaryKeyMenuItem, "RemovePrimaryKeyMenuItem");
			this.RemovePrimaryKeyMenuItem.Click += new System.EventHandler(this.RemovePrimaryKeyMenuItemClick);
			// 
			// viewsContextMenu
			// 
			this.viewsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddRelatedTablesMenuItem,
            this.AddAllRelatedTablesMenuItem,
            this.NewRelationMenuItem,
            this.EditRelationMenuItem,
            this.RelatedTablesSeparator,
            this.ModeToolStripMenuItem,
            this.PreviewToolStripMenuItem,
            this.ModeSeparator,
            this.EditUserDefinedSchemaToolStripMenuItem,
            this.EditTableToolStripMenuItem,
            this.DuplicateToolStripMenuItem,
            this.RemoveToolStripMenuItem,
            this.RepairToolStripMenuItem});
			this.viewsContextMenu.Name = "viewsContextMenu";
			this.helpProvider.SetShowHelp(this.viewsContextMenu, ((bool)(resources.GetObject("viewsContextMenu.ShowHelp"))));
			resources.ApplyResources(this.viewsContextMenu, "viewsContextMenu");
			this.viewsContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ViewsContextMenuOpening);
			// 
			// AddRelatedTablesMenuItem
			// 
			this.AddRelatedTablesMenuItem.Name = "AddRelatedTablesMenuItem";
			resources.ApplyResources(this.AddRelatedTablesMenuItem, "AddRelatedTablesMenuItem");
			this.AddRelatedTablesMenuItem.Click += new System.EventHandler(this.AddRelatedTablesClick);
			// 
			// AddAllRelatedTablesMenuItem
			// 
			this.AddAllRelatedTablesMenuItem.Name = "AddAllRelatedTablesMenuItem";
			resources.ApplyResources(this.AddAllRelatedTablesMenuItem, "AddAllRelatedTablesMenuItem");
			this.AddAllRelatedTablesMenuItem.Click += new System.EventHandler(this.AddAllRelatedTablesClicked);
			// 
			// NewRelationMenuItem
			// 
			this.NewRelationMenuItem.Name = "NewRelationMenuItem";
			resources.ApplyResources(this.NewRelationMenuItem, "NewRelationMenuItem");
			this.NewRelationMenuItem.Click += new System.EventHandler(this.NewRelationMenuItemClick);
			// 
			// EditRelationMenuItem
			// 
			this.EditRelationMenuItem.Name = "EditRelationMenuItem";
			resources.ApplyResources(this.EditRelationMenuItem, "EditRelationMenuItem");
			this.EditRelationMenuItem.Click += new System.EventHandler(this.EditRelationMenuItemClick);
			// 
			// RelatedTablesSeparator
			// 
			this.RelatedTablesSeparator.Name = "RelatedTablesSeparator";
			resources.ApplyResources(this.RelatedTablesSeparator, "RelatedTablesSeparator");
			// 
			// ModeToolStripMenuItem
			// 
			this.ModeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AllToolStripMenuItem,
            this.InDatabaseToolStripMenuItem,
            this.ImportToolStripMenuItem});
			this.ModeToolStripMenuItem.Name = "ModeToolStripMenuItem";
			resources.ApplyResources(this.ModeToolStripMenuItem, "ModeToolStripMenuItem");
			// 
			// AllToolStripMenuItem
			// 
			this.AllToolStripMenuItem.Name = "AllToolStripMenuItem";
			resources.ApplyResources(this.AllToolStripMenuItem, "AllToolStripMenuItem");
			this.AllToolStripMenuItem.Click += new System.EventHandler(this.AllToolStripMenuItemClick);
			// 
			// InDatabaseToolStripMenuItem
			// 
			this.InDatabaseToolStripMenuItem.Name = "InDatabaseToolStripMenuItem";
			resources.ApplyResources(this.InDatabaseToolStripMenuItem, "InDatabaseToolStripMenuItem");
			this.InDatabaseToolStripMenuItem.Click += new System.EventHandler(this.InDatabaseToolStripMenuItemClick);
			// 
			// ImportToolStripMenuItem
			// 
			this.ImportToolStripMenuItem.Name = "ImportToolStripMenuItem";
			resources.ApplyResources(this.ImportToolStripMenuItem, "ImportToolStripMenuItem");
			this.ImportToolStripMenuItem.Click += new System.EventHandler(this.ImportToolStripMenuItemClick);
			// 
			// PreviewToolStripMenuItem
			// 
			this.PreviewToolStripMenuItem.Name = "PreviewToolStripMenuItem";
			resources.ApplyResources(this.PreviewToolStripMenuItem, "PreviewToolStripMenuItem");
			this.PreviewToolStripMenuItem.Click += new System.EventHandler(this.PreviewClick);
			// 
			// ModeSeparator
			// 
			this.ModeSeparator.Name = "ModeSeparator";
			resources.ApplyResources(this.ModeSeparator, "ModeSeparator");
			// 
			// EditUserDefinedSchemaToolStripMenuItem
			// 
			this.EditUserDefinedSchemaToolStripMenuItem.Name = "EditUserDefinedSchemaToolStripMenuItem";
			resources.ApplyResources(this.EditUserDefinedSchemaToolStripMenuItem, "EditUserDefinedSchemaToolStripMenuItem");
			this.EditUserDefinedSchemaToolStripMenuItem.Click += new System.EventHandler(this.EditUserDefinedSchemaToolStripMenuItemClick);
			// 
			// EditTableToolStripMenuItem
			// 
			this.EditTableToolStripMenuItem.Name = "EditTableToolStripMenuItem";
			resources.ApplyResources(this.EditTableToolStripMenuItem, "EditTableToolStripMenuItem");
			this.EditTableToolStripMenuItem.Click += new System.EventHandler(this.EditCustomQueryToolStripMenuItemClick);
			// 
			// DuplicateToolStripMenuItem
			// 
			this.DuplicateToolStripMenuItem.Name = "DuplicateToolStripMenuItem";
			resources.ApplyResources(this.DuplicateToolStripMenuItem, "DuplicateToolStripMenuItem");
			this.DuplicateToolStripMenuItem.Click += new System.EventHandler(this.DuplicateTableClick);
			// 
			// RemoveToolStripMenuItem
			// 
			this.RemoveToolStripMenuItem.Name = "RemoveToolStripMenuItem";
			resources.ApplyResources(this.RemoveToolStripMenuItem, "RemoveToolStripMenuItem");
			this.RemoveToolStripMenuItem.Click += new System.EventHandler(this.RemoveTableClick);
			// 
			// RepairToolStripMenuItem
			// 
			this.RepairToolStripMenuItem.Name = "RepairToolStripMenuItem";
			resources.ApplyResources(this.RepairToolStripMenuItem, "RepairToolStripMenuItem");
			this.RepairToolStripMenuItem.Click += new System.EventHandler(this.RepairToolStripMenuItemClick);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// errorMessageLabel
			// 
			resources.ApplyResources(this.errorMessageLabel, "errorMessageLabel");
			this.errorMessageLabel.Name = "errorMessageLabel";
			this.helpProvider.SetShowHelp(this.errorMessageLabel, ((bool)(resources.GetObject("errorMessageLabel.ShowHelp"))));
			// 
			// unlockEditIcon
			// 
			this.unlockEditIcon.Cursor = System.Windows.Forms.Cursors.Help;
			resources.ApplyResources(this.unlockEditIcon, "unlockEditIcon");
			this.unlockEditIcon.Name = "unlockEditIcon";
			this.helpProvider.SetShowHelp(this.unlockEditIcon, ((bool)(resources.GetObject("unlockEditIcon.ShowHelp"))));
			this.unlockEditIcon.TabStop = false;
			// 
			// unlockEditButton
			// 
			resources.ApplyResources(this.unlockEditButton, "unlockEditButton");
			this.unlockEditButton.Name = "unlockEditButton";
			this.helpProvider.SetShowHelp(this.unlockEditButton, ((bool)(resources.GetObject("unlockEditButton.ShowHelp"))));
			this.unlockEditButton.Click += new System.EventHandler(this.UnlockEditClicked);
			// 
			// editAllViewsToolTip
			// 
			this.editAllViewsToolTip.AutoPopDelay = 10000;
			this.editAllViewsToolTip.InitialDelay = 250;
			this.editAllViewsToolTip.ReshowDelay = 100;
			// 
			// leftFooterPanel
			// 
			resources.ApplyResources(this.leftFooterPanel, "leftFooterPanel");
			this.leftFooterPanel.Controls.Add(this.unlockEditButton);
			this.leftFooterPanel.Controls.Add(this.unlockEditIcon);
			this.leftFooterPanel.Name = "leftFooterPanel";
			this.helpProvider.SetShowHelp(this.leftFooterPanel, ((bool)(resources.GetObject("leftFooterPanel.ShowHelp"))));
			// 
			// dataTypeContextMenu
			// 
			this.dataTypeContextMenu.Name = "dataTypeContextMenu";
			this.helpProvider.SetShowHelp(this.dataTypeContextMenu, ((bool)(resources.GetObject("dataTypeContextMenu.ShowHelp"))));
			resources.ApplyResources(this.dataTypeContextMenu, "dataTypeContextMenu");
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// columnsToolTip
			// 
			this.columnsToolTip.Control = this.columnsListView;
			this.columnsToolTip.ProvideToolTip += new System.EventHandler<Elteno.Dxp.Forms.Components.ProvideToolTipEventArgs>(this.OnProvideColumnToolTip);
			// 
			// virtualTablesToolTip
			// 
			this.virtualTablesToolTip.Control = this.virtualTablesTreeView;
			this.virtualTablesToolTip.ProvideToolTip += new System.EventHandler<Elteno.Dxp.Forms.Components.ProvideToolTipEventArgs>(this.VirtualTablesProvideToolTip);
			// 
			// parametersToolTip
			// 
			this.parametersToolTip.Control = this.parametersListView;
			this.parametersToolTip.ProvideToolTip += new System.EventHandler<Elteno.Dxp.Forms.Components.ProvideToolTipEventArgs>(this.OnProvideParameterToolTip);
			// 
			// TabularVirtualJoinViewsDialog2
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.errorMessageLabel);
			this.Controls.Add(this.leftFooterPanel);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TabularVirtualJoinViewsDialog2";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.sourceTablesPanel.ResumeLayout(false);
			this.sourceTablesPanel.PerformLayout();
			this.sourceTableLayoutPanel.ResumeLayout(false);
			this.sourceTableLayoutPanel.PerformLayout();
			this.addRemoveTablesPanel.ResumeLayout(false);
			this.virtualTablesPanel.ResumeLayout(false);
			this.virtualTablesPanel.PerformLayout();
			this.viewsToolStrip.ResumeLayout(false);
			this.viewsToolStrip.PerformLayout();
			this.columnsPanel.ResumeLayout(false);
			this.columnsPanel.PerformLayout();
			this.parametersPanel.ResumeLayout(false);
			this.parametersPanel.PerformLayout();
			this.columnsToolStrip.ResumeLayout(false);
			this.columnsToolStrip.PerformLayout();
			this.columnsContextMenu.ResumeLayout(false);
			this.viewsContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.unlockEditIcon)).EndInit();
			this.leftFooterPanel.ResumeLayout(false);
			this.leftFooterPanel.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
