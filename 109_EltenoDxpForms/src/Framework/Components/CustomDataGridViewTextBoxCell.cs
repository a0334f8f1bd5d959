using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Framework.Components;

/// <summary>
/// Custom text box cell that supports disabling itself but allows the user
/// to update the value programmatically.
/// </summary>
internal class CustomDataGridViewTextBoxCell : DataGridViewTextBoxCell
{
    private bool enabledValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDataGridViewTextBoxCell"/> class.
    /// </summary>
    public CustomDataGridViewTextBoxCell()
        : base()
    {
        // Cells start enabled; only an explicit set disables them.
        this.enabledValue = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="CustomDataGridViewTextBoxCell"/> is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    public bool Enabled
    {
        get
        {
            return this.enabledValue;
        }
        // Unlike EnabledAndEditable, this setter leaves ReadOnly alone. A cell disabled here is
        // grayed but can still be edited.
        set
        {
            this.enabledValue = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this cell is enabled and editable.
    /// </summary>
    /// <value>
    ///    <c>true</c> if enabled and editable; otherwise, <c>false</c>.
    /// </value>
    public bool EnabledAndEditable
    {
        get
        {
            // True only when the cell is enabled and also not read-only, so a read-only cell
            // reports false even while enabled.
            return this.enabledValue && !ReadOnly;
        }
        set
        {
            this.enabledValue = value;
            this.ReadOnly = !value;
        }
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    public override object Clone()
    {
        var cell = (CustomDataGridViewTextBoxCell)base.Clone();

        // The template is cloned to create cells for new rows, so the flag must be copied, or new
        // cells would come out enabled.
        cell.enabledValue = this.enabledValue;

        return cell;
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
    protected override void Paint(Graphics graphics,
                                  Rectangle clipBounds,
                                  Rectangle cellBounds,
                                  int rowIndex,
                                  DataGridViewElementStates elementState,
                                  object value,
                                  object formattedValue,
                                  string? errorText,
                                  DataGridViewCellStyle cellStyle,
                                  DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                  DataGridViewPaintParts paintParts)
    {
        // Disabling only changes the text color to gray. Clicks and editing are not blocked here,
        // unlike the check-box cell.
        if (!enabledValue)
        {
            cellStyle.ForeColor = Color.Gray;
        }
            
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
    }
}
