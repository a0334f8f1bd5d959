using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework.Components;

/// <summary>
/// Column type used for custom check boxes
/// </summary>
internal class CustomDataGridViewCheckBoxColumn : DataGridViewCheckBoxColumn
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDataGridViewCheckBoxColumn"/> class.
    /// </summary>
    public CustomDataGridViewCheckBoxColumn()
        : base()
    {
        // Assigned through the overriding setter below, so the template goes through the same type
        // check as any later assignment.
        this.CellTemplate = new CustomDataGridViewCheckBoxCell();
    }

    /// <summary>
    /// Gets or sets the cell template.
    /// </summary>
    /// <value>The cell template.</value>
    /// <exception cref="System.InvalidCastException">Is thrown if <code>value</code> is not based on the CustomDataGridViewCheckBoxCell.</exception>
    public sealed override DataGridViewCell CellTemplate
    {
        get
        {
            return base.CellTemplate;
        }
        set
        {
            // Null is passed to the base setter without the type check.
            if (value != null)
            {
                if (!value.GetType().IsAssignableFrom(typeof(CustomDataGridViewCheckBoxCell)))
                {
                    throw new System.InvalidCastException(Localization.Format("Cell type is not based upon the CustomDataGridViewCheckBoxCell."));
                }
            }
            base.CellTemplate = value;
        }
    }
}
