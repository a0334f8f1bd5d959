namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
	partial class ValuesPromptDeviceControl {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label valuesListLabel;
		private System.Windows.Forms.Button getValuesButton;
		private System.Windows.Forms.DataGridView valuesListView;
		private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;
		private System.Windows.Forms.BindingSource dataValueBindingSource;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;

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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValuesPromptDeviceControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.valuesListLabel = new System.Windows.Forms.Label();
			this.getValuesButton = new System.Windows.Forms.Button();
			this.valuesListView = new System.Windows.Forms.DataGridView();
			this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataValueBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.valuesListView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataValueBindingSource)).BeginInit();
			this.SuspendLayout();
			// 
			// valuesListLabel
			// 
			resources.ApplyResources(this.valuesListLabel, "valuesListLabel");
			this.valuesListLabel.Name = "valuesListLabel";
			// 
			// getValuesButton
			// 
			resources.ApplyResources(this.getValuesButton, "getValuesButton");
			this.getValuesButton.Name = "getValuesButton";
			this.getValuesButton.UseVisualStyleBackColor = true;
			// 
			// valuesListView
			// 
			this.valuesListView.AllowUserToResizeColumns = false;
			this.valuesListView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.valuesListView, "valuesListView");
			this.valuesListView.AutoGenerateColumns = false;
			this.valuesListView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.valuesListView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.valuesListView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 4F);
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.valuesListView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.valuesListView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.valuesListView.ColumnHeadersVisible = false;
			this.valuesListView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.valueDataGridViewTextBoxColumn});
			this.valuesListView.DataSource = this.dataValueBindingSource;
			this.valuesListView.GridColor = System.Drawing.SystemColors.Window;
			this.valuesListView.Name = "valuesListView";
			this.valuesListView.RowHeadersVisible = false;
			this.valuesListView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.valuesListView.RowTemplate.Height = 19;
			this.valuesListView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.valuesListView.StandardTab = true;
			this.valuesListView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.valuesListView_CellEndEdit);
			this.valuesListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.valuesListView_KeyDown);
			// 
			// valueDataGridViewTextBoxColumn
			// 
			this.valueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.valueDataGridViewTextBoxColumn.DataPropertyName = "Value";
			resources.ApplyResources(this.valueDataGridViewTextBoxColumn, "valueDataGridViewTextBoxColumn");
			this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
			this.valueDataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// dataValueBindingSource
			// 
			this.dataValueBindingSource.DataSource = typeof(Elteno.Dxp.Data.InformationModel.Prompts.DataValue);
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn1.DataPropertyName = "Value";
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// ValuesPromptDeviceControl
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.valuesListView);
			this.Controls.Add(this.getValuesButton);
			this.Controls.Add(this.valuesListLabel);
			this.Name = "ValuesPromptDeviceControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.valuesListView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataValueBindingSource)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
