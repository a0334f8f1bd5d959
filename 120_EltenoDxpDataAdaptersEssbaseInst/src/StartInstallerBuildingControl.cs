/*
 * Read-only wizard step before the build: two fixed labels, a forward button renamed through
 * Button2Text, all three buttons enabled on entry, and leaving is never blocked.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System.Drawing;
	using System.Windows.Forms;

	using Properties;

	/// <summary>
	/// Step before the build: nothing to validate; its forward button reads Build.
	/// </summary>
	internal class StartInstallerBuildingControl : InstallerBuilderStep
	{
		private Label label1;
		private Label label2;

		internal StartInstallerBuildingControl(InstallerBuilderModel model)
			: base(model)
		{
			InitializeComponent();
		}

		internal override string Button2Text
		{
			get { return Resources.Build; }
		}

		internal override void EnterStep()
		{
			RaiseChangeEnabledButtons(new EnableWindowButtons(true, true, true));
		}

		internal override bool LeaveStep()
		{
			// Nothing is entered on this step, so the model is left as it is.
			return true;
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			label2 = new Label();
			SuspendLayout();
			label1.Location = new Point(12, 12);
			label1.Size = new Size(496, 20);
			label1.Font = new Font(label1.Font, FontStyle.Bold);
			label1.Text = "Ready to build the installer";
			label2.Location = new Point(12, 44);
			label2.Size = new Size(496, 60);
			label2.Text = "All information needed to build the Oracle Essbase Client installer has been entered. Click Build to create it, or Back to change your choices.";
			Controls.Add(label1);
			Controls.Add(label2);
			Name = "StartInstallerBuildingControl";
			ResumeLayout(false);
		}
	}
}
