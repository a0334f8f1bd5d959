/*
 * Kinds of item on the data canvas: a data table, a data function or the table overview.
 */
namespace Elteno.Dxp.Data.Canvas
{
	internal enum DataCanvasItemType
	{
		DataTable,
		DataFunction,
		DataTableOverview
	}
}
