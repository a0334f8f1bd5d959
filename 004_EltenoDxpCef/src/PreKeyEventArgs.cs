using System.Windows.Forms;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef;

/// <summary>
/// Provides data for the <see cref="CefBrowserControl.PreKeyDown"/> and <see cref="CefBrowserControl.PreKeyUp"/> events.
/// </summary>
internal sealed class PreKeyEventArgs : KeyEventArgs, IKeyEventArgs
{
    /// <summary>
    /// Modifier keys come from the CEF flags, not from the keyboard state, so the data matches the
    /// moment the event was generated.
    /// </summary>
    internal PreKeyEventArgs(CefKeyEvent keyEvent) : base(GetKeys(keyEvent))
    {
        FocusOnEditableField = keyEvent.FocusOnEditableField;
        // Only one of the three type flags can be true; other event types, such as a plain
        // KeyDown, leave all three false.
        IsKeyPress = keyEvent.EventType == CefKeyEventType.Char;
        IsKeyDown = keyEvent.EventType == CefKeyEventType.RawKeyDown;
        IsKeyUp = keyEvent.EventType == CefKeyEventType.KeyUp;
    }

    /// <summary>
    /// Gets a value indicating whether an editable field would have focus if the key event was not consumed by the browser.
    /// </summary>
    public bool FocusOnEditableField { get; }

    /// <summary>
    /// Gets a value indicating whether the key event is of the <see cref="CefKeyEventType.RawKeyDown"/> type.
    /// </summary>
    public bool IsKeyDown { get; }

    /// <summary>
    /// Gets a value indicating whether the key event is of the <see cref="CefKeyEventType.Char"/> type.
    /// </summary>
    public bool IsKeyPress { get; }

    /// <summary>
    /// Gets a value indicating whether the key event is of the <see cref="CefKeyEventType.KeyUp"/> type.
    /// </summary>
    public bool IsKeyUp { get; }

    private static System.Windows.Forms.Keys GetKeys(CefKeyEvent keyEvent)
    {
        // The Windows virtual key code is cast straight to Keys, whose low bits use the same
        // values; the modifiers go in the high bits.
        System.Windows.Forms.Keys keyData = (System.Windows.Forms.Keys)keyEvent.WindowsKeyCode;

        if ((keyEvent.Modifiers & CefEventFlags.ControlDown) != 0)
        {
            // For example Ctrl+Shift+A gives Keys.A | Keys.Control | Keys.Shift.
            keyData |= System.Windows.Forms.Keys.Control;
        }

        if ((keyEvent.Modifiers & CefEventFlags.ShiftDown) != 0)
        {
            keyData |= System.Windows.Forms.Keys.Shift;
        }

        if ((keyEvent.Modifiers & CefEventFlags.AltDown) != 0)
        {
            keyData |= System.Windows.Forms.Keys.Alt;
        }

        return keyData;
    }
}
