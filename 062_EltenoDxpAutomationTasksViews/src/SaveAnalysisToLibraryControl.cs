/*
 * Editing view for a SaveAnalysisToLibrary task. It copies the model's library path, description,
 * keywords and two flags into controls, and writes each control change back through
 * SaveChangesAndNotify. UpdateControlsCore pushes model values into the controls, then calls
 * UpdateGuiForDocument to recompute which buttons are enabled and whether the missing-path mark
 * shows. A handler on the application's DocumentChanged event reruns that refresh when the open
 * document changes; AddEventsCore attaches it and RemoveEventsCore detaches it. The path can also
 * come from the open document's library path or from a library save dialog.
 */
using System;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	[DoNotUseOutsideAssembly]
	internal partial class SaveAnalysisToLibraryControl : BaseTasksControl
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SaveAnalysisToLibraryControl));

		/// <summary>
		/// Chains to the parameterless constructor so the designer controls exist before the model
		/// is stored and the label is formatted.
		/// </summary>
		public SaveAnalysisToLibraryControl(SaveAnalysisToLibrary model)
			: this()
		{
			this.model = model;

			// The label text from resources is used as a format string, with the list separator's
			// display name as its argument.
			KeywordsLabel.Text = Localization.Format(KeywordsLabel.Text, CommonView.ListSeparatorDisplayName);

			// Stays disabled until UpdateGuiForDocument compares the open document's path with the
			// text box.
			this.btnGet.Enabled = false;

			this.AnalysisDescriptionTextBox.MaxLength = 999;
		}

		/// <summary>
		/// Internal for designer purpose only.
		/// For database tools use the SaveAnalysisToLibraryControl(SaveAnalysisToLibrary model ) constructor instead.
		/// </summary>
		internal SaveAnalysisToLibraryControl()
		{
			InitializeComponent();
		}

		#region Programmatically accessible methods

		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();

			// These assignments raise the controls' change events, so each handler writes the
			// value back; the path handler skips this while IsUpdating is true.
			this.LibraryPathtextBox.Text = this.model.LibraryPath;
			this.AnalysisDescriptionTextBox.Text = this.model.AnalysisDescription;
			this.KeywordsTextBox.Text = this.model.Keywords;
			this.EmbedDataCheckBox.Checked = this.model.EmbedData;
			this.deleteExistingBookmarksCheckBox.Checked = this.model.DeleteExistingBookmarks;

			UpdateGuiForDocument();
		}

		protected override void AddEventsCore()
		{
			base.AddEventsCore();

			EditingContext.Application.DocumentChanged += OnDocumentChanged;
		}

		protected override void RemoveEventsCore()
		{
			// Removal can run when no editing context was ever set, so the handler is only
			// detached when there is one.
			if (this.EditingContext != null)
			{
				this.EditingContext.Application.DocumentChanged -= OnDocumentChanged;
			}

			base.RemoveEventsCore();
		}
		#endregion

		#region Internal methods
		private void UpdateGuiForDocument()
		{
			// Enabled only when the open document's library path differs from the text box,
			// ignoring case in the current culture; for example, "/A/b" and "/a/B" compare equal,
			// which disables the button.
			this.btnGet.Enabled = String.Compare(CommonView.GetOpenDocumentLibraryPath(EditingContext.Application), LibraryPathtextBox.Text, StringComparison.CurrentCultureIgnoreCase) != 0;
			// Whitespace-only counts as empty and shows the error; passing null clears it.
			this.errorProvider.SetError( this.label1, string.IsNullOrWhiteSpace(LibraryPathtextBox.Text) ?  Elteno.Dxp.Automation.Tasks.Properties.Resources.LibraryPathNotSelected : null );
			this.browsButton.Enabled = CommonView.IsOnline(EditingContext.Application);
		}
		#endregion

		#region Event handling
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			UpdateGuiForDocument();
		}
		#region GUI event handlers

		private void AnalysisDescriptionTextBoxTextChanged(object sender, System.EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.AnalysisDescription = this.AnalysisDescriptionTextBox.Text);
		}

		private void BtnGetClick(object sender, System.EventArgs e)
		{
			string path = CommonView.GetOpenDocumentLibraryPath(this.EditingContext.Application);
			// The open document's path is copied only when the view is not refreshing and the path
			// is non-empty.
			if (!this.IsUpdating && !string.IsNullOrEmpty(path))
			{
				this.SaveChangesAndNotify(this.model, m => m.LibraryPath = path);
				this.UpdateControls();
			}
			// Runs in every case, so the button disables itself once the copied path matches the
			// open document.
			UpdateGuiForDocument();
		}

		private void DeleteExistingBookmarksCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.DeleteExistingBookmarks = this.deleteExistingBookmarksCheckBox.Checked);
		}

		private void EmbedDataCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.EmbedData = this.EmbedDataCheckBox.Checked);
		}

		private void KeywordsTextBoxTextChanged(object sender, System.EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.Keywords = this.KeywordsTextBox.Text);
		}

		private void LibraryPathtextBoxTextChanged(object sender, System.EventArgs e)
		{
			// Skips the write-back while the controls are being filled from the model.
			if (!this.IsUpdating)
			{
				this.SaveChangesAndNotify(this.model, m => m.LibraryPath = this.LibraryPathtextBox.Text);
				UpdateGuiForDocument();
			}
		}
		#endregion

		private void BrowsButtonClick(object sender, EventArgs e)
		{
			// When offline, an error dialog titled with the grandparent control's text is shown
			// and nothing else happens.
			if (!CommonView.IsOnline(EditingContext.Application))
			{
				ErrorDialogBase.ShowErrorDialog(Parent, Parent.Parent.Text, Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.OfflineInfoText, string.Empty);
				return;
			}

			// Must be encapsulated in a try/catch just to make sure it's nothing wrong with the path entered by the user
			try
			{
				InternalLibraryItemType analysisLibraryType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp);

				Robustness.Validate(analysisLibraryType != null, "The library type for DXP file was not found in the library.");

				using (SaveLibraryEntryDialog dialog = new SaveLibraryEntryDialog(this.EditingContext.Application, analysisLibraryType, this.LibraryPathtextBox.Text))
				{
					// The dialog opens at the current text-box path with the model's keywords,
					// which the user may edit.
					dialog.Keywords = this.model.Keywords;

					if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
					{
						// Bail out if the user cancelled
						return;
					}

					string libraryFolderPath;

					// In 5.5 the open/save dialog returns an LibraryFolder object which includes the path.
					// We just look at the valid fields to find path or Id of the parent folder.
					if ((dialog.CurrentFolder.ValidFields & LibraryEntry.Fields.Path) == LibraryEntry.Fields.Path)
					{
						// The location selected was a normal folder
						// and the path has been filled since it is fastest.
						libraryFolderPath = dialog.CurrentFolder.Path;
					}
					else
					{
						// This is a special folder
						// convert its id to a path
						InternalLibraryManager libraryManager = this.EditingContext.Application.GetService<InternalLibraryManager>();
						libraryFolderPath = libraryManager.IdToPath(dialog.CurrentFolder.Id);
					}

					this.SaveChangesAndNotify(this.model, m => {
						// The stored path is the chosen folder's path combined with the entry
						// title typed in the dialog.
						m.LibraryPath = LibraryEntry.CombinePath(libraryFolderPath, dialog.LibraryEntryTitle);
						m.Keywords = dialog.Keywords;
					});

					this.UpdateControlsCore();
				}
			}
			catch (LibraryException ex)
			{
				// Only LibraryException is caught; it is logged as a warning and the model keeps
				// its previous path. Other exceptions propagate.
				Log.Warn("Could not brows for folder.", ex);
			}
		}
		#endregion
	}
}
