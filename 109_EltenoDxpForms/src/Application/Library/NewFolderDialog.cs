using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Asks for the name of a new folder and creates it on OK, either in the library below a
	/// library folder or in the information model below a folder element. The dialog stays open
	/// when the server refuses the folder. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class NewFolderDialog : TemplateDialog
	{
		private readonly InternalLibraryManager libraryManager;
		private readonly LibraryEntry parentEntry;
		private readonly InformationModelCache cache;
		private readonly CachedFolderElement parentFolder;
		private readonly TextBox nameTextBox;

		/// <param name="libraryManager">Creates the folder in the library.</param>
		/// <param name="parentEntry">The library folder to create the folder in.</param>
		public NewFolderDialog(InternalLibraryManager libraryManager, LibraryEntry parentEntry)
			: this()
		{
			Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
			Robustness.ValidateArgumentNotNull("parentEntry", parentEntry);
			this.libraryManager = libraryManager;
			this.parentEntry = parentEntry;
		}

		/// <param name="cache">The information model to create the folder in.</param>
		/// <param name="parentFolder">The folder element to create the folder in.</param>
		public NewFolderDialog(InformationModelCache cache, CachedFolderElement parentFolder)
			: this()
		{
			Robustness.ValidateArgumentNotNull("cache", cache);
			Robustness.ValidateArgumentNotNull("parentFolder", parentFolder);
			this.cache = cache;
			this.parentFolder = parentFolder;
		}

		private NewFolderDialog()
		{
			Text = Resources.LibraryCreateFolderDialogTitle;
			nameTextBox = new TextBox
			{
				Location = new Point(12, 16),
				Width = ClientSize.Width - 24,
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right,
				Text = Resources.NewFolderName
			};
			Controls.Add(nameTextBox);
			okButton.DialogResult = DialogResult.None;
			okButton.Click += OkButtonClick;
			nameTextBox.SelectAll();
		}

		/// <summary>
		/// The library folder made on OK; null when none was made.
		/// </summary>
		public LibraryEntry NewEntry { get; private set; }

		/// <summary>
		/// The information model folder made on OK; null when none was made.
		/// </summary>
		public CachedFolderElement ResultingFolderElement { get; private set; }

		private void OkButtonClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.None;
			errorProvider.Clear();
			string name = nameTextBox.Text.Trim();
			if (name.Length == 0)
			{
				errorProvider.SetError(nameTextBox, Resources.AdminNameNeeded);
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;
				if (libraryManager != null)
				{
					var folder = new LibraryEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder), parentEntry.Id, name, null, string.Empty);
					NewEntry = libraryManager.Save(folder, LibraryEntry.Fields.None);
				}
				else
				{
					var folder = new CachedFolderElement(cache, name, parentFolder);
					folder.SaveTo(parentFolder, out CachedModelElement newElement);
					ResultingFolderElement = newElement as CachedFolderElement;
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex) when (ex is LibraryException || ex is InformationModelException)
			{
				MessageBoxUtilities.ShowLocalizedError(this, ex.Message, Array.Empty<object>());
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
