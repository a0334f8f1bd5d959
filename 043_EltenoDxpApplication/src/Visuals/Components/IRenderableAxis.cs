/*
 * Axis that measures and draws itself on a chosen side: GetPreferredSize and Render both take the
 * Alignment to use.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	interface IRenderableAxis
	{
		Alignment Alignment { get; }

		IList<Alignment> Alignments { get; }

		SizeF GetPreferredSize(RenderContext ctx, Alignment alignment);

		void Render(RenderContext ctx, RectangleF bounds, Alignment alignment);

		bool Visible { get; }
	}
}
