/*
 * Tab modes: info, data, column properties or table properties.
 */
namespace Elteno.Dxp.Data.Canvas
{
	internal enum TabMode
	{
		Info,
		Data,
		ColumnProperties,
		TableProperties
	}
}
