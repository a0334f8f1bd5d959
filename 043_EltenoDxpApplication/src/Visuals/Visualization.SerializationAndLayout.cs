/*
 * Holds the shared plumbing of every visualization. It covers the transparency setting, the
 * fallback automatic title, and versioned reading and writing of the common visualization
 * properties. It also lays out and draws the legend and the description inside a plot area, and
 * routes the plot data interfaces, configuration endpoints and scale adapters to per-type hooks.
 * The serialization constructor and GetObjectData must stay symmetric: a property written only for
 * some contexts or versions is read only in the same cases, and given a default otherwise.
 * LayoutLegend and LayoutDescription take the plot rectangle by reference and shrink it, so each
 * layout call works in whatever space earlier calls left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Application.Visuals.Configuration.ColorBy;
using Elteno.Dxp.Application.Visuals.Configuration.Data;
using Elteno.Dxp.Application.Visuals.Configuration.Description;
using Elteno.Dxp.Application.Visuals.Configuration.Legend;
using Elteno.Dxp.Application.Visuals.Configuration.Marking;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Visuals.Configuration.ActionControl;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Drawing;

#pragma warning disable 1591   // Ignore missing documentation warnings

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a visualization that plots one or more data columns, such as a scatter plot. It also provides
    /// axis and marking collections, as well as properties controlling rendering behavior.
    /// </summary>
    /// <example>
    /// The following example demonstrates how to use the ScatterPlot class through the Visualization class. By setting the type of visualization to ScatterPlot you can
    /// use all the specific things for scatter plot that is defined in the Visualization class.
    /// <code source="..\..\Examples\VB.Net\Elteno.Dxp.Application.Visuals\VisualizationExamples.vb" lang="VB.Net" region="Visualization 2"/>
    /// <code source="..\..\Examples\CSharp\Elteno.Dxp.Application.Visuals\VisualizationExamples.cs" lang="C#" region="Visualization 2"/>
    /// </example>
    /// <seealso cref="T:Elteno.Dxp.Application.Visuals.ScatterPlot"/>
    public abstract partial class Visualization : VisualContent, IPlotConfigureService, IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, IDefinesImplicitDataProperties
    {
        /// <summary>
        /// Gets or sets the transparency of the visualization where 0 is full transparent and 1 is opaque.
        /// Are only supported on bar chart, line chart, combination chart, pie chart, box plot and heat map visualizations.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when attempting to get or set transparency for a visualization that doesn't support transparency, or if the visualization is a metadata visualization.</exception>
        public double Transparency
        {
            [ApiVersion("5.5.0")]
            get
            {
                // An unsupported visualization reports 0 here without reading the stored value.
                return this.SupportsTransparency ? this.transparency.Value : 0;
            }
            [ApiVersion("5.5.0")]
            set
            {
                // The support check runs before the range check, so an unsupported visualization
                // fails on support even when the value is in range.
                this.ValidateSupportsTransparency();
                Robustness.ValidateArgumentRange("value", 0, 1, value);
                this.transparency.Value = value;
            }
        }

        #region DefaultTitle

        /// <summary>
        /// Gets an automatic title.
        /// </summary>
        /// <returns>Title for the visualization.</returns>
        protected virtual string GenerateAutoTitleCore()
        {
            // The type tests run top to bottom and the first match wins. If a listed type derives
            // from another listed type, it must stay above its base here. A type that matches none
            // of them falls back to its runtime class name.
            return (this is TablePlot ? Properties.Resources.TableDefaultDynamicTitle :
                        this is BarChart ? Properties.Resources.BarChartDefaultTitle :
                        this is BoxPlot ? Properties.Resources.BoxPlotDefaultTitle :
                        this is CombinationChart ? Properties.Resources.CombinationChartDefaultTitle :
                        this is CrossTablePlot ? Properties.Resources.CrossTableDefaultTitle :
                        this is GraphicalTable ? Properties.Resources.GraphicalTableDefaultTitle :
                        this is HeatMap ? Properties.Resources.HeatMapDefaultTitle :
                        this is LineChart ? Properties.Resources.LineChartDefaultTitle :
                        this is ParallelCoordinatePlot ? Properties.Resources.ParallelCoordinatePlotDefaultTitle :
                        this is PieChart ? Properties.Resources.PieChartDefaultTitle :
                        this is ScatterPlot3D ? Properties.Resources.ScatterPlot3dDefaultTitle :
                        this is ScatterPlot ? Properties.Resources.ScatterPlotDefaultTitle :
                        this is SummaryTable ? Properties.Resources.SummaryTableDefaultDynamicTitle :
                        this is Treemap ? Properties.Resources.TreemapDefaultTitle :
                        this is KpiVisualization ? Properties.Resources.KpiVisualizationDefaultTitle :
                        this is KpiChart ? Properties.Resources.KpiChartDefaultTitle :
                        (this is MapChart || this is Maps.MapChart) ? Properties.Resources.MapPlotDefaultTitle :
                        GetType().Name);
        }

        /// <summary>
        /// Adds the Title Trigger
        /// </summary>
        /// <param name="triggers">Collection to hold the created triggers</param>
        protected virtual void AddAutoTitleTrigger(Collection<Trigger> triggers)
        {
            // Watches the PlotExpression property of Axis nodes in this visualization's subtree,
            // so a change to what any axis plots can refresh the automatic title.
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.PlotExpression));
        }

        #endregion

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">The holder of the serialized data</param>
        /// <param name="context">The streaming context</param>
        [Internal.Protected]
        internal Visualization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Holds the version that was stored for the Visualization part of the data. The
            // branches below use it to tell which entries exist in the stream.
            PersistenceVersionAttribute containerPersistedVersion = GetPersistedVersion(info, context, typeof(Visualization));

            // The plot data model is read only outside persistence, clone and fragment
            // serialization, because GetObjectData writes it only in those other contexts. For a
            // saved document or a clone, a fresh empty model is created instead.
            if (!context.IsPersistenceOrCloneOrFragmentSerialization())
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PlotDataModel, out plotDataModel);
            else
                CreateReadOnlyProperty(PrivatePropertyNames.PlotDataModel, new PlotDataModel(), out plotDataModel);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Data, out data);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Legend, out legend);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendTitleItem, out legendTitleItem);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendDescriptionItem, out legendDescriptionItem);
            // Data stored before major version 56 has no horizontal legend entry, so a default
            // HorizontalLegend is created.
            if (containerPersistedVersion.MajorVersion < 56)
            {
                CreateReadOnlyProperty(PrivatePropertyNames.HorizontalLegend, new HorizontalLegend(), out horizontalLegend);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.HorizontalLegend, out horizontalLegend);
            }

            // Version 8
            if (containerPersistedVersion.MajorVersion < 8)
            {
                // Data older than version 8 carries no gap-filling flag, so it defaults to false.
                CreateProperty(PropertyNames.FillTimeSeriesGaps, out fillTimeSeriesGaps, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.FillTimeSeriesGaps, out fillTimeSeriesGaps);
            }

            // Version 9
            if (containerPersistedVersion.MajorVersion < 9)
            {
                // Data older than version 9 has no ShowDescription entry, so the description
                // starts hidden.
                CreateProperty(PropertyNames.ShowDescription, out showDescription, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ShowDescription, out showDescription);
            }

            // Version 11
            DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.DescriptionFont);

            // Version 12
            if (containerPersistedVersion.MajorVersion < 12)
            {
                // Before version 12 the description was stored as a plain string under the
                // Description property name. It is wrapped into a PreprocessorNode here. Every
                // other member introduced in version 12 gets its default in this branch.
                string descriptionText = info.GetString(PropertyNames.Description.Internals.Name);
                CreateReadOnlyProperty(PropertyNames.DescriptionExpression, new PreprocessorNode(descriptionText, string.Empty), out description);
                CreateReadOnlyProperty(PrivatePropertyNames.Rules, new FilterRuleCollection(), out filterRules);
                CreateReadOnlyProperty(PrivatePropertyNames.RuleLegendItem, new LegendFilterRuleItem(false), out legendFilterRuleItem);          
                CreateTransparencyProperty(out transparency);
                CreateProperty(PropertyNames.ShowMultipleTablesMismatchWarnings, out showMultipleTablesMismatchWarnings, true);//Must be true for old visualization prior to 1.1.1
                CreateProperty(PropertyNames.MultipleTableMatches, out multipleTableMatches, new MatchedExpressionList());
                CreateProperty(PropertyNames.UseSeparateColorForMarkedItems, out useSeparateColorForMarkedItems, true);
            }
            else
            {
                // From version 12 on, the description and the members introduced alongside it are
                // read directly, under the same names GetObjectData writes.
                DeserializeReadOnlyProperty(info, context, PropertyNames.DescriptionExpression, out description);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, out filterRules);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleLegendItem, out legendFilterRuleItem);
                DeserializeProperty(info, context, PropertyNames.Transparency, out transparency);
                DeserializeProperty(info, context, PropertyNames.ShowMultipleTablesMismatchWarnings, out showMultipleTablesMismatchWarnings);
                DeserializeProperty(info, context, PropertyNames.MultipleTableMatches, out multipleTableMatches);
                DeserializeProperty(info, context, PropertyNames.UseSeparateColorForMarkedItems, out useSeparateColorForMarkedItems);
            }

            // The data configurations and implicit properties are never read from the stream. They
            // are rebuilt after all persisted properties are in place.
            InitRuntimeNodes(out partialDataConfiguration, out dataConfiguration, out implicitProperties);
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="info">The structure that holds all the data needed for serialization or deserialization.</param>
        /// <param name="context">Describes the source and destination of the serialized stream specified by <paramref name="info"/></param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, so the base part of the stream matches what the base
            // deserialization constructor reads.
            base.GetObjectData(info, context);

            // Mirrors the constructor: the plot data model is written only when the context is not
            // persistence, clone or fragment serialization.
            if (!context.IsPersistenceOrCloneOrFragmentSerialization())
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PlotDataModel, plotDataModel);

            // The description is always written under DescriptionExpression. This matches the
            // version 12 and later read path, not the old plain-string entry.
            SerializeReadOnlyProperty(info, context, PropertyNames.DescriptionExpression, description);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Data, data);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Legend, legend);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendTitleItem, legendTitleItem);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendDescriptionItem, legendDescriptionItem);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleLegendItem, legendFilterRuleItem);
            // The horizontal legend is written only when the target format is version 56 or newer.
            // The reader creates a default for anything older.
            if (context.GetPersistingVersion().MajorVersion >= 56)
            {
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.HorizontalLegend, horizontalLegend);
            }
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, filterRules);           
            // Unlike the horizontal legend, these properties are written whatever the target
            // version.
            SerializeProperty(info, context, fillTimeSeriesGaps);
            SerializeProperty(info, context, showMultipleTablesMismatchWarnings);
            SerializeProperty(info, context, showDescription);
            SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.DescriptionFont);
            SerializeProperty(info, context, transparency);
            SerializeProperty(info, context, useSeparateColorForMarkedItems);
            SerializeProperty(info, context, multipleTableMatches);
        }


        /// <summary>
        /// The actual number of table columns used by the visualizations axes. This can be used to display an indicator that more columns have been used .
        /// If the visualization is not supported this will be set to -1 .
        /// In the case that the base tables (categorical axes), (color axis/axes), marking and are more axes columns than the <see cref="System.Int32.MaxValue"/> it will be assigned was well.
        /// </summary>
        /// <typeparam name="TVisualization">The type of visualization the compute count on. Needed to identify the unique visualization properties to search for.</typeparam>
        /// <param name="visualization">The visualization that should be counted</param>
        /// <param name="columnCountComputer">Function that computes the column count</param>
        /// <param name="columnCount">computed column count is written back into local variable here</param>
        [Internal.DoNotUseOutsideAssembly]
        internal static void AssignColumnCountButIfAlteredRenderingAssignZero<TVisualization>(TVisualization visualization, Func<TVisualization, int> columnCountComputer, out int columnCount)
            where TVisualization : Visualization
        {
            // A visualization with altered rendering reports 0 without calling the computer. For
            // example, a computer that would return 7 is never invoked, and columnCount becomes 0.
            columnCount = visualization.HasAlteredRendering() ? 0 : columnCountComputer.Invoke(visualization);
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // Runs after the base compatibility pass, so legend fixes see an already resolved base
            // node.
            ResolveLegendCompatibility();
        }

        internal virtual void ResolveLegendCompatibility()
        {
            List<LegendItem> defaultItems = new List<LegendItem>();
            // The subtype fills the list with the legend items it would create by default. The
            // legend then merges them with the items it already holds.
            this.GetDefaultLegendItems(defaultItems);
            this.legend.MergeLegendItems(defaultItems);
        }

        [Internal.DoNotUseOutsideAssembly]
        internal RectangleF LayoutLegend(ref RectangleF layoutRectangle, float leftPanelPreferredWidth, float rightPanelPreferredWidth, float bottomPanelPreferredHeight, float topPanelPreferredHeight)
        {
            // A hidden legend yields RectangleF.Empty and leaves layoutRectangle untouched.
            RectangleF legendRectangle = RectangleF.Empty;

            if (!this.Legend.Visible)
            {
                return legendRectangle;
            }

            PlotLayout layout = new PlotLayout();
            // PlotLayout works in whole pixels, so each float size is rounded to the nearest
            // integer.
            layout.TopPanelPreferredHeight = (int)Math.Round(topPanelPreferredHeight);
            layout.BottomPanelPreferredHeight = (int)Math.Round(bottomPanelPreferredHeight);
            layout.LeftPanelPreferredWidth = (int)Math.Round(leftPanelPreferredWidth);
            layout.RightPanelPreferredWidth = (int)Math.Round(rightPanelPreferredWidth);
            layout.LegendWidth = this.Legend.Width;

            var layoutArea = new Rectangle(
                (int)Math.Round(layoutRectangle.X),
                (int)Math.Round(layoutRectangle.Y),
                (int)Math.Round(layoutRectangle.Width),
                (int)Math.Round(layoutRectangle.Height));
            // The layout computes LegendBounds from the legend width, the preferred panel sizes
            // and the rounded area. Only the computed width is used below.
            layout.Layout(layoutArea);

            int legendWidth = layout.LegendBounds.Width;

            // The plot area loses the legend width. By default the legend sits at the new right
            // edge: X=0 and Width=500 with a 100-pixel legend give Width=400 and a legend starting
            // at 400.
            layoutRectangle.Width -= legendWidth;
            float legendStartX = layoutRectangle.Right;
            if (this.Legend.Dock == LegendDock.Left)
            {
                // With left docking, the plot area is shifted right by the legend width and the
                // legend takes the freed left strip. In the same example the plot becomes X=100
                // with Width=400, and the legend starts at 0.
                layoutRectangle.Offset(legendWidth, 0);
                legendStartX = layoutRectangle.Left - legendWidth;
            }

            // The legend spans the full height of the plot area that remains.
            legendRectangle = new RectangleF(legendStartX, layoutRectangle.Y, legendWidth, layoutRectangle.Height);
            return legendRectangle;
        }

        [Internal.DoNotUseOutsideAssembly]
        internal RectangleF LayoutDescription(ref RectangleF layoutRectangle, SfGraphics graphics)
        {
            RectangleF descriptionRectangle = RectangleF.Empty;

            // With an empty or hidden description, RectangleF.Empty is returned and the plot area
            // is left as it was.
            if (Description.Length == 0 || !ShowDescription)
            {
                return descriptionRectangle;
            }

            // Measures the text wrapped to the width of the plot area and rounds the result up to
            // whole pixels.
            var descriptionSize = Size.Ceiling(graphics.MeasureString(Description, DescriptionFont, (int)layoutRectangle.Width, SfStringFormat.GenericDefault));
            // The description never takes more than half the height. With a 300-pixel area and 200
            // pixels of measured text, the height is capped at 150.
            if (descriptionSize.Height > layoutRectangle.Height / 2)
            {
                descriptionSize.Height = (int)Math.Ceiling(layoutRectangle.Height / 2);
            }

            // Places the description at the top of the area, then moves the plot area down and
            // shortens it by the same height. For example, Y=0 and Height=300 with a 150-pixel
            // description become Y=150 and Height=150.
            descriptionRectangle = new RectangleF(layoutRectangle.Location, descriptionSize);
            layoutRectangle.Height -= descriptionRectangle.Height;
            layoutRectangle.Offset(0, descriptionRectangle.Height);
            return descriptionRectangle;
        }

        [Internal.DoNotUseOutsideAssembly]
        internal void DrawDescription(SfGraphics graphics, RectangleF descriptionRectangle)
        {
            // The description is read once, so measuring and drawing use the same text.
            string description = Description;

            if (description.Length == 0)
            {
                return;
            }

            int printLength;
            int linesFilled;
            // Finds how many characters fit in the given rectangle with this font. The text is cut
            // to that count, so text that does not fit, such as the part beyond a capped height,
            // is dropped rather than drawn past the box.
            graphics.MeasureString(description, DescriptionFont, descriptionRectangle.Size, SfStringFormat.GenericDefault, out printLength, out linesFilled);

            description = description.Substring(0, printLength);

            // The brush is disposed as soon as the string is drawn.
            using (SfBrush descriptionBrush = new SfSolidBrush(StyleManager.GetDescriptionFontColor()))
            {
                graphics.DrawString(description, DescriptionFont, descriptionBrush, descriptionRectangle);
            }
        }

        [Internal.DoNotUseOutsideAssembly]
        internal RectangleF LayoutLegend(ref RectangleF layoutRectangle, float leftPanelPreferredWidth, float bottomPanelPreferredHeight, float topPanelPreferredHeight)
        {
            // Treats the missing right panel as zero width.
            return this.LayoutLegend(ref layoutRectangle, leftPanelPreferredWidth, rightPanelPreferredWidth: 0.0f, bottomPanelPreferredHeight: bottomPanelPreferredHeight, topPanelPreferredHeight: topPanelPreferredHeight);
        }

        [Internal.DoNotUseOutsideAssembly]
        internal RectangleF LayoutLegend(ref RectangleF layoutRectangle)
        {
            // Lays out the legend as if no side, top or bottom panels were present.
            return this.LayoutLegend(ref layoutRectangle, leftPanelPreferredWidth: 0.0f, bottomPanelPreferredHeight: 0.0f, topPanelPreferredHeight: 0.0f);
        }

        private static IDataFormatter CreateAxisFormatterImplementation(DataType dataType)
        {
            // A numeric data type gets its localized formatter, cast to NumberFormatter, and set
            // to plain number format with automatic decimals. Any other type gets null.
            if (dataType.IsNumeric)
            {
                var formatter = (NumberFormatter)dataType.CreateLocalizedFormatter();
                formatter.Category = NumberFormatCategory.Number;
                formatter.DecimalDigitsMode = DecimalDigitsMode.Auto;
                return formatter;
            }
            return null;
        }

        /// <summary>
        /// Enumerates the columns of the plot data view that group the data of this visualization.
        /// </summary>
        internal IEnumerable<IDataColumn> EnumerateGroupingDimensions()
        {
            // This is an iterator, so the view and configurations are read lazily as the caller
            // enumerates.
            DataView2WithHierarchies dataView = this.PlotDataModel.View;

            foreach (PlotDataAxisConfiguration axisConfiguration in DataConfiguration.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
            {
                // Only outer categorical axes count as grouping dimensions. Inner axes are
                // skipped.
                if (axisConfiguration.IsInner)
                {
                    continue;
                }

                // The grouping column of a categorical axis is the axis name followed by
                // LeafNodeIndex. An axis with no such column in the view yields nothing.
                string leafNodeIndexColumnName = axisConfiguration.Name + "LeafNodeIndex";
                IDataColumn column;
                if (((DataView2)dataView).TryGetColumn(leafNodeIndexColumnName, out column))
                {
                    yield return column;
                }
            }

            foreach (PlotDataAxisConfiguration axisConfiguration in DataConfiguration.ContinuousNonEmptyAxisConfigurations)
            {
                // A continuous axis qualifies only if all of these hold. It must be outer, and it
                // must not use binning, since binned axes come from the first loop. It must not
                // annotate another axis, and it must have exactly one expression.
                if (axisConfiguration.IsInner || axisConfiguration.IsContinuousBinning || !string.IsNullOrEmpty(axisConfiguration.AnnotatesAxis) || !axisConfiguration.Expressions.IsSingle)
                {
                    continue;
                }

                AxisExpressionParsed expression = axisConfiguration.Expressions[0];
                if (expression.IsSimpleColumn &&
                    (expression.FirstColumnNameQualified.Name == "__UnpivotId__" || expression.FirstColumnNameQualified.Name == "__Subset__"))
                {
                    continue;
                }

                // Only an axis that should aggregate but whose first expression is not aggregating
                // adds a grouping column. That column is looked up under the axis name itself.
                if (axisConfiguration.ShouldAggregate && !axisConfiguration.IsAggregating[0])
                {
                    IDataColumn column;
                    if (((DataView2)dataView).TryGetColumn(axisConfiguration.Name, out column))
                    {
                        yield return column;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the evaluation mode of the axes of this visualization from the data table it uses.
        /// </summary>
        internal void UpdateAxesEvaluationMode()
        {
            // Without a data table, the axes keep their current evaluation mode.
            DataTable dataTable = this.Data.DataTableReference;
            if (dataTable == null)
            {
                return;
            }

            // External tables evaluate axes on filtered data, and all other tables on all data.
            AxisEvaluationMode evaluationMode = dataTable.IsExternal ? AxisEvaluationMode.FilteredData : AxisEvaluationMode.AllData;
            ForEachNodeInSubTree(node =>
            {
                Axis axis = node as Axis;
                // Only axes whose Visualization ancestor is this visualization are changed. Axes
                // belonging to other visualizations in the subtree keep their mode.
                if (axis != null && this.Equals(axis.GetAncestor<Visualization>()))
                {
                    axis.EvaluationMode = evaluationMode;
                }
            });
        }

        #region IPlotDataConfigurationProvider

        PlotDataConfiguration IPlotDataConfigurationProvider.DataConfiguration
        {
            get { return this.DataConfiguration; }
        }

        Trigger IPlotDataConfigurationProvider.DataConfigurationTrigger
        {
            // Fires when the DataConfiguration property of this visualization changes.
            get { return Trigger.CreatePropertyTrigger(this, Visualization.PropertyNames.DataConfiguration); }
        }

        #endregion


        #region IPlotActiveRangeProvider

        IList<Data.Range> IPlotActiveRangeProvider.GetActiveRanges(Axis target, bool usingFeatures, IList<bool> forcePositives)
        {
            // Pre-fills one InvalidRange per forcePositives entry, so the per-type hook can set
            // ranges by index. Any entry it leaves alone stays invalid.
            ChunkedList<Data.Range> result = new ChunkedList<Data.Range>(forcePositives.Count);
            for (int i = 0; i < forcePositives.Count; i++)
            {
                result.Add(Elteno.Dxp.Data.Range.InvalidRange);
            }
            this.GetActiveRanges(target, result, usingFeatures, forcePositives);
            return result;
        }

        Trigger IPlotActiveRangeProvider.GetActiveRangeTrigger(Axis target)
        {
            List<Trigger> triggers = new List<Trigger>();
            // The per-type hook adds its triggers to the list, and they are combined into one
            // composite trigger.
            this.GetActiveRangesTrigger(target, triggers);
            return Trigger.CreateCompositeTrigger(triggers.ToArray());
        }

        bool IPlotActiveRangeProvider.IsNormalizedAxis(Axis target)
        {
            return this.IsNormalizedAxis(target);
        }

        /// <summary>
        /// Axes are not normalized by default. Subtypes override this to report normalized axes.
        /// </summary>
        internal virtual bool IsNormalizedAxis(Axis target)
        {
            return false;
        }

        #endregion

        #region IPlotSortOrderProvider

        void IPlotSortOrderProvider.SetSortOrder(DocumentNode target, CategoryMapper rowMapper)
        {
            this.SetSortOrder(target, rowMapper);
        }

        Trigger IPlotSortOrderProvider.GetSortOrderTrigger(DocumentNode target)
        {
            List<Trigger> triggers = new List<Trigger>();
            // Same pattern as the active range trigger: collects the hook's triggers and combines
            // them into one composite.
            this.GetSortOrderTrigger(target, triggers);
            return Trigger.CreateCompositeTrigger(triggers.ToArray());
        }
        #endregion



        internal VisualViewContext CreatePlotViewContext(Box containerBox)
        {
            // Non-virtual entry point; subtypes customize the view context through
            // InternalCreatePlotViewContext.
            return this.InternalCreatePlotViewContext(containerBox);
        }

        internal virtual VisualViewContext InternalCreatePlotViewContext(Box containerBox)
        {
            // The default context wraps only the container box.
            return new VisualViewContext(containerBox);
        }


        /// <summary>
        /// Returns the IEnumerable of configurable properties configurable by the visuals configuration endpoint.
        /// </summary>
        internal virtual IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            // The data configuration comes first and is always produced.
            yield return Elteno.Dxp.Application.Visuals.Configuration.Data.DataConfiguration.Create(this);

            // Two-dimensional and three-dimensional scale axes each get their own configuration
            // type, in that order.
            foreach (var axis in GetAxes().OfType<ScaleAxis>())
            {
                yield return ScaleAxisConfiguration.Create(axis);
            }

            foreach (var axis in GetAxes().OfType<ScaleAxis3D>())
            {
                yield return ScaleAxis3DConfiguration.Create(axis);
            }

            if (!this.SupportsVisibleLegend || // since there's no legend item on the chart, showing marking node is counter-intuitive
                this.Legend.Items.Any(item => item.Equals(this.Data.MarkingLegendItem))) // if a visualization has a marking legend item
            {
                yield return MarkingConfiguration.Create(this);
            }

            // Color configuration is produced only under the feature toggle, and only for a
            // visualization with a color axis. Fixed colors come before color-by.
            if (FeatureToggles.ColorByConfigurationCard && this is IColorAxis colorableVisualization && colorableVisualization.ColorAxis != null)
            {
                yield return FixedColorsConfiguration.Create(this);
                yield return ColorByConfiguration.Create(this);
            }

            yield return DescriptionConfiguration.Create(this);
            yield return LegendConfiguration.Create(this);

            if (FeatureToggles.ActionsWebUI && this.Visual != null)
            {
                // Action configuration also needs a Document above the context. Without one,
                // nothing is produced for actions.
                var document = Context.GetAncestor<Document>();
                if (document != null)
                {
                    yield return ActionControlConfiguration.Create(this.Visual.ActionTriggers, document.ExternalActions);
                }
            } 
        }

        internal virtual BaseScaleAdapter<ScaleAxis> CreateScaleAdapter(ScaleAxis axis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode, IScalesComputer<KeyValuePair<CategoryKey, string>> scalesComputer, IScalesComputer<CategoryKey> colorComputer)
        {
            // The scale modes are checked in this order and the first match decides the adapter.
            // An axis matching none of them gets null.
            var multipleScalingAxis = MultipleScalingAxisAdapter.FromAxis(axis);
            if (multipleScalingAxis.IsSingleScale)
            {
                return new SingleScaleAdapter(axis, handleFormattingAction, getFormattingNode);
            }
            if (multipleScalingAxis.IsDualScales)
            {
                return new DualScaleAdapter(handleFormattingAction, getFormattingNode, colorComputer);
            }
            if (multipleScalingAxis.ScaleByColor)
            {
                return new MultipleColorScaleAdapter(handleFormattingAction, getFormattingNode, scalesComputer, colorComputer);
            }
            if (multipleScalingAxis.ScaleByPanel)
            {
                return new MultipleTrellisScaleAdapter(handleFormattingAction, getFormattingNode, scalesComputer);
            }
            if (multipleScalingAxis.ScaleByLine)
            {
                return new LineScaleAdapter();
            }
            return null;
        }

        internal override IEnumerable<IConfigurableNode> GetConfigurableNodes()
        {
            // Exposes this visualization as a single configurable node, passed null as its second
            // argument.
            yield return new ConfigurableVisualization<Visualization>(this, null);
        }
    }
    #pragma warning restore 1591
}
