namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
	partial class ValuesFilterPromptDeviceControl {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label valuesListLabel;
		private System.Windows.Forms.Button getValuesButton;
		private System.Windows.Forms.DataGridView valuesListView;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValuesFilterPromptDeviceControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.valuesListLabel = new System.Windows.Forms.Label();
			this.getValuesButton = new System.Windows.Forms.Button();
			this.valuesListView = new System.Windows.Forms.DataGridView();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.valuesListView)).BeginInit();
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
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn1.DataPropertyName = "Value";
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// ValuesFilterPromptDeviceControl
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.valuesListView);
			this.Controls.Add(this.getValuesButton);
			this.Controls.Add(this.valuesListLabel);
			this.Name = "ValuesFilterPromptDeviceControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.valuesListView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
