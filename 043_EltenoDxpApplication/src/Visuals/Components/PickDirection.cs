/*
 * Pick directions in clockwise order from Up (0) to Left (3), plus None = 4.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal enum PickDirection
	{
		Up,
		Right,
		Down,
		Left,
		None
	}
}
