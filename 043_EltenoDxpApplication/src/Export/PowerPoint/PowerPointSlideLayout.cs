/*
 * Slide layouts numbered from one to twelve. Zero, the default value of the enum, matches no
 * member, so casting a raw integer needs a value in that range.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssembly]
	internal enum PowerPointSlideLayout
	{
		PpLayoutTitleAndSubtitle = 1,
		PpLayoutTitleAndText = 2,
		PpLayoutTitleAndTwoTexts = 3,
		PpLayoutTitleAndTable = 4,
		PpLayoutTitleAndTextAndChart = 5,
		PpLayoutTitleAndChartAndText = 6,
		PpLayoutTitleAndDiagram = 7,
		PpLayoutTitleAndChart = 8,
		PpLayoutTitleAndTextAndClipart = 9,
		PpLayoutTitleAndClipartAndText = 10,
		PpLayoutTitleOnly = 11,
		PpLayoutBlank = 12
	}
}
