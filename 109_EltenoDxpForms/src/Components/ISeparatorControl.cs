using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms;


namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// A control that can show or hide its separator on the option panel.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ISeparatorControl
	{
		///<summary>
		///Sets whether or not the separator should be shown on the option panel.
		///</summary>
		void SetShowSeparatorOnOptionPanel(bool showSeparator);
	}
}
