/*
 * Builds the parallel coordinate plot's drop targets: one target that turns the dragged
 * expressions into plot columns, plus a color-by target. The column target's action runs inside a
 * plot transaction. With the shift key held, it appends only the expressions that have no matching
 * column yet. Otherwise it clears the column list and rebuilds it in drag order. The color target
 * comes from the area's add-axis factory.
 */
using System;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {

    internal class ParallelCoordinatePlotDropTargetAreaController : TrellisPlotDropTargetAreaController<ParallelCoordinatePlot> {

        public ParallelCoordinatePlotDropTargetAreaController(ParallelCoordinatePlot visualization)
            : base(visualization) { }

        protected override void AddDropTargetsForPlotSpecificAxes(ParallelCoordinatePlot plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            // Starts as a no-op, so the column target is still added when nothing usable is
            // dragged; it is replaced only when expressions exist.
            Action<JsonBundle> onDrop = args => { };
            var expressions = DropTarget.GetDragExpressions(dragEventArgs, plot.Data.DataTableReference);
            // One expression not allowed on a continuous axis disables the whole target; for
            // example, one such expression among three disables it.
            var enabled = !expressions.AxisExpressions.Any(e => e.IsSimpleExpressionNotAllowedOnContinuousAxis);
            if (!expressions.IsEmpty) {
                //Local function to avoid instances of DelegateExpressionFunction in validation tests
                void columnDropAction(JsonBundle args) {
                    bool isShiftKeyPressed =
                            (args.GetBundle("modifierKeys")?.GetBool("shift") ?? false);

                    if (isShiftKeyPressed) {
                        foreach (var axisExpression in expressions.AxisExpressions) {
                            bool exists = false;
                            foreach (ParallelCoordinatePlotColumn parallelCoordinatePlotColumn in plot.Columns) {
                                 // Columns added earlier in this loop are in plot.Columns too, so
                                 // an expression dragged twice with shift held is added at most
                                 // once.
                                 if (parallelCoordinatePlotColumn.InternalExpression.IsEqualTo(axisExpression, true, false)) {
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists) {
                                AddPlotColumn(plot, axisExpression);
                            }
                        }
                    } else {
                        plot.Columns.Clear();
                        foreach (var axisExpression in expressions.AxisExpressions) {
                            AddPlotColumn(plot, axisExpression);
                        }
                    }
                }
                onDrop = (args) => plot.Transactions.ExecuteTransaction(() => columnDropAction(args));
            }
            area.AddColumn().AddRow().AddTarget("Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg", Localization.Format(WebControlResources.DropTargetDescriptionPcpMeasureColumn, expressions.GetDisplayString((System.Collections.Generic.IDictionary<string, string>)null)), onDrop, () => enabled);
            var method = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);
            method(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
        }

        /// <summary>
        /// The column is added to the plot before PlotHeuristics.ChangeColumnExpression is called
        /// on it with the same expression.
        /// </summary>
        private static void AddPlotColumn(ParallelCoordinatePlot plot, AxisExpressionParsed expression) {
            var column = new ParallelCoordinatePlotColumn(expression);
            plot.Columns.Add(column);
            PlotHeuristics.ChangeColumnExpression(column, expression);
        }

    }
}
