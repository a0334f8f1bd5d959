/*
 * A modal dialog for editing an optional minimum and maximum selection count, where each bound
 * counts only while its check box is checked and otherwise reads as null. Callers set both
 * properties before showing the dialog and read them back after OK. On load it attaches change
 * handlers and validates once, then revalidates on every check or value change, disabling OK while
 * the range is inverted.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport {

	/// <summary>
	/// Represents the constraints dialog for the html text area
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class SelectionConstraintsDialog : Form {

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionConstraintsDialog"/> class.
		/// </summary>
		public SelectionConstraintsDialog() {
			InitializeComponent();
			Load += SelectionConstraintsDialog_Load;
		}

		/// <summary>
		/// Gets and sets the current minimum selection constraint
		/// </summary>
		public int? MinimumSelections {
			get {
				if (minCheckBox.Checked) {
					return (int)minimumSelections.Value;
				}
				return null;
			}
			set {
				// Null unchecks the bound and resets the spinner to 0; a value outside the
				// spinner's 0 to 1000 range makes NumericUpDown throw.
				minCheckBox.Checked = value.HasValue; 
				minimumSelections.Value = value.HasValue ? value.Value : 0;
			}
		}

		/// <summary>
		/// Gets and sets the current maximum selection constraint
		/// </summary>
		public int? MaximumSelections {
			get {
				if (maxCheckBox.Checked) {
					return (int)maximumSelections.Value;
				}
				return null;
			}
			set {
				maxCheckBox.Checked = value.HasValue; ; 
				maximumSelections.Value = value.HasValue ? value.Value : 1;
			}
		}

		private void SelectionConstraintsDialog_Load(object sender, EventArgs e) {
			// Handlers are attached only at Load, so values set through the properties beforehand
			// are checked by the explicit call below.
			minCheckBox.CheckedChanged += MinCheckBox_CheckedChanged;
			maxCheckBox.CheckedChanged += MaxCheckBox_CheckedChanged;
			minimumSelections.ValueChanged += MinimumSelections_ValueChanged;
			maximumSelections.ValueChanged += MaximumSelections_ValueChanged;
			ValidateInput();
		}

		private void MaximumSelections_ValueChanged(object sender, EventArgs e) {
			ValidateInput();
		}

		private void MinimumSelections_ValueChanged(object sender, EventArgs e) {
			ValidateInput();
		}

		private void MaxCheckBox_CheckedChanged(object sender, EventArgs e) {
			ValidateInput();
		}
		private void MinCheckBox_CheckedChanged(object sender, EventArgs e) {
			ValidateInput();
		}

		private void ValidateInput() {
			// Clearing first removes a stale message once the range becomes valid again.
			errorProvider.SetError(maximumSelections, string.Empty);
			bool ok = true;
			if (minCheckBox.Checked && maxCheckBox.Checked) {
				// Equal bounds pass: min 3, max 3 is accepted, while min 5, max 3 shows the error
				// and disables OK.
				if (minimumSelections.Value > maximumSelections.Value) {
					errorProvider.SetError(maximumSelections, Resources.SelectionConstraintRangeNegative);
					ok = false;
				}
			}
			minimumSelections.Enabled = minCheckBox.Checked;
			maximumSelections.Enabled = maxCheckBox.Checked;
			okButton.Enabled = ok;
		}

		private void HelpButton_Click(object sender, EventArgs e) {
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}
	}
}
