using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Event arguments for <see cref="DropTargetsPopup"/>
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    [DoNotUseOutsideAssembly]
    internal class DropTargetEventArgs : EventArgs
    {
        private TargetData target;
        private object tag;
        private DragEventArgs dragEventArgs;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="target">target that triggered this event</param>
        /// <param name="dragEventArgs">original data from the drag system</param>
        public DropTargetEventArgs(TargetData target, DragEventArgs dragEventArgs)
            : base()
        {
            this.target = target;
            // The tag is captured when the event is created, so later changes to target.Tag are
            // not reflected in Tag.
            this.tag = target.Tag;
            this.dragEventArgs = dragEventArgs;
        }

        /// <summary>
        /// Target that generated this event
        /// </summary>
        public TargetData Target
        {
            get
            {
                return target;
            }
        }

        /// <summary>
        /// Tag identifying the target
        /// </summary>
        public object Tag
        {
            get
            {
                return tag;
            }
        }

        /// <summary>
        /// Drag event args used to trigger this event
        /// </summary>
        public DragEventArgs DragEventArgs
        {
            get
            {
                return dragEventArgs;
            }
        }
    }
}
