/*
 * Builds the summary table's drop targets for dragged data columns and for dragged expressions
 * used as categories. Dragged columns get a target that replaces the table's columns and, when
 * some are not shown yet, one that appends just those. Dragged expressions get a target that sets
 * the category axis to them and one that adds them to the current category expression. Each action
 * changes the plot in one transaction. No category target is offered if any dragged expression has
 * a post-aggregate part.
 */
using System;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class SummaryTableDropTargetAreaController : VisualizationDropTargetAreaController<SummaryTable> {

        public SummaryTableDropTargetAreaController(SummaryTable visualization)
            : base(visualization) { }

        protected override void AddDataColumnDropTargets(SummaryTable plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            base.AddDataColumnDropTargets(plot, area, displayText, dragEventArgs);
            var dataTable = plot.Data.DataTableReference;
            // Without a data table the method stops after the base targets, so no column or
            // category targets are added.
            if (dataTable == null) {
                return;
            }

            var columns = DropTargetArea.GetDataColumns(plot, dragEventArgs);
            if (columns.Count > 0) {
                //Local function to avoid instances of DelegateExpressionFunction in validation tests

                void SetColumns(JsonBundle args) {
                    plot.Transactions.ExecuteTransaction(delegate () {
                        plot.Columns.Clear();
                        foreach (DataColumn column in columns) {
                            plot.Columns.AddNew(column);
                        }
                    });
                }

                // The names already shown are collected when the area is populated, not when the
                // drop happens.
                var existingColumnNames = new Set<Dxp.Data.Expressions.QualifiedName>(
                    from c in plot.Columns select c.DataColumn.QualifiedName);
                // For example, with A and B shown and A, C and D dragged, this holds C and D. If
                // every dragged column is already shown, the list is empty and only the set target
                // appears.
                var namesOfNewColumns =
                    (from c in columns where !existingColumnNames.Contains(c.QualifiedName) select c).ToList();

                //Local function to avoid instances of DelegateExpressionFunction in validation tests
                void addColumns(JsonBundle args) {
                    plot.Transactions.ExecuteTransaction(delegate () {
                        foreach (DataColumn qualifiedName in namesOfNewColumns) {
                            // Each column is looked up again in the data table by its name, rather
                            // than adding the dragged column object itself.
                            plot.Columns.AddNew(dataTable.Columns[qualifiedName.Name]);
                        }
                    });
                }

                area.AddColumn().AddRow()
                    .AddTarget(
                                "Images/DropTargets/1.Add-Column-And--2.Summary-Table-Column.svg",
                                Localization.Format(WebControlResources.DropTargetDescriptionSetColumns, String.Join(", ", (from dc in columns select dc.Name))),
                                (Action<JsonBundle>)SetColumns);

                if (namesOfNewColumns.Count > 0) {
                    //Add buttons for adding new columns
                    area.AddColumn().AddRow()
                        .AddTarget(
                            "Images/DropTargets/AddTable-Column.svg",
                            Localization.Format(WebControlResources.DropTargetDescriptionAddColumns, String.Join(", ", from qn in namesOfNewColumns select qn.Name)),
                            (Action<JsonBundle>)addColumns);
                }
            }

            var expressions = DropTargetArea.GetExpressions(dragEventArgs);
            foreach (var expression in expressions) {
                var plotExpressionBeingDropped = PlotExpressionParsed.Create(expression, plot);
                // A single dragged expression with a post-aggregate axis part ends the method, so
                // no category target is added for the whole drag, though any column targets above
                // remain.
                if (plotExpressionBeingDropped.AxisExpressions.Any(aep => aep.HasPostAggregateExpression)) {
                    //The summary table does not support post aggregate expressions in the category axis.
                    return;
                }
            }

            if (expressions.Count > 0) {
                // Makes a drop action that starts from the seed and calls Add once for each parsed
                // dragged expression, in drag order, then assigns the result to the category axis.
                // The set target uses EmptyCategorical as its seed. Dragging Y and Z onto a seed
                // of X folds X with Y, then with Z.
                Func<PlotExpressionParsed, Action<JsonBundle>> categoryDropAction = seed =>
                    args => {
                        plot.Transactions.ExecuteTransaction(delegate () {
                            plot.CategoryAxis.PlotExpression =
                                expressions.Select(
                                    expression => PlotExpressionParsed.Create(expression, plot)).Aggregate(
                                    seed, (current, axisExpression) => current.Add(axisExpression));
                        });
                    };

                //Add buttons for adding categories
                area.AddColumn().AddRow()
                    .AddTarget(
                                "Images/DropTargets/Summary-Table-Categorize.svg",
                                Localization.Format(WebControlResources.DropTargetDescriptionSetCategories, String.Join(", ", expressions)),
                                categoryDropAction(PlotExpressionParsed.EmptyCategorical));

                // The seed is the category expression read now, while the target is built, so the
                // append starts from the categories present at population time.
                area.AddColumn().AddRow()
                    .AddTarget(
                                "Images/DropTargets/Summary-TableAdd-Category.svg",
                                Localization.Format(WebControlResources.DropTargetDescriptionAddCategories, String.Join(", ", expressions)),
                                categoryDropAction(plot.CategoryAxis.PlotExpression));
            }
        }
    }
}
