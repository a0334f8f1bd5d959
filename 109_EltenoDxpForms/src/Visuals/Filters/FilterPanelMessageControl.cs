/*
 * Shows a message and a link in a user control whose layout, sizes and texts come from its
 * resource file through the designer method. Callers set the two texts through the string
 * properties and get the label controls themselves, for example to handle link clicks. Painting
 * draws a frame-colored line along the top edge when document-model painting is allowed, and
 * ResizeRedraw repaints that line after each resize.
 */
using Elteno.Dxp.Framework.Utilities;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Filters {
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class FilterPanelMessageControl : UserControl {

        private IContainer components;
        private LinkLabel messageLinkLabel;
        private Label messageLabel;
        
        public FilterPanelMessageControl() {
    
            InitializeComponent();
            // The constructor runs after InitializeComponent, so this color replaces the
            // ControlText color the designer code sets.
            messageLabel.ForeColor = GlobalColors.DefaultTextColor.ToColor();
            messageLinkLabel.LinkColor = Color.FromArgb(51, 51, 211);

            // ensure OnPaint gets called when control is resized
            ResizeRedraw = true;
        }
    
        #region properties

        internal string Message {
            get {
                return messageLabel.Text;
            }
            set {
                messageLabel.Text = value;
            }
        }
        
        internal string LinkMessage {
            get {
                return messageLinkLabel.Text;
            }
            set {
                messageLinkLabel.Text = value;
            }
        }
        #endregion properties

        #region Internals
        
        /// <summary>
        /// This exposes the link label itself so callers can attach a LinkClicked handler or change
        /// links.
        /// </summary>
        internal LinkLabel LinkLabel {
            get {
                return messageLinkLabel;
            }
        }

        internal Label MessageLabel {
            get {
                return messageLabel;
            }
        }
        #endregion

        #region Overrides

        protected override void OnPaintBackground(PaintEventArgs pevent) {
            base.OnPaintBackground(pevent);
            
            // The top line is skipped when CanPaintDocumentModel returns false, but the base
            // background is still painted.
            if (!this.CanPaintDocumentModel()) {
                return;
            }
    
            // Draw a line at the top.
            using (Pen framePen = new Pen(GlobalColors.Frame.ToColor())) {
                // The line ends at Width - 1, the last pixel column of the control, for example
                // 199 on a control 200 pixels wide.
                pevent.Graphics.DrawLine(framePen, 0, 0, this.Width - 1, 0);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// ResumeLayout(false) ends the layout suspension without forcing an immediate layout pass;
        /// ApplyResources supplies the position, size and text of each label and of the control.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FilterPanelMessageControl));
            this.messageLinkLabel = new LinkLabel();
            this.messageLabel = new Label();
            this.SuspendLayout();
            // 
            // messageLinkLabel
            // 
            this.messageLinkLabel.BackColor = Color.Transparent;
            resources.ApplyResources(this.messageLinkLabel, "messageLinkLabel");
            this.messageLinkLabel.Name = "messageLinkLabel";
            this.messageLinkLabel.TabStop = true;
            // 
            // messageLabel
            // 
            this.messageLabel.AutoEllipsis = true;
            this.messageLabel.BackColor = Color.Transparent;
            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.ForeColor = SystemColors.ControlText;
            this.messageLabel.Name = "messageLabel";
            // 
            // FilterPanelMessageControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.messageLinkLabel);
            this.Name = "FilterPanelMessageControl";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
