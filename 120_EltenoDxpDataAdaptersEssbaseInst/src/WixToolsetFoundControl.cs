/*
 * Wizard step for choosing the toolset's bin folder. EnterStep copies the folder from the shared
 * model into the text box. Every text change, whether typed, browsed or set by EnterStep, is
 * checked with IsWixToolsetDirectory, and the folder is kept only when it passes. The protected
 * constructor lets another step reuse this layout with its own header and body.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Windows.Forms;

	using Properties;

	/// <summary>
	/// First step when a WiX Toolset was found: shows its bin folder, which the user may change.
	/// Next is enabled only while the folder holds candle.exe and light.exe.
	/// </summary>
	internal class WixToolsetFoundControl : InstallerBuilderStep
	{
		private DirectoryInfo wixDirectory;
		private Panel topPanel;
		private Label headerLabel;
		private Label bodyLabel;
		private TextBox wixDirTextBox;
		private Button browseButton;
		private LinkLabel wixDownloadLinkLabel;
		private FolderBrowserDialog wixDirFolderBrowserDialog;

		internal WixToolsetFoundControl(InstallerBuilderModel model)
			: this(model, "WiX Toolset found", "The installer is built with the WiX Toolset. A WiX Toolset installation was found in the folder below; select another bin folder to use another installation.")
		{
		}

		protected WixToolsetFoundControl(InstallerBuilderModel model, string header, string body)
			: base(model)
		{
			InitializeComponent();
			headerLabel.Text = header;
			bodyLabel.Text = body;

			string url = Resources.WixDownloadLocation;
			string text = string.Format(CultureInfo.CurrentCulture, "The WiX Toolset can be downloaded from {0}", url);
			wixDownloadLinkLabel.Text = text;
			// Only the URL part of the label becomes clickable; e.g. the fixed prefix is 39
			// characters, giving LinkArea(39, url.Length). An index of 0 or -1 (not found) keeps
			// the default link area.
			int index = text.IndexOf(url, StringComparison.CurrentCulture);
			if (0 < index)
			{
				wixDownloadLinkLabel.LinkArea = new LinkArea(index, url.Length);
			}
		}

		internal override void EnterStep()
		{
			wixDirectory = string.IsNullOrEmpty(Model.WixExecutablesDirectory) ? null : new DirectoryInfo(Model.WixExecutablesDirectory);
			// Setting Text raises TextChanged when the text differs, so the handler below checks
			// the folder and raises the button state before the explicit call on the next line.
			wixDirTextBox.Text = wixDirectory == null ? string.Empty : wixDirectory.FullName;
			RaiseChangeEnabledButtons(new EnableWindowButtons(false, WixToolset.IsWixToolsetDirectory(wixDirectory), true));
		}

		/// <summary>
		/// Stores the selected folder, or empty when none is valid; leaving is never blocked.
		/// </summary>
		internal override bool LeaveStep()
		{
			Model.WixExecutablesDirectory = wixDirectory == null ? string.Empty : wixDirectory.FullName;
			return true;
		}

		private void HandleWixDirTextBoxTextChanged(object sender, EventArgs e)
		{
			DirectoryInfo directory = string.IsNullOrWhiteSpace(wixDirTextBox.Text) ? null : new DirectoryInfo(wixDirTextBox.Text);
			// A folder that fails the check becomes null, so LeaveStep stores an empty string
			// rather than that path.
			wixDirectory = WixToolset.IsWixToolsetDirectory(directory) ? directory : null;
			RaiseChangeEnabledButtons(new EnableWindowButtons(false, wixDirectory != null, true));
		}

		private void HandleBrowseButtonClick(object sender, EventArgs e)
		{
			wixDirFolderBrowserDialog.SelectedPath = wixDirTextBox.Text;
			if (wixDirFolderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				// Assigning Text runs the same check as typing.
				wixDirTextBox.Text = wixDirFolderBrowserDialog.SelectedPath;
			}
		}

		private void HandleWixDownloadLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start(Resources.WixDownloadLocation);
		}

		private void InitializeComponent()
		{
			topPanel = new Panel();
			headerLabel = new Label();
			bodyLabel = new Label();
			wixDirTextBox = new TextBox();
			browseButton = new Button();
			wixDownloadLinkLabel = new LinkLabel();
			wixDirFolderBrowserDialog = new FolderBrowserDialog();
			topPanel.SuspendLayout();
			SuspendLayout();

			headerLabel.Location = new Point(12, 12);
			headerLabel.Size = new Size(496, 20);
			headerLabel.Font = new Font(headerLabel.Font, FontStyle.Bold);
			bodyLabel.Location = new Point(12, 40);
			bodyLabel.Size = new Size(496, 44);
			wixDirTextBox.Location = new Point(12, 92);
			wixDirTextBox.Size = new Size(410, 20);
			wixDirTextBox.TextChanged += HandleWixDirTextBoxTextChanged;
			browseButton.Location = new Point(433, 90);
			browseButton.Size = new Size(75, 23);
			browseButton.Text = "Browse...";
			browseButton.Click += HandleBrowseButtonClick;
			wixDownloadLinkLabel.Location = new Point(12, 128);
			wixDownloadLinkLabel.Size = new Size(496, 20);
			wixDownloadLinkLabel.LinkClicked += HandleWixDownloadLinkLabelLinkClicked;
			wixDirFolderBrowserDialog.Description = "Select the bin folder of the WiX Toolset (holding candle.exe and light.exe).";
			wixDirFolderBrowserDialog.ShowNewFolderButton = false;

			topPanel.Dock = DockStyle.Fill;
			topPanel.Controls.Add(headerLabel);
			topPanel.Controls.Add(bodyLabel);
			topPanel.Controls.Add(wixDirTextBox);
			topPanel.Controls.Add(browseButton);
			topPanel.Controls.Add(wixDownloadLinkLabel);
			Controls.Add(topPanel);
			topPanel.ResumeLayout(false);
			topPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}
