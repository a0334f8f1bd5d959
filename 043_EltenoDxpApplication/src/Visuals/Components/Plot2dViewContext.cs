/*
 * Adds a Plot2dLayout, a lock object exposed as SyncRoot, and a web-image flag to the visual view
 * context. Panel-surface hit testing is delegated to the layout.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class Plot2dViewContext : VisualViewContext
    {
        Plot2dLayout plotLayout;
        readonly object lockObject = new object();

        internal Plot2dViewContext(Styles.Box containerBox)
            : base(containerBox)
        {
        }

        public Plot2dLayout PlotLayout
        {
            get { return plotLayout; }
            set { plotLayout = value; }
        }

        /// <summary>
        /// Used by web client to signal that the image method should create PlotDetails images as well.
        /// </summary>
        public bool CreateWebImagePlotDetailImages
        {
            get;
            set;
        }

        public object SyncRoot
        {
            // The same readonly object is returned for the life of the instance, so every caller
            // that locks on SyncRoot shares one lock.
            get { return lockObject; }
        }

        internal bool HitTestPanelSurface(System.Drawing.PointF clickPoint, TrellisVisualization plot)
        {
            // PlotLayout must be assigned before calling this, or the call fails with a
            // NullReferenceException.
            return this.PlotLayout.HitTestPanelSurface(clickPoint, plot);
        }
    }
}
