/*
 * Gives a markable table and the rows selected in it.
 */
namespace Elteno.Dxp.Data
{
	internal interface IVisualizationTableSelectionProvider
	{
		IMarkableTable MarkableTable { get; }
		IndexSet Rows { get; }
	}
}
