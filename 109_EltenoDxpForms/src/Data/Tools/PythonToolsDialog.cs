/*
 * A Windows Forms dialog that shows the configured Python interpreter, copies its path, opens an
 * interactive console and manages pip packages. Every package operation runs "python -m pip" as a
 * child process through ExecutePipCommand, with the model's wheel packages prepended to PYTHONPATH
 * and optional proxy and index arguments appended. The package tab initializes once, on first
 * entry: a connectivity probe sets repositoryAccessible, and then the installed list is rebuilt
 * from pip list output. Button handlers disable the controls, run pip work on background tasks one
 * package at a time, refresh the installed list and re-enable the controls. Helpers called from
 * worker threads reach controls through Invoke.
 */
using log4net;
using static Elteno.Dxp.Application.Tools.PythonTools;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.Http;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Tools
{
	internal class PythonToolsDialog : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(PythonToolsDialog));
		/// <summary>
		/// Supplies the interpreter path, wheel packages, proxy settings and optional index URL; it
		/// stays null when only the parameterless constructor runs.
		/// </summary>
		private readonly PythonToolsPromptModel promptModel;

		/// <summary>
		/// One row of the installed list. Description is the display text and gains an upgrade note
		/// when pip reports a newer version. System is true for packages missing from the --user
		/// listing.
		/// </summary>
		private class Package
		{
			public string Name { get; }
			public string Description { get; set; }
			public bool Upgradable { get; set; }
			public bool System { get; }
			
			public Package(string name, string description, bool upgradable, bool system)
			{
				Name = name;
				Description = description;
				Upgradable = upgradable;
				System = system;
			}
		}

		private const string PyPiSimpleUrl = "https://pypi.org/simple/";

		/// <summary>
		/// Cache of every package name read from the index page. DownloadPackageList fills it only
		/// while it is empty, and availablePackages holds the prefix-filtered subset bound to the
		/// list box.
		/// </summary>
		private readonly List<string> allPackages;
		private List<string> availablePackages;
		/// <summary>
		/// Assigned on each UpdateInstalledPackages run and rebound to the installed list box
		/// afterwards.
		/// </summary>
		private List<Package> installedPackages;
		/// <summary>
		/// Set before the first await in InitializePackageManagement, so entering the tab again
		/// while initialization runs does not start it a second time.
		/// </summary>
		private bool initialized;
		/// <summary>
		/// Result of CheckPipConnectivity. It gates the search, install and upgrade controls and
		/// the outdated-package query.
		/// </summary>
		private bool repositoryAccessible;

		private IContainer components;
		private Button okButton;
		private TextBox pythonPathTextBox;
		private Label label1;
		private Button copyPathButton;
		private Button consoleLaunchButton;
		private TabControl tabControl1;
		private TabPage tabPage1;
		private TabPage tabPage2;
		private Label label3;
		private Label label2;
		private ToolTipListBox installedPackagesListBox;
		private ToolTipListBox availablePackagesListBox;
		private Button installPackageButton;
		private Label statusLabel;
		private TextBox availablePackagesSearchBox;
		private WinForms.ToolTip toolTips;
		private Button removePackageButton;
		private Button searchButton;
		private Button upgradePackageButton;
		private DxpHelpProvider helpProvider;
		private ToolTipWithProvider toolTipWithProvider1;
		private Button helpButton;

		public PythonToolsDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Package controls stay disabled until tab initialization finishes. Without an interpreter
		/// path it throws after the controls are already built.
		/// </summary>
		public PythonToolsDialog(PythonToolsPromptModel promptModel) : this()
		{
			this.promptModel = promptModel;
			allPackages = new List<string>();
			availablePackages = new List<string>();
			this.DisableControls();
			if (promptModel.PythonExecutable != null)
			{
				pythonPathTextBox.Text = promptModel.PythonExecutable;
			}
			else
			{
				throw new InvalidOperationException("Can't run Python Tools without Python installed.");
			}
		}

		/// <summary>
		/// Starts the interpreter with its own window in the user's documents folder. The process
		/// object is disposed right after Start, and the interpreter keeps running.
		/// </summary>
		private void LaunchPythonConsole()
		{
			Process process = new Process();
			process.StartInfo.FileName = promptModel.PythonExecutable;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			using (process)
			{
				string pythonpath = String.Empty;
				// StartInfo.EnvironmentVariables starts as a copy of this process's environment,
				// so any inherited PYTHONPATH is kept at the end of the new value.
				if (process.StartInfo.EnvironmentVariables.ContainsKey("PYTHONPATH"))
				{
					pythonpath = process.StartInfo.EnvironmentVariables["PYTHONPATH"];
				}
				// Each wheel path goes in front, so with wheels [a, b] and an inherited value "c"
				// the result is "b;a;c".
				foreach (string package in promptModel.WheelPackages)
				{
					pythonpath = package + ";" + pythonpath;
				}
				process.StartInfo.EnvironmentVariables["PYTHONPATH"] = pythonpath;
				process.Start();
			}
		}
		
		private Package GetInstalledPackage(string name)
		{
			// Ordinal, case-sensitive match on the name pip reported; returns null when no row
			// matches.
			return installedPackages.Find(x => x.Name.Equals(name, StringComparison.Ordinal));
		}
		
		/// <summary>
		/// An explicit ProxyUrl wins. With autodetect off the method returns null. Otherwise it
		/// asks the system proxy for the index URI, and GetProxy handing back the URI itself means
		/// no proxy, which maps to null.
		/// </summary>
		private string GetProxyUrl()
		{
			if (!string.IsNullOrEmpty(promptModel.ProxyUrl))
			{
				return promptModel.ProxyUrl;
			}
			if (!promptModel.ProxyAutodetect)
			{
				return null;
			}

			var proxy = EltenoRequest.CreateWithProxy(PythonIndexUri).Proxy.GetProxy(PythonIndexUri);
			return proxy.Equals(PythonIndexUri) == false ? proxy.ToString() : null;
		}

		/// <summary>
		/// Removes embedded double quotes and wraps the value in quotes so it stays one argument;
		/// ab"c becomes "abc".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			return "\"" + value.Replace("\"", string.Empty) + "\"";
		}

		/// <summary>
		/// Returns pip's standard output. A non-zero exit throws InvalidOperationException carrying
		/// stderr, and a failure to start the interpreter is rewrapped as the same type with a user
		/// message, so callers need to catch only that type. The custom index is added only when
		/// useCustomRepo is set and an index URL is configured.
		/// </summary>
		private string ExecutePipCommand(string command, bool useCustomRepo = false)
		{
			StringBuilder stdoutBuilder = new StringBuilder();
			StringBuilder stderrBuilder = new StringBuilder();
			string proxyUrl = this.GetProxyUrl();
			if (!string.IsNullOrEmpty(proxyUrl))
			{
				command = command + " --proxy " + QuoteArgument(proxyUrl);
			}
			if (useCustomRepo && !string.IsNullOrEmpty(promptModel.PythonIndexUrl))
			{
				command = command + " --index-url " + QuoteArgument(promptModel.PythonIndexUrl);
			}
			try
			{
				var proc = new Process
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = promptModel.PythonExecutable,
						Arguments = "-m pip --disable-pip-version-check " + command,
						UseShellExecute = false,
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						CreateNoWindow = true
					}
				};
				using (proc)
				{
					string pythonpath = String.Empty;
					if (proc.StartInfo.EnvironmentVariables.ContainsKey("PYTHONPATH"))
					{
						pythonpath = proc.StartInfo.EnvironmentVariables["PYTHONPATH"];
					}
					foreach (string package in promptModel.WheelPackages)
					{
						pythonpath = package + ";" + pythonpath;
					}
					proc.StartInfo.EnvironmentVariables["PYTHONPATH"] = pythonpath;
					Log.DebugFormat("Executing pip command: {0}", command);
					// Both redirected streams are read asynchronously so neither pipe fills and
					// blocks pip. The final null line at end of stream adds one empty line.
					proc.OutputDataReceived += (_, e) => { stdoutBuilder.AppendLine(e.Data); };
					proc.ErrorDataReceived += (_, e) => { stderrBuilder.AppendLine(e.Data); };
					proc.Start();
					proc.BeginOutputReadLine();
					proc.BeginErrorReadLine();
					// No timeout, so the caller blocks until pip exits; this is why every caller
					// runs on Task.Run.
					proc.WaitForExit();
					if (proc.ExitCode != 0)
					{
						throw new InvalidOperationException(stderrBuilder.ToString());
					}
				}
			}
			catch (Win32Exception ex)
			{
				var exception = new InvalidOperationException("Error when executing Python interpreter.", ex);
				ExceptionHelper.SetUserMessage(exception, Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataFunctionPythonErrorWhenExecutingPythonInterpreter, this.promptModel.PythonExecutable), true);
				throw exception;
			}
			return stdoutBuilder.ToString();
		}

		/// <summary>
		/// Builds installedPackages from three pip list calls. Names from the --user call form the
		/// user set. Every package of the full listing that is not in that set gets a leading '*'
		/// and System = true, so "x (1.0)" becomes "*x (1.0)". When the repository is reachable,
		/// outdated rows gain " [2.0 available]" and Upgradable. Bad JSON is only logged, and the
		/// finally block always rebinds the list and clears the status.
		/// </summary>
		private void UpdateInstalledPackages()
		{
			try
			{
				SetStatus(Forms.Properties.Resources.PythonTools_UpdatingInstalledPackages);

				// The list is replaced before the first call, so a pip failure leaves only the
				// rows collected so far.
				installedPackages = new List<Package>();
				var systemPackageSet = new HashSet<string>();

				string result = ExecutePipCommand("list --format=json --user", true);
				if (!string.IsNullOrEmpty(result))
				{
					try
					{
						var userInstalledPackages = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(result);
						foreach (var package in userInstalledPackages)
						{
							systemPackageSet.Add(package["name"]);
						}
					}
					catch (ArgumentException exception)
					{
						Log.Warn(exception.Message);
					}
				}

				result = ExecutePipCommand("list --format=json", true);
				if (!string.IsNullOrEmpty(result))
				{
					try
					{
						var allInstalledPackages = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(result);
						foreach (var package in allInstalledPackages)
						{
							bool isSystem = false;
							string packageDescription = package["name"] + " (" + package["version"] + ")";
							if (!systemPackageSet.Contains(package["name"]))
							{
								packageDescription = "*" + packageDescription;
								isSystem = true;
							}
							installedPackages.Add(new Package(package["name"], packageDescription, false, isSystem));
						}
					}
					catch (ArgumentException exception)
					{
						Log.Warn(exception.Message);
					}
				}

				if (repositoryAccessible)
				{
					// Zero retries keep an unreachable index from stalling the refresh.
					result = ExecutePipCommand("list --format=json --outdated --retries 0", true);
					if (!string.IsNullOrEmpty(result))
					{
						try
						{
							var outdatedPackages = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(result);
							foreach (var package in outdatedPackages)
							{
								var installedPackage = this.GetInstalledPackage(package["name"]);
								if (installedPackage != null)
								{
									installedPackage.Description = installedPackage.Description + " [" + package["latest_version"] + " available]";
									installedPackage.Upgradable = true;
								}
							}
						}
						catch (ArgumentException exception)
						{
							Log.Warn(exception.Message);
						}
					}
				}
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(ex.Message, Resources.PythonTools_ErrorListingInstalledPackages, MessageBoxButtons.OK);
			}
			finally
			{
				UpdateInstalledPackagesListBox();
				SetStatus("");
			}
		}

		private void UpdateInstalledPackagesListBox()
		{
			// Called from worker threads, so it re-enters itself on the UI thread.
			if (installedPackagesListBox.InvokeRequired)
			{
				Invoke(new Action(UpdateInstalledPackagesListBox));
				return;
			}
			// Clearing DataSource first forces the list box to rebind even when the same list
			// instance is assigned again.
			installedPackagesListBox.DataSource = null;
			installedPackagesListBox.DataSource = installedPackages;
			installedPackagesListBox.DisplayMember = "Description";
			installedPackagesListBox.ValueMember = "Name";
		}

		/// <summary>
		/// Uses the configured index when one is set, otherwise the public PyPI simple page.
		/// GetProxyUrl uses the same URI.
		/// </summary>
		private Uri PythonIndexUri =>
			!string.IsNullOrEmpty(promptModel.PythonIndexUrl) ?
				new Uri(promptModel.PythonIndexUrl) :
				new Uri(PyPiSimpleUrl);

		/// <summary>
		/// Reads the index HTML line by line and keeps the anchor text. For &lt;a
		/// href="/simple/x/"&gt;x&lt;/a&gt; the greedy pattern backtracks to the '&gt;' before x
		/// and captures "x". Lines without an anchor capture an empty string and are skipped.
		/// </summary>
		private void DownloadPackageList()
		{
			try
			{
				var uri = this.PythonIndexUri;
				using (var response = EltenoRequest.ExecuteNonEltenoServerRequestWithRetry(uri, null))
				using (var responseStream = response.GetResponseStream())
				{
					if (responseStream != null)
					{
						using (var reader = new StreamReader(responseStream))
						{
							string line;
							while ((line = reader.ReadLine()) != null)
							{
								var packageName = Regex.Match(line, "<a.*>(.*)<\\/a>").Groups[1].Value;
								if (!string.IsNullOrEmpty(packageName))
								{
									allPackages.Add(packageName);
								}
							}
						}
					}
				}
			}
			catch (WebException ex)
			{
				MessageBox.Show(ex.Message, Resources.PythonTools_ErrorSearchingPackages, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Runs on a worker thread. Only the first space-separated word of the search text is used,
		/// matched as a case-insensitive prefix, so "num py" searches for "num" and finds "numpy".
		/// A pip or index failure empties the result, and the message box is skipped when the
		/// message is blank.
		/// </summary>
		private void SearchAvailablePackages()
		{
			try
			{
				this.DisableControls();
				SetStatus(Forms.Properties.Resources.PythonTools_SearchingPackages);
				if (allPackages.Count == 0)
				{
					DownloadPackageList();
				}
				string searchText = availablePackagesSearchBox.Text;
				searchText = searchText.Split(' ')[0];
				availablePackages = allPackages.FindAll(p => p.StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase));
			}
			catch (InvalidOperationException ex)
			{
				availablePackages = new List<string>(0);
				if (!string.IsNullOrEmpty(ex.Message.Trim()))
				{
					MessageBox.Show(ex.Message, Resources.PythonTools_ErrorSearchingPackages, MessageBoxButtons.OK);
				}
			}
			finally
			{
				UpdateAvailablePackagesListBox();
				SetStatus("");
				this.EnableControls();
			}
		}

		private void UpdateAvailablePackagesListBox()
		{
			if (availablePackagesListBox.InvokeRequired)
			{
				Invoke(new Action(UpdateAvailablePackagesListBox));
				return;
			}
			availablePackagesListBox.DataSource = null;
			availablePackagesListBox.DataSource = availablePackages;
		}

		/// <summary>
		/// Never disables anything, so DisableControls must run first. Search, install and upgrade
		/// need a reachable repository, install also needs search results, and remove and upgrade
		/// need installed packages.
		/// </summary>
		private void EnableControls()
		{
			if (availablePackagesSearchBox.InvokeRequired)
			{
				Invoke(new Action(EnableControls));
				return;
			}
			if (repositoryAccessible)
			{
				availablePackagesSearchBox.Enabled = true;
				if (availablePackages.Count > 0)
				{
					installPackageButton.Enabled = true;
				}
				if (installedPackages.Count > 0)
				{
					upgradePackageButton.Enabled = true;
				}
				searchButton.Enabled = true;
			}
			if (installedPackages.Count > 0)
			{
				removePackageButton.Enabled = true;
			}
		}

		private void DisableControls()
		{
			if (availablePackagesSearchBox.InvokeRequired)
			{
				Invoke(new Action(DisableControls));
				return;
			}
			availablePackagesSearchBox.Enabled = false;
			installPackageButton.Enabled = false;
			removePackageButton.Enabled = false;
			upgradePackageButton.Enabled = false;
			searchButton.Enabled = false;
		}

		private void SetStatus(string text = "")
		{
			if (statusLabel.InvokeRequired)
			{
				var d = new Action<string>(SetStatus);
				Invoke(d, new object[] { text });
				return;
			}
			this.statusLabel.Text = text;
			// Refresh repaints the label at once, even while the UI thread is busy.
			statusLabel.Refresh();
		}

		/// <summary>
		/// Installs into the user site through the custom index when one is set. Errors are shown
		/// here, not thrown, so a multi-package loop goes on with the next package.
		/// </summary>
		private void InstallPackage(string package, bool upgrade = false)
		{
			SetStatus(string.Format(Forms.Properties.Resources.PythonTools_InstallingPackage, package));
			try
			{
				string cmd = "install " + QuoteArgument(package) + " --user";
				cmd += (upgrade ? " --upgrade" : string.Empty);
				this.ExecutePipCommand(cmd, true);
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(ex.Message, Resources.PythonTools_ErrorInstallingPackage, MessageBoxButtons.OK);
			}
			finally
			{
				SetStatus("");
			}
		}

		private void RemovePackage(string package)
		{
			SetStatus(string.Format(Forms.Properties.Resources.PythonTools_RemovingPackage, package));
			try
			{
				// Uses the default index argument (useCustomRepo false), and -y suppresses pip's
				// confirmation prompt.
				this.ExecutePipCommand("uninstall " + QuoteArgument(package) + " -y");
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(ex.Message, Resources.PythonTools_ErrorRemovingPackage, MessageBoxButtons.OK);
			}
			finally
			{
				SetStatus("");
			}
		}
		private void OkButtonClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void CopyPathButtonClick(object sender, EventArgs e)
		{
			// Wraps the path in quotes so it pastes as one token even when it contains spaces.
			Clipboard.SetText("\"" + pythonPathTextBox.Text + "\"");
		}

		private void ConsoleLaunchButtonClick(object sender, EventArgs e)
		{
			LaunchPythonConsole();
		}

		/// <summary>
		/// Packages install one after another, each on its own task. ConfigureAwait(true) resumes
		/// on the UI thread that owns the list box and buttons.
		/// </summary>
		private async void InstallPackageButtonClick(object sender, EventArgs e)
		{
			this.DisableControls();
			foreach (string package in availablePackagesListBox.SelectedItems)
			{
				await Task.Run(() => this.InstallPackage(package)).ConfigureAwait(true);
			}
			await Task.Run(this.UpdateInstalledPackages).ConfigureAwait(true); // will update installed packages list
			availablePackagesListBox.ClearSelected();
			this.EnableControls();
		}

		/// <summary>
		/// Enter fires on every visit to the tab; the flag limits initialization to the first one.
		/// </summary>
		private void TabPage2Enter(object sender, EventArgs e)
		{ 
			if (!initialized)
			{
				InitializePackageManagement(); 
			}
		}

		private bool CheckPipConnectivity()
		{
			// Check consumed connectivity only when using default remote repository, as we can't detect connectivity to local
			// repository; package operations will hang and time out without warning.
			if (!string.IsNullOrEmpty(this.promptModel.PythonIndexUrl))
				return true;

			try
			{
				SetStatus(Forms.Properties.Resources.PythonTools_CheckingConnectivity);
				// Only reached when no custom index is configured, so passing true adds no
				// --index-url here. A successful install of the test package counts as reachable.
				this.ExecutePipCommand("install --user pip-install-test", true);
				return true;
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(Resources.PythonTools_RepositoryNotAccessible, Resources.PythonTools_RepositoryNotAccessibleTitle, MessageBoxButtons.OK);
				Log.Warn("Unable to contact Python Package Index: \n" + ex.Message);
				return false;
			}
			finally
			{
				// This runs without the custom index. If the uninstall fails, the failure is
				// logged and the method's return value stays as it is.
				try
				{
					this.ExecutePipCommand("uninstall -y -q -q -q pip-install-test");
				}
				catch (InvalidOperationException ex)
				{
					Log.Warn("Unable to remove connectivity test package: \n" + ex.Message);
				}
				SetStatus("");
			}
		}

		/// <summary>
		/// The probe runs before the listing because UpdateInstalledPackages reads
		/// repositoryAccessible to decide on the outdated query.
		/// </summary>
		private async void InitializePackageManagement()
		{
			this.initialized = true;
			// default package repository is accessed to initialize the package lists
			this.repositoryAccessible = await Task.Run(this.CheckPipConnectivity).ConfigureAwait(true);
			await Task.Run(this.UpdateInstalledPackages).ConfigureAwait(true);
			this.EnableControls();
		}

		/// <summary>
		/// Packages marked System are never uninstalled. Their names are gathered into one notice,
		/// for example 'a', 'b', and the installed list is refreshed afterwards in either case.
		/// </summary>
		private async void RemovePackageButtonClick(object sender, EventArgs e)
		{
			if (MessageBox.Show(Resources.PythonTools_RemovePackagesConfirm,
				Resources.PythonTools_RemovePackageTitle,
				MessageBoxButtons.YesNo) == WinForms.DialogResult.No)
			{
				return;
			}
			this.DisableControls();

			string systemPackages = string.Empty;

			foreach (dynamic o in this.installedPackagesListBox.SelectedItems)
			{
				Package package = (Package)o;
				if (!package.System)
				{
					await Task.Run(() => this.RemovePackage(package.Name)).ConfigureAwait(true);
				}
				else
				{
					systemPackages += (string.IsNullOrEmpty(systemPackages) ? string.Empty : ", ");
					systemPackages += ("'" + package.Name + "'");
				}
			}

			if (!string.IsNullOrEmpty(systemPackages))
			{
				MessageBox.Show(string.Format(Resources.PythonTools_CannotRemoveSystemPackages, systemPackages),
					Resources.PythonTools_RemovePackageTitle, MessageBoxButtons.OK);
			}

			await Task.Run(this.UpdateInstalledPackages).ConfigureAwait(true);
			installedPackagesListBox.ClearSelected();
			this.EnableControls();
		}

		private void Label3Click(object sender, EventArgs e)
		{
			this.availablePackagesSearchBox.Focus();
		}

		private void Label2Click(object sender, EventArgs e)
		{
			this.installedPackagesListBox.Focus();
		}

		private async void SearchButtonClick(object sender, EventArgs e)
		{
			// Empty search text does nothing; SearchAvailablePackages disables and re-enables the
			// controls itself.
			if (!String.IsNullOrEmpty(availablePackagesSearchBox.Text))
			{
				await Task.Run(this.SearchAvailablePackages).ConfigureAwait(true);
			}
		}

		/// <summary>
		/// Selected packages that are not Upgradable are skipped without notice.
		/// </summary>
		private async void UpgradePackageButtonClick(object sender, EventArgs e)
		{
			this.DisableControls();
			
			foreach (dynamic o in installedPackagesListBox.SelectedItems)
			{
				Package package = (Package)o;
				if (package.Upgradable)
				{
					await Task.Run(() => this.InstallPackage(package.Name, true)).ConfigureAwait(true);
				}
			}
			await Task.Run(UpdateInstalledPackages).ConfigureAwait(true);
			installedPackagesListBox.ClearSelected();
			this.EnableControls();
		}

		private void AvailablePackagesSearchBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Return in the search box runs the same path as the search button.
			if (e.KeyCode == Keys.Return)
			{
				searchButton.PerformClick();
			}
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			// The help topic follows whichever tab is selected.
			this.helpProvider.ShowHelp(this.tabControl1.SelectedTab);
		}

		private void PythonToolsDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			this.helpProvider.ShowHelp(this.tabControl1.SelectedTab);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// okButton returns Cancel through its DialogResult and is also the CancelButton, so Escape
		/// closes the dialog, while clicking it sets OK in its handler. The installed list's
		/// DisplayMember and ValueMember set here are replaced when the list is bound.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PythonToolsDialog));
			this.okButton = new Button();
			this.pythonPathTextBox = new TextBox();
			this.label1 = new Label();
			this.copyPathButton = new Button();
			this.consoleLaunchButton = new Button();
			this.tabControl1 = new TabControl();
			this.tabPage1 = new TabPage();
			this.tabPage2 = new TabPage();
			this.upgradePackageButton = new Button();
			this.searchButton = new Button();
			this.removePackageButton = new Button();
			this.availablePackagesSearchBox = new TextBox();
			this.statusLabel = new Label();
			this.installPackageButton = new Button();
			this.availablePackagesListBox = new ToolTipListBox();
			this.label3 = new Label();
			this.label2 = new Label();
			this.installedPackagesListBox = new ToolTipListBox();
			this.toolTips = new WinForms.ToolTip(this.components);
			this.helpProvider = new DxpHelpProvider();
			this.helpButton = new Button();
			this.toolTipWithProvider1 = new ToolTipWithProvider(this.components);
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.DialogResult = WinForms.DialogResult.Cancel;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButtonClick);
			// 
			// pythonPathTextBox
			// 
			resources.ApplyResources(this.pythonPathTextBox, "pythonPathTextBox");
			this.pythonPathTextBox.Name = "pythonPathTextBox";
			this.pythonPathTextBox.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// copyPathButton
			// 
			resources.ApplyResources(this.copyPathButton, "copyPathButton");
			this.copyPathButton.Name = "copyPathButton";
			this.copyPathButton.UseVisualStyleBackColor = true;
			this.copyPathButton.Click += new EventHandler(this.CopyPathButtonClick);
			// 
			// consoleLaunchButton
			// 
			resources.ApplyResources(this.consoleLaunchButton, "consoleLaunchButton");
			this.consoleLaunchButton.Name = "consoleLaunchButton";
			this.consoleLaunchButton.UseVisualStyleBackColor = true;
			this.consoleLaunchButton.Click += new EventHandler(this.ConsoleLaunchButtonClick);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.pythonPathTextBox);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.copyPathButton);
			this.tabPage1.Controls.Add(this.consoleLaunchButton);
			this.helpProvider.SetHelpKeyword(this.tabPage1, resources.GetString("tabPage1.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.tabPage1, (HelpNavigator)resources.GetObject("tabPage1.HelpNavigator"));
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.helpProvider.SetShowHelp(this.tabPage1, (bool)resources.GetObject("tabPage1.ShowHelp"));
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.upgradePackageButton);
			this.tabPage2.Controls.Add(this.searchButton);
			this.tabPage2.Controls.Add(this.removePackageButton);
			this.tabPage2.Controls.Add(this.availablePackagesSearchBox);
			this.tabPage2.Controls.Add(this.statusLabel);
			this.tabPage2.Controls.Add(this.installPackageButton);
			this.tabPage2.Controls.Add(this.availablePackagesListBox);
			this.tabPage2.Controls.Add(this.label3);
			this.tabPage2.Controls.Add(this.label2);
			this.tabPage2.Controls.Add(this.installedPackagesListBox);
			this.helpProvider.SetHelpKeyword(this.tabPage2, resources.GetString("tabPage2.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.tabPage2, (HelpNavigator)resources.GetObject("tabPage2.HelpNavigator"));
			resources.ApplyResources(this.tabPage2, "tabPage2");
			this.tabPage2.Name = "tabPage2";
			this.helpProvider.SetShowHelp(this.tabPage2, (bool)resources.GetObject("tabPage2.ShowHelp"));
			this.tabPage2.UseVisualStyleBackColor = true;
			this.tabPage2.Enter += new EventHandler(this.TabPage2Enter);
			// 
			// upgradePackageButton
			// 
			resources.ApplyResources(this.upgradePackageButton, "upgradePackageButton");
			this.upgradePackageButton.Name = "upgradePackageButton";
			this.upgradePackageButton.UseVisualStyleBackColor = true;
			this.upgradePackageButton.Click += new EventHandler(this.UpgradePackageButtonClick);
			// 
			// searchButton
			// 
			resources.ApplyResources(this.searchButton, "searchButton");
			this.searchButton.Name = "searchButton";
			this.searchButton.UseVisualStyleBackColor = true;
			this.searchButton.Click += new EventHandler(this.SearchButtonClick);
			// 
			// removePackageButton
			// 
			resources.ApplyResources(this.removePackageButton, "removePackageButton");
			this.removePackageButton.Name = "removePackageButton";
			this.removePackageButton.UseVisualStyleBackColor = true;
			this.removePackageButton.Click += new EventHandler(this.RemovePackageButtonClick);
			// 
			// availablePackagesSearchBox
			// 
			resources.ApplyResources(this.availablePackagesSearchBox, "availablePackagesSearchBox");
			this.availablePackagesSearchBox.Name = "availablePackagesSearchBox";
			this.availablePackagesSearchBox.KeyDown += new KeyEventHandler(this.AvailablePackagesSearchBoxKeyDown);
			// 
			// statusLabel
			// 
			resources.ApplyResources(this.statusLabel, "statusLabel");
			this.statusLabel.Name = "statusLabel";
			// 
			// installPackageButton
			// 
			resources.ApplyResources(this.installPackageButton, "installPackageButton");
			this.installPackageButton.Name = "installPackageButton";
			this.installPackageButton.UseVisualStyleBackColor = true;
			this.installPackageButton.Click += new EventHandler(this.InstallPackageButtonClick);
			// 
			// availablePackagesListBox
			// 
			this.availablePackagesListBox.DisplayMember = "Value";
			this.availablePackagesListBox.FormattingEnabled = true;
			resources.ApplyResources(this.availablePackagesListBox, "availablePackagesListBox");
			this.availablePackagesListBox.Name = "availablePackagesListBox";
			this.availablePackagesListBox.SelectionMode = SelectionMode.MultiExtended;
			this.availablePackagesListBox.ValueMember = "Key";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.label3.Click += new EventHandler(this.Label3Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.label2.Click += new EventHandler(this.Label2Click);
			// 
			// installedPackagesListBox
			// 
			this.installedPackagesListBox.DisplayMember = "Value";
			this.installedPackagesListBox.FormattingEnabled = true;
			resources.ApplyResources(this.installedPackagesListBox, "installedPackagesListBox");
			this.installedPackagesListBox.Name = "installedPackagesListBox";
			this.installedPackagesListBox.SelectionMode = SelectionMode.MultiExtended;
			this.installedPackagesListBox.ValueMember = "Key";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButton_Click);
			// 
			// toolTipWithProvider1
			// 
			this.toolTipWithProvider1.Control = null;
			// 
			// PythonToolsDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.okButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PythonToolsDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.HelpRequested += new HelpEventHandler(this.PythonToolsDialog_HelpRequested);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
