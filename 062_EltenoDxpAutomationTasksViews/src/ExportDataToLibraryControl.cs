/*
 * Edits a task that exports a data table to a library location, binding a table picker, a library
 * path box, keywords and a description to the task model. Each refresh refills every control from
 * the model inside an isLoadingItems guard, so the change handlers that fire while filling do not
 * write those values back. User edits return to the model through SaveChangesAndNotify. Picking a
 * table may also copy that table's keywords and description into their boxes, whose own handlers
 * then save them. The browse button opens a library save dialog seeded from the current path, and
 * document changes trigger a fresh refill.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using log4net;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// View for the Export Data to Library Task.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ExportDataToLibraryControl : BaseTasksControl
	{
		/// <summary>
		/// The task being edited, which every handler reads and writes; the parameterless
		/// constructor leaves it null.
		/// </summary>
		private readonly Elteno.Dxp.Automation.Tasks.Tasks.ExportDataToLibrary model;
		/// <summary>
		/// True while FillAndSetValuesFromModel pushes model values into controls; the change
		/// handlers check it so filling neither saves those values back nor runs the table copy
		/// logic.
		/// </summary>
		private bool isLoadingItems;
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExportDataToLibraryControl));

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportDataToLibraryControl"/> class.
		/// </summary>
		/// <param name="model">The task.</param>
		public ExportDataToLibraryControl(Elteno.Dxp.Automation.Tasks.Tasks.ExportDataToLibrary model)
			: this()
		{
			this.model = model;
			descriptionTextBox.MaxLength = 999;
		}

		/// <summary>
		/// Intialize controls. Needed for inherited dialogs.
		/// </summary>
		internal ExportDataToLibraryControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Update controls based on model.
		/// </summary>
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();

			// Browsing needs the library, so the button is enabled only when an editing context
			// and application exist and CommonView reports the application online.
			browsLibraryButton.Enabled = this.EditingContext != null
				&& this.EditingContext.Application != null
				&& CommonView.IsOnline(this.EditingContext.Application);

			FillAndSetValuesFromModel();
		}

		/// <inheritdoc />
		protected override void AddEventsCore()
		{
			base.AddEventsCore();

			// Refills the controls whenever the application's document changes; RemoveEventsCore
			// detaches the same handler.
			EditingContext.Application.DocumentChanged += OnDocumentChanged;
		}

		/// <inheritdoc />
		protected override void RemoveEventsCore()
		{
			// Unsubscription is skipped when there is no editing context.
			if (this.EditingContext != null)
			{
				EditingContext.Application.DocumentChanged -= OnDocumentChanged;
			}
		}

		private void FillAndSetValuesFromModel()
		{
			isLoadingItems = true;

			// Passes the model's saved table id, keywords, description and table name so the combo
			// box can fill its list around the current table.
			dataTableComboBox.FillAndSet(this.EditingContext,
				new DataTableComboBox.ComboBoxItem(
					new DataTableComboBox.DataTableInfo(
						model.DataTableId, model.Keywords, ((Elteno.Dxp.Automation.Extension.Task)model).Description), model.DataTableName));

			libraryPathTextBox.Text = model.LibraryPath;
			// An empty or whitespace path shows the not-selected message on the path label; a null
			// message clears it.
			errorProvider.SetError(this.libraryPathLabel, string.IsNullOrWhiteSpace(model.LibraryPath) ? Elteno.Dxp.Automation.Tasks.Properties.Resources.LibraryPathNotSelected : null);

			keywordsTextBox.Text = model.Keywords;
			descriptionTextBox.Text = model.DescriptionText;

			isLoadingItems = false;
		}

		private void OnDocumentChanged(object sender, Elteno.Dxp.Application.DocumentChangedEventArgs e)
		{
			FillAndSetValuesFromModel();
		}

		private void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			DataTableComboBox.ComboBoxItem table = dataTableComboBox.SelectedItem;
			// The table error is refreshed before the guard, so it updates even while loading or
			// when nothing is selected.
			errorProvider.SetError(dataTableLabel, dataTableComboBox.GetErrorProviderText());
			// Nothing is saved while the base control is updating, while loading from the model,
			// or when the selection carries no table data.
			if (IsUpdating || isLoadingItems || table == null || table.Data == null)
			{
				return;
			}

			// Runs before the save below, so it sees the model's previous table, keywords and
			// description; its two flags say whether the keyword and description boxes should take
			// the selected table's values.
			dataTableComboBox.UseFromTable(new DataTableComboBox.DataTableInfo(model.DataTableId, model.Keywords, ((Elteno.Dxp.Automation.Extension.Task)model).Description), out var setKeywordText, out var setDescriptionText);

			SaveChangesAndNotify(model, m =>
			{
				m.DataTableId = table.Data.Id;
				m.DataTableName = table.Name;
			});

			// Setting the box text fires its TextChanged handler, which saves the copied keywords
			// because isLoadingItems is false at this point.
			if (setKeywordText)
			{
				keywordsTextBox.Text = table.Data.Keywords;
			}

			if (setDescriptionText)
			{
				descriptionTextBox.Text = table.Data.Description;
			}
		}

		private void LibraryPathTextBoxTextChanged(object sender, EventArgs e)
		{
			// Text that is blank gets the not-selected message; text whose name part comes out
			// blank after splitting gets the not-correct message.
			LibraryEntry.SplitPath(libraryPathTextBox.Text, out var folder, out var name);
			string error = null;
			if (string.IsNullOrWhiteSpace(libraryPathTextBox.Text))
			{
				error = Elteno.Dxp.Automation.Tasks.Properties.Resources.LibraryPathNotSelected;
			}
			else if (string.IsNullOrWhiteSpace(name))
			{
				error = Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.LibraryPathNotCorrect;
			}
			errorProvider.SetError(this.libraryPathLabel, error);

			// Validation above runs even while loading, but only user edits reach the model.
			if (this.IsUpdating || this.isLoadingItems)
			{
				return;
			}

			this.SaveChangesAndNotify(this.model, m => m.LibraryPath = this.libraryPathTextBox.Text);
		}

		private void BrowsLibraryButtonClick(object sender, EventArgs e)
		{
			// Offline, an error dialog titled with the grandparent control's text is shown instead
			// of the save dialog.
			if (!CommonView.IsOnline(EditingContext.Application))
			{
				ErrorDialogBase.ShowErrorDialog(Parent, Parent.Parent.Text, Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.OfflineInfoText, string.Empty);
				return;
			}

			// By default the dialog title is the table name with no start folder; a stored library
			// path replaces both with the parts of the path box.
			string name = model.DataTableName;
			string folder = string.Empty;
			if (!string.IsNullOrWhiteSpace(model.LibraryPath))
			{
				LibraryEntry.SplitPath(libraryPathTextBox.Text, out folder, out name);
			}

			var libraryManager = EditingContext.Application.GetService<InternalLibraryManager>();
			LibraryEntry entry = null;
			// A failed folder lookup is only logged, leaving entry null for the dialog.
			if (!string.IsNullOrWhiteSpace(folder))
			{
				try
				{
					Guid folderGuid = libraryManager.PathToId(folder, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
					entry = libraryManager.GetEntry(folderGuid, LibraryEntry.Fields.Path | LibraryEntry.Fields.Properties); //Fields needs to match SaveLibraryEntryDialog
				}
				catch (Exception ex)
				{
					//Ignore
					Log.Info($"Failed to get library item for path {folder}", ex);
				}
			}

			// Throws InvalidOperationException when the library type lookup returns null, before
			// any dialog opens.
			InternalLibraryItemType type = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Sbdf);
			if (type == null)
			{
				throw new InvalidOperationException("SBDF type not found in library. Server of too old version?");
			}

			using (var libraryEntryDialog =
				new SaveLibraryEntryDialog(EditingContext.Application, type, entry))
			{
				libraryEntryDialog.Text = Elteno.Dxp.Automation.Tasks.Views.Properties.Resources
					.ExportDataToLibrarySaveCaption;
				libraryEntryDialog.LibraryEntryTitle = name;
				libraryEntryDialog.Keywords = model.Keywords;

				// Cancelling leaves the path and keywords unchanged.
				if (libraryEntryDialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				// The path is rebuilt from the chosen folder and the dialog's title; setting both
				// boxes fires their handlers, which validate and save to the model.
				folder = libraryManager.IdToPath(libraryEntryDialog.CurrentFolder.Id);
				libraryPathTextBox.Text = LibraryEntry.CombinePath(folder, libraryEntryDialog.LibraryEntryTitle);
				keywordsTextBox.Text = libraryEntryDialog.Keywords;
			}
		}

		private void KeywordsTextBoxTextChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating || this.isLoadingItems)
			{
				return;
			}

			// Handles typing as well as the programmatic copies from table selection and the save
			// dialog.
			this.SaveChangesAndNotify(this.model, m => m.Keywords = this.keywordsTextBox.Text);
		}

		private void DescriptionTextBoxTextChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating || this.isLoadingItems)
			{
				return;
			}

			this.SaveChangesAndNotify(this.model, m => m.DescriptionText = this.descriptionTextBox.Text);
		}

	}
}
