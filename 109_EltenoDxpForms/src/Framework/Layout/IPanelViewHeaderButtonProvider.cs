using System.Drawing;

using System.Windows.Forms;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.Layout
{
	/// <summary>
	/// A menu provider for a <see cref="PanelViewHeaderButton"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPanelViewHeaderButtonProvider
	{
		/// <summary>
		/// Shows a context menu
		/// </summary>
		/// <param name="screenPoint">Screen location</param>
		void ShowContextMenu(Point screenPoint);
	}
}
