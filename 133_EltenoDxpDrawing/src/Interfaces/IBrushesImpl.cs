/*
 * A per-backend set of ten stock named brushes, exposed as read-only properties and handed out
 * through IGraphicsFactory.Brushes.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IBrushesImpl
	{
		SfBrush Beige { get; }

		SfBrush Black { get; }

		SfBrush Blue { get; }

		SfBrush Green { get; }

		SfBrush LightBlue { get; }

		SfBrush LightCoral { get; }

		SfBrush Red { get; }

		SfBrush Wheat { get; }

		SfBrush White { get; }

		SfBrush Yellow { get; }
	}
}
