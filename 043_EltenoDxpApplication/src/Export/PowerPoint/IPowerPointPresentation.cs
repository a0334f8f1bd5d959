/*
 * Presentation with a slide collection and its width and height as floats.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssembly]
	internal interface IPowerPointPresentation
	{
		IPowerPointSlides Slides
		{
			get;
		}

		float Height
		{
			get;
		}

		float Width
		{
			get;
		}
	}
}
