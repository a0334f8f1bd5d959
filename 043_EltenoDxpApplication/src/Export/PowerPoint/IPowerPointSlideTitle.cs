/*
 * Settable title of a slide: whether it exists, its height, text, font name, size and boldness.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssembly]
	internal interface IPowerPointSlideTitle
	{
		bool Exists { get; set; }
		float Height { get; set; }
		string Text { get; set; }
		string FontName { get; set; }
		float FontSize { get; set; }
		bool FontBold { get; set; }
	}
}
