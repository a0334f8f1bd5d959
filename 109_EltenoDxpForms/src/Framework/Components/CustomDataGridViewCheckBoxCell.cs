using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Elteno.Dxp.Forms.Framework.Components;

/// <summary>
/// Custom check box cell that supports disabling itself but allows the user
/// to update the check value programmatically.
/// </summary>
internal class CustomDataGridViewCheckBoxCell : DataGridViewCheckBoxCell
{
    /// <summary>
    /// False makes the cell ignore mouse clicks and paint itself as a disabled check box.
    /// </summary>
    private bool enabledValue;
    /// <summary>
    /// Only read when the cell is disabled; an enabled cell always paints through the base class.
    /// </summary>
    private bool hiddenValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDataGridViewCheckBoxCell"/> class.
    /// </summary>
    public CustomDataGridViewCheckBoxCell()
        : base()
    {
        this.enabledValue = true;
    }

    /// <summary>
    /// Gets the enabled value.
    /// </summary>
    /// <value>The enabled value.</value>
    public bool Enabled
    {
        get
        {
            return this.enabledValue;
        }
    }

    /// <summary>
    /// Sets a value indicating whether this cell is enabled and editable.
    /// </summary>
    /// <value>
    ///    <c>true</c> if enabled and editable; otherwise, <c>false</c>.
    /// </value>
    public bool EnabledAndEditable
    {
        // Write-only. It is the only way to change enabledValue, and it keeps ReadOnly as its
        // inverse.
        set
        {
            this.enabledValue = value;
            this.ReadOnly = !value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is hidden.
    /// </summary>
    /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
    public bool Hidden
    {
        get { return this.hiddenValue; }
        set { this.hiddenValue = value; }
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>The cloned object.</returns>
    public override object Clone()
    {
        // DataGridView clones the CellTemplate to make cells for new rows. Without these copies
        // new cells would fall back to enabled and not hidden.
        var cell = (CustomDataGridViewCheckBoxCell)base.Clone();

        cell.enabledValue = this.enabledValue;
        cell.hiddenValue = this.hiddenValue;

        return cell;
    }

    /// <summary>
    /// Called when [click].
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellEventArgs" /> instance containing the event data.</param>
    protected override void OnClick(DataGridViewCellEventArgs e)
    {
        // Suppressing the mouse handlers stops a disabled cell from toggling, independently of
        // ReadOnly.
        if (this.enabledValue)
        {
            base.OnClick(e);
        }
    }

    /// <summary>
    /// Called when [content click].
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellEventArgs" /> instance containing the event data.</param>
    protected override void OnContentClick(DataGridViewCellEventArgs e)
    {
        if (this.enabledValue)
        {
            base.OnContentClick(e);
        }
    }

    /// <summary>
    /// Called when [double click].
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellEventArgs" /> instance containing the event data.</param>
    protected override void OnDoubleClick(DataGridViewCellEventArgs e)
    {
        if (this.enabledValue)
        {
            base.OnDoubleClick(e);
        }
    }

    /// <summary>
    /// Called when [content double click].
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewCellEventArgs" /> instance containing the event data.</param>
    protected override void OnContentDoubleClick(DataGridViewCellEventArgs e)
    {
        if (this.enabledValue)
        {
            base.OnContentDoubleClick(e);
        }
    }

    /// <summary>
    /// Paints the specified graphics.
    /// </summary>
    /// <param name="graphics">The graphics.</param>
    /// <param name="clipBounds">The clip bounds.</param>
    /// <param name="cellBounds">The cell bounds.</param>
    /// <param name="rowIndex">Index of the row.</param>
    /// <param name="elementState">State of the element.</param>
    /// <param name="value">The value.</param>
    /// <param name="formattedValue">The formatted value.</param>
    /// <param name="errorText">The error text.</param>
    /// <param name="cellStyle">The cell style.</param>
    /// <param name="advancedBorderStyle">The advanced border style.</param>
    /// <param name="paintParts">The paint parts.</param>
    protected override void Paint(System.Drawing.Graphics graphics,
                                  System.Drawing.Rectangle clipBounds,
                                  System.Drawing.Rectangle cellBounds,
                                  int rowIndex,
                                  DataGridViewElementStates elementState,
                                  object value,
                                  object formattedValue,
                                  string errorText,
                                  DataGridViewCellStyle cellStyle,
                                  DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                  DataGridViewPaintParts paintParts)
    {
        // The disabled path draws only the background, the border and the glyph, and only the
        // first two depend on paintParts. The error icon and focus rectangle are not drawn.
        if (!this.enabledValue)
        {
            //
            // Paint the background specified by the cell style if requested.
            //
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                // The selection color is still used, so a disabled cell in a selected row matches
                // its neighbours.
                using var backgroundBrush = new SolidBrush(this.Selected ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                graphics.FillRectangle(backgroundBrush, cellBounds);
            }

            //
            // Paint the borders if requested.
            //
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            // A hidden, disabled cell shows background and border only.
            if (!this.hiddenValue)
            {
                //
                // Paint the check box.
                //
                CheckBoxState state = value is true ? CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled;
                System.Drawing.Size glyphsSize = CheckBoxRenderer.GetGlyphSize(graphics, state);

                // Centers the glyph; integer division rounds down. For a 60 px wide cell and a 13
                // px glyph the padding is (60 - 13) / 2 = 23.
                int horzPadding = (cellBounds.Width - glyphsSize.Width) / 2;
                int vertPadding = (cellBounds.Height - glyphsSize.Height) / 2;

                CheckBoxRenderer.DrawCheckBox(
                    graphics,
                    new Point(cellBounds.Left + horzPadding, cellBounds.Top + vertPadding),
                    state);
            }
        }
        else
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }
}
