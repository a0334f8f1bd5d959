/*
 * Shows library entries in a details list view, either one folder at a time (Open or Save mode) or
 * as search results with an extra path column, and keeps a selection snapshot that a host dialog
 * reads. Folder contents are fetched through the library manager and held in two id-keyed caches,
 * one from folder id to its child list and one from id to entry; delete, edit, refresh and
 * new-folder actions update or drop them. Navigation runs through ActivateEntry, which rebuilds
 * the rows and the breadcrumb strip and raises the navigation events. AdjustFolderPathControl then
 * moves breadcrumb labels that do not fit into a leading drop-down button. Selection changes are
 * debounced by a timer before the snapshot is rebuilt and events fire. The context menu is enabled
 * per selection and permissions, and offers edit, delete, open containing folder, refresh and
 * copy-link actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Panel = System.Windows.Forms.Panel;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// This class provides a UserControl for choosing library entries used to implement the open-save library dialog.
	/// <para>
	/// <see cref="Mode"/> specifies the mode of this explorer. It could be either search or browsing mode.
	/// The entries to be shown is sorted and selected us using the <see cref="SetSearch"/> method and the <see cref="CurrentFolder"/> setter.
	/// The currently selected library entries can be fetched using the <see cref="SelectedEntry"/> and <see cref="SelectedEntries"/> getters.
	/// </para>
	/// <para>
	/// To get access to the currently selected entries use:
	/// <see cref="SelectedEntry"/>
	/// <see cref="SelectedEntries"/>
	/// </para>
	/// <para>To browse the library with the library explorer use:
	/// <see cref="CurrentFolder"/>
	/// <see cref="Mode"/>
	/// <see cref="SetSearch"/>
	/// </para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LibraryExplorer : UserControl
	{
		/// <summary>
		/// Keys into imageList. GetImageKey maps each item type to one of these, and
		/// UpdateColumnHeaderSortIcons looks up the two sort arrow keys by name, so a key must
		/// match the one used when the image was added.
		/// </summary>
		private const string ImageKeyFolder = "folder";
		private const string ImageKeyHomeFolder = "homeFolder";
		private const string ImageKeyDxpFile = "dxpFile";
		private const string ImageKeyInformationLink = "informationLink";
		private const string ImageKeyDataSource = "dataSource";
		private const string ImageKeyConnectionDataSource = "connectiondataSource";
		private const string ImageKeyDataConnection = "dataconnection";
		private const string ImageKeyProcedure = "procedure";
		private const string ImageKeyJoin = "join";
		private const string ImageKeyFilter = "filter";
		private const string ImageKeyColumn = "column";
		private const string ImageKeyDataFunction = "dataFunction";
		private const string ImageKeyColorScheme = "colorScheme";
		private const string ImageKeyDefault = "default";
		private const string ImageKeyEltenoBinaryDataFormat = "sbdf";
		private const string ImageKeyAutomationJob = "asjob";
		private const string ImageKeySortOrderDown = "SortOrderDown";
		private const string ImageKeySortOrderUp = "SortOrderUp";
		/// <summary>
		/// Shared by the list view rows and the column headers. Index 0 is the unkeyed blank image,
		/// so setting a header's ImageIndex to 0 is how a sort arrow is cleared.
		/// </summary>
		private readonly ImageList imageList;
		private bool isAdminMode;
		private bool isDataAccessMode;
		/// <summary>
		/// Text of the row that leads to the parent folder. Several methods recognise that row by
		/// comparing row text or an entry title with BackFolderText rather than by its tag.
		/// </summary>
		private readonly string backFolderText = "..";
		/// <summary>
		/// Folder id to the list of child entries fetched by GetEntries. GetEntries returns the
		/// cached list itself, so removing from it here also changes what later calls see;
		/// ClearFolderCache and ClearSubItemList drop entries to force a reload.
		/// </summary>
		private readonly Dictionary<Guid, List<LibraryEntry>> entryIdToSubItemListMap = new Dictionary<Guid, List<LibraryEntry>>();
		/// <summary>
		/// Every entry seen so far, by id, used for parent lookups in GetParentEntry,
		/// GetFolderPath, GetClosestExistingParentFolder and SetSelectedEntry. Entries are added
		/// only when the id is absent, so the first fetched copy stays until it is removed.
		/// </summary>
		private readonly Dictionary<Guid, LibraryEntry> idToEntryMap = new Dictionary<Guid, LibraryEntry>();
		/// <summary>
		/// Snapshot of the selection. UpdateSelectedEntries rebuilds it from the list view, while
		/// ActivateEntry and PerformDeleteEntries also set it directly, so it can lag the rows by
		/// the timer interval.
		/// </summary>
		private readonly List<LibraryEntry> selectedEntries = new List<LibraryEntry>();
		private readonly string folderSeparatorString = Properties.Resources.FolderSeparator;
		private readonly string searchSeparatorString = Properties.Resources.SearchResultSeparator;
		/// <summary>
		/// Last results given to UpdateSearchResults, kept with their validity flag so that a
		/// change of visible types or an edit can redraw the search view; SetMode clears both when
		/// leaving search.
		/// </summary>
		private IList<LibraryEntry> currentSearchResults;
		private bool isCurrentSearchResultsValid;
		private InternalLibraryManager libraryManager;
		private LibraryEntry currentViewedFolder;
		/// <summary>
		/// Folder shown before the last navigation. The mouse back button returns to it once and
		/// then clears it.
		/// </summary>
		private LibraryEntry lastVisitedFolder;
		private readonly ListViewColumnSorter lvwColumnSorter;
		private bool multiSelectMode;
		private bool allowDelete;
		/// <summary>
		/// Search limit. When the search view holds at least this many rows a note row is appended,
		/// and the hit count in the path bar gets a '&gt;' prefix.
		/// </summary>
		private int maxSearchResults = 100;
		private Mode currentMode;
		/// <summary>
		/// Types that are listed. The VisibleFileTypes setter always adds Folder, so folders stay
		/// listed whatever the caller sets.
		/// </summary>
		private Elteno.Dxp.Internal.Utilities.Collections.Set<InternalLibraryItemType> visibleFileTypes = new Elteno.Dxp.Internal.Utilities.Collections.Set<InternalLibraryItemType>();
		private Elteno.Dxp.Application.AnalysisApplication mainApplication;
		private IContainer components;
		private ListView contentListView;
		private ColumnHeader nameHeader;
		private ColumnHeader descriptionHeader;
		private ColumnHeader ModifiedDateHeader;
		private ColumnHeader ModifiedByHeader;
		private Panel folderPathBorderPanel;
		private ToolStrip folderPathToolStrip;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem editContextMenuItem;
		private ToolStripMenuItem deleteContextmenuItem;
		private ToolStripSeparator separatorContextMenuItem;
		private ToolStripMenuItem openFolderContextMenuItem;
		private ToolStripMenuItem refreshToolStripMenuItem;
		private Panel spaceFixingPanel;
		private ColumnHeader CreatedDateHeader;
		private ColumnHeader CreatedByHeader;
		private ColumnHeader LastAccessedHeader;
		private ColumnHeader SizeHeader;
		/// <summary>
		/// Debounces SelectedIndexChanged: each change restarts the interval, so a burst of changes
		/// while the user drags or types leads to a single UpdateSelectedEntries call.
		/// </summary>
		private System.Windows.Forms.Timer selectedIndexChangedTimer;
		private ToolStripMenuItem copyUrlContextMenuItem;
		private ToolStripMenuItem directMelbeNoUrlToolStripMenuItem;
		private ToolStripMenuItem webPlayerUrlToolStripMenuItem;
		private ToolStripMenuItem serverRedirectPageToolStripMenuItem;
		private ToolStripMenuItem directMelbeNoUrlPathToolStripMenuItem;
		private ToolStripMenuItem directMelbeNoUrlIdentifierToolStripMenuItem;
		private ToolStripMenuItem webPlayerUrlPathToolStripMenuItem;
		private ToolStripMenuItem webPlayerUrlIdentifierToolStripMenuItem;
		private ToolStripMenuItem serverRedirectPagePathToolStripMenuItem;
		private ToolStripMenuItem serverRedirectPageIdentifierToolStripMenuItem;
		private ToolStripMenuItem editConnectionDataSource;
		private ToolStripMenuItem editDataConnection;

		/// <summary>
		/// The entry double click event handler delegate for the <see cref="LibraryExplorer"/> class.
		/// </summary>
		public event EventHandler<SelectedEntryEventArgs> EntryDoubleClick;

		/// <summary>
		/// The entry click event handler delegate for the <see cref="LibraryExplorer"/> class.
		/// </summary>
		public event EventHandler<SelectedEntryEventArgs> EntryClick;

		/// <summary>
		/// The current viewed folder changed event handler delegate for the <see cref="LibraryExplorer"/> class.
		/// </summary>
		public event EventHandler<SelectedEntryEventArgs> CurrentViewedFolderChanged;

		/// <summary>
		/// The selection changed event handler delegate for the <see cref="LibraryExplorer"/> class.
		/// </summary>
		public event EventHandler<EventArgs> SelectedItemChanged;

		/// <summary>
		/// The library content changed event handler delegate for the <see cref="LibraryExplorer"/> class.
		/// </summary>
		public event EventHandler<EventArgs> LibraryContentChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibraryExplorer"/> class.
		/// </summary>
		public LibraryExplorer()
		{
			// InitializeComponent must run first, since everything below configures the list view,
			// headers and menus it creates.
			InitializeComponent();
			imageList = new ImageList();
			imageList.TransparentColor = Color.Transparent;
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			// The blank image is added first and without a key so that it sits at index 0;
			// AdjustColumnWidth and UpdateColumnHeaderSortIcons rely on index 0 meaning no arrow.
			imageList.Images.Add(Properties.Resources.Blank);
			imageList.Images.Add(ImageKeyFolder, Properties.Resources.LibraryFolderClosedSmall);
			imageList.Images.Add(ImageKeyHomeFolder, Properties.Resources.LibraryFolderHome);
			imageList.Images.Add(ImageKeyInformationLink, Properties.Resources.InformationLinkElement);
			imageList.Images.Add(ImageKeyDxpFile, Properties.Resources.LibrarySfsFile);
			imageList.Images.Add(ImageKeyProcedure, Properties.Resources.ProcedureElement);
			imageList.Images.Add(ImageKeyJoin, Properties.Resources.JoinElement);
			imageList.Images.Add(ImageKeyFilter, Properties.Resources.FilterElement);
			imageList.Images.Add(ImageKeyConnectionDataSource, Properties.Resources.ImageKeyConnectionDataSource);
			imageList.Images.Add(ImageKeyDataConnection, Properties.Resources.ImageKeyDataConnection);
			imageList.Images.Add(ImageKeyEltenoBinaryDataFormat, Properties.Resources.ImportSbdf);
			imageList.Images.Add(ImageKeyAutomationJob, Properties.Resources.AutomationJobFile);
			imageList.Images.Add(ImageKeyColumn, Properties.Resources.ImportColumn);
			imageList.Images.Add(ImageKeyDataSource, Properties.Resources.DataSourcesSmall);
			imageList.Images.Add(ImageKeySortOrderDown, Properties.Resources.SortOrderDown);
			imageList.Images.Add(ImageKeySortOrderUp, Properties.Resources.SortOrderUp);
			imageList.Images.Add(ImageKeyDataFunction, Properties.Resources.LibraryIconDataFunction);
			imageList.Images.Add(ImageKeyColorScheme, Properties.Resources.LibraryIconColorScheme);
			imageList.Images.Add(ImageKeyDefault, Properties.Resources.LibraryIconDefault);
			
			contentListView.SmallImageList = imageList;

			// The sorter is attached before any rows exist and starts on the name column
			// ascending; SetMode, SetSearch and column clicks change it later.
			lvwColumnSorter = new ListViewColumnSorter();
			contentListView.ListViewItemSorter = lvwColumnSorter;
			lvwColumnSorter.SortColumn = 0;
			lvwColumnSorter.Order = SortOrder.Ascending;

			// Header tags hold the matching search order column so SetSearch can find the column
			// for a search's OrderBy. The modified-by and created-by headers get no tag and are
			// never matched.
			nameHeader.Tag = SearchParameters.OrderByColumn.Title;
			descriptionHeader.Tag = SearchParameters.OrderByColumn.Description;
			ModifiedDateHeader.Tag = SearchParameters.OrderByColumn.Modified;
			CreatedDateHeader.Tag = SearchParameters.OrderByColumn.Created;
			LastAccessedHeader.Tag = SearchParameters.OrderByColumn.Accessed;
			SizeHeader.Tag = SearchParameters.OrderByColumn.Contentsize;
			
			// Sets initially shown mode to Browsing.
			Mode = Mode.Open;
			// Column widths depend on the control's width, so they are set on Load rather than in
			// the constructor.
			Load += LibraryExplorer_Load;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Column header text can not localized.")]
		private void LibraryExplorer_Load(object sender, EventArgs e)
		{
			AdjustColumnWidth();
		}

		/// <summary>
		/// Gets or sets whether Data Connection nodes are supposed to be shown in the library explorer.
		/// </summary>
		public bool DataAccessMode
		{
			get
			{
				return isDataAccessMode;
			}

			set
			{
				// Read by AdjustContextMenu: only when this is true can the data connection and
				// connection data source edit items become visible.
				isDataAccessMode = value;
			}
		}

		/// <summary>
		/// Gets or sets whether administration mode should be used. Administration mode provides some more choices,
		/// both in the gui and in the library manager.
		/// </summary>
		public bool AdminMode
		{
			get
			{
				return isAdminMode;
			}

			set
			{
				// Turning admin mode off removes the created date, created by and last accessed
				// columns; setting it true leaves the columns as they are. CreateListViewItem adds
				// the matching cells only when isAdminMode is true, so cells line up with columns
				// when this is set before rows are built.
				isAdminMode = value;
				if (!value)
				{
					contentListView.Columns.Remove(CreatedDateHeader);
					contentListView.Columns.Remove(CreatedByHeader);
					contentListView.Columns.Remove(LastAccessedHeader);
				}
			}
		}
		
		/// <summary>
		/// Extra types shown only in search results. PopulateListView accepts an entry in search
		/// mode when it is in either this list or visibleFileTypes.
		/// </summary>
		internal IList<InternalLibraryItemType> VisibleFileTypesOnlyInSearch { get; set; }

		internal IList<InternalLibraryItemType> VisibleFileTypes
		{
			get
			{
				// Returns a read-only copy without the Folder type the setter adds and without
				// nulls, so callers get back only the file types they set.
				var list = new List<InternalLibraryItemType>();
				foreach (InternalLibraryItemType fileType in visibleFileTypes)
				{
					if (fileType.Type != InternalLibraryItemType.KnownType.Folder)
					{
						list.Add(fileType);
					}
				}

				list.RemoveAll((t) => { return t == null; });

				return list.AsReadOnly();
			}

			set
			{
				// A null value means no file types; Folder is added in both cases, so a null
				// leaves a folder-only view.
				visibleFileTypes = (value == null ? new Set<InternalLibraryItemType>() : new Set<InternalLibraryItemType>(value));
				visibleFileTypes.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));

				// The view is redrawn at once in its current mode. In Open mode this waits until a
				// folder has been viewed, because GetEntries validates that its folder is not
				// null; in search mode the stored results are replayed.
				if (currentMode == Mode.Open)
				{
					if (currentViewedFolder != null) 
					{
						PopulateFileBrowserListView();
					}
				}
				else if (currentMode == Mode.Search)
				{
					PopulateSearchResultsListView();
				}
			}
		}

		internal InternalLibraryManager InternalLibraryManager
		{
			get
			{
				return libraryManager;
			}

			set
			{
				libraryManager = value;
			}
		}

		/// <summary>
		/// Gets the entry that is selected in the library explorer.
		/// </summary>
		internal LibraryEntry SelectedEntry
		{
			get
			{
				// First entry of the snapshot or null. After a click the value can lag by the
				// timer interval; SelectedEntriesUpdated forces the pending update.
				return selectedEntries.Count >= 1 ? selectedEntries[0] : null;
			}
		}

		/// <summary>
		/// Gets the entries that is selected in the library explorer.
		/// </summary>
		internal IList<LibraryEntry> SelectedEntries
		{
			get
			{
				// Wrapped in an immutable list so callers cannot change the internal selection.
				return new ImmutableList<LibraryEntry>(selectedEntries);
			}
		}

		internal IList<LibraryEntry> SelectedEntriesUpdated
		{
			get
			{
				// If a debounced selection change is still pending, it is applied now so the
				// result matches the rows selected in the list view.
				if (selectedIndexChangedTimer.Enabled)
				{
					UpdateSelectedEntries();
				}

				return new ImmutableList<LibraryEntry>(selectedEntries);
			}
		}

		/// <summary>
		/// Gets or sets the folder that is currently viewed in the library explorer. If the supplied entry is not a library folder then nothing will happen.
		/// This will also change the selection to match the entry if the entry is in the library explorer.
		/// </summary>
		internal LibraryEntry CurrentFolder
		{
			get
			{
				return currentViewedFolder;
			}

			set
			{
				// Null and non-folders are ignored. A folder is opened through ActivateEntry,
				// which checks read permission first and may show a message instead of navigating.
				if (value != null && value.IsFolder)
				{
					ActivateEntry(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Mode"/> of the <see cref="LibraryExplorer"/>.
		/// </summary>
		internal Mode Mode
		{
			get
			{
				return currentMode;
			}

			set
			{
				SetMode(value);
			}
		}

		/// <summary>
		/// Gets or sets whether multiple library entries can be selected in the user interface control or if only one entry can be
		/// selected at once.
		/// </summary>
		internal bool MultiSelectMode
		{
			get
			{
				return multiSelectMode;
			}

			set
			{
				multiSelectMode = value;
				contentListView.MultiSelect = value;
			}
		}

		/// <summary>
		/// Gets or sets whether it is allowed to delete library entries.
		/// </summary>
		internal bool AllowDelete
		{
			get
			{
				return allowDelete;
			}

			set
			{
				allowDelete = value;
			}
		}

		/// <summary>
		/// Setting for max returned search-results and consequently for max number of rows in list.
		/// </summary>
		public int MaxSearchResults
		{
			get
			{
				return maxSearchResults;
			}

			set
			{
				maxSearchResults = value;
			}
		}

		private string BackFolderText
		{
			get
			{
				// Strips any '*' from the text; all comparisons with row text or entry titles go
				// through this property.
				return backFolderText.Replace("*", string.Empty);
			}
		}

		private LibraryEntry GetRoot()
		{
			LibraryEntry root = null;
			// The root stays null when the library operation does not complete, so callers check
			// for null.
			LibraryUtilities.ExecuteLibraryOperation(() => { root = libraryManager.GetRoot(); });
			return root;
		}

		private void SetMode(Mode mode)
		{
			// Does nothing when the mode is unchanged, which keeps the refresh and open-folder
			// menu items from being added twice.
			if (currentMode != mode)
			{
				currentMode = mode;
				if (mode == Mode.Search)
				{
					// Search sorts by column 1, which is the path column once PopulateListView
					// inserts it. Refresh is taken out of the context menu and open containing
					// folder is put in.
					lvwColumnSorter.SortColumn = 1;
					lvwColumnSorter.Order = SortOrder.Ascending;
					contextMenuStrip.Items.Remove(refreshToolStripMenuItem);
					contextMenuStrip.Items.Add(openFolderContextMenuItem);
				}
				else if (mode == Mode.Open || mode == Mode.Save)
				{
					// Open and Save are treated alike. Leaving search drops the stored results and
					// swaps refresh back in for open containing folder.
					currentSearchResults = null;
					isCurrentSearchResultsValid = false;
					lvwColumnSorter.SortColumn = 0;
					lvwColumnSorter.Order = SortOrder.Ascending;
					contextMenuStrip.Items.Add(refreshToolStripMenuItem);
					contextMenuStrip.Items.Remove(openFolderContextMenuItem);
					// Shows the arrow on column 0 with the current direction; the false argument
					// leaves the direction as set above.
					UpdateColumnHeaderSortIcons(lvwColumnSorter.SortColumn, false);
				}
			}
		}

		private void AdjustContextMenu()
		{
			// Applies any pending selection first so the menu state matches the rows the user
			// right-clicked.
			UpdateSelectedEntries();

			// The '..' row counts as no real selection, so it cannot be edited, deleted or linked.
			var isRealSelectedItem = contentListView.SelectedItems.Count > 0 && contentListView.SelectedItems[0].Text != BackFolderText;
			var isModifiable = SelectedEntry != null && ((SelectedEntry.Permissions & Permissions.Write) != 0);
			var isOpenable = SelectedEntry != null && ((SelectedEntry.Permissions & Permissions.Read) != 0);
			var onlyOneSelected = selectedEntries != null && selectedEntries.Count == 1;
			// An entry carrying a ServerSide property never gets the data access edit items,
			// whatever its type.
			var isServerSide = onlyOneSelected && selectedEntries[0].Properties.ContainsProperty("ServerSide");

			// Edit and delete need exactly one real entry with write permission plus CanModify,
			// which in search mode may call the library. The two data access edit items share the
			// edit item's enabled state.
			editContextMenuItem.Enabled = isRealSelectedItem & isModifiable & onlyOneSelected && CanModify;
			editConnectionDataSource.Enabled = editDataConnection.Enabled = editContextMenuItem.Enabled;
			deleteContextmenuItem.Enabled = isRealSelectedItem & isModifiable & onlyOneSelected && CanModify;
			openFolderContextMenuItem.Enabled = isRealSelectedItem & isOpenable & onlyOneSelected;
			// Refresh is enabled outside search mode; in search mode it has been removed from the
			// menu by SetMode anyway.
			refreshToolStripMenuItem.Enabled = !(currentMode == Mode.Search);

			// Delete is hidden unless allowed. Both data access edit items start hidden and at
			// most one is shown below, chosen by the entry's type.
			deleteContextmenuItem.Visible = allowDelete;
			editDataConnection.Visible = false;
			editConnectionDataSource.Visible = false;

			if (onlyOneSelected && DataAccessMode && !isServerSide)
			{
				if (selectedEntries[0].ItemType.Type.Equals(InternalLibraryItemType.KnownType.DataConnection))
				{
					editDataConnection.Visible = true;
				}
				else if (selectedEntries[0].ItemType.Type.Equals(InternalLibraryItemType.KnownType.ConnectionDataSource))
				{
					editConnectionDataSource.Visible = true;
				}
			}

			if (isRealSelectedItem && onlyOneSelected && MelbeNoLink.IsValidType(SelectedEntry))
			{
				// Web player links are offered only for analysis files. The direct and redirect
				// links apply to any type that MelbeNoLink accepts.
				var isDxp = SelectedEntry != null && SelectedEntry.ItemType.Type == InternalLibraryItemType.KnownType.File;

				// direct url
				copyUrlContextMenuItem.Enabled = true;
				directMelbeNoUrlToolStripMenuItem.Enabled = true;
				directMelbeNoUrlPathToolStripMenuItem.Enabled = true;
				directMelbeNoUrlIdentifierToolStripMenuItem.Enabled = true;

				// webplayer url
				webPlayerUrlToolStripMenuItem.Enabled = isDxp;
				webPlayerUrlPathToolStripMenuItem.Enabled = isDxp;
				webPlayerUrlIdentifierToolStripMenuItem.Enabled = isDxp;

				// redirect url
				serverRedirectPageToolStripMenuItem.Enabled = true;
				serverRedirectPagePathToolStripMenuItem.Enabled = true;
				serverRedirectPageIdentifierToolStripMenuItem.Enabled = true;
			}
			else
			{
				// Any other selection disables the whole copy-link submenu and every item in it.
				copyUrlContextMenuItem.Enabled = false;

				// direct url
				directMelbeNoUrlToolStripMenuItem.Enabled = false;
				directMelbeNoUrlPathToolStripMenuItem.Enabled = false;
				directMelbeNoUrlIdentifierToolStripMenuItem.Enabled = false;

				// webplayer url
				webPlayerUrlToolStripMenuItem.Enabled = false;
				webPlayerUrlPathToolStripMenuItem.Enabled = false;
				webPlayerUrlIdentifierToolStripMenuItem.Enabled = false;

				// redirect url
				serverRedirectPageToolStripMenuItem.Enabled = false;
				serverRedirectPagePathToolStripMenuItem.Enabled = false;
				serverRedirectPageIdentifierToolStripMenuItem.Enabled = false;
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Column header text can not be automatically localized.")]
		private void AdjustColumnWidth()
		{
			if (contentListView.Columns.Count > 0)
			{
				int colIndex = 0;
				// The first three columns get fixed widths of 300, 200 and 120; the rest share the
				// leftover width equally, at least 100 each. Example: a 900 pixel list with eight
				// columns gives (900 - 620) / 5 = 56, raised to 100; with five columns it gives
				// 280 / 2 = 140.
				int[] presetColWidth = new int[] { 300, 200, 120 };
				int totalPresetColWidth = presetColWidth.Sum();
				int totalWidth = contentListView.Width;
				int otherColumnsWidth = Math.Max(100, (totalWidth - totalPresetColWidth) / (contentListView.Columns.Count - presetColWidth.Length));
				foreach (ColumnHeader col in contentListView.Columns)
				{
					if (colIndex < presetColWidth.Length)
					{
						col.Width = presetColWidth[colIndex];
					}
					else
					{
						col.Width = otherColumnsWidth;
						// Columns after the preset ones get the blank image, meaning no sort
						// arrow.
						col.ImageIndex = 0;
					}

					colIndex++;
				}
			}
		}

		private void AdjustFolderPathControl()
		{
			// The Folderpath control is larger than the visible space.
			// Some of the items must be put into the drop down button.
			if (folderPathToolStrip.Items.Count < 1)
			{
				return;
			}

			// Item 0 is the drop-down button that UpdateFolderPathControl always adds first;
			// labels that do not fit go into its drop-down. The last item is the label that ends
			// the path, which this method tries to keep on the strip.
			ToolStripDropDown dropDown = ((ToolStripDropDownButton)folderPathToolStrip.Items[0]).DropDown;
			ToolStripItem item = folderPathToolStrip.Items[folderPathToolStrip.Items.Count - 1];

			// While the last label does not fit, the leading labels are moved into the drop down
			// two at a time, a folder label and its separator. Item 1 is taken each time because
			// removing it shifts the next label into that slot. At least two items must remain for
			// this to continue. An item changes its owner to move: under Mono, an item added to
			// another tool strip's items stays in the items it came from too.
			while (item.IsOnOverflow && folderPathToolStrip.Items.Count > 2)
			{
				folderPathToolStrip.Items[0].Visible = true;
				folderPathToolStrip.Items[1].Owner = dropDown;
				folderPathToolStrip.Items[1].Visible = false;
				folderPathToolStrip.Items[1].Owner = dropDown;
			}

			// When the loop stops with the last label still overflowing, item 1 is moved into the
			// drop-down as well.
			if (item.IsOnOverflow)
			{
				folderPathToolStrip.Items[1].Owner = dropDown;
			}

			// The Folderpath control is shorter than the visible space.
			// A few level should be added from the drop down button.
			if (dropDown.Items.Count > 1)
			{
				// Width needed to bring back the last two drop-down items, a label and its
				// separator, compared with the strip width less padding and every item on it.
				int requiredSize = dropDown.Items[dropDown.Items.Count - 2].Width + dropDown.Items[dropDown.Items.Count - 1].Width;
				int freeSpace = folderPathToolStrip.Bounds.Width - folderPathToolStrip.Padding.Left - folderPathToolStrip.Padding.Right;
				for (int i = 0; i < folderPathToolStrip.Items.Count; i++)
				{
					freeSpace -= folderPathToolStrip.Items[i].Width;
				}

				// With only one pair left in the drop-down, the button is hidden once the pair
				// returns, so its width counts as free space.
				if (dropDown.Items.Count == 2)
				{
					freeSpace += folderPathToolStrip.Items[0].Width;
				}

				if (freeSpace > requiredSize)
				{
					// The last two drop-down items are taken back in turn and inserted at position
					// 1, which restores their original order. Item 2 is made visible again because
					// items were hidden when they were moved out.
					folderPathToolStrip.Items.Insert(1, TakeLastItem(dropDown));
					if (folderPathToolStrip.Items.Count > 2)
					{
						folderPathToolStrip.Items.Insert(1, TakeLastItem(dropDown));
						folderPathToolStrip.Items[2].Visible = true;
					}
				}

				// An empty drop-down means every label fits, so the button is hidden.
				if (dropDown.Items.Count == 0)
				{
					folderPathToolStrip.Items[0].Visible = false;
				}
			}
		}

		/// <summary>
		/// Removes the last item of the drop down and gives it back, to be inserted in the path
		/// (under Mono, an inserted item stays in the items it came from too).
		/// </summary>
		private static ToolStripItem TakeLastItem(ToolStripDropDown dropDown)
		{
			ToolStripItem item = dropDown.Items[dropDown.Items.Count - 1];
			dropDown.Items.Remove(item);
			return item;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Creates a list of items, and to divide this function would not make the flow any clearer.")]
		private void PopulateListView(IList<LibraryEntry> entries)
		{
			// Rebuilds every row for the current mode with layout suspended. The path column is
			// found by its header text, not by its tag.
			contentListView.SuspendLayout();
			contentListView.Items.Clear();
			// Created each call but inserted only in search mode. Its tag is a string, not an
			// order column, so SetSearch never matches it.
			var pathHeader = new ColumnHeader { Tag = "Path" };

			if (currentMode != Mode.Search)
			{
				// Outside search the path column is removed when present. A sort index after it
				// shifts down by one, and sorting by the path column itself falls back to the name
				// column. Example: a sort on column 3 becomes column 2.
				if (contentListView.Columns.Count > 1 && contentListView.Columns[1].Text == Properties.Resources.PathColumnHeader)
				{
					contentListView.Columns.RemoveAt(1);
					if (lvwColumnSorter.SortColumn > 1)
					{
						lvwColumnSorter.SortColumn--;
					}
					else
					{
						lvwColumnSorter.SortColumn = 0;
					}
				}
				// When called from ActivateEntry, the selection holds the folder being opened at
				// this point, so the '..' row is added for any folder but the root.
				if (SelectedEntry != null && !SelectedEntry.IsRoot)
				{
					var backItem = CreateBackFolderListViewItem();
					if (backItem != null)
					{
						contentListView.Items.Add(backItem);
					}
				}

				var listViewItems = new List<ListViewItem>();
				foreach (LibraryEntry entry in entries)
				{
					// Only visible types are listed; the child list in the cache keeps every entry
					// regardless.
					if (visibleFileTypes.Contains(entry.ItemType))
					{
						listViewItems.Add(CreateListViewItem(entry, true));
					}
				}

				contentListView.Items.AddRange(listViewItems.ToArray());
			}
			else
			{
				// In search mode the path column is inserted at index 1 once, and a sort index at
				// or after 1 shifts up so it still names the same column.
				if (contentListView.Columns[1].Text != Properties.Resources.PathColumnHeader)
				{
					pathHeader.Text = Properties.Resources.PathColumnHeader;
					contentListView.Columns.Insert(1, pathHeader);
					if (lvwColumnSorter.SortColumn >= 1)
					{
						lvwColumnSorter.SortColumn++;
					}
				}

				var listViewItems = new List<ListViewItem>();
				foreach (LibraryEntry entry in entries)
				{
					if (visibleFileTypes.Contains(entry.ItemType) || (VisibleFileTypesOnlyInSearch != null && VisibleFileTypesOnlyInSearch.Contains(entry.ItemType)))
					{
						// The root is never listed as a search hit.
						if (!entry.IsRoot)
						{
							listViewItems.Add(CreateListViewItem(entry, true));
						}
					}
				}

				contentListView.Items.AddRange(listViewItems.ToArray());
				// When the hits reach the limit, an italic note row without a Tag is appended.
				// Selecting it makes UpdateSelectedEntries clear the selection.
				if (Mode == Mode.Search && contentListView.Items.Count >= maxSearchResults)
				{
					contentListView.Items.Add(CreateSearchNoteListViewItem());
				}
			}

			// sort the new items
			contentListView.Sort();
			contentListView.ResumeLayout();
			// EntryClick with a null entry tells listeners the rows were rebuilt and nothing is
			// chosen.
			if (EntryClick != null)
			{
				EntryClick(this, new SelectedEntryEventArgs(null));
			}
		}

		private void PopulateFileBrowserListView()
		{
			PopulateListView(GetCurrentEntries());
		}

		private void PopulateSearchResultsListView()
		{
			// Replays the stored results; UpdateSearchResults reads their count, so results must
			// have been set before this runs.
			UpdateSearchResults(currentSearchResults, isCurrentSearchResultsValid);
		}

		private ListViewItem CreateListViewItem(LibraryEntry entry, bool includeInformation)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			// Cells are built in the same order as the columns present: title, path in search
			// mode, description, modified date, modified by, the three admin cells in admin mode,
			// then size. Each cell is named after its order column.
			var titleColumn = new ListViewItem.ListViewSubItem(null, entry.DisplayName, contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			titleColumn.Name = SearchParameters.OrderByColumn.Title.ToString();
			ListViewItem.ListViewSubItem pathColumn = null;
			if (currentMode == Mode.Search)
			{
				pathColumn = new ListViewItem.ListViewSubItem(null, entry.Path, contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
				pathColumn.Name = "Path";
			}

			var descriptionColumn = new ListViewItem.ListViewSubItem(null, entry.Description, contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			descriptionColumn.Name = SearchParameters.OrderByColumn.Description.ToString();
			var modifiedDateColumn = new ListViewItem.ListViewSubItem(null, Elteno.Dxp.Data.DataType.DateTime.Formatter.Format(entry.ModifiedDate), contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			// Date cells keep the raw DateTime in Tag beside the formatted text.
			modifiedDateColumn.Tag = entry.ModifiedDate;
			modifiedDateColumn.Name = SearchParameters.OrderByColumn.Modified.ToString();
			var modifiedByColumn = new ListViewItem.ListViewSubItem(null, entry.ModifiedByDisplayName, contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			modifiedByColumn.Name = "ModifiedBy";
			var createdDateColumn = new ListViewItem.ListViewSubItem(null, Elteno.Dxp.Data.DataType.DateTime.Formatter.Format(entry.CreatedDate), contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			createdDateColumn.Tag = entry.CreatedDate;
			createdDateColumn.Name = SearchParameters.OrderByColumn.Created.ToString();
			var createdByColumn = new ListViewItem.ListViewSubItem(null, entry.CreatedByDisplayName, contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			createdByColumn.Name = "CreatedBy";
			// An accessed date of DateTime.MinValue is shown as empty.
			var accessedDateColumn = new ListViewItem.ListViewSubItem(
				null, entry.AccessedDate == DateTime.MinValue ? string.Empty : Elteno.Dxp.Data.DataType.DateTime.Formatter.Format(entry.AccessedDate), contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			accessedDateColumn.Tag = entry.AccessedDate;
			accessedDateColumn.Name = SearchParameters.OrderByColumn.Accessed.ToString();

			// Folders show no size and tag it as 0; other types show a converted byte size and
			// keep the raw size in Tag.
			var sizeColumn = new ListViewItem.ListViewSubItem(
				null, entry.ItemType.Type != InternalLibraryItemType.KnownType.Folder ? Internal.Utilities.ByteMeasureConverter.Convert(entry.Size) : string.Empty, contentListView.ForeColor, contentListView.BackColor, contentListView.Font);
			sizeColumn.Tag = entry.ItemType.Type != InternalLibraryItemType.KnownType.Folder ? entry.Size : 0;
			sizeColumn.Name = SearchParameters.OrderByColumn.Contentsize.ToString();

			// With includeInformation false only title, path and size keep their text. The '..'
			// row is built this way from the parent folder.
			if (!includeInformation)
			{
				descriptionColumn.Text = string.Empty;
				modifiedDateColumn.Text = string.Empty;
				modifiedByColumn.Text = string.Empty;
				createdDateColumn.Text = string.Empty;
				createdByColumn.Text = string.Empty;
				accessedDateColumn.Text = string.Empty;
			}

			var listViewItems = new List<ListViewItem.ListViewSubItem>();
			listViewItems.Add(titleColumn);
			if (currentMode == Mode.Search)
			{
				listViewItems.Add(pathColumn);
			}

			listViewItems.AddRange(new[] { descriptionColumn, modifiedDateColumn, modifiedByColumn });
			if (isAdminMode)
			{
				listViewItems.AddRange(new[] { createdDateColumn, createdByColumn, accessedDateColumn });
			}

			listViewItems.Add(sizeColumn);
			// The row keeps the entry in Tag and its id string as Name; PerformDeleteEntries
			// removes rows by that key.
			return new ListViewItem(listViewItems.ToArray(), GetImageKey(entry))
			{
				Tag = entry,
				Name = entry.IdAsString,
				ToolTipText = entry.DisplayName
			};
		}

		private ListViewItem CreateBackFolderListViewItem()
		{
			// Built from the viewed folder's parent; null when the parent cannot be found, in
			// which case no '..' row is shown.
			LibraryEntry parentEntry = GetParentEntry(currentViewedFolder);
			if (parentEntry == null)
			{
				return null;
			}

			var item = CreateListViewItem(parentEntry, false);
			// Only the text changes: Tag stays the parent entry, so activating the row opens the
			// parent folder.
			item.Text = BackFolderText;
			return item;
		}

		[SuppressMessage("Microsoft.Design", "CA1031", Justification = "Ignores any errors, even if it should not be viewed.")]
		private static ListViewItem CreateSearchNoteListViewItem()
		{
			// Has no Tag, so activation ignores it and selection code clears the selection when it
			// is picked.
			var listViewItem = new ListViewItem(Properties.Resources.SearchResultNoteShort);
			var font = new Font(listViewItem.Font.FontFamily, listViewItem.Font.Size, FontStyle.Italic);
			listViewItem.Font = font;
			return listViewItem;
		}

		private static string GetImageKey(LibraryEntry entry)
		{
			// Maps the item type to an image key; any type not listed, such as Value, gets the
			// default icon.
			switch (entry.ItemType.Type)
			{
				case InternalLibraryItemType.KnownType.Folder:
					// A folder whose type display name is HOME, in any letter case, gets the home
					// folder icon.
					if ("HOME".Equals(entry.ItemType.DisplayName, System.StringComparison.OrdinalIgnoreCase))
						return ImageKeyHomeFolder;
					return ImageKeyFolder;
				case InternalLibraryItemType.KnownType.File:
					return ImageKeyDxpFile;
				case InternalLibraryItemType.KnownType.InformationLink:
					return ImageKeyInformationLink;
				case InternalLibraryItemType.KnownType.Column:
					return ImageKeyColumn;
				case InternalLibraryItemType.KnownType.Filter:
					return ImageKeyFilter;
				case InternalLibraryItemType.KnownType.Join:
					return ImageKeyJoin;
				case InternalLibraryItemType.KnownType.Procedure:
					return ImageKeyProcedure;
				case InternalLibraryItemType.KnownType.DataSource:
					return ImageKeyDataSource;
				case InternalLibraryItemType.KnownType.DataFunction:
					return ImageKeyDataFunction;
				case InternalLibraryItemType.KnownType.ConnectionDataSource:
					return ImageKeyConnectionDataSource;
				case InternalLibraryItemType.KnownType.EltenoBinaryDataFormat:
					return ImageKeyEltenoBinaryDataFormat;
				case InternalLibraryItemType.KnownType.AutomationServicesJob:
					return ImageKeyAutomationJob;
				case InternalLibraryItemType.KnownType.DataConnection:
					return ImageKeyDataConnection;
				case InternalLibraryItemType.KnownType.ColorScheme:
					return ImageKeyColorScheme;
				default:
					return ImageKeyDefault;
			}
		}

		private List<LibraryEntry> GetCurrentEntries()
		{
			return GetEntries(currentViewedFolder);
		}

		private List<LibraryEntry> GetEntries(LibraryEntry folderEntry)
		{
			// Returns the cached child list when present, otherwise fetches and caches it. A
			// non-folder gives a new empty list that is not cached.
			Robustness.ValidateArgumentNotNull("folderEntry", folderEntry);
			if (!folderEntry.IsFolder)
			{
				return new List<LibraryEntry>();
			}

			// Populate folder content.
			var subItems = new List<LibraryEntry>();
			if (entryIdToSubItemListMap.ContainsKey(folderEntry.Id))
			{
				// The cached list itself is returned, not a copy, so later removals in
				// PerformDeleteEntries show up in it.
				subItems = entryIdToSubItemListMap[folderEntry.Id];
			}
			else
			{
				IList<LibraryEntry> items = null;
				LibraryException exception;

				// Fetches every type the administrator show-all operation allows; PopulateListView
				// filters by visible types afterwards.
				if (!LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
					() => { items = libraryManager.ListSubItems(folderEntry, libraryManager.GetTypesForOperation("client.administrator.show.all"), LibraryEntry.Fields.None); },
					folderEntry.Title, this, out exception))
				{
					if (exception != null)
					{
						// On missing permission or a missing folder, the view moves to the nearest
						// existing ancestor and that folder's contents are returned instead.
						// SetClosestExistingParentFolder navigates through ActivateEntry, so the
						// list is rebuilt along the way.
						if (exception.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions || exception.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
						{
							return GetEntries(SetClosestExistingParentFolder(folderEntry));
						}
					}
				}

				// When the fetch failed for any other reason, items stays null, nothing is cached
				// and an empty list is returned, so the next call tries the library again.
				if (items != null)
				{
					foreach (LibraryEntry entry in items)
					{
						subItems.Add(entry);

						if (!idToEntryMap.ContainsKey(entry.Id))
						{
							idToEntryMap.Add(entry.Id, entry);
						}
					}

					entryIdToSubItemListMap.Add(folderEntry.Id, subItems);
				}
			}

			return subItems;
		}

		private void ActivateEntry(LibraryEntry entry)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			// Without read permission nothing changes. The message names the entry by its library
			// path, or by its title when the path lookup throws.
			if ((entry.Permissions & Permissions.Read) == 0)
			{
				var entryPath = entry.Title;
				try
				{
					entryPath = libraryManager.IdToPath(entry.Id);
				}
				catch (LibraryException) {}

				ShowMessage(Properties.Resources.InsufficientPermissionsTitle, string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.InsufficientPermissionsMessage, entryPath));
				return;
			}

			// Opening anything from the search view leaves search mode first, so the rows are
			// rebuilt as a folder view with the path column removed.
			if (currentMode == Mode.Search)
			{
				SetMode(Mode.Open);
			}

			selectedEntries.Clear();

			// An entry titled like the '..' row is reloaded from the library and is not added to
			// the selection; any other entry becomes the selection before the view changes.
			if (entry.Title == BackFolderText)
			{
				LibraryUtilities.ExecuteLibraryOperationSilent(() => { entry = InternalLibraryManager.GetEntry(entry.Id, LibraryEntry.Fields.ParentId); });
			}
			else
			{
				selectedEntries.Add(entry);
			}

			// A null entry clears the rows and the path bar; lastVisitedFolder still records the
			// previous folder.
			if (entry == null)
			{
				lastVisitedFolder = currentViewedFolder;
				PopulateListView(new List<LibraryEntry>());
				UpdateFolderPathControl(new List<ToolStripLabel>());
				return;
			}
			else if (entry.IsFolder)
			{
				// For a folder: the previous folder is kept for the mouse back button, the new
				// folder's contents and path are shown, and the selection is cleared so nothing
				// inside it is selected.
				lastVisitedFolder = currentViewedFolder;
				currentViewedFolder = entry;
				PopulateFileBrowserListView();
				UpdateFileBrowserFolderPath();
				selectedEntries.Clear();
				if (CurrentViewedFolderChanged != null)
				{
					CurrentViewedFolderChanged(this, new SelectedEntryEventArgs(entry));
				}
			}
			else if (EntryDoubleClick != null)
			{
				EntryDoubleClick(this, new SelectedEntryEventArgs(entry));
			}

			if (SelectedItemChanged != null)
			{
				SelectedItemChanged(this, EventArgs.Empty);
			}
			System.Windows.Forms.Cursor.Current = Cursors.Default;
		}

		private void PerformDeleteEntry(LibraryEntry entryToDelete)
		{
			PerformDeleteEntries(new[] { entryToDelete });
		}

		private void PerformDeleteEntries(IList<LibraryEntry> entriesToDelete)
		{
			// Empty input does nothing. One entry gets a type-specific confirmation; several get a
			// single confirmation that states their count.
			if (entriesToDelete.Count == 0)
				return;

			LibraryException libraryException;

			if (entriesToDelete.Count == 1)
			{
				if (!ConfirmDelete(entriesToDelete[0]))
				{
					return;
				}
			}
			else
			{
				var title = Properties.Resources.LibraryDeleteMultipleTitle;
				var message = string.Format(CultureInfo.InvariantCulture,
					Properties.Resources.LibraryDeleteMultiple, entriesToDelete.Count);

				if (MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, Elteno.Dxp.Forms.Framework.Utilities.MessageBoxUtilities.GetMessageBoxOptions(this)) != DialogResult.Yes)
				{
					return;
				}
			}

			var idsToDelete = new List<Guid>();
			foreach (LibraryEntry entry in entriesToDelete)
			{
				idsToDelete.Add(entry.Id);
			}

			bool result = false;
			// First tries TryDelete. When the helper reports failure, missing permission moves the
			// view up to an existing folder; in every failure case the method stops there.
			if (
				!LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
					() => { result = libraryManager.TryDelete(idsToDelete); }, CurrentFolder.Title, this, out libraryException))
			{
				if (libraryException != null)
				{
					if (libraryException.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions)
					{
						SetClosestExistingParentFolder(CurrentFolder);
					}
				}

				return;
			}

			// When TryDelete returns false, the items depending on any of the ids are searched. If
			// there are any, the user must confirm them in a dialog before Delete is called.
			if (!result)
			{
				var searchParameters = new SearchParameters();
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.File));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Column));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Filter));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Join));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Procedure));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.EltenoBinaryDataFormat));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.ConnectionDataSource));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Value));
				// Up to 1000 dependants of these types are listed.
				searchParameters.MaxResults = 1000;
				var query = new StringBuilder();
				// Builds one query with the ids joined by OR. Example: two ids a and b give
				// depends_on(ITEM_ID::a OR ITEM_ID::b).
				query.Append("depends_on(");
				bool first = true;
				foreach (var id in idsToDelete)
				{
					if (first)
						first = false;
					else
						query.Append(" OR ");
					query.Append("ITEM_ID::");
					query.Append(id.ToString());
				}
				query.Append(')');
				searchParameters.SearchPattern = query.ToString();

				List<LibraryEntry> dependencies = new List<LibraryEntry>();
				// A failed search or a declined dialog ends the method without deleting anything.
				if (!LibraryUtilities.ExecuteLibraryOperation(() => { dependencies = InternalLibraryManager.Search(searchParameters, LibraryEntry.Fields.Title); }))
				{
					return;
				}

				if (dependencies.Count > 0)
				{
					var dialog = new LibraryDeleteWithDependencies(dependencies);
					if (dialog.ShowDialog(ParentForm) != DialogResult.Yes)
					{
						return;
					}
				}

				if (!LibraryUtilities.ExecuteLibraryOperation(() => { libraryManager.Delete(idsToDelete); }))
				{
					return;
				}
			}

			// After deletion each entry leaves its parent's cached list, the id cache and, with
			// its folder subtree, the child list cache, and its row is removed. A parent lookup
			// that throws falls back to the root; with no parent found, the entry's caches are
			// left as they are.
			foreach (LibraryEntry entryToDelete in entriesToDelete)
			{
				LibraryEntry parentEntry;
				try
				{
					parentEntry = GetParentEntry(entryToDelete);
				}
				catch (LibraryException)
				{
					parentEntry = GetRoot();
				}
				if (parentEntry != null)
				{
					if (entryIdToSubItemListMap.ContainsKey(parentEntry.Id))
					{
						entryIdToSubItemListMap[parentEntry.Id].RemoveAll((LibraryEntry entry) => { return entry.Id == entryToDelete.Id; });
					}

					if (idToEntryMap.ContainsKey(entryToDelete.Id))
					{
						idToEntryMap.Remove(entryToDelete.Id);
					}

					ClearSubItemList(entryToDelete.Id);
					contentListView.Items.RemoveByKey(entryToDelete.IdAsString);
					// The selection becomes the viewed folder after each removal.
					selectedEntries.Clear();
					selectedEntries.Add(currentViewedFolder);
				}
			}

			if (SelectedItemChanged != null)
			{
				SelectedItemChanged(this, EventArgs.Empty);
			}

			// The viewed folder's cache is dropped, which raises LibraryContentChanged; outside
			// admin mode the folder is then reloaded from the library.
			ClearFolderCache(currentViewedFolder.Id);
			if (!isAdminMode)
			{
				UpdateFileBrowser();
			}
		}

		private void ClearSubItemList(Guid parentEntryId)
		{
			// Acts only when the entry's children are cached. A folder search keyed on the entry's
			// id is run, the cached list of every folder it returns is dropped, then the entry's
			// own.
			if (entryIdToSubItemListMap.ContainsKey(parentEntryId))
			{
				List<LibraryEntry> branch = new List<LibraryEntry>();
				LibraryUtilities.ExecuteLibraryOperation(
					() =>
						{
							var searchParameters = new SearchParameters();
							searchParameters.AddEntryId(parentEntryId);
							searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
							branch = libraryManager.Search(searchParameters, LibraryEntry.Fields.None);
						});

				foreach (LibraryEntry entry in branch)
				{
					entryIdToSubItemListMap.Remove(entry.Id);
				}

				entryIdToSubItemListMap.Remove(parentEntryId);
			}
		}

		private bool ConfirmDelete(LibraryEntry entryToDelete)
		{
			Robustness.ValidateArgumentNotNull("entryToDelete", entryToDelete);
			string messageConstant;
			string titleConstant;
			// Picks a message and title by item type, with a generic pair for other types. The
			// message is formatted with the display name, and true is returned only for Yes.
			switch (entryToDelete.ItemType.Type)
			{
				case InternalLibraryItemType.KnownType.File:
					messageConstant = Properties.Resources.LibraryDeleteFile;
					titleConstant = Properties.Resources.LibraryDeleteFileDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.Folder:
					messageConstant = Properties.Resources.LibraryDeleteFolder;
					titleConstant = Properties.Resources.LibraryDeleteFolderDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.Column:
					messageConstant = Properties.Resources.LibraryDeleteColumn;
					titleConstant = Properties.Resources.LibraryDeleteColumnDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.Filter:
					messageConstant = Properties.Resources.LibraryDeleteFilter;
					titleConstant = Properties.Resources.LibraryDeleteFilterDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.Join:
					messageConstant = Properties.Resources.LibraryDeleteJoin;
					titleConstant = Properties.Resources.LibraryDeleteJoinDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.Procedure:
					messageConstant = Properties.Resources.LibraryDeleteProcedure;
					titleConstant = Properties.Resources.LibraryDeleteProcedureDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.EltenoBinaryDataFormat:
					messageConstant = Properties.Resources.LibraryDeleteDataFile;
					titleConstant = Properties.Resources.LibraryDeleteDataFileTitle;
					break;
				case InternalLibraryItemType.KnownType.InformationLink:
					messageConstant = Properties.Resources.LibraryDeleteInformationLink;
					titleConstant = Properties.Resources.LibraryDeleteInformationLinkDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.DataSource:
					messageConstant = Properties.Resources.LibraryDeleteDataSource;
					titleConstant = Properties.Resources.LibraryDeleteDataSourceDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.DataFunction:
					messageConstant = Properties.Resources.LibraryDeleteDataFunction;
					titleConstant = Properties.Resources.LibraryDeleteDataFunctionDialogTitle;
					break;
				case InternalLibraryItemType.KnownType.ColorScheme:
					messageConstant = Properties.Resources.LibraryDeleteColorScheme;
					titleConstant = Properties.Resources.LibraryDeleteColorSchemeDialogTitle;
					break;
				default:
					messageConstant = Properties.Resources.LibraryDeleteItem;
					titleConstant = Properties.Resources.LibraryDeleteItemDialogTitle;
					break;
			}

			var message = string.Format(CultureInfo.InvariantCulture, messageConstant, entryToDelete.DisplayName);

			return MessageBox.Show(message, titleConstant, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, Elteno.Dxp.Forms.Framework.Utilities.MessageBoxUtilities.GetMessageBoxOptions(this)) == DialogResult.Yes;
		}

		private List<ToolStripLabel> GetFolderPath(LibraryEntry folder)
		{
			// Builds breadcrumb labels from root to folder. It walks up through parents, taking
			// each from the id cache or else the library, collecting entries child first, and then
			// reads the list backwards.
			IList<LibraryEntry> entries = new List<LibraryEntry>();
			var path = new List<ToolStripLabel>();
			// Set when the walk reaches the root through the parents.
			bool rootNotVisibleInPath = false;

			entries.Add(folder);
			LibraryEntry parentEntry;
			for (LibraryEntry e = folder; e != null && !e.IsRoot; e = parentEntry)
			{
				if (!idToEntryMap.TryGetValue(e.ParentId, out parentEntry))
				{
					// A parent missing from the cache is fetched with TryGetEntry and cached; a
					// null result ends the walk because e becomes null.
					parentEntry = libraryManager.TryGetEntry(e.ParentId, LibraryEntry.Fields.ParentId);
					if (parentEntry != null)
					{
						if (!idToEntryMap.ContainsKey(parentEntry.Id))
						{
							idToEntryMap.Add(parentEntry.Id, parentEntry);
						}
					}
				}

				if (parentEntry != null)
				{
					if (parentEntry.IsRoot)
					{
						rootNotVisibleInPath = true;
					}

					entries.Add(parentEntry);
				}
			}

			// The root visibility in the folder path is manipulated by this code.
			// If the root is not reached through the parents, it is placed first followed by a gap marker.
			if (!rootNotVisibleInPath)
			{
				LibraryEntry root = GetRoot();
				if (root != null)
				{
					entries.Add(null);
					entries.Add(root);
				}
			}

			// Reads from root to folder, adding a separator after each label. A null marks the gap
			// and becomes a plain '...' label. Example: folder C in A/B with the root reached
			// gives Root, sep, A, sep, B, sep, C; if the walk stopped at B it gives Root, sep,
			// ..., sep, B, sep, C.
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				ToolStripLabel label;
				if (entries[i] == null)
				{
					label = new ToolStripLabel("...");
					label.IsLink = false;
					path.Add(label);
				}
				else
				{
					// & is excape char in Tool Strips.
					label = new ToolStripLabel(TextHelper.EscapeAmpersands(entries[i].DisplayName));
					label.IsLink = true;
					label.Tag = entries[i];
					path.Add(label);
					// The folder's own label is plain text and ends the path, so no separator
					// follows it. For the root the entries are root, gap, root, and the first
					// label read ends the path, leaving the single root label.
					if (entries[i].Id == folder.Id || folder.IsRoot)
					{
						label.IsLink = false;
						break;
					}
				}

				var sep = new ToolStripLabel(folderSeparatorString);
				sep.IsLink = false;
				path.Add(sep);
			}

			return path;
		}

		/// <summary>
		/// Moves the explorer to the closest existing parent folder of the supplied folder.
		/// </summary>
		/// <param name="folder">The folder to start from.</param>
		/// <returns>The folder that is now viewed.</returns>
		public LibraryEntry SetClosestExistingParentFolder(LibraryEntry folder)
		{
			LibraryEntry closestFolder = GetClosestExistingParentFolder(folder);
			// The cache is cleared before navigating so the folder's contents are fetched again
			// from the library.
			ClearFolderCache(closestFolder.Id);
			CurrentFolder = closestFolder;
			return closestFolder;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Hiding all errors from LibraryManager.")]
		private LibraryEntry GetClosestExistingParentFolder(LibraryEntry folder)
		{
			// Walks up from the folder's parent until TryGetEntry finds an entry. A missing parent
			// is skipped by using the cached entry's ParentId. The root is returned when no cached
			// entry exists, on ArgumentNullException, or after eleven lookups; an empty parent id
			// ends the walk with the last value of folder.
			bool parentExists = false;
			var parentId = folder.ParentId;
			int c = 0; // To avoid endless loop
			while (!parentExists && parentId != Guid.Empty)
			{
				if (c++ > 10)
				{
					return libraryManager.GetRoot();
				}

				try
				{
					// folder is overwritten on each lookup, so it holds the latest result or null.
					folder = libraryManager.TryGetEntry(parentId, LibraryEntry.Fields.DisplayName);
					if (folder != null)
					{
						parentExists = true;
					}
					else
					{
						LibraryEntry entry;
						if (idToEntryMap.TryGetValue(parentId, out entry))
						{
							parentId = entry.ParentId;
						}
						else
						{
							return libraryManager.GetRoot();
						}
					}
				}
				catch (LibraryException)
				{
					// A LibraryException retries with the parent id of the folder variable; the
					// counter bounds the retries.
					parentId = folder.ParentId;
				}
				catch (ArgumentNullException)
				{
					return libraryManager.GetRoot();
				}
			}

			return folder;
		}

		private void UpdateFileBrowserFolderPath()
		{
			// Without a viewed folder the path bar is emptied.
			var path = new List<ToolStripLabel>();
			if (currentViewedFolder != null)
			{
				path = GetFolderPath(currentViewedFolder);
			}

			UpdateFolderPathControl(path);
		}

		private void UpdateFolderPathControl(List<ToolStripLabel> path)
		{
			// Clears the strip and puts a hidden '...' drop-down button first, where
			// AdjustFolderPathControl puts labels that do not fit. Every label gets the click
			// handler; each Add fires ItemAdded, which runs a fit pass outside search mode.
			folderPathToolStrip.Items.Clear();
			var dropDownButton = new ToolStripDropDownButton("...");
			dropDownButton.DropDown = new ToolStripDropDown();
			dropDownButton.Visible = false;
			folderPathToolStrip.Items.Add(dropDownButton);
			foreach (ToolStripItem item in path)
			{
				item.Click += OnFolderLinkClicked;
				folderPathToolStrip.Items.Add(item);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Folder separator text can not be localized.")]
		private void UpdateSearchFolderPath(LibraryEntry lastViewedFolder, int hits)
		{
			var path = new List<ToolStripLabel>();
			// Search path: a link back to the folder viewed when the search ran, a separator, then
			// either a result summary or a note that the expression is not valid.
			var backLabel = new ToolStripLabel(Properties.Resources.BackToLibraryFolder);
			backLabel.IsLink = true;
			backLabel.Tag = lastViewedFolder;
			path.Add(backLabel);
			var sep = new ToolStripLabel(searchSeparatorString);
			sep.IsLink = false;
			path.Add(sep);
			if (isCurrentSearchResultsValid)
			{
				// The root is shown by the library title without '*'; any other folder by its
				// display name.
				string folder = lastViewedFolder.IsRoot ? LibraryEntry.CreateValidTitle(Properties.Resources.LibraryTitle.Replace("*", string.Empty)) : lastViewedFolder.DisplayName;
				// Hit counts at or above the limit get '>'. Example: with a limit of 100, 100 hits
				// show as '>100' and 99 as '99'.
				var hitsString = hits >= maxSearchResults ? ">" + hits.ToString(CultureInfo.InvariantCulture) : hits.ToString(CultureInfo.InvariantCulture);
				var label = new ToolStripLabel(Localization.FormatInvariant(Properties.Resources.SearchResultsFolder, folder, hitsString));
				label.IsLink = false;
				path.Add(label);
			}
			else
			{
				var label = new ToolStripLabel(Properties.Resources.Library_TheSearchExpressionIsNotValid);
				label.IsLink = false;
				path.Add(label);
			}

			UpdateFolderPathControl(path);
		}

		private void ShowMessage(string title, string message)
		{
			MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, Elteno.Dxp.Forms.Framework.Utilities.MessageBoxUtilities.GetMessageBoxOptions(this));
		}

		/// <summary>
		/// Sets the current search parameters for this library explorer. The explorer is switched to search mode
		/// and the sort order of the search parameters is applied to the matching column.
		/// </summary>
		/// <param name="searchParameters">The search parameters.</param>
		internal void SetSearch(SearchParameters searchParameters)
		{
			if (searchParameters == null)
			{
				// A null argument leaves mode and sort unchanged.
				return;
			}			

			SetMode(Mode.Search);

			// The first column whose tag equals the order column becomes the sort column, in the
			// requested direction; no match leaves the sorter as it was. If the path column is
			// inserted later, PopulateListView shifts this index up by one so it still points at
			// the same column.
			if (searchParameters.OrderBy != SearchParameters.OrderByColumn.NotSet)
			{
				for (int idx = 0; idx < contentListView.Columns.Count; idx++)
				{
					if (searchParameters.OrderBy.Equals(contentListView.Columns[idx].Tag))
					{
						lvwColumnSorter.SortColumn = idx;
						switch (searchParameters.SortDirection)
						{
							case SearchParameters.Direction.Ascending:
								lvwColumnSorter.Order = SortOrder.Ascending;
								break;
							case SearchParameters.Direction.Descending:
								lvwColumnSorter.Order = SortOrder.Descending;
								break;
							default:
								lvwColumnSorter.Order = SortOrder.None;
								break;
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes an entry and all sub items of this entry from the cache.
		/// This is usefull when contents of a folder has been changed and the cash must be updated.
		/// </summary>
		/// <param name="folderId"> The id of the parent folder.</param>
		internal void ClearFolderCache(Guid folderId)
		{
			// Drops the cached child list of the folder and, recursively, of every entry in it,
			// then removes the folder from the id cache. Each visited id, files included, leaves
			// the id cache, and LibraryContentChanged fires once per visited id. Example: a folder
			// with three cached children raises the event four times.
			if (entryIdToSubItemListMap.ContainsKey(folderId))
			{
				List<LibraryEntry> list;
				entryIdToSubItemListMap.TryGetValue(folderId, out list);
				entryIdToSubItemListMap.Remove(folderId);
				foreach (LibraryEntry entry in list)
				{
					ClearFolderCache(entry.Id);
				}
			}

			if (idToEntryMap.ContainsKey(folderId))
			{
				idToEntryMap.Remove(folderId);
			}

			EventHandler<EventArgs> handler = LibraryContentChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clears the folder cache and update the library view.
		/// </summary>
		/// <param name="savedEntryParentId">Id of the parent folder to saved item.</param>
		/// <exception cref="LibraryException">If accessing library entries fails.</exception>
		internal void RefreshFolder(Guid savedEntryParentId)
		{
			// The parent of the saved item is cleared separately only when it differs from the
			// viewed folder, which RefreshFolder clears anyway; an empty id skips this step. The
			// viewed folder is read here, so it must be set.
			if (Guid.Empty != savedEntryParentId && savedEntryParentId != currentViewedFolder.Id)
			{
				ClearFolderCache(savedEntryParentId);
			}

			RefreshFolder();
		}

		/// <summary>
		/// Clears the folder cache and update the library view.
		/// </summary>
		/// <exception cref="LibraryException">If accessing library entries fails.</exception>
		internal void RefreshFolder()
		{
			// Without a viewed folder nothing happens.
			if (currentViewedFolder != null)
			{
				ClearFolderCache(currentViewedFolder.Id);
				UpdateFileBrowser();
			}
		}

		/// <summary>
		/// Updates the file browser. The content of the <see cref="CurrentFolder"/> is refreshed.
		/// </summary>
		/// <exception cref="LibraryException">If accessing library entries fails.</exception>
		internal void UpdateFileBrowser()
		{
			// Re-activates the viewed folder, which rebuilds rows and path, raises the navigation
			// events and sets lastVisitedFolder to the same folder.
			ActivateEntry(currentViewedFolder);
		}

		/// <summary>
		///	Updates the search results. The search results is refreshed.
		/// </summary>
		/// <param name="searchResults">The search results.</param>
		/// <param name="isSearchResultsValid">True if the search expression is valid. False otherwise.</param>
		/// <exception cref="LibraryException">If accessing library entries fails.</exception>
		internal void UpdateSearchResults(IList<LibraryEntry> searchResults, bool isSearchResultsValid)
		{
			// Order matters: the mode switches first so PopulateListView and CreateListViewItem
			// add the path column and cells, and the results are stored so later redraws can
			// replay them.
			SetMode(Mode.Search);
			lastVisitedFolder = currentViewedFolder;
			currentSearchResults = searchResults;
			isCurrentSearchResultsValid = isSearchResultsValid;
			PopulateListView(searchResults);
			// The count shown is of the results passed in, before type filtering and before the
			// root is dropped.
			UpdateSearchFolderPath(currentViewedFolder, searchResults.Count);
			UpdateColumnHeaderSortIcons(lvwColumnSorter.SortColumn, false);
		}

		/// <summary>
		/// Sets the selected library entry. Parent folder is found and the current folder will set to the parent folder and the selected entry
		/// will be selected.
		/// </summary>
		/// <param name="entryId">The id of the entry to mark as selected.</param>
		[DoNotUseOutsideAssembly]
		internal bool SetSelectedEntry(Guid entryId)
		{
			LibraryEntry entryToSelect;

			// Looks the entry up in the cache, then in the library. It returns false when it is
			// not found, when its parent cannot be found, or when it is not among the rows after
			// its parent opens, for instance because its type is hidden.
			if (!idToEntryMap.TryGetValue(entryId, out entryToSelect))
			{
				if (!LibraryUtilities.ExecuteLibraryOperationSilent(() => { entryToSelect = libraryManager.GetEntry(entryId, LibraryEntry.Fields.None); }))
				{
					return false;
				}
			}

			if (entryToSelect == null)
			{
				return false;
			}

			LibraryEntry parentEntry = GetParentEntry(entryToSelect);
			if (parentEntry == null)
			{
				return false;
			}

			// Opening the parent rebuilds the rows, which are then scanned for the entry's id.
			CurrentFolder = parentEntry;

			// Search for the selected entry
			for (int i = 0; i < contentListView.Items.Count; i++)
			{
				var entry = contentListView.Items[i].Tag as LibraryEntry;
				if (entry != null && entry.Id == entryId)
				{
					contentListView.SuspendLayout();
					contentListView.SelectedIndices.Clear();
					// Selecting the index fires SelectedIndexChanged, so selectedEntries follows
					// after the timer interval.
					contentListView.SelectedIndices.Add(i);
					contentListView.ResumeLayout();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the parent entry of the child. The parent entry is fetched from the cache, if not found 
		/// it is fetched using the <see cref="LibraryManager"/>.
		/// </summary>
		/// <returns>The parent entry. </returns>
		internal LibraryEntry GetParentEntry(LibraryEntry childEntry)
		{
			LibraryEntry parentEntry;
			// The cache is used first; otherwise the parent is fetched from the library and
			// cached. Null means the fetch failed.
			if (idToEntryMap.TryGetValue(childEntry.ParentId, out parentEntry))
			{
				return parentEntry;
			}

			if (!LibraryUtilities.ExecuteLibraryOperationSilent(() => { parentEntry = libraryManager.GetEntry(childEntry.ParentId, LibraryEntry.Fields.DisplayName); }))
			{
				return null; 
			}

			if (!idToEntryMap.ContainsKey(parentEntry.Id))
			{
				idToEntryMap.Add(parentEntry.Id, parentEntry);
			}

			return parentEntry;
		}

		internal LibraryEntry CreateNewFolder()
		{
			try
			{
				// Shows the new folder dialog inside the viewed folder. A created entry is
				// appended to its parent's cached list, if present, and to the id cache, so the
				// next GetEntries shows it without a reload.
				using (var createDialog = new NewFolderDialog(InternalLibraryManager, currentViewedFolder))
				{
					createDialog.Text = Properties.Resources.LibraryCreateFolderDialogTitle;
					if (createDialog.ShowDialog(this) == DialogResult.OK && createDialog.NewEntry != null)
					{
						if (entryIdToSubItemListMap.ContainsKey(createDialog.NewEntry.ParentId))
						{
							entryIdToSubItemListMap[createDialog.NewEntry.ParentId].Add(createDialog.NewEntry);
						}

						idToEntryMap.Add(createDialog.NewEntry.Id, createDialog.NewEntry);
						return createDialog.NewEntry;
					}

					return null;
				}
			}
			catch (LibraryException libraryException)
			{
				// Missing permission or a missing folder moves the view up to an existing folder;
				// any LibraryException gives null.
				if (libraryException.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions || libraryException.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
				{
					SetClosestExistingParentFolder(currentViewedFolder);
				}

				return null;
			}
		}

		private void OnClickContextOpenFolder(object sender, EventArgs e)
		{
			// Opens the folder that holds the selected entry. The viewed folder's cache is dropped
			// first; the parent comes from the id cache or else the library, and only missing
			// permission produces a message. ActivateEntry leaves search mode on the way.
			ClearFolderCache(currentViewedFolder.Id);
			LibraryEntry parentFolder;
			if (idToEntryMap.TryGetValue(SelectedEntry.ParentId, out parentFolder))
			{
				ActivateEntry(parentFolder);
			}
			else
			{
				LibraryException exception;
				if (!LibraryUtilities.ExecuteLibraryOperationNotHandleLibraryException(
					() =>
						{
							parentFolder = libraryManager.GetEntry(SelectedEntry.ParentId, LibraryEntry.Fields.ParentId);
							ActivateEntry(parentFolder);
						}, out exception))
				{
					if (exception != null && exception.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions)
					{
						MessageBox.Show(
							Localization.FormatInvariant(Properties.Resources.LibraryMissingOrInsufficientPermissions, SelectedEntry.DisplayName),
							Properties.Resources.LibraryTitle, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, Elteno.Dxp.Forms.Framework.Utilities.MessageBoxUtilities.GetMessageBoxOptions(this));
					}
				}
			}
		}

		private void OnClickContextDelete(object sender, EventArgs e)
		{
			PerformDeleteEntry(SelectedEntry);
		}

		private void OnClickContextEdit(object sender, EventArgs e)
		{
			try
			{
				// Saves a copy of the edited entry. A failure that carries an exception is
				// rethrown into the catch below, which moves the view up on permission or
				// missing-entry faults. On success the viewed folder's cache is dropped and the
				// view is redrawn in its current mode.
				using (var epd = new EditLibraryPropertiesDialog(InternalLibraryManager, currentViewedFolder, SelectedEntry))
				{
					if (epd.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}

					LibraryException exception;
					if (!LibraryUtilities.ExecuteLibraryOperationHandleNotExist(() => { libraryManager.Save(epd.Entry.Clone(LibraryEntry.Fields.ModifiedDate), LibraryEntry.Fields.DisplayName); }, SelectedEntry.Title, this, out exception))
					{
						if (exception != null)
						{
							throw exception;
						}

						return;
					}

					ClearFolderCache(CurrentFolder.Id);
					if (currentMode == Mode.Search)
					{
						UpdateSearchResults(currentSearchResults, isCurrentSearchResultsValid);
					}
					else
					{
						UpdateFileBrowser();
					}
				}
			}
			catch (LibraryException libraryException)
			{
				if (libraryException.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions || libraryException.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
				{
					SetClosestExistingParentFolder(SelectedEntry);
				}
			}
		}

		private void OnClickContextCopyMelbeNoUrl_Path(object sender, EventArgs e)
		{
			MelbeNoLink link;
			// The six copy handlers differ only in the link form they request, and each one does
			// nothing when no link or URI can be made.
			if (!MelbeNoLink.TryCreateLink(SelectedEntry, out link))
			{
				return;
			}

			var link1 = link.GetUri(MelbeNoLink.PreferredOutput.BuiltInDirectFileUrlUsingPath);
			if (link1 == null)
			{
				return;
			}

			ClipboardHelper.TrySetText(link1.AbsoluteUri, true);
		}

		private void OnClickContextCopyWebPlayerUrl_Path(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!MelbeNoLink.TryCreateLink(SelectedEntry, out link))
			{
				return;
			}

			var link1 = link.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayerUrlUsingPath);
			if (link1 == null)
			{
				return;
			}

			ClipboardHelper.TrySetText(link1.AbsoluteUri, true);
		}

		private void OnClickContextCopyServerRedirectUrl_Path(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!MelbeNoLink.TryCreateLink(SelectedEntry, out link))
			{
				return;
			}

			// The redirect URL is requested with the web player path output option.
			Uri redirectUrl = link.GetRedirectUrl(MelbeNoLink.PreferredOutput.WebPlayerUrlUsingPath);
			if (redirectUrl == null)
			{
				return;
			}

			ClipboardHelper.TrySetText(redirectUrl.AbsoluteUri, true);
		}

		private void OnClickContextCopyMelbeNoUrl_Identifier(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!MelbeNoLink.TryCreateLink(SelectedEntry, out link))
			{
				return;
			}

			// This identifier form is copied with ToString, the other five with AbsoluteUri.
			var link1 = link.GetUri(MelbeNoLink.PreferredOutput.BuiltInDirectFileUrlUsingId);
			if (link1 == null)
			{
				return;
			}

			ClipboardHelper.TrySetText(link1.ToString(), true);
		}

		private void OnClickContextCopyWebPlayerUrl_Identifier(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!MelbeNoLink.TryCreateLink(SelectedEntry, out link))
			{
				return;
			}

			var link1 = link.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayerUrlUsingId);
			if (link1 == null)
			{
				return;
			}

			ClipboardHelper.TrySetText(link1.AbsoluteUri, true);
		}

		private void OnClickContextCopyServerRedirectUrl_Identifier(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!MelbeNoLink.TryCreateLink(SelectedEntry, out link))
			{
				return;
			}

			var link1 = link.GetRedirectUrl(MelbeNoLink.PreferredOutput.WebPlayerUrlUsingId);
			if (link1 == null)
			{
				return;
			}

			ClipboardHelper.TrySetText(link1.AbsoluteUri, true);
		}

		private void OnItemActivatedInContentListView(object sender, EventArgs e)
		{
			// Only the first selected row is activated; a row without an entry, such as the note
			// row, does nothing.
			if (contentListView.SelectedItems.Count > 0)
			{
				var entry = (LibraryEntry)contentListView.SelectedItems[0].Tag;
				if (entry != null)
				{
					ActivateEntry(entry);
				}
			}
		}

		private void OnSelectedIndexChangedInContentListView(object sender, EventArgs e)
		{
			// Disabling and re-enabling restarts the interval, so the tick comes only after the
			// changes stop.
			selectedIndexChangedTimer.Enabled = false;
			selectedIndexChangedTimer.Enabled = true;
		}

		private void OnSelectedIndexChangedTimerTick(object sender, EventArgs e)
		{
			UpdateSelectedEntries();
		}

		private void UpdateSelectedEntries()
		{
			// Returns before InitializeComponent has created the timer and after disposal. The
			// timer is stopped so a pending tick does not repeat the work.
			if (selectedIndexChangedTimer == null)
			{
				return;
			}

			selectedIndexChangedTimer.Enabled = false;

			if (IsDisposed)
			{
				return;
			}

			// Sets the selected entries.
			if (contentListView.SelectedItems.Count > 0)
			{
				// Rebuilds the snapshot from the selected rows. If any selected row has no entry,
				// the whole selection is cleared and no events fire here; clearing the rows fires
				// SelectedIndexChanged again, so the empty selection is reported after the next
				// tick.
				selectedEntries.Clear();
				foreach (var item in contentListView.SelectedItems)
				{
					var e = (LibraryEntry)((ListViewItem)item).Tag;
					if (e != null)
					{
						selectedEntries.Add(e);
					}
					else
					{
						contentListView.SelectedItems.Clear();
						selectedEntries.Clear();
						return;
					}
				}
			}
			else
			{
				selectedEntries.Clear();
			}

			if (SelectedItemChanged != null)
			{
				SelectedItemChanged(this, EventArgs.Empty);
			}

			if (EntryClick != null)
			{
				EntryClick(this, new SelectedEntryEventArgs(SelectedEntry));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the selected libary entry can be modified.
		/// </summary>
		/// <value>
		/// True if the selected library entry can be modified, <c>false</c> otherwise.
		/// </value>
		private bool CanModify
		{
			get
			{
				// Starts from the viewed folder's write permission outside search mode, or true in
				// search mode. Each selected entry then sets true if it is the root and false
				// without write permission. In search mode a file also needs read, and a folder
				// needs write on its parent, read from the library, where a failed read counts as
				// no. The checks run in order, so a later root entry sets true again.
				bool canModify = true;
				bool searchMode = Mode == Mode.Search;

				if (!searchMode && CurrentFolder != null)
				{
					canModify = (CurrentFolder.Permissions & Permissions.Write) != 0;
				}

				foreach (var entry in SelectedEntries)
				{
					if (entry.IsRoot)
					{
						canModify = true;
					}

					if ((entry.Permissions & Permissions.Write) == 0)
					{
						canModify = false;
					}

					if (searchMode)
					{
						if (!entry.IsFolder)
						{
							if ((entry.Permissions & Permissions.Read) == 0)
							{
								canModify = false;
							}
						}
						else
						{
							if (!LibraryUtilities.ExecuteLibraryOperationSilent(
								() =>
									{
										if ((InternalLibraryManager.GetEntry(entry.ParentId, LibraryEntry.Fields.Permissions).Permissions & Permissions.Write) == 0)
										{
											canModify = false;
										}
									}))
							{
								canModify = false;
							}
						}
					}
				}

				return canModify;
			}
		}

		private void OnKeyDownInContentListView(object sender, KeyEventArgs e)
		{
			// The Delete key removes the selected rows except '..' when delete is allowed and
			// CanModify holds. Backspace goes up: in search mode through the back link, otherwise
			// to the viewed folder's parent.
			if (e.KeyCode == Keys.Delete && allowDelete && CanModify)
			{
				var entriesToDelete = new List<LibraryEntry>();
				foreach (ListViewItem item in contentListView.SelectedItems)
				{
					if (item.Text != BackFolderText)
					{
						entriesToDelete.Add((LibraryEntry)item.Tag);
					}
				}

				PerformDeleteEntries(entriesToDelete);
			}
			else if (e.KeyCode == Keys.Back)
			{
				if (currentMode == Mode.Search)
				{
					// Item 0 is the drop-down button, so item 1 is the back label that
					// UpdateSearchFolderPath adds first.
					var backLabel = ((ToolStripLabel)folderPathToolStrip.Items[1]);
					if (backLabel.IsLink)
					{
						CurrentFolder = (LibraryEntry)backLabel.Tag;
					}
				}
				else
				{
					if (!currentViewedFolder.IsRoot)
					{
						var parentFolder = GetParentEntry(currentViewedFolder);
						if (parentFolder != null)
						{
							CurrentFolder = parentFolder;
						}
					}
				}
			}
		}
		
		internal void DeleteItem()
		{
			// Same collection as the Delete key, but allowDelete and CanModify are not checked
			// here; PerformDeleteEntries still asks for confirmation.
			List<LibraryEntry> entriesToDelete = new List<LibraryEntry>();
			foreach (ListViewItem item in contentListView.SelectedItems) 
			{
				if (item.Text != BackFolderText)
				{
					entriesToDelete.Add((LibraryEntry)item.Tag);
				}
			}

			PerformDeleteEntries(entriesToDelete);
		}

		private void OnToolStripSizeChanged(object sender, EventArgs e)
		{
			// The ItemAdded handler is detached while fitting, since moving items back into the
			// strip would fire it again during the pass.
			folderPathToolStrip.ItemAdded -= OnToolStripItemAdded;
			AdjustFolderPathControl();
			folderPathToolStrip.ItemAdded += OnToolStripItemAdded;
		}

		private void OnToolStripItemAdded(object sender, ToolStripItemEventArgs e)
		{
			// A fit pass runs after each label added outside search mode.
			if (!(Mode == Mode.Search))
			{
				folderPathToolStrip.ItemAdded -= OnToolStripItemAdded;
				AdjustFolderPathControl();
				folderPathToolStrip.ItemAdded += OnToolStripItemAdded;
			}
		}

		private void OnFolderLinkClicked(object sender, EventArgs e)
		{
			// In search mode any label click, a separator included, switches to Open mode; only
			// link labels then navigate.
			if (currentMode == Mode.Search)
			{
				SetMode(Mode.Open);
			}

			var label = (ToolStripLabel)sender;
			if (label.IsLink)
			{
				CurrentFolder = (LibraryEntry)label.Tag;
			}
		}

		private void OnColumnClickInContentListView(object sender, ColumnClickEventArgs e)
		{
			int col = e.Column;
			if (col < 0 || col > contentListView.Columns.Count)
			{
				return;
			}

			// Clicking the current sort column flips its direction; any other column becomes the
			// sort column, ascending.
			UpdateColumnHeaderSortIcons(col, true);
			contentListView.Sort();
		}

		private void UpdateColumnHeaderSortIcons(int columnIndex, bool updateWithNewDirection)
		{
			// For the current sort column, the direction is flipped when asked and the matching
			// arrow is shown. For another column, every header's image is reset to the blank, the
			// column becomes the ascending sort column and shows the up arrow.
			var column = contentListView.Columns[columnIndex];
			if (columnIndex == lvwColumnSorter.SortColumn)
			{
				// Update sort direction for new column
				if (updateWithNewDirection)
				{					
					lvwColumnSorter.Order = lvwColumnSorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
				}

                column.ImageIndex = imageList.Images.IndexOfKey(lvwColumnSorter.Order == SortOrder.Ascending ? ImageKeySortOrderUp : ImageKeySortOrderDown);
            }
			else
			{
				// Remove sortmark from old column. Fix soritng mark for new column.
				foreach (var col in contentListView.Columns)
				{
					((ColumnHeader)col).ImageIndex = 0;
                }

			    lvwColumnSorter.SortColumn = columnIndex;
				lvwColumnSorter.Order = SortOrder.Ascending;
                column.ImageIndex = imageList.Images.IndexOfKey(ImageKeySortOrderUp);
            }
		}

		private void OnOpeningContextMenuStrip(object sender, CancelEventArgs e)
		{
			AdjustContextMenu();
		}

		private void OnClickContextRefreshFolder(object sender, EventArgs e)
		{
			RefreshFolder();
		}

		private void OnMouseDownInContentListView(object sender, MouseEventArgs e)
		{
			// The mouse back button returns once to the previously viewed folder.
			if (e.Button == MouseButtons.XButton1)
			{
				if (lastVisitedFolder != null)
				{
					ActivateEntry(lastVisitedFolder);
					lastVisitedFolder = null;
				}
			}
		}

		private void EditDataConnectionClick(object sender, EventArgs e)
		{
			EditSelectedDataConnection();
		}

		internal void EditSelectedDataConnection()
		{
			// Reads the entry with its properties, rebuilds its connection link and asks for
			// credentials; a null link or a cancelled prompt ends the method quietly.
			// mainApplication must be set, since the services come from it.
			var entry = libraryManager.TryGetEntry(SelectedEntry.Id, LibraryEntry.Fields.Properties);			
			var dataAdapterRegistry = mainApplication.GetService<GlobalDataAdapterRegistry>();
			DataAccessClient dataAccessClient = mainApplication.GetService<DataAccessClient>();
			DataConnectionLink originalConnectionLink = Forms.Data.Access.DataAdapterUtilities.ReadConnectionLinkFromLibraryAndSynchDataSource(ParentForm, entry, libraryManager, dataAdapterRegistry, dataAccessClient);
			if (originalConnectionLink == null)
			{
				return;
			}

			var dataAdapterExecutionContext = new DataAdapterExecutionContext(mainApplication);
			AdapterCredentials credentials;
			if (!Forms.Data.Access.DataAdapterUtilities.PromptForDataConnectionPassword(originalConnectionLink.DataSource.DataSourceLink, dataAdapterExecutionContext, entry.Title, true, out credentials))
			{
				return;
			}

			// Create Data Connection that should be read only info.
			var libraryItem = new DataAccessLibraryItem(entry);
			var dataConnection = new DataConnection(Guid.NewGuid(), entry.Title, entry.Description, libraryItem, originalConnectionLink);
			var databaseConnectionBuilder = new DataConnectionBuilder(dataConnection);
			// The opening of the connection is logged before the settings dialog is shown.
			DataAccessLogging.LogOpenDataConnection(
					new DataAdapterExecutionContext(AnalysisServices.CurrentServiceProvider),
					dataConnection.DataConnectionLink.DataSource.DataSourceLink,
					dataConnection.DataConnectionLink.DataSource.LibraryItem,
					new DataAccessLibraryItem(entry));

			// Get properties
			LibraryEntry libraryEntry = libraryManager.GetEntry(entry.ParentId, LibraryEntry.Fields.IsRoot);
			using (var dialog = new Forms.Data.Access.DataConnectionInLibrarySettingsDialog(dataAdapterExecutionContext, databaseConnectionBuilder, libraryEntry, credentials, entry.Properties.Keywords))
			{
				DialogResult result = dialog.ShowDialog(this);

				if (DialogResult.OK.Equals(result))
				{
					// Refreshes the folder the dialog reports as the parent, plus the viewed
					// folder.
					RefreshFolder(dialog.ParentId);					
				}
			}
		}

		private void EditConnectionDataSourceClick(object sender, EventArgs e)
		{
			EditSelectedConnectionDataSource();
		}

		internal void EditSelectedConnectionDataSource()
		{
			// Same flow as the data connection edit: the data source is opened from the library,
			// credentials are asked for, a builder wraps the source and the properties dialog is
			// shown, with a refresh on OK.
			var originalEntry = libraryManager.TryGetEntry(SelectedEntry.Id, LibraryEntry.Fields.Properties);
			var dataAdapterRegistry = mainApplication.GetService<GlobalDataAdapterRegistry>();
			var dataAccessClient = mainApplication.GetService<DataAccessClient>();

			var dataAdapterExecutionContext = new DataAdapterExecutionContext(mainApplication);
			var originalConnectionSource = Forms.Data.Access.DataAdapterUtilities.OpenDataSourceFromLibraryAndCatchExceptions(ParentForm, libraryManager, originalEntry, dataAdapterRegistry, dataAccessClient);
			if (originalConnectionSource == null)
			{
				return;
			}

			var libraryItem = new DataAccessLibraryItem(originalEntry);
			AdapterCredentials credentials;
			if (!Forms.Data.Access.DataAdapterUtilities.PromptForDataConnectionPassword(originalConnectionSource, dataAdapterExecutionContext, string.Empty, true, out credentials))
			{
				return;
			}

			var builder = new DataAccessDataSourceBuilder(new DataAccessDataSource(originalEntry.Description, libraryItem, originalConnectionSource));

			// Get properties
			LibraryEntry entry = libraryManager.GetEntry(originalEntry.ParentId, LibraryEntry.Fields.IsRoot);
			using (var dialog = new Forms.Data.Access.DataSourceInLibraryPropertiesDialog(dataAdapterExecutionContext, builder, entry, credentials, originalEntry.Properties.Keywords))
			{
				DialogResult result = dialog.ShowDialog(this);

				if (DialogResult.OK.Equals(result))
				{
					RefreshFolder(dialog.ParentId);
				}
			}
		}

		/// <summary>
		/// Must be set before either data access edit action runs, because both fetch services from
		/// it.
		/// </summary>
		public AnalysisApplication MainApplication
		{
			get
			{
				return mainApplication;
			}

			set
			{
				mainApplication = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				// components owns the context menu and the selection timer, so disposing it also
				// stops the timer; UpdateSelectedEntries checks IsDisposed for ticks that still
				// arrive.
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the controls, menus and event hooks. The column order set here is the order
		/// CreateListViewItem builds its cells in, and the 200 ms timer interval is the selection
		/// debounce.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			var resources = new ComponentResourceManager(typeof(LibraryExplorer));
			contentListView = new ListView();
			nameHeader = new ColumnHeader();
			descriptionHeader = new ColumnHeader();
			ModifiedDateHeader = new ColumnHeader();
			ModifiedByHeader = new ColumnHeader();
			CreatedDateHeader = new ColumnHeader();
			CreatedByHeader = new ColumnHeader();
			LastAccessedHeader = new ColumnHeader();
			SizeHeader = new ColumnHeader();
			contextMenuStrip = new ContextMenuStrip(components);
			editContextMenuItem = new ToolStripMenuItem();
			editConnectionDataSource = new ToolStripMenuItem();
			editDataConnection = new ToolStripMenuItem();
			copyUrlContextMenuItem = new ToolStripMenuItem();
			directMelbeNoUrlToolStripMenuItem = new ToolStripMenuItem();
			directMelbeNoUrlPathToolStripMenuItem = new ToolStripMenuItem();
			directMelbeNoUrlIdentifierToolStripMenuItem = new ToolStripMenuItem();
			webPlayerUrlToolStripMenuItem = new ToolStripMenuItem();
			webPlayerUrlPathToolStripMenuItem = new ToolStripMenuItem();
			webPlayerUrlIdentifierToolStripMenuItem = new ToolStripMenuItem();
			serverRedirectPageToolStripMenuItem = new ToolStripMenuItem();
			serverRedirectPagePathToolStripMenuItem = new ToolStripMenuItem();
			serverRedirectPageIdentifierToolStripMenuItem = new ToolStripMenuItem();
			deleteContextmenuItem = new ToolStripMenuItem();
			separatorContextMenuItem = new ToolStripSeparator();
			openFolderContextMenuItem = new ToolStripMenuItem();
			refreshToolStripMenuItem = new ToolStripMenuItem();
			folderPathBorderPanel = new Panel();
			folderPathToolStrip = new ToolStrip();
			spaceFixingPanel = new Panel();
			selectedIndexChangedTimer = new System.Windows.Forms.Timer(components);
			contextMenuStrip.SuspendLayout();
			folderPathBorderPanel.SuspendLayout();
			spaceFixingPanel.SuspendLayout();
			SuspendLayout();

			// contentListView
			contentListView.Columns.AddRange(new ColumnHeader[] { nameHeader, descriptionHeader, ModifiedDateHeader, ModifiedByHeader, CreatedDateHeader, CreatedByHeader, LastAccessedHeader, SizeHeader });
			contentListView.ContextMenuStrip = contextMenuStrip;
			resources.ApplyResources(contentListView, "contentListView");
			contentListView.FullRowSelect = true;
			contentListView.HideSelection = false;
			contentListView.MultiSelect = false;
			contentListView.Name = "contentListView";
			contentListView.ShowItemToolTips = true;
			contentListView.UseCompatibleStateImageBehavior = false;
			contentListView.View = View.Details;
			contentListView.ColumnClick += OnColumnClickInContentListView;
			contentListView.ItemActivate += OnItemActivatedInContentListView;
			contentListView.SelectedIndexChanged += OnSelectedIndexChangedInContentListView;
			contentListView.KeyDown += OnKeyDownInContentListView;
			contentListView.MouseDown += OnMouseDownInContentListView;

			// column headers
			resources.ApplyResources(nameHeader, "nameHeader");
			resources.ApplyResources(descriptionHeader, "descriptionHeader");
			resources.ApplyResources(ModifiedDateHeader, "ModifiedDateHeader");
			resources.ApplyResources(ModifiedByHeader, "ModifiedByHeader");
			resources.ApplyResources(CreatedDateHeader, "CreatedDateHeader");
			resources.ApplyResources(CreatedByHeader, "CreatedByHeader");
			resources.ApplyResources(LastAccessedHeader, "LastAccessedHeader");
			resources.ApplyResources(SizeHeader, "SizeHeader");

			// contextMenuStrip
			contextMenuStrip.Items.AddRange(new ToolStripItem[] { editContextMenuItem, editConnectionDataSource, editDataConnection, copyUrlContextMenuItem, deleteContextmenuItem, separatorContextMenuItem, openFolderContextMenuItem, refreshToolStripMenuItem });
			contextMenuStrip.Name = "contextMenuStrip";
			resources.ApplyResources(contextMenuStrip, "contextMenuStrip");
			contextMenuStrip.Opening += OnOpeningContextMenuStrip;

			// editContextMenuItem
			editContextMenuItem.Name = "editContextMenuItem";
			resources.ApplyResources(editContextMenuItem, "editContextMenuItem");
			editContextMenuItem.Click += OnClickContextEdit;

			// editConnectionDataSource
			editConnectionDataSource.Name = "editConnectionDataSource";
			resources.ApplyResources(editConnectionDataSource, "editConnectionDataSource");
			editConnectionDataSource.Click += EditConnectionDataSourceClick;

			// editDataConnection
			editDataConnection.Name = "editDataConnection";
			resources.ApplyResources(editDataConnection, "editDataConnection");
			editDataConnection.Click += EditDataConnectionClick;

			// copyUrlContextMenuItem
			copyUrlContextMenuItem.DropDownItems.AddRange(new ToolStripItem[] { webPlayerUrlToolStripMenuItem, directMelbeNoUrlToolStripMenuItem, serverRedirectPageToolStripMenuItem });
			copyUrlContextMenuItem.Name = "copyUrlContextMenuItem";
			resources.ApplyResources(copyUrlContextMenuItem, "copyUrlContextMenuItem");

			// directMelbeNoUrlToolStripMenuItem
			directMelbeNoUrlToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { directMelbeNoUrlPathToolStripMenuItem, directMelbeNoUrlIdentifierToolStripMenuItem });
			directMelbeNoUrlToolStripMenuItem.Name = "directMelbeNoUrlToolStripMenuItem";
			resources.ApplyResources(directMelbeNoUrlToolStripMenuItem, "directMelbeNoUrlToolStripMenuItem");

			// directMelbeNoUrlPathToolStripMenuItem
			directMelbeNoUrlPathToolStripMenuItem.Name = "directMelbeNoUrlPathToolStripMenuItem";
			resources.ApplyResources(directMelbeNoUrlPathToolStripMenuItem, "directMelbeNoUrlPathToolStripMenuItem");
			directMelbeNoUrlPathToolStripMenuItem.Click += OnClickContextCopyMelbeNoUrl_Path;

			// directMelbeNoUrlIdentifierToolStripMenuItem
			directMelbeNoUrlIdentifierToolStripMenuItem.Name = "directMelbeNoUrlIdentifierToolStripMenuItem";
			resources.ApplyResources(directMelbeNoUrlIdentifierToolStripMenuItem, "directMelbeNoUrlIdentifierToolStripMenuItem");
			directMelbeNoUrlIdentifierToolStripMenuItem.Click += OnClickContextCopyMelbeNoUrl_Identifier;

			// webPlayerUrlToolStripMenuItem
			webPlayerUrlToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { webPlayerUrlPathToolStripMenuItem, webPlayerUrlIdentifierToolStripMenuItem });
			webPlayerUrlToolStripMenuItem.Name = "webPlayerUrlToolStripMenuItem";
			resources.ApplyResources(webPlayerUrlToolStripMenuItem, "webPlayerUrlToolStripMenuItem");

			// webPlayerUrlPathToolStripMenuItem
			webPlayerUrlPathToolStripMenuItem.Name = "webPlayerUrlPathToolStripMenuItem";
			resources.ApplyResources(webPlayerUrlPathToolStripMenuItem, "webPlayerUrlPathToolStripMenuItem");
			webPlayerUrlPathToolStripMenuItem.Click += OnClickContextCopyWebPlayerUrl_Path;

			// webPlayerUrlIdentifierToolStripMenuItem
			webPlayerUrlIdentifierToolStripMenuItem.Name = "webPlayerUrlIdentifierToolStripMenuItem";
			resources.ApplyResources(webPlayerUrlIdentifierToolStripMenuItem, "webPlayerUrlIdentifierToolStripMenuItem");
			webPlayerUrlIdentifierToolStripMenuItem.Click += OnClickContextCopyWebPlayerUrl_Identifier;

			// serverRedirectPageToolStripMenuItem
			serverRedirectPageToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { serverRedirectPagePathToolStripMenuItem, serverRedirectPageIdentifierToolStripMenuItem });
			serverRedirectPageToolStripMenuItem.Name = "serverRedirectPageToolStripMenuItem";
			resources.ApplyResources(serverRedirectPageToolStripMenuItem, "serverRedirectPageToolStripMenuItem");

			// serverRedirectPagePathToolStripMenuItem
			serverRedirectPagePathToolStripMenuItem.Name = "serverRedirectPagePathToolStripMenuItem";
			resources.ApplyResources(serverRedirectPagePathToolStripMenuItem, "serverRedirectPagePathToolStripMenuItem");
			serverRedirectPagePathToolStripMenuItem.Click += OnClickContextCopyServerRedirectUrl_Path;

			// serverRedirectPageIdentifierToolStripMenuItem
			serverRedirectPageIdentifierToolStripMenuItem.Name = "serverRedirectPageIdentifierToolStripMenuItem";
			resources.ApplyResources(serverRedirectPageIdentifierToolStripMenuItem, "serverRedirectPageIdentifierToolStripMenuItem");
			serverRedirectPageIdentifierToolStripMenuItem.Click += OnClickContextCopyServerRedirectUrl_Identifier;

			// deleteContextmenuItem
			deleteContextmenuItem.Name = "deleteContextmenuItem";
			resources.ApplyResources(deleteContextmenuItem, "deleteContextmenuItem");
			deleteContextmenuItem.Click += OnClickContextDelete;

			// separatorContextMenuItem
			separatorContextMenuItem.Name = "separatorContextMenuItem";
			resources.ApplyResources(separatorContextMenuItem, "separatorContextMenuItem");

			// openFolderContextMenuItem
			openFolderContextMenuItem.Name = "openFolderContextMenuItem";
			resources.ApplyResources(openFolderContextMenuItem, "openFolderContextMenuItem");
			openFolderContextMenuItem.Click += OnClickContextOpenFolder;

			// refreshToolStripMenuItem
			refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			resources.ApplyResources(refreshToolStripMenuItem, "refreshToolStripMenuItem");
			refreshToolStripMenuItem.Click += OnClickContextRefreshFolder;

			// folderPathBorderPanel
			folderPathBorderPanel.BackColor = SystemColors.ActiveBorder;
			folderPathBorderPanel.Controls.Add(folderPathToolStrip);
			resources.ApplyResources(folderPathBorderPanel, "folderPathBorderPanel");
			folderPathBorderPanel.Name = "folderPathBorderPanel";

			// folderPathToolStrip
			resources.ApplyResources(folderPathToolStrip, "folderPathToolStrip");
			folderPathToolStrip.BackColor = SystemColors.Window;
			folderPathToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			folderPathToolStrip.Name = "folderPathToolStrip";
			folderPathToolStrip.RenderMode = ToolStripRenderMode.System;
			folderPathToolStrip.ItemAdded += OnToolStripItemAdded;
			folderPathToolStrip.SizeChanged += OnToolStripSizeChanged;

			// spaceFixingPanel
			spaceFixingPanel.Controls.Add(folderPathBorderPanel);
			resources.ApplyResources(spaceFixingPanel, "spaceFixingPanel");
			spaceFixingPanel.Name = "spaceFixingPanel";

			// selectedIndexChangedTimer
			selectedIndexChangedTimer.Interval = 200;
			selectedIndexChangedTimer.Tick += OnSelectedIndexChangedTimerTick;

			// LibraryExplorer
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(contentListView);
			Controls.Add(spaceFixingPanel);
			Name = "LibraryExplorer";
			contextMenuStrip.ResumeLayout(false);
			folderPathBorderPanel.ResumeLayout(false);
			spaceFixingPanel.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
