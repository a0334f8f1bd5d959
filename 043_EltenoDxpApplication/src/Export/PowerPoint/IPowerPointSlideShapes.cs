/*
 * Enumerable shapes of one slide, with a title object and methods that add either a picture from a
 * file or a text box in float bounds. One text box overload also sets a title, its font size and
 * boldness.
 */
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssembly]
	internal interface IPowerPointSlideShapes : IEnumerable<IPowerPointSlideShape>
	{
		IPowerPointSlideTitle Title { get; }

		IPowerPointSlideShape AddPicture(string fileName, SfImageFormat imageFormat, RectangleF bounds);
		IPowerPointSlideShape AddTextbox(string text, string fontname, float fontsize, RectangleF bounds, string title, float titlefontsize, bool bold);
		IPowerPointSlideShape AddTextbox(string text, string fontname, float fontsize, RectangleF bounds);
	}
}
