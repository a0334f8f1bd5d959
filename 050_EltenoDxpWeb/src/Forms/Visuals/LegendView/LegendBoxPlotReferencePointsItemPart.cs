/*
 * Serializes a box plot reference points legend item by handing it to the shared client-rendered
 * sub-item builder with no axis tray callback. Only the view-context overload is overridden, so a
 * Populate call without a view context adds no sub-items.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	using System;

	using Elteno.Dxp.Application.Layout;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Application.Visuals.Components;

	[DoNotUseOutsideAssembly]
	class LegendBoxPlotReferencePointsItemPart : LegendItemPart<LegendBoxPlotReferencePointsItem>
	{
		public LegendBoxPlotReferencePointsItemPart(LegendBoxPlotReferencePointsItem item, SequenceContainerBox box, Orientation legendOrientation, bool renderImage, bool showTitle = true)
			: base(item, box, legendOrientation, renderImage, showTitle)
		{
		}

		protected override void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
		{
			this.PopulateClientRenderedItem(bundle, categoryKeyMapper, null);
		}
	}
}
