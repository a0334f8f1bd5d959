using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Callback for resize callbacks.
	/// </summary>
	/// <param name="resizeHandle">The source of the event.</param>
	/// <param name="size">Delta size since previous resize operation. Or size delta since drag ended.</param>
	internal delegate void ResizeCallback(ResizeHandle resizeHandle, Size size);
}
