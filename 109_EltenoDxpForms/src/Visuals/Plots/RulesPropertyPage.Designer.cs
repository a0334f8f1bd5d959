namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class RulesPropertyPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button moveUpButton;
        private System.Windows.Forms.Button moveDownButton;
        private System.Windows.Forms.Button removeRuleButton;
        private System.Windows.Forms.Button editRuleButton;
        private System.Windows.Forms.Button addRuleButton;
        private System.Windows.Forms.Panel scrollPanel;
        private FilterRulesControl filterRulesControl;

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RulesPropertyPage));
            this.label1 = new System.Windows.Forms.Label();
            this.moveUpButton = new System.Windows.Forms.Button();
            this.moveDownButton = new System.Windows.Forms.Button();
            this.removeRuleButton = new System.Windows.Forms.Button();
            this.editRuleButton = new System.Windows.Forms.Button();
            this.addRuleButton = new System.Windows.Forms.Button();
            this.scrollPanel = new System.Windows.Forms.Panel();
            this.filterRulesControl = new FilterRulesControl();
            this.scrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // moveUpButton
            // 
            resources.ApplyResources(this.moveUpButton, "moveUpButton");
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.UseVisualStyleBackColor = true;
            this.moveUpButton.Click += new System.EventHandler(this.MoveUpButton_Click);
            // 
            // moveDownButton
            // 
            resources.ApplyResources(this.moveDownButton, "moveDownButton");
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.UseVisualStyleBackColor = true;
            this.moveDownButton.Click += new System.EventHandler(this.MoveDownButton_Click);
            // 
            // removeRuleButton
            // 
            resources.ApplyResources(this.removeRuleButton, "removeRuleButton");
            this.removeRuleButton.Name = "removeRuleButton";
            this.removeRuleButton.UseVisualStyleBackColor = true;
            this.removeRuleButton.Click += new System.EventHandler(this.RemoveRuleButton_Click);
            // 
            // editRuleButton
            // 
            resources.ApplyResources(this.editRuleButton, "editRuleButton");
            this.editRuleButton.Name = "editRuleButton";
            this.editRuleButton.UseVisualStyleBackColor = true;
            this.editRuleButton.Click += new System.EventHandler(this.EditRuleButton_Click);
            // 
            // addRuleButton
            // 
            resources.ApplyResources(this.addRuleButton, "addRuleButton");
            this.addRuleButton.Name = "addRuleButton";
            this.addRuleButton.UseVisualStyleBackColor = true;
            this.addRuleButton.Click += new System.EventHandler(this.AddRuleButton_Click);
            // 
            // scrollPanel
            // 
            resources.ApplyResources(this.scrollPanel, "scrollPanel");
            this.scrollPanel.BackColor = System.Drawing.SystemColors.Window;
            this.scrollPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scrollPanel.Controls.Add(this.filterRulesControl);
            this.scrollPanel.Name = "scrollPanel";
            // 
            // filterRulesControl
            // 
            this.filterRulesControl.AllowDrop = true;
            this.filterRulesControl.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.filterRulesControl, "filterRulesControl");
            this.filterRulesControl.Name = "filterRulesControl";
            // 
            // RulesPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.scrollPanel);
            this.Controls.Add(this.moveUpButton);
            this.Controls.Add(this.moveDownButton);
            this.Controls.Add(this.removeRuleButton);
            this.Controls.Add(this.editRuleButton);
            this.Controls.Add(this.addRuleButton);
            this.Controls.Add(this.label1);
            this.Name = "RulesPropertyPage";
            this.scrollPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
