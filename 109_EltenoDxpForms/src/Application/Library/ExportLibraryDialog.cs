using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.Library
{
	using System.IO;
	using Elteno.Dxp.Forms.Framework.Utilities;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Services;

    /// <summary>
	/// Lets the user pick a library file name.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ExportLibraryDialog : Form
	{
        /// <summary>
        /// serverPath keeps the folder segments joined by the separator. serverPathParts has the
        /// same segments with no separator and is used only for the invalid-character check. Both
        /// are recomputed on every text change and on OK.
        /// </summary>
        private readonly InternalLibraryManager libraryManager;
        private string serverPath;
        private string serverPathParts;
        private string fileNameWithoutPath;

        /// <summary>
        /// Different export types allowed by the server.
        /// </summary>
        public enum LibraryExportType
		{
			/// <summary>
			/// Export all exportable objects in the library.
			/// </summary>
			All,
			/// <summary>
			/// Export the information model from the library.
			/// </summary>
			InformationModel,
			/// <summary>
			/// Export all the analysis files from the library.
			/// </summary>
			AnalysisFiles,
			/// <summary>
			/// Export all the data files from the library.
			/// </summary>
			DataFiles,
			/// <summary>
			/// Export all the data functions from the library.
			/// </summary>
			DataFunctions,
			/// <summary>
			/// Export all the data connections from the library.
			/// </summary>
			DataAccess,
			/// <summary>
			/// Export all the color schemes from the library.
			/// </summary>
			ColorSchemes,
			/// <summary>
			/// Export all the mods from the library.
			/// </summary>
			Mods,
            /// <summary>
            /// Export all automation jobs from the library.
            /// </summary>
            AutomationJob,
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ExportLibraryDialog"/> class.
		/// </summary>
		public ExportLibraryDialog()
		{
			InitializeComponent();
            // OK stays disabled until fileNameTextBox_TextChanged accepts a name.
            this.okButton.Enabled = false;
            this.permissionsCheckBox.Checked = true;
            // Index 0 maps to LibraryExportType.All.
            this.itemTypeComboBox.SelectedIndex = 0;
		}
        
		/// <summary>
	    /// Initializes a new instance of the <see cref="ExportLibraryDialog"/> class.
	    /// </summary>
	    public ExportLibraryDialog(InternalLibraryManager libraryManager) : this()
	    {
	        this.libraryManager = libraryManager;
	    }

        /// <summary>
        /// Gets the library export type.
        /// </summary>
        /// <value>The export type.</value>
        public LibraryExportType ItemExportTypes
		{
			get
			{
				// The indexes follow the combo box item order, not the enum's declared order. For
				// example, index 1 is AnalysisFiles and index 2 is InformationModel. Reordering
				// the items requires changing this switch too. An unknown index falls back to All.
				switch (this.itemTypeComboBox.SelectedIndex)
				{
					case 0:
						return LibraryExportType.All;

					case 1:
						return LibraryExportType.AnalysisFiles;

					case 2:
						return LibraryExportType.InformationModel;

					case 3:
						return LibraryExportType.DataAccess;

					case 4:
						return LibraryExportType.DataFunctions;

					case 5:
						return LibraryExportType.DataFiles;

					case 6:
						return LibraryExportType.ColorSchemes;

					case 7:
						return LibraryExportType.Mods;

                    case 8:
                        return LibraryExportType.AutomationJob;

					default:
						return LibraryExportType.All;
				}
			}
		}

		/// <summary>
		/// Gets the library file name.
		/// </summary>
		/// <value>The library file name.</value>
		public string FileName
		{
			get
			{
				return this.fileNameTextBox.Text;
			}
		}

        /// <summary>
        /// Determines if we should include permissions in the export.
        /// </summary>
        /// <value>The library permissions option.</value>
        public bool IncludePermissions
        {
            get
            {
                return this.permissionsCheckBox.Checked;
            }
        }
		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		private void fileNameTextBox_TextChanged(object sender, EventArgs e)
		{
			string fileName = this.fileNameTextBox.Text.Trim();
		    this.SeparatePathAndFileName(fileName);

            // Accepts trimmed text whose last segment is 1 to 89 characters, has no invalid
            // file-name characters, and whose folder segments have no invalid path characters. A
            // trailing separator leaves an empty file name, which disables OK.
            this.okButton.Enabled = !string.IsNullOrEmpty(fileName) && fileNameWithoutPath.Length < 90 && fileNameWithoutPath.Length > 0 // Allow fewer than 90 chars
                && fileNameWithoutPath.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 // Must have valid filename
                && serverPathParts.IndexOfAny(Path.GetInvalidPathChars()) < 0; // Check illegal folders on server
		}

        private void SeparatePathAndFileName(string filePath)
        {
            serverPath = serverPathParts = string.Empty;
            fileNameWithoutPath = filePath;

            // Only one separator kind is used, and '/' wins. In "a/b\c" the file name is "b\c",
            // and the invalid file-name check then rejects it.
            if (filePath.Contains("/"))
            {
                this.SeparatePathAndFileName(filePath, '/');
            }
            else if (filePath.Contains("\\"))
            {
                this.SeparatePathAndFileName(filePath, '\\');
            }
        }

        private void SeparatePathAndFileName(string filePath, char separator)
        {
            // Example: "exports/daily/lib" gives serverPath "exports/daily", serverPathParts
            // "exportsdaily" and file name "lib". "/lib" gives an empty serverPath.
            string[] tokens = filePath.Split(separator);
            System.Text.StringBuilder stringPath = new System.Text.StringBuilder();
            System.Text.StringBuilder stringPathParts = new System.Text.StringBuilder();
            bool firstSep = true;
            for (int ii = 0; ii < tokens.Length - 1; ii++)
            {
                if (firstSep)
                {
                    firstSep = false;
                }
                else
                {
                    stringPath.Append(separator);
                }
                stringPath.Append(tokens[ii]);
                stringPathParts.Append(tokens[ii]);
            }

            this.serverPath = stringPath.ToString();
            this.serverPathParts = stringPathParts.ToString();
            this.fileNameWithoutPath = tokens[tokens.Length - 1];
        }

        /// <summary>
        /// The button's DialogResult is OK, so the form closes unless this handler sets None.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                string filePath = this.FileName;
                this.SeparatePathAndFileName(filePath);

                // An existing export is detected by its first part file. The server listing is
                // compared with this name ignoring case.
                string fileName = this.fileNameWithoutPath + ".part0.zip";
                Elteno.Dxp.Services.ZalviniaSoapServices.ListDirectoryResponse existingFiles = this.libraryManager.ListServerDirectory(this.serverPath);

                bool fileExists = false;
                if (existingFiles != null && existingFiles.files != null)
                {
                    foreach (string file in existingFiles.files)
                    {
                        if (fileName.Equals(file, StringComparison.CurrentCultureIgnoreCase))
                        {
                            fileExists = true;
                            break;
                        }
                    }
                }

                if (fileExists)
                {
                    if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this,
                        Properties.Resources.ExportLibraryFileAlreadyExists) != DialogResult.Yes)
                    {
                        this.DialogResult = DialogResult.None; // Don't close the dialog
                        return;
                    }
                }
            }
            catch (LibraryException ex)
            {
				LibraryUtilities.ShowLibraryExceptionErrorMessage(ex, Properties.Resources.ExportLibraryPathReadFailed);
                this.DialogResult = DialogResult.None; // Don't close the dialog
                return;
            }

            this.DialogResult = DialogResult.OK;
		}
	}
}
