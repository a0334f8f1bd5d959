/*
 * Serializes a fitting model collection legend item through the shared client-rendered sub-item
 * builder, passing no axis tray callback. Sub-items are written only when Populate is given a view
 * context, because only that overload is overridden.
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
    class LegendFittingModelCollectionItemPart : LegendItemPart<LegendFittingModelCollectionItem>
    {
        public LegendFittingModelCollectionItemPart(LegendFittingModelCollectionItem item, SequenceContainerBox box, Orientation legendOrientation, bool renderImage, bool showTitle = true)
            : base(item, box, legendOrientation, renderImage, showTitle)
        {
        }

        protected override void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
        {
            this.PopulateClientRenderedItem(bundle, categoryKeyMapper, null);
        }
    }
}
