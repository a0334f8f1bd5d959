using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.ApplicationProfiler
{
	/// <summary>
	/// Edit limit dialog for the application profiler.
	/// </summary>
	internal partial class ApplicationProfilerEditLimitDialog : Form
	{
		/// <summary>
		/// Set while UpdateControls changes the radio buttons, which raises CheckedChanged; the
		/// handlers skip those events so they don't overwrite Limit or re-enter UpdateControls.
		/// </summary>
		private bool isUpdating;


		/// <summary>
		/// Creates a new edit limit dialog.
		/// </summary>
		/// <param name="startLimit">Initial value, 1-9999 or 0 for no limit.</param>
		/// <param name="limitDescription">Text describing the meaning of the limit.</param>
		public ApplicationProfilerEditLimitDialog(int startLimit, string limitDescription)
		{
			Robustness.ValidateArgumentRange("currentLimit", 0, 9999, startLimit);

			Limit = startLimit;
			InitializeComponent();

			limitButton.Text = limitDescription;
			UpdateControls();
		}


		/// <summary>
		/// Gets the current limit. 1-9999 or 0 for no limit.
		/// </summary>
		public int Limit { get; private set; }
		

		private void UpdateControls()
		{
			this.isUpdating = true;

			// 0 means no limit. The spinner's Value is left untouched here because its Minimum is
			// 1 and assigning 0 would throw.
			if (Limit == 0)
			{
				limitButton.Checked = false;
				limitNumericUpDown.Enabled = false;
				allButton.Checked = true;
			}
			else
			{
				limitButton.Checked = true;
				limitNumericUpDown.Enabled = true;
				allButton.Checked = false;
				limitNumericUpDown.Value = Limit;
			}

			this.isUpdating = false;
		}


		private void AllButton_CheckedChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			this.Limit = 0;
			UpdateControls();
		}


		private void LimitButton_CheckedChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// Switching to a numeric limit takes whatever the spinner holds, for example the
			// designer default of 1 or the last value shown.
			this.Limit = (int)this.limitNumericUpDown.Value;
			UpdateControls();
		}


		private void LimitNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			this.Limit = (int)this.limitNumericUpDown.Value;
		}


		private void OkButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}
	}
}
