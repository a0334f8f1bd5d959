namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	partial class ColumnsOutputHandlerControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnsOutputHandlerControl));
			this.label1 = new System.Windows.Forms.Label();
			this.DataTableComboBox = new System.Windows.Forms.ComboBox();
			this.ReplaceColumnsCheckBox = new System.Windows.Forms.CheckBox();
			this.SelectionComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// DataTableComboBox
			// 
			resources.ApplyResources(this.DataTableComboBox, "DataTableComboBox");
			this.DataTableComboBox.DisplayMember = "Name";
			this.DataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DataTableComboBox.FormattingEnabled = true;
			this.DataTableComboBox.Name = "DataTableComboBox";
			this.DataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBoxSelectedIndexChanged);
			// 
			// ReplaceColumnsCheckBox
			// 
			resources.ApplyResources(this.ReplaceColumnsCheckBox, "ReplaceColumnsCheckBox");
			this.ReplaceColumnsCheckBox.Checked = true;
			this.ReplaceColumnsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ReplaceColumnsCheckBox.Name = "ReplaceColumnsCheckBox";
			this.ReplaceColumnsCheckBox.UseVisualStyleBackColor = true;
			this.ReplaceColumnsCheckBox.CheckedChanged += new System.EventHandler(this.ReplaceColumnsCheckBoxCheckedChanged);
			// 
			// SelectionComboBox
			// 
			resources.ApplyResources(this.SelectionComboBox, "SelectionComboBox");
			this.SelectionComboBox.DisplayMember = "DisplayName";
			this.SelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SelectionComboBox.FormattingEnabled = true;
			this.SelectionComboBox.Name = "SelectionComboBox";
			this.SelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.SelectionComboBoxSelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// ColumnsOutputHandlerControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ReplaceColumnsCheckBox);
			this.Controls.Add(this.SelectionComboBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.DataTableComboBox);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(100, 130);
			this.Name = "ColumnsOutputHandlerControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox DataTableComboBox;
		private System.Windows.Forms.CheckBox ReplaceColumnsCheckBox;
		private System.Windows.Forms.ComboBox SelectionComboBox;
		private System.Windows.Forms.Label label2;

		#endregion
	}
}
