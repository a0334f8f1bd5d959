/*
 * Shows a fixed modal dialog that downloads every server module package, the setup launcher and
 * its config, and, for a non-invariant UI culture, the launcher's satellite resources into one
 * local folder on a background worker. The constructor starts the worker at once. The worker
 * reports each step as a text message that is marshalled to the label. The completion handler
 * turns the outcome into DialogResult OK or Cancel and closes the form. Each handler first
 * re-applies the UI culture captured at construction, so resource strings match on every thread. A
 * failure inside the download deletes the whole target folder.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Login;
using log4net;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Loader.Properties;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Loader
{
	[FriendVisible(false)]
	internal class DownloaderForm : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(DownloaderForm));

		private readonly MessageProgressWorker progressWorker;
		private readonly ServerModules modules;
		private readonly LoginInfo loginInfo;
		private readonly string pathToDownloadedFiles;
		/// <summary>
		/// Captured on the constructing thread; it also selects which culture's resource assembly
		/// is fetched.
		/// </summary>
		private readonly CultureInfo currentCulture;


		// ReSharper disable once UnusedMember.Local
		// Called by the VS designer
		private DownloaderForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fields and controls are assigned before RunWorkerAsync because DoWork reads them as soon
		/// as the worker starts, possibly before the form is shown.
		/// </summary>
		public DownloaderForm(ServerModules modules, LoginInfo loginInfo, string pathToDownloadedFiles)
		{
			this.modules = modules;
			this.loginInfo = loginInfo;
			this.pathToDownloadedFiles = pathToDownloadedFiles;
			currentCulture = Thread.CurrentThread.CurrentUICulture;
			InitializeComponent();
			progressWorker = new MessageProgressWorker();
			progressWorker.DoWork += progressWorker_DoWork;
			progressWorker.ProgressMessageChanged += progressWorker_ProgressMessageChanged;
			progressWorker.RunWorkerCompleted += progressWorker_RunWorkerCompleted;
			progressWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Checks the outcome in order: an error shows the message and cancels, a cancelled run
		/// deletes the download folder and cancels, and anything else yields OK.
		/// </summary>
		private void progressWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Thread.CurrentThread.CurrentUICulture = currentCulture;
			if (e.Error != null)
			{
				Log.Error("Failed to download packages", e.Error);
				MessageBoxUtilities.ShowLocalizedError(this, e.Error.Message);
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}

			if (e.Cancelled)
			{
				Log.Debug("User cancelled downloading packages");
				if (Directory.Exists(pathToDownloadedFiles))
				{
					Directory.Delete(pathToDownloadedFiles, true);
				}

				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		private delegate void InvokeDelegate();

		/// <summary>
		/// When called from another thread, Invoke blocks that thread until the task has run on the
		/// UI thread.
		/// </summary>
		private void PerformWithInvoke(InvokeDelegate task)
		{
			if (InvokeRequired)
			{
				Invoke(task);
			}
			else
			{
				task();
			}
		}

		private void progressWorker_ProgressMessageChanged(object sender, ProgressMessageChangedEventArgs ev)
		{
			Thread.CurrentThread.CurrentUICulture = currentCulture;
			PerformWithInvoke(delegate
			{
				progressLabel.Text = ev.Message;
			});
		}

		private void progressWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The worker thread does not carry the UI thread's culture, so it is set here before
			// any resource string is formatted.
			Thread.CurrentThread.CurrentUICulture = currentCulture;
			MessageProgressWorker worker = sender as MessageProgressWorker;
			if (worker == null)
			{
				// ReSharper disable once LocalizableElement
				throw ExceptionHelper.Argument("Sender is not a MessageProgressWorker");
			}

			try
			{
				string packageLocation;
				// Counts one step per module plus two more. With 3 modules the total is 5: modules
				// show 1/5 to 3/5, the launcher shows 4/5, and the localization also shows 4/5
				// because stepIndex is not advanced after the launcher.
				const int numberOfModuleItems = 2;
				int numberOfSteps = modules.Count + numberOfModuleItems;
				// URLs are built by plain string concatenation with this location's text, with no
				// separator inserted.
				Uri serverLocation = loginInfo.UpdateLocation;
				// One client and one set of credentials are reused for every file.
				WebClient downloader = new WebClient
				{
					Credentials = loginInfo.Identity.GenerateCredentials()
				};
				int stepIndex = 1;

				foreach (ServerModule module in modules)
				{
					if (worker.CancellationPending)
					{
						return;
					}

					worker.ReportProgress(Localization.Format(Resources.Progress_DownloadingModule, module.Name, stepIndex, numberOfSteps));
					packageLocation = serverLocation + module.Path;
					Log.InfoFormat("Downloading server package {0}", packageLocation);
					// Module paths come from the server, so they are checked against the download
					// folder before being written.
					DownloadFile(downloader, packageLocation, CombineWithinFolder(pathToDownloadedFiles, module.Path));
					stepIndex++;
				}

				if (worker.CancellationPending)
				{
					return;
				}

				worker.ReportProgress(Localization.Format(Resources.Progress_DownloadingSetupLauncher, stepIndex, numberOfSteps));
				const string launcherFileName = "Elteno.Dxp.SetupLauncher.exe";
				packageLocation = serverLocation + launcherFileName;
				Log.InfoFormat("Downloading setup launcher {0}", packageLocation);
				DownloadFile(downloader, packageLocation, Path.Combine(pathToDownloadedFiles, launcherFileName));
				const string launcherConfigFileName = launcherFileName + ".config";
				string packageConfigLocation = serverLocation + launcherConfigFileName;
				Log.InfoFormat("Downloading setup launcher config {0}", packageConfigLocation);
				DownloadFile(downloader, packageConfigLocation, Path.Combine(pathToDownloadedFiles, launcherConfigFileName));

				if (worker.CancellationPending)
				{
					return;
				}

				if (!CultureInfo.InvariantCulture.Equals(currentCulture))
				{
					worker.ReportProgress(Localization.Format(Resources.Progress_DownloadingSetupLauncherLocalization, stepIndex, numberOfSteps));
					// This culture-named relative path serves as both the local subfolder path and
					// the suffix of the server URL.
					string localizedLauncherFileName = Path.Combine(currentCulture.ToString(), "Elteno.Dxp.SetupLauncher.resources.dll");
					try
					{
						string localizedLauncherFilePath = Path.Combine(pathToDownloadedFiles, localizedLauncherFileName);
						string localizedLauncherPath = Path.GetDirectoryName(localizedLauncherFilePath);
						if (!Directory.Exists(localizedLauncherPath))
						{
							Directory.CreateDirectory(localizedLauncherPath);
						}

						string localizedPackageLocation = serverLocation + localizedLauncherFileName;
						Log.InfoFormat("Downloading setup launcher localizations {0}", localizedPackageLocation);
						DownloadFile(downloader, localizedPackageLocation, localizedLauncherFilePath);
					}
					catch (WebException ex)
					{
						Log.Warn("Failed to download localized SetupLauncher, continuing", ex);
					}
				}
			}
			catch
			{
				if (Directory.Exists(pathToDownloadedFiles))
				{
					Directory.Delete(pathToDownloadedFiles, true);
				}
				throw;
			}
		}

		/// <summary>
		/// Both paths are resolved to full form and the base gets a trailing separator, so a
		/// sibling such as C:\dl2 does not pass as C:\dl. For example, base C:\dl with ..\x.exe
		/// resolves to C:\x.exe, which lacks the C:\dl\ prefix, so the method throws. An empty base
		/// is treated as the current directory. The unresolved combined path is returned.
		/// </summary>
		private static string CombineWithinFolder(string baseFolder, string relativePath)
		{
			string combined = Path.Combine(baseFolder, relativePath);
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				fullBase += Path.DirectorySeparatorChar;
			}

			string fullTarget = Path.GetFullPath(combined);
			if (!fullTarget.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Module path '{0}' is outside the download folder", relativePath));
			}

			return combined;
		}

		/// <remarks>
		/// A load balancer may reject the request; detect this and retry with a direct download parameter.
		/// </remarks>
		private static void DownloadFile(WebClient client, string address, string targetPath)
		{
			try
			{
				client.DownloadFile(address, targetPath);
			}
			catch (WebException ex)
			{
				// The request is retried only once, with a direct query appended; if the retry
				// fails, its exception propagates to the caller.
				Uri loadBalancerAddress;
				int statusCode;
				if (!ServerLoadBalancing.TryGetRequestUri(ex, out loadBalancerAddress, out statusCode))
				{
					// not a load balancer situation
					throw;
				}

				Uri requestedUri;
				if (!Uri.TryCreate(address, UriKind.Absolute, out requestedUri))
				{
					// weird input, don't risk going in loop below
					throw;
				}

				if (requestedUri.Equals(loadBalancerAddress))
				{
					// same address - bad server config? don't risk going in loop below
					throw;
				}

				Log.InfoFormat("Retrying download with direct download for {0}, got http status {1}", address, statusCode);
				client.DownloadFile(address + "?direct=true", targetPath);
				Log.DebugFormat("Direct download for {0} successful", address);
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// CancelAsync only raises a flag; a file that is already downloading still finishes,
			// and the worker stops at its next check.
			progressWorker.CancelAsync();
			cancelButton.Enabled = false;
			// On a modal form, setting DialogResult ends the dialog at once, without waiting for
			// the worker to finish.
			DialogResult = DialogResult.Cancel;
		}

		protected override void Dispose(bool disposing)
		{
			// The designer code never assigns the components container, so it can be null here.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloaderForm));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.progressLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::Elteno.Dxp.Loader.Properties.Resources.Update;
			this.pictureBox1.InitialImage = global::Elteno.Dxp.Loader.Properties.Resources.Update;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// progressLabel
			// 
			resources.ApplyResources(this.progressLabel, "progressLabel");
			this.progressLabel.Name = "progressLabel";
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// DownloaderForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.progressLabel);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloaderForm";
			this.ShowIcon = false;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;

		#endregion

		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Updated only through PerformWithInvoke from the progress handler.
		/// </summary>
		private System.Windows.Forms.Label progressLabel;
		private System.Windows.Forms.Button cancelButton;
	}
}
