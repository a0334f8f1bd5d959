/*
 * Table text alignment can be left, center or right, or be chosen by data type.
 */
namespace Elteno.Dxp.Framework.Styles
{
	internal enum TableTextAlign
	{
		Left = 0,

		Center = 1,

		Right = 2,

		DataType = 3
	}
}
