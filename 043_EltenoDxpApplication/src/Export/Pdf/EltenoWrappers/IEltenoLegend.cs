/*
 * Legend that reports its width and whether it is visible, and draws itself into float bounds on a
 * graphics surface. It is also a document node.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

using System.Drawing;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Legends.Legend
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoLegend : IEltenoDocumentNode, IEltenoNodeContext
	{
		int Width {get;}
		bool Visible {get;}

		void Render(SfGraphics graphics, RectangleF bounds);
	}
}
