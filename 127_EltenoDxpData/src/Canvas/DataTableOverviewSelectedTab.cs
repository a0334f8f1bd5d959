/*
 * Which tab of the data table overview is selected.
 */
namespace Elteno.Dxp.Data.Canvas
{
	internal enum DataTableOverviewSelectedTab
	{
		Tables,
		TableProperties,
		ColumnProperties
	}
}
