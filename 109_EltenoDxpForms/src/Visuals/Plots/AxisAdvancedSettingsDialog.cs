using System;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A modal dialog with the advanced settings of an axis: which categories it shows
	/// (<see cref="Axis.CategoryMode"/>) and which data it is evaluated on
	/// (<see cref="Axis.EvaluationMode"/>). The settings are applied in one transaction on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AxisAdvancedSettingsDialog : Form
	{
		#region Fields

		private readonly Axis axis;
		private readonly RadioButton showAllRadioButton;
		private readonly RadioButton showFilteredRadioButton;
		private readonly RadioButton showFilteredRangeRadioButton;
		private readonly CheckBox filteredDataCheckBox;

		#endregion

		#region Construction

		/// <summary>
		/// Creates the dialog for the given axis, showing its current settings.
		/// </summary>
		/// <param name="axis">The axis to edit.</param>
		public AxisAdvancedSettingsDialog(Axis axis)
		{
			if (axis == null)
			{
				throw new ArgumentNullException("axis");
			}

			this.axis = axis;

			this.Text = "Advanced Settings";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(320, 190);

			var categoriesGroupBox = new GroupBox { Text = "Show categories", Location = new Point(10, 10), Size = new Size(300, 100) };
			this.showAllRadioButton = new RadioButton { Text = "All values", Location = new Point(10, 20), AutoSize = true };
			this.showFilteredRadioButton = new RadioButton { Text = "Filtered values", Location = new Point(10, 45), AutoSize = true };
			this.showFilteredRangeRadioButton = new RadioButton { Text = "Filtered values in the current range", Location = new Point(10, 70), AutoSize = true };
			categoriesGroupBox.Controls.AddRange(new Control[] { this.showAllRadioButton, this.showFilteredRadioButton, this.showFilteredRangeRadioButton });

			this.filteredDataCheckBox = new CheckBox { Text = "Evaluate on filtered data only", Location = new Point(20, 118), AutoSize = true };

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(154, 155), Size = new Size(75, 23) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 155), Size = new Size(75, 23) };
			okButton.Click += this.OkButtonClick;
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;

			this.Controls.AddRange(new Control[] { categoriesGroupBox, this.filteredDataCheckBox, okButton, cancelButton });

			this.showAllRadioButton.Enabled = axis.SupportsCategoryMode(CategoryMode.ShowAll);
			this.showFilteredRadioButton.Enabled = axis.SupportsCategoryMode(CategoryMode.ShowFiltered);
			this.showFilteredRangeRadioButton.Enabled = axis.SupportsCategoryMode(CategoryMode.ShowFilteredRange);
			this.showAllRadioButton.Checked = axis.CategoryMode == CategoryMode.ShowAll;
			this.showFilteredRadioButton.Checked = axis.CategoryMode == CategoryMode.ShowFiltered;
			this.showFilteredRangeRadioButton.Checked = axis.CategoryMode == CategoryMode.ShowFilteredRange;
			this.filteredDataCheckBox.Checked = axis.EvaluationMode == AxisEvaluationMode.FilteredData;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Tells whether the axis has advanced settings to edit: it must be set and support
		/// more than one category mode.
		/// </summary>
		/// <param name="axis">The axis, or null.</param>
		/// <returns>True when the dialog can edit the axis.</returns>
		public static bool CanEdit(Axis axis)
		{
			if (axis == null)
			{
				return false;
			}

			int supported = 0;
			foreach (CategoryMode mode in Enum.GetValues(typeof(CategoryMode)))
			{
				if (axis.SupportsCategoryMode(mode))
				{
					supported++;
				}
			}

			return supported > 1;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			CategoryMode categoryMode = this.showFilteredRangeRadioButton.Checked
				? CategoryMode.ShowFilteredRange
				: this.showFilteredRadioButton.Checked ? CategoryMode.ShowFiltered : CategoryMode.ShowAll;
			AxisEvaluationMode evaluationMode = this.filteredDataCheckBox.Checked
				? AxisEvaluationMode.FilteredData
				: AxisEvaluationMode.AllData;

			this.axis.Transactions.ExecuteTransaction(delegate
			{
				if (this.axis.SupportsCategoryMode(categoryMode))
				{
					this.axis.CategoryMode = categoryMode;
				}

				this.axis.EvaluationMode = evaluationMode;
			});
		}

		#endregion
	}
}
