/*
 * Base for category lists shown in a virtual-mode DataGridView: subclasses build a text and value
 * pair for each row, and this class routes that pair to grid columns by column name.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// Handles the values for the plot categories
/// </summary>
/// <typeparam name="TEntry"></typeparam>
/// <typeparam name="T"></typeparam>
[DoNotUseOutsideAssembly]
internal abstract class CategoricalValues<TEntry, T> : StreamingListViewValues<TEntry>
{
	public abstract KeyValuePair<string, T> GetDisplayEntry(int rowIndex);

	/// <summary>
	/// Returns the pair as an object so callers without the type arguments can still read it.
	/// </summary>
	public override object GetDisplayEntryObject(int rowIndex)
	{
		return GetDisplayEntry(rowIndex);
	}

	/// <inheritdoc />
	public override void CellValueNeeded(DataGridView grid, DataGridViewCellValueEventArgs e)
	{
		var displayValue = GetDisplayEntry(e.RowIndex);

		// Only the columns named ItemColumn and CategoryColumn get a value; for any other column
		// e.Value is left as it was, although the pair has already been built.
		switch (grid.Columns[e.ColumnIndex].Name)
		{
			case "ItemColumn":
				e.Value = displayValue.Value;
				break;
			case "CategoryColumn":
				e.Value = displayValue.Key;
				break;
		}
	}
}
