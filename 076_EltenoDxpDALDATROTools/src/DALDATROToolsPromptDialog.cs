/*
 * Shows the engine's home folder, launches the engine console or RStudio against it, opens its
 * language reference, and manages packages in its first library path. Package data comes from R
 * scripts run through the model's DALDATROManager; their comma- and colon-separated output is
 * parsed into sorted pairs bound to list boxes. Entering the package tab starts a background
 * thread that loads mirrors and installed packages, while SetStatus and the list, combo-box and
 * enable helpers marshal to the UI thread through Invoke. Typing in the search box restarts a 200
 * ms one-shot timer whose callback filters the available list, and closeLock serialises that
 * filter against the timer's disposal in FormClosing. DALDATROToolsPromptModel carries the
 * manager, the RStudio path and the help file path from the tool into the dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.DALDATROTools.Properties;
using TIBCO.DALDATRO;

namespace Elteno.Dxp.DALDATROTools
{
    internal partial class DALDATROToolsPromptDialog : Form
    {
        /// <summary>
        /// Passed with HelpNavigator.TopicId by OnHelpRequested, which picks one by the selected
        /// tab index: 0 for the engine tab, 1 for the package tab.
        /// </summary>
        private const string HelpTopicIdEngineTab = "316000";
        private const string HelpTopicIdPackageManagementTab = "316001";

        /// <summary>
        /// Set only by the model constructor; the parameterless constructor leaves this and timer
        /// unset.
        /// </summary>
        private readonly DALDATROToolsPromptModel promptModel;
        /// <summary>
        /// One-shot debounce timer: it is created stopped (infinite due time and period), restarted
        /// by each search-box change, and disposed when the form closes.
        /// </summary>
        private readonly System.Threading.Timer timer;
        /// <summary>
        /// Both delegate types let methods re-enter themselves through Invoke when called off the
        /// UI thread.
        /// </summary>
        private delegate void StringArgReturningVoidDelegate(string text);
        private delegate void VoidDelegate();
        /// <summary>
        /// Each pair holds the package name as Key (bound as ValueMember) and "name (version)" as
        /// Value (bound as DisplayMember). This is the full list; filtering binds new lists built
        /// with FindAll.
        /// </summary>
        private List<KeyValuePair<string, string>> availablePackages;
        private List<KeyValuePair<string, string>> installedPackages;
        /// <summary>
        /// Mirror names, in the row order of getCRANmirrors. It stays null until the package tab
        /// loads them, and tabPage2_Enter treats null or empty as the signal to load.
        /// </summary>
        private string[] repositories;
        private object closeLock = new object();

        public DALDATROToolsPromptDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Throws InvalidOperationException when the model has no engine, so callers must supply a
        /// DALDATROManager. Package controls start disabled and are enabled only after the package tab
        /// has loaded its data.
        /// </summary>
        public DALDATROToolsPromptDialog(DALDATROToolsPromptModel promptModel) : this() {
            this.promptModel = promptModel;
            availablePackages = new List<KeyValuePair<string, string>>();
            DisableControls();

            if (promptModel.DALDATRO != null) {
                daldatroPathTextBox.Text = promptModel.DALDATRO.DALDATROHome;
                promptModel.DALDATRO.EvaluateSimpleExpression("", true, "");

                if (promptModel.RStudioPath == null) {
                    rstudioLaunchButton.Enabled = false;
                }

                // The callback runs on a thread-pool thread, so FilterAvailablePackages has to
                // marshal itself onto the UI thread.
                timer = new System.Threading.Timer(delegate { FilterAvailablePackages(); }, null, Timeout.Infinite, Timeout.Infinite);
            } else {
                throw new InvalidOperationException("Can't run DALDATRO Tools without DALDATRO installed.");
            }
        }

        private void DALDATROToolsPromptDialog_HelpRequested(object sender, HelpEventArgs hlpevent) {
            OnHelpRequested();
        }

        private void helpButton_Click(object sender, EventArgs e) {
            OnHelpRequested();
        }

        private void OnHelpRequested() {
            var helpTopicId = "10000"; // ID of the default topic in the Help file.

            // Any other index keeps the default topic.
            if (tabControl1.SelectedIndex == 0) {
                helpTopicId = HelpTopicIdEngineTab;
            } else if (tabControl1.SelectedIndex == 1) {
                helpTopicId = HelpTopicIdPackageManagementTab;
            }

            Help.ShowHelp(this, promptModel.HelpNamespace, HelpNavigator.TopicId, helpTopicId);
        }

        private void UpdateInstalledPackages() {
            try {
                SetStatus(Resources.DALDATROToolsPromptDialog_UpdateInstalledPackages_UpdatingStatus);
                // The script reads only the first library path and prints entries such as
                // "abc:1.0,xyz:2.1". Splitting on ',' and then ':' gives Key "abc" and Value "abc
                // (1.0)".
                var result =
                    promptModel.DALDATRO.ExecuteScript(
                        new DALDATROScript("ip <- installed.packages(lib.loc=.libPaths()[1]);" +
                                       "cat(paste(collapse=',', sep=':', ip[, 'Package'], ip[, 'Version']));", ""));

                if (result.HasOutput && !result.HasError) {
                    var foundPackages = new List<KeyValuePair<string, string>>();

                    foreach (var resultLine in result.Output.Split(',')) {
                        var packageLine = resultLine.Split(':');
                        foundPackages.Add(new KeyValuePair<string, string>(packageLine[0],
                            packageLine[0] + " (" + packageLine[1] + ")"));
                    }

                    // Sorting by Key lists packages alphabetically by name, using culture-aware
                    // string comparison.
                    foundPackages.Sort((x, y) => x.Key.CompareTo(y.Key));
                    installedPackages = foundPackages;
                } else {
                    installedPackages = new List<KeyValuePair<string, string>>();
                }
            } catch {
                installedPackages = new List<KeyValuePair<string, string>>();
            } finally {
                UpdateInstalledPackagesListBox();
                SetStatus("");
            }
        }

        private void UpdateInstalledPackagesListBox() {
            if (installedPackagesListBox.InvokeRequired) {
                Invoke(new VoidDelegate(UpdateInstalledPackagesListBox));
            } else {
                // Clearing DataSource first makes the box rebind even when the same list instance
                // is assigned again.
                installedPackagesListBox.DataSource = null;
                installedPackagesListBox.DataSource = installedPackages;
                installedPackagesListBox.DisplayMember = "Value";
                installedPackagesListBox.ValueMember = "Key";
            }
        }

        private void UpdateRepositories() {
            try {
                SetStatus(Resources.DALDATROToolsPromptDialog_UpdateRepositories_RetrieveCRANStatus);
                // Prints one mirror name per line; the line order gives the combo index that
                // UpdateAvailablePackages maps back to a mirror row.
                var result = promptModel.DALDATRO.ExecuteScript(new DALDATROScript(@"cat(getCRANmirrors()[,1], sep='\n')", ""));

                if (result.HasOutput && !result.HasError) {
                    // Set only on success, so otherwise the previous value stays, which is null on
                    // the first load.
                    repositories = result.Output.Split('\n');
                }
            } catch {
                repositories = new string[0];
            } finally {
                UpdateRepositoryComboBox();
                SetStatus("");
            }
        }

        private void UpdateRepositoryComboBox() {
            if (repositoryComboBox.InvokeRequired) {
                Invoke(new VoidDelegate(UpdateRepositoryComboBox));
            } else {
                repositoryComboBox.DataSource = null;
                repositoryComboBox.DataSource = repositories;
            }
        }

        private void UpdateAvailablePackages() {
            try {
                DisableControls();
                SetStatus(Resources.DALDATROToolsPromptDialog_UpdateAvailablePackages_LoadingAvailableStatus);

                var result = promptModel.DALDATRO.ExecuteScript(
                    new DALDATROScript(@"repos <- getOption('repos');repos['CRAN'] <- getCRANmirrors()[" +
                                   (repositoryComboBox.SelectedIndex + 1) + @",'URL'];options(repos=repos);" +
                                   @"ap <- available.packages();cat(paste(collapse=',', sep=':', " +
                                   @"ap[, 'Package'], ap[, 'Version']));", ""));

                if (result.HasOutput && !result.HasError) {
                    var foundPackages = new List<KeyValuePair<string, string>>();

                    foreach (var resultLine in result.Output.Split(',')) {
                        var packageLine = resultLine.Split(':');
                        foundPackages.Add(new KeyValuePair<string, string>(packageLine[0],
                            packageLine[0] + " (" + packageLine[1] + ")"));
                    }

                    foundPackages.Sort((x, y) => x.Key.CompareTo(y.Key));
                    availablePackages = foundPackages;
                } else {
                    availablePackages = new List<KeyValuePair<string, string>>();
                }
            } catch {
                availablePackages = new List<KeyValuePair<string, string>>();
            } finally {
                // Runs on the calling thread without Invoke, so this method must be called from
                // the UI thread. Clearing the search box raises TextChanged when it held text,
                // which restarts the filter timer.
                availablePackagesListBox.DataSource = null;
                availablePackagesSearchBox.Clear();

                // With no packages the list box is left unbound and empty.
                if (availablePackages.Count > 0) {
                    availablePackagesListBox.DataSource = availablePackages;
                    availablePackagesListBox.DisplayMember = "Value";
                    availablePackagesListBox.ValueMember = "Key";
                }

                SetStatus("");
                EnableControls();
            }
        }

        /// <summary>
        /// Called from the background loader and from UI handlers. Install and search stay disabled
        /// while no packages are available, and remove stays disabled while none are installed.
        /// installedPackages is assigned on every path of UpdateInstalledPackages, which runs
        /// before each call here.
        /// </summary>
        private void EnableControls() {
            if (loadAvailablePackagesButton.InvokeRequired) {
                Invoke(new VoidDelegate(EnableControls));
            } else {
                if (availablePackages.Count > 0) {
                    installPackageButton.Enabled = true;
                    availablePackagesSearchBox.Enabled = true;
                }

                if (installedPackages.Count > 0) {
                    removePackageButton.Enabled = true;
                }

                loadAvailablePackagesButton.Enabled = true;
            }
        }

        /// <summary>
        /// Touches the controls directly, so it is meant for the UI thread only.
        /// </summary>
        private void DisableControls() {
            availablePackagesSearchBox.Enabled = false;
            installPackageButton.Enabled = false;
            removePackageButton.Enabled = false;
            loadAvailablePackagesButton.Enabled = false;
        }

        /// <summary>
        /// Refresh repaints at once, so the text shows even while the UI thread then blocks in a
        /// synchronous script. Invoke makes a background caller wait until the label is set.
        /// </summary>
        private void SetStatus(string text = "") {
            if (statusLabel.InvokeRequired) {
                StringArgReturningVoidDelegate d = SetStatus;
                Invoke(d, new object[] {text});
            } else {
                statusLabel.Text = text;
                statusLabel.Refresh();
            }
        }

        /// <summary>
        /// The package name is escaped as a double-quoted R string. Errors are shown in a message
        /// box, and the result is returned to the caller.
        /// </summary>
        private bool InstallPackage(string package) {
            SetStatus(Resources.DALDATROToolsPromptDialog_InstallPackage_InstallingPackageStatus + " '" + package + "'...");
            var result = promptModel.DALDATRO.ExecuteScript(new DALDATROScript(@"install.packages(" + DALDATROScript.EscapeString(package, "\"") + @")", ""));

            if (result.HasError) {
                MessageBox.Show(Resources.DALDATROToolsPromptDialog_InstallPackage_ErrorInstallingPackage + ": \n\n" + result.Error);
            }

            // The default argument clears the status.
            SetStatus();
            return result.IsSuccessful;
        }

        private bool RemovePackage(string package) {
            SetStatus(Resources.DALDATROToolsPromptDialog_RemovePackage_RemovingPackageStatus + " '" + package + "'...");
            var result = promptModel.DALDATRO.ExecuteScript(new DALDATROScript(@"remove.packages(" + DALDATROScript.EscapeString(package, "\"") + @")", ""));

            if (result.HasError) {
                MessageBox.Show(Resources.DALDATROToolsPromptDialog_RemovePackage_ErrorRemovingPackage + ": \n\n" + result.Error);
            }

            SetStatus();
            return result.IsSuccessful;
        }

        #region Event Handlers

        private void OkButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void copyPathButton_Click(object sender, EventArgs e) {
            Clipboard.SetText(daldatroPathTextBox.Text);
        }

        /// <summary>
        /// The console gets library paths from DALDATRO_INIT_EXPR. The user library comes first, then
        /// each ';'-separated entry of LibraryPath, then the defaults. For example, "C:\a;C:\b"
        /// yields C:\a and C:\b.
        /// </summary>
        private void consoleLaunchButton_Click(object sender, EventArgs e) {
            // UseShellExecute must be false for the EnvironmentVariables below to apply to the
            // child process.
            var info = new ProcessStartInfo(promptModel.DALDATRO.DALDATROHome + @"\bin\DALDATRO.exe") {
                UseShellExecute = false,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            var initExpression = new StringBuilder();
            // The library path is escaped with single quotes to match the R literal inside
            // strsplit.
            initExpression.AppendFormat(
 ".libPaths(c(Sys.getenv('DALDATRO_LIBS_USER'), strsplit({0}, ';')[[1]], .libPaths()));",
                DALDATROScript.EscapeString(promptModel.DALDATRO.LibraryPath, "'"));
            info.EnvironmentVariables.Add("DALDATRO_INIT_EXPR", initExpression.ToString());
            Process.Start(info);
        }

        private void rstudioLaunchButton_Click(object sender, EventArgs e) {
            // RStudio has support for selecting the R runtime within the app. However, it has to be done by editing a config file every time the engine version changes.
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RStudio", "desktop.ini");
            string backupFile =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RStudio", "desktop.ini.bak");

            // The config is rewritten only if it already exists; otherwise RStudio starts with no
            // file written.
            bool backedUp = File.Exists(configFile);
            if (backedUp) {
                var lines = File.ReadAllLines(configFile);
                for (int i = 0; i < lines.Length; i++) {
                    // For example, home C:\X gives "RBinDir=C:/X/bin/x64". Other lines are kept
                    // unchanged, and with no RBinDir line the file is rewritten unchanged.
                    if (lines[i].StartsWith("RBinDir")) {
                        lines[i] = "RBinDir=" + promptModel.DALDATRO.DALDATROHome.Replace('\\', '/') + "/bin/x64";
                    }
                }
            
                // File.Move fails if the target exists, so any earlier backup is deleted first;
                // File.Delete ignores a missing file.
                File.Delete(backupFile);
                File.Move(configFile, backupFile);
                File.WriteAllLines(configFile, lines);
            }
            
            var info = new ProcessStartInfo(promptModel.RStudioPath) {
                UseShellExecute = false
            };

            // RStudio does have support for other R runtimes by setting the R_HOME environment variable.
            // Unfortunately it also manipulates the PATH variable in such a way that the default runtime is always picked up. The only way to register another R path the PATH is to let RStudio manipulate it, so just override R_HOME here, that'll be the DALDATRO runtime folder configured through desktop.ini.
            if (info.EnvironmentVariables.ContainsKey("R_HOME")) {
                info.EnvironmentVariables["R_HOME"] = promptModel.DALDATRO.DALDATROHome;
            } else {
                info.EnvironmentVariables.Add("R_HOME", promptModel.DALDATRO.DALDATROHome);
            }

            info.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Process.Start(info);
            // Blocks the UI thread for two seconds.
            System.Threading.Thread.Sleep(2000); // Rstudio process might take a couple of second to start, so wait here before restoring the original config file.
            
            // The restore happens only if a backup was made above. If RStudio has not read it
            // within the sleep, the new process sees the restored original.
            if (backedUp) {
                File.Delete(configFile);
                File.Move(backupFile, configFile);
            }
        }

        private void openDALDATROLangRefButton_Click(object sender, EventArgs e)
        {
            // The script result is discarded.
            promptModel.DALDATRO.ExecuteScript(new DALDATROScript(@"suppressWarnings(help.start())", ""));
        }

        private void installPackageButton_Click(object sender, EventArgs e) {
            // Runs synchronously on the UI thread, so each install blocks in turn. An error shows
            // its own message box, and the loop still moves on to the next package.
            DisableControls();

            // The items are the bound KeyValuePair entries, so Key is the package name.
            foreach (var packages in availablePackagesListBox.SelectedItems) {
                InstallPackage(((KeyValuePair<string, string>) packages).Key);
            }

            // Reloads the installed list so the remove list shows the new packages.
            UpdateInstalledPackages();
            availablePackagesListBox.ClearSelected();
            availablePackagesSearchBox.Clear();
            EnableControls();
        }

        private void FilterAvailablePackages() {
            if (availablePackagesListBox.InvokeRequired) {
                // Invoke waits for the UI-thread run, and the return keeps the filter body from
                // running a second time on the timer thread.
                Invoke(new VoidDelegate(FilterAvailablePackages));
                return;
            }
            
            lock(closeLock) {
                // Case-insensitive prefix match on Value, e.g. "gg" matches "ggplot2 (3.4)". Empty
                // text or an empty list restores the full list.
                if (availablePackagesSearchBox.Text != "" && availablePackages.Count > 0) {
                    availablePackagesListBox.DataSource =
                        availablePackages.FindAll(s => s.Value.ToLower().StartsWith(availablePackagesSearchBox.Text.ToLower()));
                } else {
                    availablePackagesListBox.DataSource = availablePackages;
                }
            }
        }

        private void availablePackagesSearchBox_TextChanged(object sender, EventArgs e) {
            // Each keystroke pushes the single firing 200 ms further out, so filtering happens
            // only after a pause in typing.
            timer.Change(200, Timeout.Infinite);
        }

        private void loadAvailablePackagesButton_Click(object sender, EventArgs e) {
            UpdateAvailablePackages();
        }

        private void tabPage2_Enter(object sender, EventArgs e) {
            // Enter fires each time the tab is activated; loading repeats only while no mirrors
            // are known, so a failed load is retried on the next visit. The thread copies the
            // current cultures so resource strings match the UI language.
            if (repositories == null || repositories.Length == 0) {
                var thread = new Thread(InitializePackageManagement) { CurrentCulture = CultureInfo.CurrentCulture, CurrentUICulture = CultureInfo.CurrentUICulture };
                thread.Start();
            }
        }

        /// <summary>
        /// Runs on the background thread: mirrors first, then installed packages, then controls are
        /// enabled from the resulting counts.
        /// </summary>
        private void InitializePackageManagement() {
            UpdateRepositories();
            UpdateInstalledPackages();
            EnableControls();
        }

        private void removePackageButton_Click(object sender, EventArgs e) {
            var dialogResult = MessageBox.Show(Resources.DALDATROToolsPromptDialog_removePackageButton_Click_Remove_Package_Confirm, Resources.DALDATROToolsPromptDialog_removePackageButton_Click_Remove_Package, MessageBoxButtons.YesNo);

            // Only Yes goes on to remove the selected packages.
            if (dialogResult == DialogResult.No) {
                return;
            }

            DisableControls();

            // Removes each selected package in turn. An error shows its own message box, and the
            // loop still moves on to the next one.
            foreach (var package in installedPackagesListBox.SelectedItems) {
                RemovePackage(((KeyValuePair<string, string>)package).Key);
            }

            UpdateInstalledPackages();
            installedPackagesListBox.ClearSelected();
            EnableControls();
        }

        private void label4_Click(object sender, EventArgs e) {
            repositoryComboBox.Focus();
        }

        private void label3_Click(object sender, EventArgs e) {
            availablePackagesSearchBox.Focus();
        }

        private void label2_Click(object sender, EventArgs e) {
            installedPackagesListBox.Focus();
        }

        private void DALDATROToolsPromptDialog_FormClosing(object sender, FormClosingEventArgs e) {
            lock(closeLock) {
                // Taking the lock lets a filter already running on the UI thread finish before the
                // timer is disposed.
                timer.Dispose();
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Model for the DALDATRO tools dialog.
    /// </summary>
    public sealed class DALDATROToolsPromptModel {
        /// <summary>
        /// All three values come from DALDATROTools.ExecuteCore; rStudioPath is null when the
        /// registry has no RStudio entry, which disables the RStudio button.
        /// </summary>
        public DALDATROToolsPromptModel(DALDATROManager daldatro, string rStudioPath, string helpNamespace) {
            DALDATRO = daldatro;
            RStudioPath = rStudioPath;
            HelpNamespace = helpNamespace;
        }

        internal DALDATROManager DALDATRO { get; set; }
        internal string RStudioPath { get; set; }
        internal string HelpNamespace { get; set; }
    }
}
