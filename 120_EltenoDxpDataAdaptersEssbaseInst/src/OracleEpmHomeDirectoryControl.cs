using System;
using System.Windows.Forms;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
    /// <summary>
    /// A <see cref="UserControl"/> for editing the location of the Oracle Essbase Client on disk.
    /// </summary>
    internal partial class OracleEpmHomeDirectoryControl : UserControl
    {
        public OracleEpmHomeDirectoryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised every time a the <see cref="Directory"/> property changes.
        /// </summary>
        /// <remarks>
        /// If the location isn't a valid Oracle Essbase Client installation directory, <c>null</c> will be returned.
        /// </remarks>
        public event EventHandler<DirectoryInfo> ChangedHomeDirectory;

        /// <summary>
        /// The Oracle Essbase Client location.
        /// </summary>
        internal DirectoryInfo Directory
        {
            get
            {
                // Blank or whitespace text gives null rather than a DirectoryInfo.
                if (!string.IsNullOrWhiteSpace(directoryTextBox.Text))
                {
                    return new DirectoryInfo(directoryTextBox.Text);
                }

                return null;
            }
            set
            {
                // Writing the text raises TextChanged, so ChangedHomeDirectory also fires when
                // this property is set in code.
                directoryTextBox.Text = value == null ? string.Empty : value.FullName;
            }
        }

        private void HandleDirectoryTextBoxTextChanged(object sender, EventArgs e)
        {
            DirectoryInfo directory = Directory;
            // Subscribers receive null for any path that is not a complete client installation, so
            // a non-null argument has already been validated.
            if (!OracleEssbaseClient.IsOracleEssbaseClientDirectory(directory))
            {
                directory = null;
            }
            if (ChangedHomeDirectory != null)
            {
                ChangedHomeDirectory.Invoke(this, directory);
            }
        }

        private void HandleBrowseButtonClick(object sender, EventArgs e)
        {
            // Opens the browser at the typed path so the user can start from it.
            directoryFolderBrowserDialog.SelectedPath = directoryTextBox.Text;
            if (directoryFolderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                directoryTextBox.Text = directoryFolderBrowserDialog.SelectedPath;
            }
        }
    }
}
