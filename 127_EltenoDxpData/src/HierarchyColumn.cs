using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
  /// <summary>
  /// Represents a column containing hierarchy data in a <see cref="DataTable"/>.
  /// </summary>
  [ApiVersion("2.0")]
  public sealed class HierarchyColumn
  {
    /// <summary>
    /// Wraps a data column that must already be a hierarchy column; checked at construction so the
    /// property below can rely on it.
    /// </summary>
    private readonly DataColumn dataColumn;
    [DoNotUseOutsideAssembly]
    internal HierarchyColumn(DataColumn dataColumn)
    {
      Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);
      if (!dataColumn.IsHierarchyColumn)
        throw new ArgumentException("The column is not a hierarchy column.");
      this.dataColumn = dataColumn;
    }

    /// <summary>
    /// Gets or sets the hierarchy definition for the column.
    /// </summary>
    /// <exception cref="ArgumentException">The hierarchy or level expressions are not valid.</exception>
    [ApiVersion("2.0")]
    public HierarchyDefinition HierarchyDefinition
    {
      [ApiVersion("2.0")]
      get
      {
        // The getter accepts any hierarchy implementation, while the setter below needs the
        // concrete HierarchyColumnImpl, so a column can be readable but not writable.
        var columnImpl = dataColumn.Source as IHierarchyColumnImpl;
        if (columnImpl != null)
          return new HierarchyDefinition(columnImpl.Expression);
        throw new InvalidOperationException("Not a hierarchy column.");
      }
      [ApiVersion("2.0")]
      set
      {
        Robustness.ValidateArgumentNotNull("value", value);
        var columnImpl = dataColumn.Source as HierarchyColumnImpl;
        if (columnImpl == null)
          throw new InvalidOperationException("Not a hierarchy column.");
        // The stored expression is rebuilt with the column's current name as the hierarchy alias,
        // so the definition itself carries no name.
        columnImpl.Expression = value.GetHierarchyExpression(columnImpl.Name);
      }
    }
  }
}
