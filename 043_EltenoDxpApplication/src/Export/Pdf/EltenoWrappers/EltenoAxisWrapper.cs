/*
 * Adapts an axis for export by exposing only its title font, read from the axis's internal font
 * property; the cross table plot wrapper creates one of these on each axis access.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoAxisWrapper : IEltenoAxis
	{
		private readonly Axis axis;

		public EltenoAxisWrapper(Axis axis)
		{
			this.axis = axis;
		}

		public SfFont TitleFont
		{
			get { return axis.TitleFontInternal; }
		}
	}
}
