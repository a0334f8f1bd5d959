/*
 * Hosts the horizontal legend view as a web control. Visibility comes from the visualization's
 * HorizontalLegend setting. The preferred height is the configured row count times the view's row
 * height. A resize enqueues a client script for the matching view element, and box creation marks
 * the box "horizontal" and sets the view's author mode.
 */
using System.Drawing;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	/// <summary>
	/// The horizontal legend web view control. For internal use only.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class HorizontalLegendWebViewControl : Forms.Visuals.WebViewControl<Legend, HorizontalLegendWebView>
	{
		private readonly Legend legend;

        public HorizontalLegendWebViewControl(Legend legend) : base(legend)
        {
            this.legend = legend;
        }

        /// <summary>
        /// Gets the height of a row in pixels.
        /// </summary>
        public int RowHeight
        {
            get { return View.RowHeight; }
        }

		/// <summary>
		/// Gets the hosting <see cref="Legend"/>.
		/// </summary>
	    public Legend Legend
	    {
		    get {
			    return this.legend;
		    }
	    }

		/// <summary>
		/// Gets whether the horizontal legend is visible.
		/// </summary>
		public override bool Visible
		{
			get
			{
				// Not null-checked: the legend must have a Visualization ancestor.
				var visualization = Legend.GetAncestor<Visualization>();
				return visualization.HorizontalLegend.Visible;
			}
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			var visualization = Legend.GetAncestor<Visualization>();

			Size size = proposedInnerSize;
			// Only the height is computed and the proposed width is kept. For example, RowCount 3
			// with RowHeight 44 gives 132; a hidden legend gets 0 so it takes no vertical space.
			size.Height = Visible ? visualization.HorizontalLegend.RowCount * RowHeight : 0;
			return size;
		}

		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea);

			// Runs after the base resize and fires 'sf-resize' on the elements whose viewId
			// attribute equals View.Id.
			EnqueueScript("ClientResize", sb =>
				sb.AppendFormat("$(\"[viewId='{0}']\").trigger('sf-resize');", View.Id));
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			var childBox = (Box)new WebControlBox(ContainmentModel.Legend, this, parentBox, null, null, legend.FontInfo);
			childBox.AddClass("horizontal");
			// Author mode is on only when the control is in author mode and the render purpose is
			// Display; for any other purpose IsInAuthorMode is false.
			View.IsInAuthorMode = IsInAuthorMode
                                  && parentBox.ViewSettings.RenderPurpose ==
                                  Dxp.Application.Visuals.Components.RenderPurpose.Display;

			return childBox;
		}
	}
}
