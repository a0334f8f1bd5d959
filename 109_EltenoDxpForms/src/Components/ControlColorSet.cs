/*
 * Holds one mutable set of colors for drawing a control: backgrounds, text in normal, disabled and
 * selected states, header, frame, grid line and marking border. The constructor gives every
 * property a default, so a new instance is usable as is and callers override only what they need.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal class ControlColorSet
    {
        public ControlColorSet()
        {
            this.BackgroundColor = Color.White;
            this.HeaderBackgroundColor = Color.White;
            this.DisabledTextColor = Color.Gray;
            this.SelectedBackgroundColor = Color.Blue;
            this.TextColor = Color.Black;
            this.SelectedTextColor = Color.White;
            this.FrameColor = Color.White;
            this.HeaderColor = Color.Black;
            // Equal red, green and blue channels of 204 give a light gray for the lines, unlike
            // the named colors used for the other properties.
            this.LineColor = Color.FromArgb(204, 204, 204);
            this.MarkingBorderColor = Color.Blue;
        }

        public Color BackgroundColor { get; set; }

        public Color HeaderBackgroundColor { get; set; }

        public Color SelectedBackgroundColor { get; set; }

        public Color TextColor { get; set; }
        
        public Color DisabledTextColor { get; set; }

        public Color SelectedTextColor { get; set; }

        public Color FrameColor { get; set; }

        public Color HeaderColor { get; set; }
        
        public Color LineColor { get; set; }

        public Color MarkingBorderColor { get; set; }
    }
}
