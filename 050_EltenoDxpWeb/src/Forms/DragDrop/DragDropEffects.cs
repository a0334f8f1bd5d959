using System;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
    /// <summary>
	/// Specifies the effects of a drag-and-drop operation.
	/// </summary>
	[Flags]
    [Internal.DoNotUseOutsideAssembly]
    internal enum DragDropEffects
    {
    // Summary:
    //     The drop target does not accept the data.

    None = 0,
    //
    // Summary:
    //     The data is copied to the drop target.
    Copy = 1,
    //
    // Summary:
    //     The data from the drag source is moved to the drop target.
    Move = 2,
    //
    // Summary:
    //     The data from the drag source is linked to the drop target.
    Link = 4,
    //
    // Summary:
    //     The union of the Copy, Move, and Link flags.
    All = Copy | Move | Link
    }
}
