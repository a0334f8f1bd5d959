/*
 * Shows a caption label next to an info icon whose tooltip comes from InfoTooltip. It merges the
 * mouse enter and leave notifications of the label, icon and layout panel into the control's own
 * MouseEnter and MouseLeave events. One shared hover flag decides which notifications get passed
 * on.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls;

using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal partial class CheckBoxColumnHeaderControl : UserControl
{
    public CheckBoxColumnHeaderControl()
    {
        this.InitializeComponent();
    }

    public event EventHandler? MouseEnter;

    public event EventHandler? MouseLeave;

    public override string Text
    {
        get
        {
            return this.checkBoxLabel.Text;
        }

        set
        {
            this.checkBoxLabel.Text = value;
        }
    }
        
    public string InfoTooltip
    {
        get
        {
            // The tooltip is registered on the picture box only, so it appears while hovering the
            // icon, not the caption.
            return this.toolTip.GetToolTip(this.infoPictureBox);
        }

        set
        {
            this.toolTip.SetToolTip(this.infoPictureBox, value);
        }
    }

    /// <summary>
    /// Shared by all three child handlers, so MouseEnter is not raised twice without a MouseLeave
    /// in between, and the reverse.
    /// </summary>
    private bool isMouseHovered;

    void ControlMouseEnter(object sender, EventArgs e)
    {
        if (!this.isMouseHovered)
        {
            this.isMouseHovered = true;
            // The sender passed on is the child control that reported the event, not this control.
            this.MouseEnter?.Invoke(sender, e);
        }
    }

    void ControlMouseLeave(object sender, EventArgs e)
    {
        if (this.isMouseHovered)
        {
            this.isMouseHovered = false;
            this.MouseLeave?.Invoke(sender, e);
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
}
