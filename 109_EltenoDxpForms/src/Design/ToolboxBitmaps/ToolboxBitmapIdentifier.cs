using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Design.ToolboxBitmaps
{
    /// <summary>
    /// A helper class to ensure only user controls in this assembly may have compound toolbox icons.
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal class ToolboxBitmapIdentifier
	{
        /// <summary>
        /// The type only serves as an anchor for locating toolbox images by name.
        /// </summary>
        public ToolboxBitmapIdentifier()
		{
		}
    }
}
