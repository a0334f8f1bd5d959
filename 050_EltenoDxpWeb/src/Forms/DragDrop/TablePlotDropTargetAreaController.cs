/*
 * Builds the table plot's drop targets for dragged data columns. One target replaces all table
 * columns, and, when some dragged columns are not shown yet, a second appends just those. Only
 * non-hierarchy columns from the plot's own data table qualify. Both actions run in a plot
 * transaction and add each column through AddAndConfigureColumn, using the renderer registry and
 * preference manager taken from the plot's context.
 */
using System;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class TablePlotDropTargetAreaController : VisualizationDropTargetAreaController<TablePlot> {

        public TablePlotDropTargetAreaController(TablePlot visualization)
            : base(visualization) { }

        protected override void AddDataColumnDropTargets(TablePlot plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            base.AddDataColumnDropTargets(plot, area, displayText, dragEventArgs);
            var dataTable = plot.Data.DataTableReference;
            // Without a data table only the base targets are added.
            if (dataTable == null) {
                return;
            }

            // A dragged column without a table name, or from another table, is filtered out; if
            // none remain, no column targets are added.
            var columns =
                (from c in DropTargetArea.GetDataColumns(plot, dragEventArgs)
                 where !c.IsHierarchyColumn
                 where (c.QualifiedName.HasTableName && c.QualifiedName.TableName == dataTable.Name)
                 select c).ToList();
            if (columns.Count > 0) {
                // Both services are looked up once while the area is populated and are captured by
                // both drop actions.
                var valueRendererRegistry = plot.Context.GetService<ValueRendererRegistry>();
                var preferenceManager = plot.Context.GetService<PreferenceManager>();

                //Local function to avoid instances of DelegateExpressionFunction in validation tests
                void SetColumns(JsonBundle args) {
                    plot.Transactions.ExecuteTransaction(delegate () {
                        plot.TableColumns.Clear();
                        foreach (var column in columns) {
                            plot.AddAndConfigureColumn(valueRendererRegistry, preferenceManager, column);
                        }
                    });
                }

                var existingColumnNames = new Set<Dxp.Data.Expressions.QualifiedName>(
                    (from c in plot.TableColumns select c.DataColumn).Select(dc => dc.QualifiedName));
                // Keeps dragged columns that the table contains by name and that are not shown
                // yet. With A shown and A, B dragged, only B remains.
                var namesOfNewColumns = (from c in columns
                    where dataTable.ContainsColumn(c.Name) && !existingColumnNames.Contains(c.QualifiedName)
                    select c).ToList();

                //Local function to avoid instances of DelegateExpressionFunction in validation tests
                void AddColumns(JsonBundle args) {
                    plot.Transactions.ExecuteTransaction(delegate () {
                        foreach (var column in namesOfNewColumns) {
                            // The column is read again from the data table by name before it is
                            // added and configured.
                            plot.AddAndConfigureColumn(valueRendererRegistry, preferenceManager,
                                dataTable.Columns[column.Name]);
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
                            (Action<JsonBundle>)AddColumns);
                }
            }
        }
    }
}
