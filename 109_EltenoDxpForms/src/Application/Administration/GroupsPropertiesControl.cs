/*
 * Shows one selected directory group in two tabs: its name with a paged member list, and its
 * license grid. Setting Group fills the name box, enables buttons through the handler's permission
 * checks and loads only the tab that is selected, and switching tabs reloads. Members come from a
 * server-side search whose pages of 100 are fetched on page navigation and cached per search; the
 * search is released when it is replaced and when the control is disposed. The edit dialogs
 * refresh the views on OK, while a Retry result or a directory service failure clears the selected
 * group and disables the controls.
 */
namespace Elteno.Dxp.Forms.Application.Administration;

using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.License.Administration;
using Elteno.Dxp.Services.UserDirectory;
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Controls group properties
/// </summary>
[DesignTimeVisible(false)]
[Internal.DoNotUseOutsideAssembly]
internal class GroupsPropertiesControl : UserControl
{
    /// <summary>
    /// Checked for null in the public constructor; supplies the permission checks, member searches
    /// and refreshes.
    /// </summary>
    private readonly AdministrationHandler handler;
    private Group group;
    private readonly LicenseAdministrationManager licenseManager;
    /// <summary>
    /// The current server-side member search; it is replaced on each members reload and released
    /// before it is replaced.
    /// </summary>
    private PrincipalSearchResult searchResult;
    /// <summary>
    /// Pages already fetched for searchResult, keyed by page number; it is recreated with every new
    /// search, so pages of an earlier search are never shown for a new one.
    /// </summary>
    private PrincipalSearchResultCache searchResultCache;
    /// <summary>
    /// Page to open after the next member search: it is set to a page whose search was lost on the
    /// server so the rebuilt search returns there, then reset to 1.
    /// </summary>
    private int oldPageIndex;
    private IContainer components;
    private Button groupEditButton;
    private Label membersLabel;
    private TabPage propertiesTabPage;
    private Button groupNameEditButton;
    private TextBox groupNameTextBox;
    private Label groupNameLabel;
    private TabPage licensesTabPage;
    private TabControl tabControl;
    private Button groupLicenseEditButton;
    private LicenseGridView licenseGridView;
    private PrincipalListView groupList;
    private Button advancedButton;
    private PaginationControl paginationControl;

    /// <summary>
    /// Designer constructor; the list settings below run after InitializeComponent and so override
    /// the designer's values, turning selection hiding and the context menu on.
    /// </summary>
    private GroupsPropertiesControl()
    {
        InitializeComponent();

        this.groupList.HeaderText = Resources.AdminListViewNameHeader;
        this.groupList.HideSelection = true;
        this.groupList.UseContextMenu = true;
    }

    public GroupsPropertiesControl(AdministrationHandler handler, LicenseAdministrationManager licenseManager)
        : this()
    {
        Internal.Utilities.Robustness.ValidateArgumentNotNull("handler", handler);

        this.oldPageIndex = 1;

        this.handler = handler;
        this.licenseManager = licenseManager;
        this.groupList.AdministrationHandler = handler;

        this.searchResultCache = new PrincipalSearchResultCache();

        // Page changes load the requested page through PopulateSearchResult.
        this.paginationControl.PageNavigationChanged += paginationControl_PageNavigationChanged;
    }

    public Group Group
    {
        get
        {
            return this.group;
        }
        set
        {
            // The name box and button states are set before UpdateViews loads the selected tab.
            this.group = value;

            this.groupNameTextBox.Text = this.group.UserAndDisplayName;

            this.SetButtonStates();
            this.UpdateViews();
        }
    }

    /// <summary>
    /// The licenses tab maps to the group licenses topic, and any other tab maps to the general
    /// groups topic.
    /// </summary>
    public HelpTopic HelpTopic
    {
        get
        {
            if (this.tabControl.SelectedTab != this.licensesTabPage)
                return HelpTopic.Groupstab;
            else
                return HelpTopic.Groupslicenses;
        }
    }

    private void groupEditButton_Click(object sender, EventArgs e)
    {
        this.Cursor = Cursors.WaitCursor;
        using (var dialog = new EditMembersDialog(this.handler, this.Group))
        {
            // If the dialog already reports Retry right after construction, it is not shown and
            // the selection is reset just as if it had closed with Retry.
            var dialogResult = dialog.DialogResult;
            if (dialogResult != DialogResult.Retry)
            {
                dialogResult = dialog.ShowDialog(sender as Control);
            }
            this.Cursor = Cursors.Default;

            if (dialogResult == DialogResult.OK)
            {
                this.UpdateGroupView();
            }
            else if (dialogResult == DialogResult.Retry)
            {
                ResetEndUserSelection();
            }
        }
    }

