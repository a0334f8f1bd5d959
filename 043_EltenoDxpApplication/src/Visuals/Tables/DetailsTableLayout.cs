/*
 * Builds the internal layout for a details-on-demand plot lazily and caches it. For the live plot
 * node, a handler on the plot's render trigger drops the cache, so the next LayoutInternal read
 * rebuilds it from the current state. A layout made for any other node keeps its first internal
 * layout. Dispose drops the cache and releases the event manager and the async rendering helper.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Styles;
namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// An object to create the layout instance for the Details Visualization.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DetailsTableLayout : TablePlotBaseLayout
	{
		private readonly DocumentNodeHandle<DetailsOnDemandTablePlot> plotHandle;
		private DetailsTableLayoutInternal layoutInternal;
		private ExternalEventManager eventManager;
		private readonly AsyncRenderingHelper asyncRenderingHelper;
		public DetailsTableLayout(DetailsOnDemandTablePlot plot) : base(plot)
		{
			this.asyncRenderingHelper = new AsyncRenderingHelper();
			this.plotHandle = new DocumentNodeHandle<DetailsOnDemandTablePlot>(plot);
			// The render-trigger subscription is made only when the handle's node is the live
			// node; otherwise eventManager stays null and Dispose skips it.
			if (this.plotHandle.Node.Equals(this.plotHandle.LiveNode))
			{
				this.eventManager = new ExternalEventManager();
				this.eventManager.AddEventHandler(delegate
				{
					this.layoutInternal = null;
				}, new Trigger[]
				{
					plot.GetRenderTrigger()
				});
			}
		}
		internal override TableLayoutInternal LayoutInternal
		{
			get
			{
				// The container box is a path under visual content and carries every class the
				// plot enumerates, so styles that target those classes reach the layout.
				if (this.layoutInternal == null)
				{
					DetailsOnDemandTablePlot node = this.plotHandle.Node;
					Box box = Box.CreatePath(ContainmentModel.VisualContent, node);
					IEnumerable<string> enumerable = node.EnumerateClassesCore();
					foreach (string current in enumerable)
					{
						box.AddClass(current);
					}
					this.layoutInternal = new DetailsTableLayoutInternal(node, this.asyncRenderingHelper, box, DetailsTableLayoutInternal.CreateDefaultLayoutOptions(node, true, true, 10000), new TableBoxCache());
				}
				return this.layoutInternal;
			}
		}
		/// <summary>
		/// The cache is cleared on both dispose paths, while the event manager and rendering helper
		/// are released only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.layoutInternal = null;
			if (disposing)
			{
				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					this.eventManager = null;
				}
				if (this.asyncRenderingHelper != null)
				{
					this.asyncRenderingHelper.Dispose();
				}
			}
		}
	}
}
