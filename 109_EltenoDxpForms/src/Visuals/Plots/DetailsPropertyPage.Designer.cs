namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal partial class DetailsPropertyPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailsPropertyPage));
			this.itemsLabel = new System.Windows.Forms.Label();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.deleteButton = new System.Windows.Forms.Button();
			this.checkedListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.radioShowColumnNames = new System.Windows.Forms.RadioButton();
			this.radioShowPropertyNames = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// itemsLabel
			// 
			resources.ApplyResources(this.itemsLabel, "itemsLabel");
			this.itemsLabel.Name = "itemsLabel";
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// deleteButton
			// 
			resources.ApplyResources(this.deleteButton, "deleteButton");
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// checkedListView
			// 
			resources.ApplyResources(this.checkedListView, "checkedListView");
			this.checkedListView.CheckBoxes = true;
			this.checkedListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1});
			this.checkedListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.checkedListView.HideSelection = false;
			this.checkedListView.MultiSelect = false;
			this.checkedListView.Name = "checkedListView";
			this.checkedListView.ShowGroups = false;
			this.checkedListView.ShowItemToolTips = true;
			this.checkedListView.UseCompatibleStateImageBehavior = false;
			this.checkedListView.View = System.Windows.Forms.View.Details;
			this.checkedListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListView_ItemCheck);
			this.checkedListView.SelectedIndexChanged += new System.EventHandler(this.checkedListView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// radioShowColumnNames
			// 
			resources.ApplyResources(this.radioShowColumnNames, "radioShowColumnNames");
			this.radioShowColumnNames.Checked = true;
			this.radioShowColumnNames.Name = "radioShowColumnNames";
			this.radioShowColumnNames.TabStop = true;
			this.radioShowColumnNames.UseVisualStyleBackColor = true;
			this.radioShowColumnNames.CheckedChanged += new System.EventHandler(this.radioShowColumnNames_CheckedChanged);
			// 
			// radioShowPropertyNames
			// 
			resources.ApplyResources(this.radioShowPropertyNames, "radioShowPropertyNames");
			this.radioShowPropertyNames.Name = "radioShowPropertyNames";
			this.radioShowPropertyNames.UseVisualStyleBackColor = true;
			this.radioShowPropertyNames.CheckedChanged += new System.EventHandler(this.radioShowPropertyNames_CheckedChanged);
			// 
			// DetailsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.radioShowColumnNames);
			this.Controls.Add(this.checkedListView);
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.radioShowPropertyNames);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.moveDownButton);
			this.Controls.Add(this.moveUpButton);
			this.Controls.Add(this.itemsLabel);
			this.MinimumSize = new System.Drawing.Size(218, 269);
			this.Name = "DetailsPropertyPage";
			this.Load += new System.EventHandler(this.DetailsPropertyPage_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label itemsLabel;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.ListView checkedListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioShowColumnNames;
		private System.Windows.Forms.RadioButton radioShowPropertyNames;
	}
}
