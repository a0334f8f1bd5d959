using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.Library
{
    internal partial class LibraryStoredDataAccess
    {
        private IContainer components;
        private LibraryAdminControl libraryAdminControl;
        private Button closeButton;
        private Button helpButton;
        private DxpHelpProvider helpProvider;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LibraryStoredDataAccess));
            this.closeButton = new Button();
            this.helpButton = new Button();
            this.libraryAdminControl = new LibraryAdminControl();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = DialogResult.OK;
            this.closeButton.Name = "closeButton";
            this.helpProvider.SetShowHelp(this.closeButton, (bool)resources.GetObject("closeButton.ShowHelp"));
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // libraryAdminControl
            // 
            resources.ApplyResources(this.libraryAdminControl, "libraryAdminControl");
            this.libraryAdminControl.Name = "libraryAdminControl";
            this.helpProvider.SetShowHelp(this.libraryAdminControl, (bool)resources.GetObject("libraryAdminControl.ShowHelp"));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // LibraryStoredDataAccess
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.libraryAdminControl);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MinimizeBox = false;
            this.Name = "LibraryAdminDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
        }
    }
}
