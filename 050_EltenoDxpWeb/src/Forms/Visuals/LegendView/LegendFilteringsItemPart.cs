/*
 * Serializes a filterings legend item through the shared client-rendered sub-item builder, without
 * axis trays or an image. The sub-items come only from the view-context overload.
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
	class LegendFilteringsItemPart : LegendItemPart<LegendFilteringsItem>
	{
		public LegendFilteringsItemPart(LegendFilteringsItem item, SequenceContainerBox box, Orientation legendOrientation)
			: base(item, box, legendOrientation, false, true)
		{
		}

		public override bool HasContent
		{
			get
			{
				// Defers entirely to the base check, which reads the item's own HasContent.
				return base.HasContent;
			}
		}

		protected override void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
		{
			this.PopulateClientRenderedItem(bundle, categoryKeyMapper, null);
		}
	}
}
