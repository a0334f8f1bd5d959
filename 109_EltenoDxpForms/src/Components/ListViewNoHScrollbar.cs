using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// A ListView that never shows a horizontal scrollbar and adds single-selection helpers.
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal sealed class ListViewNoHScrollbar : ListView
	{
        public ListViewNoHScrollbar()
		{
			// Double buffering reduces flicker when the list repaints.
			DoubleBuffered = true;
		}

		/// <summary>
		/// Because this shadows the base property with new, only assignments made through a
		/// ListViewNoHScrollbar reference run this setter. Assignments through a ListView reference
		/// go straight to the base.
		/// </summary>
		public new ImageList SmallImageList
        {
            get { return base.SmallImageList; }
            set
            {
                // WORKAROUND FOR EXCEPTION ON REMOVING SMALLIMAGELIST
                // ---------------------------------------------------
                // When trying to REMOVE the SmallIconList via designer
                // having a SmallIconList previously set, an exception
                // occurs (ArgumentOutOfRangeException without message).
                //
                // Some forum posts refer this behavior to a bug in 
                // a combination of .Net and Windows Forms, but doesn't
                // mention a workaround; we have found a combination
                // of observations that works around the issue.
                // (Note that assigning to base.SmallImageList instead
                // of the newly defined shadowing property does not
                // result in an exception; however, this bypasses our
                // ability to process and react to the assignment.)
                //
                // Since an exception was thrown, setting the SmallIconList
                // (in the designer) to null had not actually happened.
                // Thus, when calling the base implementation with null, the
                // old image list is unreferenced and the correct Handle
                // is returned to the handle pool.
                //
                // If the SmallImageList has been replaced, the handle is
                // still associated with the List View. Our fix is to
                // recreate the handle in this situation.
                //
                // A stack trace is below for completeness' sake:
                //
                // System.ArgumentOutOfRangeException occurred
                //  ErrorCode=-2147024362
                //  HelpLink=null
                //  InnerException=null
                //  Message=-1
                //  ParamName=value
                //  Source="System.Windows.Forms"
                //  StackTrace:
                //       at System.Windows.Forms.SafeNativeMethods.Shell_GetCachedImageIndex(String iconPath, Int32 index, Int32 flags)
                //       at System.Windows.Forms.Control.SetState2(State2 bit, Boolean value)
                //       at System.Windows.Forms.Control.get_ShowKeyboardCues()
                //       at System.Windows.Forms.Control.UpdateStylesCore()
                //       at System.Windows.Forms.Control.UpdateStyles()
                //       at System.Windows.Forms.ListView.UpdateExtendedStyles()
                //       at System.Windows.Forms.ListViewGroup.UpdateGroupUIOld()
                //       at System.Windows.Forms.ListViewGroup.UpdateGroupUI()
                //       at System.Windows.Forms.ListViewGroup.ShouldSerializeItems()
                //       at System.Reflection.RuntimeMethodInfo.InternalInvoke(Object obj, BindingFlags invokeAttr, Binder binder, Void** args, Boolean isBinderDefault, Assembly caller, Boolean verifyAccess)
                //       at System.Reflection.RuntimeMethodInfo.UnsafeInvoke(Object obj, BindingFlags invokeAttr, Binder binder, Object[] parameters, CultureInfo culture)
                //       at System.ComponentModel.ReflectPropertyDescriptor.ShouldSerializeValue(Object component)
                //       at System.Windows.Forms.Design.Behavior.SelectionBehavior.ShouldSerialize(Object obj)
                //       at Microsoft.VisualStudio.Platform.WindowManagement.DocumentFrame.Control_LocationChanged(Object sender, EventArgs e)
                //       at System.Windows.Forms.Control.OnLocationChanged(EventArgs e)
                //       at System.Windows.Forms.Control.UpdateBounds(Int32 x, Int32 y, Int32 width, Int32 height, Int32 clientWidth, Int32 clientHeight)
                //       at System.Windows.Forms.Control.UpdateBounds()
                //       at System.Windows.Forms.Control.WmWindowPosChanged(Message& m)
                //       at System.Windows.Forms.Control.WndProc(Message& m)
                //       at System.Windows.Forms.NativeWindow.Callback(IntPtr hWnd, Int32 msg, IntPtr wparam, IntPtr lparam)
                //  Source
                //    Project=System.Windows.Forms
                //    Class Name=Microsoft.VisualStudio.Designer.VersionNullStruct
                //    Method Name=SafeNativeMethods.Shell_GetCachedImageIndex
                //    File Path=... (intentionally left empty by the reporting tool)
                //    Line=...      (intentionally left empty by the reporting tool)
                //    Column=...    (intentionally left empty by the reporting tool)
                //
                ImageList oldImageList = base.SmallImageList;
                
                // Intentionally assign to desired value, regardless of our workaround additions
                base.SmallImageList = value;

                // The handle is recreated only when an existing list is removed from a control
                // whose handle exists. Replacing one list with another, or setting null when none
                // was set, does nothing extra.
                if (value == null && oldImageList != null && IsHandleCreated)
                {
                    // Workaround desribed above
                    RecreateHandle();
                }
            }
        }

        internal int SelectedIndex
        {
            get
            {
                // Valid only with MultiSelect off. Returns -1 when nothing is selected.
                Robustness.Validate(!MultiSelect, "SelectedIndex may only be used when MultiSelect is false");
                return SelectedIndices.Count == 0 ? -1 : SelectedIndices[0];
            }

            set
            {
                Robustness.Validate(!MultiSelect, "SelectedIndex may only be used when MultiSelect is false");
                // Clearing first makes value the only selection, replacing any previous one.
                SelectedIndices.Clear();
                if (value != -1)
                {
                    SelectedIndices.Add(value);
                }
            }
        }

        internal object SelectedItem
        {
            get
            {
                // Returns null when nothing is selected, otherwise the first selected
                // ListViewItem.
                Robustness.Validate(!MultiSelect, "SelectedItem may only be used when MultiSelect is false");
                return SelectedItems.Count == 0 ? null : SelectedItems[0];
            }
        }

        protected override void WndProc(ref Message m)
		{
			// The horizontal-scroll style is removed before the base handles the non-client size
			// calculation, so no room is reserved for the bar.
			if (m.Msg == NativeMethods.WM_NCCALCSIZE)
			{
				int style = NativeMethods.GetWindowLong(Handle, NativeMethods.GWL_STYLE);
				if ((style & NativeMethods.WS_HSCROLL) != 0)
				{
					NativeMethods.SetWindowLong(Handle, NativeMethods.GWL_STYLE, style & ~NativeMethods.WS_HSCROLL);
				}
			}

			base.WndProc(ref m);
		}

        private static class NativeMethods
        {
            public const int WM_NCCALCSIZE = 0x0083;
            public const int GWL_STYLE = -16;
            public const int WS_HSCROLL = 0x00100000;

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        }
    }
}
