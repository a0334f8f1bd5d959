/*
 * A TreeView subclass that adjusts native painting so that node colours render consistently across
 * Windows versions. The constructor turns on double buffering and, before Vista, user painting;
 * OnPaint then has the native control print its client area into the supplied Graphics before base
 * painting runs. Once the handle exists, the native double-buffer extended style is applied and,
 * before XP, the background colour is pushed to the control. In OwnerDrawText mode, WndProc passes
 * reflected notifications to PostHandleNotify, which rewrites item colours in the custom-draw
 * structure before the native control draws the item.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
    [DoNotUseOutsideAssembly]
    internal class CorrectlyColoredTreeView : TreeView
    {
        public CorrectlyColoredTreeView()
            : base()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            if (!SystemEnvironment.IsAtLeastWindowsVista)
            {
                // Before Vista the control paints itself through OnPaint, which relies on
                // WM_PRINTCLIENT to get the native content.
                SetStyle(ControlStyles.UserPaint, true);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateExtendedStyles();

            if (!SystemEnvironment.IsAtLeastWindowsXP)
            {
                // Before XP the background colour is set explicitly with TVM_SETBKCOLOR;
                // ColorTranslator.ToWin32 gives the COLORREF form the message expects.
                NativeMethods.SendMessage(Handle, NativeMethods.TVM_SETBKCOLOR, IntPtr.Zero, (IntPtr)ColorTranslator.ToWin32(this.BackColor));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // While NoWMPaintSynchronizationContext reports waiting, painting is skipped entirely,
            // base.OnPaint included.
            if (NoWMPaintSynchronizationContext.IsWaiting)
            {
                return;
            }
            // Print the client onto the graphics object from e
            // We have to do this to capture the items in a TreeView drawn with FullRowSelect
            if (GetStyle(ControlStyles.UserPaint))
            {
                Message m = new Message();
                m.HWnd = this.Handle;
                m.Msg = NativeMethods.WM_PRINTCLIENT;
                // The HDC taken here must be released before base.OnPaint uses e.Graphics, since a
                // Graphics cannot draw while its HDC is held.
                m.WParam = e.Graphics.GetHdc();
                m.LParam = (IntPtr)NativeMethods.PRF_CLIENT;
                // DefWndProc hands the message straight to the native window procedure, so the
                // native tree draws its nodes into the borrowed device context.
                DefWndProc(ref m);
                e.Graphics.ReleaseHdc(m.WParam);
            }

            // Call the parent.
            base.OnPaint(e);
        }

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first, so the colours written in PostHandleNotify override what
            // the base class put into the notification structure.
            base.WndProc(ref m);

            if (DrawMode == TreeViewDrawMode.OwnerDrawText && m.Msg == NativeMethods.WM_REFLECT + NativeMethods.WM_NOTIFY)
            {
                PostHandleNotify(ref m);
            }
        }

        /// <summary>
        /// Widens the node's bounds to the full client width when FullRowSelect is on; for example,
        /// bounds (40, 20, 60, 18) in a 200-pixel-wide client become (0, 20, 200, 18).
        /// </summary>
        protected Rectangle GetNodeBounds(TreeNode node)
        {
            Robustness.ValidateArgumentNotNull("node", node);

            Rectangle r = node.Bounds;
            if (this.FullRowSelect)
            {
                r.X = 0;
                r.Width = this.ClientSize.Width;
            }

            return r;
        }

        protected void SetNodeColors(TreeNode node, Color backColor, Color foreColor)
        {
            Robustness.ValidateArgumentNotNull("node", node);

            node.BackColor = backColor;
            node.ForeColor = foreColor;
        }

        /// Process the reflected notify message, flip the background colors and front colors 
        /// if the item is selected or hot
        private void PostHandleNotify(ref Message m)
        {
            NativeMethods.NMHDR header = (NativeMethods.NMHDR)m.GetLParam(typeof(NativeMethods.NMHDR));
            if (header.code == NativeMethods.NM_CUSTOMDRAW)
            {
                NativeMethods.NMTVCUSTOMDRAW msgCustomDraw = (NativeMethods.NMTVCUSTOMDRAW)m.GetLParam(typeof(NativeMethods.NMTVCUSTOMDRAW));
                // Only the per-item prepaint stage is handled; other stages pass through
                // unchanged.
                if (msgCustomDraw.nmcd.dwDrawStage == (NativeMethods.CDDS_ITEM | NativeMethods.CDDS_PREPAINT))
                {
                    // dwItemSpec holds the native item handle, which is mapped back to its
                    // TreeNode; items without a managed node are skipped.
                    TreeNode node = TreeNode.FromHandle(this, msgCustomDraw.nmcd.dwItemSpec);
                    if (node != null)
                    {
                        OwnerDrawPropertyBag styles = GetItemRenderStyles(node, msgCustomDraw.nmcd.uItemState);
                        if (!styles.BackColor.IsEmpty)
                        {
                            int clr = ColorTranslator.ToWin32(styles.BackColor);
                            // Text and text background are both set to the render background
                            // colour, and the structure is written back only when either one
                            // differs.
                            if (msgCustomDraw.clrTextBk != clr || msgCustomDraw.clrText != clr)
                            {
                                msgCustomDraw.clrTextBk = msgCustomDraw.clrText = clr;
                                // Copies the changed structure back into the notification memory
                                // so the native control reads the new colours; false means the
                                // existing block is not freed first.
                                Marshal.StructureToPtr(msgCustomDraw, m.LParam, false);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateExtendedStyles()
        {
            int exStyle = 0;
            if (this.DoubleBuffered)
                exStyle |= NativeMethods.TVS_EX_DOUBLEBUFFER;

            // TVS_EX_DOUBLEBUFFER serves as the mask, so only that extended-style bit changes;
            // nothing is sent when DoubleBuffered is off.
            if (exStyle != 0)
                NativeMethods.SendMessage(this.Handle, NativeMethods.TVM_SETEXTENDEDSTYLE, (IntPtr)NativeMethods.TVS_EX_DOUBLEBUFFER, (IntPtr)exStyle);
        }

        private static class NativeMethods
        {
            public const int CDDS_PREPAINT = 0x1;
            public const int CDDS_ITEM = 0x00010000;
            public const int CDDS_ITEMPREPAINT = (CDDS_ITEM | CDDS_PREPAINT);
            public const int NM_CUSTOMDRAW = -12;
            public const int WM_USER = 0x400;
            /// <summary>
            /// Reflected notifications are offset by WM_REFLECT, so a reflected WM_NOTIFY arrives
            /// as 0x204E.
            /// </summary>
            public const int WM_REFLECT = WM_USER + 0x1C00;
            public const int WM_NOTIFY = 0x4E;
            public const int WM_PRINTCLIENT = 0x0318;
            public const int PRF_CLIENT = 0x00000004;
            public const int TV_FIRST = 0x1100;
            public const int TVM_SETBKCOLOR = (TV_FIRST + 29);
            public const int TVM_SETEXTENDEDSTYLE = (TV_FIRST + 44);
            public const int TVS_EX_DOUBLEBUFFER = 0x0004;

            /// <summary>
            /// These structures mirror the native layouts field for field; the order of fields must
            /// match, or reading LParam yields wrong offsets.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct NMHDR
            {
                internal IntPtr hwndFrom;
                internal IntPtr idFrom;
                internal int code;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                internal int left;
                internal int top;
                internal int right;
                internal int bottom;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct NMCUSTOMDRAW
            {
                internal NativeMethods.NMHDR hdr;
                internal int dwDrawStage;
                internal IntPtr hdc;
                internal NativeMethods.RECT rc;
                internal IntPtr dwItemSpec;
                internal int uItemState;
                internal IntPtr lItemlParam;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct NMTVCUSTOMDRAW
            {
                internal NMCUSTOMDRAW nmcd;
                internal int clrText;
                internal int clrTextBk;
                internal int iLevel;
            }

            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            public static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);

        }
    }
}
