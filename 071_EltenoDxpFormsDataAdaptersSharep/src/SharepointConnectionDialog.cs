/*
 * Signs the user in to Microsoft, lists the SharePoint sites that the resulting token can reach,
 * and lets the user choose which sites to configure. Sign-in and site listing run through the
 * asynchronous task manager, and their success callbacks update the shared state: the token, the
 * username, the authenticated flag and three site collections. Root sites fill the left list box.
 * Selecting one fills the checked list box with that root and its subsites, and checking items
 * adds them to the selected set. On OK, the token, username and de-duplicated selection go to the
 * model's builder, and every known site is written to the MRU preference. After state changes,
 * EnableOrDisableControls re-derives which controls are usable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.MicrosoftCommon;
using Elteno.Dxp.Data.Adapters.Sharepoint;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Sharepoint.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Sharepoint
{
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Adapters.Internals;

    internal class SharepointConnectionDialog : Form
    {
        /// <summary>
        /// Supplies the execution context for service lookups, the credential settings holding the
        /// token, and the builder that receives the final configuration.
        /// </summary>
        private readonly SharepointAdapterViewModel model;
        /// <summary>
        /// Obtained once in the public constructor; OnOk resets it and refills it from siteMap.
        /// </summary>
        private readonly MruSharepoint mruPreference;
        /// <summary>
        /// Becomes true when the model already holds a token or a browser sign-in succeeds, and
        /// false on a failed sign-in; it gates most controls.
        /// </summary>
        private bool authenticated;
        /// <summary>
        /// Assigned inside the sign-in worker lambda and then read by the success callback and by
        /// both site-listing workers.
        /// </summary>
        private AdapterToken adapterToken;
        /// <summary>
        /// Only a fresh sign-in sets this, so after reusing the model's token it stays null and
        /// OnOk falls back to the builder's username.
        /// </summary>
        private string username;
        /// <summary>
        /// Every listed site, root or subsite, keyed by Id; a later site with the same Id
        /// overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<string, SharepointSiteInfo> siteMap = new Dictionary<string, SharepointSiteInfo>();
        /// <summary>
        /// Maps a root site Id to its subsites. Each root added gets an entry even with no
        /// subsites, because RemoveTopLevelSite looks the entry up with the indexer.
        /// </summary>
        private readonly Dictionary<string, List<SharepointSiteInfo>> subSiteMap = new Dictionary<string, List<SharepointSiteInfo>>();
        /// <summary>
        /// Checked sites across all roots; this set survives the checked list box being rebuilt for
        /// another root, which is how check marks are restored.
        /// </summary>
        private readonly HashSet<SharepointSiteInfo> selectedSites = new HashSet<SharepointSiteInfo>();

        private IContainer components;
        private Button helpButton;
        private Button okButton;
        private Button cancelButton;
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private DxpHelpProvider helpProvider;
        private Label useSiteLabel;
        private Label signInToMicrosoftLabel;
        private LinkLabel signInToMicrosoftLinkLabel;
        private CheckedListBox sharepointSitesCheckedListBox;
        private ListBox sharepointSitesListBox;
        private Label sharepointSitesListBoxLabel;
        private Button addButton;
        private Button editButton;
        private Button removeButton;
        private Label successfulAuthenticationLabel;
        private Button selectAllButton;
        private Button selectNoneButton;
        private ToolTip toolTip;

        /// <summary>
        /// Initializes a new instance of SharepointConnectionDialog
        /// </summary>
        public SharepointConnectionDialog(SharepointAdapterViewModel model)
            : this()
        {
            this.model = model;
            var preferenceManager = this.model.ExecutionContext.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();
            this.mruPreference = preferenceManager.GetPreference<MruSharepoint>();

            // A token already in the credential settings is reused, so the user need not sign in
            // again; the site fetch for it starts in the Load handler.
            var tokenFromModel = this.model.CredentialSettings.Token;
            if (tokenFromModel != null)
            {
                this.adapterToken = tokenFromModel;
                // This name feeds only the label; the username field is left null here.
                var fetchedUsername = SharepointAdapter.GetUserNameFromIdToken(this.adapterToken);
                this.authenticated = true;
                this.successfulAuthenticationLabel.Text = Localization.Format(Resources.AuthenticatedUserFormat, fetchedUsername);

                if(this.sharepointSitesListBox.Items.Count > 0)
                {
                    this.sharepointSitesListBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Runs first through this(), so every control exists before the public constructor writes
        /// to the label.
        /// </summary>
        private SharepointConnectionDialog()
        {
            this.InitializeComponent();
            // With no task running and authenticated still false, this leaves only the sign-in
            // link and the help button enabled.
            this.EnableOrDisableControls();
            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.SigningInEllipsis;
            this.toolTip.SetToolTip(this.signInToMicrosoftLinkLabel, Resources.SignInWithMicrosoft);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnSignInToMicrosoftLinkLabelClick(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
            this.AuthenticateWithMicrosoft();
        }

        /// <summary>
        /// Without a token from the model, nothing is fetched until the user signs in.
        /// </summary>
        private void SharepointConnectionDialogLoad(object sender, EventArgs e)
        {
            if (this.model.CredentialSettings.Token != null)
            {
                this.FetchSharepointSites();
            }
        }

        /// <summary>
        /// The OK button carries DialogResult.OK, so the form closes after this handler returns.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            // A null token means no new sign-in happened, and the model's existing token is kept.
            if (this.adapterToken != null)
            {
                this.model.CredentialSettings.Token = this.adapterToken;
            }

            string usernameForConfiguration = this.username ?? this.model.Builder.Username;
            // Keeps the first site for each Id, so two selected entries with Id "a" give one
            // configured site.
            var allConfiguredSites = this.selectedSites.GroupBy(site => site.Id).Select(group => group.First()).ToList();
            this.model.Builder.Configure(usernameForConfiguration, allConfiguredSites);
            // The MRU list is rebuilt from scratch, so it holds only the sites known to this
            // dialog, each flagged as selected or not by Id.
            this.mruPreference.Reset();

            foreach (var siteInfo in this.siteMap.Values)
            {
                this.mruPreference.AddUsed(
                    siteInfo,
                    this.selectedSites.Any(s => s.Id == siteInfo.Id),
                    usernameForConfiguration);
            }

            this.mruPreference.Save();
        }

        private void OnHelp(object sender, EventArgs e)
        {
            Help.ShowHelp(
                this, this.helpProvider.HelpNamespace,
                this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Performs the authentication with Microsoft in the browser, asynchronously.
        /// It also updates the UI with the relevant information surrounding the result of the request.
        /// </summary>
        private void AuthenticateWithMicrosoft()
        {
            // Blanking the label first keeps a previous account's name from showing while a new
            // sign-in is in progress.
            this.successfulAuthenticationLabel.Text = string.Empty; // Set to empty in case user tries to authenticate with a new account
            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.SigningInEllipsis;

            var connectorCobrandingService = this.model.ExecutionContext.GetService<IConnectorCobrandingService>();
            // All roots, subsites and selections are dropped before sign-in, so sites from an
            // earlier account cannot remain.
            this.ClearSitesListBox();

            var tokenSettingsProvider = this.model.ExecutionContext.GetService<SharepointTokenSettingsProvider>();
            var tokenAuthenticationSettingsService = this.model.ExecutionContext.GetService<ITokenAuthenticationSettingsService>();
            var tokenAuthenticationService = this.model.ExecutionContext.GetService<ITokenAuthenticationService>();

            if (!this.asyncTaskManager.Start(
                cancellationToken =>
                {
                    // The cancellation token from the task manager is passed to both the settings
                    // computation and the browser sign-in, so OnCancel can stop either one.
                    var authenticationSettings = tokenAuthenticationSettingsService.ComputeSettings(tokenSettingsProvider, this.model.ExecutionContext, cancellationToken);

                    // An empty client id fails the task with a known runtime error before any
                    // browser window opens.
                    if (String.IsNullOrEmpty(authenticationSettings.ClientId))
                    {
                        throw new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(Resources.MissingClientIdOrWrongClientSecret));
                    }

                    this.adapterToken = tokenAuthenticationService.AuthenticateUsingBrowser(
                        authenticationSettings,
                        cancellationToken);
                },
                () =>
                {
                    // The success callback marks the user as authenticated, shows the name decoded
                    // from the token, brings the dialog forward and then loads the sites.
                    this.authenticated = true;
                    this.username = SharepointAdapter.GetUserNameFromIdToken(this.adapterToken);
                    this.successfulAuthenticationLabel.Text = Localization.Format(Resources.AuthenticatedUserFormat, this.username);
                    this.successfulAuthenticationLabel.Visible = this.authenticated;
                    this.ReclaimFocus();
                    // This runs FetchSharepointSites on a pool thread. There its InvokeRequired
                    // check posts it back to the UI thread, so the fetch starts only after this
                    // callback has returned.
                    Task.Run(this.FetchSharepointSites);
                },
                ex =>
                {
                    // A null exception clears both error fields instead of reporting a failure.
                    this.authenticated = false;

                    if (ex != null)
                    {
                        this.asynchronousTaskStatusIndicator.ErrorDetails = CommonMethods.CreateErrorMessage(ex);
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Elteno.Dxp.Data.Adapters.Sharepoint.Properties.Resources.AuthenticationFailed;
                    }
                    else
                    {
                        this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    }

                    this.EnableOrDisableControls();
                }))
            {
                this.EnableOrDisableControls();
            }
        }

        private void FetchSharepointSites()
        {
            // This method can be called off the UI thread (from the sign-in callback), so it
            // re-posts itself with BeginInvoke and returns.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(this.FetchSharepointSites));
                return;
            }

            // Starts as an empty list, so AddSitesToDialog still gets a list if the worker never
            // assigns a result.
            IReadOnlyList<SharepointSiteInfo> listedSites = new List<SharepointSiteInfo>();

            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.FetchingSharepointSitesEllipsis;

            if (!this.asyncTaskManager.Start(
                () =>
                {
                    // A null site URL asks for the sites available to the token, unlike ListSites,
                    // which starts from a URL the user entered; only Item1 of the result is used.
                    var result = SharepointAdapterConnection.ListSites(
                        this.adapterToken,
                        this.model.ExecutionContext,
                        null);
                    listedSites = result.Item1;
                },
                () =>
                {
                    // SelectSitesUsed must run before selecting index 0. That selection fires
                    // OnSelectedValueChanged, which checks the items already in selectedSites.
                    this.AddSitesToDialog(listedSites);
                    this.SelectSitesUsed();
                    if (this.sharepointSitesListBox.Items.Count > 0)
                    {
                        this.sharepointSitesListBox.SelectedIndex = 0;
                    }

                    this.EnableOrDisableControls();
                },
                ex =>
                {
                    // A method exception shows its own short message and details; any other
                    // exception shows a generic site-retrieval failure with the exception text as
                    // details.
                    if (ex is DataAdapterMethodException methodException)
                    {
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = methodException.Error.GetShortDisplayMessage();
                        this.asynchronousTaskStatusIndicator.ErrorDetails = methodException.Error.GetErrorDetails();
                    }
                    else if (ex != null)
                    {
                        this.asynchronousTaskStatusIndicator.ErrorDetails = CommonMethods.CreateErrorMessage(ex);
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Elteno.Dxp.Data.Adapters.Sharepoint.Properties.Resources.SiteRetrievalFailed;
                    }
                    else
                    {
                        this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    }

                    this.EnableOrDisableControls();
                }))
            {
                this.EnableOrDisableControls();
            }
        }

        /// <summary>
        /// Preselects every known site whose Id is among the builder's configured sites; a null
        /// site list leaves the selection as it is.
        /// </summary>
        private void SelectSitesUsed()
        {
            var configuredSiteIds = this.model.Builder.SharepointSites?.Select(s => s.Id);
            if (configuredSiteIds != null)
            {
                foreach (var siteInfo in this.siteMap.Values)
                {
                    if (configuredSiteIds.Contains(siteInfo.Id))
                    {
                        this.selectedSites.Add(siteInfo);
                    }
                }
            }
        }

        private void ClearSitesListBox()
        {
            // Runs from the last index down, because each removal shifts later items; with three
            // roots it removes 2, then 1, then 0.
            for (var i = this.sharepointSitesListBox.Items.Count - 1; i >= 0; --i)
            {
                this.RemoveTopLevelSite(i);
            }
        }

        private void PopulateSiteCheckedListBox(List<SharepointSiteListItem> sites)
        {
            // Items are added before checking, because SetItemChecked needs their index.
            var siteListItemsArray = sites.ToArray();
            this.sharepointSitesCheckedListBox.Items.AddRange(siteListItemsArray);

            for (var i = 0; i < siteListItemsArray.Length; ++i)
            {
                // SetItemChecked raises ItemCheck, so OnItemChecked runs for each restored item;
                // adding a site already in the set changes nothing.
                if (this.selectedSites.Contains(sites[i].Value))
                {
                    var index = this.sharepointSitesCheckedListBox.Items.IndexOf(sites[i]);
                    this.sharepointSitesCheckedListBox.SetItemChecked(index, true);
                }
            }

            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Lists the sites found from a user-entered URL and merges them into the dialog's
        /// collections.
        /// </summary>
        private void ListSites(string siteUrl)
        {
            IReadOnlyList<SharepointSiteInfo> listedSites = new List<SharepointSiteInfo>();

            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.FetchingSharepointSitesEllipsis;

            if (!this.asyncTaskManager.Start(
                () =>
                {
                    var result = SharepointAdapterConnection.ListSites(
                        this.adapterToken,
                        this.model.ExecutionContext,
                        siteUrl);
                    listedSites = result.Item1;
                },
                () =>
                {
                    this.AddSitesToDialog(listedSites);

                    // AddSitesToDialog appends roots at the end, so the last index shows the newly
                    // added root. With an empty list this sets -1, which clears the selection.
                    this.sharepointSitesListBox.SelectedIndex = this.sharepointSitesListBox.Items.Count - 1;
                    this.EnableOrDisableControls();
                },
                ex =>
                {
                    if (ex is DataAdapterMethodException methodException)
                    {
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = methodException.Error.GetShortDisplayMessage();
                        this.asynchronousTaskStatusIndicator.ErrorDetails = methodException.Error.GetErrorDetails();
                    }
                    else if (ex != null)
                    {
                        this.asynchronousTaskStatusIndicator.ErrorDetails = CommonMethods.CreateErrorMessage(ex);
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Elteno.Dxp.Data.Adapters.Sharepoint.Properties.Resources.SiteRetrievalFailed;
                    }
                    else
                    {
                        this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    }

                    this.EnableOrDisableControls();
                }))
            {
                this.EnableOrDisableControls();
            }
        }

        private void EnableOrDisableControls()
        {
            // Each control is disabled while a task runs. OK also needs at least one selected
            // site, and edit and remove need at least one root in the list.
            var busy = this.asyncTaskManager.IsRunning;

            this.signInToMicrosoftLinkLabel.Enabled = !busy;

            this.sharepointSitesListBox.Enabled = !busy && this.authenticated;
            this.addButton.Enabled = !busy && this.authenticated;
            this.okButton.Enabled = !busy && this.authenticated && this.selectedSites.Count > 0;
            this.editButton.Enabled = !busy && this.authenticated && this.sharepointSitesListBox.Items.Count > 0;
            this.removeButton.Enabled = !busy && this.authenticated && this.sharepointSitesListBox.Items.Count > 0;
            // Select all and select none depend only on busy state and item count, not on
            // authentication.
            this.selectAllButton.Enabled = !busy && this.sharepointSitesCheckedListBox.Items.Count > 0;
            this.selectNoneButton.Enabled = !busy && this.sharepointSitesCheckedListBox.Items.Count > 0;
            this.sharepointSitesCheckedListBox.Enabled = !busy && this.authenticated && this.sharepointSitesCheckedListBox.Items.Count > 0;

            this.helpButton.Enabled = !busy;
        }

        private void AddSitesToDialog(IEnumerable<SharepointSiteInfo> sharepointSiteInfos)
        {
            // Emptied because new roots arrive with none selected; the checked list box is
            // refilled when a root is selected.
            this.sharepointSitesCheckedListBox.Items.Clear();
            if (sharepointSiteInfos != null)
            {
                foreach (var siteInfo in sharepointSiteInfos)
                {
                    this.siteMap[siteInfo.Id] = siteInfo;
                    if (siteInfo.IsRootSharepointSite)
                    {
                        this.sharepointSitesListBox.Items.Add(new SharepointSiteListItem(siteInfo));
                        if(!this.subSiteMap.ContainsKey(siteInfo.Id))
                        {
                            this.subSiteMap.Add(siteInfo.Id, new List<SharepointSiteInfo>());
                        }
                    }
                    else
                    {
                        // A subsite whose root has not been seen yet gets its list created here,
                        // so roots and subsites may arrive in any order.
                        if(!this.subSiteMap.ContainsKey(siteInfo.RootSiteId))
                        {
                            this.subSiteMap.Add(siteInfo.RootSiteId, new List<SharepointSiteInfo>());
                        }

                        this.subSiteMap[siteInfo.RootSiteId].Add(siteInfo);
                    }
                }
            }
        }

        private void OnAdd(object sender, EventArgs e)
        {
            // URLs of every known site are passed to the site dialog; an empty result URL is
            // ignored.
            using (var newDialog = new SharepointConnectionSiteDialog(this.siteMap.Values.Select(siteInfo => new Uri(siteInfo.WebUrl)).ToArray(), false, null))
            {
                if (newDialog.ShowDialog(this) == DialogResult.OK)
                {
                    var siteUri = newDialog.SiteUrl.OriginalString;
                    if (!string.IsNullOrEmpty(siteUri))
                    {
                        this.ListSites(siteUri);
                    }
                }
            }
        }

        private void OnEdit(object sender, EventArgs e)
        {
            var selectedSiteItem = this.sharepointSitesListBox.SelectedItem as SharepointSiteListItem;
            if (selectedSiteItem == null)
            {
                return;
            }

            // The current site's URL is passed as the third argument, with true as the second.
            var originalSiteUri = selectedSiteItem.Value.WebUrl;
            using (var editDialog = new SharepointConnectionSiteDialog(this.siteMap.Values.Select(siteInfo => new Uri(siteInfo.WebUrl)).ToArray(), true, new Uri(originalSiteUri)))
            {
                if (editDialog.ShowDialog(this) == DialogResult.OK)
                {
                    var siteUri = editDialog.SiteUrl.OriginalString;
                    if (!string.IsNullOrEmpty(siteUri))
                    {
                        // The old root and its subsites are removed before the new listing starts,
                        // so they are gone even if that listing fails.
                        this.RemoveTopLevelSite(this.sharepointSitesListBox.SelectedIndex);
                        this.ListSites(siteUri);
                    }
                }
            }
        }

        private void OnRemove(object sender, EventArgs e)
        {
            // Each removal also drops the root's subsites from siteMap, selectedSites and
            // subSiteMap.
            foreach (var index in this.sharepointSitesListBox.SelectedIndices)
            {
                this.RemoveTopLevelSite((int)index);
            }
        }

        private void RemoveTopLevelSite(int selectedIndex)
        {
            var selectedItem = (SharepointSiteListItem)this.sharepointSitesListBox.Items[selectedIndex];
            this.sharepointSitesListBox.Items.RemoveAt(selectedIndex);
            var parentSiteInfo = selectedItem.Value;
            var subSiteInfos = this.subSiteMap[parentSiteInfo.Id];
            // GetRange copies the list, so adding the parent below does not change the list held
            // in subSiteMap.
            var allSitesToRemove = subSiteInfos.GetRange(0, subSiteInfos.Count);
            allSitesToRemove.Add(parentSiteInfo);
            foreach (var siteInfo in allSitesToRemove)
            {
                this.selectedSites.Remove(siteInfo);
                this.siteMap.Remove(siteInfo.Id);
            }
            // Cleared because the checked list box may have been showing the root just removed.
            this.sharepointSitesCheckedListBox.Items.Clear();
            this.subSiteMap.Remove(parentSiteInfo.Id);
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Rebuilds the checked list box for the selected root: the root first, then its subsites
        /// sorted by display string, with check marks restored from selectedSites.
        /// </summary>
        private void OnSelectedValueChanged(object sender, EventArgs e)
        {
            var selectedItem = ((ListBox)sender).SelectedItem as SharepointSiteListItem;
            if (selectedItem != null)
            {
                this.sharepointSitesCheckedListBox.Items.Clear();
                var sites = new List<SharepointSiteListItem>
                {
                    new SharepointSiteListItem(selectedItem.Value)
                };
                if (this.subSiteMap.TryGetValue(selectedItem.Value.Id, out List<SharepointSiteInfo> subSites))
                {
                    sites.AddRange(subSites.OrderBy(s => s.FormattedDisplayString).Select(s => new SharepointSiteListItem(s)));
                }

                this.PopulateSiteCheckedListBox(sites);
            }
        }

        private void OnItemChecked(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the item's state changes, so e.NewValue gives the new state;
            // an indeterminate value leaves the selection unchanged.
            var siteInfo = ((SharepointSiteListItem)((CheckedListBox)sender).Items[e.Index]).Value;
            if (e.NewValue == CheckState.Checked)
            {
                this.selectedSites.Add(siteInfo);
            }
            else if (e.NewValue == CheckState.Unchecked)
            {
                this.selectedSites.Remove(siteInfo);
            }

            this.EnableOrDisableControls();
        }

        /// <summary>
        /// The cancel button carries DialogResult.Cancel, so setting None while a task runs keeps
        /// the dialog open and only cancels the task; when idle, the dialog closes.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            if (this.asyncTaskManager.IsRunning)
            {
                this.DialogResult = DialogResult.None;
                this.asyncTaskManager.Cancel();
            }
        }

        private void ToggleSelectAllNone(object sender, EventArgs e)
        {
            // Both buttons share this handler. SetItemCheckState raises ItemCheck, so
            // selectedSites is updated through OnItemChecked.
            var checkedState = (sender == this.selectAllButton) ? CheckState.Checked: CheckState.Unchecked;
            for (var i = 0; i < this.sharepointSitesCheckedListBox.Items.Count; ++i)
            {
                this.sharepointSitesCheckedListBox.SetItemCheckState(i, checkedState);
            }
        }

        private void ReclaimFocus()
        {
            // Setting TopMost and then clearing it brings the dialog in front of the browser used
            // for sign-in, without leaving it above other windows.
            this.TopMost = true;
            this.Activate();
            this.TopMost = false;
        }

        /// <summary>
        /// Creates the controls, applies their layout and text from the form's resources, and wires
        /// every event handler used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(SharepointConnectionDialog));
            this.helpButton = new Button();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.asyncTaskManager = new AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.sharepointSitesListBoxLabel = new Label();
            this.successfulAuthenticationLabel = new Label();
            this.selectNoneButton = new Button();
            this.signInToMicrosoftLabel = new Label();
            this.useSiteLabel = new Label();
            this.signInToMicrosoftLinkLabel = new LinkLabel();
            this.sharepointSitesCheckedListBox = new CheckedListBox();
            this.sharepointSitesListBox = new ListBox();
            this.addButton = new Button();
            this.editButton = new Button();
            this.removeButton = new Button();
            this.selectAllButton = new Button();
            this.toolTip = new ToolTip();
            this.SuspendLayout();

            // helpButton
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += this.OnHelp;

            // okButton
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += this.OnOk;

            // cancelButton
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += this.OnCancel;

            // asynchronousTaskStatusIndicator
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.BusyMessage = "Connecting...";
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";

            // helpProvider
            resources.ApplyResources(this.helpProvider, "helpProvider");

            // sharepointSitesListBoxLabel
            resources.ApplyResources(this.sharepointSitesListBoxLabel, "sharepointSitesListBoxLabel");
            this.sharepointSitesListBoxLabel.Name = "sharepointSitesListBoxLabel";
            this.helpProvider.SetShowHelp(this.sharepointSitesListBoxLabel, (bool)resources.GetObject("sharepointSitesListBoxLabel.ShowHelp"));

            // successfulAuthenticationLabel
            resources.ApplyResources(this.successfulAuthenticationLabel, "successfulAuthenticationLabel");
            this.successfulAuthenticationLabel.Name = "successfulAuthenticationLabel";
            this.helpProvider.SetShowHelp(this.successfulAuthenticationLabel, (bool)resources.GetObject("successfulAuthenticationLabel.ShowHelp"));

            // selectNoneButton
            resources.ApplyResources(this.selectNoneButton, "selectNoneButton");
            this.selectNoneButton.Name = "selectNoneButton";
            this.helpProvider.SetShowHelp(this.selectNoneButton, (bool)resources.GetObject("selectNoneButton.ShowHelp"));
            this.selectNoneButton.UseVisualStyleBackColor = true;
            this.selectNoneButton.Click += this.ToggleSelectAllNone;

            // signInToMicrosoftLabel
            resources.ApplyResources(this.signInToMicrosoftLabel, "signInToMicrosoftLabel");
            this.signInToMicrosoftLabel.Name = "signInToMicrosoftLabel";
            this.helpProvider.SetShowHelp(this.signInToMicrosoftLabel, (bool)resources.GetObject("signInToMicrosoftLabel.ShowHelp"));

            // useSiteLabel
            resources.ApplyResources(this.useSiteLabel, "useSiteLabel");
            this.useSiteLabel.Name = "useSiteLabel";

            // signInToMicrosoftLinkLabel
            resources.ApplyResources(this.signInToMicrosoftLinkLabel, "signInToMicrosoftLinkLabel");
            this.signInToMicrosoftLinkLabel.Cursor = Cursors.Hand;
            this.signInToMicrosoftLinkLabel.Name = "signInToMicrosoftLinkLabel";
            this.signInToMicrosoftLinkLabel.Click += this.OnSignInToMicrosoftLinkLabelClick;

            // sharepointSitesCheckedListBox
            this.sharepointSitesCheckedListBox.CheckOnClick = true;
            this.sharepointSitesCheckedListBox.FormattingEnabled = true;
            resources.ApplyResources(this.sharepointSitesCheckedListBox, "sharepointSitesCheckedListBox");
            this.sharepointSitesCheckedListBox.Name = "sharepointSitesCheckedListBox";
            this.sharepointSitesCheckedListBox.ItemCheck += this.OnItemChecked;

            // sharepointSitesListBox
            this.sharepointSitesListBox.FormattingEnabled = true;
            resources.ApplyResources(this.sharepointSitesListBox, "sharepointSitesListBox");
            this.sharepointSitesListBox.Name = "sharepointSitesListBox";
            this.sharepointSitesListBox.SelectedValueChanged += this.OnSelectedValueChanged;

            // addButton
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += this.OnAdd;

            // editButton
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += this.OnEdit;

            // removeButton
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += this.OnRemove;

            // selectAllButton
            resources.ApplyResources(this.selectAllButton, "selectAllButton");
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += this.ToggleSelectAllNone;

            // SharepointConnectionDialog
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.selectNoneButton);
            this.Controls.Add(this.selectAllButton);
            this.Controls.Add(this.successfulAuthenticationLabel);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.sharepointSitesListBoxLabel);
            this.Controls.Add(this.sharepointSitesListBox);
            this.Controls.Add(this.sharepointSitesCheckedListBox);
            this.Controls.Add(this.signInToMicrosoftLinkLabel);
            this.Controls.Add(this.signInToMicrosoftLabel);
            this.Controls.Add(this.useSiteLabel);
            this.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SharepointConnectionDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += this.SharepointConnectionDialogLoad;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Wraps a site for both list boxes, which display ToString. A new wrapper is created on
        /// each rebuild, which is why PopulateSiteCheckedListBox looks up the exact objects it
        /// added.
        /// </summary>
        private class SharepointSiteListItem
        {
            public SharepointSiteListItem(SharepointSiteInfo siteInfo)
            {
                this.Value = siteInfo;
            }

            public SharepointSiteInfo Value { get; }

            public override string ToString()
            {
                return this.Value.FormattedDisplayString;
            }
        }
    }
}
