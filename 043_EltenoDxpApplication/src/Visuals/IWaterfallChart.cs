/*
 * Extends the bar chart contract with waterfall settings: total grouping, connecting lines and
 * their optional color, total bar color and transparency.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
	interface IWaterfallChart : IBarChart
	{
		WaterfallOver WaterfallOver { get; }

		bool ShowConnectingLines { get; }
		ColorInfo? ConnectingLinesColor { get; }
		ColorInfo TotalBarColor { get; }
		double Transparancy { get; }
	}
}
