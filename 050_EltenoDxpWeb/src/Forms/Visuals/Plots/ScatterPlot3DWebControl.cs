/*
 * Handles client input for a 3D scatter plot view. ScatterPlot3DWebView routes drag starts,
 * scroll-wheel events and all other methods. A right-button drag with Ctrl or Shift creates a
 * NavigationController. On each drag event it picks an orbit or a zoom sub-operation from the
 * modifier keys held at that moment. Camera and marker-size changes run inside sticky
 * transactions, and each kind of change passes its own GUID key on every call. The panel height,
 * derived from the view height and trellis row count, scales mouse movement into orbit angles and
 * dolly distances.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using System;
using System.Drawing;
using Elteno.Dxp.Web.Controls;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// Controls a <see cref="ScatterPlot3D"/> in the web client.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ScatterPlot3DWebControl : WebViewControl<ScatterPlot3D, ScatterPlot3DUnsupportedWebView>
    {
        public ScatterPlot3DWebControl(ScatterPlot3D model) : base(model)
        {
        }
    }

    internal sealed class ScatterPlot3DWebView : CanvasWebView<ScatterPlot3D>
    {
        /// <summary>
        /// Created once per view, so every wheel zoom and every Ctrl+wheel marker step passes the
        /// same key to its sticky transaction.
        /// </summary>
        private readonly Guid mouseWheelZoomStickyGuid = Guid.NewGuid();
        private readonly Guid markerSizeStickyGuid = Guid.NewGuid();

        public ScatterPlot3DWebView(ScatterPlot3D plot) : base(plot)
        {
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            // Method names are compared case-insensitively here, unlike the ordinal matching in
            // ScatterLayerPropertiesButton.
            if ("DragBegin".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                JsonBundle bundle = JsonBundle.Deserialize(args);
                Point startingPoint = new Point(bundle.GetInt("x", 0), bundle.GetInt("y", 0));
                int button = bundle.GetInt("which", 0);
                bool ctrl = bundle.GetBool("ctrlKey", false);
                bool shift = bundle.GetBool("shiftKey", false);
                // Button 3 with Ctrl or Shift starts navigation. Any DragBegin returns without
                // reaching the base handler, even when no drag operation is created.
                if (button == 3 && ((ctrl || shift)))// Right Button exclusively
                {
                    // Height of one trellis row, e.g. a 600 px view with 3 rows gives 200.
                    // Math.Max keeps the divisor at least 1 when the row count is 0.
                    int panelHeight = Size.Height / Math.Max(1, Model.Trellis.GetRowCount());
                    CurrentDragOperation = new NavigationController(Model.Camera, panelHeight, startingPoint);
                }
                return;
            }
            else if ("ScrollWheel".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                bool handled = false;
                // handled becomes true only if the callback runs and the trellis has exactly one
                // page. Otherwise the wheel event falls through to the base handler.
                TryExecuteOnRenderResult((result) =>
                {
                    if (Model.Trellis.PageCount == 1)
                    {
                        handled = true;
                        this.HandleZoom(args);
                    }
                });
                if (handled)
                {
                    return;
                }
            }

            base.InvokeModifyImpl(method, args);
        }
        
        /// <summary>
        /// Ctrl+wheel steps the marker size and a plain wheel dollies the camera. For example, a
        /// scrollWheelY of 10 gives a marker step of -1 or a dolly amount of -0.5, so positive
        /// deltas shrink markers.
        /// </summary>
        private void HandleZoom(string args)
        {
            JsonBundle bundle = JsonBundle.Deserialize(args);
            bool ctrl = bundle.GetBool("ctrlKey", false);
            double delta = bundle.GetDouble("scrollWheelY", 0);
            if (ctrl)
            {
                this.StepMarkerSize(-0.1 * delta);
            }
            else
            {
                this.Model.Camera.Dolly(this.mouseWheelZoomStickyGuid, -0.05 * delta);
            }
        }

        /// <summary>
        /// Changes the marker size by a <paramref name="step"/>.<br/> Marker sizes are in the range [0; 100].
        /// </summary>
        /// <param name="step">The amount to change.</param>
        private void StepMarkerSize(double step)
        {
            // Clamps the result to [0, 100]: size 99.5 with step 1 gives 100, and size 0.3 with
            // step -1 gives 0.
            Model.Transactions.ExecuteStickyTransaction(this.markerSizeStickyGuid, () =>
            {
                float newSize = (float)Math.Max(0, Math.Min(100, Model.MarkerSize + step));
                Model.MarkerSize = newSize;
            });
        }

        /// <summary>
        /// Snapshots the camera when the drag starts so Cancel can restore it. It passes one sticky
        /// key to every orbit or zoom sub-operation created during this drag. Drag and EndDrag
        /// re-evaluate the modifier keys on every event before delegating.
        /// </summary>
        [DoNotUseOutsideAssembly]
        private class NavigationController : DragOperation
        {
            private readonly Camera camera;
            private readonly Tuple3D cameraStartDirection;
            private readonly Tuple3D cameraStartPosition;
            private readonly Tuple3D cameraStartUpDirection;
            private readonly int panelHeight;
            private readonly Guid stickyGuid;
            private DragOperation currentOperation;

            public NavigationController(Camera camera, int panelHeight, Point startingPoint)
                : base(startingPoint)
            {
                this.camera = camera;
                this.panelHeight = panelHeight;
                this.stickyGuid = Guid.NewGuid();
                this.cameraStartPosition = camera.Position;
                this.cameraStartDirection = camera.Direction;
                this.cameraStartUpDirection = camera.UpDirection;
            }

            public override void Cancel()
            {
                // Restores all three camera vectors from the snapshot taken at drag start. Any
                // orbit or zoom applied during the drag is discarded.
                this.camera.Position = cameraStartPosition;
                this.camera.Direction = cameraStartDirection;
                this.camera.UpDirection = cameraStartUpDirection;
            }

            public override void Drag(DragArgs args)
            {
                UpdateCurrentController(args);
                this.currentOperation.Drag(args);
            }

            public override void EndDrag(DragArgs args)
            {
                UpdateCurrentController(args);
                this.currentOperation.EndDrag(args);
            }

            private void UpdateCurrentController(DragArgs args)
            {
                if (args.Ctrl)
                {
                    if (!(this.currentOperation is Orbit3DNavigationController))
                    {
                        // A new sub-operation starts from the current point and the current camera
                        // state. Switching between Ctrl and Shift mid-drag therefore continues
                        // from where the camera is, instead of jumping back.
                        this.currentOperation = new Orbit3DNavigationController(this.camera, panelHeight, this.stickyGuid, args.Point);
                    }
                }
                else if (args.Shift)
                {
                    if (!(this.currentOperation is Zoom3DNavigationController))
                    {
                        this.currentOperation = new Zoom3DNavigationController(this.camera, panelHeight, this.stickyGuid, args.Point);
                    }
                }
                else
                {
                    // With no modifier held, a fresh plain DragOperation replaces the current one
                    // on every event, so the camera stops moving until Ctrl or Shift is pressed
                    // again.
                    this.currentOperation = new DragOperation(args.Point);
                }
            }
        }

        /// <summary>
        /// Recomputes the orbit from the camera state captured at construction on every Drag. The
        /// result depends only on the total mouse offset from the starting point, not on the number
        /// of events.
        /// </summary>
        [DoNotUseOutsideAssembly]
        private class Orbit3DNavigationController : DragOperation
        {
            private readonly Camera camera;

            private readonly Vector3D cameraStartDirection;

            private readonly Point3D cameraStartPosition;

            private readonly Vector3D cameraStartUpDirection;

            private readonly int panelHeight;

            private Guid stickyGuid;

            public Orbit3DNavigationController(Camera camera, int panelHeight, Guid stickyGuid, Point point) : base(point)
            {
                this.camera = camera;
                this.stickyGuid = stickyGuid;
                this.panelHeight = panelHeight;
                this.cameraStartPosition = this.camera.Position.AsPoint3D();
                this.cameraStartDirection = this.camera.Direction.AsVector3D();
                this.cameraStartUpDirection = this.camera.UpDirection.AsVector3D();
            }

            public override void Drag(DragArgs args)
            {
                base.Drag(args);
                // With an empty key nothing is changed.
                if (this.stickyGuid != Guid.Empty)
                {
                    this.camera.Transactions.ExecuteStickyTransaction(this.stickyGuid, () =>
                    {
                        Point3D position = this.cameraStartPosition;
                        Vector3D direction = this.cameraStartDirection;
                        Vector3D upDirection = this.cameraStartUpDirection;

                        // Offsets are relative to panel height, e.g. 50 px right with panelHeight
                        // 200 gives -0.25, passed to Orbit as -90. Moving right or down gives
                        // negative values.
                        double yawDiffRel = (-(args.Point.X - StartingPoint.X)) / (double)this.panelHeight;
                        double pitchDiffRel = (-(args.Point.Y - StartingPoint.Y)) / (double)this.panelHeight;
                        Camera.Orbit(yawDiffRel * 360, pitchDiffRel * 360, ref position, ref direction, ref upDirection);

                        this.camera.Position = new Tuple3D(position);
                        this.camera.Direction = new Tuple3D(direction);
                        this.camera.UpDirection = new Tuple3D(upDirection);
                    });
                }
            }
        }

        /// <summary>
        /// Like the orbit controller, recomputes the camera position from the start position on
        /// each Drag rather than accumulating steps.
        /// </summary>
        [DoNotUseOutsideAssembly]
        private class Zoom3DNavigationController : DragOperation
        {
            private readonly Camera camera;

            private readonly Point3D cameraStartPosition;

            private readonly int panelHeight;

            private readonly Guid stickyGuid;

            public Zoom3DNavigationController(Camera camera, int panelHeight, Guid stickyGuid, Point startingPoint)
                : base(startingPoint)
            {
                this.camera = camera;
                this.stickyGuid = stickyGuid;
                this.panelHeight = panelHeight;
                this.cameraStartPosition = this.camera.Position.AsPoint3D();
            }

            public override void Drag(DragArgs args)
            {
                if (this.stickyGuid != Guid.Empty)
                {
                    this.camera.Transactions.ExecuteStickyTransaction(this.stickyGuid, () =>
                    {
                        Point3D position = this.cameraStartPosition;
                        DollyCamera(this.StartingPoint, args.Point, this.panelHeight, ref position);
                        this.camera.Position = new Tuple3D(position);
                    });
                }
            }

            internal static void DollyCamera(Point startingPoint, Point currentPoint, int panelHeight, ref Point3D cameraPosition)
            {
                // Upward movement gives a positive ratio. For example, 50 px up with panelHeight
                // 200 gives 0.25, which is multiplied by 3 to pass 0.75 to Dolly.
                float dyR = (float)(-(currentPoint.Y - startingPoint.Y)) / (float)panelHeight;

                const float unitDistancePerQuarterOfViewportHeight = 3f;
                Camera.Dolly(dyR * unitDistancePerQuarterOfViewportHeight, ref cameraPosition);
            }
        }
    }
}
