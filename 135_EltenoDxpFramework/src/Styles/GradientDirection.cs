/*
 * Lists four gradient directions, each given an explicit numeric value.
 */
namespace Elteno.Dxp.Framework.Styles
{
	internal enum GradientDirection
	{
		ToBottom = 0,

		ToRight = 1,

		ToRightBottom = 2,

		ToLeft = 3
	}
}
