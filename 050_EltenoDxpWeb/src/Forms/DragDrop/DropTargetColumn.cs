/*
 * A drop-area column that stacks rows of targets vertically and remembers the plot area it
 * affects. Each AddTarget overload opens a new row holding one target and returns the column for
 * chaining, while AddRow gives a row to fill directly. Layout positions the rows and records the
 * column bounds that DropTargetArea uses for hit-testing and for the affected-area lookup.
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
    internal sealed class DropTargetColumn : DropTargetVerticalElement {
        /// <summary>
        /// Returned by DropTargetArea.GetAffectedPlotArea when the pointer is inside this column;
        /// Rectangle.Empty when the column was created through the parameterless AddColumn.
        /// </summary>
        private readonly Rectangle affectedArea;

        private readonly List<DropTargetRow> rows;

        /// <summary>
        /// Zero-size until Layout runs.
        /// </summary>
        private Rectangle bounds;


        public DropTargetColumn(Rectangle affectedArea) {
            this.affectedArea = affectedArea;
            rows = new List<DropTargetRow>();
        }


        public Rectangle AffectedArea {
            get { return affectedArea; }
        }


        public Rectangle Bounds {
            get { return bounds; }
        }


        public DropTargetRow AddRow() {
            DropTargetRow row = new DropTargetRow();

            rows.Add(row);

            return row;
        }


        public DropTargetColumn AddTarget(Visualization visualization, String imagePath, String description,
                                          IDataAxis axis) {
            AddRow().AddTarget(visualization, imagePath, description, axis);

            return this;
        }


        public DropTargetColumn AddTarget(Visualization visualization, String imagePath, String description,
                                          IDataAxis axis, Func<bool> enabledCallback) {
            AddRow().AddTarget(visualization, imagePath, description, axis, enabledCallback);

            return this;
        }


        public DropTargetColumn AddTarget(Visualization visualization, String imagePath, String description,
                                          ExpressionColumn expressionColumn) {
            AddRow().AddTarget(visualization, imagePath, description, expressionColumn);

            return this;
        }


        /// <summary>
        /// Collects targets row by row into a new list, which fixes their numbering order within
        /// the column.
        /// </summary>
        public override IEnumerable<DropTarget> GetTargets() {
            List<DropTarget> result = new List<DropTarget>();

            foreach (DropTargetRow row in rows) {
                result.AddRange(row.GetTargets());
            }

            return result;
        }


        /// <summary>
        /// Rows after the first start 8 px above the current bottom, so they overlap. A first row
        /// of height 40 at y 0 ends at 40, the second starts at 32, and two such rows give a column
        /// 72 high. The column width is that of the widest row.
        /// </summary>
        public override Rectangle Layout(Point location) {
            bounds = new Rectangle(location, Size.Empty);

            bool first = true;

            foreach (DropTargetRow row in rows) {
                if (first) {
                    Rectangle rowBounds = row.Layout(new Point(bounds.Left, bounds.Bottom));

                    first = false;
                    bounds = Rectangle.Union(bounds, rowBounds);
                }
                else {
                    Rectangle rowBounds = row.Layout(new Point(bounds.Left, bounds.Bottom - 8));

                    bounds = Rectangle.Union(bounds, rowBounds);
                }
            }

            return bounds;
        }


        public override JsonBundle ToBundle() {
            return new JsonBundle {
                                      ["bounds"] = bounds.ToBundle(),
                                      ["rows"] = rows.Select(r => r.ToBundle()).ToArray()
                                  };
        }
    }
}
