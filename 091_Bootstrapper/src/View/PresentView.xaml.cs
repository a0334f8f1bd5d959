/*
 * Page that offers uninstall or repair through two radio buttons. Next reads which one is checked
 * and calls the matching window handler, which calls the controller's Uninstall or Repair. Back is
 * labelled and wired but disabled.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;

namespace Bootstrapper.View
{
    /// <summary>
    /// Interaction logic for PresentView.xaml
    /// </summary>
    public partial class PresentView : BaseView
    {
        /// <summary>
        /// Kept because RadioButtonSelected runs after the constructor and needs the window.
        /// </summary>
        private readonly BootstrapperMainUi bootstrapperMainUi;

        /// <summary>
        /// Creates a PresentView
        /// </summary>
        /// <param name="bootstrapperMainUi">The window object which is embedding the control</param>
        public PresentView(BootstrapperMainUi bootstrapperMainUi)
            : base(bootstrapperMainUi)
        {
            this.InitializeComponent();
            this.bootstrapperMainUi = bootstrapperMainUi;

            this.TextBlockHeader.Text = string.Format(Bootstrapper.Resources.Resources.PresentViewHeader, bootstrapperMainUi.BundleName);
            this.TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.PresentViewBody, bootstrapperMainUi.BundleName);

            this.Cancel.Content = Bootstrapper.Resources.Resources.Cancel;
            this.Cancel.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Cancel);
            this.Back.Content = Bootstrapper.Resources.Resources.Back;
            this.Back.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Back);
            this.Back.IsEnabled = false;
            this.Next.Content = Bootstrapper.Resources.Resources.Next;
            this.Next.Click += new RoutedEventHandler(this.RadioButtonSelected);

            this.Repair.Content = Bootstrapper.Resources.Resources.Repair;
            this.Uninstall.Content = Bootstrapper.Resources.Resources.Uninstall;
            // Preselected, so pressing Next without changing anything runs uninstall.
            this.Uninstall.IsChecked = true;
        }

        private void RadioButtonSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats null as unchecked; if
            // neither button is checked, Next does nothing.
            if (this.Uninstall.IsChecked == true)
            {
                // Null sender and args are enough here because the handler only calls
                // controller.Uninstall.
                this.bootstrapperMainUi.Button_Click_Uninstall(null, null);
            }
            else if (this.Repair.IsChecked == true)
            {
                this.bootstrapperMainUi.Button_Click_Repair(null, null);
            }
        }
    }
}