    private void groupNameEditButton_Click(object sender, EventArgs e)
    {
        this.Cursor = Cursors.WaitCursor;
        var dialogResult = new ChangeNameDialog(this.handler, this.group, false).ShowDialog(sender as Control);
        this.Cursor = Cursors.Default;

        if (dialogResult == DialogResult.OK)
        {
            this.UpdateGroupView();
        }
        else if (dialogResult == DialogResult.Retry)
        {
            ResetEndUserSelection();
        }
    }

    private void groupLicenseEditButton_Click(object sender, EventArgs e)
    {
        this.Cursor = Cursors.WaitCursor;
        using (var dialog = new EditLicensesDialog(this.handler, this.licenseManager, this.Group))
        {
            var dialogResult = dialog.DialogResult;
            if (dialogResult != DialogResult.Retry)
            {
                dialogResult = dialog.ShowDialog(sender as Control);
            }
            this.Cursor = Cursors.Default;

            // After OK the selected tab is reloaded, so the license grid shows the edited
            // licenses.
            if (dialogResult == DialogResult.OK)
            {
                this.UpdateViews();
            }
            else if (dialogResult == DialogResult.Retry)
            {
                ResetEndUserSelection();
            }
        }
    }

    private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        this.UpdateViews();
    }

    private void advancedButton_Click(object sender, EventArgs e)
    {
        PrimaryGroupDialog.SetPrimaryGroup(this.handler, this.group);
    }

    private void paginationControl_PageNavigationChanged(object sender, PageNavigationChangedArgs args)
    {
        this.PopulateSearchResult(args.CurrentPageNumber);
    }

    /// <summary>
    /// With no group every control is disabled, and the &amp;&amp; short-circuit keeps IsProtected
    /// and IsImmutable from being called with null. Name editing needs a non-protected group, and
    /// membership and primary-group editing need a non-immutable one, both under
    /// GroupWritingAllowed; license editing needs only administrator rights.
    /// </summary>
    private void SetButtonStates()
    {
        var enable = this.group != null;
        this.groupNameEditButton.Enabled = enable && this.handler.GroupWritingAllowed && !this.handler.IsProtected(this.group);
        this.groupEditButton.Enabled = enable && this.handler.GroupWritingAllowed && !handler.IsImmutable(this.group);
        this.advancedButton.Enabled = enable && this.handler.GroupWritingAllowed && !handler.IsImmutable(this.group);
        this.groupList.Enabled = enable;
        this.groupLicenseEditButton.Enabled = enable && this.handler.IsAdministrator;
        this.licenseGridView.Enabled = enable;
    }

    /// <summary>
    /// Asks the handler to refresh its group view. A directory service failure is shown, logged,
    /// and clears the selection without requesting another refresh.
    /// </summary>
    private void UpdateGroupView()
    {
        if (this.group == null)
            return;
        
        try
        {
            this.Cursor = Cursors.WaitCursor;
            this.handler.UpdateGroupView();
        }
        catch (UserDirectoryServiceException ex)
        {
            var message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionGetGroups);
            MessageBoxUtilities.ShowLocalizedError(this, message);
            AdministrationHandler.Log.Error(message, ex);
            ResetEndUserSelection(false);
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Loads one page of members into the list, taking it from the cache when present and otherwise
    /// from the server in pages of 100, which are then cached. With no search, or one of size 0, an
    /// empty Root is loaded.
    /// </summary>
    private void PopulateSearchResult(int pageIndex)
    {
        Root root = null;

        if (this.searchResultCache.IsCached(pageIndex))
        {
            root = this.searchResultCache.GetCachedPage(pageIndex);
        }
        else
        {
            root = new Root();
            try
            {
                if (this.searchResult != null && this.searchResult.Size > 0)
                {
                    this.Cursor = Cursors.WaitCursor;
                    root = this.handler.GetSearchResult(this.searchResult.SearchId, pageIndex, 100);
                    this.searchResultCache.CachePage(pageIndex, root);
                }
            }
            catch (UserDirectoryServiceException ex)
            {
                // The server no longer holds the search, so the page is remembered and the search
                // is rerun: a failed page 3 becomes the start page passed to SetNumberOfItems. The
                // list is not loaded here, and other service faults propagate after the cursor is
                // restored.
                if (ex.FaultCode == "Server.UserDirectoryService.MissingSearchResultError")
                {
                    this.oldPageIndex = pageIndex;
                    this.UpdateViews();
                    return;
                }

                throw;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }
        this.groupList.Load(root);
    }

    /// <summary>
    /// Releases the server-side search if there is one; the searchResult field itself stays set.
    /// </summary>
    private void DiscardSearchResults()
    {
        if (this.searchResult != null)
        {
            this.handler.DiscardSearchResults(this.searchResult);
        }
    }

    /// <summary>
    /// Loads only the selected tab for the current group and does nothing without a group. Each
    /// service failure is shown, logged, and clears the selection.
    /// </summary>
    private void UpdateViews()
    {
        if (this.group == null)
            return;
            
        try
        {
            this.Cursor = Cursors.WaitCursor;

            if (this.tabControl.SelectedTab == this.propertiesTabPage)
            {
                try
                {
                    // The everyone group is shown as a single entry without any server search.
                    if (this.handler.IsEveryoneGroup(this.group))
                    {
                        this.paginationControl.SetNumberOfItems(1);
                        this.groupList.LoadEveryoneGroup();
                    }
                    else
                    {
                        // The old search is released and the cache replaced before the new search
                        // runs, so pages of the previous search are not reused.
                        this.DiscardSearchResults();
                        this.searchResultCache = new PrincipalSearchResultCache();

                        this.searchResult = this.handler.SearchMembers(this.group);
                        this.paginationControl.SetNumberOfItems(this.searchResult.Size, oldPageIndex);
                        // Later reloads start at the first page again.
                        this.oldPageIndex = 1;
                    }
                }
                catch (UserDirectoryServiceException ex)
                {
                    var message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionGetMembers, this.group.UserAndDisplayName);
                    MessageBoxUtilities.ShowLocalizedError(this, message);
                    AdministrationHandler.Log.Error(message, ex);
                    ResetEndUserSelection(false);
                }
            }
            else if (this.tabControl.SelectedTab == this.licensesTabPage)
            {
                try
                {
                    //the group is probably deleted from the server so throw exception
                    if (!handler.IsPrincipalPresent(this.group))
                        throw UserDirectoryServiceException.CreateUserNotFound();
                    
                    this.licenseGridView.SetContent(this.licenseManager.GetLicenseAdministrationForGroup(this.group.Id));
                }
                catch (UserDirectoryServiceException ex)
                {
                    var message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionGetLicenses, this.group.UserAndDisplayName);
                    MessageBoxUtilities.ShowLocalizedError(this, message);
                    AdministrationHandler.Log.Error(message, ex);
                    ResetEndUserSelection(false);
                }
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Clears the selection and then asks for a group view refresh.
    /// </summary>
    private void ResetEndUserSelection()
    {
        this.ResetEndUserSelection(true);
    }

    /// <summary>
    /// Drops the current group and disables the controls through SetButtonStates; with reinitiate
    /// it also calls UpdateGroupView.
    /// </summary>
    private void ResetEndUserSelection(bool reinitiate)
    {
        this.group = null;
        this.SetButtonStates();
        if (reinitiate)
        {
            this.UpdateGroupView();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Releases the server-side member search along with the designer components.
            this.DiscardSearchResults();
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupsPropertiesControl));
        this.groupEditButton = new System.Windows.Forms.Button();
        this.membersLabel = new System.Windows.Forms.Label();
        this.propertiesTabPage = new System.Windows.Forms.TabPage();
        this.paginationControl = new PaginationControl();
        this.advancedButton = new System.Windows.Forms.Button();
        this.groupList = new PrincipalListView();
        this.groupNameEditButton = new System.Windows.Forms.Button();
        this.groupNameTextBox = new System.Windows.Forms.TextBox();
        this.groupNameLabel = new System.Windows.Forms.Label();
        this.licensesTabPage = new System.Windows.Forms.TabPage();
        this.groupLicenseEditButton = new System.Windows.Forms.Button();
        this.licenseGridView = new LicenseGridView();
        this.tabControl = new System.Windows.Forms.TabControl();
        this.propertiesTabPage.SuspendLayout();
        this.licensesTabPage.SuspendLayout();
        this.tabControl.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupEditButton
        // 
        resources.ApplyResources(this.groupEditButton, "groupEditButton");
        this.groupEditButton.Name = "groupEditButton";
        this.groupEditButton.UseVisualStyleBackColor = true;
        this.groupEditButton.Click += new System.EventHandler(this.groupEditButton_Click);
        // 
        // membersLabel
        // 
        resources.ApplyResources(this.membersLabel, "membersLabel");
        this.membersLabel.Name = "membersLabel";
        // 
        // propertiesTabPage
        // 
        this.propertiesTabPage.Controls.Add(this.paginationControl);
        this.propertiesTabPage.Controls.Add(this.advancedButton);
        this.propertiesTabPage.Controls.Add(this.groupList);
        this.propertiesTabPage.Controls.Add(this.groupEditButton);
        this.propertiesTabPage.Controls.Add(this.membersLabel);
        this.propertiesTabPage.Controls.Add(this.groupNameEditButton);
        this.propertiesTabPage.Controls.Add(this.groupNameTextBox);
        this.propertiesTabPage.Controls.Add(this.groupNameLabel);
        resources.ApplyResources(this.propertiesTabPage, "propertiesTabPage");
        this.propertiesTabPage.Name = "propertiesTabPage";
        this.propertiesTabPage.UseVisualStyleBackColor = true;
        // 
        // paginationControl
        // 
        resources.ApplyResources(this.paginationControl, "paginationControl");
        this.paginationControl.MinimumSize = new System.Drawing.Size(300, 37);
        this.paginationControl.Name = "paginationControl";
        // 
        // advancedButton
        // 
        resources.ApplyResources(this.advancedButton, "advancedButton");
        this.advancedButton.Name = "advancedButton";
        this.advancedButton.UseVisualStyleBackColor = true;
        this.advancedButton.Click += new System.EventHandler(this.advancedButton_Click);
        // 
        // groupList
        // 
        this.groupList.AdministrationHandler = null;
        resources.ApplyResources(this.groupList, "groupList");
        this.groupList.FullRowSelect = true;
        this.groupList.HideSelection = false;
        this.groupList.Name = "groupList";
        this.groupList.Sorting = System.Windows.Forms.SortOrder.Ascending;
        this.groupList.UseCompatibleStateImageBehavior = false;
        this.groupList.UseContextMenu = false;
        this.groupList.View = System.Windows.Forms.View.Details;
        // 
        // groupNameEditButton
        // 
        resources.ApplyResources(this.groupNameEditButton, "groupNameEditButton");
        this.groupNameEditButton.Name = "groupNameEditButton";
        this.groupNameEditButton.UseVisualStyleBackColor = true;
        this.groupNameEditButton.Click += new System.EventHandler(this.groupNameEditButton_Click);
        // 
        // groupNameTextBox
        // 
        resources.ApplyResources(this.groupNameTextBox, "groupNameTextBox");
        this.groupNameTextBox.Name = "groupNameTextBox";
        this.groupNameTextBox.ReadOnly = true;
        this.groupNameTextBox.TabStop = false;
        // 
        // groupNameLabel
        // 
        resources.ApplyResources(this.groupNameLabel, "groupNameLabel");
        this.groupNameLabel.Name = "groupNameLabel";
        // 
        // licensesTabPage
        // 
        this.licensesTabPage.Controls.Add(this.groupLicenseEditButton);
        this.licensesTabPage.Controls.Add(this.licenseGridView);
        resources.ApplyResources(this.licensesTabPage, "licensesTabPage");
        this.licensesTabPage.Name = "licensesTabPage";
        this.licensesTabPage.UseVisualStyleBackColor = true;
        // 
        // groupLicenseEditButton
        // 
        resources.ApplyResources(this.groupLicenseEditButton, "groupLicenseEditButton");
        this.groupLicenseEditButton.Name = "groupLicenseEditButton";
        this.groupLicenseEditButton.UseVisualStyleBackColor = true;
        this.groupLicenseEditButton.Click += new System.EventHandler(this.groupLicenseEditButton_Click);
        // 
        // licenseGridView
        // 
        resources.ApplyResources(this.licenseGridView, "licenseGridView");
        this.licenseGridView.Name = "licenseGridView";
        // 
        // tabControl
        // 
        this.tabControl.Controls.Add(this.propertiesTabPage);
        this.tabControl.Controls.Add(this.licensesTabPage);
        resources.ApplyResources(this.tabControl, "tabControl");
        this.tabControl.MinimumSize = new System.Drawing.Size(309, 340);
        this.tabControl.Name = "tabControl";
        this.tabControl.SelectedIndex = 0;
        this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
        // 
        // GroupsPropertiesControl
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tabControl);
        this.MinimumSize = new System.Drawing.Size(325, 400);
        this.Name = "GroupsPropertiesControl";
        this.propertiesTabPage.ResumeLayout(false);
        this.propertiesTabPage.PerformLayout();
        this.licensesTabPage.ResumeLayout(false);
        this.tabControl.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
