using System.Drawing;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Controls;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
    /// <summary>
    /// A visualization renderer for a vertical legend that uses HTML.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class LegendWebViewControl : WebViewControl<Elteno.Dxp.Application.Visuals.Legend, VerticalLegendWebView>
    {
        private readonly Elteno.Dxp.Application.Visuals.Legend legend;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegendWebViewControl"/> class.
        /// </summary>
        /// <param name="legend">The Legend associated with this renderer instance.</param>
        public LegendWebViewControl(Elteno.Dxp.Application.Visuals.Legend legend) : base(legend)
        {
            this.legend = legend;
        }

        /// <summary>
        /// Gets the Legend.
        /// </summary>
        public Elteno.Dxp.Application.Visuals.Legend Legend
        {
            get { return this.legend; }
        }

        /// <summary>
        /// Gets a value indicating whether this control should be visible.
        /// </summary>
        public override bool Visible
        {
            get { return this.legend.Visible; }
        }

        /// <summary>
        /// This method is used to trigger recalculation of settings that are depending on the current size
        /// of the legend. For instance, reoptimization of image resolution is done through this function.
        /// It is up to control writers to take use of this functionality.
        /// </summary>
        internal void UpdateSizeDependentLegend()
        {
            View.UpdateSizeDependentLegend();
        }

        /// <summary>
        /// Creates the legend's layout box and tags it with the "vertical" class. Author mode is
        /// switched on for the view only when the control itself is in author mode and the parent
        /// box is being rendered for authoring, so a non-author render purpose always turns it off.
        /// </summary>
        protected override Box CreateBoxCore(Box parentBox)
        {
            // Uses the legend's own font info, so text in the box follows the legend's font
            // settings.
            var box = new WebControlBox(ContainmentModel.Legend, this, parentBox, null, null, legend.FontInfo);
            box.AddClass("vertical");
            View.IsInAuthorMode = this.IsInAuthorMode && parentBox.ViewSettings.RenderPurpose == RenderPurpose.Display;
            return box;
        }

        /// <summary>
        /// Lays the control out for the new area and then tells the client. The script is queued
        /// after the base resize, so the client reacts only once the server-side layout is updated.
        /// </summary>
        protected override void OnResize(Rectangle availableArea)
        {
            base.OnResize(availableArea);
            // Inform the client that the size has changed.
            EnqueueScript("ClientResize", sb => sb.AppendFormat("$(\"[viewId='{0}']\").trigger('sf-resize');", this.View.Id));
        }
    }
}
