using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Layout;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Components;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// The answer given to a confirmation; None stands for a closed dialog or Cancel, and the "to
	/// all" values apply to every later item.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum ConfirmationResult
	{
		/// <summary>
		/// None (Dialog closed or Cancel button clicked.)
		/// </summary>
		None,
		/// <summary>
		/// Yes was clicked.
		/// </summary>
		Yes,
		/// <summary>
		/// Yes to all was clicked.
		/// </summary>
		YesToAll,
		/// <summary>
		/// No was clicked.
		/// </summary>
		No,
		/// <summary>
		/// No to all was clicked.
		/// </summary>
		NoToAll
	}
}
