using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Shows the compatibility settings of a document (the legacy behaviors it keeps) as check
	/// boxes, and hands back what the user chose.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DocumentCompatibilityDialog : Form
	{
		private readonly CheckBox drillDownCheckBox;
		private readonly CheckBox serialDataLoadingCheckBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentCompatibilityDialog"/> class with
		/// the current settings of <paramref name="compatibility"/>.
		/// </summary>
		public DocumentCompatibilityDialog(DocumentCompatibility compatibility)
		{
			this.Text = "Compatibility";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(360, 110);

			this.drillDownCheckBox = new CheckBox { Text = "Use legacy limit by marking (drill-down) behavior", Left = 12, Top = 12, Width = 336, Checked = compatibility.UseLegacyLimitByMarkingBehavior };
			this.serialDataLoadingCheckBox = new CheckBox { Text = "Load data tables one at a time (legacy)", Left = 12, Top = 40, Width = 336, Checked = compatibility.UseLegacySerialDataLoading };
			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 192, Top = 76, Width = 75 };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 273, Top = 76, Width = 75 };
			this.Controls.AddRange(new Control[] { this.drillDownCheckBox, this.serialDataLoadingCheckBox, okButton, cancelButton });
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets a value indicating whether the legacy drill-down (limit by marking) behavior is chosen.
		/// </summary>
		public bool UseLegacyDrillDownBehavior
		{
			get { return this.drillDownCheckBox.Checked; }
		}

		/// <summary>
		/// Gets a value indicating whether legacy serial data loading is chosen.
		/// </summary>
		public bool UseLegacySerialDataLoading
		{
			get { return this.serialDataLoadingCheckBox.Checked; }
		}
	}
}
