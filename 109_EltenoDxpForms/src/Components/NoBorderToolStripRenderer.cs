/*
 * Renders tool strips in the system style but with no border, because the border-drawing override
 * does nothing.
 */
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Components
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class NoBorderToolStripRenderer : ToolStripSystemRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Empty by design
        }
    }
}
