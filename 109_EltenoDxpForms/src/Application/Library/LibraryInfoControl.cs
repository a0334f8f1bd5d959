/*
 * Shows read-only details of one library entry (name, description, keywords, client link and an
 * optional web player link) and lets the user edit its properties through a dialog when the entry
 * grants write permission. Init must run first: it stores the library manager, blanks the fields,
 * passes the same handler and manager to the embedded permissions control, and hides the web
 * player row when no base URI is available. SetCurrentItem refills the fields for the selected
 * entry, and SetCurrentViewedFolder records the browsed folder and forwards it to the permissions
 * control. After the edit dialog is confirmed and the save succeeds, the control raises
 * EntryHasChanged so its owner can refresh.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Forms.Application.Library
{
    [DoNotUseOutsideAssembly]
    internal partial class LibraryInfoControl : UserControl
    {
        /// <summary>
        /// Set by Init; the edit handler uses it both to build the properties dialog and to save
        /// the edited entry.
        /// </summary>
        private InternalLibraryManager libraryManager;
        /// <summary>
        /// Entry whose details are shown; it may be null or the root, and in both cases the fields
        /// are blank and editing is disabled.
        /// </summary>
        private LibraryEntry currentEntry;
        /// <summary>
        /// Folder being browsed, kept apart from the selected entry; it is cleared when a save
        /// fails for insufficient permissions.
        /// </summary>
        private LibraryEntry currentFolderEntry;

        /// <summary>
        /// Raised only when the dialog was confirmed and the save succeeded; it carries no data
        /// about the changed entry.
        /// </summary>
        public event EventHandler<EventArgs> EntryHasChanged;

        public LibraryInfoControl()
        {
            InitializeComponent();
        }

        public LibraryEntry CurrentFolder { get { return currentFolderEntry; } }
        public LibraryEntry CurrentEntry { get { return currentEntry; } }

        internal void Init(UserDirectoryHandler adminHandler, InternalLibraryManager libraryManager)
        {
            this.libraryManager = libraryManager;
            // Blanks every field and disables the edit link before any entry is selected.
            SetCurrentItem(null);

            permissionsInfoControl.Init(adminHandler, libraryManager);

            // If the service is missing or reports no web player base URI, the web player row is
            // hidden; nothing here shows it again, although SetCurrentItem still writes its text
            // box.
            ConnectivityService connectivityService = AnalysisServices.GetService<ConnectivityService>();
            Uri webPlayerBaseUri = null;
            if (connectivityService != null)
            {
                webPlayerBaseUri = connectivityService.WebPlayerBaseUri;
            }
            if (webPlayerBaseUri == null)
            {
                webPlayerTextBox.Visible = false;
                webPlayerLabel.Visible = false;
            }
        }

        internal void SetCurrentItem(LibraryEntry libraryEntry)
        {
            currentEntry = libraryEntry;

            // The root has no details to show, so it is handled the same as having no selection.
            if (libraryEntry == null || libraryEntry.IsRoot)
            {
                urlTextBox.Text = string.Empty;
                nameTextBox.Text = string.Empty;
                itemEditButton.Enabled = false;
                descriptionTextBox.Text = string.Empty;
                webPlayerTextBox.Text = string.Empty;
                keywordsTextBox.Text = string.Empty;
                return;
            }

            nameTextBox.Text = libraryEntry.DisplayName;
            // Cleared first so that a web link from the previous entry does not remain when the
            // new entry has no web player URL.
            webPlayerTextBox.Text = string.Empty;
            // Editing is allowed only when the entry's permission flags include Write; a read-only
            // entry leaves the link disabled.
            itemEditButton.Enabled = ((libraryEntry.Permissions & Permissions.Write) != 0);
            string desc = libraryEntry.Description;
            descriptionTextBox.Text = desc;
            keywordsTextBox.Text = LibraryPropertyCollection.MakeKeywordString(libraryEntry.Properties.Keywords);

            MelbeNoLink link;
            // When no link can be built, both URL fields are blanked; otherwise the URL box gets
            // the client link, and the web player box gets a value only if a web URL is returned.
            if (MelbeNoLink.TryCreateLink(libraryEntry, out link))
            {
                urlTextBox.Text = link.GetUri(MelbeNoLink.PreferredOutput.ClientLink).AbsoluteUri;

                Uri webUri = link.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebLink);
                if (webUri != null)
                {
                    webPlayerTextBox.Text = webUri.AbsoluteUri;
                }
            }
            else
            {
                urlTextBox.Text = string.Empty;
                webPlayerTextBox.Text = string.Empty;
            }
        }

        internal void SetCurrentViewedFolder(LibraryEntry libraryEntry)
        {
            currentFolderEntry = libraryEntry;
            permissionsInfoControl.SetCurrentViewedFolder(libraryEntry);
        }

        private void itemEditButton_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                using (EditLibraryPropertiesDialog epd = new EditLibraryPropertiesDialog(libraryManager, null, currentEntry))
                {
                    // Cancelling the dialog leaves the entry unchanged and raises no event.
                    if (epd.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    LibraryException libEx;
                    // Saves a copy of the edited entry limited to its properties, writing both the
                    // properties and the description fields; the helper shows its own messages and
                    // reports failure together with any caught library exception.
                    if (!LibraryUtilities.ExecuteLibraryOperationHandleNotExist(() => libraryManager.Save(
                                                                                        epd.Entry.Clone(LibraryEntry.Fields.Properties),
                                                                                        LibraryEntry.Fields.Properties | LibraryEntry.Fields.Description),
                                                                                currentEntry.Title,
                                                                                this,
                                                                                out libEx))
                    {
                        // A library fault is rethrown so that the catch below can react to a
                        // permissions failure; a failure with no library exception simply ends the
                        // handler.
                        if (libEx != null)
                        {
                            throw libEx;
                        }

                        return;
                    }
                    if(EntryHasChanged != null)
                    {
                        EntryHasChanged(this, EventArgs.Empty);
                    }
                }
            }
            catch (LibraryException ex)
            {
                // On insufficient permissions the viewed folder is dropped, the permissions
                // control is cleared and editing is disabled; the helper has already reported
                // other library faults, so they are ignored here.
                if (ex.FaultCode == LibraryExceptionFaultCode.InsufficientPermissions)
                {
                    currentFolderEntry = null;
                    permissionsInfoControl.SetCurrentViewedFolder(null);
                    itemEditButton.Enabled = false;
                }
            }

        }

    }
}
