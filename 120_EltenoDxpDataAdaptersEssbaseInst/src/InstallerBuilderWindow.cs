/*
 * Shows one wizard step at a time inside installStepPanel and routes the window's buttons to it.
 * The constructor looks for WiX and the Oracle Essbase Client, builds a doubly linked chain of
 * step controls that all share one InstallerBuilderModel, and enters the first step. Button 2
 * moves forward only when the current step's LeaveStep agrees, and button 1 moves back. Closing
 * the window asks for confirmation unless the last step is showing.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System;
	using System.Windows.Forms;

	using Properties;

	/// <summary>
	/// Main window of the installer builder.
	/// </summary>
	internal partial class InstallerBuilderWindow : Form
	{
		private InstallerBuilderStep currentStep;
		private bool silentFormClosing;
		private readonly InstallerBuilderModel model = new InstallerBuilderModel();

		/// <summary>
		/// Creates a new <see cref="InstallerBuilderWindow"/>
		/// </summary>
		public InstallerBuilderWindow()
		{
			InitializeComponent();

			model.WixExecutablesDirectory = WixToolset.TryToLocateWixExecutables();
			model.EpmOracleHomeDirectory = OracleEssbaseClient.TryToLocateOracleEssbaseClient();

			SetCurrentStep(CreateAndInitializeSteps());
		}

		private InstallerBuilderStep CreateAndInitializeSteps()
		{
			// The first two steps are picked by whether auto-detection found a path, since a null
			// or empty result means it did not.
			var firstStep = string.IsNullOrEmpty(model.WixExecutablesDirectory) ? InitializeStep(new WixToolsetNotFoundControl(model)) : InitializeStep(new WixToolsetFoundControl(model));
			var oracleEssbaseClientStep = string.IsNullOrEmpty(model.EpmOracleHomeDirectory) ? InitializeStep(new OracleEssbaseClientNotFoundControl(model)) : InitializeStep(new OracleEssbaseClientFoundControl(model));
			var controlPanelStep = InitializeStep(new ControlPanelInformationControl(model));
			var msiLocationStep = InitializeStep(new MsiLocationControl(model));
			var startInstallerBuilderStep = InitializeStep(new StartInstallerBuildingControl(model));
			var createInstallerStep = InitializeStep(new CreateInstallerControl(model));
			var completedControl = InitializeStep(new CompletedControl(model));

			// The Next setter also sets the target's Back, so this chain links both ways, and only
			// the last step keeps a null Next.
			firstStep.Next = oracleEssbaseClientStep;
			oracleEssbaseClientStep.Next = controlPanelStep;
			controlPanelStep.Next = msiLocationStep;
			msiLocationStep.Next = startInstallerBuilderStep;
			startInstallerBuilderStep.Next = createInstallerStep;
			createInstallerStep.Next = completedControl;

			return firstStep;
		}

		private InstallerBuilderStep InitializeStep(InstallerBuilderStep step)
		{
			step.ChangeEnabledButtons += HandleChangeEnabledButtons;
			step.PerformNext += HandlePerformNext;
			// Every step is added hidden, and SetCurrentStep makes only the current one visible.
			step.Visible = false;
			installStepPanel.Controls.Add(step);
			return step;
		}

		private void SetCurrentStep(InstallerBuilderStep step)
		{
			currentStep = step;

			string button2Text = currentStep.Button2Text;
			if (!button2Text.Equals(button2.Text, StringComparison.Ordinal))
			{
				button2.Text = button2Text;
			}

			// On the last step, closing the window skips the confirmation dialog.
			silentFormClosing = currentStep.Next == null;

			// Focus is set before EnterStep, because EnterStep may raise ChangeEnabledButtons,
			// which then selects button 2 itself if it becomes enabled.
			if (button2.Enabled)
			{
				button2.Select();
			}

			currentStep.EnterStep();
			currentStep.Size = installStepPanel.Size;
			currentStep.Visible = true;
		}

		private void Button2Action()
		{
			// On the last step button 2 just closes, and no LeaveStep is called.
			if (currentStep.Next == null)
			{
				Close();
				return;
			}

			// A false result keeps the current step on screen.
			if (!currentStep.LeaveStep())
			{
				return;
			}

			currentStep.Visible = false;
			SetCurrentStep(currentStep.Next);
		}

		// Event handler when a step changes the buttons
		private void HandleChangeEnabledButtons(object sender, EnableWindowButtons enableWindowButtons)
		{
			bool oldButton2State = button2.Enabled;

			button1.Enabled = enableWindowButtons.Button1;
			button2.Enabled = enableWindowButtons.Button2;
			cancelButton.Enabled = enableWindowButtons.Cancel;

			// Focus moves only when button 2 goes from disabled to enabled, not on every update.
			if (button2.Enabled && oldButton2State != button2.Enabled)
			{
				button2.Select();
			}
		}

		/// <summary>
		/// This lets a step advance itself exactly as if button 2 were clicked.
		/// </summary>
		private void HandlePerformNext(object sender, EventArgs e)
		{
			Button2Action();
		}

		private void HandleButton1Click(object sender, EventArgs e)
		{
			if (currentStep.Back == null)
			{
				return;
			}

			// The result is ignored here, so going back always leaves the step, but its values are
			// still saved to the model.
			currentStep.LeaveStep();
			currentStep.Visible = false;
			SetCurrentStep(currentStep.Back);
		}

		private void HandleButton2Click(object sender, EventArgs e)
		{
			Button2Action();
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			Close();
		}

		private void HandleInstallerBuilderWindowFormClosing(object sender, FormClosingEventArgs e)
		{
			if (silentFormClosing)
			{
				return;
			}

			// Right-to-left layouts get a right-aligned, right-to-left message box, and 0 means no
			// options.
			var options = RightToLeft == RightToLeft.Yes ?
				MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
				: 0;

			// The default button is No, so pressing Enter keeps the window open.
			if (MessageBox.Show(
				this,
				Resources.CancelDialogText,
				Resources.CancelDialogTitle,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Asterisk,
				MessageBoxDefaultButton.Button2,
				options) == DialogResult.Yes)
			{
				// Answering Yes lets the step react before the form finishes closing, while No
				// sets e.Cancel and keeps it open.
				currentStep.Cancel();
			}
			else
			{
				e.Cancel = true;
			}
		}

		private void HandleInstallStepPanelResize(object sender, EventArgs e)
		{
			var panel = sender as Panel;
			if (panel != null)
			{
				currentStep.Size = panel.Size;
			}
		}
	}
}
