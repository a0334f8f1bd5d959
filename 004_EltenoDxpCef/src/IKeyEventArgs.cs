namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// A key event seen by the browser before the page gets it.
    /// </summary>
    internal interface IKeyEventArgs
    {
        /// <summary>
        /// Gets a value indicating whether an editable field would have focus if the key event was not consumed by the browser.
        /// </summary>
        bool FocusOnEditableField { get; }

        bool IsKeyDown { get; }

        bool IsKeyPress { get; }

        bool IsKeyUp { get; }
    }
}
