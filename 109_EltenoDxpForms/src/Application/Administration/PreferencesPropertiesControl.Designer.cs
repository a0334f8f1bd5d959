namespace Elteno.Dxp.Forms.Application.Administration
{
    partial class PreferencesPropertiesControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferencesPropertiesControl));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.preferencesTabPage = new System.Windows.Forms.TabPage();
            this.advancedButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.preferencesControl = new Elteno.Dxp.Forms.Application.Administration.PreferencesControl();
            this.tabControl.SuspendLayout();
            this.preferencesTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.preferencesTabPage);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // preferencesTabPage
            // 
            this.preferencesTabPage.Controls.Add(this.advancedButton);
            this.preferencesTabPage.Controls.Add(this.editButton);
            this.preferencesTabPage.Controls.Add(this.preferencesControl);
            resources.ApplyResources(this.preferencesTabPage, "preferencesTabPage");
            this.preferencesTabPage.Name = "preferencesTabPage";
            this.preferencesTabPage.UseVisualStyleBackColor = true;
            // 
            // advancedButton
            // 
            resources.ApplyResources(this.advancedButton, "advancedButton");
            this.advancedButton.Name = "advancedButton";
            this.advancedButton.UseVisualStyleBackColor = true;
            this.advancedButton.Click += new System.EventHandler(this.AdvancedButtonClick);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.EditButtonClick);
            // 
            // preferencesControl
            // 
            resources.ApplyResources(this.preferencesControl, "preferencesControl");
            this.preferencesControl.Group = null;
            this.preferencesControl.Name = "preferencesControl";
            this.preferencesControl.PreferenceManager = null;
            this.preferencesControl.ReadOnly = true;
            // 
            // PreferencesPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "PreferencesPropertiesControl";
            this.tabControl.ResumeLayout(false);
            this.preferencesTabPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage preferencesTabPage;
        private PreferencesControl preferencesControl;
        private System.Windows.Forms.Button advancedButton;
        private System.Windows.Forms.Button editButton;
    }
}
