/*
 * Gives administrators a Windows Forms view of a library tree and acts on its entries: creating
 * folders, deleting, moving, copying, renaming, importing, exporting and searching, or, in
 * data-access mode, creating and editing data sources and data connections. Init must run after
 * construction, because it hands the library manager and application to the child controls and
 * picks which toolbar buttons show. Selection and folder events from the explorer recompute which
 * buttons are enabled and push the current entry and folder into the info pane. Each action calls
 * the library manager through LibraryUtilities wrappers, clears the explorer's cached listings for
 * the folders it touched, and refreshes through UpdateFileBrowser. When the explorer is in search
 * mode, that refresh reruns the last search, whose folder and expression are kept in fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using AnalysisApplication = Elteno.Dxp.Application.AnalysisApplication;

namespace Elteno.Dxp.Forms.Application.Library
{
	using SearchParameters = Elteno.Dxp.Framework.Library.SearchParameters;
    /// <summary>
    /// Combines a toolbar, a search field, a library explorer and an info pane. Toolbar state is
    /// never set once and left; it is recomputed from the explorer's selection, the current folder,
    /// its permissions and whether a search is shown.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class LibraryAdminControl : UserControl
    {
        /// <summary>
        /// Set only by Init. Every library call in this control goes through it, so it is null
        /// until Init has run.
        /// </summary>
        private InternalLibraryManager libraryManager;
        /// <summary>
        /// Folder that was current when the last search started. PerformSearch reuses it, so a
        /// refresh after an action repeats the search in the same scope even if the explorer has
        /// moved on.
        /// </summary>
        private LibraryEntry searchFolder;
        /// <summary>
        /// Text of the last search. It is rerun unchanged by UpdateFileBrowser while the explorer
        /// is in search mode.
        /// </summary>
        private string searchExpression;
        private AnalysisApplication mainApplication;
        /// <summary>
        /// True outside data-access mode. GetSearchResults then adds the Folder item type, so
        /// folders can appear among search hits.
        /// </summary>
        private bool showFoldersInSearch;
        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private IContainer components;
        private LibraryExplorer libraryExplorer;
        private LibraryInfoControl libraryInfoControl;
        private ToolStrip toolStrip;
        private ToolStripButton newFolderButton;
        private ToolStripButton deleteButton;
        private ToolStripButton moveButton;
        private ToolStripButton copyButton;
        private ToolStripButton importButton;
        private ToolStripButton exportButton;
        private SearchFieldControl searchFieldControl;
        private Panel panel1;
        private ToolStripButton editButton;
        private ToolStripButton renameButton;
        private ToolStripDropDownButton addNewButton;
        private ToolStripMenuItem dataSourceToolStripMenuItem;
        private ToolStripMenuItem dataConnectionToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel1;

        #region Public methods and properties

        /// <summary>
        /// Builds the child controls, then subscribes to the explorer's selection and folder events
        /// and to the info pane's change event. The control still needs Init before use, because
        /// the explorer has no library manager until then.
        /// </summary>
        public LibraryAdminControl()
        {
            InitializeComponent();
            // Set after InitializeComponent so that this renderer replaces whatever the layout
            // code configured.
            toolStrip.Renderer = new Components.DialogToolStripRenderer();

            // Both explorer events end up in the handlers that keep the toolbar buttons and the
            // info pane in step with the explorer.
            libraryExplorer.CurrentViewedFolderChanged += new EventHandler<SelectedEntryEventArgs>(this.libraryExplorer_CurrentViewedFolderChanged);
            libraryExplorer.SelectedItemChanged += new EventHandler<EventArgs>(this.libraryExplorer_SelectedItemChanged);

            // When the info pane reports an edited entry, the current folder's cached listing is
            // dropped before refreshing, so the explorer shows the change and not stale data.
            libraryInfoControl.EntryHasChanged += this.libraryInfoControl_EntryHasChanged;
        }

        /// <summary>
        /// Configures one of two modes. With isDataAccessControl true, the explorer is
        /// single-select and lists only data connections and data sources, and the add-new menu,
        /// rename and edit buttons appear while the info pane, import and export are hidden.
        /// Otherwise the explorer is multi-select over every type returned for
        /// "client.administrator.show.all", the info pane shows, and import and export appear only
        /// for library administrators. The root folder is applied last, after the explorer is fully
        /// configured.
        /// </summary>
        internal void Init(UserDirectoryHandler adminManager, InternalLibraryManager libraryManager, AnalysisApplication mainApp, bool isDataAccessControl)
        {
            this.libraryManager = libraryManager;
            // The explorer gets the manager before any folder is assigned to it at the end of this
            // method.
            libraryExplorer.InternalLibraryManager = this.libraryManager;
            libraryInfoControl.Init(adminManager, this.libraryManager);

            mainApplication = mainApp;
            bool isLibraryAdmin = InternalLibraryManager.IsLibraryAdministrator();

            // Starting state follows whether the explorer already has a current folder. The
            // selection and folder-change handlers overwrite these flags once the user interacts.
            bool isFolderSelected = libraryExplorer.CurrentFolder != null;
            newFolderButton.Enabled = isFolderSelected;
            deleteButton.Enabled = isFolderSelected;
            moveButton.Enabled = isFolderSelected;
            copyButton.Enabled = isFolderSelected;

            // In data-access mode searches return only the listed item types and never folders.
            showFoldersInSearch = !isDataAccessControl;

            newFolderButton.Visible = true;
            moveButton.Visible = true;
            deleteButton.Visible = true;
            copyButton.Visible = true;

            if (isDataAccessControl)
            {
                addNewButton.Visible = true;
                var dataAdapterRegistry = mainApplication.GetService<LicensedDataAdapterRegistry>();
                // Fills the data source submenu from the licensed adapter registry. The predicate
                // accepts every adapter, and the click handler later casts each item's Tag to a
                // DataAdapterFactory.
                DataAdapterUtilities.PopulateAdapterTypes(dataAdapterRegistry, dataSourceToolStripMenuItem.DropDownItems, CreateDataSourceToolStripItemClick, adapter => true);
                AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(dataSourceToolStripMenuItem.DropDownItems);
                // The submenu is hidden when no adapter produced an item, so no empty submenu is
                // shown.
                dataSourceToolStripMenuItem.Visible = dataSourceToolStripMenuItem.DropDownItems.Count > 0;

                DataAdapterUtilities.PopulateAdapterTypes(dataAdapterRegistry, dataConnectionToolStripMenuItem.DropDownItems, CreateDataConnectionToolStripItemClick, adapter => true);
                // A separator is added only when adapter items precede the fixed "from data source
                // in library" item, so the menu never opens with a separator.
                if (dataConnectionToolStripMenuItem.DropDownItems.Count > 0)
                {
                    dataConnectionToolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
                }
                var addFromConnectionItem = dataConnectionToolStripMenuItem.DropDownItems.Add(Forms.Properties.Resources.AddDataConnectionFromDataSourceInLibrary);
                addFromConnectionItem.Enabled = true;
                addFromConnectionItem.Click += AddDataConnectionFromDataSourceInLibraryToolStripItemClick;
                // Access keys are checked after the fixed item is added, so it takes part in the
                // duplicate and missing key handling.
                AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(dataConnectionToolStripMenuItem.DropDownItems);

                renameButton.Visible = true;
                editButton.Visible = true;

                libraryInfoControl.Visible = false;
                exportButton.Visible = false;
                importButton.Visible = false;

                libraryExplorer.MultiSelectMode = false;
                libraryExplorer.DataAccessMode = true;
                // Only these two types are shown while browsing. The wider administrator set is
                // searchable only: GetSearchResults adds VisibleFileTypesOnlyInSearch to the
                // searched types.
                libraryExplorer.VisibleFileTypes = new InternalLibraryItemType[]{InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection), InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource)};
                libraryExplorer.VisibleFileTypesOnlyInSearch = this.libraryManager.GetTypesForOperation("client.administrator.show.all");
            }
            else
            {
                libraryInfoControl.Visible = true;
                exportButton.Visible = isLibraryAdmin;
                importButton.Visible = isLibraryAdmin;
                addNewButton.Visible = false;
                renameButton.Visible = false;
                editButton.Visible = false;

                libraryExplorer.MultiSelectMode = true;
                libraryExplorer.DataAccessMode = false;
                libraryExplorer.VisibleFileTypes = this.libraryManager.GetTypesForOperation("client.administrator.show.all");
                // Empty here, so searches cover the visible administrator types plus folders.
                libraryExplorer.VisibleFileTypesOnlyInSearch = new List<InternalLibraryItemType>();
            }

            libraryExplorer.AllowDelete = true;

            libraryExplorer.MainApplication = mainApplication;
            // If GetRoot returns null, the explorer keeps whatever folder it already had.
            var rootEntry = this.libraryManager.GetRoot();
            if (rootEntry != null)
            {
                libraryExplorer.CurrentFolder = rootEntry;
            }
        }
        #endregion

        #region EventHandling
        /// <summary>
        /// The edited entry sits in the current folder's listing, so that folder's cache is cleared
        /// before the view, or the active search, is refreshed.
        /// </summary>
        private void libraryInfoControl_EntryHasChanged(object sender, EventArgs e)
        {
            libraryExplorer.ClearFolderCache(libraryExplorer.CurrentFolder.Id);
            UpdateFileBrowser();
        }

        /// <summary>
        /// Recomputes toolbar state and the info pane after a selection change. canModify starts
        /// true. In browse mode it comes from the current folder's Modify right. In search mode the
        /// hits can come from any folder, so each selected file must carry Write and each selected
        /// folder's parent must carry Modify. Selecting the current folder's parent or the root
        /// disables delete, move and copy. Example: one file selected in a folder the user can
        /// modify gives isItemSelected true, foundParent and containsRoot false and canModify true,
        /// so delete, move, copy and export are all enabled.
        /// </summary>
        private void libraryExplorer_SelectedItemChanged(object sender, EventArgs e)
        {
            bool foundParent = false;
            bool containsRoot = false;
            bool canModify = true;

            // In browse mode every selected entry lives in the current folder, so that folder's
            // Modify right decides for all of them.
            if (libraryExplorer.Mode != LibraryOpenSave.Mode.Search && libraryExplorer.CurrentFolder != null)
            {
                canModify = libraryExplorer.CurrentFolder.Permissions.HasFlag(Permissions.Modify);
            }

            foreach (LibraryEntry entry in libraryExplorer.SelectedEntries)
            {
                // An entry whose Id equals the current folder's ParentId counts as the parent. It
                // blocks delete, move, copy and export, and it clears the info pane below.
                if (libraryExplorer.CurrentFolder != null && entry.Id == libraryExplorer.CurrentFolder.ParentId)
                {
                    foundParent = true;
                }
                if (entry.IsRoot)
                {
                    containsRoot = true;
                }

                if (libraryExplorer.Mode == LibraryOpenSave.Mode.Search)
                {
                    // Files found by search are judged by their own Write flag.
                    if (!entry.IsFolder)
                    {
                        if (!entry.Permissions.HasFlag(Permissions.Write))
                        {
                            canModify = false;
                        }
                    }
                    else
                    {
                        // For a folder, the right to change it is read from its parent, fetched
                        // with only the Permissions field. If the silent wrapper returns false
                        // because the lookup failed, modification is denied instead of left at
                        // true.
                        if (!LibraryUtilities.ExecuteLibraryOperationSilent(() =>
                            {
                                if (!libraryManager.GetEntry(entry.ParentId, LibraryEntry.Fields.Permissions).Permissions.HasFlag(Permissions.Modify))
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

            // These flags read SelectedEntry, the single primary selection, while the loop above
            // covered every selected entry.
            bool isMultipleSelection = libraryExplorer.SelectedEntries.Count > 1;
            bool isItemSelected = libraryExplorer.SelectedEntry != null;
            bool isViewableItemSelected = isItemSelected && libraryExplorer.VisibleFileTypes.Contains(libraryExplorer.SelectedEntry.ItemType);
            bool isFolderSelected = isItemSelected && !libraryExplorer.SelectedEntry.IsRoot && libraryExplorer.SelectedEntry.IsFolder;
            // An entry carrying a "ServerSide" property counts as a data source here, and
            // editButton stays disabled for it.
            bool isDataSourceSelected = isItemSelected && libraryExplorer.SelectedEntry.Properties.ContainsProperty("ServerSide");

            deleteButton.Enabled = isItemSelected && !foundParent && !containsRoot && canModify;
            moveButton.Enabled = isItemSelected && !containsRoot && !foundParent && canModify;
            // Copy leaves the source entries in place, so it does not depend on canModify.
            copyButton.Enabled = isItemSelected && !containsRoot && !foundParent;
            // Export needs no selection, because exportButton_Click falls back to the current
            // folder when nothing is selected.
            exportButton.Enabled = !isMultipleSelection && !foundParent;

            editButton.Enabled = (isViewableItemSelected && canModify && !isDataSourceSelected);
            // Rename also allows non-root folders, while edit needs an entry whose type is listed
            // in VisibleFileTypes.
            renameButton.Enabled = (isViewableItemSelected || isFolderSelected) && canModify;

            // Update info view if entry selection has changed
            if (isMultipleSelection || foundParent)
            {
                // A multiple or parent selection has no single entry to describe, so the pane is
                // cleared. The return also skips the newFolderButton update at the end, which
                // keeps its previous state.
                libraryInfoControl.SetCurrentViewedFolder(null);
                libraryInfoControl.SetCurrentItem(null);
                return;
            }
            else if (isItemSelected)
            {
                // SetCurrentItem is skipped when the pane already shows this entry, so it is not
                // reloaded.
                if (libraryExplorer.SelectedEntry != libraryInfoControl.CurrentEntry)
                {
                    libraryInfoControl.SetCurrentItem(libraryExplorer.SelectedEntry);
                }
                // In search mode a selected folder does not become the pane's viewed folder,
                // because search hits do not correspond to the explorer's current folder.
                if (libraryExplorer.SelectedEntry.IsFolder && libraryExplorer.Mode != LibraryOpenSave.Mode.Search)
                {
                    if (libraryExplorer.SelectedEntry != libraryInfoControl.CurrentFolder)
                    {
                        libraryInfoControl.SetCurrentViewedFolder(libraryExplorer.SelectedEntry);
                    }
                }
                else 
                {
                    libraryInfoControl.SetCurrentViewedFolder(null);
                }
            }
            else if (libraryExplorer.Mode == LibraryOpenSave.Mode.Search)
            {
                libraryInfoControl.SetCurrentViewedFolder(null);
            }
            else
            {
                // With nothing selected in browse mode, the pane describes the current folder
                // itself, both as the item and as the viewed folder.
                if (libraryExplorer.CurrentFolder != libraryInfoControl.CurrentEntry)
                {
                    libraryInfoControl.SetCurrentItem(libraryExplorer.CurrentFolder);
                }
                if (libraryExplorer.CurrentFolder != libraryInfoControl.CurrentFolder)
                {
                    libraryInfoControl.SetCurrentViewedFolder(libraryExplorer.CurrentFolder);
                }
            }

            // New folders can only be created in browse mode, inside a current folder that grants
            // Modify.
            newFolderButton.Enabled = libraryExplorer.CurrentFolder != null && libraryExplorer.CurrentFolder.Permissions.HasFlag(Permissions.Modify)
                                   && libraryExplorer.Mode != LibraryOpenSave.Mode.Search;
        }

        /// <summary>
        /// Runs when the explorer navigates to another folder. It updates the new-folder button and
        /// the pane's viewed folder, but leaves the other buttons to the selection handler.
        /// </summary>
        private void libraryExplorer_CurrentViewedFolderChanged(object sender, SelectedEntryEventArgs e)
        {
            bool isFolderSelected = libraryExplorer.CurrentFolder != null;
            bool isFolderEditable = libraryExplorer.CurrentFolder.Permissions.HasFlag(Permissions.Modify);
            bool isMultipleSelection = libraryExplorer.SelectedEntries.Count > 1;
            bool isSearchMode = libraryExplorer.Mode == LibraryOpenSave.Mode.Search;

            newFolderButton.Enabled = isFolderSelected && isFolderEditable && !isSearchMode;
            // In search mode or with several entries selected there is no single folder to
            // describe, so the pane's viewed folder is cleared.
            if (isMultipleSelection || libraryExplorer.Mode == LibraryOpenSave.Mode.Search)
            {
                libraryInfoControl.SetCurrentViewedFolder(null);
            }
            else if (libraryExplorer.CurrentFolder != libraryInfoControl.CurrentFolder)
            {
                libraryInfoControl.SetCurrentViewedFolder(libraryExplorer.CurrentFolder);
            }
        }

        private void newFolderButton_Click(object sender, EventArgs e)
        {
            // The refresh makes the new folder visible, or reruns the stored search if the
            // explorer is showing search results.
            libraryExplorer.CreateNewFolder();
            UpdateFileBrowser();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            libraryExplorer.DeleteItem();
        }

        /// <summary>
        /// Shows RenameDialog for the selected entry. On OK it saves a clone of the dialog's
        /// RenameEntry through ExecuteLibraryOperationHandleNotExist, which is given the old title
        /// and this control. Cancel returns before the refresh, so the folder is only reloaded
        /// after an OK.
        /// </summary>
        private void RenameButtonClick(object sender, EventArgs e)
        {
            using (var dialog = new RenameDialog(libraryExplorer.SelectedEntry, this.libraryManager))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                LibraryUtilities.ExecuteLibraryOperationHandleNotExist(() =>
                    libraryManager.Save(dialog.RenameEntry.Clone(LibraryEntry.Fields.Content),
                                        LibraryEntry.Fields.Permissions | LibraryEntry.Fields.Parent),
                                        libraryExplorer.SelectedEntry.Title, this, out var _);
            }
            libraryExplorer.RefreshFolder();
        }

        /// <summary>
        /// Move flow. A selection is required. The user picks a target folder in the tree dialog,
        /// and ValidateCopyOrMove rejects bad targets and collects name clashes. The conflict
        /// dialog appears only when clashes exist. All selected Ids are then moved together, and
        /// both the source and target listings are invalidated.
        /// </summary>
        private void moveButton_Click(object sender, EventArgs e)
        {
            if (libraryExplorer.SelectedEntry == null)
            {
                return;
            }

            LibraryEntry selectedFolder;
            using (var dialog = new LibraryFolderTreeDialog(libraryManager, true, DialogPurposeType.MoveItem))
            {
                // Folders created inside the tree dialog make their parent's cached listing stale.
                // The handler clears it so the explorer shows them.
                dialog.FolderAdded += libraryFolderTreeDialog_FolderAdded;

                if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                {
                    return;
                }

                selectedFolder = dialog.SelectedFolder;
            }

            // isMove true enables the checks against moving a folder into itself and moving an
            // entry into the folder it already sits in.
            if (!ValidateCopyOrMove(selectedFolder, true, out var hasSameNameInFolder))
            {
                return;
            }

            // Abort is kept only when no name clashes were found; otherwise the user's choice from
            // the conflict dialog replaces it.
            ConflictResolution conflictResolvingMethod = ConflictResolution.Abort;

            if (hasSameNameInFolder.Count > 0)
            {
                using (var dialog = new MoveConflictResolutionDialog())
                {
                    if (dialog.ShowDialog(MainForm.Current) == DialogResult.Cancel)
                    {
                        return;
                    }

                    conflictResolvingMethod = dialog.ConflictResolvingMethod;
                }
            }

            LibraryException exception;
            // Captured before the operation, because on failure the explorer is moved to the
            // nearest existing parent of this entry.
            LibraryEntry origSelectedEntry = libraryExplorer.SelectedEntry;

            // The error branch runs only when the wrapper returns false and also hands back a
            // LibraryException. A false result without an exception shows nothing here.
            if (!LibraryUtilities.ExecuteLibraryOperationNotHandleLibraryException(
                () =>
                {
                    List<Guid> selectedIds = new List<Guid>();
                    foreach (var entry in libraryExplorer.SelectedEntries)
                    {
                        selectedIds.Add(entry.Id);
                    }
                    libraryManager.Move(selectedIds, selectedFolder.Id, conflictResolvingMethod, LibraryEntry.Fields.None);
                    // Entries left the current folder and joined the target, so both cached
                    // listings are cleared before refreshing.
                    libraryExplorer.ClearFolderCache(libraryExplorer.CurrentFolder.Id);
                    libraryExplorer.ClearFolderCache(selectedFolder.Id);
                    UpdateFileBrowser();
                }, out exception) && exception != null)
            {
                // A missing entry or missing permission gets a specific message, and the explorer
                // is repositioned because the current view may no longer exist. Any other fault
                // gets the generic library error message.
                if (exception.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(exception, Forms.Properties.Resources.LibraryMoveMissingItem);
                    libraryExplorer.SetClosestExistingParentFolder(origSelectedEntry);
                }
                else if (exception.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions)
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(exception, Forms.Properties.Resources.LibraryMoveInsufficientPermissions);
                    libraryExplorer.SetClosestExistingParentFolder(origSelectedEntry);
                }
                else
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(exception);
                }
            }
        }

        /// <summary>
        /// Clears the listing of the folder that received the new subfolder. A null folder or an
        /// empty ParentId leaves nothing to clear.
        /// </summary>
        private void libraryFolderTreeDialog_FolderAdded(object sender, FolderAddedEventArgs e)
        {
            LibraryEntry addedFolder = e.AddedFolder;
            if (addedFolder == null || addedFolder.ParentId == Guid.Empty)
            {
                return;
            }

            libraryExplorer.ClearFolderCache(addedFolder.ParentId);
        }

        /// <summary>
        /// Same flow as moving, with CopyItem as the dialog purpose and isMove false. Copying into
        /// the entries' own folder passes validation. Every selected entry then clashes with itself
        /// by type and title, so the copy conflict dialog always appears in that case.
        /// </summary>
        private void copyButton_Click(object sender, EventArgs e)
        {
            if (libraryExplorer.SelectedEntry == null)
            {
                return;
            }

            LibraryEntry selectedFolder;
            using (var dialog = new LibraryFolderTreeDialog(libraryManager, true, DialogPurposeType.CopyItem))
            {
                dialog.FolderAdded += libraryFolderTreeDialog_FolderAdded;

                if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                {
                    return;
                }

                selectedFolder = dialog.SelectedFolder;
            }

            if (!ValidateCopyOrMove(selectedFolder, false, out var hasSameNameInFolder))
            {
                return;
            }

            // Stays Abort only when no name clash was found. Otherwise the choice from the
            // conflict dialog replaces it.
            ConflictResolution conflictResolvingMethod = ConflictResolution.Abort;

            if (hasSameNameInFolder.Count > 0)
            {
                using (var dialog = new CopyConflictResolutionDialog())
                {
                    if (dialog.ShowDialog(MainForm.Current) == DialogResult.Cancel)
                    {
                        return;
                    }

                    conflictResolvingMethod = dialog.ConflictResolvingMethod;
                }
            }

            LibraryException exception;
            // Kept for the same reason as in the move flow: on failure the explorer is moved to
            // the nearest existing parent of this entry.
            LibraryEntry origSelectedEntry = libraryExplorer.SelectedEntry;

            if (!LibraryUtilities.ExecuteLibraryOperationNotHandleLibraryException(
                () =>
                {
                    List<Guid> selectedIds = new List<Guid>();
                    foreach (var entry in libraryExplorer.SelectedEntries)
                    {
                        selectedIds.Add(entry.Id);
                    }
                    libraryManager.Copy(selectedIds, selectedFolder.Id, conflictResolvingMethod, LibraryEntry.Fields.None);
                    // Only the target folder's listing changes, so only its cache is cleared.
                    libraryExplorer.ClearFolderCache(selectedFolder.Id);
                    UpdateFileBrowser();
                }, out exception) && exception != null)
            {
                // Same fault handling as the move flow, including its message resources.
                if (exception.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(exception, Forms.Properties.Resources.LibraryMoveMissingItem);
                    libraryExplorer.SetClosestExistingParentFolder(origSelectedEntry);
                }
                else if (exception.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions)
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(exception, Forms.Properties.Resources.LibraryMoveInsufficientPermissions);
                    libraryExplorer.SetClosestExistingParentFolder(origSelectedEntry);
                }
                else
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(exception);
                }
            }
        }

        /// <summary>
        /// Returns false, with a message where one is shown, when the target is null or not a
        /// folder, when its children cannot be listed, or when a move would put an entry into
        /// itself or into its current parent. Otherwise it returns true and lists the selected
        /// entries whose type and title match an existing child. Example: the target holds an
        /// analysis titled "Sales". Selecting an analysis "Sales" and a data file "Sales" adds only
        /// the analysis, because titles are grouped per item type.
        /// </summary>
        private bool ValidateCopyOrMove(LibraryEntry selectedFolder, bool isMove, out List<LibraryEntry> hasSameNameInFolder)
        {
            // Assigned first so that every return path sets the out list.
            hasSameNameInFolder = new List<LibraryEntry>();
            if (selectedFolder == null || !selectedFolder.IsFolder)
            {
                return false;
            }

            List<LibraryEntry> children = new List<LibraryEntry>();
            // Children are listed with the administrator type set, so clashes are found even among
            // types the explorer does not show.
            if (!LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
                () => children = libraryManager.ListSubItems(selectedFolder, libraryManager.GetTypesForOperation("client.administrator.show.all"), LibraryEntry.Fields.None), selectedFolder.Title, this, out var exception))
            {
                if (exception != null)
                {
                    // If the target vanished or became inaccessible, the explorer moves to the
                    // nearest existing parent of that folder.
                    if (exception.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist ||
                        exception.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions)
                    {
                        libraryExplorer.SetClosestExistingParentFolder(selectedFolder);
                    }
                }

                return false;
            }

            // Maps each item type to the titles of the target's children of that type. A title
            // only clashes with an entry of the same type.
            var symbols = new Dictionary<InternalLibraryItemType, Set<string>>();
            foreach (var entry in children)
            {
                if (!symbols.TryGetValue(entry.ItemType, out var set))
                {
                    set = new Set<string>();
                    symbols.Add(entry.ItemType, set);
                }
                // Duplicate titles within one type are stored once.
                if (!set.Contains(entry.Title))
                {
                    set.Add(entry.Title);
                }
            }
            
            foreach (LibraryEntry selectedEntry in libraryExplorer.SelectedEntries)
            {
                // The first selected entry that breaks a move rule stops the whole operation,
                // after its message is shown.
                if (isMove && selectedEntry.Id == selectedFolder.Id)
                {
                    MessageBoxUtilities.ShowLocalizedError(this, Forms.Properties.Resources.LibraryAdminCannotMoveFolderToItself, selectedEntry.Title);
                    return false;
                }
                if (isMove && selectedEntry.ParentId == selectedFolder.Id)
                {
                    MessageBoxUtilities.ShowLocalizedError(this, Forms.Properties.Resources.LibraryAdminItemAlreadyInFolder, selectedEntry.Title, selectedFolder.Title);
                    return false;
                }
                // A clash does not reject the selection. It only makes the caller ask how
                // conflicts should be resolved.
                if (symbols.TryGetValue(selectedEntry.ItemType, out var set) && set.Contains(selectedEntry.Title))
                {
                    hasSameNameInFolder.Add(selectedEntry);
                }
            }

            return true;
        }

        /// <summary>
        /// Import flow. ImportLibraryDialog supplies the file, the item category and the options. A
        /// tree dialog then picks the target folder. The category is mapped to an operation name,
        /// whose types GetTypesForOperation returns for ImportItem. A result dialog opens when the
        /// import returned a report id, and the current folder is refreshed at the end.
        /// </summary>
        private void importButton_Click(object sender, EventArgs e)
        {
            using (ImportLibraryDialog importDialog = new ImportLibraryDialog(libraryManager))
            {
                if (importDialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                {
                    return;
                }

                LibraryEntry selectedFolder;
                using (LibraryFolderTreeDialog dialog = new LibraryFolderTreeDialog(libraryManager, true, DialogPurposeType.ImportExportItems))
                {
                    dialog.FolderAdded += libraryFolderTreeDialog_FolderAdded;

                    if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                    {
                        return;
                    }

                    selectedFolder = dialog.SelectedFolder;
                }

                if (selectedFolder == null)
                {
                    return;
                }

                // Guid.Empty means no report. It stays empty when the wrapped import fails before
                // assigning a result.
                Guid importResultId = Guid.Empty;

                string operation = null;
                // Each import category maps to one operation name, and that name selects which
                // item types the import accepts.
                switch (importDialog.ItemImportTypes)
                {
                    case ImportLibraryDialog.LibraryImportType.All:
                        operation = "client.import.all_items";
                        break;
                    case ImportLibraryDialog.LibraryImportType.InformationModel:
                        operation = "client.import.information_model";
                        break;
                    case ImportLibraryDialog.LibraryImportType.DataAccess:
                        operation = "client.import.data_access";
                        break;
                    case ImportLibraryDialog.LibraryImportType.AnalysisFiles:
                        operation = "client.import.analysis_files";
                        break;
                    case ImportLibraryDialog.LibraryImportType.DataFunctions:
                        operation = "client.import.datafunctions";
                        break;
                    case ImportLibraryDialog.LibraryImportType.DataFiles:
                        operation = "client.import.data_files";
                        break;
                    case ImportLibraryDialog.LibraryImportType.ColorSchemes:
                        operation = "client.import.colorschemes";
                        break;
                    case ImportLibraryDialog.LibraryImportType.Mods:
                        operation = "client.import.mod";
                        break;
                    case ImportLibraryDialog.LibraryImportType.AutomationJob:
                        operation = "client.import.automation_job";
                        break;
                }

                LibraryUtilities.ExecuteLibraryOperation(() =>
                    importResultId = libraryManager.ImportItem(importDialog.FileName, selectedFolder.Id,
                                        libraryManager.GetTypesForOperation(operation),
                                        importDialog.IncludePermissons, importDialog.ConflictResolvingMethod,
                                        importDialog.PruneEmptyDirectories)
                    );

                if (!importResultId.Equals(Guid.Empty))
                {
                    // The true argument marks this result dialog as showing an import.
                    using (ImportExportResultDialog result = new ImportExportResultDialog(libraryManager, importResultId, true))
                    {
                        result.ShowDialog(this);
                    }
                }

                // The current folder is refreshed whichever folder was the target, so imported
                // items in the viewed folder or search appear.
                if (libraryExplorer.CurrentFolder != null)
                {
                    libraryExplorer.ClearFolderCache(libraryExplorer.CurrentFolder.Id);
                    UpdateFileBrowser();
                }
            }
        }

        private void EditButtonClick(object sender, EventArgs e)
        {
            DoEditDataAccess();
        }

        /// <summary>
        /// Picks the editor from the selected entry's type. Other types do nothing. The edit button
        /// and a double-click in the explorer both lead here.
        /// </summary>
        private void DoEditDataAccess()
        {
            if (libraryExplorer.SelectedEntry.ItemType.Equals(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection)))
            {
                libraryExplorer.EditSelectedDataConnection();
            }
            else if (libraryExplorer.SelectedEntry.ItemType.Equals(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource)))
            {
                libraryExplorer.EditSelectedConnectionDataSource();
            }
        }

        /// <summary>
        /// Exports the selected entry, or the current folder when nothing is selected.
        /// ExportLibraryDialog supplies the file, the item category and whether permissions are
        /// included. A non-empty result id opens the report.
        /// </summary>
        private void exportButton_Click(object sender, EventArgs e)
        {
            LibraryEntry selectedEntry = libraryExplorer.SelectedEntry;

            if (selectedEntry == null)
            {
                selectedEntry = libraryExplorer.CurrentFolder;
            }
            if (selectedEntry == null)
            {
                return;
            }

            using (ExportLibraryDialog exportDialog = new ExportLibraryDialog(libraryManager))
            {
                if (exportDialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                {
                    return;
                }

                string operation = null;
                // Maps each export category to its operation name. Its item types limit what
                // ExportItem writes.
                switch (exportDialog.ItemExportTypes)
                {
                    case ExportLibraryDialog.LibraryExportType.All:
                        operation = "client.export.all_items";
                        break;
                    case ExportLibraryDialog.LibraryExportType.InformationModel:
                        operation = "client.export.information_model";
                        break;
                    case ExportLibraryDialog.LibraryExportType.DataAccess:
                        operation = "client.export.data_access";
                        break;
                    case ExportLibraryDialog.LibraryExportType.AnalysisFiles:
                        operation = "client.export.analysis_files";
                        break;
                    case ExportLibraryDialog.LibraryExportType.DataFiles:
                        operation = "client.export.data_files";
                        break;
                    case ExportLibraryDialog.LibraryExportType.DataFunctions:
                        operation = "client.export.datafunctions";
                        break;
                    case ExportLibraryDialog.LibraryExportType.ColorSchemes:
                        operation = "client.export.colorschemes";
                        break;
                    case ExportLibraryDialog.LibraryExportType.Mods:
                        operation = "client.export.mod";
                        break;
                    case ExportLibraryDialog.LibraryExportType.AutomationJob:
                        operation = "client.export.automation_job";
                        break;
                }

                Guid exportResultId = Guid.Empty;

                LibraryUtilities.ExecuteLibraryOperation(() => exportResultId = libraryManager.ExportItem(exportDialog.FileName, selectedEntry.Id, libraryManager.GetTypesForOperation(operation), exportDialog.IncludePermissions));

                if (!exportResultId.Equals(Guid.Empty))
                {
                    // The false argument marks this result dialog as showing an export.
                    using (ImportExportResultDialog result = new ImportExportResultDialog(libraryManager, exportResultId, false))
                    {
                        result.ShowDialog(this);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the folder and the expression, so that later refreshes in search mode repeat this
        /// search in the same scope.
        /// </summary>
        private void searchFieldControl1_PerformSearch(object sender, PerformSearchEventArgs e)
        {
            searchFolder = libraryExplorer.CurrentFolder;
            searchExpression = e.SearchString;
            PerformSearch();
        }

        /// <summary>
        /// Reruns the stored search, hands the hits and their validity to the explorer, and
        /// disables new-folder creation while results are shown.
        /// </summary>
        private void PerformSearch()
        {
            LibraryEntry folder = searchFolder;
            bool isValid;
            IList<LibraryEntry> results = GetSearchResults(folder.Id, searchExpression, out isValid);

            libraryExplorer.UpdateSearchResults(results, isValid);
            newFolderButton.Enabled = false;
        }

        /// <summary>
        /// Gets the search results in a simple list. 
        /// </summary>
        /// <param name="searchFolderId">
        /// The search folder.
        /// </param>
        /// <param name="searchString">
        /// The search String.
        /// </param>
        /// <param name="isValid"></param>
        /// <returns>
        /// The list of found library entries.
        /// </returns>
        private IList<LibraryEntry> GetSearchResults(Guid searchFolderId, string searchString, out bool isValid)
        {
            // Starts valid. Only a LibraryException from the search marks the results invalid.
            List<LibraryEntry> searchResult = new List<LibraryEntry>();
            isValid = true;

            // A blank or all-whitespace string, such as "  ", returns an empty list with isValid
            // still true, without calling the library.
            if (string.IsNullOrEmpty(searchString.Trim()))
            {
                return searchResult;
            }

            // The searched types are the visible types, plus the search-only types, plus Folder
            // when showFoldersInSearch is set. Example: in data-access mode that is DataConnection
            // and DataSource, plus the "client.administrator.show.all" types, and no Folder.
            SearchParameters search = new SearchParameters
			{
				SearchPattern = searchString,
				ItemTypes = new List<InternalLibraryItemType>()
			};

            foreach (InternalLibraryItemType type in libraryExplorer.VisibleFileTypes)
            {
                search.ItemTypes.Add(type);
            }
            foreach (InternalLibraryItemType type in libraryExplorer.VisibleFileTypesOnlyInSearch)
            {
                search.ItemTypes.Add(type);
            }
            if (showFoldersInSearch)
            {
                search.ItemTypes.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
            }

            // Limits the search to the stored folder and caps it at the explorer's
            // MaxSearchResults, which InitializeComponent sets to 100.
            search.EntryIds.Add(searchFolderId);
            search.MaxResults = libraryExplorer.MaxSearchResults;

            try
            {
                // Only these fields are requested for each hit.
                searchResult.AddRange(libraryManager.Search(search, LibraryEntry.Fields.Id | LibraryEntry.Fields.Name | LibraryEntry.Fields.Title | LibraryEntry.Fields.ExtendedType | LibraryEntry.Fields.Permissions));
            }
            catch (LibraryException ex)
            {
                // Every LibraryException marks the results invalid. Faults other than
                // LibraryServiceException are also shown to the user. Exceptions of other types
                // are not caught here.
                if (ex.FaultCode != LibraryExceptionFaultCode.LibraryServiceException)
                {
                    LibraryUtilities.ShowLibraryExceptionErrorMessage(ex);
                }
                isValid = false;
            }
            return searchResult;
        }

        /// <summary>
        /// The common refresh after an action. In search mode it reruns the stored search;
        /// otherwise the explorer reloads its folder. Callers clear the relevant folder caches
        /// first, so the reload does not serve stale listings.
        /// </summary>
        private void UpdateFileBrowser()
        {
            if (libraryExplorer.Mode == LibraryOpenSave.Mode.Search)
            {
                PerformSearch();
            }
            else
            {
                libraryExplorer.UpdateFileBrowser();
            }
        }

        /// <summary>
        /// The adapter factory comes from the clicked item's Tag, filled when Init built the menu.
        /// A null model from TrySetUpDataConnection ends the flow. Otherwise the new connection
        /// goes to the settings dialog, which starts in the current folder. Unless the dialog was
        /// cancelled, the folder it reports through ParentId is refreshed.
        /// </summary>
        private void CreateDataConnectionToolStripItemClick(object sender, EventArgs e)
        {
            var factory = (DataAdapterFactory) ((ToolStripItem) sender).Tag;
            var context = new DataAdapterExecutionContext(mainApplication);
            VirtualJoinViewsModel model = DataAdapterUtilities.TrySetUpDataConnection(ParentForm, factory, context);
            if (model == null)
            {
                return;
            }

            var dataConnection = model.CreateDataConnection(Forms.Properties.Resources.DataConnectionNameSuggestion);
            var connectionBuilder = new DataConnectionBuilder(dataConnection);

            // An empty suggestion list is passed to the settings dialog.
            List<string> reuseDataSourceSuggestions = new List<string>();

            using (var dialog = new DataConnectionInLibrarySettingsDialog(context, connectionBuilder, libraryExplorer.CurrentFolder, model.TransientCredentials, reuseDataSourceSuggestions))
            {
                dialog.ShowDialog(this);
                if (dialog.DialogResult != DialogResult.Cancel)
                {
                    libraryExplorer.RefreshFolder(dialog.ParentId);
                }
            }
        }

        /// <summary>
        /// Sets up a data source with the clicked adapter. The credentials collected during setup
        /// are passed to the properties dialog. On any result other than Cancel, the folder given
        /// by the dialog's ParentId is reloaded.
        /// </summary>
        private void CreateDataSourceToolStripItemClick(object sender, EventArgs e)
        {
            DataAdapterFactory adapter = (DataAdapterFactory) ((ToolStripItem) sender).Tag;
            var context = new DataAdapterExecutionContext(mainApplication);
            AdapterCredentials credentials;
            DataAccessDataSource dataSource = DataAdapterUtilities.TrySetUpDataSource(ParentForm, context, adapter, out credentials);

            if (dataSource == null)
            {
                return;
            }

            var dataSourceBuilder = new DataAccessDataSourceBuilder(dataSource);

            List<string> reuseDataSourceSuggestions = new List<string>();

            using (var propertiesDialog = new DataSourceInLibraryPropertiesDialog(context, dataSourceBuilder, libraryExplorer.CurrentFolder, credentials, reuseDataSourceSuggestions))
            {
                propertiesDialog.ShowDialog(this);

                if (DialogResult.Cancel.Equals(propertiesDialog.DialogResult))
                {
                    return;
                }
                libraryExplorer.RefreshFolder(propertiesDialog.ParentId);
            }
        }

        /// <summary>
        /// Builds a data connection from a data source already in the library. The user browses
        /// from the current folder, a connection is created from the chosen entry along with its
        /// credentials, and the settings dialog follows. Any null result or a cancelled dialog ends
        /// the flow without a refresh.
        /// </summary>
        private void AddDataConnectionFromDataSourceInLibraryToolStripItemClick(object sender, EventArgs e)
        {
            var context = new DataAdapterExecutionContext(mainApplication);
            LibraryEntry libraryEntry = DataAdapterUtilities.BrowseLibraryForDataSource(ParentForm, context, libraryExplorer.CurrentFolder);
            if (libraryEntry == null)
            {
                return;
            }

            List<string> reuseDataSourceSuggestions = new List<string>();
            AdapterCredentials dataSourceCredentials;
            DataConnection dataConnection = DataAdapterUtilities.CreateConnectionFromLibraryDataSource(ParentForm, context, reuseDataSourceSuggestions, libraryEntry, out dataSourceCredentials);
            if (dataConnection == null)
            {
                return;
            }

            var builder = new DataConnectionBuilder(dataConnection);
            List<string> settingsDataSourceSuggestions = new List<string>();

            using (var dialog = new DataConnectionInLibrarySettingsDialog(context, builder, libraryExplorer.CurrentFolder, dataSourceCredentials, settingsDataSourceSuggestions))
            {
                dialog.ShowDialog(this);
                if (DialogResult.Cancel.Equals(dialog.DialogResult))
                {
                    return;
                }
                libraryExplorer.RefreshFolder(dialog.ParentId);
            }
        }

        /// <summary>
        /// A double-click edits only data sources and data connections, and only while editButton
        /// is enabled. The permission and ServerSide rules from the selection handler therefore
        /// apply here too.
        /// </summary>
        private void OnEntryDoubleClickInLibraryExplorer(object sender, SelectedEntryEventArgs e)
        {
            InternalLibraryItemType.KnownType type = e.SelectedEntry.ItemType.Type;
            if ((type == InternalLibraryItemType.KnownType.DataSource || type == InternalLibraryItemType.KnownType.DataConnection) && editButton.Enabled)
            {
                DoEditDataAccess();
            }
        }
        #endregion

        #region Dispose and autogenerated components

        /// <summary>
        /// Releases the components container when disposing, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the toolbar with its nine items and wires each button to its click handler.
        /// Toolbar and search field share one row of the table layout. The explorer runs in admin
        /// mode with 100 as the search cap, and its double-click and the search field's search
        /// event are wired here. Layout is suspended while resources are applied and resumed at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LibraryAdminControl));
            this.toolStrip = new ToolStrip();
            this.newFolderButton = new ToolStripButton();
            this.addNewButton = new ToolStripDropDownButton();
            this.dataSourceToolStripMenuItem = new ToolStripMenuItem();
            this.dataConnectionToolStripMenuItem = new ToolStripMenuItem();
            this.editButton = new ToolStripButton();
            this.deleteButton = new ToolStripButton();
            this.moveButton = new ToolStripButton();
            this.copyButton = new ToolStripButton();
            this.renameButton = new ToolStripButton();
            this.importButton = new ToolStripButton();
            this.exportButton = new ToolStripButton();
            this.panel1 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.libraryExplorer = new Application.Library.LibraryOpenSave.LibraryExplorer();
            this.searchFieldControl = new Application.Library.LibraryOpenSave.SearchFieldControl();
            this.libraryInfoControl = new Application.Library.LibraryInfoControl();
            this.toolStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
            this.toolStrip.GripMargin = new Padding(0);
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
            this.newFolderButton,
            this.addNewButton,
            this.editButton,
            this.deleteButton,
            this.moveButton,
            this.copyButton,
            this.renameButton,
            this.importButton,
            this.exportButton});
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.TabStop = true;
            // 
            // newFolderButton
            // 
            this.newFolderButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.LibraryAdminNewFolder;
            resources.ApplyResources(this.newFolderButton, "newFolderButton");
            this.newFolderButton.Margin = new Padding(8, 1, 10, 2);
            this.newFolderButton.Name = "newFolderButton";
            this.newFolderButton.Click += new EventHandler(this.newFolderButton_Click);
            // 
            // addNewButton
            // 
            this.addNewButton.DropDownItems.AddRange(new ToolStripItem[] {
            this.dataSourceToolStripMenuItem,
            this.dataConnectionToolStripMenuItem});
            this.addNewButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.AddTab;
            resources.ApplyResources(this.addNewButton, "addNewButton");
            this.addNewButton.Margin = new Padding(0, 1, 10, 2);
            this.addNewButton.Name = "addNewButton";
            // 
            // dataSourceToolStripMenuItem
            // 
            this.dataSourceToolStripMenuItem.Name = "dataSourceToolStripMenuItem";
            resources.ApplyResources(this.dataSourceToolStripMenuItem, "dataSourceToolStripMenuItem");
            // 
            // dataConnectionToolStripMenuItem
            // 
            this.dataConnectionToolStripMenuItem.Name = "dataConnectionToolStripMenuItem";
            resources.ApplyResources(this.dataConnectionToolStripMenuItem, "dataConnectionToolStripMenuItem");
            // 
            // editButton
            // 
            this.editButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.DataSourceEdit;
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Margin = new Padding(0, 1, 10, 2);
            this.editButton.Name = "editButton";
            this.editButton.Click += new EventHandler(this.EditButtonClick);
            // 
            // deleteButton
            // 
            this.deleteButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.LibraryAdminDelete;
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Margin = new Padding(0, 1, 10, 2);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Click += new EventHandler(this.deleteButton_Click);
            // 
            // moveButton
            // 
            this.moveButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.LibraryAdminMove;
            resources.ApplyResources(this.moveButton, "moveButton");
            this.moveButton.Margin = new Padding(0, 1, 10, 2);
            this.moveButton.Name = "moveButton";
            this.moveButton.Click += new EventHandler(this.moveButton_Click);
            // 
            // copyButton
            // 
            this.copyButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.LibraryAdminCopy;
            resources.ApplyResources(this.copyButton, "copyButton");
            this.copyButton.Margin = new Padding(0, 1, 10, 2);
            this.copyButton.Name = "copyButton";
            this.copyButton.Click += new EventHandler(this.copyButton_Click);
            // 
            // renameButton
            // 
            this.renameButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.DataSourceRename;
            resources.ApplyResources(this.renameButton, "renameButton");
            this.renameButton.Margin = new Padding(0, 1, 10, 2);
            this.renameButton.Name = "renameButton";
            this.renameButton.Click += new EventHandler(this.RenameButtonClick);
            // 
            // importButton
            // 
            this.importButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.LibraryAdminImport;
            resources.ApplyResources(this.importButton, "importButton");
            this.importButton.Margin = new Padding(0, 1, 10, 2);
            this.importButton.Name = "importButton";
            this.importButton.Click += new EventHandler(this.importButton_Click);
            // 
            // exportButton
            // 
            this.exportButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.LibraryAdminExport;
            resources.ApplyResources(this.exportButton, "exportButton");
            this.exportButton.Margin = new Padding(0, 1, 10, 2);
            this.exportButton.Name = "exportButton";
            this.exportButton.Click += new EventHandler(this.exportButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.toolStrip, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.searchFieldControl, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // libraryExplorer
            // 
            this.libraryExplorer.AdminMode = true;
            this.libraryExplorer.DataAccessMode = false;
            resources.ApplyResources(this.libraryExplorer, "libraryExplorer");
            this.libraryExplorer.MainApplication = null;
            this.libraryExplorer.MaxSearchResults = 100;
            this.libraryExplorer.Name = "libraryExplorer";
            this.libraryExplorer.EntryDoubleClick += new EventHandler<SelectedEntryEventArgs>(OnEntryDoubleClickInLibraryExplorer);
            // 
            // searchFieldControl
            // 
            resources.ApplyResources(this.searchFieldControl, "searchFieldControl");
            this.searchFieldControl.BackColor = SystemColors.Control;
            this.searchFieldControl.DefaultSearchString = Forms.Properties.Resources.IsSearchDefaultText;
            this.searchFieldControl.Name = "searchFieldControl";
            this.searchFieldControl.ShowClearLink = false;
            this.searchFieldControl.PerformSearch += new EventHandler<PerformSearchEventArgs>(this.searchFieldControl1_PerformSearch);
            // 
            // libraryInfoControl
            // 
            resources.ApplyResources(this.libraryInfoControl, "libraryInfoControl");
            this.libraryInfoControl.Name = "libraryInfoControl";
            // 
            // LibraryAdminControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.libraryExplorer);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.libraryInfoControl);
            this.Name = "LibraryAdminControl";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
