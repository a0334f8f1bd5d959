/*
 * Each time the step is entered, EnterStep copies the model's MSI file name into a read-only box
 * and turns on only the Finish button; LeaveStep never holds the wizard back.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using System.Drawing;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

	/// <summary>
	/// Last wizard step, shown once the MSI file is built. It names the file; its forward button
	/// reads Finish and closes the window, and there is nothing to go back to or cancel.
	/// </summary>
	internal class CompletedControl : InstallerBuilderStep
	{
		private Panel topPanel;
		private Label label1;
		private TextBox msiFileNameTextBox;

		internal CompletedControl(InstallerBuilderModel model)
			: base(model)
		{
			this.InitializeComponent();
		}

		internal override string Button2Text
		{
			get
			{
				return Resources.Finish;
			}
		}

		internal override void EnterStep()
		{
			// A null file name shows as an empty box.
			this.msiFileNameTextBox.Text = this.Model.MsiFileName ?? string.Empty;
			// Only the second flag is true, matching the button whose text Button2Text sets to
			// Finish.
			this.RaiseChangeEnabledButtons(new EnableWindowButtons(false, true, false));
		}

		internal override bool LeaveStep(bool isBacking)
		{
			// Leaving is allowed both when backing and when going forward.
			return true;
		}

		private void InitializeComponent()
		{
			this.topPanel = new Panel();
			this.label1 = new Label();
			this.msiFileNameTextBox = new TextBox();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();

			this.label1.Location = new Point(12, 12);
			this.label1.Size = new Size(460, 40);
			this.label1.Text = "The installer was built. The MSI file is:";

			this.msiFileNameTextBox.Location = new Point(12, 56);
			this.msiFileNameTextBox.Size = new Size(460, 20);
			this.msiFileNameTextBox.ReadOnly = true;
			this.msiFileNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			this.topPanel.Dock = DockStyle.Fill;
			this.topPanel.Controls.Add(this.label1);
			this.topPanel.Controls.Add(this.msiFileNameTextBox);

			this.Controls.Add(this.topPanel);
			this.Name = "CompletedControl";
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
