namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	partial class AddSimplePropertyListControl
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddSimplePropertyListControl));
			this.TitleLabel = new System.Windows.Forms.Label();
			this.NewButton = new System.Windows.Forms.Button();
			this.EditButton = new System.Windows.Forms.Button();
			this.RemoveButton = new System.Windows.Forms.Button();
			this.PropertiesListView = new System.Windows.Forms.ListView();
			this.NameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.DataTypeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// TitleLabel
			// 
			resources.ApplyResources(this.TitleLabel, "TitleLabel");
			this.TitleLabel.Name = "TitleLabel";
			// 
			// NewButton
			// 
			resources.ApplyResources(this.NewButton, "NewButton");
			this.NewButton.Name = "NewButton";
			this.NewButton.UseVisualStyleBackColor = true;
			this.NewButton.Click += new System.EventHandler(this.NewButton_Click);
			// 
			// EditButton
			// 
			resources.ApplyResources(this.EditButton, "EditButton");
			this.EditButton.Name = "EditButton";
			this.EditButton.UseVisualStyleBackColor = true;
			this.EditButton.Click += new System.EventHandler(this.EditButton_Click);
			// 
			// RemoveButton
			// 
			resources.ApplyResources(this.RemoveButton, "RemoveButton");
			this.RemoveButton.Name = "RemoveButton";
			this.RemoveButton.UseVisualStyleBackColor = true;
			this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
			// 
			// PropertiesListView
			// 
			resources.ApplyResources(this.PropertiesListView, "PropertiesListView");
			this.PropertiesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameColumnHeader,
            this.DataTypeColumnHeader});
			this.PropertiesListView.FullRowSelect = true;
			this.PropertiesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.PropertiesListView.MultiSelect = false;
			this.PropertiesListView.Name = "PropertiesListView";
			this.PropertiesListView.UseCompatibleStateImageBehavior = false;
			this.PropertiesListView.View = System.Windows.Forms.View.Details;
			this.PropertiesListView.SelectedIndexChanged += new System.EventHandler(this.PropertiesListView_SelectedIndexChanged);
			// 
			// NameColumnHeader
			// 
			resources.ApplyResources(this.NameColumnHeader, "NameColumnHeader");
			// 
			// DataTypeColumnHeader
			// 
			resources.ApplyResources(this.DataTypeColumnHeader, "DataTypeColumnHeader");
			// 
			// AddSimplePropertyListControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.PropertiesListView);
			this.Controls.Add(this.RemoveButton);
			this.Controls.Add(this.EditButton);
			this.Controls.Add(this.NewButton);
			this.Controls.Add(this.TitleLabel);
			this.MinimumSize = new System.Drawing.Size(344, 140);
			this.Name = "AddSimplePropertyListControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.Button NewButton;
		private System.Windows.Forms.Button EditButton;
		private System.Windows.Forms.Button RemoveButton;
		private System.Windows.Forms.ListView PropertiesListView;
		private System.Windows.Forms.ColumnHeader NameColumnHeader;
		private System.Windows.Forms.ColumnHeader DataTypeColumnHeader;
	}
}
