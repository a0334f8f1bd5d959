using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;

namespace Bootstrapper.View
{
    /// <summary>
    /// Interaction logic for PrerequisiteView.xaml
    /// </summary>
    public partial class PrerequisiteView : BaseView
    {
        /// <summary>
        /// Creates a PrerequisiteView
        /// </summary>
        /// <param name="bootstrapperMainUi">The window object which is embedding the control</param>
        /// <param name="bootstrapperState">Contains the current state of the bootstrapper</param>
        public PrerequisiteView(BootstrapperMainUi bootstrapperMainUi, Controller.BootstrapperState bootstrapperState)
            : base(bootstrapperMainUi)
        {
            this.InitializeComponent();

            this.Install.Content = Bootstrapper.Resources.Resources.Install;
            // Install here starts the prerequisite step through the controller's Install.
            this.Install.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Next);
            this.Cancel.Content = Bootstrapper.Resources.Resources.Cancel;
            this.Cancel.Click += new RoutedEventHandler(bootstrapperMainUi.Button_Click_Cancel);

            this.TextBlockHeader.Text = Bootstrapper.Resources.Resources.PrerequisiteHeader;
            this.TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.PrerequisiteBody, bootstrapperMainUi.BundleName);
            this.TextBlockListHeader.Text = Bootstrapper.Resources.Resources.PrerequisiteListHeader;
            // The state message is shown unchanged as the list of missing prerequisites.
            this.TextBlockListbody.Text = bootstrapperState.Message;
        }
    }
}
