/*
 * Hosts the wizard. It locates the WiX tools, builds a fixed chain of step controls that share one
 * model, and moves through them with the back and next buttons. Only one step is visible at a
 * time, and currentStep tracks it. Steps ask the window to change which buttons are enabled, or to
 * advance, through their events. Closing before the final step asks for confirmation and calls the
 * current step's Cancel when the user confirms.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using System;
	using System.IO.Compression;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

	internal partial class InstallerBuilderWindow : Form
	{
		private readonly InstallerBuilderModel model = new InstallerBuilderModel();
		private InstallerBuilderStep currentStep;
		private bool silentFormClosing;

		public InstallerBuilderWindow()
		{
			this.InitializeComponent();

			// This must run before the steps are built, because the first step chosen depends on
			// whether a WiX directory was found.
			this.model.WixExecutablesDirectory = WixToolset.TryToLocateWixExecutables();

			this.SetCurrentStep(this.CreateAndInitializeSteps());
		}

		private InstallerBuilderStep CreateAndInitializeSteps()
		{
			// The chain has seven steps and only the first varies. The last step's Next stays
			// null, which marks it as final.
			var wixToolsetSearch = String.IsNullOrEmpty(this.model.WixExecutablesDirectory) ? this.InitializeStep(new WixToolsetNotFoundControl(this.model)) : this.InitializeStep(new WixToolsetFoundControl(this.model));
			var filesLocation = this.InitializeStep(new SapFilesLocationControl(this.model));
			var controlPanelInformation = this.InitializeStep(new ControlPanelInformationControl(this.model));
			var msiLocation = this.InitializeStep(new MsiLocationControl(this.model));
			var startInstallerBuilding = this.InitializeStep(new StartInstallerBuildingControl(this.model));
			var createInstaller = this.InitializeStep(new CreateInstallerControl(this.model));
			var completed = this.InitializeStep(new CompletedControl(this.model));

			wixToolsetSearch.Next = filesLocation;
			filesLocation.Next = controlPanelInformation;
			controlPanelInformation.Next = msiLocation;
			msiLocation.Next = startInstallerBuilding;
			startInstallerBuilding.Next = createInstaller;
			createInstaller.Next = completed;

			return wixToolsetSearch;
		}

		private InstallerBuilderStep InitializeStep(InstallerBuilderStep step)
		{
			step.ChangeEnabledButtons += this.HandleChangeEnabledButtons;
			step.PerformNext += this.HandlePerformNext;

			// Every step is added to the panel up front but hidden, and SetCurrentStep shows one
			// at a time.
			step.Visible = false;
			this.installStepPanel.Controls.Add(step);
			return step;
		}

		private void SetCurrentStep(InstallerBuilderStep step)
		{
			this.currentStep = step;

			string button2Text = this.currentStep.Button2Text;
			if (!button2Text.Equals(this.button2.Text, StringComparison.Ordinal))
			{
				this.button2.Text = button2Text;
			}

			// On the last step, closing skips the confirmation prompt.
			this.silentFormClosing = this.currentStep.Next == null;

			if (this.button2.Enabled)
			{
				this.button2.Select();
			}

			// EnterStep runs before sizing and showing, so the step can fill its controls and
			// raise ChangeEnabledButtons first.
			this.currentStep.EnterStep();
			this.currentStep.Size = this.installStepPanel.Size;
			this.currentStep.Visible = true;
		}

		private void Button2Action()
		{
			// On the final step the second button closes the window instead of advancing.
			if (this.currentStep.Next == null)
			{
				this.Close();
				return;
			}

			// A step vetoes leaving by returning false, and then it stays visible and current.
			if (!this.currentStep.LeaveStep(false))
			{
				return;
			}

			this.currentStep.Visible = false;
			this.SetCurrentStep(this.currentStep.Next);
		}

		#region Event Handlers

		private void HandleChangeEnabledButtons(object sender, EnableWindowButtons enableWindowButtons)
		{
			bool oldEnabled = this.button2.Enabled;

			this.button1.Enabled = enableWindowButtons.Button1;
			this.button2.Enabled = enableWindowButtons.Button2;
			this.cancelButton.Enabled = enableWindowButtons.Cancel;

			// Focus moves to the next button only when it has just become enabled, not on every
			// update.
			if (this.button2.Enabled && oldEnabled != this.button2.Enabled)
			{
				this.button2.Select();
			}
		}

		private void HandlePerformNext(object sender, EventArgs e)
		{
			this.Button2Action();
		}

		private void HandleButton1Click(object sender, EventArgs e)
		{
			// On the first step Back is null, so the click does nothing.
			if (this.currentStep.Back == null)
			{
				return;
			}

			// Going back ignores LeaveStep's result, so a step cannot block backing out.
			this.currentStep.LeaveStep(true);
			this.currentStep.Visible = false;
			this.SetCurrentStep(this.currentStep.Back);
		}

		private void HandleButton2Click(object sender, EventArgs e)
		{
			this.Button2Action();
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			this.Close();
		}

		private void HandleInstallerBuilderWindowFormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.silentFormClosing)
			{
				return;
			}

			// Mirrors right-to-left layout in the prompt. Zero means no extra options.
			var options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : (MessageBoxOptions)0;

			if (MessageBox.Show(
				this,
				Resources.CancelDialogText,
				Resources.CancelDialogTitle,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Asterisk,
				MessageBoxDefaultButton.Button2,
				options) == DialogResult.Yes)
			{
				// If the user confirms, the step gets to cancel its work and the form closes.
				// Otherwise closing is cancelled.
				this.currentStep.Cancel();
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
				// Keeps the visible step filling the panel as the window is resized.
				this.currentStep.Size = panel.Size;
			}
		}

		#endregion
	}
}
