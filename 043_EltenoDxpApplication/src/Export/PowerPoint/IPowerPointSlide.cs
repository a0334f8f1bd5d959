/*
 * Slide whose only member gives its shape collection.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssembly]
	internal interface IPowerPointSlide
	{
		IPowerPointSlideShapes Shapes { get; }
	}
}
