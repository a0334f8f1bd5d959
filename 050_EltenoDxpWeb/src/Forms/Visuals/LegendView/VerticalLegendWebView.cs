/*
 * Renders the legend vertically in HTML and handles a client request that flips whether one item's
 * sub-items show in the horizontal legend. The constructor sets the orientation before it calls
 * InitializeTriggers. Rendering also runs again when the legend width changes. Invalidation also
 * follows ShowAxisSelector changes on any LegendAxisItem under the owning visualization.
 */
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using System;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	/// <summary>
	/// A visualization renderer for a vertical Legend that uses HTML.
	/// </summary>
	internal sealed class VerticalLegendWebView : LegendWebView
	{
        public VerticalLegendWebView(Elteno.Dxp.Application.Visuals.Legend legend) : base(legend)
        {
            LegendOrientation = Orientation.Vertical;
            InitializeTriggers();
        }


        protected override Trigger GetRenderTrigger()
	    {
	        // Combines the base render trigger with a trigger on the legend's Width property.
	        return Trigger.CreateCompositeTrigger(base.GetRenderTrigger(), Trigger.CreatePropertyTrigger(this.Model, Elteno.Dxp.Application.Visuals.Legend.PropertyNames.Width));
	    }

        protected override Trigger GetInvalidateTrigger()
        {
            var visualization = Model.Context.GetAncestor<Elteno.Dxp.Application.Visuals.Visualization>();

            return Trigger.CreateCompositeTrigger(
                base.GetInvalidateTrigger(), 
                Trigger.CreateSubTreeTrigger(visualization,typeof(LegendAxisItem),LegendAxisItem.PropertyNames.ShowAxisSelector)
            );
        }

		protected override void InvokeModifyImpl(string method, string args)
		{
			// Every method still reaches the base implementation below, including this one after
			// it has been handled here.
			if ("ToggleLegendOrientation".Equals(method, StringComparison.Ordinal))
			{
				Guid itemId;
			    // A missing or unreadable itemId throws before any item is changed.
			    if (!JsonBundle.Deserialize(args).TryGetGuid("itemId", out itemId))
				{
					throw new ArgumentException("No item id");
				}

				// Each item with a matching DocumentNodeId is flipped and logged, and if no item
				// matches, nothing changes.
				foreach (var item in GetLegendItems(this.Model))
				{
					if (item.DocumentNodeId == itemId)
					{
						item.ShowSubItemsInHorizontalLegend = !item.ShowSubItemsInHorizontalLegend;

						var visualization = Model.Context.GetAncestor<Elteno.Dxp.Application.Visuals.Visualization>();
						// Logs the new state as Horizontally or Vertically.
						AnalysisApplication.LogAction(AnalysisAction.LegendOrientation, true, visualization.TypeId.Name, item.ShowSubItemsInHorizontalLegend ? "Horizontally" : "Vertically", "LegendButton");
					}
				}
			}

			base.InvokeModifyImpl(method, args);
		}
	}
}
