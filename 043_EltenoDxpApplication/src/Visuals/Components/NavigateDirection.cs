/*
 * Four navigation directions: Up = 0, Down = 1, Left = 2, Right = 3.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	enum NavigateDirection
	{
		Up,
		Down,
		Left,
		Right
	}
}
