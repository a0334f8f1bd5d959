/*
 * Progress page used for the InstallPrerequisite, Uninstall and Repair phases. The header, body
 * and status texts are chosen from the state's phase. Cancel is shown but disabled. The bar tracks
 * controller progress: subscribing to the window's ProgressEvent adds the handler straight to
 * controller.Progress.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;

namespace Bootstrapper.View
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : BaseView
    {
        /// <summary>
        /// Creates a ProgressView
        /// </summary>
        /// <param name="bootstrapperMainUi">The window object which is embedding the control</param>
        /// <param name="bootstrapperState">Contains the current state of the bootstrapper</param>
        public ProgressView(BootstrapperMainUi bootstrapperMainUi, Controller.BootstrapperState bootstrapperState)
            : base(bootstrapperMainUi)
        {
            this.InitializeComponent();

            // A phase other than these three leaves the XAML texts in place.
            if(bootstrapperState.CurrentBootstrapperPhase == Controller.BootstrapperPhase.InstallPrerequisite)
            {
                this.TextBlockHeader.Text = Bootstrapper.Resources.Resources.PrerequisiteInstallHeader;
                this.TextBlockBody.Text = Bootstrapper.Resources.Resources.PrerequisiteInstallBody;
                // The status joins the resource text and the state's Message with one space, for
                // example "<status> <package>".
                this.TextBlockstatus.Text = Bootstrapper.Resources.Resources.PrerequisiteInstallStatus + " " + bootstrapperState.Message;
            }
            else if(bootstrapperState.CurrentBootstrapperPhase == Controller.BootstrapperPhase.Uninstall)
            {
                this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.ProgressUninstallHeader, bootstrapperMainUi.BundleName);
                this.TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.ProgressUninstallBody, bootstrapperMainUi.BundleName);
                this.TextBlockstatus.Text = Bootstrapper.Resources.Resources.ProgressUninstallStatus;
            }
            else if (bootstrapperState.CurrentBootstrapperPhase == Controller.BootstrapperPhase.Repair)
            {
                this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.ProgressRepairHeader, bootstrapperMainUi.BundleName);
                this.TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.ProgressRepairBody, bootstrapperMainUi.BundleName);
                this.TextBlockstatus.Text = Bootstrapper.Resources.Resources.ProgressRepairStatus;
            }

            this.Cancel.Content = Bootstrapper.Resources.Resources.Cancel;
            this.Cancel.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Cancel);
            // Wired to the cancel handler but disabled, so it cannot be clicked.
            this.Cancel.IsEnabled = false;

            // The lambda is added to controller.Progress and is never removed here. Each event
            // sets the bar to args.Progress.
            bootstrapperMainUi.ProgressEvent += (sender, args) => this.ProgressBar.Value = args.Progress;
        }
    }
}
