/*
 * Builds the screen shown while preparing: status, header and body text come from resource
 * strings, with the bundle name inserted into the body, the progress bar animates without a
 * percentage, and Cancel is handled by the main UI's close handler.
 */
using System.Windows;
using System.Windows.Controls;
using Bootstrapper.Resources;

namespace Bootstrapper.View
{
    /// <summary>
    /// The view displayed while preparing the installation
    /// </summary>
    public partial class PreparingView : BaseView
    {

        public PreparingView(BootstrapperMainUi bootstrapperMainUi) : base(bootstrapperMainUi)
        {
            // Must run first, because it creates the named controls that the following lines set;
            // before this call they are null.
            InitializeComponent();
            StatusText.Text = Bootstrapper.Resources.Resources.PreparingViewStatus;
            TextBlockHeader.Text = Bootstrapper.Resources.Resources.PreparingHeaderInstall;
            TextBlockBody.Text = string.Format(Bootstrapper.Resources.Resources.PreparingBodyInstall, bootstrapperMainUi.BundleName);
            ProgressBar.IsIndeterminate = true;
            Cancel.Content = Bootstrapper.Resources.Resources.Cancel;
            Cancel.Click += bootstrapperMainUi.Button_Click_Close;
        }
    }
}
