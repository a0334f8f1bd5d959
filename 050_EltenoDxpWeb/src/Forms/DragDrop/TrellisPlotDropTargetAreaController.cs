/*
 * Builds the drop targets shown while something is dragged over a visualization.
 * PopulateDropTargetArea first requires the node to be the expected visualization type and to have
 * a data table. If the drag carries no columns and no expressions, it offers a tag target and a
 * configurable-property target. Otherwise PopulateColumnDropTargets works out a label, calls the
 * overridable AddDataColumnDropTargets, and adds a remove-from-axis target. The trellis subclass
 * seals that hook: it calls the base hook, then AddDropTargetsForPlotSpecificAxes, then adds row,
 * column and panel trellis targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Configuration;
// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.DragDrop
{
    /// <summary>
    /// Provides more fine-grained control of the drop targets area of trellis plots.
    /// </summary>
    internal class TrellisPlotDropTargetAreaController<T> : VisualizationDropTargetAreaController<T>
        where T : TrellisVisualization
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrellisPlotDropTargetAreaController{T}"/> class.
        /// </summary>
        /// <param name="visualization"></param>
        public TrellisPlotDropTargetAreaController(T visualization) : base(visualization)
        {
        }

        /// <inheritdoc />
        protected sealed override void AddDataColumnDropTargets(T visualization, DropTargetArea area,
            string displayText, JsonBundle dragEventArgs)
        {
            // The base hook runs first, and the plot-specific axes come next, so those targets
            // take columns in the area before the three trellis targets.
            base.AddDataColumnDropTargets(visualization, area, displayText, dragEventArgs);
            AddDropTargetsForPlotSpecificAxes(visualization, area, displayText, dragEventArgs);
            var trellis = visualization.Trellis;

            // Builds one drop action per trellis axis; the returned action runs only when the user
            // drops on that target.
            Func<IDataAxis, Action<JsonBundle>> replaceTrellisAction = (axis) => (args) =>
            {
                trellis.Transactions.ExecuteTransaction(() =>
                {
                    // A drop on the panel axis selects panel mode; a drop on the row or column
                    // axis selects the rows/columns mode.
                    var trellisMode = axis == trellis.PanelAxis ? TrellisMode.Panels : TrellisMode.RowsColumns;
                    // Only a switch from panels to rows/columns clears the row, column and page
                    // axes, so the new layout starts from the dropped data alone.
                    if (trellis.TrellisMode == TrellisMode.Panels && trellisMode == TrellisMode.RowsColumns)
                    {
                        trellis.RowAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
                        trellis.ColumnAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
                        trellis.PageAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
                    }

                    // The drop is applied before the mode changes, and both steps sit in one
                    // transaction so they are committed together.
                    DropTarget.PerformDrop(visualization, new PlotAxisExpressionAdapter(axis), args);
                    trellis.TrellisMode = trellisMode;
                });
            };
            // Shared by all three trellis targets; it reads the dragEventArgs captured from this
            // population call.
            Func<bool> enabledCallback = () =>
            {
                var dataColumns = DropTargetArea.GetDataColumns(visualization, dragEventArgs);
                // When no column list is available, the target stays enabled.
                if (dataColumns != null)
                {
                    //disable dropping datacolumns from another table
                    if (dataColumns.Any(c => visualization.Data.DataTableReference != c.Context.GetAncestor<DataTable>()))
                    {
                        return false;
                    }

                    // Binary columns cannot be used as trellis categories, so the target is
                    // disabled.
                    if (dataColumns.Any(c => c.DataType == DataType.Binary))
                    {
                        return false;
                    }

                    var expressions = DropTargetArea.GetExpressions(dragEventArgs);
                    if (expressions.Count > 0)
                    {
                        foreach (var expression in expressions)
                        {
                            var parsed = PlotExpressionParsed.Create(expression, visualization);
                            // An expression is rejected when it has exactly one axis expression
                            // that has a post-aggregate part and names no qualified column. This
                            // check only runs when the column list is not null.
                            if (parsed.AxisExpressions.Count == 1 && parsed.AxisExpressions[0].HasPostAggregateExpression && parsed.AxisExpressions[0].ColumnNamesQualified.Count == 0)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            };

            // Each call adds a separate column and row, so the three trellis targets appear side
            // by side in call order.
            Action<IDataAxis, string, string> addAxisTarget = (axis, imagePath, descriptionFormat) =>
                area.AddColumn().AddRow().AddTarget(imagePath,
                    Localization.Format(descriptionFormat, displayText),
                    replaceTrellisAction(axis), enabledCallback);


            addAxisTarget(trellis.RowAxis, "Images/DropTargets/Trellis-Vertical.svg",
                WebControlResources.DropTargetDescriptionVerticalTrellisAxis);
            addAxisTarget(trellis.ColumnAxis, "Images/DropTargets/Trellis-Horizontal.svg",
                WebControlResources.DropTargetDescriptionHorizontalTrellisAxis);
            addAxisTarget(trellis.PanelAxis, "Images/DropTargets/Trellis-Pannels.svg",
                WebControlResources.DropTargetDescriptionPanelTrellisAxis);
            
        }

        /// <summary>
        /// Adds drop targets for plot-specific axes of a Trellis Plot.
        /// </summary>
        protected virtual void AddDropTargetsForPlotSpecificAxes(T plot, DropTargetArea area,
            string displayText, JsonBundle dragEventArgs)
        {
        }
    }

    /// <summary>
    /// Provides more fine-grained control of the drop targets area of visualizations.
    /// </summary>
    internal abstract class VisualizationDropTargetAreaController<T> : DropTargetAreaController
        where T : Visualization
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationDropTargetAreaController{T}"/> class.
        /// </summary>
        /// <param name="visualization"></param>
        protected VisualizationDropTargetAreaController(T visualization)
        {
            // The argument is only checked for null and is not kept; later work uses the model
            // passed to PopulateDropTargetArea.
            Robustness.ValidateArgumentNotNull(nameof(visualization), visualization);
        }

        /// <inheritdoc />
        public override void PopulateDropTargetArea(DocumentNode model, JsonBundle dragEventArgs, DropTargetArea area,
            IWebAnalysis webAnalysis)
        {
            // Base targets are always added, even when the checks below return early.
            base.PopulateDropTargetArea(model, dragEventArgs, area, webAnalysis);

            // If the document node is not the expected visualization, return without modifying area further.
            if (!(model is T visualization))
            {
                // Nodes of other types get only the base targets.
                return;
            }

            // Without a data table, no tag, property or column targets are added.
            if (visualization.Data.DataTableReference == null)
            {
                return;
            }

            var expressions = DropTargetArea.GetExpressions(dragEventArgs);
            var dataColumns = DropTargetArea.GetDataColumns(visualization, dragEventArgs);
            // Here nothing dragged is column-like, so only a tag or a property setting can be
            // dropped.
            if (dataColumns.Count == 0 && expressions.Count == 0)
            {
                // On success this yields the tag name, its tag collection and the table that owns
                // it, which the drop action uses later.
                if (DropTargetArea.TryGetTag(dragEventArgs, out var tagName, out var tagCollectionName, out var tableName))
                {
                    area.AddColumn().AddRow().AddTarget("Images/DropTargets/Tag.svg",
                        Localization.FormatInvariant(WebControlResources.DropTargetDescriptionTagMarkedDataWithTagName, tagName),
                        args =>
                        {
                            // The tags column and the marking are looked up at drop time, not when
                            // the area is built.
                            var dataManager = model.Context.GetAncestor<Document>().Data;
                            var tagsColumn = dataManager.Tables[tableName].Columns[tagCollectionName].As<TagsColumn>();
                            var marking = dataManager.Context.GetService<Document>().PageManager.ActiveMarking;
                            // With no active marking there is nothing to tag, so the drop does
                            // nothing.
                            if (marking == null)
                            {
                                return;
                            }

                            // The client-side dialog is opened with true when the tag overlaps
                            // existing tags in the marked rows, and with false otherwise.
                            if (tagsColumn.IntersectsExistingTags(tagName, marking))
                            {
                                area.Update("Elteno.Application.TagPanel.InitializeAttachTagDialog(true);");
                                return;
                            }

                            area.Update("Elteno.Application.TagPanel.InitializeAttachTagDialog(false);");
                        });
                }
                // Added whether or not a tag target was added, so both targets can appear
                // together.
                AddConfigurePropertyDropTarget(visualization, dragEventArgs, area);
                // Returning here skips the column targets, which would have nothing to describe.
                return;
            }

            PopulateColumnDropTargets(dragEventArgs, area, visualization, dataColumns, expressions);
        }

        /// <summary>
        /// Adds a drop target that applies dragged settings to a configurable property.
        /// </summary>
        private static void AddConfigurePropertyDropTarget(T visualization, JsonBundle dragEventArgs, DropTargetArea area)
        {
            // Drags that carry no "configuration" bundle add no property target.
            var configurationBundle = dragEventArgs.GetBundle("configuration");
            if (configurationBundle == null)
            {
                return;
            }

            // Defaults to null when the bundle has no id.
            var multiSelectId = configurationBundle.GetString("cardMultiSelectId", null);

            // Takes the first configurable node that owns a property with an ordinal match on
            // MultiSelectId; the next line picks that property from the same node.
            var layer = visualization.GetConfigurableNodes().FirstOrDefault(l => l.GetConfigurableProperties().Any(p => p.Item1.MultiSelectId.EqualsOrdinal(multiSelectId)));
            var configurableProperty = layer?.GetConfigurableProperties().FirstOrDefault(p => p.Item1.MultiSelectId.EqualsOrdinal(multiSelectId));

            if (configurableProperty == null)
            {
                return;
            }
            area.AddColumn().AddRow().AddTarget("Images/Application/properties.svg", Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_VisualizationDropTarget_Tooltip,
                a =>
                {
                    // The settings are serialized only when the drop happens, from the bundle
                    // captured while the area was built.
                    var settings = configurationBundle.GetBundle("settings").ToJson();
                    // The property is passed together with its node's icon identifier so that the
                    // change is logged as a drag-and-drop user action.
                    ConfigurablePropertyWebView.SetWithUserActionLogging(
                        new[] { (configurableProperty.Value.Item1, layer.Metadata.IconIdentifier) },
                        () => {
                            // Applying the settings inside a visualization transaction makes the
                            // change a single step.
                            visualization.Transactions.ExecuteTransaction(() => configurableProperty.Value.Item1.Set(settings));
                        },
                        new SettingsWithUserAction(UserActionOperation.DragDrop, 0, settings));
                });
        }

        /// <summary>
        /// Adds drop targets for data tables, columns, etc.
        /// </summary>
        protected virtual void AddDataColumnDropTargets(T visualization, DropTargetArea area,
            string displayText, JsonBundle dragEventArgs)
        {
        }

        /// <summary>
        /// Adds the column and expression drop targets.
        /// </summary>
        /// <param name="dragEventArgs"></param>
        /// <param name="area"></param>
        /// <param name="visualization"></param>
        /// <param name="dataColumns"></param>
        /// <param name="expressions"></param>
        private void PopulateColumnDropTargets(JsonBundle dragEventArgs, DropTargetArea area,
            T visualization, IList<DataColumn> dataColumns, IList<string> expressions)
        {
            // At least one of the two lists is non-empty here, so displayText is always set before
            // the hook call below.
            string displayText = null;
            if (dataColumns.Count > 0)
            {
                // For example, one column named Sales gives "'Sales'", while two or more columns
                // give the generic columns text.
                displayText = dataColumns.Count == 1 ? $"'{dataColumns[0].Name}'" : WebControlResources.DropTargetDescription_ColumnsText;
            }

            if (expressions.Count > 0)
            {
                if (expressions.Count == 1)
                {
                    var parsed = PlotExpressionParsed.Create(expressions[0], visualization);
                    // A single valid expression with an alias replaces the column label; for
                    // example, alias Total gives "'Total'".
                    if (parsed.IsValid && parsed.IsSingle && parsed.AxisExpressions[0].Alias != null)
                    {
                        displayText = $"'{parsed.AxisExpressions[0].Alias}'";
                    }
                }

                // The generic expression text is used only when neither a column label nor an
                // alias was found.
                if (displayText == null)
                {
                    displayText = expressions.Count == 1
                        ? WebControlResources.DropTargetDescription_ExpressionText
                        : WebControlResources.DropTargetDescription_ExpressionsText;
                }
            }

            area.Enabled = true; // Ensure the area is enabled in case the document string for some reason is not set to Default.

            // Subclasses add their axis targets here, before the remove target, so the remove
            // target takes the last column.
            AddDataColumnDropTargets(visualization, area, displayText, dragEventArgs);

            // Options to remove expression if drag and drop within the same visual.
            if (DropTargetArea.TryGetDraggedAxisExpression(visualization, dragEventArgs, out var expressionAdapter, out var expressionIndex))
            {
                // Removes the expression at the dragged index from the axis it was dragged from,
                // which lets a drag inside the same visual take a column off its axis.
                void OnRemoveExpressionClicked(JsonBundle args) => expressionAdapter.RemoveExpression(expressionIndex);
                area.AddColumn().AddRow().AddTarget("Images/DropTargets/Remove-Column-From-Axis.svg",
                    Localization.FormatInvariant(WebControlResources.DropTargetDescriptionRemoveColumnFromAxis, displayText), OnRemoveExpressionClicked);
            }
        }
    }
}
