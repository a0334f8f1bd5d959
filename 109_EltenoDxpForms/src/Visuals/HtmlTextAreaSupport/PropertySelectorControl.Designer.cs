namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport {
	partial class PropertySelectorControl {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button removePropertyButton;
		private System.Windows.Forms.Button editPropertyButton;
		private System.Windows.Forms.Button addPropertyButton;
		internal Elteno.Dxp.Forms.Data.PropertySelector propertySelector;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel buttonsPanel;
		private System.Windows.Forms.Button scriptButton;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertySelectorControl));
			this.removePropertyButton = new System.Windows.Forms.Button();
			this.editPropertyButton = new System.Windows.Forms.Button();
			this.addPropertyButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.buttonsPanel = new System.Windows.Forms.Panel();
			this.scriptButton = new System.Windows.Forms.Button();
			this.propertySelector = new Elteno.Dxp.Forms.Data.PropertySelector();
			this.tableLayoutPanel1.SuspendLayout();
			this.buttonsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// removePropertyButton
			// 
			resources.ApplyResources(this.removePropertyButton, "removePropertyButton");
			this.removePropertyButton.Name = "removePropertyButton";
			this.removePropertyButton.UseVisualStyleBackColor = true;
			this.removePropertyButton.Click += new System.EventHandler(this.RemovePropertyButtonClick);
			// 
			// editPropertyButton
			// 
			resources.ApplyResources(this.editPropertyButton, "editPropertyButton");
			this.editPropertyButton.Name = "editPropertyButton";
			this.editPropertyButton.UseVisualStyleBackColor = true;
			this.editPropertyButton.Click += new System.EventHandler(this.EditPropertyButtonClick);
			// 
			// addPropertyButton
			// 
			resources.ApplyResources(this.addPropertyButton, "addPropertyButton");
			this.addPropertyButton.Name = "addPropertyButton";
			this.addPropertyButton.UseVisualStyleBackColor = true;
			this.addPropertyButton.Click += new System.EventHandler(this.AddPropertyButtonClick);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.buttonsPanel, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.propertySelector, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// buttonsPanel
			// 
			this.buttonsPanel.Controls.Add(this.scriptButton);
			this.buttonsPanel.Controls.Add(this.addPropertyButton);
			this.buttonsPanel.Controls.Add(this.removePropertyButton);
			this.buttonsPanel.Controls.Add(this.editPropertyButton);
			resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
			this.buttonsPanel.Name = "buttonsPanel";
			// 
			// scriptButton
			// 
			resources.ApplyResources(this.scriptButton, "scriptButton");
			this.scriptButton.Name = "scriptButton";
			this.scriptButton.UseVisualStyleBackColor = true;
			this.scriptButton.Click += new System.EventHandler(this.ScriptButtonClick);
			// 
			// propertySelector
			// 
			resources.ApplyResources(this.propertySelector, "propertySelector");
			this.propertySelector.Name = "propertySelector";
			// 
			// PropertySelectorControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PropertySelectorControl";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.buttonsPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
