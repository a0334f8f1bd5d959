using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Data used when creating targets presented by <see cref="DropTargetsPopup"/> class.
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    [DoNotUseOutsideAssembly]
    internal class TargetData
    {
        /// <summary>Target bounds</summary>
        public Rectangle Bounds;
        /// <summary>True when enabled</summary>
        public bool Enabled;
        /// <summary>Highlight status</summary>
        public bool Highlighted;
        /// <summary>Target image</summary>
        public Image Image;
        /// <summary>User data for internal usage</summary>
        public object Tag;
        /// <summary>True when visible</summary>
        public bool Visible;

        /// <summary>
        /// (Default value -1).
        /// </summary>
        public int VerticalPosition = -1;
    }

    /// <summary>
    /// Data used when creating a "empty" target<br/>
    /// A target created from this data is placed last in the list and using the same image as <see cref="EmptyTarget"/>
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    [DoNotUseOutsideAssembly]
    internal class EmptyTargetData : TargetData
    {
    }
}
