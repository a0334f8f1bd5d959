using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// ListView subclass that can override the default behavior when Checkboxes are used and DoubleClickActivation
	/// is on, such that the checkbox is never toggled when you double click.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification="Class does need to suppress unmanaged code security.")]
	internal class NoCheckOnDoubleClickListView : ListView
	{
		/// <summary>
		/// WinForms reflects a child control's notifications back to the control by adding
		/// WM_REFLECT to the message code, so the list view's own NM_DBLCLK arrives as WM_REFLECT |
		/// WM_NOTIFY.
		/// </summary>
		public const int WM_REFLECT = 0x2000;
		public const int WM_NOTIFY  = 0x004E;
		public const int LVM_HITTEST = 0x1012;
		public const int NM_DBLCLK = -3;
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct NMHDR
		{
			public IntPtr HwndFrom;
			public IntPtr IdFrom;
			public int Code;
		}
		bool inhibitCheck;
		/// <summary>
		/// Gets or sets whether the checkbox should be checked when you double click on an item.
		/// </summary>
		public bool CheckOnDoubleClick { get; set; }
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			// When CheckOnDoubleClick is true or there are no checkboxes, every message goes to
			// the base handler unchanged.
			if(!CheckOnDoubleClick && CheckBoxes) {
				if(m.Msg == (WM_REFLECT | WM_NOTIFY)) {
				    var nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
				    if(nmhdr.Code == NM_DBLCLK) {
				       inhibitCheck = true;
				    }
				} else if(m.Msg == LVM_HITTEST) {
					// Only the first hit test after a double-click returns -1 (no item), so it
					// cannot toggle a checkbox. The flag is cleared so later hit tests run
					// normally.
					if(inhibitCheck) {
						inhibitCheck = false;
						m.Result = new IntPtr(-1); // That's what List view does, so lets do the same.
						return;
					}
				}
			}
			base.WndProc(ref m);
		}
	}
}
