namespace Elteno.Dxp.Forms.Data.OnDemand
{
	partial class OnDemandSettingsControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox loadAutoCheckBox;
		private System.Windows.Forms.Label configurationLabel;
		private System.Windows.Forms.TextBox searchTextBox;
		private System.Windows.Forms.DataGridView configurationGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn ParameterNameColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn ParameterTypeColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn DataTypeColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn RequiredColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn InputColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.CheckBox allowCachingCheckbox;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button defineInputButton;
		private System.Windows.Forms.Button clearInputButton;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandSettingsControl));
			this.loadAutoCheckBox = new System.Windows.Forms.CheckBox();
			this.configurationLabel = new System.Windows.Forms.Label();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.configurationGridView = new System.Windows.Forms.DataGridView();
			this.ParameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ParameterTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.DataTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.RequiredColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.InputColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.defineInputButton = new System.Windows.Forms.Button();
			this.clearInputButton = new System.Windows.Forms.Button();
			this.allowCachingCheckbox = new System.Windows.Forms.CheckBox();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.configurationGridView)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// loadAutoCheckBox
			// 
			resources.ApplyResources(this.loadAutoCheckBox, "loadAutoCheckBox");
			this.loadAutoCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
			this.loadAutoCheckBox.Name = "loadAutoCheckBox";
			this.loadAutoCheckBox.UseVisualStyleBackColor = true;
			// 
			// configurationLabel
			// 
			resources.ApplyResources(this.configurationLabel, "configurationLabel");
			this.configurationLabel.Name = "configurationLabel";
			// 
			// searchTextBox
			// 
			this.searchTextBox.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.searchTextBox, "searchTextBox");
			this.searchTextBox.Name = "searchTextBox";
			// 
			// configurationGridView
			// 
			this.configurationGridView.AllowUserToAddRows = false;
			this.configurationGridView.AllowUserToDeleteRows = false;
			this.configurationGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.configurationGridView, "configurationGridView");
			this.configurationGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.configurationGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.configurationGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.configurationGridView.CausesValidation = false;
			this.configurationGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.configurationGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			this.configurationGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.configurationGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ParameterNameColumn,
			this.ParameterTypeColumn,
			this.DataTypeColumn,
			this.RequiredColumn,
			this.InputColumn});
			this.configurationGridView.MultiSelect = false;
			this.configurationGridView.Name = "configurationGridView";
			this.configurationGridView.ReadOnly = true;
			this.configurationGridView.RowHeadersVisible = false;
			this.configurationGridView.RowTemplate.Height = 16;
			this.configurationGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.configurationGridView.StandardTab = true;
			this.configurationGridView.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ConfigurationGridView_CellMouseDoubleClick);
			this.configurationGridView.SelectionChanged += new System.EventHandler(this.ConfigurationGridView_SelectionChanged);
			// 
			// ParameterNameColumn
			// 
			this.ParameterNameColumn.FillWeight = 110F;
			resources.ApplyResources(this.ParameterNameColumn, "ParameterNameColumn");
			this.ParameterNameColumn.Name = "ParameterNameColumn";
			this.ParameterNameColumn.ReadOnly = true;
			// 
			// ParameterTypeColumn
			// 
			this.ParameterTypeColumn.FillWeight = 50F;
			resources.ApplyResources(this.ParameterTypeColumn, "ParameterTypeColumn");
			this.ParameterTypeColumn.Name = "ParameterTypeColumn";
			this.ParameterTypeColumn.ReadOnly = true;
			// 
			// DataTypeColumn
			// 
			this.DataTypeColumn.FillWeight = 50F;
			resources.ApplyResources(this.DataTypeColumn, "DataTypeColumn");
			this.DataTypeColumn.Name = "DataTypeColumn";
			this.DataTypeColumn.ReadOnly = true;
			// 
			// RequiredColumn
			// 
			this.RequiredColumn.FillWeight = 44F;
			resources.ApplyResources(this.RequiredColumn, "RequiredColumn");
			this.RequiredColumn.Name = "RequiredColumn";
			this.RequiredColumn.ReadOnly = true;
			// 
			// InputColumn
			// 
			this.InputColumn.FillWeight = 80F;
			resources.ApplyResources(this.InputColumn, "InputColumn");
			this.InputColumn.Name = "InputColumn";
			this.InputColumn.ReadOnly = true;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.loadAutoCheckBox, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.configurationGridView, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.searchTextBox, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.allowCachingCheckbox, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.configurationLabel, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.defineInputButton);
			this.panel1.Controls.Add(this.clearInputButton);
			this.panel1.Name = "panel1";
			// 
			// defineInputButton
			// 
			resources.ApplyResources(this.defineInputButton, "defineInputButton");
			this.defineInputButton.Name = "defineInputButton";
			this.defineInputButton.UseVisualStyleBackColor = true;
			this.defineInputButton.Click += new System.EventHandler(this.DefineInputButton_Click);
			// 
			// clearInputButton
			// 
			resources.ApplyResources(this.clearInputButton, "clearInputButton");
			this.clearInputButton.Name = "clearInputButton";
			this.clearInputButton.UseVisualStyleBackColor = true;
			this.clearInputButton.Click += new System.EventHandler(this.ClearInputButton_Click);
			// 
			// allowCachingCheckbox
			// 
			resources.ApplyResources(this.allowCachingCheckbox, "allowCachingCheckbox");
			this.allowCachingCheckbox.Checked = true;
			this.allowCachingCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.allowCachingCheckbox.Name = "allowCachingCheckbox";
			this.allowCachingCheckbox.UseVisualStyleBackColor = true;
			this.allowCachingCheckbox.CheckedChanged += new System.EventHandler(this.AllowCachingCheckbox_CheckedChanged);
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.FillWeight = 110F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn3
			// 
			this.dataGridViewTextBoxColumn3.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			this.dataGridViewTextBoxColumn3.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn4
			// 
			this.dataGridViewTextBoxColumn4.FillWeight = 40F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
			this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
			this.dataGridViewTextBoxColumn4.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn5
			// 
			this.dataGridViewTextBoxColumn5.FillWeight = 80F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn5, "dataGridViewTextBoxColumn5");
			this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
			this.dataGridViewTextBoxColumn5.ReadOnly = true;
			// 
			// OnDemandSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "OnDemandSettingsControl";
			this.EnabledChanged += new System.EventHandler(this.OnDemandSettingsControl_EnabledChanged);
			((System.ComponentModel.ISupportInitialize)(this.configurationGridView)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
