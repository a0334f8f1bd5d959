namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	partial class DataFunctionsDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataFunctionsDialog));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			this.AvailableDataFunctionsListboxLabel = new System.Windows.Forms.Label();
			this.AvailableFunctionsDataGridView = new System.Windows.Forms.DataGridView();
			this.dataFunctionName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataFunctionPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataFunctionServiceType = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataFunctionRunLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.EditParametersButton = new System.Windows.Forms.Button();
			this.RefreshButton = new System.Windows.Forms.Button();
			this.SyncButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.EditScriptButton = new System.Windows.Forms.Button();
			this.SaveToLibraryButton = new System.Windows.Forms.Button();
			this.InsertButton = new System.Windows.Forms.Button();
			this.RegisterNewScriptButton = new System.Windows.Forms.Button();
			this.CloneButton = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SaveToFileButton = new System.Windows.Forms.Button();
			this.NewExpressionFunctionButton = new System.Windows.Forms.Button();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.EditExpressionFunctionButton = new System.Windows.Forms.Button();
			this.DeleteExpressionFunctionButton = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.ExpressionFunctionsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.AvailableFunctionsDataGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// AvailableDataFunctionsListboxLabel
			// 
			resources.ApplyResources(this.AvailableDataFunctionsListboxLabel, "AvailableDataFunctionsListboxLabel");
			this.AvailableDataFunctionsListboxLabel.Name = "AvailableDataFunctionsListboxLabel";
			this.helpProvider.SetShowHelp(this.AvailableDataFunctionsListboxLabel, ((bool)(resources.GetObject("AvailableDataFunctionsListboxLabel.ShowHelp"))));
			// 
			// AvailableFunctionsDataGridView
			// 
			this.AvailableFunctionsDataGridView.AllowUserToAddRows = false;
			this.AvailableFunctionsDataGridView.AllowUserToDeleteRows = false;
			this.AvailableFunctionsDataGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.AvailableFunctionsDataGridView, "AvailableFunctionsDataGridView");
			this.AvailableFunctionsDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.AvailableFunctionsDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.AvailableFunctionsDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.AvailableFunctionsDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.AvailableFunctionsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.AvailableFunctionsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataFunctionName,
            this.dataFunctionPath,
            this.dataFunctionServiceType,
            this.dataFunctionRunLocation});
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.AvailableFunctionsDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
			this.AvailableFunctionsDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.AvailableFunctionsDataGridView.MultiSelect = false;
			this.AvailableFunctionsDataGridView.Name = "AvailableFunctionsDataGridView";
			this.AvailableFunctionsDataGridView.ReadOnly = true;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.AvailableFunctionsDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.AvailableFunctionsDataGridView.RowHeadersVisible = false;
			this.AvailableFunctionsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.helpProvider.SetShowHelp(this.AvailableFunctionsDataGridView, ((bool)(resources.GetObject("AvailableFunctionsDataGridView.ShowHelp"))));
			this.AvailableFunctionsDataGridView.StandardTab = true;
			this.AvailableFunctionsDataGridView.DoubleClick += new System.EventHandler(this.AvailableFunctionsDataGridView_DoubleClick);
			// 
			// dataFunctionName
			// 
			this.dataFunctionName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataFunctionName, "dataFunctionName");
			this.dataFunctionName.Name = "dataFunctionName";
			this.dataFunctionName.ReadOnly = true;
			// 
			// dataFunctionPath
			// 
			this.dataFunctionPath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataFunctionPath, "dataFunctionPath");
			this.dataFunctionPath.Name = "dataFunctionPath";
			this.dataFunctionPath.ReadOnly = true;
			// 
			// dataFunctionServiceType
			// 
			this.dataFunctionServiceType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataFunctionServiceType, "dataFunctionServiceType");
			this.dataFunctionServiceType.Name = "dataFunctionServiceType";
			this.dataFunctionServiceType.ReadOnly = true;
			// 
			// dataFunctionRunLocation
			// 
			this.dataFunctionRunLocation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataFunctionRunLocation, "dataFunctionRunLocation");
			this.dataFunctionRunLocation.Name = "dataFunctionRunLocation";
			this.dataFunctionRunLocation.ReadOnly = true;
			// 
			// EditParametersButton
			// 
			resources.ApplyResources(this.EditParametersButton, "EditParametersButton");
			this.EditParametersButton.Name = "EditParametersButton";
			this.helpProvider.SetShowHelp(this.EditParametersButton, ((bool)(resources.GetObject("EditParametersButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.EditParametersButton, resources.GetString("EditParametersButton.ToolTip"));
			this.EditParametersButton.UseVisualStyleBackColor = true;
			this.EditParametersButton.Click += new System.EventHandler(this.EditParametersButton_Click);
			// 
			// RefreshButton
			// 
			resources.ApplyResources(this.RefreshButton, "RefreshButton");
			this.RefreshButton.Name = "RefreshButton";
			this.helpProvider.SetShowHelp(this.RefreshButton, ((bool)(resources.GetObject("RefreshButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.RefreshButton, resources.GetString("RefreshButton.ToolTip"));
			this.RefreshButton.UseVisualStyleBackColor = true;
			this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
			// 
			// SyncButton
			// 
			resources.ApplyResources(this.SyncButton, "SyncButton");
			this.SyncButton.Name = "SyncButton";
			this.helpProvider.SetShowHelp(this.SyncButton, ((bool)(resources.GetObject("SyncButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.SyncButton, resources.GetString("SyncButton.ToolTip"));
			this.SyncButton.UseVisualStyleBackColor = true;
			this.SyncButton.Click += new System.EventHandler(this.SyncButton_Click);
			// 
			// DeleteButton
			// 
			resources.ApplyResources(this.DeleteButton, "DeleteButton");
			this.DeleteButton.Name = "DeleteButton";
			this.helpProvider.SetShowHelp(this.DeleteButton, ((bool)(resources.GetObject("DeleteButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.DeleteButton, resources.GetString("DeleteButton.ToolTip"));
			this.DeleteButton.UseVisualStyleBackColor = true;
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpProvider.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
			this.helpProvider.SetHelpString(this.helpButton, resources.GetString("helpButton.HelpString"));
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Name = "closeButton";
			this.helpProvider.SetShowHelp(this.closeButton, ((bool)(resources.GetObject("closeButton.ShowHelp"))));
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// EditScriptButton
			// 
			resources.ApplyResources(this.EditScriptButton, "EditScriptButton");
			this.EditScriptButton.Name = "EditScriptButton";
			this.helpProvider.SetShowHelp(this.EditScriptButton, ((bool)(resources.GetObject("EditScriptButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.EditScriptButton, resources.GetString("EditScriptButton.ToolTip"));
			this.EditScriptButton.UseVisualStyleBackColor = true;
			this.EditScriptButton.Click += new System.EventHandler(this.EditScriptButton_Click);
			// 
			// SaveToLibraryButton
			// 
			resources.ApplyResources(this.SaveToLibraryButton, "SaveToLibraryButton");
			this.SaveToLibraryButton.Name = "SaveToLibraryButton";
			this.helpProvider.SetShowHelp(this.SaveToLibraryButton, ((bool)(resources.GetObject("SaveToLibraryButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.SaveToLibraryButton, resources.GetString("SaveToLibraryButton.ToolTip"));
			this.SaveToLibraryButton.UseVisualStyleBackColor = true;
			this.SaveToLibraryButton.Click += new System.EventHandler(this.SaveToLibraryButton_Click);
			// 
			// InsertButton
			// 
			resources.ApplyResources(this.InsertButton, "InsertButton");
			this.InsertButton.Name = "InsertButton";
			this.helpProvider.SetShowHelp(this.InsertButton, ((bool)(resources.GetObject("InsertButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.InsertButton, resources.GetString("InsertButton.ToolTip"));
			this.InsertButton.UseVisualStyleBackColor = true;
			this.InsertButton.Click += new System.EventHandler(this.InsertButton_Click);
			// 
			// RegisterNewScriptButton
			// 
			resources.ApplyResources(this.RegisterNewScriptButton, "RegisterNewScriptButton");
			this.RegisterNewScriptButton.Name = "RegisterNewScriptButton";
			this.helpProvider.SetShowHelp(this.RegisterNewScriptButton, ((bool)(resources.GetObject("RegisterNewScriptButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.RegisterNewScriptButton, resources.GetString("RegisterNewScriptButton.ToolTip"));
			this.RegisterNewScriptButton.UseVisualStyleBackColor = true;
			this.RegisterNewScriptButton.Click += new System.EventHandler(this.RegisterNewScriptButton_Click);
			// 
			// CloneButton
			// 
			resources.ApplyResources(this.CloneButton, "CloneButton");
			this.CloneButton.Name = "CloneButton";
			this.helpProvider.SetShowHelp(this.CloneButton, ((bool)(resources.GetObject("CloneButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.CloneButton, resources.GetString("CloneButton.ToolTip"));
			this.CloneButton.UseVisualStyleBackColor = true;
			this.CloneButton.Click += new System.EventHandler(this.CloneButton_Click);
			// 
			// SaveToFileButton
			// 
			resources.ApplyResources(this.SaveToFileButton, "SaveToFileButton");
			this.SaveToFileButton.Name = "SaveToFileButton";
			this.helpProvider.SetShowHelp(this.SaveToFileButton, ((bool)(resources.GetObject("SaveToFileButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.SaveToFileButton, resources.GetString("SaveToFileButton.ToolTip"));
			this.SaveToFileButton.UseVisualStyleBackColor = true;
			this.SaveToFileButton.Click += new System.EventHandler(this.SaveToFileButton_Click);
			// 
			// NewExpressionFunctionButton
			// 
			resources.ApplyResources(this.NewExpressionFunctionButton, "NewExpressionFunctionButton");
			this.NewExpressionFunctionButton.Name = "NewExpressionFunctionButton";
			this.helpProvider.SetShowHelp(this.NewExpressionFunctionButton, ((bool)(resources.GetObject("NewExpressionFunctionButton.ShowHelp"))));
			this.NewExpressionFunctionButton.UseVisualStyleBackColor = true;
			this.NewExpressionFunctionButton.Click += new System.EventHandler(this.NewExpressionFunctionButton_Click);
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// EditExpressionFunctionButton
			// 
			resources.ApplyResources(this.EditExpressionFunctionButton, "EditExpressionFunctionButton");
			this.EditExpressionFunctionButton.Name = "EditExpressionFunctionButton";
			this.helpProvider.SetShowHelp(this.EditExpressionFunctionButton, ((bool)(resources.GetObject("EditExpressionFunctionButton.ShowHelp"))));
			this.EditExpressionFunctionButton.UseVisualStyleBackColor = true;
			this.EditExpressionFunctionButton.Click += new System.EventHandler(this.EditExpressionFunctionButton_Click);
			// 
			// DeleteExpressionFunctionButton
			// 
			resources.ApplyResources(this.DeleteExpressionFunctionButton, "DeleteExpressionFunctionButton");
			this.DeleteExpressionFunctionButton.Name = "DeleteExpressionFunctionButton";
			this.helpProvider.SetShowHelp(this.DeleteExpressionFunctionButton, ((bool)(resources.GetObject("DeleteExpressionFunctionButton.ShowHelp"))));
			this.DeleteExpressionFunctionButton.UseVisualStyleBackColor = true;
			this.DeleteExpressionFunctionButton.Click += new System.EventHandler(this.DeleteExpressionFunctionButton_Click);
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.helpProvider.SetHelpKeyword(this.tabControl1, resources.GetString("tabControl1.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.tabControl1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabControl1.HelpNavigator"))));
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.helpProvider.SetShowHelp(this.tabControl1, ((bool)(resources.GetObject("tabControl1.ShowHelp"))));
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl_SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.SaveToFileButton);
			this.tabPage1.Controls.Add(this.AvailableDataFunctionsListboxLabel);
			this.tabPage1.Controls.Add(this.CloneButton);
			this.tabPage1.Controls.Add(this.AvailableFunctionsDataGridView);
			this.tabPage1.Controls.Add(this.RegisterNewScriptButton);
			this.tabPage1.Controls.Add(this.EditScriptButton);
			this.tabPage1.Controls.Add(this.InsertButton);
			this.tabPage1.Controls.Add(this.EditParametersButton);
			this.tabPage1.Controls.Add(this.SaveToLibraryButton);
			this.tabPage1.Controls.Add(this.RefreshButton);
			this.tabPage1.Controls.Add(this.SyncButton);
			this.tabPage1.Controls.Add(this.DeleteButton);
			this.helpProvider.SetHelpKeyword(this.tabPage1, resources.GetString("tabPage1.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.tabPage1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabPage1.HelpNavigator"))));
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.helpProvider.SetShowHelp(this.tabPage1, ((bool)(resources.GetObject("tabPage1.ShowHelp"))));
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.DeleteExpressionFunctionButton);
			this.tabPage2.Controls.Add(this.EditExpressionFunctionButton);
			this.tabPage2.Controls.Add(this.NewExpressionFunctionButton);
			this.tabPage2.Controls.Add(this.label1);
			this.tabPage2.Controls.Add(this.ExpressionFunctionsListBox);
			this.helpProvider.SetHelpKeyword(this.tabPage2, resources.GetString("tabPage2.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.tabPage2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabPage2.HelpNavigator"))));
			resources.ApplyResources(this.tabPage2, "tabPage2");
			this.tabPage2.Name = "tabPage2";
			this.helpProvider.SetShowHelp(this.tabPage2, ((bool)(resources.GetObject("tabPage2.ShowHelp"))));
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.helpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
			this.label1.Name = "label1";
			this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// ExpressionFunctionsListBox
			// 
			resources.ApplyResources(this.ExpressionFunctionsListBox, "ExpressionFunctionsListBox");
			this.ExpressionFunctionsListBox.FormattingEnabled = true;
			this.helpProvider.SetHelpKeyword(this.ExpressionFunctionsListBox, resources.GetString("ExpressionFunctionsListBox.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.ExpressionFunctionsListBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("ExpressionFunctionsListBox.HelpNavigator"))));
			this.ExpressionFunctionsListBox.Name = "ExpressionFunctionsListBox";
			this.helpProvider.SetShowHelp(this.ExpressionFunctionsListBox, ((bool)(resources.GetObject("ExpressionFunctionsListBox.ShowHelp"))));
			this.ExpressionFunctionsListBox.SelectedIndexChanged += new System.EventHandler(this.ExpressionFunctionsListBox_SelectedIndexChanged);
			// 
			// dataGridViewTextBoxColumn1
			// 
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn2
			// 
			resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn3
			// 
			resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			this.dataGridViewTextBoxColumn3.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn4
			// 
			resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
			this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
			this.dataGridViewTextBoxColumn4.ReadOnly = true;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// DataFunctionsDialog
			// 
			this.AcceptButton = this.closeButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.MaximizeBox = false;
			this.Name = "DataFunctionsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.DataFunctionsDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.AvailableFunctionsDataGridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label AvailableDataFunctionsListboxLabel;
		private System.Windows.Forms.DataGridView AvailableFunctionsDataGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataFunctionName;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataFunctionPath;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataFunctionServiceType;
		private System.Windows.Forms.Button EditParametersButton;
		private System.Windows.Forms.Button RefreshButton;
		private System.Windows.Forms.Button SyncButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button closeButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.Button EditScriptButton;
		private System.Windows.Forms.Button SaveToLibraryButton;
		private System.Windows.Forms.Button InsertButton;
		private System.Windows.Forms.Button RegisterNewScriptButton;
		private System.Windows.Forms.Button CloneButton;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataFunctionRunLocation;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private System.Windows.Forms.Button NewExpressionFunctionButton;
		private System.Windows.Forms.Label label1;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox ExpressionFunctionsListBox;
		private System.Windows.Forms.Button DeleteExpressionFunctionButton;
		private System.Windows.Forms.Button EditExpressionFunctionButton;
		private System.Windows.Forms.Button SaveToFileButton;
	}
}
