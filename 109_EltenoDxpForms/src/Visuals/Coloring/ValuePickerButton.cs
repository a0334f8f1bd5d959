using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring {
    /// <summary>
    /// This class is not indended for use outside this assembly, this API can change without notice.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ValuePickerButton : Button {
        bool displayFocusCues;

        internal bool DisplayFocusCues {
            get { return displayFocusCues; }
            set { displayFocusCues = value; }
        }

        /// <summary>
        /// Returning the flag lets the owner turn the standard focus cues on or off, whatever the
        /// keyboard cue state is.
        /// </summary>
        protected override bool ShowFocusCues {
            get { return displayFocusCues; }
        }

        protected override void OnPaint(PaintEventArgs pe) {
            // Nothing is painted, not even the base button, while the document model cannot be
            // painted.
            if (!this.CanPaintDocumentModel()) {
                return;
            }
            base.OnPaint(pe);
            //if the focus cues should not be shown, draw our own border
            if (this.Focused) {
                // The frame goes around the whole button, also on a partial repaint. Inflating by
                // zero leaves it unchanged.
                Rectangle rect = this.ClientRectangle;
                rect.Inflate(0, 0);
                ControlPaint.DrawFocusRectangle(pe.Graphics, rect);
            } else {
                Rectangle rect = this.ClientRectangle;
                rect.Inflate(0, 0);
                // An unfocused button gets a white border, and a focused one gets a focus
                // rectangle instead of that border.
                ControlPaint.DrawBorder(pe.Graphics, rect, Color.White, ButtonBorderStyle.Solid);
            }
        }
    }
}
