using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Event data of the pop-up, drag-over and drag-drop events of a <see cref="DropTargetPopupItem"/>.
    /// The item itself is the sender.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class DropTargetPopupEventArgs : EventArgs
    {
    }
}
