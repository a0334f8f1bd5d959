using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Asks for a new title of a library item. On OK <see cref="RenameEntry"/> holds a copy of the
	/// item with the new title, for the caller to save. Written from its callers, without a
	/// designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RenameDialog : TemplateDialog
	{
		private readonly LibraryEntry entry;
		private readonly TextBox titleTextBox;

		/// <param name="entry">The item to rename.</param>
		/// <param name="libraryManager">The library the item is in.</param>
		public RenameDialog(LibraryEntry entry, InternalLibraryManager libraryManager)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			this.entry = entry;

			Text = entry.Title;
			titleTextBox = new TextBox
			{
				Location = new Point(12, 16),
				Width = ClientSize.Width - 24,
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right,
				Text = entry.Title
			};
			Controls.Add(titleTextBox);
			okButton.DialogResult = DialogResult.None;
			okButton.Click += OkButtonClick;
			titleTextBox.SelectAll();
		}

		/// <summary>
		/// The item with its new title, once the dialog closed with OK.
		/// </summary>
		public LibraryEntry RenameEntry { get; private set; }

		private void OkButtonClick(object sender, EventArgs e)
		{
			// The dialog stays open while the title is not valid.
			DialogResult = DialogResult.None;
			errorProvider.Clear();
			try
			{
				LibraryEntry renamed = entry.Clone(LibraryEntry.Fields.None);
				renamed.Title = titleTextBox.Text;
				RenameEntry = renamed;
				DialogResult = DialogResult.OK;
			}
			catch (LibraryException ex)
			{
				errorProvider.SetError(titleTextBox, ex.Message);
			}
		}
	}
}
