/*
 * Runs a dialog where the user enters a LiveApps username, password and region, fetches that
 * user's accounts, picks one, and writes the choice into the adapter view model. Connect calls
 * LiveAppsAdapterConnection.GetAccounts through the asynchronous task manager and stores the
 * credentials as a JSON wrapper with no account id. OK then re-wraps the same password with the
 * chosen account id and looks up the production sandbox for the region. A successful OK records
 * the username and region in the most-recently-used preference, which preselects the region the
 * next time that username is chosen.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.LiveApps;
using Elteno.Dxp.Data.Adapters.LiveApps.DataClasses;
using Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.LiveApps
{
    internal partial class LiveAppsConnectionDialog : Form
    {
        /// <summary>
        /// View model shared with the caller; its Builder and CredentialSettings receive the
        /// dialog's result.
        /// </summary>
        private readonly LiveAppsAdapterViewModel model;
        private readonly MruLiveApps mruPreference;

        /// <summary>
        /// mruPreference must be assigned before the username list is filled, because changing the
        /// username text runs handlers that read it.
        /// </summary>
        public LiveAppsConnectionDialog(LiveAppsAdapterViewModel model) : this()
        {
            this.model = model;
            PreferenceManager preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
            mruPreference = preferenceManager.GetPreference<MruLiveApps>();

            usernameComboBox.Items.AddRange(mruPreference.MostRecentUsers.Select(recentUser => recentUser.Username).Cast<object>().ToArray());
            if (usernameComboBox.Items.Count > 0)
            {
                usernameComboBox.SelectedIndex = 0;
                // Restores the stored region for the preselected first recent username.
                ApplyMruToUI();
            }
            EnableOrDisableControls();
        }

        /// <summary>
        /// Fills the regions and selects the first one, so a region is always selected before any
        /// MRU lookup replaces it.
        /// </summary>
        private LiveAppsConnectionDialog()
        {
            InitializeComponent();
            regionsBox.Items.AddRange(LiveAppsRegion.GetAllRegions());
            regionsBox.SelectedIndex = 0;
            // Replaces the designer's literal busy text with the resource string.
            asynchronousTaskStatusIndicator.BusyMessage = Properties.Resources.connectingEllipsis;
        }

        private void PasswordTextBoxTextChanged(object sender, EventArgs e)
        {
            // Loaded accounts belong to the old password, so they are dropped and OK stays
            // disabled until Connect runs again.
            accountsBox.Items.Clear();
            EnableOrDisableControls();
        }

        private void OnOk(object sender, EventArgs e)
        {

            DataAdapterMethodError error = TrySaveUIToModel();
            if (error != null)
            {
                // Setting None keeps the dialog open, since okButton's DialogResult of OK would
                // otherwise close it.
                DialogResult = DialogResult.None;
                connectButton.Enabled = false;
                asynchronousTaskStatusIndicator.DisplayErrorMessage = Properties.Resources.LiveAppsUnavailableRegionOrganizationError;
                asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
                EnableOrDisableControls();
                return;
            }
            // The MRU entry is keyed by the typed username and records the region just written to
            // the model.
            MruLiveApps.RecentUser recentUser = new MruLiveApps.RecentUser { Username = usernameComboBox.Text, Region = model.Builder.Region };
            mruPreference.AddUsed(usernameComboBox.Text, recentUser);
            mruPreference.Save();
        }

        /// <summary>
        /// Returns null on success, or the error from the sandbox lookup; the model already holds
        /// the new region and password even when an error is returned.
        /// </summary>
        private DataAdapterMethodError TrySaveUIToModel()
        {
            model.Builder.Region = ((LiveAppsRegion)regionsBox.SelectedItem).Value;
            // The stored password is the JSON wrapper written by OnConnect; only its password part
            // is reused.
            string password = LiveAppsCredentialsWrapper.Deserialize(model.CredentialSettings.Password).Password;
            string accountId = ((LiveAppsAccountsInfo.AccountInformation)accountsBox.SelectedItem).AccountId;
            string accountName = ((LiveAppsAccountsInfo.AccountInformation)accountsBox.SelectedItem).AccountDisplayName;
            LiveAppsCredentialsWrapper liveAppsCredentialsWrapper = new LiveAppsCredentialsWrapper(password, accountId);
            model.CredentialSettings.Password = liveAppsCredentialsWrapper.ToJson();
            (string sandboxId, DataAdapterMethodError error) = LiveAppsAdapterConnection.GetProductionSandboxId(new AdapterCredentialsValue(model.CredentialSettings.UserId, model.CredentialSettings.Password), model.Builder.Region);
            if (error != null)
            {
                return error;
            }
            model.Builder.SandboxId = sandboxId;
            model.Builder.AccountName = accountName;
            return null;
        }

        /// <summary>
        /// Returns without feedback when a field is missing, though the Connect button is normally
        /// disabled in that case.
        /// </summary>
        private void OnConnect(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(usernameComboBox.Text) || string.IsNullOrEmpty(passwordTextBox.Text) || regionsBox.SelectedItem == null)
            {
                return;
            }

            LiveAppsCredentialsWrapper liveAppsCredentialsWrapper = new LiveAppsCredentialsWrapper(password: passwordTextBox.Text, accountId: null);
            AdapterCredentialsValue credentials = new AdapterCredentialsValue(usernameComboBox.Text, liveAppsCredentialsWrapper.ToJson());
            string region = ((LiveAppsRegion)regionsBox.SelectedItem).Value;

            LiveAppsAccountsInfo accounts = null;
            DataAdapterMethodError error = null;
            // accounts and error are captured locals: the action assigns them and the success
            // callback reads them after the task ends.
            Action action = () =>
            {
                (accounts, error) = LiveAppsAdapterConnection.GetAccounts(credentials, region);
            };

            Action success = () =>
            {
                if (error == null)
                {
                    // Credentials are copied into the model only after the account lookup
                    // succeeds, so TrySaveUIToModel later reads a wrapper whose password was
                    // accepted.
                    model.CredentialSettings.UserId = credentials.Username;
                    model.CredentialSettings.Password = credentials.Password;
                    model.CredentialSettings.UseDatabaseCredentials = true;
                    accountsBox.Items.Clear();
                    accountsBox.Items.AddRange(accounts.AccountsInfo.Cast<object>().ToArray());
                    // Shows each account's display name while the item stays an AccountInformation
                    // object for TrySaveUIToModel.
                    accountsBox.DisplayMember = "AccountDisplayName";
                    if (accountsBox.Items.Count > 0)
                    {
                        accountsBox.SelectedIndex = 0;
                    }
                    EnableOrDisableControls();
                    okButton.Focus();
                }
                else
                {
                    connectButton.Enabled = false;
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = Properties.Resources.InValidUsernameOrPassword;
                    asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
                    EnableOrDisableControls();
                }
            };
            // Called with null to clear a previous error message, or with the exception to show
            // it.
            Action<Exception> reportError = (Exception exception) =>
            {
                if (exception != null)
                {
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = Properties.Resources.InValidUsernameOrPassword;
                    asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                    connectButton.Enabled = false;
                }
                else
                {
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    asynchronousTaskStatusIndicator.ErrorDetails = null;
                }
                EnableOrDisableControls();
            };
            // If the task does not start, the controls are recomputed at once.
            if (!asyncTaskManager.Start(action, success, reportError))
            {
                EnableOrDisableControls();
            }
        }

        /// <summary>
        /// All inputs are disabled while a task runs. Connect needs a non-blank username, password
        /// and a region; OK also needs a selected account.
        /// </summary>
        private void EnableOrDisableControls()
        {
            bool enabled = !asyncTaskManager.IsRunning;
            usernameComboBox.Enabled = enabled;
            passwordTextBox.Enabled = enabled;
            accountsBox.Enabled = enabled;
            regionsBox.Enabled = enabled;

            bool parametersAreOk = enabled &&
                !String.IsNullOrWhiteSpace(usernameComboBox.Text) &&
                !String.IsNullOrWhiteSpace(passwordTextBox.Text) &&
                regionsBox.SelectedItem != null;

            connectButton.Enabled = parametersAreOk;
            okButton.Enabled = parametersAreOk && accountsBox.SelectedItem != null;

            // Enter triggers Connect until an account can be chosen, then OK: with username and
            // password filled but the account list empty, Enter runs Connect.
            AcceptButton = okButton.Enabled ? okButton : connectButton;
        }

        private void OnAccountChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }

        private void OnRegionChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }

        private void OnUsernameComboBoxChanged(object sender, EventArgs e)
        {
            // A different username invalidates its accounts and password; its stored region, if
            // any, is applied.
            accountsBox.Items.Clear();
            ApplyMruToUI();
            passwordTextBox.Text = string.Empty;
            EnableOrDisableControls();
        }

        private void OnHelp(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void ApplyMruToUI()
        {
            string username = usernameComboBox.Text;
            MruLiveApps.RecentUser recentUser = mruPreference.GetMostRecentUser(username);
            if (recentUser != null)
            {
                // Matches by the region's display text; a stored region that is not in the list
                // leaves the current selection unchanged.
                if (regionsBox.FindStringExact(new LiveAppsRegion(recentUser.Region).ToString()) > - 1)
                {
                    regionsBox.SelectedIndex = regionsBox.FindStringExact(new LiveAppsRegion(recentUser.Region).ToString());
                }
            }
        }
    }
}
