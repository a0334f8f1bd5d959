namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System.Windows.Forms;

	using Elteno.Dxp.Data.Adapters.SapBw;

	/// <summary>
	/// The dialogs that ask for the value of one SAP BW variable (a number, one member, several
	/// members, a member range): each gives the value entered when it closes.
	/// </summary>
	internal abstract class VariableDialog : Form
	{
		/// <summary>
		/// Gets the value entered in the dialog, or null when none is.
		/// </summary>
		public abstract VariableValueInput SelectedValue { get; }
	}
}
