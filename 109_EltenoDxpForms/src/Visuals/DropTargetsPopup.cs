using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// A form showing primitive drop targets while visualizations are being created and edited.
    /// <para/>
    /// When you want to have target popups, instantiate this class and subscribe to the Dropped event.
    /// Then any calls to ShowPopup() will show the popup at given location.
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    [DoNotUseOutsideAssembly]
    internal class DropTargetsPopup : Form
    {
        /// <summary>
        /// Fired when the mouse pointer drags over a target.
        /// </summary>
        public event EventHandler<DropTargetEventArgs> Dragging;

        /// <summary>
        /// Fired when data is dropped on a target.
        /// </summary>
        public event EventHandler<DropTargetEventArgs> Dropped;

        /// <summary>
        /// Inset in pixels from a target's top-left corner to where its image is drawn.
        /// </summary>
        private const int margin = 6;

        /// <summary>
        /// Fade durations are in seconds. OnTick converts elapsed milliseconds to seconds to
        /// compare against them.
        /// </summary>
        private double fadeInTime = 0.1;
        private double fadeOutTime = 0.25;
        private Timer fadeInOutTimer = new Timer();
        /// <summary>
        /// Tick count at which a fade would have started from fully transparent (showing) or fully
        /// opaque (hiding). It is shifted so a reversed fade continues from the current opacity.
        /// </summary>
        private int startTick;
        private bool hiding;

        private List<TargetData> targetsData = new List<TargetData>();
        private DropTargetArea area;
        private Point currentMousePosition;
        private TextPopup textPopup;
        private AreaIndicatorPopup areaIndicatorPopup;

        /// <summary>
        /// Creates a new instance of a drop target popup.
        /// </summary>
        /// <param name="owner">the owner of this popup window</param>
        public DropTargetsPopup(Control owner)
            : this()
        {

            Form form = owner.FindForm();
            this.areaIndicatorPopup = new AreaIndicatorPopup(form, owner);
            // The owner is set to the area indicator popup, which makes ShowWithoutActivation
            // return true and keeps this popup from taking focus.
            base.Owner = this.areaIndicatorPopup;

            this.textPopup = new TextPopup(this);
            textPopup.Font = FontGlobals.DefaultFont.ConvertToSystemDrawing();
        }

        private DropTargetsPopup()
            : base()
        {
            SetStyle(ControlStyles.Selectable, false);
            this.DoubleBuffered = true;

            FormBorderStyle = FormBorderStyle.None;
            this.ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            AllowTransparency = true;
            // Starts transparent. The window is shown and then faded in by the timer.
            Opacity = 0.0;
            AllowDrop = true;

            // A 20 ms interval gives about five steps for the 0.1 s fade-in.
            fadeInOutTimer.Interval = 20;
            fadeInOutTimer.Tick += new EventHandler(OnTick);

            // (-1, -1) marks "no mouse position", used when rendering the area outside a drag.
            currentMousePosition = new Point(-1, -1);
        }

        /// <summary>
        /// Adds a target.
        /// </summary>
        /// <param name="image">the image to display</param>
        /// <param name="tag">a token uniquely identifying the target</param>
        /// <param name="verticalPosition">Where the target is placed in the drop target list  </param>
        internal void AddTarget(Image image, object tag, int verticalPosition)
        {
            TargetData td = new TargetData();
            td.Image = image;
            td.Tag = tag;
            // Targets start disabled and draw greyed out until enabled. Disabled targets are
            // neither highlighted nor dropped on.
            td.Enabled = false;
            td.Visible = true;
            td.VerticalPosition = verticalPosition;
            targetsData.Add(td);
        }

        /// <summary>
        /// True if any of the targets are enabled
        /// </summary>
        internal bool TargetsEnabled
        {
            get
            {
                foreach (TargetData target in targetsData)
                {
                    if (target.Enabled)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Shows the popup laid out relative to the given bounds
        /// </summary>
        /// <param name="parentBounds">the bounds to lay out the popup against</param>
        internal void ShowPopup(Rectangle parentBounds)
        {
            // Dereferences area without a null check, so SetArea must be called before this
            // overload.
            if (this.area.IsEmpty)
            {
                return;
            }

            this.area.Layout(parentBounds);

            this.Location = this.area.Bounds.Location;
            this.Size = this.area.Bounds.Size;

            this.Invalidate();
            ShowPopup();
        }



        /// <summary>
        /// Hides the popup
        /// </summary>
        public void HidePopup()
        {
            if (!this.Visible)
                return;

            if (hiding)
                return;

            fadeInOutTimer.Stop();

            // Starts the fade-out from the current opacity. For example, at Opacity 0.6 the value
            // is 0.25 × 0.4 = 0.1 s already elapsed, so the first tick gives 1 − 0.1/0.25 = 0.6
            // and there is no jump.
            double time = fadeOutTime * (1.0 - Opacity);
            startTick = Environment.TickCount - (int)(time * 1000);

            hiding = true;
            fadeInOutTimer.Start();
        }

        /// <summary>
        /// returns whether we are currently hiding
        /// </summary>
        public bool Hiding
        {
            get
            {
                return hiding;
            }
        }

        #region Private and internal methods

        /// <summary>
        /// Returns the center bounds for a rectangle on the given location, with the size supplied, making sure to stay on the screen
        /// </summary>
        /// <param name="parentBounds">The location to be centered to</param>
        /// <param name="size">The size of the item being centered</param>
        public static Rectangle GetCenterBounds(Rectangle parentBounds, Size size)
        {
            // Centers on the parent bounds, but the left edge is clamped to 2 px right of the
            // leftmost monitor edge. The top is not clamped.
            int screenXMin = Math.Max((parentBounds.Right + parentBounds.Left) / 2 - size.Width / 2, GetScreenXMin() + 2);
            int screenYMin = (parentBounds.Bottom + parentBounds.Top) / 2 - size.Height / 2;
            return new Rectangle(screenXMin,
                screenYMin, size.Width, size.Height);
        }


        /// <summary>
        /// Shows the popup
        /// </summary>
        private void ShowPopup()
        {
            fadeInOutTimer.Stop();
            // Continues a fade-in from the current opacity. The offset uses fadeOutTime while
            // OnTick divides by fadeInTime, so at Opacity 0.5 it gives 0.125 s elapsed and the
            // next tick already reaches 1.0.
            double time = fadeOutTime * Opacity;
            startTick = Environment.TickCount - (int)(time * 1000);
            hiding = false;

            // have to restore size, since it has been modified
            Size size = Size;

            // Setting Visible can change the form's size, so the size captured above is written
            // back afterwards.
            this.Visible = true;
            Size = size;
            fadeInOutTimer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Elapsed seconds since the adjusted start. TickCount wraps, but subtracting two ints
            // keeps the difference correct across the wrap.
            double t = (Environment.TickCount - startTick) / 1000.0;
            if (hiding)
            {
                // Clamped at 0 so the test below is met exactly and the form is hidden once fully
                // transparent.
                Opacity = Math.Max(0.0, 1.0 - t / fadeOutTime);
                if (Opacity == 0.0)
                {
                    fadeInOutTimer.Stop();
                    Visible = false;
                }
            }
            else
            {
                // Clamped at 1 so the timer stops exactly when fully opaque.
                Opacity = Math.Min(1.0, t / fadeInTime);
                if (Opacity == 1.0)
                {
                    fadeInOutTimer.Stop();
                }
            }
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Gets the value of ShowWithoutActivation.
        /// </summary>
        /// <value>A bool signifing if the form should be shown without activation</value>
        /// <returns>A bool signifing if the form should be shown without activation</returns>
        protected override bool ShowWithoutActivation
        {
            get
            {
                // Necessary to prevent the form from taking focus on Vista/Win7.
                // The property is not public on older versions of Win, and the check is only for safety.
                return this.Owner != null;
            }
        }

        /// <summary>
        /// Overridden to hide popup
        /// </summary>
        /// <param name="e">the arguments</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Any real mouse move over the popup means no drag is in progress, so it fades out.
            HidePopup();
        }

        /// <summary>
        /// Paints the foreground
        /// </summary>
        /// <param name="e">the arguments</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.CanPaintDocumentModel())
            {
                return;
            }

            if (this.area != null)
            {
                // Passing the mouse position lets the area highlight the target under the cursor.
                // After a drop or leave the position is reset to (-1, -1).
                this.area.Render(e.Graphics, this.currentMousePosition);
            }
            else
            {
                // Paint the box the old way
                RectangleF r = ClientRectangle;
                e.Graphics.FillRectangle(Brushes.White, r.X, r.Y, r.Width, r.Height);

                using (Pen borderPen = new Pen(GlobalColors.Border.ToColor()))
                {
                    e.Graphics.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width - 1, r.Height - 1);
                }

                foreach (TargetData tgt in targetsData)
                {
                    // Only the first highlighted visible target is shaded. The loop stops at it.
                    if (tgt.Highlighted && tgt.Visible)
                    {
                        Rectangle r2 = tgt.Bounds;
                        r2.Inflate(-4, -4);
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(243, 243, 243)))
                        using (Pen pen = new Pen(Color.FromArgb(204, 204, 204)))
                        {
                            e.Graphics.FillRectangle(brush, r2);
                            e.Graphics.DrawRectangle(pen, r2);
                        }
                        break;
                    }
                }

                foreach (TargetData tgt in targetsData)
                {
                    if (tgt.Visible)
                    {
                        Point pt = tgt.Bounds.Location;
                        pt.Offset(margin, margin);
                        if (tgt.Image == null)
                        {
                            // Visible targets with no image still take part in hit testing and
                            // highlighting. Only the image drawing is skipped.
                            continue;
                        }

                        if (tgt.Enabled)
                            e.Graphics.DrawImage(tgt.Image, pt);
                        else
                            ControlPaint.DrawImageDisabled(e.Graphics, tgt.Image, pt.X, pt.Y, Color.White);
                    }
                }
            }
        }

        /// <summary>
        /// Overridden to allow a drop shadow under this Window, CS_DROPSHADOW. Note that the ClassStyle
        /// should be independent of the WS_EX_LAYERED style
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parms = base.CreateParams;
                // Window class style flag that adds a drop shadow.
                int CS_DROPSHADOW = 0x00020000;
                if (SystemEnvironment.IsAtLeastWindowsXP)
                {
                    parms.ClassStyle |= CS_DROPSHADOW;
                }
                return parms;
            }
        }

        private bool isDisposeCalled;

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="DropTargetsPopup"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Guards against repeated Dispose calls so the owned timer and popups are disposed
            // only once.
            if (this.isDisposeCalled)
            {
                return;
            }

            this.isDisposeCalled = true;

            if (disposing)
            {
                if (this.fadeInOutTimer != null)
                {
                    this.fadeInOutTimer.Dispose();
                    this.fadeInOutTimer = null;
                }

                if (this.textPopup != null)
                {
                    this.textPopup.Dispose();
                    this.textPopup = null;
                }

                // The area indicator popup is this form's Owner, so it is disposed here along with
                // the text popup.
                if (this.areaIndicatorPopup != null)
                {
                    this.areaIndicatorPopup.Dispose();
                    this.areaIndicatorPopup = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Drag and drop functions

        private TargetData GetTargetAtPoint(Point clientPoint)
        {
            foreach (TargetData tgt in targetsData)
            {
                // Returns the first visible target containing the point, in the order targets were
                // added.
                if (tgt.Bounds.Contains(clientPoint) && tgt.Visible)
                    return tgt;
            }
            return null;
        }

        private void ClearHighlight()
        {
            foreach (TargetData tgt in targetsData)
            {
                tgt.Highlighted = false;
            }
            Invalidate();
        }

        //returns the minimum x coordinate for the monitor set
        private static int GetScreenXMin()
        {
            // Starts at 0, so the result is never above 0 even when every monitor lies to the
            // right of the primary.
            int screenXLeft = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                screenXLeft = Math.Min(screen.Bounds.Left, screenXLeft);
            }
            return screenXLeft;
        }

        /// <summary>
        /// OnDragEnter. Overridden to show the popup.
        /// </summary>
        /// <param name="drgevent">drgevent</param>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            // Entering a drag cancels any fade-out in progress and fades the popup back in.
            ShowPopup();
            base.OnDragEnter(drgevent);
        }

        /// <summary>
        /// OnDragOver. Overridden to update the drop effect and highlight the target under the mouse.
        /// </summary>
        /// <param name="drgevent">drgevent</param>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            this.currentMousePosition = PointToClient(new Point(drgevent.X, drgevent.Y));

            if (this.area != null)
            {
                // Over the area, the effect follows the spot under the cursor. Tooltip, plot
                // indicator and callback update only while a drop is possible there.
                drgevent.Effect = area.GetDragDropEffect(this.currentMousePosition);

                if (drgevent.Effect != DragDropEffects.None)
                {
                    DropTarget target;
                    string descriptionText = area.GetDescription(this.currentMousePosition, out target);

                    if (string.IsNullOrEmpty(descriptionText))
                    {
                        this.textPopup.Hide();
                    }
                    else
                    {
                        // When a description is present, target is used here and assumed non-null.
                        // The tooltip is centered horizontally over that target in screen
                        // coordinates.
                        int middle = (target.Bounds.Left + target.Bounds.Right) / 2;
                        int x = PointToScreen(new Point(middle, 0)).X;
                        this.textPopup.ShowText(descriptionText, x);
                    }

                    Rectangle affectedPlotArea = area.GetAffectedPlotArea(this.currentMousePosition);
                    this.areaIndicatorPopup.IndicateArea(affectedPlotArea);

                    Action<DragEventArgs> mouseOverCallback = area.GetMouseOverCallback(this.currentMousePosition);

                    if (mouseOverCallback != null)
                    {
                        mouseOverCallback(drgevent);
                    }
                }
                else
                {
                    this.textPopup.Hide();
                    this.areaIndicatorPopup.Hide();
                }
            }
            else
            {
                // Old popup
                drgevent.Effect = DragDropEffects.None;
                // Highlight is cleared on every move and set again only on an enabled target, so
                // exactly one target, or none, stays highlighted.
                ClearHighlight();

                TargetData tgt = GetTargetAtPoint(PointToClient(new Point(drgevent.X, drgevent.Y)));
                if (tgt != null)
                {
                    if (tgt.Enabled)
                    {
                        tgt.Highlighted = true;
                        if (Dragging != null)
                            Dragging(this, new DropTargetEventArgs(tgt, drgevent));
                    }
                }
            }

            Invalidate();
            base.OnDragOver(drgevent);
        }

        /// <summary>
        /// OnDragDrop. Overridden to hide the popup and perform the drop.
        /// </summary>
        /// <param name="drgevent">drgevent</param>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // Fade-out starts before the drop is handled. For the area, tooltips and mouse
            // position are reset before PerformDrop runs.
            HidePopup();
            base.OnDragDrop(drgevent);
            if (area != null)
            {
                this.textPopup.Hide();
                this.areaIndicatorPopup.Hide();
                this.currentMousePosition = new Point(-1, -1);
                this.area.PerformDrop(this.PointToClient(new Point(drgevent.X, drgevent.Y)), drgevent);
            }
            else
            {
                TargetData tgt = GetTargetAtPoint(PointToClient(new Point(drgevent.X, drgevent.Y)));
                if (tgt != null)
                {
                    if (tgt.Enabled)
                        if (Dropped != null)
                            Dropped(this, new DropTargetEventArgs(tgt, drgevent));
                }
            }
        }

        /// <summary>
        /// OnDragLeave. Overridden to hide popup.
        /// </summary>
        /// <param name="e">arguments</param>
        protected override void OnDragLeave(EventArgs e)
        {
            if (area != null)
            {
                this.currentMousePosition = new Point(-1, -1);
                this.textPopup.Hide();
                this.areaIndicatorPopup.Hide();
                Invalidate();
            }
            // Runs for both the area and the target list, so stale highlights do not remain after
            // the drag leaves.
            ClearHighlight();
            HidePopup();
            base.OnDragLeave(e);
        }

        #endregion

        /// <summary>
        /// Set what area our popup is using to determine what to show.
        /// </summary>
        /// <param name="area">The area to use.</param>
        public void SetArea(DropTargetArea area)
        {
            // null switches painting and drag handling back to the target list.
            // ShowPopup(Rectangle) needs a non-null area.
            this.area = area;
        }
    }
}
