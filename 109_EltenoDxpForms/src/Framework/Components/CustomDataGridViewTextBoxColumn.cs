using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework.Components;

/// <summary>
/// Custom text box column that use <see cref="CustomDataGridViewTextBoxCell"/>
/// as the default cell type.
/// </summary>
internal class CustomDataGridViewTextBoxColumn : DataGridViewTextBoxColumn
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDataGridViewTextBoxColumn"/> class.
    /// </summary>
    public CustomDataGridViewTextBoxColumn()
        : base()
    {
        // Goes through the overriding setter below, so the default template is checked like any
        // later assignment.
        CellTemplate = new CustomDataGridViewTextBoxCell();
    }

    /// <summary>
    /// Gets or sets the cell template.
    /// </summary>
    /// <value>The cell template.</value>
    /// <exception cref="System.InvalidCastException">Is thrown if <code>value</code> is not based on the CustomDataGridViewTextBoxCell.</exception>
    public sealed override DataGridViewCell CellTemplate
    {
        get
        {
            return base.CellTemplate;
        }
        set
        {
            // Null is handed to the base setter without the type check.
            if (value != null)
            {
                if (!value.GetType().IsAssignableFrom(typeof(CustomDataGridViewTextBoxCell)))
                {
                    throw new System.InvalidCastException(Localization.Format("Cell type is not based upon the CustomDataGridViewTextBoxCell."));
                }
            }
            base.CellTemplate = value;
        }
    }
}
