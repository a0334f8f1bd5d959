/*
 * Confirmation page for uninstall or repair. The header, the body and the action button's label
 * follow the state's Action. The buttons forward to the window's handlers: Cancel calls
 * controller.Close(false), Back calls BackToInitState, and the action button calls Confirm.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;

namespace Bootstrapper.View
{
    /// <summary>
    /// Interaction logic for ConfirmationView.xaml
    /// </summary>
    public partial class ConfirmationView : BaseView
    {
        /// <summary>
        /// Creates a ConfirmationView
        /// </summary>
        /// <param name="bootstrapperMainUi">The window object which is embedding the control</param>
        /// <param name="bootstrapperState">Contains the current state of the bootstrapper</param>
        public ConfirmationView(BootstrapperMainUi bootstrapperMainUi, Controller.BootstrapperState bootstrapperState)
            : base(bootstrapperMainUi)
        {
            this.InitializeComponent();

            // For any Action other than Uninstall or Repair, the header, body and action label
            // keep whatever the XAML sets.
            if (bootstrapperState.Action == LaunchAction.Uninstall)
            {
                this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.ConfirmationUninstallHeader, bootstrapperMainUi.BundleName);
                this.TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.ConfirmationUninstallBody, bootstrapperMainUi.BundleName);
                this.Action.Content = Bootstrapper.Resources.Resources.Uninstall;
            }
            else if (bootstrapperState.Action == LaunchAction.Repair)
            {
                this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.ConfirmationRepairHeader, bootstrapperMainUi.BundleName);
                this.TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.ConfirmationRepairBody, bootstrapperMainUi.BundleName);
                this.Action.Content = Bootstrapper.Resources.Resources.Repair;
            }

            this.Cancel.Content = Bootstrapper.Resources.Resources.Cancel;
            this.Cancel.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Cancel);
            this.Back.Content = Bootstrapper.Resources.Resources.Back;
            this.Back.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Back);

            // Wired to Confirm whichever label the button shows.
            this.Action.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Confirm);
        }
    }
}
