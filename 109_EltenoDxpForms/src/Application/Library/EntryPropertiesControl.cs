using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Provides a control for the user to edit entry properties.
	/// </summary>
	/// <seealso cref="System.Windows.Forms.UserControl"/>
	/// <seealso cref="System.Windows.Forms.IContainerControl"/>
	/// <remarks>
	/// <para>
	/// This class may change its name, contents, and behavior at any time.
	/// It requires assembly trust. Do not use in production code.
	/// </para>
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal partial class EntryPropertiesControl : UserControl
	{
		/// <summary>
		/// Holds the titles of siblings of the same type, not counting the entry being edited.
		/// Comparison ignores case in the current culture, so "Reports" clashes with "reports".
		/// Init only adds to this set.
		/// </summary>
		private readonly Set<string> presentNames = new Set<string>(StringComparer.CurrentCultureIgnoreCase);

		private LibraryEntry currentEntry;
		private EntryCreationData entry;
		private LibraryEntry parentEntry;

		/// <summary>
		/// Initializes a new instance of the <see cref="EntryPropertiesControl"/> class.
		/// </summary>
		public EntryPropertiesControl()
		{
			InitializeComponent();
		}

		#region Public Interface
		/// <summary>
		/// Occurs when the user changes a <see cref="TextBox"/> on the <see cref="EntryPropertiesControl"/>
		/// </summary>
		public event EventHandler<EventArgs> TextFieldChanged;

		/// <summary>
		/// The current entry values.
		/// </summary>
		/// <seealso cref="Init"/>
		public EntryCreationData Entry
		{
			// Each read copies the current text box contents into the cached instance. Init must
			// have run first, because entry is null until then.
			get
			{
				this.entry.Description = InternalLibraryManager.FixDescription(this.descriptionTextBox.Text);
				this.entry.Keywords = this.keywordsTextBox.Text;
				this.entry.Title = this.titleTextBox.Text;

				return this.entry;
			}
		}

		/// <summary>
		/// The parent entry as obtained after calling either <see cref="Init"/> method.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Allows work to be synchronized between the EntryPropertiesControl's <see cref="Init"/>
		/// method and the rest of the dialog.
		/// </para>
		/// </remarks>
		/// <seealso cref="Init(Elteno.Dxp.Framework.Library.InternalLibraryManager,Elteno.Dxp.Framework.Library.LibraryEntry,Elteno.Dxp.Framework.Library.LibraryEntry,Boolean)"/>
		public LibraryEntry ParentEntry
		{
			get { return this.parentEntry; }
		}

		/// <summary>
		/// Gets a value that indicates whether the fields contain valid properties.
		/// </summary>
		public bool ValidFields
		{
			get
			{
				// IsValidTitle checks the raw text. The uniqueness test uses the trimmed text, so
				// " Reports " clashes with "Reports".
				return LibraryUtilities.AreValidKeywords(this.keywordsTextBox.Text)
				  && LibraryUtilities.IsValidTitle(this.titleTextBox.Text)
				  && this.IsNameUnique(this.titleTextBox.Text.Trim());
			}
		}

		/// <summary>
		/// Initializes the control with the given library location and library entry.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This overload uses the <paramref name="parentEntry"/> and
		/// <paramref name="currentEntry"/> to gather the entry's siblings, in order
		/// to perform well-validation. These entries are meant to be 'virtual',
		/// meaning that they are used to determine implicit information.
		/// </para>
		/// <para>
		/// See <see cref="Entry"/> and <see cref="ParentEntry"/>.
		/// </para>
		/// </remarks>
		/// <param name="manager">The library manager used to perform lookups.</param>
		/// <param name="parentEntry">The entry within the Library or on the
		/// application server where the "currentEntry" will be created.
		/// This entry may be 'virtual'. This value will be used for validation.
		/// See remarks.</param>
		/// <param name="currentEntry">The optional library entry for
		/// which to edit properties. This entry may be 'virtual'. This value will be
		/// used for validation. See remarks.</param>
		public void Init(InternalLibraryManager manager, LibraryEntry parentEntry, LibraryEntry currentEntry)
		{
			this.Init(manager, parentEntry, currentEntry, true);
		}
		/// <summary>
		/// Initializes the control with the given library location and library entry.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This overload uses the <paramref name="parentEntry"/> and
		/// <paramref name="currentEntry"/> to gather the entry's siblings, in order
		/// to perform well-validation. These entries are meant to be 'virtual',
		/// meaning that they are used to determine implicit information.
		/// </para>
		/// <para>
		/// See <see cref="Entry"/> and <see cref="ParentEntry"/>.
		/// </para>
		/// </remarks>
		/// <param name="manager">The library manager used to perform lookups.</param>
		/// <param name="parentEntry">The entry within the Library or on the
		/// application server where the "currentEntry" will be created.
		/// This entry may be 'virtual'. This value will be used for validation.
		/// See remarks.</param>
		/// <param name="currentEntry">The optional library entry for
		/// which to edit properties. This entry may be 'virtual'. This value will be
		/// used for validation. See remarks.</param>
		/// <param name="enabled">Indicates whether the dialog is enabled for setting properties.</param>
		public void Init(InternalLibraryManager manager,
							 LibraryEntry parentEntry, LibraryEntry currentEntry, bool enabled)
		{
			this.parentEntry = parentEntry;
			this.currentEntry = currentEntry;

			this.descriptionTextBox.Enabled = enabled;
			this.keywordsTextBox.Enabled = enabled;
			this.titleTextBox.Enabled = enabled;

			if (currentEntry != null)
			{
				// The given parent is replaced by a lookup on ParentId when it is missing or does
				// not belong to currentEntry. If the lookup fails silently, the passed value
				// stays.
				if (parentEntry == null || parentEntry.Id != currentEntry.ParentId)
				{
					// Use Silent version, we don't know that the parent is a folder object
					LibraryUtilities.ExecuteLibraryOperationSilent(
						delegate()
						{
							this.parentEntry = manager.GetEntry(this.currentEntry.ParentId, LibraryEntry.Fields.Default);
						});
				}
			}

			if (this.parentEntry != null)
			{
				// Collect the "presentNames".
				LibraryUtilities.ExecuteLibraryOperationSilent(
					delegate()
					{
						IList<InternalLibraryItemType> allowedTypes = new List<InternalLibraryItemType>();
						// Only siblings of the edited entry's item type count, or folders when
						// creating a new entry. Items of other types may share a title.
						allowedTypes.Add(currentEntry != null
							? this.currentEntry.ItemType
							: InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));

						foreach (LibraryEntry entry in manager.ListSubItems(this.parentEntry, allowedTypes, LibraryEntry.Fields.None))
						{
							// The edited entry is left out by Id, so saving it without renaming
							// does not report a clash with itself.
							if (currentEntry == null || entry.Id != this.currentEntry.Id)
							{
								presentNames.Add(entry.Title);
							}
						}
					});
			}

			if (currentEntry == null)
			{
				this.entry = new EntryCreationData();
				this.SuggestFolderName();
			}
			else
			{
				this.entry = new EntryCreationData(currentEntry);
			}

			this.UpdateEntryData();
		}

		public void Init(CachedModelElement parentElement, CachedModelElement currentElement)
		{
			if (parentElement != null)
			{
				// Collect the "presentNames".
				foreach (CachedItem child in parentElement.Children)
				{
					// With no current element the new item is treated as a Folder, and only
					// Folder siblings are collected.
					ElementType typeToMatch = currentElement == null ? ElementType.Folder : currentElement.ElementType;
					if (child is CachedModelElement && ((CachedModelElement)child).ElementType == typeToMatch)
					{
						CachedModelElement childElement = (CachedModelElement)child;

						// This is a reference comparison, so the edited element must be the same
						// instance found among the parent's children.
						if (currentElement != childElement)
						{
							presentNames.Add(childElement.Name);
						}
					}
				}
			}

			if (currentElement == null)
			{
				this.entry = new EntryCreationData();
				this.SuggestFolderName();
			}
			else
			{
				this.entry = new EntryCreationData(currentElement);
			}

			this.UpdateEntryData();
		}
		#endregion

		/// <summary>
		/// Verify if the name is unique with respect to a list of present names.
		/// </summary>
		private bool IsNameUnique(string title)
		{
			return !this.presentNames.Contains(title);
		}

		/// <summary>
		/// Returns the base name if it is free. Otherwise it tries the numbered format from 1
		/// upward. Example: if the base name and numbers 1 and 2 are taken, it returns the name
		/// with 3. If 1 through 101 are all taken, it returns an empty title.
		/// </summary>
		private string SuggestFolderName()
		{
			if (this.IsNameUnique(Resources.NewFolderName))
			{
				return Resources.NewFolderName;
			}

			int folderNumber = 1;
			while (!this.IsNameUnique(Localization.Format(Resources.NewFolderWithNumber, folderNumber)))
			{
				if (folderNumber++ > 100)
				{
					return string.Empty;
				}
			}

			return Localization.Format(Resources.NewFolderWithNumber, folderNumber);
		}

		private void UpdateEntryData()
		{
			if (this.entry == null)
			{
				titleTextBox.Text = this.SuggestFolderName();
				descriptionTextBox.Text = string.Empty;
				keywordsTextBox.Text = string.Empty;
			}
			else
			{
				// An empty title, for example a new entry, is replaced by a suggested unused name.
				titleTextBox.Text = string.IsNullOrEmpty(this.entry.Title) ? this.SuggestFolderName() : this.entry.Title;
				descriptionTextBox.Text = this.entry.Description;
				keywordsTextBox.Text = this.entry.Keywords;
			}
		}

		/// <summary>
		/// Runs on every keystroke and on Validating. Only title edits raise TextFieldChanged, so
		/// listeners can re-read ValidFields.
		/// </summary>
		private void ValidateTitleAndSetErrorProvider()
		{
			string errorMessage;
			LibraryUtilities.ErrorType errorType = LibraryUtilities.CheckValidTitle(titleTextBox.Text);
			if (errorType == LibraryUtilities.ErrorType.NoError)
			{
				// Uniqueness is checked only after the format check passes, so a format error is
				// shown first.
				if (!this.IsNameUnique(titleTextBox.Text.Trim()))
				{
					errorMessage = Resources.LibraryCreateFolderAlreadyExists;
				}
				else
				{
					errorMessage = string.Empty;
				}
			}
			else
			{
				errorMessage = LibraryUtilities.InvalidTitleErrorMessage(errorType);
			}

			this.SetError(titleTextBox, errorMessage);
			if (TextFieldChanged != null)
			{
				TextFieldChanged(this, new EventArgs());
			}
		}

		private void titleTextBox_TextChanged(object sender, EventArgs e)
		{
			ValidateTitleAndSetErrorProvider();
		}

		/// <summary>
		/// The Validating event is never cancelled, so focus can leave the box while the title is
		/// still invalid.
		/// </summary>
		private void titleTextBox_Validating(object sender, CancelEventArgs e)
		{
			ValidateTitleAndSetErrorProvider();
		}

		private void SetError(Control control, string errorMessage)
		{
			this.errorProvider.SetError(control, errorMessage);
			// Hack: when there's an error, we don't want the control to overlap with the error marker
			// Save current Margin
			Padding currentMargin = control.Margin;

			// An empty message removes the ErrorProvider icon. The wider right margin is needed
			// only while the icon is shown.
			if (errorMessage.Length == 0)
			{
				// no error
				control.Margin = new Padding(currentMargin.Left, currentMargin.Top, 3, currentMargin.Bottom);
			}
			else
			{
				// error
				control.Margin = new Padding(currentMargin.Left, currentMargin.Top, 16, currentMargin.Bottom);
			}
		}
	}
}
