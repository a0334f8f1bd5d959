/*
 * Slide collection that adds a slide with a chosen layout.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssembly]
	internal interface IPowerPointSlides
	{
		IPowerPointSlide AddSlide(PowerPointSlideLayout slideLayout);
	}
}
