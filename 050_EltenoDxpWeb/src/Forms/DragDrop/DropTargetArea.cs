/*
 * Builds the strip of drop targets shown while something is dragged onto a visualization, and
 * later carries out the chosen drop. Controllers append columns and separators and fill the
 * columns with rows of targets, often through the Create...Method factories, which also decide
 * whether each target is enabled for the dragged data. ToBundle lays everything out left to right,
 * numbers the targets from 1 in column, row and target order, and serializes the result.
 * PerformDrop finds a target by that number, so it needs ToBundle to have run on an area populated
 * the same way. The static helpers read pieces of the drag payload bundle.
 */
using Elteno.Dxp.Framework.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using DragEventArgs = Elteno.Dxp.Json.JsonBundle;
namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class DropTargetArea {
        /// <summary>
        /// Columns and separators in left-to-right order; targets are laid out, numbered and
        /// hit-tested in this order.
        /// </summary>
        private readonly List<DropTargetVerticalElement> verticalElements;

        /// <summary>
        /// Union of all element bounds, recomputed by Layout; Size is zero until Layout runs.
        /// </summary>
        private Rectangle bounds;

        /// <summary>
        /// Effect that GetDragDropEffect reports over an enabled target; stays None unless
        /// SetDropEffects is called.
        /// </summary>
        private DragDropEffects dragDropEffect;
        /// <summary>
        /// Receives scripts passed to Update; may be null, in which case Update does nothing.
        /// </summary>
        Action<String> update;


        public DropTargetArea(Action<String> update = null) {
            this.update = update;
            verticalElements = new List<DropTargetVerticalElement>();
            dragDropEffect = DragDropEffects.None;
            Enabled = false;
            IsFilterDropTarget = false;
        }


        /// <summary>
        /// When false, GetDragDropEffect always returns None, although GetDescription and
        /// PerformDrop still find targets.
        /// </summary>
        public bool Enabled { get; set; }


        public bool IsFilterDropTarget { get; set; }


        public bool IsEmpty {
            get { return verticalElements.Count == 0; }
        }


        public Size Size {
            get { return bounds.Size; }
        }


        public List<DropTargetColumn> Columns {
            get { return verticalElements.Select(ve => ve as DropTargetColumn).ToList(); }
        }


        /// <summary>
        /// Resolves the dragged "columnNames" entries to data columns through the node's
        /// DataManager. Names that do not resolve are dropped, so two names with one unknown give a
        /// one-item list. Missing args or a missing key give an empty list, never null.
        /// </summary>
        public static IList<DataColumn> GetDataColumns(DocumentNode node, DragEventArgs dragEventArgs) {
            if (dragEventArgs == null) {
                return Array.Empty<DataColumn>();
            }

            DataManager dataManager = node.Context.GetService<DataManager>();
            String[] columnNames = dragEventArgs.GetStringArray("columnNames", true);

            if (columnNames == null) {
                return Array.Empty<DataColumn>();
            }

            List<DataColumn> result = new List<DataColumn>();

            foreach (String columnName in columnNames) {
                if (dataManager.TryGetDataColumnFromColumnName(columnName, out var dataColumn)) {
                    result.Add(dataColumn);
                }
            }

            return result;
        }


        /// <summary>
        /// Reads the same "columnNames" key as GetDataColumns but returns the strings unresolved,
        /// so callers can parse them as expressions; gives an empty list rather than null when
        /// absent.
        /// </summary>
        public static IList<String> GetExpressions(DragEventArgs dragEventArgs) {
            if (dragEventArgs == null) {
                return Array.Empty<String>();
            }

            String[] expressions = dragEventArgs.GetStringArray("columnNames", true);
            
            if (expressions == null) {
                return Array.Empty<String>();
            }

            return expressions;
        }


        /// <summary>
        /// The outputs start as empty strings, so they are defined on a false return. Once a "tag"
        /// bundle exists the result is true even if individual keys are missing, and each missing
        /// key leaves its output null.
        /// </summary>
        public static Boolean TryGetTag(DragEventArgs dragEventArgs, out String tagName, out String tagCollection, out String tableName) {
            tagName = String.Empty;
            tagCollection = String.Empty;
            tableName = String.Empty;
            if (dragEventArgs == null) {
                return false;
            }
            DragEventArgs dragEventArgsTag = dragEventArgs.GetBundle("tag");
            if (dragEventArgsTag == null) {
                return false;
            }

            tagName = dragEventArgsTag.GetString("tagName", null);
            tagCollection = dragEventArgsTag.GetString("tagCollection", null);
            tableName = dragEventArgsTag.GetString("tableName", null);
            return true;
        }
        /// <summary>
        /// False when args are null or lack a "dataFunctionDefinition" bundle; otherwise the
        /// outcome of reading that bundle's "dfdId" GUID.
        /// </summary>
        public static Boolean TryGetDataFunctionDefinition(DragEventArgs dragEventArgs, out Guid id) {
            id = Guid.Empty;
            DragEventArgs dataFunctionDefArgs = dragEventArgs?.GetBundle("dataFunctionDefinition");

            if (dataFunctionDefArgs == null) {
                return false;
            }

            return dataFunctionDefArgs.TryGetGuid("dfdId", out id);
        }


        /// <summary>
        /// Recognises a drag that started from an axis view inside this visualization. The
        /// payload's viewId is looked up in the WebViewRegistry, and the view's model id must match
        /// a node in visualContent's subtree. The source adapter is then either the axis tray's
        /// live adapter or a new adapter over the Axis node. sourceIndex keeps the payload's
        /// draggedItemIndex even on a false return.
        /// </summary>
        public static Boolean TryGetDraggedAxisExpression(VisualContent visualContent, DragEventArgs dragEventArgs,
                                                          out IExpressionAdapter sourceAdapter, out Int32 sourceIndex) {
            sourceAdapter = null;
            // -1 when the key is absent, which rejects the drag just below.
            sourceIndex = dragEventArgs.GetInt("draggedItemIndex", -1);

            if (sourceIndex < 0) {
                return false;
            }

            Elteno.Dxp.Application.WebView.WebViewRegistry webViewRegistry = visualContent.Context.GetService<Elteno.Dxp.Application.WebView.WebViewRegistry>();

            if (webViewRegistry == null) {
                return false;
            }

            Guid draggedViewId;
            if (!dragEventArgs.TryGetGuid("viewId", out draggedViewId)) {
                return false;
            }

            if (!webViewRegistry.TryGetView<Elteno.Dxp.Application.WebView.IDocumentNodeWebView>(draggedViewId, out Elteno.Dxp.Application.WebView.IDocumentNodeWebView view)) {
                return false;
            }
            
            Guid nodeId = view.ModelId;
            DocumentNode draggedNode = null;

            // Scans the whole subtree; if several nodes share the id, the last one visited wins.
            visualContent.ForEachNodeInSubTree<DocumentNode>(node => {
                if (node.DocumentNodeId == nodeId) {
                    draggedNode = node;
                }
            });

            // The node must be found even when the view offers a live adapter, so views whose
            // model lies outside this visualization are rejected.
            if (draggedNode == null) {
                return false;
            }

            // A live adapter from the axis tray takes precedence over building a fresh one from
            // the node.
            if (view is Elteno.Dxp.Web.Forms.Visuals.AxisTrayWebView axisTrayWebView && axisTrayWebView.HasLiveAdapter) {
                sourceAdapter = axisTrayWebView.LiveAdapter;
                return true;
            }
            else if (draggedNode is Axis axis) {
                sourceAdapter = new PlotAxisExpressionAdapter(axis);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns a callback that adds one target per call as a new row of the given column, so
        /// successive axes stack vertically in that column. Enabled is computed once, when the
        /// callback runs, and captured; it is not re-evaluated later.
        /// </summary>
        public static Action<IDataAxis, String, String> CreateAddAxisTargetMethodOnNewRow(
            DropTargetColumn column, Visualization visualization, String displayText,
            DataTable mainDataTable, DragEventArgs dragEventArgs) {
            return (axis, imagePath, descriptionFormat) => {
                       bool enabled = ComputeEnabled(visualization, mainDataTable, dragEventArgs, axis);
                       // The description is descriptionFormat filled with displayText through
                       // Localization.Format.
                       column.AddRow().AddTarget(visualization, imagePath,
                                                 Localization.Format(descriptionFormat, displayText), axis,
                                                 () => enabled);
                   };
        }
        public DropTargetColumn AddColumn() {
            return AddColumn(Rectangle.Empty);
        }


        public DropTargetColumn AddColumn(Rectangle affectedArea) {
            DropTargetColumn column = new DropTargetColumn(affectedArea);

            verticalElements.Add(column);

            return column;
        }


        public void AddColumnSeparator() {
            verticalElements.Add(new DropTargetSeparator(true));
        }


        public void AddColumnSmallSeparator() {
            verticalElements.Add(new DropTargetSeparator(false));
        }


        /// <summary>
        /// Same as CreateAddAxisTargetMethodOnNewRow, except that each call opens a new column,
        /// placing the axes side by side.
        /// </summary>
        public Action<IDataAxis, String, String> CreateAddAxisTargetMethod(
            Visualization visualization, String displayText, DataTable mainDataTable, DragEventArgs dragEventArgs) {
            return (axis, imagePath, descriptionFormat) => {
                       bool enabled = ComputeEnabled(visualization, mainDataTable, dragEventArgs, axis);
                       AddColumn().AddTarget(visualization, imagePath,
                                             Localization.Format(descriptionFormat, displayText), axis,
                                             () => enabled);
                   };
        }


        /// <summary>
        /// Unlike the other factories, enablement here is a live callback evaluated whenever the
        /// target is asked. It only checks that every dragged column comes from mainDataTable;
        /// binary columns and expressions are not considered.
        /// </summary>
        public Action<IDataAxis, String, String> CreateAddAxisTargetMethodMasterTableOnly(
            Visualization visualization, String displayText,
            DataTable mainDataTable, DragEventArgs dragEventArgs) {
            return (axis, imagePath, descriptionFormat) => {
                       AddColumn().AddTarget(visualization, imagePath,
                                             Localization.Format(descriptionFormat, displayText), axis,
                                             () => {
                                                 IList<DataColumn> columns = GetDataColumns(visualization, dragEventArgs);

                                                 if (columns != null) {
                                                     if (columns.Any(
                                                             c => mainDataTable !=
                                                                  c.GetAncestor<DataTable>())) {
                                                         return false;
                                                     }
                                                 }

                                                 return true;
                                             });
                   };
        }


        /// <summary>
        /// Returns the affected area of the first column whose laid-out bounds contain the point,
        /// or Rectangle.Empty. Separators are skipped, and the bounds only mean something after
        /// Layout.
        /// </summary>
        public Rectangle GetAffectedPlotArea(Point mousePos) {
            foreach (DropTargetColumn column in verticalElements.Select(ve => ve as DropTargetColumn).Where(c => c != null)) {
                if (column.Bounds.Contains(mousePos)) {
                    return column.AffectedArea;
                }
            }

            return Rectangle.Empty;
        }


        /// <summary>
        /// Matches any target under the point, enabled or not, so a disabled target still shows its
        /// description. When nothing is hit, the out value is null and the result is empty.
        /// </summary>
        public String GetDescription(Point mousePos, out DropTarget dropTarget) {
            dropTarget = GetTargetAtPoint(mousePos);

            if (dropTarget == null) {
                return String.Empty;
            }

            return dropTarget.Description;
        }


        /// <summary>
        /// Returns the configured effect only when the area is enabled and an enabled target lies
        /// under the point.
        /// </summary>
        public DragDropEffects GetDragDropEffect(Point mousePos) {
            if (GetEnabledTargetAtPoint(mousePos) != null) {
                return dragDropEffect;
            }

            return DragDropEffects.None;
        }


        /// <summary>
        /// Places each element at the current right edge, with its top at 0. A 40-wide column
        /// followed by a separator puts the separator at x 40 and the next column at x 49.
        /// Separators report zero height, so a second pass stretches them to the full area height.
        /// </summary>
        public void Layout() {
            bounds = Rectangle.Empty;

            foreach (DropTargetVerticalElement ve in verticalElements) {
                Rectangle ar = ve.Layout(new Point(bounds.Right, 0));

                bounds = Rectangle.Union(bounds, ar);
            }

            foreach (DropTargetVerticalElement ve in verticalElements) {
                (ve as DropTargetSeparator)?.SetHeight(bounds.Height);
            }
        }


        /// <summary>
        /// Ids come from the numbering done in ToBundle; an unknown id or a disabled target means
        /// no drop is performed.
        /// </summary>
        public void PerformDrop(int targetId, DragEventArgs dragEventArgs) {
            DropTarget target = GetTargets().FirstOrDefault(t => t.Enabled && t.Id == targetId);

            if (target != null) {
                target.PerformDrop(dragEventArgs);
            }
        }


        public void SetDropEffects(DragDropEffects effects) {
            dragDropEffect = effects;
        }


        /// <summary>
        /// Layout must run before serializing so that the bounds are current. Ids are reassigned on
        /// every call, starting at 1 in column, row, target order.
        /// </summary>
        public DragEventArgs ToBundle() {
            DragEventArgs result = new DragEventArgs();

            Layout();

            int id = 1;

            foreach (DropTarget target in GetTargets()) {
                target.Id = id++;
            }

            result["size"] = Size.ToBundle();
            result["verticalElements"] = verticalElements.Select(e => e.ToBundle()).ToArray();
            result["isEmpty"] = IsEmpty;
            result["isFilterDropTarget"] = IsFilterDropTarget;
            return result;
        }


        /// <summary>
        /// Starts enabled and can only switch to disabled. Binary columns need an axis that
        /// supports complex values. Axes without a continuous part, or without aggregation support,
        /// reject columns from other tables and single post-aggregate expressions that name no
        /// columns. Continuous-only axes reject the first drag expression when it is a simple
        /// expression not allowed there or a pruned hierarchy level. KPI visualizations also reject
        /// more than one expression. An axis with both parts that supports aggregation gets only
        /// the binary check.
        /// </summary>
        private static bool ComputeEnabled(Visualization visualization, DataTable mainDataTable,
                                           DragEventArgs dragEventArgs, IDataAxis axis) {
            bool enabled = true;

            IList<DataColumn> columns = GetDataColumns(visualization, dragEventArgs);

            if (columns != null) {
                if (columns.Any(c => c.DataType == DataType.Binary) && !axis.Configuration.SupportsComplex) {
                    enabled = false;
                }
            }

            if (axis.Continuous == null || axis.Configuration.SupportsAggregation == false) {
                if (columns != null) {
                    if (columns.Any(c => mainDataTable != c.GetAncestor<DataTable>())) {
                        enabled = false;
                    }
                }

                IList<string> expressions = GetExpressions(dragEventArgs);

                if (expressions.Count > 0) {
                    foreach (String t in expressions) {
                        PlotExpressionParsed expression = PlotExpressionParsed.Create(t, visualization);

                        // Only a lone axis expression is checked; the loop stops at the first such
                        // expression that has no qualified columns.
                        if (expression.AxisExpressions.Count == 1 && expression.AxisExpressions[0].HasPostAggregateExpression) {
                            if (expression.AxisExpressions[0].ColumnNamesQualified.Count == 0) {
                                enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            else if (axis.Categorical == null) {
                PlotExpressionParsed expressions = DropTarget.GetDragExpressions(dragEventArgs, mainDataTable);
                if (expressions.AxisExpressions[0].IsSimpleExpressionNotAllowedOnContinuousAxis) {
                    enabled = false;
                }
                if (expressions.AxisExpressions[0].IsSimplePrunedHierarchyLevel) {
                    enabled = false;
                }
                if (visualization is KpiVisualization && GetExpressions(dragEventArgs).Count > 1) {
                    enabled = false;
                }
            }

            return enabled;
        }


        /// <summary>
        /// Returns null for every point while Enabled is false.
        /// </summary>
        private DropTarget GetEnabledTargetAtPoint(Point mousePos) {
            return GetTargets().FirstOrDefault(target => {
                                                   if (Enabled) {
                                                       return target.Bounds.Contains(mousePos) && target.Enabled;
                                                   }

                                                   return false;
                                               });
        }


        private DropTarget GetTargetAtPoint(Point mousePos) {
            return GetTargets().FirstOrDefault(target => target.Bounds.Contains(mousePos));
        }


        /// <summary>
        /// Flattens all elements into a new list on each call; separators contribute nothing.
        /// </summary>
        private IEnumerable<DropTarget> GetTargets() {
            List<DropTarget> result = new List<DropTarget>();

            foreach (DropTargetVerticalElement element in verticalElements) {
                result.AddRange(element.GetTargets());
            }

            return result;
        }

        /// <summary>
        /// Forwards to the callback given at construction; areas built without one ignore the
        /// script.
        /// </summary>
        public void Update(String script) {
            update?.Invoke(script);
        }
    }
}
