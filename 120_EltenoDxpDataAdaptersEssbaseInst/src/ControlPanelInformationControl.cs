namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Wizard step for the name, publisher and version that the built installer shows in the
	/// Control Panel's list of programs. A blank version takes the version of the selected Oracle
	/// Essbase Client (read from its essapinu.dll), when that can be read.
	/// </summary>
	internal class ControlPanelInformationControl : InstallerBuilderStep
	{
		private Panel topPanel;
		private Label label1;
		private Label productNameLabel;
		private TextBox productNameTextBox;
		private Label publisherLabel;
		private TextBox publisherTextBox;
		private Label productVersionLabel;
		private TextBox productVersionTextBox;

		internal ControlPanelInformationControl(InstallerBuilderModel model)
			: base(model)
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Fills the boxes from the model; a version not typed yet shows the default version.
		/// </summary>
		internal override void EnterStep()
		{
			this.productNameTextBox.Text = this.Model.ProductName;
			this.publisherTextBox.Text = this.Model.Publisher;
			this.productVersionTextBox.Text = String.IsNullOrWhiteSpace(this.Model.ProductVersion)
				? String.Join(".", OracleEssbaseClient.GetVersionInformation(this.Model.EpmOracleHomeDirectory ?? String.Empty))
				: this.Model.ProductVersion;

			this.EnableInstallerBuilderWindowButtons();
		}

		/// <summary>
		/// Stores the three values, trimmed, both when going forward and when going back.
		/// </summary>
		internal override bool LeaveStep()
		{
			this.Model.ProductName = this.productNameTextBox.Text.Trim();
			this.Model.Publisher = this.publisherTextBox.Text.Trim();
			this.Model.ProductVersion = this.productVersionTextBox.Text.Trim();
			return true;
		}

		/// <summary>
		/// Forward is enabled only while all three values are filled in.
		/// </summary>
		private void EnableInstallerBuilderWindowButtons()
		{
			bool enable = !String.IsNullOrWhiteSpace(this.productNameTextBox.Text)
				&& !String.IsNullOrWhiteSpace(this.publisherTextBox.Text)
				&& !String.IsNullOrWhiteSpace(this.productVersionTextBox.Text);
			this.RaiseChangeEnabledButtons(new EnableWindowButtons(true, enable, true));
		}

		private void HandleTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableInstallerBuilderWindowButtons();
		}

		private void InitializeComponent()
		{
			this.topPanel = new Panel();
			this.label1 = new Label();
			this.productNameLabel = new Label();
			this.productNameTextBox = new TextBox();
			this.publisherLabel = new Label();
			this.publisherTextBox = new TextBox();
			this.productVersionLabel = new Label();
			this.productVersionTextBox = new TextBox();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();

			this.label1.Location = new Point(12, 12);
			this.label1.Size = new Size(460, 40);
			this.label1.Text = "Enter the information that the installed product shows in the Control Panel.";

			this.productNameLabel.Location = new Point(12, 64);
			this.productNameLabel.Size = new Size(100, 20);
			this.productNameLabel.Text = "Product name:";
			this.productNameTextBox.Location = new Point(120, 62);
			this.productNameTextBox.Size = new Size(350, 20);
			this.productNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.productNameTextBox.TextChanged += this.HandleTextBoxTextChanged;

			this.publisherLabel.Location = new Point(12, 96);
			this.publisherLabel.Size = new Size(100, 20);
			this.publisherLabel.Text = "Publisher:";
			this.publisherTextBox.Location = new Point(120, 94);
			this.publisherTextBox.Size = new Size(350, 20);
			this.publisherTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.publisherTextBox.TextChanged += this.HandleTextBoxTextChanged;

			this.productVersionLabel.Location = new Point(12, 128);
			this.productVersionLabel.Size = new Size(100, 20);
			this.productVersionLabel.Text = "Version:";
			this.productVersionTextBox.Location = new Point(120, 126);
			this.productVersionTextBox.Size = new Size(150, 20);
			this.productVersionTextBox.TextChanged += this.HandleTextBoxTextChanged;

			this.topPanel.Dock = DockStyle.Fill;
			this.topPanel.Controls.Add(this.label1);
			this.topPanel.Controls.Add(this.productNameLabel);
			this.topPanel.Controls.Add(this.productNameTextBox);
			this.topPanel.Controls.Add(this.publisherLabel);
			this.topPanel.Controls.Add(this.publisherTextBox);
			this.topPanel.Controls.Add(this.productVersionLabel);
			this.topPanel.Controls.Add(this.productVersionTextBox);

			this.Controls.Add(this.topPanel);
			this.Name = "ControlPanelInformationControl";
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
