/*
 * A clickable plot detail built from a rendered label. Its area is the label's bounds rounded up,
 * its Id and Details come from the label, and PerformClick raises Click to any subscribers.
 */
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class Plot2dButton : IPlotDetails
    {
        private object tag;
        private Rectangle buttonArea;
        private RenderedLabel label;

        public event EventHandler Click;

        public Plot2dButton(RenderedLabel label)
        {
            // Rectangle.Ceiling rounds each component up, e.g. (1.2, 3.7, 10.1, 5.5) becomes (2,
            // 4, 11, 6). Bounds returns this integer area, not the label's float bounds.
            this.buttonArea = Rectangle.Ceiling(label.Bounds);
            this.label = label;
        }

        #region IPlotDetails Members

        public string Id
        {
            get { return label.Id; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }

        public Rectangle Area
        {
            get { return buttonArea; }
        }

        public virtual bool CanRenderHighlight
        {
            get { return false; }
        }

        /// <summary>
        /// With CanRenderHighlight false, as here, this always throws. A subclass that returns true
        /// gets an empty base body.
        /// </summary>
        public virtual void RenderHighlight(Plot2dViewContext viewContext, RenderContext renderContext)
        {
            if (!CanRenderHighlight)
                throw ExceptionHelper.InvalidOperation("RenderHighlight not supported when CanRenderHighlight is false.");
        }

        public System.Drawing.RectangleF Bounds
        {
            get { return buttonArea; }
        }

        public System.Collections.Generic.IList<IPlotDetail> Details
        {
            get 
            {
                if (label != null)
                {
                    return label.Details;
                }
                else
                    return null;
            }
        }
        #endregion
    }
}
