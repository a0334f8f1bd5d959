/*
 * Serializes a filter rule legend item through the shared client-rendered sub-item builder, with
 * no axis trays. Only the view-context overload is overridden, so without a view context no
 * sub-items are written.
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
	class LegendFilterRuleItemPart : LegendItemPart<LegendFilterRuleItem>
	{
		public LegendFilterRuleItemPart(LegendFilterRuleItem item, SequenceContainerBox box, Orientation legendOrientation, bool renderImage, bool showTitle = true)
			: base(item, box, legendOrientation, renderImage, showTitle)
		{
		}

		protected override void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
		{
			this.PopulateClientRenderedItem(bundle, categoryKeyMapper, null);
		}
	}
}
