using System;
using System.Drawing;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// A control that forwards its focus, mouse and keyboard input to a CEF browser host.
    /// </summary>
    internal abstract class CefForwardingControl : Control
    {
        /// <summary>
        /// The browser host that gets the input; null while there is no browser.
        /// </summary>
        protected abstract CefBrowserHost BrowserHost { get; }

        /// <summary>
        /// Converts a point of this control into the browser's view coordinates.
        /// </summary>
        protected virtual Point PointToBrowser(Point point)
        {
            return point;
        }

        /// <summary>
        /// Tells the browser that it got or lost the focus.
        /// </summary>
        protected void OnFocus(bool focused)
        {
            BrowserHost?.SetFocus(focused);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            OnFocus(true);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            OnFocus(false);
        }

        /// <summary>
        /// Every key goes to the page, including arrows and tab.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            SendKey(CefKeyEventType.RawKeyDown, (int)e.KeyCode, '\0');
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            SendKey(CefKeyEventType.KeyUp, (int)e.KeyCode, '\0');
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            SendKey(CefKeyEventType.Char, e.KeyChar, e.KeyChar);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            BrowserHost?.SendMouseMoveEvent(GetMouseEvent(e.Location), false);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            BrowserHost?.SendMouseMoveEvent(GetMouseEvent(PointToClient(MousePosition)), true);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click into the page focuses the control, as it would focus a native browser.
            Focus();
            base.OnMouseDown(e);
            BrowserHost?.SendMouseClickEvent(GetMouseEvent(e.Location), GetButton(e.Button), false, e.Clicks);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            BrowserHost?.SendMouseClickEvent(GetMouseEvent(e.Location), GetButton(e.Button), true, e.Clicks);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            BrowserHost?.SendMouseWheelEvent(GetMouseEvent(e.Location), 0, e.Delta);
        }

        private static CefMouseButtonType GetButton(MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.Right:
                    return CefMouseButtonType.Right;
                case MouseButtons.Middle:
                    return CefMouseButtonType.Middle;
                default:
                    return CefMouseButtonType.Left;
            }
        }

        private static CefEventFlags GetModifiers()
        {
            Keys keys = ModifierKeys;
            MouseButtons buttons = MouseButtons;
            return ((keys & Keys.Shift) != 0 ? CefEventFlags.ShiftDown : CefEventFlags.None)
                | ((keys & Keys.Control) != 0 ? CefEventFlags.ControlDown : CefEventFlags.None)
                | ((keys & Keys.Alt) != 0 ? CefEventFlags.AltDown : CefEventFlags.None)
                | ((buttons & MouseButtons.Left) != 0 ? CefEventFlags.LeftMouseButton : CefEventFlags.None)
                | ((buttons & MouseButtons.Middle) != 0 ? CefEventFlags.MiddleMouseButton : CefEventFlags.None)
                | ((buttons & MouseButtons.Right) != 0 ? CefEventFlags.RightMouseButton : CefEventFlags.None);
        }

        private CefMouseEvent GetMouseEvent(Point location)
        {
            Point point = PointToBrowser(location);
            return new CefMouseEvent(point.X, point.Y, GetModifiers());
        }

        private void SendKey(CefKeyEventType type, int keyCode, char character)
        {
            BrowserHost?.SendKeyEvent(new CefKeyEvent
            {
                EventType = type,
                WindowsKeyCode = keyCode,
                Character = character,
                UnmodifiedCharacter = character,
                Modifiers = GetModifiers()
            });
        }
    }
}
