/*
 * Shows a modal library browser in which the user picks entries to open, and reports the choice
 * through DialogResult, the selection properties and optional prompt models. Every public
 * constructor chains to the private one that builds the controls. The main constructor then
 * fetches the library root and chooses the start folder: the given folder, else the last folder
 * saved in user settings, else root. An initial search's first entry id overrides that choice. The
 * Load handler runs any initial search once; after that, events from the search field, the type
 * selector and the explorer drive searches, the Open button state and a cached details pane, while
 * double-click and the Open button share one accept path.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Application.UserSettings;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// A dialog to browse the library and select entries to open.
	/// </summary>
	internal sealed class LibraryOpenDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used when no initial search is given, and when an initial search has MaxResults of 0.
		/// </summary>
		private const int DefaultMaxSearchResults = 100;
		/// <summary>
		/// Caches the details text built by PopulateDetailsBox, keyed by entry id, so reselecting
		/// an entry does not rebuild it or fetch information link details again;
		/// LibraryExplorerLibraryContentChanged empties it.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<System.Guid, string> idToDetailsMap = new System.Collections.Generic.Dictionary<System.Guid, string>();

		/// <summary>
		/// The information link prompt model.
		/// </summary>
		private readonly Elteno.Dxp.Data.Import.InformationLinkPromptModel informationLinkPromptModel;

		/// <summary>
		/// The library manager used for this control.
		/// </summary>
		private readonly Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager;

		/// <summary>
		/// The internal information model manager.
		/// </summary>
		private readonly Elteno.Dxp.Data.InformationModel.InternalInformationModelManager internalInformationModelManager;

		/// <summary>
		/// Preference manager.
		/// </summary>
		private readonly Elteno.Dxp.Framework.Preferences.PreferenceManager prefManager;

		/// <summary>
		/// The library open prompt model
		/// </summary>
		private readonly LibraryOpenDialogPromptModel libraryOpenPromptModel;

		/// <summary>
		/// True if details should be collected on demand for an IL, false if no details should be collected for an IL.
		/// </summary>
		private readonly bool showDetailsOfInformationLink;

		/// <summary>
		/// Controls whether folders are shown or not.
		/// </summary>
		private readonly bool showFolders;

		/// <summary>
		/// The initial search.
		/// </summary>
		private Elteno.Dxp.Framework.Library.SearchParameters initialSearch;

		/// <summary>
		/// Starts at the default; the constructor replaces it only when an initial search is given,
		/// and it is pushed to the explorer and copied into each search built by GetSearchResults.
		/// </summary>
		private int maxSearchResults = DefaultMaxSearchResults;
		/// <summary>
		/// Used only inside the main constructor to hold the folder loaded from user settings; it
		/// is reset to null once applied, so it holds no state afterwards.
		/// </summary>
		private Elteno.Dxp.Framework.Library.LibraryEntry lastOpenedFromFolder;

		/// <summary>
		/// Holds designer components released in Dispose; InitializeComponent never assigns it, so
		/// it stays null unless set elsewhere.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button openButton;
		private DxpHelpProvider helpProvider;
		private SearchFieldControl searchFieldControl;
		private System.Windows.Forms.Panel panel1;
		private LibraryExplorer libraryExplorer;
		private SelectVisibleFileTypeControl selectVisibleFileTypeControl;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel2;
		private MultilineTextbox detailsTextBox;

		/// <summary>
		/// Initializes a new instance of the LibraryOpenDialog class.
		/// </summary>
		/// <param name="libraryManager">The library manager to use with this instance.</param>
		/// <param name="informationModelManager">The information model manager.</param>
		/// <param name="preferenceManager">The preference manager.</param>
		/// <param name="visibleFileTypes">The visible file types.</param>
		public LibraryOpenDialog(Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager, Elteno.Dxp.Data.InformationModel.InternalInformationModelManager informationModelManager, Elteno.Dxp.Framework.Preferences.PreferenceManager preferenceManager, System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.InternalLibraryItemType> visibleFileTypes)
            : this(libraryManager, informationModelManager, preferenceManager, null, visibleFileTypes, true, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the LibraryOpenDialog class.
		/// </summary>
		/// <param name="libraryManager">The library manager to use with this instance.</param>
		/// <param name="informationModelManager">The information model manager.</param>
		/// <param name="preferenceManager">The preference manager.</param>
		/// <param name="startFolder">The initial selected Folder.</param>
		/// <param name="visibleFileTypes">The visible file types.</param>
		/// <param name="showFolders">True if folder should be visible; false if folders should be hidden.</param>
		/// <param name="initialSearch">The initial search.</param>
		public LibraryOpenDialog(Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager, Elteno.Dxp.Data.InformationModel.InternalInformationModelManager informationModelManager, Elteno.Dxp.Framework.Preferences.PreferenceManager preferenceManager, Elteno.Dxp.Framework.Library.LibraryEntry startFolder, System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.InternalLibraryItemType> visibleFileTypes, bool showFolders, Elteno.Dxp.Framework.Library.SearchParameters initialSearch)
            : this()
		{
			// initialSearch is stored first because both this constructor and the Load handler
			// read it, and Load sets it back to null once it has run.
			this.initialSearch = initialSearch;
			this.showFolders = showFolders;
			this.libraryManager = libraryManager;
			// The explorer needs the manager before CurrentFolder is set below.
			this.libraryExplorer.InternalLibraryManager = this.libraryManager;
			this.internalInformationModelManager = informationModelManager;

			Elteno.Dxp.Framework.Library.LibraryEntry root;
			try
			{
				// GetRoot is the first library call, so a library that cannot be reached surfaces
				// here as a LibraryException.
				root = this.libraryManager.GetRoot();
			}
			catch (Elteno.Dxp.Framework.Library.LibraryException ex)
			{
				// On failure the dialog stays usable only for Cancel and Help. Because of the
				// early return, prefManager stays null, showDetailsOfInformationLink stays false
				// and no folder is set.
				Elteno.Dxp.Forms.Application.Library.LibraryUtilities.ShowErrorMessageIncludingOffline(ex);
				this.openButton.Enabled = false;
				this.searchFieldControl.Enabled = false;
				this.libraryExplorer.Enabled = false;
				this.selectVisibleFileTypeControl.Enabled = false;
				return;
			}

			// Index 0 is the entry that OnSelectedIndexChangedInSelectVisibleFileTypeControl maps
			// to Analysis, InformationLink, SbdfDataFile and DataConnection. An explicit
			// visibleFileTypes list assigned further down replaces that set.
			this.selectVisibleFileTypeControl.SelectedIndex = 0;
			this.prefManager = preferenceManager;
			if (startFolder != null)
			{
				this.libraryExplorer.CurrentFolder = startFolder;
			}
			else
			{
				// No start folder was given, so the folder saved by
				// OnEntryDoubleClickInLibraryExplorer the last time a file was opened is tried.
				Elteno.Dxp.Application.UserSettings.LibraryUserSettings libraryUserSettings = this.prefManager.GetPreference<Elteno.Dxp.Application.UserSettings.LibraryUserSettings>();
				
				Elteno.Dxp.Framework.Library.LibraryException libraryException;
				// With a saved id that fails to load, root is used. With Guid.Empty, nothing is
				// loaded and lastOpenedFromFolder stays null, which also leads to root below.
				if (libraryUserSettings.LastOpenFolderGuid != System.Guid.Empty && 
					!Elteno.Dxp.Forms.Application.Library.LibraryUtilities.ExecuteLibraryOperationSilentWithException(
					new Elteno.Dxp.Framework.DocumentModel.Executor(() => 
					{
						// Only the ItemType field is requested; that is enough to use the entry as
						// a folder.
						this.lastOpenedFromFolder = this.libraryManager.GetEntry(libraryUserSettings.LastOpenFolderGuid, Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ItemType);
					}), out libraryException))
				{
					this.lastOpenedFromFolder = root;
				}
				
				// This is null when no folder id was saved, or when GetEntry returned nothing.
				if (this.lastOpenedFromFolder != null)
				{
					this.libraryExplorer.CurrentFolder = this.lastOpenedFromFolder;
					this.lastOpenedFromFolder = null;
				}
				else
				{
					this.libraryExplorer.CurrentFolder = root;
				}
			}

			if (visibleFileTypes != null)
			{
				this.libraryExplorer.VisibleFileTypes = visibleFileTypes;
				// With a single visible type, the type selector offers no choice, so it is hidden
				// and the explorer takes its space in the panel.
				if (visibleFileTypes.Count == 1)
				{
					this.selectVisibleFileTypeControl.Hide();
					this.libraryExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
				}
			}

			if (this.initialSearch != null)
			{
				// An initial search uses its first entry id as the folder to search in, matching
				// how GetSearchResults adds the folder id to EntryIds. This overrides whichever
				// start folder was chosen above.
				if (this.initialSearch.EntryIds.Count > 0)
				{
					Elteno.Dxp.Framework.Library.LibraryException libraryException;
					if (!Elteno.Dxp.Forms.Application.Library.LibraryUtilities.ExecuteLibraryOperationSilentWithException(
						new Elteno.Dxp.Framework.DocumentModel.Executor(() =>
						{
							this.libraryExplorer.CurrentFolder = this.libraryManager.GetEntry(this.initialSearch.EntryIds[0], Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ItemType);
						}), out libraryException))
					{
						// If the first id cannot be loaded, the dialog starts at root instead of
						// failing.
						this.libraryExplorer.CurrentFolder = root;
					}					
				}
				else
				{
					this.libraryExplorer.CurrentFolder = root;
				}

				// A MaxResults of 0 means no limit was requested, so the default applies. For
				// example, 0 becomes 100 and 25 stays 25.
				this.MaxSearchResults = this.initialSearch.MaxResults == 0 ? DefaultMaxSearchResults : this.initialSearch.MaxResults;
				this.libraryExplorer.MaxSearchResults = this.MaxSearchResults;
				// This only hands the parameters to the explorer; the search itself runs in
				// LibraryOpenDialog_Load once the form is shown.
				this.libraryExplorer.SetSearch(this.initialSearch);
			}
			else
			{
				// Without an initial search the dialog runs in plain open mode and allows
				// deleting; these two settings are not made when an initial search is given.
				this.libraryExplorer.MaxSearchResults = this.MaxSearchResults;
				this.libraryExplorer.AllowDelete = true;
				this.libraryExplorer.Mode = Mode.Open;
			}

			// Read last; it decides whether PopulateDetailsBox fetches column, prompt and filter
			// details for information links.
			this.showDetailsOfInformationLink = this.prefManager.GetPreference<Elteno.Dxp.Framework.Library.LibraryPreferences>().ShowDetailsOfIL;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LibraryOpenDialog"/> class for reloading.
		/// </summary>
		/// <param name="promptModel">The prompt model.</param>
		public LibraryOpenDialog(LibraryOpenDialogPromptModel promptModel)
			: this(promptModel.LibraryManager, promptModel.InformationModelManager, promptModel.PreferenceManager, null, promptModel.VisibleFileTypes, true, promptModel.InitialSearch)
		{
			// The chained constructor has already built the controls, so the help settings copied
			// into the prompt model here come from the finished help provider.
			this.libraryOpenPromptModel = promptModel;
			this.libraryOpenPromptModel.HelpNamespace = this.HelpNamespace;
			this.libraryOpenPromptModel.HelpKeyword = this.HelpKeyword;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LibraryOpenDialog"/> class.
		/// </summary>
		/// <param name="promptModel">The information link prompt model.</param>
		public LibraryOpenDialog(Elteno.Dxp.Data.Import.InformationLinkPromptModel promptModel)
			: this(promptModel.LibraryManager, promptModel.InformationModelManager, promptModel.PreferenceManager, null, null, true, null)
		{
			this.informationLinkPromptModel = promptModel;
			// The chained constructor received null types, so the type selector stays visible; the
			// restriction to information links is applied here directly on the explorer.
			List<Elteno.Dxp.Framework.Library.InternalLibraryItemType> visibleFileTypes = new System.Collections.Generic.List<Elteno.Dxp.Framework.Library.InternalLibraryItemType> { Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink) };
			this.libraryExplorer.VisibleFileTypes = visibleFileTypes;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LibraryOpenDialog"/> class with its components.
		/// </summary>
		private LibraryOpenDialog()
		{
			this.InitializeComponent();
			// Zoom scales the preview image to fit the box while keeping its aspect ratio.
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		}

		/// <summary>
		/// Gets the namespace of the file containing the help for this dialog.
		/// </summary>
		public string HelpNamespace
		{
			get
			{
				return this.helpProvider.HelpNamespace;
			}
		}

		/// <summary>
		/// Gets or sets the keyword under which this dialog should appear in the help file
		/// </summary>
		public string HelpKeyword
		{
			get
			{
				// The keyword is stored in the help provider against the form itself;
				// OnClickHelpButton reads it back the same way.
				return this.helpProvider.GetHelpKeyword(this);
			}

			set
			{
				this.helpProvider.SetHelpKeyword(this, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether multiple entries can be selected in the
		/// tree view of the library explorer
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				return this.libraryExplorer.MultiSelectMode;
			}

			set
			{
				this.libraryExplorer.MultiSelectMode = value;
			}
		}

		/// <summary>
		/// Gets or sets the text on the open button
		/// </summary>
		internal string OkButtonText
		{
			get
			{
				return this.openButton.Text;
			}

			set
			{
				this.openButton.Text = value;
			}
		}

		/// <summary>
		/// Gets the currently selected entries from the manager.
		/// </summary>
		internal System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.LibraryEntry> SelectedEntries
		{
			get
			{
				// This reflects the explorer's current selection;
				// LibraryExplorerSelectedItemChanged uses it to decide the Open button state and
				// the details pane.
				return this.libraryExplorer.SelectedEntries;
			}
		}

		/// <summary>
		/// Gets the updated selected entries. Remove any entries that have been deleted since this dialog was opened.
		/// </summary>
		internal System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.LibraryEntry> SelectedEntriesUpdated
		{
			get
			{
				// OnClickOpenButton uses this variant, so entries deleted while the dialog was
				// open are left out of what gets opened.
				return this.libraryExplorer.SelectedEntriesUpdated;
			}
		}
 
		/// <summary>
		/// Gets or sets the maximum number of search results
		/// </summary>
		private int MaxSearchResults
		{
			get
			{
				return this.maxSearchResults;
			}

			set
			{
				this.maxSearchResults = value;
			}
		}
 
		/// <summary>
		/// Sets the selected entry in the Library Open Dialog
		/// </summary>
		/// <param name="entryId">The id of the entry to select</param>
		/// <returns>True if the entry is now selected</returns>
		public bool SetSelectedEntry(Guid entryId)
		{
			// Returns the explorer's result as is, so false means the id was not found or could
			// not be selected.
			return this.libraryExplorer.SetSelectedEntry(entryId);
		}

		/// <summary>
		/// Gets the search results.
		/// </summary>
		/// <param name="searchFolderId">The search folder id.</param>
		/// <param name="searchString">The value of the items to be searched for in the library.</param>
		/// <returns>The library entries found.</returns>
		private System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.LibraryEntry> GetSearchResults(System.Guid searchFolderId, string searchString)
		{
			// The search covers the visible types, plus folders when showFolders is set. It is
			// limited to MaxSearchResults and scoped to the given folder through EntryIds.
			Elteno.Dxp.Framework.Library.SearchParameters search = new Elteno.Dxp.Framework.Library.SearchParameters();
			search.SearchPattern = searchString;
			foreach (Elteno.Dxp.Framework.Library.InternalLibraryItemType type in this.libraryExplorer.VisibleFileTypes)
			{
				search.AddItemType(type);
			}

			if (this.showFolders)
			{
				search.ItemTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Folder));
			}

			search.MaxResults = this.MaxSearchResults;
			search.EntryIds.Add(searchFolderId);
			// Permissions is requested because LibraryExplorerSelectedItemChanged tests the View
			// and Read bits of the results to enable the Open button.
			return this.libraryManager.Search(search, Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ItemType | Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ExportVersion | Elteno.Dxp.Framework.Library.LibraryEntry.Fields.Permissions);
		}

		/// <summary>
		/// Populates the details box.
		/// </summary>
		/// <param name="entry">The entry.</param>
		private void PopulateDetailsBox(Elteno.Dxp.Framework.Library.LibraryEntry entry)
		{
			// A null entry leaves both the preview and the text as they were.
			if (entry != null)
			{
				//Get the preview
				this.pictureBox1.Image = FormsLibraryPreviews.GetLibraryPropertyPreviewImage(entry);

				//Retrieve To Map
				if (this.idToDetailsMap.ContainsKey(entry.Id))
				{
					//Item already in map.
					this.detailsTextBox.Text = this.idToDetailsMap[entry.Id];
					// A cached text is reused until LibraryExplorerLibraryContentChanged clears
					// the map.
					return;
				}

				bool isSbdfDataFile = entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.SbdfDataFile;
				// SbdfDataFile counts as a data file, so both data file kinds also get the
				// accessed date section.
				bool isDataFile = (entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.DataFile) || isSbdfDataFile;

				System.Text.StringBuilder detailsBuilder = new System.Text.StringBuilder();

				// Details are built for analyses, information links, data connections, primary
				// data shares, data files, and any folder except the parent of the current folder;
				// every other entry gets an empty box.
				if (((entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Analysis) || (entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink) ||
					(entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.DataConnection) ||
					(entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.PrimaryDataShare)) ||
					(isDataFile) ||
					((entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Folder) && (entry.Id != this.libraryExplorer.CurrentFolder.ParentId)))
				{
					// Each section is written as a label line, a value line and a blank separator
					// line.
					detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsName);
					detailsBuilder.AppendLine();
					detailsBuilder.Append(entry.Title);
					detailsBuilder.AppendLine();

					detailsBuilder.AppendLine();
					detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsDescription);
					detailsBuilder.AppendLine();
					detailsBuilder.Append(entry.Description);
					detailsBuilder.AppendLine();

					detailsBuilder.AppendLine();
					detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsKeywords);
					detailsBuilder.AppendLine();
					detailsBuilder.Append(Elteno.Dxp.Framework.Library.LibraryPropertyCollection.MakeKeywordString(entry.Properties.Keywords));
					detailsBuilder.AppendLine();

					detailsBuilder.AppendLine();
					detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsDateCreated);
					detailsBuilder.AppendLine();
					detailsBuilder.Append(entry.CreatedDate.ToString(System.Globalization.CultureInfo.CurrentCulture));
					detailsBuilder.AppendLine();

					detailsBuilder.AppendLine();
					detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsCreatedBy);
					detailsBuilder.AppendLine();
					// With no creator, the value line is left blank so the section layout stays
					// the same.
					if (entry.CreatedBy != null)
					{
						detailsBuilder.Append(entry.CreatedByDisplayName);
					}

					detailsBuilder.AppendLine();

					detailsBuilder.AppendLine();
					if (isDataFile)
					{
						// DateTime.MinValue marks a date that was never recorded, so it is shown
						// as empty instead of as year 1.
						string accessed = entry.AccessedDate == System.DateTime.MinValue ? string.Empty : entry.AccessedDate.ToString(System.Globalization.CultureInfo.CurrentCulture);
						detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsDateAccessed);
						detailsBuilder.AppendLine();
						detailsBuilder.Append(accessed);
						detailsBuilder.AppendLine();
						detailsBuilder.AppendLine();
					}

					// Folders have no size section.
					if (entry.ItemType.Type != Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Folder)
					{
						detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsSize);
						detailsBuilder.AppendLine();
						detailsBuilder.Append(Elteno.Dxp.Internal.Utilities.ByteMeasureConverter.Convert(entry.Size));
						detailsBuilder.AppendLine();
						detailsBuilder.AppendLine();
					}

					detailsBuilder.Append(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsVersion);
					detailsBuilder.AppendLine();
					detailsBuilder.Append(entry.FormatVersion);
					detailsBuilder.AppendLine();
					detailsBuilder.AppendLine();

					// The preference is read once in the constructor; when it is off, information
					// links show only the general sections.
					if (this.showDetailsOfInformationLink)
					{
						if (entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink)
						{
							// This fetch is the costly step the cache avoids repeating for the
							// same entry.
							var entryDetails = Elteno.Dxp.Web.LibraryContentWebView.GetLibraryEntryDetails(entry, this.internalInformationModelManager);

							var detailsDict = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
							detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsColumns, entryDetails.Columns);
							detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsPrompts, entryDetails.Prompts);
							detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsStaticFilters, entryDetails.StaticFilters);
							detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsFilters, entryDetails.Filters);

							// The transformation is a single string, so it is wrapped in a
							// one-item list and added only when present.
							if (!string.IsNullOrEmpty(entryDetails.TransformationType))
							{
								detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsTransformation, new List<string>(new string[] { entryDetails.TransformationType }));
							}

							detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsJoins, entryDetails.Joins);
							detailsDict.Add(Elteno.Dxp.Forms.Properties.Resources.LibraryOpenDetailsProcedures, entryDetails.Procedures);
							
							foreach (var detail in detailsDict)
							{
								// Sections with no items are left out completely, label included.
								if (detail.Value.Count > 0)
								{
									detailsBuilder.Append(detail.Key);
									detailsBuilder.AppendLine();
									foreach (var item in detail.Value)
									{
										detailsBuilder.AppendLine(item);
									}
									
									detailsBuilder.AppendLine();
								}
							}

							// A note is appended when some dependent items could not be read with
							// the user's permissions.
							if (entryDetails.ItemsWithNoPermissions)
							{
								detailsBuilder.AppendLine();
								detailsBuilder.AppendLine();
								detailsBuilder.AppendLine(Elteno.Dxp.Forms.Properties.Resources.LibraryDependenciesPermissionsMessage);
							}
						}
					}

					// Only built texts are cached; entries of the other types are not cached.
					string details = detailsBuilder.ToString();
					this.idToDetailsMap[entry.Id] = details;
					this.detailsTextBox.Text = details;
				}
				else
				{
					this.detailsTextBox.Text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Raises the click event of the openButton.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">An EventArgs that contains the event data.</param>
		private void OnClickOpenButton(object sender, System.EventArgs e)
		{
			// The updated list leaves out entries deleted since the dialog opened.
			IList<Elteno.Dxp.Framework.Library.LibraryEntry> selectedEntries = this.SelectedEntriesUpdated;
			// Several entries are accepted at once without the version check or the type rules
			// below, and the prompt models and saved folder are not updated.
			if (selectedEntries.Count > 1)
			{
				//no need to expand a multiselection...jump straight to DialogResult.OK
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				return;
			}

			// With nothing selected, the click does nothing and the dialog stays open.
			if (selectedEntries.Count == 0)
			{
				return;
			}

			Elteno.Dxp.Framework.Library.LibraryEntry entry = selectedEntries[0];

			//A selected entry with an incorrect format version should not be handled.
			if (this.libraryManager != null && !Elteno.Dxp.Framework.Library.InternalLibraryManager.ValidateEntry(entry))
			{
				// Incompatible entries get a message and DialogResult.None, which keeps the modal
				// dialog open.
				string message = Elteno.Dxp.Framework.Utilities.FrameworkExceptionHelper.LoadFileIncompatibleVersion(entry.Title, entry.FormatVersion);
				MessageBoxUtilities.ShowMessage(this, message);
				this.DialogResult = System.Windows.Forms.DialogResult.None;
				return;
			}
			
			// These four types are always accepted; any other type is accepted when it is among
			// the explorer's visible types.
			if (entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Analysis ||
				entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink ||
				entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.PrimaryDataShare ||
				entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.MapChart ||
				this.libraryExplorer.VisibleFileTypes.Contains(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(entry.ItemType.Type)))
			{
				//same behavior as double-click in library explorer 
				this.OnEntryDoubleClickInLibraryExplorer(this.libraryExplorer, new SelectedEntryEventArgs(entry));
			}
			else
			{
				//accept a selected folder if no filter or a folder filter is applied, otherwise navigate into it.
				if (entry.IsFolder)
				{
					// A folder is accepted when no type filter is set or when the only filter is
					// Folder. For example, with filters Analysis and InformationLink, Open on a
					// folder moves into it instead.
					if (this.libraryExplorer.VisibleFileTypes.Count == 0 || (this.libraryExplorer.VisibleFileTypes.Count == 1 && this.libraryExplorer.VisibleFileTypes[0].Equals(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Folder))))
					{
						OnEntryDoubleClickInLibraryExplorer(this.libraryExplorer, new SelectedEntryEventArgs(entry));
					}
					else
					{
						// Moving into the folder leaves DialogResult unset, so the dialog stays
						// open. A non-folder entry of an unlisted type reaches neither branch and
						// nothing happens.
						this.libraryExplorer.CurrentFolder = entry;
					}
				}
			}
		}

		/// <summary>
		/// Raises the EntryDoubleClick event of the libraryExplorer.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A SelectedEntryEventArgs that contains the event data.</param>
		private void OnEntryDoubleClickInLibraryExplorer(object sender, SelectedEntryEventArgs e)
		{
			// The information link prompt model takes only information link entries; entries of
			// other types leave it unchanged.
			if (this.informationLinkPromptModel != null && e.SelectedEntry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink)
			{
				this.informationLinkPromptModel.InformationLink = e.SelectedEntry;
			}

			if (this.libraryOpenPromptModel != null)
			{
				// The reload prompt model records the accepted entry whatever its type.
				this.libraryOpenPromptModel.NotLoadedDocumentEntry = e.SelectedEntry;
			}


			// Only files update the saved folder, which the constructor reads to open in the same
			// place next time. prefManager is null when the constructor could not reach the root.
			if (e.SelectedEntry.IsFolder == false)
			{
				if (this.prefManager != null)
				{
					Elteno.Dxp.Application.UserSettings.LibraryUserSettings libraryUserSettings = this.prefManager.GetPreference<Elteno.Dxp.Application.UserSettings.LibraryUserSettings>();
					libraryUserSettings.LastOpenFolderGuid = e.SelectedEntry.ParentId;
					libraryUserSettings.Save();
				}
			}

			// Setting DialogResult closes the modal dialog; every call of this handler ends here,
			// including calls from OnClickOpenButton.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// Raises the SelectedItemChanged event of the libraryExplorerControl.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">An EventArgs that contains the event data.</param>
		private void LibraryExplorerSelectedItemChanged(object sender, System.EventArgs e)
		{
			//Check do permissions allow Ok button to be enabled.

			bool okAllowed = SelectedEntries.Count > 0;

			// The first failing entry disables Open. For example, a single folder with View is
			// allowed, while the same folder selected together with a file is not.
			foreach (Elteno.Dxp.Framework.Library.LibraryEntry entry in this.SelectedEntries)
			{
				//Prevent Ok behavior if selection contains many entries and one of them is a Folder.
				if (entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Folder && this.SelectedEntries.Count > 1)
				{
					okAllowed = false;
					break;
				}

				//Folders or PrimaryDataShare require View only.
				if (entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Folder || entry.ItemType.Type == Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.PrimaryDataShare)
				{
					// Folders and primary data shares need only View; continue skips the Read
					// check for them.
					if ((entry.Permissions & Elteno.Dxp.Framework.Library.Permissions.View) != 0)
					{
						continue;
					}
					else
					{
						okAllowed = false;
						break;
					}
				}

				//Other entries require Load permission.
				if ((entry.Permissions & Elteno.Dxp.Framework.Library.Permissions.Read) == 0)
				{
					// Every other entry type needs the Read bit.
					okAllowed = false;
					break;
				}
			}

			this.openButton.Enabled = okAllowed;

			//Populate details box
			if (this.SelectedEntries.Count == 1 && ((this.SelectedEntries[0].Permissions & Elteno.Dxp.Framework.Library.Permissions.View) != 0))
			{
				this.PopulateDetailsBox(this.SelectedEntries[0]);
			}
			else
			{
				this.detailsTextBox.Text = string.Empty;
				this.pictureBox1.Image = null;
			}
		}

		/// <summary>
		/// Raises the LibraryContentChanged event of the LibraryContentControl.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">An EventArgs that contains the event data.</param>
		private void LibraryExplorerLibraryContentChanged(object sender, System.EventArgs e)
		{
			// The library content changed, so cached details may be stale and are all dropped.
			this.idToDetailsMap.Clear();
		}

		/// <summary>
		/// Raises the SelectedIndexChanged event of the selectVisibleFileTypeControl control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A SelectedIndexEventArgs that contains the event data.</param>
		private void OnSelectedIndexChangedInSelectVisibleFileTypeControl(object sender, SelectedIndexEventArgs e)
		{
			List<InternalLibraryItemType> visibleTypes = new System.Collections.Generic.List<Elteno.Dxp.Framework.Library.InternalLibraryItemType>();

			// Indexes outside 0 to 4 leave the list empty.
			switch (e.SelectedIndex)
			{
				case 0:
					{
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Analysis));
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink));
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.SbdfDataFile));
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.DataConnection));
						break;
					}

				case 1:
					{
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.Analysis));
						break;
					}

				case 2:
					{
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.SbdfDataFile));
						break;
					}

				case 3:
					{
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.InformationLink));
						break;
					}

				case 4:
					{
						visibleTypes.Add(Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get(Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType.DataConnection));
						break;
					}
			}

			// Item types for which Get returned null are dropped before the list reaches the
			// explorer.
			visibleTypes.RemoveAll(t => t == null);
			this.libraryExplorer.VisibleFileTypes = visibleTypes;
		}

		/// <summary>
		/// Raises the PerformSearch event of the searchFieldControl.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A PerformSearchEventArgs that contains the event data.</param>
		private void OnPerformSearchInSearchFieldControl(object sender, PerformSearchEventArgs e)
		{
			// The current folder is read before the search starts, so the search is scoped to the
			// folder shown when it began.
			Elteno.Dxp.Framework.Library.LibraryEntry searchFolder = this.libraryExplorer.CurrentFolder;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.LibraryEntry> searchResults = null;
			Elteno.Dxp.Framework.Library.LibraryException libraryException;
			// The helper reports failure through its result, using the folder title for its
			// messages, instead of letting a LibraryException escape the handler.
			bool OK = LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
				new Elteno.Dxp.Framework.DocumentModel.Executor(() =>
				{
					searchResults = this.GetSearchResults(searchFolder.Id, e.SearchString);
				}), searchFolder.Title, this, out libraryException);

			// A failed search or a null result becomes an empty list, so the explorer always gets
			// a list; the OK flag tells it whether the search succeeded.
			if (!OK || searchResults == null)
			{
				searchResults = new List<Elteno.Dxp.Framework.Library.LibraryEntry>();
			}

			this.libraryExplorer.UpdateSearchResults(searchResults, OK);

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		private void OnClickHelpButton(object sender, System.EventArgs e)
		{
			// Help opens using the file, navigator and keyword that InitializeComponent stored for
			// the form in the help provider.
			System.Windows.Forms.Help.ShowHelp(
				this, 
				this.helpProvider.HelpNamespace, 
				this.helpProvider.GetHelpNavigator(this), 
				this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Handles the Load event of the LibraryOpenDialog control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void LibraryOpenDialog_Load(object sender, System.EventArgs e)
		{
			// Search text specified, set it
			if (this.initialSearch != null)
			{
				// The search field shows the pattern of the search that runs below.
				this.searchFieldControl.SetSearchText(this.initialSearch.SearchPattern);

				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				foreach (Elteno.Dxp.Framework.Library.InternalLibraryItemType visibleType in this.libraryExplorer.VisibleFileTypes)
				{
					// The visible types are added to the caller's SearchParameters object itself,
					// so they remain on it after the search.
					this.initialSearch.AddItemType(visibleType);
				}

				System.Collections.Generic.IList<Elteno.Dxp.Framework.Library.LibraryEntry> searchResults = null;
				Elteno.Dxp.Framework.Library.LibraryException libraryException;
				bool OK = LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
					new Elteno.Dxp.Framework.DocumentModel.Executor(() =>
					{
						// Unlike GetSearchResults, this uses the initial parameters as given, so
						// its EntryIds and MaxResults decide the scope and the limit.
						searchResults = this.libraryManager.Search(this.initialSearch, Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ItemType | Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ExportVersion | Elteno.Dxp.Framework.Library.LibraryEntry.Fields.Permissions);
					}), this.libraryExplorer.CurrentFolder.Title, this, out libraryException);

				// The initial search is not used anymore.
				this.initialSearch = null;
				// Failure is handled as in OnPerformSearchInSearchFieldControl: an empty list with
				// the OK flag passed through.
				if (!OK || searchResults == null)
				{
					searchResults = new List<Elteno.Dxp.Framework.Library.LibraryEntry>();
				}

				this.libraryExplorer.UpdateSearchResults(searchResults, OK);
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}

			// Runs whether or not an initial search was given.
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
		}

		private void SearchFieldControlEnter(object sender, System.EventArgs e)
		{
			// While the search field has focus, there is no accept button, so pressing Enter is
			// not taken by Open.
			this.AcceptButton = null;
		}

		private void SearchFieldControlLeave(object sender, System.EventArgs e)
		{
			// Leaving the search field makes Open the Enter key target again, as set in
			// InitializeComponent.
			this.AcceptButton = this.openButton;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the container is disposed here; controls added to the form are disposed by the
			// base class.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out the controls of the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryOpenDialog));
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.openButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.libraryExplorer = new LibraryExplorer();
			this.selectVisibleFileTypeControl = new SelectVisibleFileTypeControl();
			this.searchFieldControl = new SearchFieldControl();
			this.helpProvider = new DxpHelpProvider();
			this.detailsTextBox = new MultilineTextbox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			this.panel2.SuspendLayout();
			this.SuspendLayout();

			// helpButton
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpProvider.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnClickHelpButton);

			// cancelButton
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.helpProvider.SetHelpKeyword(this.cancelButton, resources.GetString("cancelButton.HelpKeyword"));
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			this.cancelButton.UseVisualStyleBackColor = true;

			// openButton
			resources.ApplyResources(this.openButton, "openButton");
			this.helpProvider.SetHelpKeyword(this.openButton, resources.GetString("openButton.HelpKeyword"));
			this.openButton.Name = "openButton";
			this.helpProvider.SetShowHelp(this.openButton, (bool)resources.GetObject("openButton.ShowHelp"));
			this.openButton.UseVisualStyleBackColor = true;
			this.openButton.Click += new System.EventHandler(this.OnClickOpenButton);

			// panel1
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.libraryExplorer);
			this.panel1.Controls.Add(this.selectVisibleFileTypeControl);
			this.helpProvider.SetHelpKeyword(this.panel1, resources.GetString("panel1.HelpKeyword"));
			this.panel1.Name = "panel1";
			this.helpProvider.SetShowHelp(this.panel1, (bool)resources.GetObject("panel1.ShowHelp"));

			// libraryExplorer
			this.libraryExplorer.AdminMode = false;
			resources.ApplyResources(this.libraryExplorer, "libraryExplorer");
			this.libraryExplorer.DataAccessMode = false;
			this.helpProvider.SetHelpKeyword(this.libraryExplorer, resources.GetString("libraryExplorer.HelpKeyword"));
			this.libraryExplorer.MainApplication = null;
			this.libraryExplorer.MaxSearchResults = DefaultMaxSearchResults;
			this.libraryExplorer.Name = "libraryExplorer";
			this.helpProvider.SetShowHelp(this.libraryExplorer, (bool)resources.GetObject("libraryExplorer.ShowHelp"));
			this.libraryExplorer.EntryDoubleClick += new System.EventHandler<SelectedEntryEventArgs>(this.OnEntryDoubleClickInLibraryExplorer);
			this.libraryExplorer.SelectedItemChanged += new System.EventHandler<System.EventArgs>(this.LibraryExplorerSelectedItemChanged);
			this.libraryExplorer.LibraryContentChanged += new System.EventHandler<System.EventArgs>(this.LibraryExplorerLibraryContentChanged);

			// selectVisibleFileTypeControl
			resources.ApplyResources(this.selectVisibleFileTypeControl, "selectVisibleFileTypeControl");
			this.helpProvider.SetHelpKeyword(this.selectVisibleFileTypeControl, resources.GetString("selectVisibleFileTypeControl.HelpKeyword"));
			this.selectVisibleFileTypeControl.Name = "selectVisibleFileTypeControl";
			this.helpProvider.SetShowHelp(this.selectVisibleFileTypeControl, (bool)resources.GetObject("selectVisibleFileTypeControl.ShowHelp"));
			this.selectVisibleFileTypeControl.SelectedIndexChanged += new System.EventHandler<SelectedIndexEventArgs>(this.OnSelectedIndexChangedInSelectVisibleFileTypeControl);

			// searchFieldControl
			resources.ApplyResources(this.searchFieldControl, "searchFieldControl");
			this.searchFieldControl.DefaultSearchString = Elteno.Dxp.Forms.Properties.Resources.IsSearchDefaultText;
			this.helpProvider.SetHelpKeyword(this.searchFieldControl, resources.GetString("searchFieldControl.HelpKeyword"));
			this.searchFieldControl.Name = "searchFieldControl";
			this.searchFieldControl.ShowClearLink = false;
			this.helpProvider.SetShowHelp(this.searchFieldControl, (bool)resources.GetObject("searchFieldControl.ShowHelp"));
			this.searchFieldControl.PerformSearch += new System.EventHandler<PerformSearchEventArgs>(this.OnPerformSearchInSearchFieldControl);
			this.searchFieldControl.Enter += new System.EventHandler(this.SearchFieldControlEnter);
			this.searchFieldControl.Leave += new System.EventHandler(this.SearchFieldControlLeave);

			// helpProvider
			resources.ApplyResources(this.helpProvider, "helpProvider");

			// detailsTextBox
			this.detailsTextBox.AcceptsReturn = true;
			this.detailsTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.detailsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.detailsTextBox, "detailsTextBox");
			this.helpProvider.SetHelpKeyword(this.detailsTextBox, resources.GetString("detailsTextBox.HelpKeyword"));
			this.detailsTextBox.Name = "detailsTextBox";
			this.detailsTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.detailsTextBox, (bool)resources.GetObject("detailsTextBox.ShowHelp"));
			this.detailsTextBox.TabStop = false;

			// pictureBox1
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;

			// panel2
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Controls.Add(this.detailsTextBox);
			this.panel2.Name = "panel2";

			// LibraryOpenDialog
			this.AcceptButton = this.openButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.searchFieldControl);
			this.Controls.Add(this.openButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MinimizeBox = false;
			this.Name = "LibraryOpenDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.LibraryOpenDialog_Load);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
