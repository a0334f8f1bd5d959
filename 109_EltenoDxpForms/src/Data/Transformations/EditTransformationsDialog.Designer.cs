namespace Elteno.Dxp.Forms.Data.Transformations {
	partial class EditTransformationsDialog {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button previewButton;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.ComboBox availableTransformationsComboBox;
		private System.Windows.Forms.Button insertButton;
		private System.Windows.Forms.ContextMenuStrip insertContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem insertBeforeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem insertAfterMenuItem;
		private System.Windows.Forms.Button addButton;
		private Elteno.Dxp.Forms.Components.ListViewNoHScrollbar transformationListView;
		private System.Windows.Forms.ColumnHeader transformationNameColumnHeader;
		private System.Windows.Forms.ColumnHeader transformationIconColumnHeader;
		private Elteno.Dxp.Forms.Components.ToolTipWithProvider transformationToolTip;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Label transformationsLabel;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.ComboBox availableDataTablesComboBox;
		private System.Windows.Forms.Label dataTableLabel;
		private System.Windows.Forms.Panel middlePanel;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditTransformationsDialog));
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			this.topPanel = new System.Windows.Forms.Panel();
			this.availableDataTablesComboBox = new System.Windows.Forms.ComboBox();
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.middlePanel = new System.Windows.Forms.Panel();
			this.addButton = new System.Windows.Forms.Button();
			this.insertButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.previewButton = new System.Windows.Forms.Button();
			this.availableTransformationsComboBox = new System.Windows.Forms.ComboBox();
			this.transformationsLabel = new System.Windows.Forms.Label();
			this.transformationListView = new Elteno.Dxp.Forms.Components.ListViewNoHScrollbar();
			this.transformationNameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.transformationIconColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.insertContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.insertBeforeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.insertAfterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.transformationToolTip = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
			this.bottomPanel.SuspendLayout();
			this.topPanel.SuspendLayout();
			this.middlePanel.SuspendLayout();
			this.insertContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// bottomPanel
			// 
			this.bottomPanel.Controls.Add(this.helpButton);
			this.bottomPanel.Controls.Add(this.cancelButton);
			this.bottomPanel.Controls.Add(this.okButton);
			resources.ApplyResources(this.bottomPanel, "bottomPanel");
			this.bottomPanel.Name = "bottomPanel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.availableDataTablesComboBox);
			this.topPanel.Controls.Add(this.dataTableLabel);
			resources.ApplyResources(this.topPanel, "topPanel");
			this.topPanel.Name = "topPanel";
			this.helpProvider.SetShowHelp(this.topPanel, ((bool)(resources.GetObject("topPanel.ShowHelp"))));
			// 
			// availableDataTablesComboBox
			// 
			resources.ApplyResources(this.availableDataTablesComboBox, "availableDataTablesComboBox");
			this.availableDataTablesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.availableDataTablesComboBox.FormattingEnabled = true;
			this.availableDataTablesComboBox.Name = "availableDataTablesComboBox";
			this.helpProvider.SetShowHelp(this.availableDataTablesComboBox, ((bool)(resources.GetObject("availableDataTablesComboBox.ShowHelp"))));
			this.availableDataTablesComboBox.SelectedIndexChanged += new System.EventHandler(this.AvailableDataTablesSelectedIndexChanged);
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			this.helpProvider.SetShowHelp(this.dataTableLabel, ((bool)(resources.GetObject("dataTableLabel.ShowHelp"))));
			// 
			// middlePanel
			// 
			resources.ApplyResources(this.middlePanel, "middlePanel");
			this.middlePanel.Controls.Add(this.addButton);
			this.middlePanel.Controls.Add(this.insertButton);
			this.middlePanel.Controls.Add(this.moveDownButton);
			this.middlePanel.Controls.Add(this.moveUpButton);
			this.middlePanel.Controls.Add(this.removeButton);
			this.middlePanel.Controls.Add(this.editButton);
			this.middlePanel.Controls.Add(this.previewButton);
			this.middlePanel.Controls.Add(this.availableTransformationsComboBox);
			this.middlePanel.Controls.Add(this.transformationsLabel);
			this.middlePanel.Controls.Add(this.transformationListView);
			this.middlePanel.Name = "middlePanel";
			this.helpProvider.SetShowHelp(this.middlePanel, ((bool)(resources.GetObject("middlePanel.ShowHelp"))));
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonClick);
			// 
			// insertButton
			// 
			resources.ApplyResources(this.insertButton, "insertButton");
			this.insertButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.insertButton.Name = "insertButton";
			this.insertButton.UseVisualStyleBackColor = true;
			this.insertButton.Click += new System.EventHandler(this.InsertButtonClick);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.MoveDownButton);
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
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.EditButtonClick);
			// 
			// previewButton
			// 
			resources.ApplyResources(this.previewButton, "previewButton");
			this.previewButton.Name = "previewButton";
			this.previewButton.UseVisualStyleBackColor = true;
			this.previewButton.Click += new System.EventHandler(this.PreviewButtonClick);
			// 
			// availableTransformationsComboBox
			// 
			resources.ApplyResources(this.availableTransformationsComboBox, "availableTransformationsComboBox");
			this.availableTransformationsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.availableTransformationsComboBox.FormattingEnabled = true;
			this.availableTransformationsComboBox.Name = "availableTransformationsComboBox";
			// 
			// transformationsLabel
			// 
			resources.ApplyResources(this.transformationsLabel, "transformationsLabel");
			this.transformationsLabel.Name = "transformationsLabel";
			// 
			// transformationListView
			// 
			resources.ApplyResources(this.transformationListView, "transformationListView");
			this.transformationListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.transformationNameColumnHeader,
				this.transformationIconColumnHeader});
			this.transformationListView.FullRowSelect = true;
			this.transformationListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.transformationListView.HideSelection = false;
			this.transformationListView.MultiSelect = false;
			this.transformationListView.Name = "transformationListView";
			this.transformationListView.OwnerDraw = true;
			this.transformationListView.UseCompatibleStateImageBehavior = false;
			this.transformationListView.View = System.Windows.Forms.View.Details;
			this.transformationListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.TransformationListViewDrawSubItem);
			this.transformationListView.SelectedIndexChanged += new System.EventHandler(this.TransformationIndexChanged);
			this.transformationListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TransformationListViewKeyDown);
			this.transformationListView.Layout += new System.Windows.Forms.LayoutEventHandler(this.TransformationListViewLayout);
			this.transformationListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TransformationListViewDoubleClicked);
			// 
			// insertContextMenuStrip
			// 
			this.insertContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.insertBeforeMenuItem,
				this.insertAfterMenuItem});
			this.insertContextMenuStrip.Name = "insertContextMenuStrip";
			resources.ApplyResources(this.insertContextMenuStrip, "insertContextMenuStrip");
			// 
			// insertBeforeMenuItem
			// 
			this.insertBeforeMenuItem.Name = "insertBeforeMenuItem";
			resources.ApplyResources(this.insertBeforeMenuItem, "insertBeforeMenuItem");
			this.insertBeforeMenuItem.Click += new System.EventHandler(this.InsertBeforeMenuItemClick);
			// 
			// insertAfterMenuItem
			// 
			this.insertAfterMenuItem.Name = "insertAfterMenuItem";
			resources.ApplyResources(this.insertAfterMenuItem, "insertAfterMenuItem");
			this.insertAfterMenuItem.Click += new System.EventHandler(this.InsertAfterMenuItemClick);
			// 
			// transformationToolTip
			// 
			this.transformationToolTip.Control = this.transformationListView;
			this.transformationToolTip.ProvideToolTip += new System.EventHandler<Elteno.Dxp.Forms.Components.ProvideToolTipEventArgs>(this.OnProvideTransformationToolTip);
			// 
			// EditTransformationsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.middlePanel);
			this.Controls.Add(this.topPanel);
			this.Controls.Add(this.bottomPanel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditTransformationsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.bottomPanel.ResumeLayout(false);
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.middlePanel.ResumeLayout(false);
			this.middlePanel.PerformLayout();
			this.insertContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
