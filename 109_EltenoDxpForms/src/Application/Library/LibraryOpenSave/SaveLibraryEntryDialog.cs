/*
 * Runs a modal Windows Forms dialog where the user picks a library folder and a title under which
 * an item of one library item type will be saved. The dialog hosts a LibraryExplorer, starts it at
 * a folder taken from a given path, a given folder, the remembered last save folder or the library
 * root, and keeps the Save and New Folder buttons in step with the title's validity and the
 * folder's permissions. Clicking Save checks the current folder for an entry of the same title and
 * type, asks before overwriting, and leaves the chosen or new unsaved entry in
 * SelectedLibraryEntry with DialogResult.OK. A second path reads and rewrites the current folder's
 * access control entries through a permissions dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Panel = System.Windows.Forms.Panel;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.UserSettings;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using IPrincipal = Elteno.Dxp.Forms.Application.Administration.IPrincipal;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
    using AccessControlEntry = Elteno.Dxp.Framework.Library.AccessControlEntry;
    using SearchParameters = Elteno.Dxp.Framework.Library.SearchParameters;
    internal class SaveLibraryEntryDialog : Form
    {
        /// <summary>
        /// Application context; the library manager and preference manager are resolved from it.
        /// </summary>
        private readonly AnalysisApplication context;
        /// <summary>
        /// Explorer control created in the private constructor and docked into
        /// LibraryExplorerPanel; its CurrentFolder is the folder the entry is saved into.
        /// </summary>
        private readonly LibraryExplorer libraryExplorer;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SaveLibraryEntryDialog));
        private readonly InternalLibraryManager internalLibraryManager;
        /// <summary>
        /// The one item type the explorer shows and that the existence searches and new unsaved
        /// entries use.
        /// </summary>
        private readonly InternalLibraryItemType itemType;
        /// <summary>
        /// Result of the dialog: an existing entry to overwrite, a new unsaved entry, or null when
        /// nothing is chosen.
        /// </summary>
        private LibraryEntry selectedLibraryEntry;
        /// <summary>
        /// Mod being saved, passed to the overwrite dialog; it stays null unless the ModDefinition
        /// constructor is used.
        /// </summary>
        private readonly ModDefinition modDefinition;

        private IContainer components;
        private Button helpButton;
        private Button cancelButton;
        private Button SaveButton;
        private Button NewFolderButton;
        private Button FolderPermissionsButton;
        private Label label1;
        private Label label2;
        private TextBox NameTextBox;
        private TextBox KeywordsTextBox;
        private DxpHelpProvider helpProvider;
        private Panel LibraryExplorerPanel;
        private ErrorProvider ErrorProvider;


        /// <summary>
        /// Splits initialItemPath into a parent folder path and a title, starts the explorer in
        /// that folder if it resolves, and prefills the name box with the title.
        /// </summary>
        internal SaveLibraryEntryDialog(AnalysisApplication context, InternalLibraryItemType itemType, string initialItemPath)
            : this(context, itemType)
        {
            LibraryEntry folder = null;
            string title = string.Empty;

            if (!string.IsNullOrWhiteSpace(initialItemPath))
            {
                string parentPath = LibraryEntry.GetParentPath(initialItemPath);

                title = LibraryEntry.GetTitleFromPath(initialItemPath);

                if (!string.IsNullOrWhiteSpace(parentPath))
                {
                    try
                    {
                        InternalLibraryManager libraryManager = context.GetService<InternalLibraryManager>();

                        // The path is resolved only as a Folder; Guid.Empty is treated as "no such
                        // folder", and any exception is logged below so the dialog still opens at
                        // a fallback folder.
                        Guid folderId = libraryManager.PathToId(parentPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
                        if (folderId != Guid.Empty)
                        {
                            folder = libraryManager.GetEntry(folderId, LibraryEntry.Fields.BaseFields);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Could not get the folder for the initialItemPath: " + initialItemPath, ex);
                    }
                }
            }

            if (folder != null)
            {
                // folder from path exists, so set the library explorers starting directory
                libraryExplorer.CurrentFolder = folder;
            }
            else
            {
                // Covers an empty path, a path with no parent part, and a parent that could not be
                // found or loaded.
                SetInitialFoder();
            }

            // Setting the title fires NameTextBox_TextChanged, which validates it and updates the
            // buttons.
            if (!string.IsNullOrWhiteSpace(title))
            {
                this.LibraryEntryTitle = title;
            }

            this.libraryExplorer.Refresh();
        }


        /// <summary>
        /// Starts the explorer in startFolder, or at the remembered or root folder when it is null.
        /// </summary>
        internal SaveLibraryEntryDialog(AnalysisApplication context, InternalLibraryItemType itemType, LibraryEntry startFolder)
            : this(context, itemType)
        {
            if (startFolder != null)
            {
                // folder from exists, so set the library explorers starting directory
                libraryExplorer.CurrentFolder = startFolder;
            }
            else
            {
                SetInitialFoder();
            }

            this.libraryExplorer.Refresh();
        }

        /// <summary>
        /// Runs the path-based setup first and only then stores the mod; modDefinition is read in
        /// SaveButton_Click alone, so it is set before it can be used.
        /// </summary>
        internal SaveLibraryEntryDialog(AnalysisApplication context, InternalLibraryItemType itemType, string initialItemPath, ModDefinition modDefinition)
            : this(context, itemType, initialItemPath)
        {
            this.modDefinition = modDefinition;
        }

        /// <summary>
        /// Shared setup that every public constructor runs after InitializeComponent and before its
        /// own start-folder logic.
        /// </summary>
        private SaveLibraryEntryDialog(AnalysisApplication context, InternalLibraryItemType itemType)
            : this()
        {
            Robustness.ValidateArgumentNotNull("context", context);
            Robustness.ValidateArgumentNotNull("itemType", itemType);

            this.context = context;
            this.internalLibraryManager = this.context.GetService<InternalLibraryManager>();

            // Replaces the OK result the designer gives the Save button, so a click no longer
            // closes the form by itself; SaveButton_Click sets DialogResult only once the title
            // and overwrite checks pass.
            this.SaveButton.DialogResult = DialogResult.None;
            
            // The panel holds no controls from the designer, so the explorer just added is at
            // index 0.
            this.LibraryExplorerPanel.Controls.Add(new LibraryExplorer());
            this.libraryExplorer = (LibraryExplorer)this.LibraryExplorerPanel.Controls[0];
            this.libraryExplorer.Dock = DockStyle.Fill;
            this.libraryExplorer.InternalLibraryManager = this.internalLibraryManager;
            this.libraryExplorer.Mode = Mode.Save;
            this.libraryExplorer.AllowDelete = true;
            // Restricts the explorer to the item type being saved; folders are still shown, as the
            // EntryClick handler relies on.
            this.libraryExplorer.VisibleFileTypes = new List<InternalLibraryItemType>(new[] { itemType });
            this.libraryExplorer.AdminMode = false;

            this.libraryExplorer.EntryClick += LibraryExplorer_EntryClick;
            this.selectedLibraryEntry = null;

            this.itemType = itemType;
        }

        // Need this for the designer to work properly
        private SaveLibraryEntryDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the hosted explorer's current folder.
        /// </summary>
        internal LibraryEntry CurrentFolder
        {
            get
            {
                return this.libraryExplorer.CurrentFolder;
            }
            set
            {
                this.libraryExplorer.CurrentFolder = value;
            }
        }

        internal string LibraryEntryTitle
        {
            get { return this.NameTextBox.Text; }
            set { this.NameTextBox.Text = value; }
        }

        internal LibraryEntry SelectedLibraryEntry
        {
            get { return this.selectedLibraryEntry; }
        }

        internal string Keywords
        {
            get { return this.KeywordsTextBox.Text; }
            set { this.KeywordsTextBox.Text = value; }
        }


        /// <summary>
        /// Keeps the selection and the keywords box in step with clicks in the explorer. A null
        /// entry only refreshes the buttons. A folder click clears the selection unless the folder
        /// is the current folder's parent (the ".." entry) and not the root, in which case the
        /// earlier selection is kept. A file click copies its title into the name box and selects
        /// it.
        /// </summary>
        internal void LibraryExplorer_EntryClick(object sender, SelectedEntryEventArgs e)
        {
            if (e.SelectedEntry == null)
            {
                SetButtonState();
                return;
            }

            if (e.SelectedEntry.ItemType.Type == InternalLibraryItemType.KnownType.Folder)
            {
                if (e.SelectedEntry.Id != libraryExplorer.CurrentFolder.ParentId || e.SelectedEntry.IsRoot)
                {
                    this.selectedLibraryEntry = null;
                }
            }
            else
            {
                this.NameTextBox.Text = e.SelectedEntry.Title;
                this.selectedLibraryEntry = e.SelectedEntry;
            }

            if (this.selectedLibraryEntry != null)
            {
                // Prefills keywords from the selected entry so that overwriting keeps them unless
                // the user edits them.
                this.KeywordsTextBox.Text = LibraryPropertyCollection.MakeKeywordString(this.selectedLibraryEntry.Properties.Keywords);
            }

            this.SetButtonState();
        }

        /// <summary>
        /// Maps a principal to the EltenoPrincipal form, with only its id and name, that access
        /// control entries need.
        /// </summary>
        private static EltenoPrincipal ConvertPrincipal(IPrincipal principal)
        {
            return new EltenoPrincipal { guid = principal.Id, name = principal.Name };
        }

        /// <summary>
        /// Tries the folder id remembered in LibraryUserSettings, loading it with Permissions so
        /// SetButtonState can test modify rights, and falls back to the library root. Failures are
        /// absorbed by the silent wrapper; if both lookups fail the explorer's folder is left as it
        /// was.
        /// </summary>
        private void SetInitialFoder()
        {
            PreferenceManager preferenceManager = this.context.GetService<PreferenceManager>();
            var userSettings = preferenceManager.GetPreference<LibraryUserSettings>();

            bool success = false;
            LibraryEntry folder = null;

            if (userSettings.LastSaveFolderGuid != Guid.Empty)
            {
                success = LibraryUtilities.ExecuteLibraryOperationSilent(delegate
                {
                    folder = internalLibraryManager.TryGetEntry(userSettings.LastSaveFolderGuid, LibraryEntry.Fields.Permissions);
                });
            }

            if (!success || folder == null)
            {
                // no saved last save location or if the folder doesn't exist, initialize in the root.
                success = LibraryUtilities.ExecuteLibraryOperationSilent(delegate
                {
                    folder = internalLibraryManager.GetRoot();
                });
            }

            if (folder != null)
            {
                this.libraryExplorer.CurrentFolder = folder;
            }
        }

        /// <summary>
        /// Save needs a valid title, a selection that is not the ".." entry, and modify rights on
        /// the current folder; New Folder needs only the modify rights.
        /// </summary>
        private void SetButtonState()
        {
            bool validTitle = LibraryUtilities.IsValidTitle(this.NameTextBox.Text);
            bool validEntry = IsValidEntry();
            // The mask keeps the bits of Modify that Browse lacks, so the folder qualifies only if
            // it holds a right beyond browsing; with no current folder both buttons are disabled.
            bool modifyPermission = (this.libraryExplorer.CurrentFolder != null) && ((this.libraryExplorer.CurrentFolder.Permissions & (Permissions.Modify & ~Permissions.Browse)) != Permissions.None);

            this.SaveButton.Enabled = validTitle && validEntry && modifyPermission;
            this.NewFolderButton.Enabled = modifyPermission;
        }

        /// <summary>
        /// False only when the explorer's selection is the current folder's parent, the ".." entry.
        /// </summary>
        private bool IsValidEntry()
        {
            if (libraryExplorer.SelectedEntry != null && // if an entry is selected
                libraryExplorer.SelectedEntry.Id == libraryExplorer.CurrentFolder.ParentId) // and the selected entry is the parent of the current folder
            {
                return false; // this entry is means "..", so the entry isn't valid
            }

            return true;
        }

        /// <summary>
        /// Stores the current folder id into the user's library settings object so the next dialog
        /// opened through SetInitialFoder starts there.
        /// </summary>
        private void SaveLastSaveFolderGuidPreference()
        {
            PreferenceManager preferenceManager = this.context.GetService<PreferenceManager>();
            var userSettings = preferenceManager.GetPreference<LibraryUserSettings>();
            userSettings.LastSaveFolderGuid = libraryExplorer.CurrentFolder.Id;
        }

        /// <summary>
        /// An empty title returns with DialogResult still None, so the form stays open. The same
        /// happens when the existence search fails or the user declines to overwrite. Only OK from
        /// either confirmation path, or a title not yet used in the folder, closes the dialog with
        /// a selected entry.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            string title = this.NameTextBox.Text;
            if (string.IsNullOrEmpty(title))
            {
                return;
            }

            bool exists = false;
            bool success = this.TryIfLibraryEntryExists(title, out exists);
            if (!success)
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            if (exists)
            {
                // Loads the existing entry with base fields to decide which confirmation to show.
                LibraryEntry currentEntry = GetLibraryEntryFromTitle(title);

                DialogResult dialogResult;

                ModDefinition.ReadResult sourceMod = null;
                // A Mod entry gets the richer overwrite dialog only if its stored definition can
                // be read and is valid; otherwise the plain Yes/No question below is used.
                if (currentEntry.ItemType.Type.Equals(InternalLibraryItemType.KnownType.Mod))
                {
                    var result = currentEntry.LoadModDefinition(internalLibraryManager);
                    if (result.IsValid)
                    {
                        sourceMod = result;
                    }
                }

                if (sourceMod != null)
                {
                    var signatureTrustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
                    // Refreshes the stored mod's signature trust before the overwrite dialog shows
                    // it.
                    sourceMod.ModDefinition?.SignatureInfo.SyncTrustIfNeeded(signatureTrustService);

                    using (var dialog = new OverwriteLibraryEntryDialog(context, sourceMod, this.modDefinition))
                    {
                        dialogResult = dialog.ShowDialog(this);
                    }
                }
                else

                {
                    // The second button (No) is the default, so pressing Enter does not overwrite.
                    dialogResult = MessageBox.Show(Localization.Format(Resources.LibraryOverwriteExistingFile, title),
                        Resources.LibraryOverwriteExistingFileDialogTitle,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxUtilities.GetMessageBoxOptions(this)); 
                    // Mapping Yes to OK lets both confirmation paths share the check below.
                    if (dialogResult == DialogResult.Yes)
                    {
                        dialogResult = DialogResult.OK;
                    }
                }

                if (dialogResult == DialogResult.OK)
                {
                    // The entry is looked up again by title, so SelectedLibraryEntry is the
                    // existing entry in the current folder.
                    this.selectedLibraryEntry = GetLibraryEntryFromTitle(title);
                    this.SaveLastSaveFolderGuidPreference();

                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    this.selectedLibraryEntry = null;
                    this.DialogResult = DialogResult.None;
                }
            }
            else
            {
                // No entry of this title and type exists in the folder, so a new unsaved entry is
                // made with the folder as parent and an empty fourth argument.
                this.selectedLibraryEntry = LibraryEntry.CreateUnsavedEntry(this.itemType, this.libraryExplorer.CurrentFolder.Id, title, string.Empty);
                this.SaveLastSaveFolderGuidPreference();

                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Returns false when the library operation fails; exists is true when a search limited to
        /// the current folder, the item type and the exact title finds at least one entry. The
        /// local variable is needed because an anonymous delegate cannot assign an out parameter.
        /// </summary>
        private bool TryIfLibraryEntryExists(string libraryEntryTitle, out bool exists)
        {
            bool localExists = false;
            var success = LibraryUtilities.ExecuteLibraryOperation(delegate
            {
                Guid parentGuid = this.libraryExplorer.CurrentFolder.Id;

                var searchParameter = new SearchParameters
                {
                    SearchPattern = "PARENT_ID::\"" + parentGuid + "\" and TITLE::\"" + libraryEntryTitle + "\""
                };
                searchParameter.ItemTypes.Add(this.itemType);

                // Fields.None is enough because only the match count is used.
                localExists = internalLibraryManager.Search(searchParameter, LibraryEntry.Fields.None).Count > 0;
            });

            exists = localExists;

            return success;
        }

        /// <summary>
        /// Same search as TryIfLibraryEntryExists but fetching base fields and returning the first
        /// match, or null when none match. It runs without the library operation wrapper, so
        /// failures propagate to the caller.
        /// </summary>
        private LibraryEntry GetLibraryEntryFromTitle(string libraryEntryTitle)
        {
            Guid parentGuid = this.libraryExplorer.CurrentFolder.Id;

            var searchParameter = new SearchParameters
            {
                SearchPattern = "PARENT_ID::\"" + parentGuid + "\" and TITLE::\"" + libraryEntryTitle + "\""
            };
            searchParameter.ItemTypes.Add(this.itemType);

            var entries = internalLibraryManager.Search(searchParameter, LibraryEntry.Fields.BaseFields);

            if (entries.Count > 0)
            {
                return entries[0];
            }
            return null;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Uses the namespace, navigator and keyword that InitializeComponent assigns to the
            // help provider for this form.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void NewFolderButton_Click(object sender, EventArgs e)
        {
            // A null result means no folder was created, and the explorer stays where it was.
            var newFolder = this.libraryExplorer.CreateNewFolder();

            if (newFolder != null)
            {
                this.libraryExplorer.CurrentFolder = newFolder;
            }
        }

        /// <summary>
        /// Builds four member groups from the folder's access control entries, shows
        /// SetFolderPermissionsDialog, and writes back the user's choice. On success the explorer's
        /// cache for the folder is dropped and the buttons are re-evaluated, as the user's own
        /// rights may have changed. If the folder no longer exists or has an invalid parent, the
        /// explorer moves to the closest existing parent.
        /// </summary>
        private void FolderPermissionsButton_Click(object sender, EventArgs e)
        {
            bool hasModifyRights = false;
            LibraryEntry selectedFolder = this.libraryExplorer.CurrentFolder;
            bool inherit = false;
            Administration.Group accessMembers = new Administration.Group("access");
            Administration.Group browseMembers = new Administration.Group("browse");
            Administration.Group modifyMembers = new Administration.Group("modify");
            Administration.Group fullMembers = new Administration.Group("full");

            List<AccessControlEntry> acls = null;
            var userEntry = Permissions.None;

            LibraryException e2;
            if (LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
                    delegate
                    {
                        var userDirectoryHandler = new Administration.UserDirectoryHandler(this.context);

                        acls = this.internalLibraryManager.GetAccessControlEntries(selectedFolder);

                        // get the users permissions on this entry
                        if (selectedFolder.HasField(LibraryEntry.Fields.Permissions))
                        {
                            // Uses the permissions already loaded with the folder, otherwise
                            // reloads the folder with Permissions; if that fails userEntry stays
                            // None.
                            userEntry = selectedFolder.Permissions;
                        }
                        else
                        {
                            LibraryEntry newEntry = null;
                            LibraryUtilities.ExecuteLibraryOperation(delegate
                            {
                                newEntry = this.internalLibraryManager.TryGetEntry(selectedFolder.Id, LibraryEntry.Fields.Permissions);
                            });
                            if (newEntry != null)
                            {
                                userEntry = newEntry.Permissions;
                            }
                        }
                        // The flag is set only when the user holds a bit of Full that Modify does
                        // not include.
                        if ((userEntry & (Permissions.Full & ~Permissions.Modify)) != Permissions.None)
                        {
                            hasModifyRights = true;
                        }

                        foreach (AccessControlEntry acl in acls)
                        {
                            Guid inheritance = acl.InheritedFrom;
                            // Any entry inherited from another folder id marks the folder as
                            // inheriting.
                            if (!inheritance.Equals(selectedFolder.Id))
                            {
                                inherit = true;
                            }

                            IPrincipal principal;
                            if (acl.Principal is GroupPrincipal)
                            {
                                principal = new Administration.Group((GroupPrincipal)acl.Principal);
                            }
                            else
                            {
                                principal = new Administration.User((UserPrincipal)acl.Principal);
                            }

                            Permissions p = acl.Permissions;


                            // Each entry is filed under the highest level it reaches, testing bits
                            // unique to Full, then to Modify, then to Browse, then AccessRead; an
                            // entry with none of these bits is left out of all groups.
                            if ((p & (Permissions.Full & ~Permissions.Modify)) != Permissions.None)
                            {
                                fullMembers.Add(principal);
                            }
                            else if ((p & (Permissions.Modify & ~Permissions.Browse)) != Permissions.None)
                            {
                                modifyMembers.Add(principal);
                            }
                            else if ((p & (Permissions.Browse & ~Permissions.AccessRead)) != Permissions.None)
                            {
                                browseMembers.Add(principal);
                            }
                            else if ((p & Permissions.AccessRead) != Permissions.None)
                            {
                                accessMembers.Add(principal);
                            }
                        }

                        // done getting the current permission settings, now give them to the dialog
                        var permissionsWindow = new SetFolderPermissionsDialog(
                            selectedFolder.Title,
                            selectedFolder.IsRoot,
                            inherit,
                            accessMembers,
                            browseMembers,
                            modifyMembers,
                            fullMembers,
                            userDirectoryHandler,
                            hasModifyRights);
                        // Owned by the main form rather than this dialog.
                        if (permissionsWindow.ShowDialog(MainForm.Current) == DialogResult.OK)
                        {
                            if (permissionsWindow.InheritPermissions)
                            {
                                // Choosing inheritance drops the folder's own entries instead of
                                // writing new ones.
                                this.internalLibraryManager.AccessControlManager.ClearAllPermissions(selectedFolder.Id, false);
                            }
                            else
                            {
                                // get the results
                                inherit = permissionsWindow.InheritPermissions;
                                accessMembers = permissionsWindow.AccessMembers;
                                browseMembers = permissionsWindow.BrowseMembers;
                                modifyMembers = permissionsWindow.ModifyMembers;
                                fullMembers = permissionsWindow.FullMembers;

                                var acesToSet = new List<AccessControlEntry>();

                                // a principal can be set into only one of the groups access, browse, modify or full.
                                // therefore we must make sure that we only set the acl once per principal.
                                var alreadyAddedPrincipals = new Set<string>();

                                // The order Full, Modify, Browse, AccessRead makes a principal
                                // present in several groups keep its highest level: a principal in
                                // both the full and browse groups gets one Full entry, as the
                                // browse pass finds its id already recorded.
                                acesToSet.AddRange(CreateAcls(selectedFolder, Permissions.Full, fullMembers, alreadyAddedPrincipals));
                                acesToSet.AddRange(CreateAcls(selectedFolder, Permissions.Modify, modifyMembers, alreadyAddedPrincipals));
                                acesToSet.AddRange(CreateAcls(selectedFolder, Permissions.Browse, browseMembers, alreadyAddedPrincipals));
                                acesToSet.AddRange(CreateAcls(selectedFolder, Permissions.AccessRead, accessMembers, alreadyAddedPrincipals));

                                this.internalLibraryManager.AccessControlManager.SetPermissions(selectedFolder.Id, acesToSet);
                            }
                        }
                    }, selectedFolder.Title, this, out e2))
            {
                this.libraryExplorer.ClearFolderCache(selectedFolder.Id);
                this.libraryExplorer.UpdateFileBrowser();
                this.SetButtonState();
            }
            else if (e2 != null)
            {
                if (e2.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist ||
                    e2.FaultCode == LibraryExceptionFaultCode.InvalidParent)
                {
                    this.libraryExplorer.SetClosestExistingParentFolder(selectedFolder);
                }
            }
        }

        /// <summary>
        /// Creates one entry with permission p on the folder for each principal in the group whose
        /// id is not in alreadyAddedPrincipals, then records that id. Both folder id arguments are
        /// the folder's own id.
        /// </summary>
        private static List<AccessControlEntry> CreateAcls(LibraryEntry selectedFolder, Permissions p, Administration.Group permissions, Set<string> alreadyAddedPrincipals)
        {
            List<AccessControlEntry> acesToSet = new List<AccessControlEntry>();

            foreach (IPrincipal principal in permissions)
            {
                if (!alreadyAddedPrincipals.Contains(principal.Id))
                {
                    var sPrincipal = ConvertPrincipal(principal);
                    AccessControlEntry ace = new AccessControlEntry(selectedFolder.Id, selectedFolder.Id, p, sPrincipal);
                    acesToSet.Add(ace);

                    alreadyAddedPrincipals.Add(principal.Id);
                }
            }

            return acesToSet;
        }

        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Shows the specific reason the title is invalid next to the name box, or clears the
            // indicator once the title is valid.
            LibraryUtilities.ErrorType error = LibraryUtilities.CheckValidTitle(NameTextBox.Text);
            if (error != LibraryUtilities.ErrorType.NoError)
            {
                // A negative padding places the error icon inside the right edge of the text box.
                ErrorProvider.SetIconPadding(NameTextBox, -16);
                ErrorProvider.SetError(NameTextBox, LibraryUtilities.InvalidTitleErrorMessage(error));
            }
            else
            {
                ErrorProvider.Clear();
            }

            this.SetButtonState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout. The OK result given to SaveButton here is reset to None by
        /// the constructor, while AcceptButton still makes Enter trigger SaveButton_Click and
        /// CancelButton makes Escape close the form with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SaveLibraryEntryDialog));
            this.helpButton = new Button();
            this.cancelButton = new Button();
            this.SaveButton = new Button();
            this.NewFolderButton = new Button();
            this.FolderPermissionsButton = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.NameTextBox = new TextBox();
            this.KeywordsTextBox = new TextBox();
            this.helpProvider = new DxpHelpProvider();
            this.LibraryExplorerPanel = new Panel();
            this.ErrorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.ErrorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.HelpButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // SaveButton
            // 
            resources.ApplyResources(this.SaveButton, "SaveButton");
            this.SaveButton.DialogResult = DialogResult.OK;
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            // 
            // NewFolderButton
            // 
            resources.ApplyResources(this.NewFolderButton, "NewFolderButton");
            this.NewFolderButton.Name = "NewFolderButton";
            this.NewFolderButton.UseVisualStyleBackColor = true;
            this.NewFolderButton.Click += new EventHandler(this.NewFolderButton_Click);
            // 
            // FolderPermissionsButton
            // 
            resources.ApplyResources(this.FolderPermissionsButton, "FolderPermissionsButton");
            this.FolderPermissionsButton.Name = "FolderPermissionsButton";
            this.FolderPermissionsButton.UseVisualStyleBackColor = true;
            this.FolderPermissionsButton.Click += new EventHandler(this.FolderPermissionsButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // NameTextBox
            // 
            resources.ApplyResources(this.NameTextBox, "NameTextBox");
            this.ErrorProvider.SetIconPadding(this.NameTextBox, (int)resources.GetObject("NameTextBox.IconPadding"));
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.TextChanged += new EventHandler(this.NameTextBox_TextChanged);
            // 
            // KeywordsTextBox
            // 
            resources.ApplyResources(this.KeywordsTextBox, "KeywordsTextBox");
            this.KeywordsTextBox.Name = "KeywordsTextBox";
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // LibraryExplorerPanel
            // 
            resources.ApplyResources(this.LibraryExplorerPanel, "LibraryExplorerPanel");
            this.LibraryExplorerPanel.Name = "LibraryExplorerPanel";
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.ErrorProvider.ContainerControl = this;
            // 
            // SaveLibraryEntryDialog
            // 
            this.AcceptButton = this.SaveButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.CausesValidation = false;
            this.Controls.Add(this.LibraryExplorerPanel);
            this.Controls.Add(this.KeywordsTextBox);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.FolderPermissionsButton);
            this.Controls.Add(this.NewFolderButton);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveLibraryEntryDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)this.ErrorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
