namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal partial class KpiChartContentPropertyPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KpiChartContentPropertyPage));
			this.addButton = new System.Windows.Forms.Button();
			this.kpiListView = new System.Windows.Forms.ListView();
			this.titleColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.propertiesButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.duplicateButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonClick);
			// 
			// kpiListView
			// 
			resources.ApplyResources(this.kpiListView, "kpiListView");
			this.kpiListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.titleColumnHeader});
			this.kpiListView.FullRowSelect = true;
			this.kpiListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.kpiListView.HideSelection = false;
			this.kpiListView.MultiSelect = false;
			this.kpiListView.Name = "kpiListView";
			this.kpiListView.UseCompatibleStateImageBehavior = false;
			this.kpiListView.View = System.Windows.Forms.View.Details;
			this.kpiListView.SelectedIndexChanged += new System.EventHandler(this.VisualizationsListBoxSelectedIndexChanged);
			this.kpiListView.DoubleClick += new System.EventHandler(this.SettingsButtonClick);
			// 
			// titleColumnHeader
			// 
			resources.ApplyResources(this.titleColumnHeader, "titleColumnHeader");
			// 
			// propertiesButton
			// 
			resources.ApplyResources(this.propertiesButton, "propertiesButton");
			this.propertiesButton.Name = "propertiesButton";
			this.propertiesButton.UseVisualStyleBackColor = true;
			this.propertiesButton.Click += new System.EventHandler(this.SettingsButtonClick);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.MoveUpButtonClick);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.MoveDownButtonClick);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// duplicateButton
			// 
			resources.ApplyResources(this.duplicateButton, "duplicateButton");
			this.duplicateButton.Name = "duplicateButton";
			this.duplicateButton.UseVisualStyleBackColor = true;
			this.duplicateButton.Click += new System.EventHandler(this.DuplicateButtonClick);
			// 
			// KpiChartContentPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.duplicateButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.kpiListView);
			this.Controls.Add(this.propertiesButton);
			this.Controls.Add(this.moveUpButton);
			this.Controls.Add(this.moveDownButton);
			this.Controls.Add(this.removeButton);
			this.Name = "KpiChartContentPropertyPage";
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.ListView kpiListView;
		private System.Windows.Forms.ColumnHeader titleColumnHeader;
		private System.Windows.Forms.Button propertiesButton;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button duplicateButton;
	}
}
