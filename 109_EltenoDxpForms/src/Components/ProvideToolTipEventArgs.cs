using System;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Event arguments for the ProvideToolTip event.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ProvideToolTipEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction. The tooltip starts as null, which disables it unless a handler
        /// sets a value.
        /// </summary>
        private readonly Point mousePosition;
        private string tooltip;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvideToolTipEventArgs"/> class.
        /// </summary>
        public ProvideToolTipEventArgs(Point mousePosition)
        {
            this.mousePosition = mousePosition;
        }

        /// <summary>
        /// Gets the position of the mouse in control coordinates.
        /// </summary>
        public Point MousePosition
        {
            get { return mousePosition; }
        }

        /// <summary>
        /// Gets or sets the tooltip to use. Set to <c>null</c> or the empty string to disable the tooltip.
        /// </summary>
        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }
    }
}
