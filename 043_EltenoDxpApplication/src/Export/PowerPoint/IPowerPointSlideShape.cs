using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	/// <summary>
	/// A shape added to a slide (a picture or a text box); the concrete type tells what it holds.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPowerPointSlideShape
	{
	}
}
