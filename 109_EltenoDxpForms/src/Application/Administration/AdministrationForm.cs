/*
 * Runs an administration dialog with five tabs: users, groups, group preferences, import and
 * export. The constructor subscribes to the AdministrationHandler's update events, its
 * connectivity service and the application Idle loop, and Dispose removes those subscriptions
 * again. User searches go through handler.SearchPrincipals, and the pagination control then pulls
 * pages on demand into a cache kept per search. The handler's GroupsUpdated event delivers group
 * trees to whichever group tab is showing. Import and export run inside the handler's progress
 * service and move files through the library. Button states are recomputed on every Idle from the
 * current selection and from write permissions captured once.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.UserDirectory;
using Elteno.Dxp.Framework.License.Administration;

namespace Elteno.Dxp.Forms.Application.Administration
{
    /// <summary>A control with a tree control for showing users and a property control
    /// for showing the properties of the selected user or group.</summary>
    [DoNotUseOutsideAssembly]
    internal partial class AdministrationForm : Form
    {
        /// <summary>
        /// Has the same signature as SetTabControlEnableState, so that method can pass itself to
        /// Control.Invoke when it is called from a thread other than the form's.
        /// </summary>
        private delegate void SetTabControlEnableStateCallback(bool enabled);
        /// <summary>
        /// Every directory read and write goes through this handler. Only the public constructor
        /// assigns it, so an instance built with the private constructor alone keeps it null, which
        /// DetachEventListeners checks for.
        /// </summary>
        private readonly AdministrationHandler handler;

        /// <summary>
        /// The three property panels are created in code and docked into the right half of each
        /// split container. They share that space with the placeholder labels, and the Show/Hide
        /// methods below switch between panel and labels.
        /// </summary>
        private readonly UserPropertiesControl userProperties;
        private readonly GroupsPropertiesControl groupProperties;
        private readonly PreferencesPropertiesControl preferencesProperties;
        /// <summary>
        /// Handle of the current user search. Its Size sets the page count and its SearchId is sent
        /// whenever a page is fetched. Each requestUserList replaces it.
        /// </summary>
        private PrincipalSearchResult searchResult;
        /// <summary>
        /// Holds the pages already fetched for the current search, keyed by page index.
        /// requestUserList creates a new cache for every search, so pages from an earlier search
        /// are never shown for a later one.
        /// </summary>
        private PrincipalSearchResultCache searchResultCache = null;
        /// <summary>
        /// The page the pagination control should land on after the next search. It is normally 1.
        /// PopulateSearchResult sets it to the current page when the server has lost the search, so
        /// the re-run search returns to that page, and requestUserList resets it to 1 afterwards.
        /// </summary>
        private int oldPageIndex;
        /// <summary>
        /// Write permissions read once at construction. Application_Idle never enables the new or
        /// delete buttons beyond these values, even when the selection would allow it.
        /// </summary>
        private readonly bool userButtonEnabledState;
        private readonly bool groupButtonEnabledState;

        /// <summary>Creates default instance.</summary>
        private AdministrationForm()
        {
            // Builds the controls only; none of the handler wiring below happens on this path.
            InitializeComponent();
        }

        /// <summary>Creates a user administration user control.</summary>
        /// <param name="handler">The administration handler.</param>
        public AdministrationForm(AdministrationHandler handler)
            : this()
        {
            this.handler = handler;
            // Depends on handler, so it must come after the assignment above. It enables or
            // disables the whole tab control according to the server's current online state.
            SetStateAccordingToServer();

            // Keeps typed names within the length the handler accepts; requestUserList repeats the
            // same limit as a guard.
            searchUserTextBox.MaxLength = this.handler.MaxPrincipalNameLength;
            oldPageIndex = 1;

            // Both group trees hide user nodes and mark nodes that stand for the same principal.
            // The user tree keeps the defaults.
            groupTree.MarkSamePrincipals = true;
            groupTree.HideUsers = true;
            preferencesGroupTree.MarkSamePrincipals = true;
            preferencesGroupTree.HideUsers = true;

            // A single license manager instance is shared by the user and group property panels.
            var licenseAdministration = new LicenseAdministrationManager(this.handler.ModulesService);

            userProperties = new UserPropertiesControl(this.handler, licenseAdministration);
            userProperties.Dock = DockStyle.Fill;
            // Each panel starts hidden so the placeholder labels show until a tree selection is
            // made.
            HideUserProperties();

            usersSplitContainer.Panel2.Controls.Add(userProperties);

            groupProperties = new GroupsPropertiesControl(this.handler, licenseAdministration);
            groupProperties.Dock = DockStyle.Fill;
            HideGroupProperties();

            groupsSplitContainer.Panel2.Controls.Add(groupProperties);

            preferencesProperties = new PreferencesPropertiesControl(this.handler, handler.PreferenceManager);
            preferencesProperties.Dock = DockStyle.Fill;
            HidePreferencesProperties();

            preferencesSplitContainer.Panel2.Controls.Add(preferencesProperties);

            this.userButtonEnabledState = this.handler.UserWritingAllowed;
            this.groupButtonEnabledState = this.handler.GroupWritingAllowed;

            // The import tab is disabled as a whole only when neither users nor groups may be
            // written. If just one kind is writable, the two blocks below disable only the other
            // kind's controls.
            if (!this.userButtonEnabledState && !this.groupButtonEnabledState)
            {
                importTabPage.Enabled = false;
            }

            if (!this.userButtonEnabledState)
            {
                importUsersUnhashedRadioButton.Enabled = false;
                importUsersLabelWithDivider.Enabled = false;
                importUsersIncludePasswordsCheckBox.Enabled = false;
                importUsersButton.Enabled = false;
                importUsersBrowseButton.Enabled = false;
                importUsersHashedRadioButton.Enabled = false;
            }

            if (!this.groupButtonEnabledState)
            {
                importGroupsLabelWithDivider.Enabled = false;
                importGroupsIncludeMemberUsers.Enabled = false;
                importGroupsIncludeMemberGroups.Enabled = false;
                importGroupsButton.Enabled = false;
                importGroupsBrowseButton.Enabled = false;
            }

            // Every subscription made here is removed in DetachEventListeners. Application.Idle is
            // a static event, so without that removal the form would stay referenced and
            // Application_Idle would keep running after the form is gone.
            this.handler.UsersUpdated += handler_UsersUpdated;
            this.handler.GroupsUpdated += handler_GroupsUpdated;

            paginationControl.PageNavigationChanged += paginationControl_PageNavigationChanged;

            this.handler.ConnectivityService.ServerAvailabilityChanged += ServerInformation_ServerOnlineChanged;
            System.Windows.Forms.Application.Idle += Application_Idle;
        }

        /// <summary>
        /// Reverses the constructor's subscriptions. The null check covers an instance that never
        /// received a handler, and the Idle subscription is removed in either case.
        /// </summary>
        private void DetachEventListeners()
        {
            if (handler != null)
            {
                handler.UsersUpdated -= handler_UsersUpdated;
                handler.GroupsUpdated -= handler_GroupsUpdated;
                handler.ConnectivityService.ServerAvailabilityChanged -= ServerInformation_ServerOnlineChanged;
            }

            System.Windows.Forms.Application.Idle -= Application_Idle;
        }

        /// <summary>
        /// Releases the server-side search and drops event subscriptions before the designer
        /// components and base class are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DetachEventListeners();
                DiscardSearchResults();

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The event handler for handler.UsersUpdated event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void handler_UsersUpdated(object sender, SimpleEventArgs<Root> e)
        {
            // The selection is read before Load because Load replaces the tree's nodes. Afterwards
            // the same principal is looked up again in the new tree.
            User selectedUser = userTree.GetSelectedPrincipal<User>();
            userTree.Load(e.Inner);

            bool userFound = false;

            if (selectedUser != null)
            {
                // SelectPrincipal reports whether the user still exists in the reloaded tree. If
                // it does not, for example because the user was removed, the placeholder labels
                // come back.
                userFound = userTree.SelectPrincipal(selectedUser, null);
            }

            if (!userFound)
            {
                HideUserProperties();
            }
        }

        /// <summary>
        /// The event handler for searchButton.Click event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void searchButton_Click(object sender, EventArgs e)
        {
            requestUserList();
        }

        /// <summary>
        /// The event handler for the searchUserTextBox.KeyDown event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The key event argument.</param>
        private void searchUserTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return in the search box starts the same search as the search button.
            if (e.KeyCode == Keys.Return)
            {
                requestUserList();
            }
        }

        /// <summary>
        /// Starts a fresh user search on the text box contents. It releases the previous search,
        /// creates an empty page cache and tells the pagination control how many items there are.
        /// Page contents are not loaded here; they reach the tree through PageNavigationChanged and
        /// PopulateSearchResult.
        /// </summary>
        void requestUserList()
        {
            // Text longer than the handler's limit is ignored without a message; the MaxLength set
            // in the constructor normally keeps input from reaching this branch.
            if (searchUserTextBox.Text.Length > handler.MaxPrincipalNameLength)
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;
                // The previous server-side search is released before a new one is requested.
                DiscardSearchResults();
                searchResultCache = new PrincipalSearchResultCache();
                searchResult = handler.SearchPrincipals(PrincipalType.Users, searchUserTextBox.Text);
                // Passing oldPageIndex lets a re-run search land on the page that was showing. For
                // example, if page 3 has expired, PopulateSearchResult stores 3 here, the new
                // search opens on page 3, and the index then drops back to 1 so an ordinary search
                // starts on page 1.
                paginationControl.SetNumberOfItems(searchResult.Size, oldPageIndex);
                oldPageIndex = 1;
            }
            catch (UserDirectoryServiceException ex)
            {
                // Failures are shown to the user and logged; the finally block restores the cursor
                // in both cases.
                string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionGetUsers);
                MessageBoxUtilities.ShowLocalizedError(this, message);
                AdministrationHandler.Log.Error(message, ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Asks the handler to release the server-side search. The field itself is left unchanged.
        /// </summary>
        private void DiscardSearchResults()
        {
            if (searchResult != null)
            {
                handler.DiscardSearchResults(searchResult);
            }
        }

        /// <summary>
        /// Asks the handler to rebuild the group view in its current mode. In this form, group
        /// trees arrive only through handler_GroupsUpdated; this method just triggers the refresh
        /// and reports failures.
        /// </summary>
        void requestGroupTreeOrList()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                handler.UpdateGroupView();
            }
            catch (UserDirectoryServiceException ex)
            {
                string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionGetGroups);
                MessageBoxUtilities.ShowLocalizedError(this, message);
                AdministrationHandler.Log.Error(message, ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The event handler for userTree.AfterSelect event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event argument.</param>
        private void userTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A wait cursor is shown while the selected user's properties load into the panel.
            this.Cursor = Cursors.WaitCursor;
            ShowSelectedUsersProperties();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Passes the selected user to the panel and then reads the panel's User back to decide
        /// between the panel and the placeholders. A node whose Tag is not a User leaves the panel
        /// as it was.
        /// </summary>
        private void ShowSelectedUsersProperties()
        {
            User user = userTree.SelectedNode.Tag as User;

            if (user != null)
            {
                userProperties.User = user;
                if (userProperties.User != null)
                {
                    ShowUserProperties();
                }
                else
                {
                    HideUserProperties();
                }
            }
        }

        /// <summary>
        /// After a user is created, the search box is set to the new name and a search runs. If the
        /// tree then has any nodes, the first one is selected so its properties open.
        /// </summary>
        private void newUserButton_Click(object sender, EventArgs e)
        {
            NewUserDialog dialog = new NewUserDialog(handler);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                searchUserTextBox.Text = dialog.UserName;
                requestUserList();
                if (userTree.Nodes.Count > 0)
                {
                    userTree.SelectedNode = userTree.Nodes[0];
                }
            }
            // The dialog is closed and disposed whatever the user chose.
            dialog.Close();
            dialog.Dispose();
            dialog = null;
        }

        private void deleteUserButton_Click(object sender, EventArgs e)
        {
            // The signed-in user is never deleted here. Application_Idle also disables the button
            // for fixed users, a case this handler does not check itself.
            User user = userTree.GetSelectedPrincipal<User>();

            if (user != null && !handler.IsCurrentUser(user))
            {
                // Button2 (Cancel) is the default button, so pressing Enter does not confirm the
                // deletion.
                if (MessageBox.Show(
                        Localization.Format(Elteno.Dxp.Forms.Properties.Resources.AdminDeleteUser, user.Name),
                        Localization.Format(Elteno.Dxp.Forms.Properties.Resources.AdminDeleteTitle, user.Name),
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxUtilities.GetMessageBoxOptions(sender as Control)) == DialogResult.OK)
                {
                    try
                    {
                        this.Cursor = Cursors.WaitCursor;
                        handler.RemoveUser(user);
                        HideUserProperties();
                        // The node is removed locally instead of searching again. These lines run
                        // only if RemoveUser returned; an exception jumps straight to the catch.
                        userTree.SelectedNode.Remove();
                    }
                    catch (UserDirectoryServiceException ex)
                    {
                        string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionDeleteUser, user.Name);
                        MessageBoxUtilities.ShowLocalizedError(this, message);
                        AdministrationHandler.Log.Error(message, ex);
                    }
                    finally
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the user tree with one page of results. A cached page is used if there is one;
        /// otherwise the page is fetched and cached. With no search, or a search that found
        /// nothing, an empty Root is loaded, which clears the tree.
        /// </summary>
        private void PopulateSearchResult(int pageIndex)
        {
            Root root = null;
            if (searchResultCache.IsCached(pageIndex))
            {
                root = searchResultCache.GetCachedPage(pageIndex);
            }
            else
            {
                root = new Root();
                try
                {
                    if (searchResult != null && searchResult.Size > 0)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        // Pages are fetched 100 principals at a time. Each fetched page is cached
                        // so that paging back to it needs no server call.
                        root = handler.GetSearchResult(searchResult.SearchId, pageIndex, 100);
                        searchResultCache.CachePage(pageIndex, root);
                    }
                }
                catch (UserDirectoryServiceException ex)
                {
                    if (ex.FaultCode == "Server.UserDirectoryService.MissingSearchResultError")
                    {   // The search result that was asked for does not exist.
                        // The most common reason for this happening is that users have been
                        // deleted since the last search was made.
                        // The best thing to do here is clear and reload the search.

                        oldPageIndex = pageIndex; // Remember the current page, so we can step back to it after the new search.
                        // Starts the search again. The return skips loading the empty Root created
                        // above, so the current tree is not blanked.
                        requestUserList();
                        return;
                    }
                    else
                    {   // Let the outer error handler handle any other error.
                        // Any other directory error leaves this method; the finally block still
                        // restores the cursor.
                        throw;
                    }
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }

            // Reached for cached pages, freshly fetched pages, and the empty Root used when there
            // is nothing to fetch.
            userTree.Load(root);
        }

        /// <summary>
        /// In this form, user result pages are loaded into the tree only through pagination
        /// navigation events.
        /// </summary>
        private void paginationControl_PageNavigationChanged(object sender, PageNavigationChangedArgs args)
        {
            PopulateSearchResult(args.CurrentPageNumber);
        }

        /// <summary>
        /// The event handler for groupTree.AfterSelect event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event argument.</param>
        private void groupTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Unlike the user tree handler, the group is read from the event's node rather than
            // from SelectedNode. The panel-then-readback logic is the same.
            this.Cursor = Cursors.WaitCursor;
            Group group = e.Node.Tag as Group;

            if (group != null)
            {
                groupProperties.Group = group;

                if (groupProperties.Group != null)
                {
                    ShowGroupProperties();
                }
                else
                {
                    HideGroupProperties();
                }
            }
            this.Cursor = Cursors.Default;
        }

        private void newGroupButton_Click(object sender, EventArgs e)
        {
            // The selected group is passed to the dialog; it is null when nothing is selected. The
            // group view is requested again only if the dialog returns OK.
            Group group = groupTree.GetSelectedPrincipal<Group>();

            if (new NewGroupDialog(handler, group).ShowDialog(sender as Control) == DialogResult.OK)
            {
                requestGroupTreeOrList();
            }
        }

        private void deleteGroupButton_Click(object sender, EventArgs e)
        {
            // This handler only checks for a selection. Protected and fixed groups are kept from
            // deletion by Application_Idle disabling the button.
            Group group = groupTree.GetSelectedPrincipal<Group>();

            if (group != null)
            {
                if (MessageBox.Show(
                        Localization.Format(Elteno.Dxp.Forms.Properties.Resources.AdminDeleteGroup, group.Name),
                        Localization.Format(Elteno.Dxp.Forms.Properties.Resources.AdminDeleteTitle, group.Name),
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxUtilities.GetMessageBoxOptions(sender as Control)) == DialogResult.OK)
                {
                    try
                    {
                        this.Cursor = Cursors.WaitCursor;
                        handler.RemoveGroup(group);
                    }
                    catch (UserDirectoryServiceException ex)
                    {
                        string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionDeleteGroup, group.Name);
                        MessageBoxUtilities.ShowLocalizedError(this, message);
                        AdministrationHandler.Log.Error(message, ex);
                    }
                    finally
                    {
                        this.Cursor = Cursors.Default;
                    }

                    // The group view is reloaded even when RemoveGroup failed, so the tree follows
                    // whatever state the server reports.
                    requestGroupTreeOrList();
                }
            }
        }

        /// <summary>
        /// The event handler for handler.GroupsUpdated event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void handler_GroupsUpdated(object sender, SimpleEventArgs<Root> e)
        {
            // Only the tree on the visible tab is reloaded. The other group tree keeps its old
            // contents until a later update arrives while its tab is showing.
            Group selectedGroup = null;

            if (tabControl.SelectedTab == groupsTabPage)
            {
                selectedGroup = groupTree.GetSelectedPrincipal<Group>();
                groupTree.Load(e.Inner);

                bool groupFound = false;
                if (selectedGroup != null)
                {
                    groupFound = groupTree.SelectPrincipal(selectedGroup, null);
                }

                if (!groupFound)
                {
                    HideGroupProperties();
                }
            }
            else if (tabControl.SelectedTab == preferencesTabPage)
            {
                selectedGroup = preferencesGroupTree.GetSelectedPrincipal<Group>();
                preferencesGroupTree.Load(e.Inner);

                bool groupFound = false;
                if (selectedGroup != null)
                {
                    groupFound = preferencesGroupTree.SelectPrincipal(selectedGroup, null);
                }

                if (!groupFound)
                {
                    HidePreferencesProperties();
                }
            }
        }

        /// <summary>
        /// Both hierarchical radio buttons, on the groups and preferences tabs, share this handler.
        /// Only the button becoming checked acts, because unchecking a button also raises
        /// CheckedChanged.
        /// </summary>
        private void hierarchicalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                SetGroupViewMode(GroupViewMode.Hierarchical);
            }
        }

        private void alphabeticalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                SetGroupViewMode(GroupViewMode.Alphabetical);
            }
        }

        /// <summary>
        /// Stores the mode in the handler and then syncs all four radio buttons so both tabs show
        /// the same mode. Setting Checked raises CheckedChanged again, but by then the handler
        /// already holds the new mode, so the nested call returns at the guard. For example,
        /// clicking alphabetical on the preferences tab while in hierarchical mode checks
        /// alphabeticalRadioButton on the groups tab, whose handler calls this method with
        /// Alphabetical and returns at once. The result is a single reload.
        /// </summary>
        private void SetGroupViewMode(GroupViewMode mode)
        {
            if (handler.GroupViewMode != mode)
            {
                this.handler.GroupViewMode = mode;

                hierarchicalRadioButton.Checked = (this.handler.GroupViewMode == GroupViewMode.Hierarchical);
                prefHierarchicalRadioButton.Checked = (this.handler.GroupViewMode == GroupViewMode.Hierarchical);
                alphabeticalRadioButton.Checked = (this.handler.GroupViewMode == GroupViewMode.Alphabetical);
                prefAlphabeticalRadioButton.Checked = (this.handler.GroupViewMode == GroupViewMode.Alphabetical);
                requestGroupTreeOrList();
            }
        }

        private void preferencesGroupTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            Group group = e.Node.Tag as Group;

            if (group != null)
            {
                // Same pattern as the group tab: assign the group, then read it back to choose
                // between panel and placeholders.
                preferencesProperties.Group = group;

                if (preferencesProperties.Group != null)
                {
                    ShowPreferencesProperties();
                }
                else
                {
                    HidePreferencesProperties();
                }
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Event handler for the handler's ServerOnlineChanged event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ServerInformation_ServerOnlineChanged(object sender, EventArgs e)
        {
            // The connectivity event may be raised off the UI thread; SetTabControlEnableState
            // handles the thread switch.
            SetStateAccordingToServer();
        }

        /// <summary>
        /// Handles the Idle event for the Application.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Application_Idle(object sender, EventArgs e)
        {
            // Runs whenever the message loop goes idle. The delete-user button is enabled only for
            // a selected user who is not fixed and not the signed-in user, and then only if user
            // writing is allowed.
            User selectedUser = userTree.GetSelectedPrincipal<User>();
            if (selectedUser != null && !selectedUser.Fixed && !handler.IsCurrentUser(selectedUser))
            {
                deleteUserButton.Enabled = this.userButtonEnabledState;
            }
            else
            {
                deleteUserButton.Enabled = false;
            }

            Group selectedGroup = groupTree.GetSelectedPrincipal<Group>();
            // Group deletion additionally requires a selected group that the handler does not
            // report as protected and that is not fixed.
            if (selectedGroup != null && !handler.IsProtected(selectedGroup) && !selectedGroup.Fixed)
            {
                deleteGroupButton.Enabled = this.groupButtonEnabledState;
            }
            else
            {
                deleteGroupButton.Enabled = false;
            }

            // The new buttons follow the write permissions alone, whatever is selected.
            newUserButton.Enabled = this.userButtonEnabledState;
            newGroupButton.Enabled = this.groupButtonEnabledState;
        }

        /// <summary>
        /// Event handler for the tabControl's Selecting event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void tabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Group data is requested again each time the groups or preferences tab is chosen.
            // Returning to the users tab reloads the selected user into the panel.
            if (e.TabPage == groupsTabPage || e.TabPage == preferencesTabPage)
            {
                requestGroupTreeOrList();
            }
            else if (e.TabPage == usersTabPage && userTree.SelectedNode != null)
            {
                ShowSelectedUsersProperties();
            }
        }

        /// <summary>
        /// Called when a command key is processed.
        /// </summary>
        /// <param name="msg">The message to process.</param>
        /// <param name="keyData">The key to process.</param>
        /// <returns>True if the command key was successfully processed, false otherwise.</returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // F1 updates the help keyword before base processing, so the help provider opens the
            // topic for the current tab. The base result is returned, so F1 is still handled as
            // usual.
            if (keyData == Keys.F1)
            {
                SetContextSensitiveHelpTopic();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Sets the help keyword of the control according to its current context, eg the currently selected tab.
        /// </summary>
        private void SetContextSensitiveHelpTopic()
        {
            // This introduction topic is kept when no tab matches.
            HelpTopic contextHelpTopic = HelpTopic.DxpadminIntro;
            if (tabControl.SelectedTab == usersTabPage)
            {
                // The users and groups tabs take their topic from their property panels; the other
                // tabs use fixed topics.
                contextHelpTopic = userProperties.HelpTopic;
            }
            else if (tabControl.SelectedTab == groupsTabPage)
            {
                contextHelpTopic = groupProperties.HelpTopic;
            }
            else if (tabControl.SelectedTab == preferencesTabPage)
            {
                contextHelpTopic = HelpTopic.Preftab;
            }
            else if (tabControl.SelectedTab == importTabPage)
            {
                contextHelpTopic = HelpTopic.ImportTab;
            }
            else if (tabControl.SelectedTab == exportTabPage)
            {
                contextHelpTopic = HelpTopic.ExportTab;
            }

            // The same keyword is used by both the F1 path and the help button.
            helpProvider.SetHelpKeyword(this, contextHelpTopic.Value);
        }

        /// <summary>
        /// Event handler for the helpButton Click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void helpButton_Click(object sender, EventArgs e)
        {
            SetContextSensitiveHelpTopic();
            // The help button shows help directly, using the keyword F1 would have set.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Event handler for 'Close' button.
        /// </summary>
        /// <param name="sender">2Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>Show the user's properties</summary>
        private void ShowUserProperties()
        {
            label1.Hide();
            label2.Hide();
            label3.Hide();
            label4.Hide();

            userProperties.Show();
        }

        /// <summary>Hide the user's properties</summary>
        private void HideUserProperties()
        {
            label1.Show();
            label2.Show();
            label3.Show();
            label4.Show();

            userProperties.Hide();
        }

        /// <summary>
        /// Show the group's properties
        /// </summary>
        private void ShowGroupProperties()
        {
            label5.Hide();
            label6.Hide();
            label7.Hide();
            label8.Hide();
            label9.Hide();
            label10.Hide();

            groupProperties.Show();
        }

        /// <summary>Hide the group's properties</summary>
        private void HideGroupProperties()
        {
            label5.Show();
            label6.Show();
            label7.Show();
            label8.Show();
            label9.Show();
            label10.Show();

            groupProperties.Hide();
        }

        /// <summary>Show the group's preferences properties</summary>
        private void ShowPreferencesProperties()
        {
            label12.Hide();
            label13.Hide();
            label14.Hide();
            label15.Hide();
            label16.Hide();
            label17.Hide();

            preferencesProperties.Show();
        }

        /// <summary>Hide the group's preferences properties</summary>
        private void HidePreferencesProperties()
        {
            label12.Show();
            label13.Show();
            label14.Show();
            label15.Show();
            label16.Show();
            label17.Show();

            preferencesProperties.Hide();
        }

        /// <summary>
        /// When the server is offline, only the tab control is disabled. The close and help buttons
        /// are outside it and stay usable.
        /// </summary>
        private void SetStateAccordingToServer()
        {
            if (handler.ConnectivityService.IsOnline)
            {   //The server is online, show the full UI.
                SetTabControlEnableState(true);
            }
            else
            {   //The server is offline, so many requests will fail.
                //Show the user a 'disabled' UI.
                SetTabControlEnableState(false);
            }
        }


        /// <summary>
        /// Off the UI thread, it calls itself through Invoke. Invoke waits for the call to finish,
        /// and on the UI thread InvokeRequired is false, so the second pass sets the property
        /// directly.
        /// </summary>
        private void SetTabControlEnableState(bool enabled)
        {
            if (this.InvokeRequired)
            {
                SetTabControlEnableStateCallback d;
                d = SetTabControlEnableState;
                this.Invoke(d, new object[] { enabled });
            }
            else
            {
                this.tabControl.Enabled = enabled;
            }
        }

        /// <summary>
        /// The hashed/unhashed choice applies only when passwords are imported, so the two options
        /// follow this check box.
        /// </summary>
        private void importUsersIncludePasswordsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (importUsersIncludePasswordsCheckBox.Checked)
            {
                importUsersHashedRadioButton.Enabled = true;
                importUsersUnhashedRadioButton.Enabled = true;
            }
            else
            {
                importUsersHashedRadioButton.Enabled = false;
                importUsersUnhashedRadioButton.Enabled = false;
            }
        }

        /// <summary>
        /// SaveFileHelper asks for a target file (default extension txt) and passes the outcome to
        /// the callback. Inside the progress service, the server builds the export, its result is
        /// loaded locally by id and moved to the chosen file. A cancelled file choice (Success
        /// false) does nothing, and a CanceledException, direct or wrapped, shows no error.
        /// </summary>
        private void exportUsersButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileHelper.SaveFileAs(
                    Resources.Admin_ExportUsers_Caption,
                    Resources.Admin_ImportExport_FileFilter,
                    "txt",
                    null,
                    null,
                    true,
                    parameters =>
                    {
                        handler.ProgressService.ExecuteWithProgress(
                            Resources.Admin_ExportUsers_ProgressTitle,
                            Resources.Admin_ExportUsers_ProgressDescription,
                            () =>
                            {
                                if (parameters.Success)
                                {
                                    // Flags start empty; the check box adds password hashes. For
                                    // example, unchecked exports plain user records only.
                                    UserDirectoryService.ExportUsersFlags Flags = 0;
                                    if (exportUsersIncludePasswordHashesCheckBox.Checked)
                                    {
                                        Flags |= UserDirectoryService.ExportUsersFlags.IncludePasswordHashes;
                                    }

                                    // The export request and the content download run inside one
                                    // HttpOperationContext.
                                    using (HttpOperationContext.Create())
                                    {
                                        var resultId = handler.ExportUsers(Flags);
                                        InternalIOUtilities.Move(handler.InternalLibraryManager.LoadContents(resultId), parameters.Filename);
                                    }
                                }
                            });
                    });
            }
            catch (CanceledException)
            {
                // No need to do anything
            }
            catch (Exception ex)
            {
                // The exception is unwrapped so a cancellation that arrives wrapped is ignored
                // just like a direct one. Anything else opens the error dialog.
                ex = ExceptionHelper.Unwrap(ex);
                if (!(ex is CanceledException))
                {
                    ErrorDialog.ShowDialog(Resources.Admin_ExportUsers_Caption, Resources.Admin_ExportUsers_FailedMessage, ex);
                }
            }
        }

        private void exportGroupsButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileHelper.SaveFileAs(
                    Resources.Admin_ExportGroups_Caption,
                    Resources.Admin_ImportExport_FileFilter,
                    "txt",
                    null,
                    null,
                    true,
                    parameters =>
                    {
                        handler.ProgressService.ExecuteWithProgress(
                            Resources.Admin_ExportGroups_ProgressTitle,
                            Resources.Admin_ExportGroups_ProgressDescription,
                            () =>
                            {
                                if (parameters.Success)
                                {
                                    // Flags start empty; each check box adds its member type. With
                                    // both checked, the value is IncludeMemberUsers |
                                    // IncludeMemberGroups.
                                    UserDirectoryService.ExportGroupsFlags Flags = 0;
                                    if (exportGroupsIncludeUsersCheckBox.Checked)
                                    {
                                        Flags |= UserDirectoryService.ExportGroupsFlags.IncludeMemberUsers;
                                    }
                                    if (exportGroupsIncludeGroupsCheckBox.Checked)
                                    {
                                        Flags |= UserDirectoryService.ExportGroupsFlags.IncludeMemberGroups;
                                    }

                                    using (HttpOperationContext.Create())
                                    {
                                        var resultId = handler.ExportGroups(Flags);
                                        InternalIOUtilities.Move(handler.InternalLibraryManager.LoadContents(resultId), parameters.Filename);
                                    }
                                }
                            });
                    });
            }
            catch (CanceledException)
            {
                // No need to do anything
            }
            catch (Exception ex)
            {
                ex = ExceptionHelper.Unwrap(ex);
                if (!(ex is CanceledException))
                {
                    ErrorDialog.ShowDialog(Resources.Admin_ExportGroups_Caption, Resources.Admin_ExportGroups_FailedMessage, ex);
                }
            }
        }

        /// <summary>
        /// Browsing only records the path and enables the import button; the file is first opened
        /// when the import runs. A cancelled or failed choice clears the path and disables the
        /// button.
        /// </summary>
        private void importUsersBrowseButton_Click(object sender, EventArgs e)
        {
            LoadFileHelper.LoadFile(
                    Resources.Admin_ImportUsers_Caption,
                    Resources.Admin_ImportExport_FileFilter,
                    "txt",
                    null,
                    null,
                    parameters =>
                    {
                        if (parameters.Success)
                        {
                            importUsersFileTextBox.Text = parameters.Filename;
                            this.importUsersButton.Enabled = true;
                        }
                        else
                        {
                            importUsersFileTextBox.Text = string.Empty;
                            this.importUsersButton.Enabled = false;
                        }
                    },
                    this);
        }

        private void importGroupsBrowseButton_Click(object sender, EventArgs e)
        {
            // Same flow as the user browse button, applied to the group import controls.
            LoadFileHelper.LoadFile(
                    Resources.Admin_Import_GroupsCaption,
                    Resources.Admin_ImportExport_FileFilter,
                    "txt",
                    null,
                    null,
                    parameters =>
                    {
                        if (parameters.Success)
                        {
                            importGroupsFileTextBox.Text = parameters.Filename;
                            this.importGroupsButton.Enabled = true;
                        }
                        else
                        {
                            importGroupsFileTextBox.Text = string.Empty;
                            this.importGroupsButton.Enabled = false;
                        }
                    },
                    this);
        }

        /// <summary>
        /// Uploads the chosen file as an attachment, has the server import it with the selected
        /// flags, then downloads the server's report, reads it into text and deletes the local
        /// copy. success is set only after all of these steps finish, so a failure or cancellation
        /// at any point skips the report dialog. The dialog opens after the progress call has
        /// returned.
        /// </summary>
        private void importUsersButton_Click(object sender, EventArgs e)
        {
            bool success = false;
            string report = string.Empty;
            try
            {
                handler.ProgressService.ExecuteWithProgress(
                    Resources.Admin_ImportUsers_ProgressTitle,
                    Resources.Admin_ImportUsers_ProgressDescription,
                    () =>
                    {
                        // CreateMissingUsers is always set. IncludePasswords and IncludeUnhashedPasswords
                        // are added only when passwords are included, and unhashed is the option
                        // the user has to pick.
                        UserDirectoryService.ImportUsersFlags Flags = UserDirectoryService.ImportUsersFlags.CreateMissingUsers;
                        if (importUsersIncludePasswordsCheckBox.Checked)
                        {
                            Flags |= UserDirectoryService.ImportUsersFlags.IncludePasswords;
                            if (importUsersUnhashedRadioButton.Checked)
                            {
                                Flags |= UserDirectoryService.ImportUsersFlags.IncludeUnhashedPasswords;
                            }
                        }

                        using (HttpOperationContext.Create())
                        {
                            // The local file's bytes are copied into the upload stream. The
                            // returned id is what ImportUsers receives as input.
                            var inputId = Servers.GetWebService<LibraryService>(EltenoPrincipal.Current).UploadAttachment((stream) =>
                            {
                                using (FileStream fs = new FileStream(importUsersFileTextBox.Text, FileMode.Open, FileAccess.Read))
                                {
                                    fs.CopyTo(stream);
                                }
                            });

                            // The server's reply is an id for a report, which is then loaded from
                            // the library like an export result.
                            var resultId = handler.ImportUsers(Flags, inputId);

                            var resultFileName = handler.InternalLibraryManager.LoadContents(resultId);
                            using (StreamReader sr = File.OpenText(resultFileName))
                            {
                                report = sr.ReadToEnd();
                            }
                            // The downloaded report file is deleted once read; only its text is
                            // kept for the dialog.
                            InternalIOUtilities.TryDeleteFile(resultFileName);

                            success = true;
                        }
                    });
            }
            catch (CanceledException)
            {
                // No need to do anything
            }
            catch (Exception ex)
            {
                ex = ExceptionHelper.Unwrap(ex);
                if (!(ex is CanceledException))
                {
                    ErrorDialog.ShowDialog(Resources.Admin_ImportUsers_Caption, Resources.Admin_ImportUsers_FailedMessage, ex);
                }
            }
            if (success)
            {
                // Shows the server's import report text together with the success message.
                using (var form = new InformationDialog(Resources.Admin_ImportUsers_Caption, Resources.Admin_ImportUsers_SuccessMessage, report))
                {
                    form.ShowDialog(this);
                }
            }
        }

        private void importGroupsButton_Click(object sender, EventArgs e)
        {
            bool success = false;
            string report = string.Empty;
            try
            {
                handler.ProgressService.ExecuteWithProgress(
                    Resources.Admin_ImportGroups_ProgressTitle,
                    Resources.Admin_ImportGroups_ProgressDescription,
                    () =>
                    {
                        // CreateMissingGroups is always set, and each check box adds one member
                        // option. For example, with both checked the value is CreateMissingGroups
                        // | IncludeMemberGroups | IncludeMemberUsers.
                        UserDirectoryService.ImportGroupsFlags Flags = UserDirectoryService.ImportGroupsFlags.CreateMissingGroups;
                        if (importGroupsIncludeMemberGroups.Checked)
                        {
                            Flags |= UserDirectoryService.ImportGroupsFlags.IncludeMemberGroups;
                        }
                        if (importGroupsIncludeMemberUsers.Checked)
                        {
                            Flags |= UserDirectoryService.ImportGroupsFlags.IncludeMemberUsers;
                        }

                        using (HttpOperationContext.Create())
                        {
                            // Uploads the group file the same way as the user import, returning
                            // the attachment id that ImportGroups receives.
                            var inputId = Servers.GetWebService<LibraryService>(EltenoPrincipal.Current).UploadAttachment((stream) =>
                            {
                                using (FileStream fs = new FileStream(importGroupsFileTextBox.Text, FileMode.Open, FileAccess.Read))
                                {
                                    fs.CopyTo(stream);
                                }
                            });

                            var resultId = handler.ImportGroups(Flags, inputId);

                            var resultFileName = handler.InternalLibraryManager.LoadContents(resultId);
                            using (StreamReader sr = File.OpenText(resultFileName))
                            {
                                report = sr.ReadToEnd();
                            }
                            // The local report copy is deleted after its text has been read.
                            InternalIOUtilities.TryDeleteFile(resultFileName);

                            success = true;
                        }
                    });

            }
            catch (CanceledException)
            {
                // No need to do anything
            }
            catch (Exception ex)
            {
                ex = ExceptionHelper.Unwrap(ex);
                if (!(ex is CanceledException))
                {
                    ErrorDialog.ShowDialog(Resources.Admin_Import_GroupsCaption, Resources.Admin_ImportGroups_FailedMessage, ex);
                }
            }
            // The report dialog appears only when upload, import, download and reading all
            // finished without an exception.
            if (success)
            {
                using (var form = new InformationDialog(Resources.Admin_Import_GroupsCaption, Resources.Admin_ImportGroups_SuccessMessage, report))
                {
                    form.ShowDialog(this);
                }
            }
        }
    }
}
