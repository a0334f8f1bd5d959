/*
 * Final page after an action. The header and body come from the exit code and the Action. Finish
 * closes the bundle through the window, passing whether the show-logs checkbox is checked, and
 * Back and Cancel are shown disabled.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;

namespace Bootstrapper.View
{
    /// <summary>
    /// Interaction logic for SummaryView.xaml
    /// </summary>
    public partial class SummaryView : BaseView
    {
        /// <summary>
        /// Mirrors the checkbox through its Checked and Unchecked handlers; the Finish lambda reads
        /// this field when clicked.
        /// </summary>
        bool isShowLogsCheckboxChecked;

        /// <summary>
        /// Creates a SummaryView
        /// </summary>
        /// <param name="bootstrapperMainUi">The window object which is embedding the control</param>
        /// <param name="bootstrapperState">The current state of the Bootstrapper</param>
        public SummaryView(BootstrapperMainUi bootstrapperMainUi, Controller.BootstrapperState bootstrapperState)
            : base(bootstrapperMainUi)
        {
            this.InitializeComponent();

            this.isShowLogsCheckboxChecked = false;

            // Any nonzero code is a failure, for example 1 with Install. The failure text is the
            // action's fail header plus the state's Message followed by a period.
            if (bootstrapperState.LatestExitCode != 0)
            {
                if (bootstrapperState.Action == LaunchAction.Install)
                {
                    this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.SummaryViewInstallFailHeader, bootstrapperMainUi.BundleName);
                    this.TextBlockBody.Text = bootstrapperState.Message + ".";
                }
                else if (bootstrapperState.Action == LaunchAction.Uninstall)
                {
                    this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.SummaryViewUninstallFailHeader, bootstrapperMainUi.BundleName);
                    this.TextBlockBody.Text = bootstrapperState.Message + ".";
                }
                else if (bootstrapperState.Action == LaunchAction.Repair)
                {
                    this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.SummaryViewRepairFailHeader, bootstrapperMainUi.BundleName);
                    this.TextBlockBody.Text = bootstrapperState.Message + ".";
                }
            }
            else
            {
                // A successful Install has no branch, so its header and body stay as the XAML
                // defines them.
                if (bootstrapperState.Action == LaunchAction.Uninstall)
                {
                    this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.SummaryViewUninstallSuccessHeader, bootstrapperMainUi.BundleName);
                    this.TextBlockBody.Text = Bootstrapper.Resources.Resources.SummaryViewUninstallSuccessBody;
                }
                else if (bootstrapperState.Action == LaunchAction.Repair)
                {
                    this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.SummaryViewRepairSuccessHeader, bootstrapperMainUi.BundleName);
                    this.TextBlockBody.Text = Bootstrapper.Resources.Resources.SummaryViewRepairSuccessBody;
                }
            }

            // Set before the Checked and Unchecked handlers are attached, so this assignment
            // cannot change the field.
            this.ShowLogsCheckbox.IsChecked = false;
            this.ShowLogsCheckbox.Content = Bootstrapper.Resources.Resources.SummaryViewShowLogsCheckbox;
            this.ShowLogsCheckbox.Checked += (object sender, RoutedEventArgs e) => this.isShowLogsCheckboxChecked = true;
            this.ShowLogsCheckbox.Unchecked += (object sender, RoutedEventArgs e) => this.isShowLogsCheckboxChecked = false;

            this.Finish.Content = Bootstrapper.Resources.Resources.Finish;
            // Calls controller.Close with the checkbox value; Back and Cancel below get labels but
            // are disabled and have no Click handler.
            this.Finish.Click += (object sender, RoutedEventArgs e) => bootstrapperMainUi.Button_Click_Close(this.isShowLogsCheckboxChecked);

            this.Back.Content = Bootstrapper.Resources.Resources.Back;
            this.Back.IsEnabled = false;
            this.Cancel.Content = Bootstrapper.Resources.Resources.Cancel;
            this.Cancel.IsEnabled = false;
        }
    }
}
