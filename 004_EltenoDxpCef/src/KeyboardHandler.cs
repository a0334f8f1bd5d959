using System;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Hands every key event to the browser control before the page gets it.
    /// </summary>
    internal sealed class KeyboardHandler : CefKeyboardHandler
    {
        private readonly CefBrowserControl owner;

        public KeyboardHandler(CefBrowserControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A listener that sets Handled keeps the key from the page.
        /// </summary>
        protected override bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent, out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            var args = new PreKeyEventArgs(keyEvent);
            owner.OnPreKeyEvent(args);
            return args.Handled;
        }
    }
}
