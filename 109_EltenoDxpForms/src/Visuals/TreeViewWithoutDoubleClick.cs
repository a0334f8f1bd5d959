using System.Security;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A TreeView that does not handle WM_LBUTTONDBLCLK windows messages.
	/// </summary>
	[SecurityCritical]
	[DoNotUseOutsideAssembly]
	class TreeViewWithoutDoubleClick : TreeView
	{
	    protected override void WndProc(ref Message m)
	    {
		    // 515 is WM_LBUTTONDBLCLK; not passing it to the base tree view means the native
		    // double-click handling never runs.
		    if (m.Msg != 515)
		    {
			    base.WndProc(ref m);
		    }
	    }        
	}
}
