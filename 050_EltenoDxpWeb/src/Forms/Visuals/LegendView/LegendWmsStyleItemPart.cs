/*
 * Represents a WMS style entry in the web legend and fills the client JSON bundle through the base
 * class's client-rendered item path.
 */
using System;
using log4net;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class LegendWmsStyleItemPart : LegendItemPart<LegendWmsStyleItem>
    {
        /// <summary>
        /// Passes the item, box, orientation and title flag to the base, with the fourth base
        /// argument always set to false.
        /// </summary>
        public LegendWmsStyleItemPart(LegendWmsStyleItem legendWmsImageItem, SequenceContainerBox box, Orientation legendOrientation, bool showTitle)
            : base(legendWmsImageItem, box, legendOrientation, false, showTitle)
        {
        }

        public override bool HasContent
        {
            get { return base.HasContent; }
        }

	    /// <summary>
	    /// The view context is ignored, and only the bundle and the key mapper are passed on.
	    /// </summary>
	    protected override void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
	    {
            // We are always passing no legend item key reference, to hide colors, filter checkboxes, opacity handles etc.
            PopulateClientRenderedItem(bundle, categoryKeyMapper, null, null);
	    }
    }
}
