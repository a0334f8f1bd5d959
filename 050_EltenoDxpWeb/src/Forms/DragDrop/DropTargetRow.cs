/*
 * A horizontal row of drop targets inside a column. The public AddTarget overloads all end in the
 * five-argument one, which stores a DropTarget with its drop, enabled and mouse-over callbacks.
 * The visualization-based overloads first wrap an axis or expression column in an expression
 * adapter and turn it into a drop callback. Layout places the targets left to right and returns
 * their combined bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
	[DoNotUseOutsideAssembly]
    internal sealed class DropTargetRow {
        /// <summary>
        /// Kept in insertion order, which is also the left-to-right order and the numbering order.
        /// </summary>
        private readonly List<DropTarget> dropTargets = new List<DropTarget>();


        public DropTargetRow AddTarget(Visualization visualization, String imagePath, String description,
                                       IDataAxis axis, Func<bool> enabledCallback = null) {
            return AddTarget(visualization, imagePath, description,
                             new PlotAxisExpressionAdapter(axis), enabledCallback);
        }


        public DropTargetRow AddTarget(Visualization visualization, String imagePath, String description,
                                       ExpressionColumn expressionColumn) {
            return AddTarget(visualization, imagePath, description,
                             new PlotColumnExpressionAdapter(expressionColumn, false, false));
        }


        /// <summary>
        /// Adds a target without an enabled callback or a mouse-over callback; both are passed on
        /// as null.
        /// </summary>
        public DropTargetRow AddTarget(String imagePath, string description,
                                       Action<JsonBundle> onDropCallback) {
            return AddTarget(imagePath, description, onDropCallback, null);
        }

        public DropTargetRow AddTarget(String imagePath, string description,
                                       Action<JsonBundle> onDropCallback, Func<bool> enabledCallback) {
            return AddTarget(imagePath, description, onDropCallback, enabledCallback, null);
        }

        public DropTargetRow AddTarget(String imagePath, string description,
                                       Action<JsonBundle> onDropCallback, Func<bool> enabledCallback, Action<JsonBundle> onMouseOverCallback) {
            dropTargets.Add(new DropTarget(imagePath, description, onDropCallback, enabledCallback, onMouseOverCallback));

            return this;
        }


        /// <summary>
        /// Hands out the list itself rather than a copy.
        /// </summary>
        public IEnumerable<DropTarget> GetTargets() {
            return dropTargets;
        }


        /// <summary>
        /// Each target starts at the right edge of those before it, at the row's top; the row
        /// height is that of the tallest target.
        /// </summary>
        public Rectangle Layout(Point rowLocation) {
            Rectangle rowBounds = new Rectangle(rowLocation, Size.Empty);

            foreach (DropTarget target in dropTargets) {
                target.Layout(new Point(rowBounds.Right, rowBounds.Top));
                rowBounds = Rectangle.Union(rowBounds, target.Bounds);
            }

            return rowBounds;
        }


        public JsonBundle ToBundle() {
            return new JsonBundle {
                                      ["targets"] = dropTargets.Select(t => t.ToBundle()).ToArray()
                                  };
        }


        /// <summary>
        /// Binds the visualization and adapter into the drop callback, so a drop calls
        /// DropTarget.PerformDrop with them and the payload.
        /// </summary>
        private DropTargetRow AddTarget(Visualization visualization, String imagePath, String description,
                                        IExpressionAdapter expressionAdapter, Func<bool> enabledCallback = null) {
            return AddTarget(imagePath, description,
                             dragEventArgs => DropTarget.PerformDrop(visualization, expressionAdapter, dragEventArgs), enabledCallback);
        }
    }
}
