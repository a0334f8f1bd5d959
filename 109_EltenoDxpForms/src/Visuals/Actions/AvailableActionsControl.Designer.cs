namespace Elteno.Dxp.Forms.Visuals.Actions
{
	partial class AvailableActionsControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvailableActionsControl));
			this.deleteButton = new System.Windows.Forms.Button();
			this.newButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.availableActionsListView = new Elteno.Dxp.Forms.Visuals.Actions.AlwaysShowSelectionListView();
			this.availableActionsColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// deleteButton
			// 
			resources.ApplyResources(this.deleteButton, "deleteButton");
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new System.EventHandler(this.DeleteButtonClick);
			// 
			// newButton
			// 
			resources.ApplyResources(this.newButton, "newButton");
			this.newButton.Name = "newButton";
			this.newButton.UseVisualStyleBackColor = true;
			this.newButton.Click += new System.EventHandler(this.NewButtonClick);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.EditButtonClick);
			// 
			// availableActionsListView
			// 
			resources.ApplyResources(this.availableActionsListView, "availableActionsListView");
			this.availableActionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.availableActionsColumnHeader});
			this.availableActionsListView.FullRowSelect = true;
			this.availableActionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.availableActionsListView.HideSelection = false;
			this.availableActionsListView.MultiSelect = false;
			this.availableActionsListView.Name = "availableActionsListView";
			this.availableActionsListView.OwnerDraw = true;
			this.availableActionsListView.UseCompatibleStateImageBehavior = false;
			this.availableActionsListView.View = System.Windows.Forms.View.Details;
			this.availableActionsListView.SelectedIndexChanged += new System.EventHandler(this.AvailableActionsListViewSelectedIndexChanged);
			this.availableActionsListView.SizeChanged += new System.EventHandler(this.AvailableActionsListViewSizeChanged);
			// 
			// availableActionsColumnHeader
			// 
			resources.ApplyResources(this.availableActionsColumnHeader, "availableActionsColumnHeader");
			// 
			// AvailableActionsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.availableActionsListView);
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.newButton);
			this.Controls.Add(this.editButton);
			this.Name = "AvailableActionsControl";
			this.ResumeLayout(false);

		}
		#endregion

		private AlwaysShowSelectionListView availableActionsListView;
		private System.Windows.Forms.ColumnHeader availableActionsColumnHeader;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button newButton;
		private System.Windows.Forms.Button editButton;
	}
}
