using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// Inheriting DataGridView in order to enable double buffering and expose the ShowFocusCues property.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DoubleBufferedDataGridView : DataGridView
    {
        /// <summary>
        /// Creates a new DoubleBufferedDataGridView.
        /// </summary>
        public DoubleBufferedDataGridView()
        {
            // DoubleBuffered is protected on Control, so only a subclass can set it; painting goes
            // through an off-screen buffer to reduce flicker.
            DoubleBuffered = true;
        }

        /// <summary>
        /// Get whether the DataGridView shows focus cues.
        /// </summary>
        public bool InternalShowFocusCues
        {
            // ShowFocusCues is protected, so this read-only wrapper lets code in the assembly
            // query it.
            get { return ShowFocusCues; }
        }
    }
}
