/*
 * A per-backend set of seven stock named pens, handed out through IGraphicsFactory.Pens.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IPensImpl
	{
		SfPen Black { get; }

		SfPen Blue { get; }

		SfPen DarkGray { get; }

		SfPen Gray { get; }

		SfPen Green { get; }

		SfPen Red { get; }

		SfPen White { get; }
	}
}
