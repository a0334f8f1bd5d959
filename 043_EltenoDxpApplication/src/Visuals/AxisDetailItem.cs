/*
 * Turns a plot axis into tooltip details. It returns retrievers whose cursors are built up front
 * from a DataRowCursorBuilder and are read for the current row only when a retriever runs.
 * GetDetailGenerators handles continuous axes itself, yielding one retriever whose value comes
 * from a scale axis formatter, a per-unpivot-id cached formatter or a pre-formatted string cursor.
 * Categorical axes go to GetCategoricalDetailGenerators, which yields either one path detail or
 * one detail per hierarchy level, some of them drawn as images. GetDetailsMode picks how titles
 * are chosen, and AxisLevelIsRenderedAsTextWithoutTransform decides per level whether image
 * rendering is considered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents an axis detail.
    /// </summary>
    [Serializable]
    [PersistenceVersion(7, 80)]
    [DoNotUseOutsideAssembly]
    internal sealed class AxisDetailItem : NamedDetailItem
    {
        /// <summary>
        /// Stored as a plain DocumentNode. The code casts it to IDataAxis for names and tries Axis
        /// when generating details, so a node that is not an Axis yields no details.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DocumentNode> plotAxis;

        [DoNotUseOutsideAssembly]
        internal AxisDetailItem(IDataAxis axis)
            : base(axis.Name)
        {
            // The explicit cast requires the axis to be a DocumentNode; any other IDataAxis throws
            // InvalidCastException here.
            CreateProperty(PrivatePropertyNames.PlotAxis, out this.plotAxis, (DocumentNode)axis);
        }

        /// <summary>
        /// Gets the display name of the detail.
        /// </summary>
        public override string DisplayName
        {
            // Read from the referenced axis on every call rather than stored, so a renamed axis
            // shows its new name.
            get { return ((IDataAxis)this.plotAxis.Value).DisplayName; }
        }

        private AxisDetailItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.PlotAxis, out this.plotAxis);
        }

        /// <summary>
        /// Used to populate serialization data for the class.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.plotAxis);
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName PlotAxis = DocumentNode.PropertyNames.CreatePropertyName("PlotAxis");
        }

        [DoNotUseOutsideAssembly]
        internal DocumentNode Axis { get { return this.plotAxis.Value; } }

        /// <summary>
        /// Passes no view, so GetDetailGenerators falls back to the axis View, and the default
        /// levels of -1 means all levels.
        /// </summary>
        internal override IEnumerable<DetailsRetriever> GetDetailGeneratorsCore(DataRowCursorBuilder cursorBuilder)
        {
            return this.GetDetailGenerators(cursorBuilder, null);
        }

        /// <summary>
        /// Cursors, formatters and names are set up when the sequence is enumerated, and the
        /// retriever delegates only read the cursors' current values when they run. A levels value
        /// of -1 means all hierarchy levels; any other value is the number of leading levels to
        /// show.
        /// </summary>
        internal IEnumerable<DetailsRetriever> GetDetailGenerators(DataRowCursorBuilder cursorBuilder, DataView2? dataView, int levels = -1)
        {
            Axis? axis = this.plotAxis.Value as Axis;

            // An empty plot expression, or an axis that reports an error message, gives an empty
            // sequence.
            if (axis == null || axis.PlotExpression.IsEmpty)
            {
                yield break;
            }

            if (axis.ErrorMessage != null)
            {
                yield break;
            }

            // A view passed in by the caller takes precedence; otherwise the axis's own View is
            // used.
            dataView ??= axis.View;

            if (axis.AxisMode == AxisMode.Continuous)
            {
                var rowMapper = ((IDataAxis)axis).Continuous.RowMapper;
                IDataColumn? axisColumn = Elteno.Dxp.Application.Visuals.Axis.GetDataColumn(axis.Name, dataView);
                // Hierarchy row mappers get a node-path cursor that joins level values with the
                // level delimiter resource; other mappers get a plain formatted cursor over the
                // axis column. This string cursor is the fallback whenever no formatter is chosen
                // below.
                IDataRowCompatibleCursor<string> stringValueCursor =
                    rowMapper is CxxHierarchyContinuousRowMapper
                        ? cursorBuilder.CreateFormattedNodePath(DataColumn.GetImplementationHierarchy(axisColumn), string.Empty, Resources.LevelDelimiterDisplayString, string.Empty, false)
                        : cursorBuilder.CreateFormatted(axisColumn);

                ExpressionCursor<string>? formattedUnpivotIdCursor = null;
                // With several expressions on one axis, the internal unpivot id column, if the
                // view has it, supplies a per-row title naming which expression the value came
                // from.
                if (axis.PlotExpression.IsMultiple)
                {
                    var unpivotIdColumn = dataView.GetColumn(PlotDataModel.InternalUnpivotIdColumnName);
                    if (unpivotIdColumn != null)
                    {
                        formattedUnpivotIdCursor = cursorBuilder.CreateFormatted(unpivotIdColumn);
                    }
                }

                DetailsDisplayMode detailsDisplayMode = this.GetDetailsMode();

                DataTable? dataTable = this.Context.GetService<VisualizationData>().DataTableReference;
                string displayName = string.Empty;
                // The fixed title is worked out only when there is no per-row unpivot title. It
                // uses the first axis expression and, when the axis lies inside a Visualization,
                // that visualization's axis name map.
                if (formattedUnpivotIdCursor == null)
                {
                    IDictionary<string, string>? axisIdMap = null;

                    Visualization? visualization = axis.GetAncestor<Visualization>();
                    if (visualization != null)
                    {
                        axisIdMap = visualization.GetAxisNameMap();
                    }

                    displayName = axis.PlotExpression.AxisExpressions[0].GetDisplayName(dataTable, false, false, axisIdMap);
                }

                var scaleAxis = axis as ScaleAxis;
                IDataFormatter? scaleAxisFormatter = null;
                IDataColumn? unpivotIdDataColumnForCursor = null;
                if (scaleAxis != null)
                {
                    // Dual scales replace the string cursor with the scale axis's own formatted
                    // cursor and leave scaleAxisFormatter null, so the retriever shows that
                    // cursor's text directly.
                    if (scaleAxis.IsDualScalesEnabled)
                    {
                        stringValueCursor = scaleAxis.CreateFormattedCursor(cursorBuilder);
                    }
                    else
                    {
                        // Only an axis with multiple continuous expressions looks up the unpivot
                        // id column, which allows a formatter to be chosen per expression. If the
                        // column is missing, TryGetColumn leaves the variable null and no per-id
                        // lookup happens.
                        if (scaleAxis.PlotExpression.IsMultiple && scaleAxis.PlotExpression.IsContinuous)
                        {
                            dataView.TryGetColumn("__UnpivotId__", out unpivotIdDataColumnForCursor);
                        }
                        // Prefers the scale's formatter for the row mapper's data type, and
                        // otherwise one derived from the scale and the axis column.
                        scaleAxisFormatter = scaleAxis.Scale.Formatting.GetFormatter(rowMapper.DataType) ?? Formatting.GetFormatter((IFormattingHost)scaleAxis.Scale, axisColumn);
                    }
                }

                // Hierarchy mappers get no raw cursor. Because the retriever needs scaleAxis,
                // unformattedCursor and scaleAxisFormatter all non-null, such axes always fall
                // back to the string cursor.
                IDataRowCompatibleCursor? unformattedCursor = rowMapper is CxxHierarchyContinuousRowMapper ? null : cursorBuilder.Create(axisColumn);
                ExpressionCursor<string>? unpivotIdCursor = unpivotIdDataColumnForCursor is null ? null : cursorBuilder.Create<string>(unpivotIdDataColumnForCursor);
                // Captured by the retriever and keyed by unpivot id, so each id's formatter is
                // resolved once and reused on every later row with that id.
                Dictionary<string, IDataFormatter> unpivotFormatters = [];

                yield return new DetailsRetriever(() =>
                    {
                        IDataFormatter? formatter = null;
                        if (scaleAxis != null && unformattedCursor != null && scaleAxisFormatter != null)
                        {
                            if (unpivotIdCursor != null)
                            {
                                // For an id not yet cached, the lookup order is the scale's
                                // formatter for that category key, then the type-checked formatter
                                // of the axis expression whose display name equals the id, then
                                // scaleAxisFormatter. Whatever is found, including the fallback,
                                // is cached. For example, with expressions named Sales and Cost,
                                // the id Cost matches index 1 and takes the formatter of
                                // type-checked expression 1.
                                string unpivotId = unpivotIdCursor.CurrentValue;
                                if (!unpivotFormatters.TryGetValue(unpivotId, out IDataFormatter? unpivotFormatter))
                                {
                                    unpivotFormatter = scaleAxis.Scale.Formatting.GetFormatter(rowMapper.DataType, new CategoryKey(unpivotId));

                                    PlotExpressionTypeChecked? plotExpressionTypeChecked = scaleAxis.PlotExpressionTypeChecked.Expression;
                                    bool dataTableAndPlotExpressionTypeCheckedIsNotNull = plotExpressionTypeChecked != null && dataTable != null;
                                    if (unpivotFormatter == null && dataTableAndPlotExpressionTypeCheckedIsNotNull)
                                    {
                                        // The counter relies on the type-checked expression list
                                        // lining up by position with
                                        // PlotExpression.AxisExpressions.
                                        int axisExpressionIndex = 0;
                                        foreach (var axisExpression in scaleAxis.PlotExpression.AxisExpressions)
                                        {
                                            if (unpivotId == axisExpression.GetDisplayName(dataTable, false, false))
                                            {
                                                unpivotFormatter = plotExpressionTypeChecked!.AxisExpressions[axisExpressionIndex].Properties.Formatter;
                                                break;
                                            }
                                            axisExpressionIndex++;
                                        }
                                    }

                                    if (unpivotFormatter == null)
                                    {
                                        unpivotFormatter = scaleAxisFormatter;
                                    }
                                    unpivotFormatters[unpivotId] = unpivotFormatter;
                                }

                                formatter = unpivotFormatter;
                            }
                            else
                            {
                                formatter = scaleAxisFormatter;
                            }
                        }

                        string valueString;
                        // An invalid current value goes through FormatInvalid with an empty string
                        // instead of Format.
                        if (formatter != null)
                        {
                            valueString = unformattedCursor.IsCurrentValueValid
                                                ? formatter.Format(unformattedCursor.CurrentValueAsObject)
                                                : formatter.FormatInvalid(string.Empty);
                        }
                        else
                        {
                            valueString = stringValueCursor.CurrentValue;
                        }

                        string detailTitle;
                        // In ColumnNames mode the title is the axis display name. In any other
                        // mode it is the row's unpivot id when that cursor exists, and otherwise
                        // the expression display name worked out above.
                        if (detailsDisplayMode == DetailsDisplayMode.ColumnNames)
                        {
                            detailTitle = this.DisplayName;
                        }
                        else
                        {
                            detailTitle = formattedUnpivotIdCursor != null
                                              ? formattedUnpivotIdCursor.CurrentValue
                                              : displayName;
                        }
                        return new TextPlotDetail(detailTitle, valueString, 100);
                    });
            }
            else
            {
                // Categorical axes are handed on unchanged, with the resolved view and the
                // requested level count.
                foreach (var detailsRetriever in this.GetCategoricalDetailGenerators(cursorBuilder, dataView, levels))
                {
                    yield return detailsRetriever;
                }
            }
        }

        /// <summary>
        /// Falls back to ColumnNames when the context offers no Details service.
        /// </summary>
        private DetailsDisplayMode GetDetailsMode()
        {
            DetailsDisplayMode detailsDisplayMode = DetailsDisplayMode.ColumnNames;
            Details? details = this.Context.GetService<Details>();
            if (details != null)
            {
                detailsDisplayMode = details.DisplayMode;
            }

            return detailsDisplayMode;
        }

        [DoNotUseOutsideAssembly]
        internal IEnumerable<DetailsRetriever> GetCategoricalDetailGenerators(DataRowCursorBuilder cursorBuilder, DataView2? view, int levels)
        {
            Axis? axis = this.plotAxis.Value as Axis;

            if (axis == null || !axis.PlotExpression.IsValid || axis.PlotExpression.IsEmpty || axis.ErrorMessage != null)
            {
                yield break;
            }

            var detailsDisplayMode = this.GetDetailsMode();

            // One hierarchy cursor is shared by every retriever yielded below.
            var formattedHierarchyCursor = new FormattedHierarchyCursor(cursorBuilder, axis, view);

            if (levels >= formattedHierarchyCursor.LevelCount)
            {
                yield break;
            }

            // path
            if (detailsDisplayMode == DetailsDisplayMode.ColumnNames)
            {
                // ColumnNames mode gives a single detail: the axis display name with the node
                // path, either full or cut to the requested number of levels.
                yield return new DetailsRetriever(() =>
                    new TextPlotDetail(
                        this.DisplayName,
                        levels == -1 ? formattedHierarchyCursor.NodePath() : formattedHierarchyCursor.NodePath(levels),
                        100));
            }
            else if (axis.PlotExpression.AxisExpressions[0].IsBinByDateTime || axis.PlotExpression.AxisExpressions[0].IsSimpleTimeLevel)
            {
                // When the first expression is binned by date and time or is a simple time level,
                // there is also a single path detail, but titled with that expression's own
                // display name.
                string displayName = axis.PlotExpression.AxisExpressions[0].GetDisplayName(null, false, false);

                yield return new DetailsRetriever(() =>
                    new TextPlotDetail(
                        displayName,
                        levels == -1 ? formattedHierarchyCursor.NodePath() : formattedHierarchyCursor.NodePath(levels),
                        100));
            }
            else
            {
                // Extend with a text detail for each level.
                for (int level = 0; level < (levels == -1 ? formattedHierarchyCursor.LevelCount : levels); level++)
                {
                    // Copies the loop variable because a C# for-loop variable is shared across
                    // iterations, and each retriever must keep its own level.
                    var detailLevel = level;
                    // A level becomes plain text unless it belongs to a scale axis whose scale
                    // labels use non-default renderer settings for it.
                    if (this.AxisLevelIsRenderedAsTextWithoutTransform(axis, level, out ScaleAxis? scaleAxis))
                    {
                        yield return new DetailsRetriever(() =>
                            {
                                string levelName = formattedHierarchyCursor.LevelName(detailLevel);
                                string value = formattedHierarchyCursor.Node(detailLevel);
                                return new TextPlotDetail(levelName, value, 100);
                            });
                    }
                    else
                    {
                        // Pick the renderer with the corresponding name.
                        DataTable? dataTable = scaleAxis!.Context.GetService<VisualizationData>().DataTableReference;
                        // Reaching this branch means the helper found a Visualization, a ScaleAxis
                        // and a mapped expression index. That is why scaleAxis is non-null here
                        // and the ignored TryMap result below is not checked again.
                        var axisExpressions = scaleAxis.PlotExpression.AxisExpressions;
                        scaleAxis.PlotExpression.TryMapAxisHierarchyLevelToAxisExpressionIndex(dataTable, detailLevel, out int axisIndex);
                        string scaleLabelsLevelSettingsKey = axisExpressions[axisIndex].GetDisplayName(null, false, false);
                        // Scale label settings are keyed by the expression display name, a key the
                        // helper already found present.
                        ScaleLabelsLevelSettings scaleLabelsRendererSettings = scaleAxis.ScaleLabels[scaleLabelsLevelSettingsKey];

                        VirtualValueRendererSettings? virtualValueRendererSettings = scaleLabelsRendererSettings.RendererSettings as VirtualValueRendererSettings;
                        // A virtual renderer without a producer ends the whole sequence, so later
                        // levels get no details either.
                        if (virtualValueRendererSettings != null && virtualValueRendererSettings.VirtualColumnProducer == null)
                        {
                            yield break;
                        }

                        bool hasTransform = virtualValueRendererSettings != null;
                        // With a transform, the inner value renderer decides image rendering.
                        // Image labels apply to any renderer other than the default and link
                        // renderers.
                        ValueRendererSettings valueRendererSettings = hasTransform ? virtualValueRendererSettings!.ValueRenderer : scaleLabelsRendererSettings.RendererSettings;

                        bool renderImageLabels =
                            valueRendererSettings is not DefaultValueRendererSettings
                            && valueRendererSettings is not LinkValueRendererSettings;

                        IDataColumn? dataColumn = scaleLabelsRendererSettings.DataColumn;

                        // A missing data column also ends the sequence for all remaining levels.
                        if (dataColumn == null)
                        {
                            yield break;
                        }

                        // The level value is read from the per-level axis column in the view. When
                        // called from GetDetailGenerators, the view is the axis View unless the
                        // caller supplied one.
                        string axisLevelColumnName = PlotDataModelNames.GetAxisLevelColumnName(axis.Name, detailLevel);
                        IDataColumn axisLevelColumn = view!.GetColumn(axisLevelColumnName);
                        IDataRowCompatibleCursor valueCursor = cursorBuilder.Create(axisLevelColumn);

                        yield return new DetailsRetriever(viewContext =>
                        {
                            string levelName = formattedHierarchyCursor.LevelName(detailLevel);
                            // Without a view context, or when neither image labels nor a transform
                            // apply, the level falls through to a plain text detail.
                            if (viewContext != null && (renderImageLabels | hasTransform))
                            {
                                // The image is square, with a side equal to the renderer size
                                // rounded; a size of 23.6 gives 24 by 24.
                                int width = (int)Math.Round(scaleLabelsRendererSettings.Size);
                                int height = width;
                                string value = formattedHierarchyCursor.Node(detailLevel);
                                DataValue dataValue = valueCursor.CurrentDataValueDoNotUse;
                                DataValueProperties? properties = new DataValueProperties(dataColumn.Properties);

                                // Web contexts get a detail carrying a fresh Guid and the raw
                                // renderer settings. Other contexts render through the tooltip
                                // image factory and return null when no factory manager or
                                // matching factory exists.
                                if (viewContext.CreateWebImagePlotDetailImages)
                                {
                                    return new WebImagePlotDetail(levelName, Guid.NewGuid(), width, height, properties, dataValue, value, scaleLabelsRendererSettings.RendererSettings);
                                }

                                // Pick the right image factory manager.
                                ImageFactoryManager? imageFactoryManager = viewContext.TooltipImageFactoryManager;
                                if (imageFactoryManager == null) return null;
                                if (!imageFactoryManager.TryGetImageFactory(scaleLabelsRendererSettings.RendererSettings, out ImageFactory? imageFactory))
                                {
                                    return null;
                                }

                                AsyncValueRendererResult asyncResult = imageFactory.CreateRendererResult(
                                                                width,
                                                                height,
                                                                properties,
                                                                dataValue,
                                                                value,
                                                                1.0f
                                                                );
                                return new AsyncResultPlotDetail(levelName, asyncResult, renderImageLabels);
                            }

                            string nodeValue = formattedHierarchyCursor.Node(detailLevel);
                            return new TextPlotDetail(levelName, nodeValue, 100);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the referenced axis to IDataAxis service requests; every other service type is
        /// resolved by the base.
        /// </summary>
        protected override object? GetService(Type serviceType)
        {
            if (serviceType == typeof(IDataAxis))
            {
                return this.plotAxis.Value as IDataAxis;
            }
            return base.GetService(serviceType);
        }
        /// <summary>
        /// Returns true, meaning plain text, when there is no Visualization ancestor, the axis is
        /// not a ScaleAxis, or the level maps to no expression. It also returns true when the
        /// expression is a simple pruned hierarchy level or is binned by date and time, or when the
        /// scale labels have no settings for it or use default renderer settings. scaleAxis is
        /// assigned before any return, so it is null only when axis is not a ScaleAxis.
        /// </summary>
        private bool AxisLevelIsRenderedAsTextWithoutTransform(Axis axis, int level, out ScaleAxis? scaleAxis)
        {
            Visualization? visualization = this.Context.GetAncestor<Visualization>();
            scaleAxis = axis as ScaleAxis;
            if (visualization == null || scaleAxis == null)
            {
                return true;
            }

            DataTable? dataTable = scaleAxis.Context.GetService<VisualizationData>().DataTableReference;
            var axisExpressions = scaleAxis.PlotExpression.AxisExpressions;
            if (!scaleAxis.PlotExpression.TryMapAxisHierarchyLevelToAxisExpressionIndex(dataTable, level, out int axisIndex))
            {
                return true;
            }

            if (axisExpressions[axisIndex].IsSimplePrunedHierarchyLevel || axisExpressions[axisIndex].IsBinByDateTime)
            {
                return true;
            }

            string scaleLabelsLevelSettingsKey = axisExpressions[axisIndex].GetDisplayName(null, false, false);
            return !scaleAxis.ScaleLabels.ContainsLevelSettings(scaleLabelsLevelSettingsKey) ||
                   scaleAxis.ScaleLabels[scaleLabelsLevelSettingsKey].RendererSettings is DefaultValueRendererSettings;
        }
    }
}
