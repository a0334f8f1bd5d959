using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Res = Elteno.Dxp.Loader.Properties.Resources;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Dialog showing the details about available updates from a Elteno server
	/// </summary>
	[FriendVisible(false)]
	internal class UpdateAvailableForm : Form
	{
		/// <summary>
		/// Outcome of CompareWithVersionsOnDisk, ranking the server version only against on-disk
		/// versions that share its major number.
		/// </summary>
		enum VersionOnDiskComparisonResult
		{
			HigherThanAnyInstalledVersionWithSameMajor,
			LowerThanTheHighestInstalledVersionWithinSameMajor,
			SameMajorNotInstalled
		}

		/// <summary>
		/// Kept so the details link can list the same modules.
		/// </summary>
		ServerModules modules;

		private IContainer components;
		private Button nowButton;
		private Button laterButton;
		private PictureBox pictureBox1;
		private Label updateAvailableLabel;
		private LinkLabel detailsLabel;
		private Label updateAvailableInformationLabel;
		private Label actionLabel;
		private TableLayoutPanel tableLayoutPanel1;

		UpdateAvailableForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="UpdateAvailableForm"/> class.
		/// </summary>
		/// <param name="newModules">New modules from the Elteno server.</param>
		/// <param name="isWorkOfflineAllowed">True if work offline is allowed.</param>
		/// <param name="myVersion">Current runtime version</param>
		/// <param name="serverVersion">The Elteno version on the autoupdating server</param>
		/// <param name="explicitlyForceUpdate">True if update must succeed. Bootstrap cannot proceed without it.</param>
		/// <param name="eltenoVersionsOnDisk">All Elteno bootstrap versions when writing the update window text.</param>
		/// <remarks>
		/// Factors that alters window behaviour:
		///  1. Server-generated bootstraps with enforced update will allow no other alternative besides updating.
		///  2. Local <c>Loader.exe</c> applications will allow either updating, working offline or exiting the program.
		///  2. Local <c>Loader.exe</c> applications without Work Offline privaleges will not be able to select offline operations.
		/// </remarks>
		public UpdateAvailableForm(ServerModules newModules, bool isWorkOfflineAllowed, bool explicitlyForceUpdate, Version myVersion, Version serverVersion, HashSet<Version> eltenoVersionsOnDisk)
			: this()
		{
			// Only newModules is checked; the versions and the on-disk set are dereferenced below
			// without a check, so callers must pass them non-null.
			Robustness.ValidateArgumentNotNull("newModules", newModules);

			modules = newModules;

			// Either source forces the update. This flag only controls which sentences are
			// appended; the caller's flag alone replaces the labels further down.
			bool force = newModules.ForceUpdate || explicitlyForceUpdate;

			// Initialize texts

			// If update is forced, disable work offline
			// Also disable work offline if it is not currently permitted.
			if (newModules.ForceUpdate && !explicitlyForceUpdate)
			{
				// Forced by the server only. When nothing forces the update, the button keeps its
				// designer text and state, and isWorkOfflineAllowed is not consulted.
				laterButton.Text = Res.WorkofflineButtonText;
				laterButton.Enabled = isWorkOfflineAllowed;
			}
			else if (explicitlyForceUpdate)
			{
				// The caller's flag takes precedence over the server's: Shutdown stays enabled
				// whatever isWorkOfflineAllowed says.
				laterButton.Text = Res.ShutdownButtonText;
			}

			//  Select the now button as deafult, i.e. with spacebar or enter
			nowButton.Select();

			// Make sure that the header and update info elements are empty before setting their texts
			updateAvailableLabel.Text = String.Empty;
			updateAvailableInformationLabel.Text = String.Empty;

			// Action label text is always the same
			actionLabel.Text = Res.UpdateExplanation_WhatToDo;

			// Save information to use in details screen
			StringBuilder updateAvailableText = new StringBuilder();
			StringBuilder updateAvailableHeaderText = new StringBuilder();

			// The string builders account for all combinations of situations that can occur:
			// 		1. Autoupdate a Server Bootstrap Installation
			// 		2. If the kernel version of the new installation is Newer, Older or Equal to existing installations.

			//      The version comparison is typically done with the version exposed in the root namespace of Module.Version
			// 		Each version also includes a string with Product name and friendly version string.

			string serverEltenoVersion = Module.GetEltenoReleaseVersion(serverVersion);
			string thisEltenoVersion = Module.GetEltenoReleaseVersion(myVersion);

			// Check whether the version to update is same as running or already installed in the directory
			if (myVersion.CompareTo(serverVersion) == 0 || eltenoVersionsOnDisk.Contains(serverVersion))
			{
				// The offered version is the running one or is already on disk, so no ranking is
				// needed.
				updateAvailableText.Append(Res.UpdateExplanation_SameEltenoVersion);
				updateAvailableHeaderText.Append(Res.UpdateExplanation_Available);
			}
			else if (myVersion.Major == serverVersion.Major)
			{
				// If the new version is the same major as an already installed version, we set different explanation texts.

				if (CompareWithVersionsOnDisk(serverVersion, eltenoVersionsOnDisk) == VersionOnDiskComparisonResult.HigherThanAnyInstalledVersionWithSameMajor)
				{
					updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_NewerRunningSameMajorMinorAvailable, thisEltenoVersion));
					updateAvailableHeaderText.Append(Res.UpdateExplanation_NewerVersion);

					if (!force)
					{
						updateAvailableText.Append(" ");
						updateAvailableText.Append(Res.UpdateExplanation_NewerVersionSentence2);
					}
				}
				else
				{
					updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_OlderRunningSameMajorMinorAvailable, thisEltenoVersion));
					updateAvailableHeaderText.Append(Res.UpdateExplanation_OlderVersion);
				}

			}
			else
			{
				// If the new version is a different "Major" than the running version, we have different explanation texts.
				//  Different Major means only "X" in x.y.z
				// 		For example, "Elteno Analyst 12.1.1" running when Orpheus 13.0.0 is updated.

				// Check whether there are other installed versions, i.e. not this.
				VersionOnDiskComparisonResult versionsOnDiskComparison = CompareWithVersionsOnDisk(serverVersion, eltenoVersionsOnDisk);

				//  Create a comman-separated list of all defined versions, by their friendly versions
				string allInstalledCommercialVersions = GetAllInstalledCommercialVersionsExceptThis(thisEltenoVersion, eltenoVersionsOnDisk);

				// With no same-major version on disk, only the running major decides. Example:
				// running 13.x, server 12.x gives the older text.
				if (versionsOnDiskComparison == VersionOnDiskComparisonResult.SameMajorNotInstalled)
				{
					// No installed version shares the major version of the server's version
					if (myVersion.Major > serverVersion.Major)
					{
						updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_OlderMajorMinorAvailable, thisEltenoVersion, serverEltenoVersion));
						updateAvailableHeaderText.Append(Res.UpdateExplanation_OlderVersion);
					}
					else
					{
						updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_NewerMajorMinorAvailable, thisEltenoVersion));
						updateAvailableHeaderText.Append(Res.UpdateExplanation_NewerVersion);

						if (!force)
						{
							updateAvailableText.Append(" ");
							updateAvailableText.Append(Res.UpdateExplanation_NewerVersionSentence2);
						}
					}
				}
				else
				{
					// Check whether the installed versions are all defined or includes unidentified versions (i.e. 'Elteno' 0.0.0 and no Dist/Team assigned)
					bool isComparisonPossible = !allInstalledCommercialVersions.Contains("Unknown version") && !serverEltenoVersion.Contains("Unknown version");

					// Append explanation depending on comparison.
					// 		First the current version
					updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_CurrentRunningVersion, thisEltenoVersion));
					updateAvailableText.Append("\r\n");

					// Comparison requires that neither the installed list nor the server release
					// string contains the literal text "Unknown version".
					if (isComparisonPossible)
					{
						// The server's version can be compared to already installed versions. Write those
						updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_OtherInstalledVersions, allInstalledCommercialVersions));
						updateAvailableText.Append("\r\n");

						// Write and explanation about the compared versions.
						if (versionsOnDiskComparison == VersionOnDiskComparisonResult.HigherThanAnyInstalledVersionWithSameMajor)
						{
							updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_NewerVersionAvilableFor, serverEltenoVersion));
						}
						else
						{
							updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_OlderVersionAvilableFor, serverEltenoVersion));
						}
						updateAvailableText.Append("\r\n\r\n");
						updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_VersionWillBecome, serverEltenoVersion));
					}
					else
					{
						// The server's version cannot be compared to already installed versions since they are unknown.
						updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_OtherInstalledVersionsIncludesUnknown));
						updateAvailableText.Append("\r\n\r\n");
						updateAvailableText.Append(Localization.Format(Res.UpdateExplanation_VersionWillBecomeUnknownVersion, thisEltenoVersion));
					}
				}
			}

			// In case of no text (i.e. not going into the SameMajor comparison above), update it so see that any update has existed
			if (updateAvailableHeaderText.Length == 0)
			{
				// Only the different-major path with a same-major version on disk leaves the
				// header empty.
				updateAvailableHeaderText.Append(Res.UpdateExplanation_Available);
			}

			// A caller-forced update discards all explanation text built above and shows fixed
			// texts.
			if (explicitlyForceUpdate)
			{
				updateAvailableLabel.Text = Res.UpdateExplanation_Forced_Update;
				updateAvailableInformationLabel.Text = Res.UpdateExplanation_Bootstrap;
			}
			else
			{
				if (force)
				{
					updateAvailableText.Append(" ");
					updateAvailableText.Append(Res.UpdateExplanation_Forced);
					updateAvailableText.Append(" ");
					updateAvailableText.Append(Res.UpdateExplanation_InstallOrOffline);
				}

				updateAvailableInformationLabel.Text = updateAvailableText.ToString();
				updateAvailableLabel.Text = updateAvailableHeaderText.ToString();
			}
		}

		/// <summary>
		/// Returns Lower as soon as any same-major version is strictly higher, Higher when
		/// same-major versions exist and none is higher, and SameMajorNotInstalled otherwise,
		/// including for an empty set. Example: disk {12.1, 12.3, 13.0}: 12.2 gives Lower, 12.5
		/// gives Higher, 14.0 gives SameMajorNotInstalled.
		/// </summary>
		private VersionOnDiskComparisonResult CompareWithVersionsOnDisk(Version versionToCompare, HashSet<Version> compareVersions)
		{
			bool isSameMajorInstalled = false;
			foreach (Version compareVersion in compareVersions)
			{
				if (compareVersion.Major == versionToCompare.Major)
				{
					if (compareVersion.CompareTo(versionToCompare) > 0)
					{
						return VersionOnDiskComparisonResult.LowerThanTheHighestInstalledVersionWithinSameMajor;
					}
					isSameMajorInstalled = true;
				}
			}

			return isSameMajorInstalled ? VersionOnDiskComparisonResult.HigherThanAnyInstalledVersionWithSameMajor : VersionOnDiskComparisonResult.SameMajorNotInstalled;
		}

		/// <summary>
		/// Works on release strings: versions mapping to the same string appear once, and those
		/// equal to exceptionVersion are dropped. An empty set yields an empty string.
		/// </summary>
		private string GetAllInstalledCommercialVersionsExceptThis(string exceptionVersion, HashSet<Version> technicalVersions)
		{
			List<string> versions = new List<string>();
			foreach (Version version in technicalVersions)
			{
				string commercialVersion = Module.GetEltenoReleaseVersion(version);
				if (commercialVersion == exceptionVersion)
				{
					continue; // Skip the excepted version.
				}

				if (!versions.Contains(commercialVersion))
				{
					versions.Add(commercialVersion);
				}
			}
			// Text sort, not numeric: "12.10" comes before "12.9".
			versions.Sort();

			StringBuilder versionsCommaSeparated = new StringBuilder();
			for (int i = 0; i < versions.Count; i++)
			{
				versionsCommaSeparated.Append(versions[i]);
				if (i < versions.Count - 1)
				{
					versionsCommaSeparated.Append(", ");
				}
			}

			return versionsCommaSeparated.ToString();
		}

		void nowButton_Click(object sender, EventArgs e)
		{
			// Yes means update now. No covers work offline, shutdown or later, depending on the
			// button text; closing with the title bar gives Cancel.
			DialogResult = DialogResult.Yes;
			Close();
		}

		void laterButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.No;
			Close();
		}

		private void UpdateAvailableForm_Shown(object sender, EventArgs e)
		{
			// Activating on Shown gives the topmost dialog keyboard focus, so the preselected Now
			// button answers Enter or Space.
			Activate();
		}

		private void detailsLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// A form shown with ShowDialog is not disposed on close, hence the using block.
			using (UpdateDetailsForm updateAvailableDetails = new UpdateDetailsForm(modules))
			{
				updateAvailableDetails.ShowDialog(this);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateAvailableForm));
			this.nowButton = new Button();
			this.laterButton = new Button();
			this.pictureBox1 = new PictureBox();
			this.updateAvailableLabel = new Label();
			this.detailsLabel = new LinkLabel();
			this.updateAvailableInformationLabel = new Label();
			this.actionLabel = new Label();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// nowButton
			// 
			resources.ApplyResources(this.nowButton, "nowButton");
			this.nowButton.Name = "nowButton";
			this.nowButton.UseVisualStyleBackColor = true;
			this.nowButton.Click += new EventHandler(this.nowButton_Click);
			// 
			// laterButton
			// 
			resources.ApplyResources(this.laterButton, "laterButton");
			this.laterButton.Name = "laterButton";
			this.laterButton.UseVisualStyleBackColor = true;
			this.laterButton.Click += new EventHandler(this.laterButton_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = Res.Update;
			this.pictureBox1.InitialImage = Res.Update;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.tableLayoutPanel1.SetRowSpan(this.pictureBox1, 2);
			this.pictureBox1.TabStop = false;
			// 
			// updateAvailableLabel
			// 
			resources.ApplyResources(this.updateAvailableLabel, "updateAvailableLabel");
			this.tableLayoutPanel1.SetColumnSpan(this.updateAvailableLabel, 2);
			this.updateAvailableLabel.Name = "updateAvailableLabel";
			// 
			// detailsLabel
			// 
			resources.ApplyResources(this.detailsLabel, "detailsLabel");
			this.detailsLabel.Name = "detailsLabel";
			this.detailsLabel.TabStop = true;
			this.detailsLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.detailsLabel_LinkClicked);
			// 
			// updateAvailableInformationLabel
			// 
			resources.ApplyResources(this.updateAvailableInformationLabel, "updateAvailableInformationLabel");
			this.tableLayoutPanel1.SetColumnSpan(this.updateAvailableInformationLabel, 3);
			this.updateAvailableInformationLabel.Cursor = Cursors.Default;
			this.updateAvailableInformationLabel.Name = "updateAvailableInformationLabel";
			// 
			// actionLabel
			// 
			resources.ApplyResources(this.actionLabel, "actionLabel");
			this.tableLayoutPanel1.SetColumnSpan(this.actionLabel, 3);
			this.actionLabel.Name = "actionLabel";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.actionLabel, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.updateAvailableInformationLabel, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.detailsLabel, 3, 0);
			this.tableLayoutPanel1.Controls.Add(this.updateAvailableLabel, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.nowButton, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.laterButton, 2, 3);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// UpdateAvailableForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateAvailableForm";
			this.ShowIcon = false;
			this.TopMost = true;
			this.Shown += new EventHandler(this.UpdateAvailableForm_Shown);
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
