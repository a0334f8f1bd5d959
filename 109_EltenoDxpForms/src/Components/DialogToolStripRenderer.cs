using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Renderer for the custom toolstrips in dialogs.
    /// </summary>
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal class DialogToolStripRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Renders the toolbar border.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Do not render border for the toolstrips in dialogs as it looks kind of ugly.
            if (e.ToolStrip.GetType() != typeof(ToolStrip))
            {
                base.OnRenderToolStripBorder(e);
            }
        }
    }
}
