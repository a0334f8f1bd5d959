namespace Elteno.Dxp.Automation.Tasks.Views
{
	using System;
	using System.Windows.Forms;
	using Elteno.Dxp.Automation.Framework;
	using Elteno.Dxp.Automation.Tasks.Properties;
	using Elteno.Dxp.Automation.Tasks.Tasks;
	using Elteno.Dxp.Automation.Tasks.Views.Properties;
	using Elteno.Dxp.Automation.Tasks.Views.SubControls;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// View for exporting items to the library.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ExportLibraryControl : BaseTasksControl
	{
		private readonly ExportLibraryTask model;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ExportLibraryControl"/> class.
		/// </summary>
		public ExportLibraryControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportLibraryControl"/> class.
		/// </summary>
		/// <param name="model">The task that will be controlled.</param>
		public ExportLibraryControl(ExportLibraryTask model)
			: this()
		{
			this.model = model;
		}

		/// <summary>
		/// Update controls based on model.
		/// </summary>
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();

			fileNameTextBox.Text = this.model.FileName;
			libraryFolderTextBox.Text = this.model.LibraryFolder;
			permissionsCheckBox.Checked = this.model.IncludePermissions;
			SetItemTypesToExport();
			bool isOffline = CommonView.IsOnline(this.EditingContext.Application);
			libraryFolderBrowseButton.Enabled = isOffline;
			IndicateFileNameState();
		}

		/// <summary>
		/// Get selected item types to be exported.
		/// </summary>
		/// <returns>String with the item type. Valid content is
		/// all, analysisfiles, im, datafunctions, colorschemes.</returns>
		private string GetItemTypesToExport()
		{
			// The indices must follow the order of the item list in the designer resources.
			// SetItemTypesToExport maps the same strings back to the same indices, so both must
			// change together.
			if (itemTypeComboBox.SelectedIndex == 0)
			{
				return "all";
			}

			if (itemTypeComboBox.SelectedIndex == 1)
			{
				return "analysisfiles";
			}

			if (itemTypeComboBox.SelectedIndex == 2)
			{
				return "im"; // Information links.
			}

			if (itemTypeComboBox.SelectedIndex == 3)
			{
				return "datafunctions"; // Data functions. 
			}

			// This covers index 4 and any other index, including -1 when nothing is selected.
			return "colorschemes"; // Color schemes.
		}

		/// <summary>
		/// Set selected item types to be exported in UI.
		/// </summary>
		private void SetItemTypesToExport()
		{
			string type = this.model.TypeOfItems;

			switch (type)
			{
				case "all":
					itemTypeComboBox.SelectedIndex = 0;
					return;
				case "analysisfiles":
					itemTypeComboBox.SelectedIndex = 1;
					return;
				case "im":
					itemTypeComboBox.SelectedIndex = 2;
					return;
				case "datafunctions":
					itemTypeComboBox.SelectedIndex = 3;
					return;
				case "colorschemes":
					itemTypeComboBox.SelectedIndex = 4;
					return;
				// A null or unknown stored value selects "all" and writes "all" straight to the
				// model without SaveChangesAndNotify. Setting the index may also raise the
				// selection handler.
				default:
					itemTypeComboBox.SelectedIndex = 0;
					model.TypeOfItems = "all";
					break;
			}
		}

		/// <summary>
		/// Check file name and set indicator icon if it is correct.
		/// </summary>
		private void IndicateFileNameState()
		{
			// Only an empty name counts as missing; whitespace is accepted. Reading the current
			// error first avoids setting the same message again.
			if (string.IsNullOrEmpty(fileNameTextBox.Text))
			{
				if (string.IsNullOrEmpty(errorProvider.GetError(fileNameLabel)))
				{
					errorProvider.SetError(fileNameLabel, Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.MissingExportFileName);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(errorProvider.GetError(fileNameLabel)))
				{
					errorProvider.SetError(fileNameLabel, string.Empty);
				}
			}
		}

		/// <summary>
		/// Event Handler for the name to use when exporting.
		/// <param name="sender">sender object.</param>
		/// <param name="e">the event's arguments.</param>
		/// </summary>
		private void FileNameTextBoxTextChanged(object sender, EventArgs e)
		{
			// The model is saved before the indicator is refreshed, so an empty name is still
			// stored and only flagged.
			this.SaveChangesAndNotify(this.model, m => m.FileName = this.fileNameTextBox.Text);
			this.IndicateFileNameState();
		}

		/// <summary>
		/// Event Handler for the change on the library path.
		/// <param name="sender">sender object.</param>
		/// <param name="e">the event's arguments.</param>
		/// </summary>
		private void LibraryPathTextBoxTextChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.LibraryFolder = this.libraryFolderTextBox.Text);
		}

		/// <summary>
		/// Event Handler called when the <see cref="libraryFolderBrowseButton"/> button is clicked.
		/// This method opens up a dialog to pick the library folder.
		/// <param name="sender">sender object.</param>
		/// <param name="e">the event's arguments.</param>
		/// </summary>
		private void LibraryFolderBrowseButtonClick(object sender, EventArgs e)
		{
			// The folder text is passed as typed, so the browse dialog can start at the current
			// folder.
			string path = libraryFolderTextBox.Text;

			// find the current value
			LibraryItem currentItem = Common.GetLibraryItemFromPath(
				EditingContext.Application, path, LibraryItemType.Folder);

			// let the user select a folder
			LibraryItem selectedFolder = CommonView.BrowseForLibraryItem(
				this, LibraryItemType.Folder, currentItem, EditingContext.Application);

			// if the user is happy, apply the new value
			if (selectedFolder != null)
			{
				// Trims the chosen folder path; setting the text saves it through
				// LibraryPathTextBoxTextChanged.
				libraryFolderTextBox.Text = selectedFolder.Path.Trim();
			}
		}

		/// <summary>
		/// Event Handler for the change of the include permissions setting.
		/// <param name="sender">sender object.</param>
		/// <param name="e">the event's arguments.</param>
		/// </summary>
		private void PermissionsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.IncludePermissions = this.permissionsCheckBox.Checked);
		}

		/// <summary>
		/// Event Handler for the change of the selected item type.
		/// <param name="sender">sender object.</param>
		/// <param name="e">the event's arguments.</param>
		/// </summary>
		private void ItemTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(
				this.model, m =>
				{
					// Guards against a null model, which the parameterless constructor leaves in
					// place.
					if (m != null)
					{
						m.TypeOfItems = GetItemTypesToExport();
					}
				});
		}
	}
}
