/*
 * One step of the installer-builder wizard, shown when no client installation was found. It shows
 * fixed help text and a download link and lets the user choose a home folder. EnterStep loads that
 * folder from the shared model and sets the forward flag from IsOracleEssbaseClientDirectory.
 * Folder-control events update the field and the flag, and LeaveStep writes the field back to the
 * model.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	using Properties;

	/// <summary>
	/// Step shown when no Oracle Essbase Client installation was found: explains how to get one and
	/// lets the user select its EPM Oracle home folder. Next is enabled only for a valid folder.
	/// </summary>
	internal class OracleEssbaseClientNotFoundControl : InstallerBuilderStep
	{
		/// <summary>
		/// Null means no folder; LeaveStep stores that as an empty string, which EnterStep turns
		/// back into null.
		/// </summary>
		private DirectoryInfo oracleEpmHomeDirectory;
		private Panel topPanel;
		private Label headerLabel;
		private TextBox downloadHelpTextBox;
		private LinkLabel downloadLinkLabel;
		private OracleEpmHomeDirectoryControl oracleEpmHomeDirectoryControl;

		internal OracleEssbaseClientNotFoundControl(InstallerBuilderModel model)
			: base(model)
		{
			InitializeComponent();

			// Two numbered lists around a middle paragraph, in the order the resource names give.
			downloadHelpTextBox.Text = string.Join(Environment.NewLine, new[]
			{
				"1. " + Resources.DownloadHelpListItem11,
				"2. " + Resources.DownloadHelpListItem12,
				"3. " + Resources.DownloadHelpListItem13,
				"4. " + Resources.DownloadHelpListItem14,
				"5. " + Resources.DownloadHelpListItem15,
				string.Empty,
				Resources.DownloadHelpMiddleParagraph,
				string.Empty,
				"1. " + Resources.DownloadHelpListItem21,
				"2. " + Resources.DownloadHelpListItem22,
			});
			downloadLinkLabel.Text = OracleEssbaseClient.DownloadLocationLink;
			oracleEpmHomeDirectoryControl.ChangedHomeDirectory += HandleChangedHomeDirectory;
		}

		internal override void EnterStep()
		{
			oracleEpmHomeDirectory = string.IsNullOrEmpty(Model.EpmOracleHomeDirectory) ? null : new DirectoryInfo(Model.EpmOracleHomeDirectory);
			oracleEpmHomeDirectoryControl.Directory = oracleEpmHomeDirectory;
			RaiseChangeEnabledButtons(new EnableWindowButtons(true, OracleEssbaseClient.IsOracleEssbaseClientDirectory(oracleEpmHomeDirectory), true));
		}

		internal override bool LeaveStep()
		{
			Model.EpmOracleHomeDirectory = oracleEpmHomeDirectory == null ? string.Empty : oracleEpmHomeDirectory.FullName;
			return true;
		}

		private void HandleChangedHomeDirectory(object sender, DirectoryInfo homeDir)
		{
			oracleEpmHomeDirectory = homeDir;
			// Here the flag only records whether the control reported a folder; a null folder
			// turns it off.
			RaiseChangeEnabledButtons(new EnableWindowButtons(true, homeDir != null, true));
		}

		private void HandleDownloadLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Process.Start with a link string hands it to the shell, which opens it with the
			// system's default handler.
			Process.Start(OracleEssbaseClient.DownloadLocationLink);
		}

		private void InitializeComponent()
		{
			topPanel = new Panel();
			headerLabel = new Label();
			downloadHelpTextBox = new TextBox();
			downloadLinkLabel = new LinkLabel();
			oracleEpmHomeDirectoryControl = new OracleEpmHomeDirectoryControl();
			topPanel.SuspendLayout();
			SuspendLayout();

			headerLabel.Location = new Point(12, 12);
			headerLabel.Size = new Size(496, 20);
			headerLabel.Font = new Font(headerLabel.Font, FontStyle.Bold);
			headerLabel.Text = "Oracle Essbase Client not found";
			downloadLinkLabel.Location = new Point(12, 36);
			downloadLinkLabel.Size = new Size(496, 20);
			downloadLinkLabel.LinkClicked += HandleDownloadLinkLabelLinkClicked;
			downloadHelpTextBox.Location = new Point(12, 60);
			downloadHelpTextBox.Size = new Size(496, 200);
			downloadHelpTextBox.Multiline = true;
			downloadHelpTextBox.ReadOnly = true;
			downloadHelpTextBox.ScrollBars = ScrollBars.Vertical;
			oracleEpmHomeDirectoryControl.Location = new Point(12, 272);
			oracleEpmHomeDirectoryControl.Size = new Size(496, 28);

			topPanel.Dock = DockStyle.Fill;
			topPanel.Controls.Add(headerLabel);
			topPanel.Controls.Add(downloadLinkLabel);
			topPanel.Controls.Add(downloadHelpTextBox);
			topPanel.Controls.Add(oracleEpmHomeDirectoryControl);
			Controls.Add(topPanel);
			Name = "OracleEssbaseClientNotFoundControl";
			topPanel.ResumeLayout(false);
			topPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}
