/*
 * Builds the settings model for a chart scale axis and writes edited settings back to the axis.
 * Get reads an axis snapshot through the scale adapter that matches the current scaling mode and
 * packs scales, scale types, keys and label rendering into an AxisSettings. Set either performs
 * one requested operation or runs the full path: change the scale type, refresh the adapter, apply
 * the expression, then the scale configuration. For axes other than the X axis, two nested
 * background computers stream category lists. They raise the update event only when the active
 * scaling mode uses their data, and every adapter created by GetCurrentScale receives them.
 * Dispose releases both computers and their last results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    /// <summary>
    /// Instances come only from Create, and the owner must call Dispose to stop the background
    /// computers.
    /// </summary>
    internal class ScaleAxisConfiguration : BaseScaleAxisConfiguration<ScaleAxis>, IDisposable
    {
        /// <summary>
        /// Stays null on the X axis, or when the ancestor visualization exposes no color axis
        /// through IColorAxis.
        /// </summary>
        private readonly ColorComputer colorComputer = null;
        /// <summary>
        /// Stays null on the X axis; every other axis gets one.
        /// </summary>
        private readonly ScalesComputer scalesComputer = null;
        /// <summary>
        /// Computed once at construction and reused by every Get call for the label rendering
        /// settings.
        /// </summary>
        private readonly IEnumerable<TypeIdentifier> availableValueRenderers = null;

        /// <summary>
        /// The renderer list is built before the X-axis check, so X axes also get label renderers,
        /// but no computers. IsXAxis reads Visualization and Axis from the base class, so it can
        /// run only after base(axis) has set them.
        /// </summary>
        private ScaleAxisConfiguration(ScaleAxis axis) : base(axis)
        {
            // Shared callback for colorComputer and scalesComputer.
            void NewResultCallback()
            {
                // Forwards to OnUpdateEvent with empty arguments; each computer calls this only
                // when the current scaling mode depends on its result.
                OnUpdateEvent(EventArgs.Empty);
            }

            // An axis with no expressions gets an empty renderer list, and no
            // ScaleLabelsRendererSettingsAdapter is built for it; GetOnChangeTrigger applies the
            // same guard.
            if (axis.PlotExpression.AxisExpressions.Count <= 0)
            {
                availableValueRenderers = new List<TypeIdentifier>();
            }
            else
            {
                // ToArray materializes the renderers now, so later Get calls do not enumerate the
                // adapter again.
                availableValueRenderers = new ScaleLabelsRendererSettingsAdapter(axis).AvailableValueRenderers.ToArray();
            }

            // Returning here leaves both computers null, so ScalesComputerResult,
            // ColorComputerResult and the color trigger in GetOnChangeTrigger are all null for the
            // X axis.
            if (IsXAxis())
            {
                return;
            }

            scalesComputer = new ScalesComputer(axis, NewResultCallback);
            // The color axis is found through the ancestor Visualization; if that visualization
            // does not implement IColorAxis, no color computer is created.
            var colorAxis = (axis.Context.GetAncestor<Visualization>() as IColorAxis)?.ColorAxis;

            if (colorAxis is not null)
            {
                colorComputer = new ColorComputer(axis, colorAxis, NewResultCallback);
            }
        }

        /// <summary>
        /// Null when no scales computer exists. The reference is read under the computer's lock,
        /// but a newer result can replace and dispose it afterwards.
        /// </summary>
        public StreamingSnapshotResult<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> ScalesComputerResult => scalesComputer?.Result;

        /// <summary>
        /// Null on the X axis or without a color axis; otherwise the latest streamed list of color
        /// category keys.
        /// </summary>
        public StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> ColorComputerResult => colorComputer?.Result;

        public static ScaleAxisConfiguration Create(ScaleAxis axis) => new(axis);

        /// <summary>
        /// Null-conditional calls are needed because either computer may never have been created.
        /// </summary>
        public void Dispose()
        {
            scalesComputer?.Dispose();
            colorComputer?.Dispose();
        }

        /// <summary>
        /// Builds a fresh AxisSettings on every call; a new scale adapter is created for the
        /// snapshot, so the result reflects the scaling mode at call time.
        /// </summary>
        public override AxisSettings Get(ScaleAxis axisSnapshot)
        {
            Visualization visualization = axisSnapshot.Context.GetAncestor<Visualization>();
            // Takes the first ColorAxis among the visualization's axes; it may be null, and every
            // later use goes through the null-conditional operator.
            ColorAxis colorAxisSnapshot = visualization.GetAxes().OfType<ColorAxis>().FirstOrDefault();
            var scaleAdapter = this.GetCurrentScale(axisSnapshot);

            var defaultScales = scaleAdapter.GetDefaultScales(axisSnapshot);
            var individualScales = scaleAdapter.GetIndividualConfiguredScales(axisSnapshot);
            // Both branches produce exactly one container under the same panel or columns key; the
            // only difference is an empty scales array when nothing is configured individually.
            ConfiguredScalesContainer[] individualConfiguredScales = individualScales.Count > 0
                ? new[]
                    { new ConfiguredScalesContainer(GetPanelOrColumnsKey(), individualScales.ToArray()) }
                : new[] { new ConfiguredScalesContainer(GetPanelOrColumnsKey(), Array.Empty<IndividualConfiguredScale>()) };

            // Null parts interpolate as empty text, so a table id t1 with expression [Region]
            // gives "t1-[Region]", while no table and no color axis give "-".
            string colorAxisKey = $"{visualization.Data.DataTableReference?.Id}-{colorAxisSnapshot?.Expression}";
            // Box plots get no label rendering settings; every other visualization gets settings
            // filtered by the renderers gathered at construction.
            var labelRendering = visualization is not BoxPlot ? LabelRendering.GetLabelRenderingSettings(axisSnapshot, availableValueRenderers) : null;

            var visualizationData = axisSnapshot.Context.GetService<VisualizationData>();
            // The manual axis selector is offered only when a VisualizationData service with a
            // data table exists and the axis supports axis modes or is categorical. When shown, an
            // axis named exactly X maps to ScaleAxisX and any other name to ScaleAxisY.
            var showManualAxisSelector = visualizationData is not null && visualizationData.DataTableReference is not null &&
                (((IDataAxis)axisSnapshot).Configuration.SupportsAxisModes || axisSnapshot.AxisMode == AxisMode.Categorical);

            return new AxisSettings(
                new IgnoreObjectValueType<Guid>(Axis.DocumentNodeId),
                new IgnoreObjectValueType<Guid>(visualization.Visual?.Id),
                new IgnoreObject<string>(visualization.TypeId.Name),
                new IgnoreObjectValueType<bool>(GetTransposedData(visualization).Item1),
                new IgnoreObject<IExpression>(new IExpression(axisSnapshot.Expression, GetAxisExpressionParts().ToArray())),
                AxisType(axisSnapshot),
                new IgnoreObject<ScaleTypesList>(new ScaleTypesList(GetScaleTypes())),
                defaultScales.ToArray(),
                individualConfiguredScales,
                showManualAxisSelector ? axisSnapshot.Name.EqualsOrdinal("X") ? ScaleAxisType.ScaleAxisX : ScaleAxisType.ScaleAxisY : (ScaleAxisType?)null,
                null,
                null,
                new IndividualScaleSettings(new IgnoreObject<string>(colorAxisKey)),
                new ScaleDockSettings(null, null),
                labelRendering);

            // Splits the axis expression into one part per color category, but only when the axis
            // subsets its expressions; otherwise it returns an empty list.
            List<ExpressionPart> GetAxisExpressionParts()
            {
                if (!axisSnapshot.IsSubsettingExpressions())
                {
                    return new List<ExpressionPart>();
                }

                // Stays empty if there is no color computer result, or if its value is null.
                List<ExpressionPart> expressionParts = new List<ExpressionPart>();
                this.ColorComputerResult?.Read(
                    scaleAxis =>
                    {
                        // The category at index idx pairs with the idx-th plot expression part and
                        // with that category's dock in Scale.IndexedDock. For example, categories
                        // A and B give parts (A, first expression, dock of A) and (B, second
                        // expression, dock of B).
                        expressionParts = this.ColorComputerResult?.Value?.Select((categoryKey, idx) => new ExpressionPart(
                            categoryKey.ToString(),
                            scaleAxis.PlotExpression.GetPartAsPlotExpression(idx).InputString,
                            scaleAxis.Scale.IndexedDock[categoryKey])).ToList() ?? new List<ExpressionPart>();
                    });
                return expressionParts;
            }

            // Scale properties

            ScaleTypeItem[] GetScaleTypes()
            {
                // Computes the supported set once, then marks each scale type in
                // ScaleTypes.AllScaleTypes as active and supported against it.
                var supportedScaleTypes = GetSupportedScales();
                return ScaleTypes.AllScaleTypes.Select(scaleType => CreateScaleTypeItem(scaleType, supportedScaleTypes)).ToArray();
            }

            HashSet<ScaleType> GetSupportedScales()
            {
                // Axes whose configuration does not support multiple scalings may use only the
                // single scale, whatever the chart type.
                if (!axisSnapshot.Configuration.SupportsMultipleScalings)
                {
                    return ScaleTypes.SingleOnly;
                }

                // Type patterns are checked in order, and any chart that is neither a waterfall
                // nor a line chart gets every scale type.
                return visualization switch
                {
                    WaterfallChart => ScaleTypes.SingleAndMultipleTrellis, // Waterfall supports single, and multiple trellis but not multiple color.
                    LineChart => ScaleTypes.LineChartAll,
                    _ => ScaleTypes.All
                };
            }

            // IsActive is true only for the scale type of the adapter used in this Get call;
            // IsSupported tells whether the type is in the supported set.
            ScaleTypeItem CreateScaleTypeItem(ScaleType scaleType, ICollection<ScaleType> supportedScales) =>
                new ScaleTypeItem(
                    scaleType.ToString(),
                    scaleType,
                    new bool?(scaleAdapter.ScaleType == scaleType),
                    new bool?(supportedScales.Contains(scaleType)));

            // Identifies which panels or columns the individual scales belong to. The key stays
            // empty for single and dual scales, and for multiple trellis on a visualization that
            // is not a TrellisVisualization.
            string GetPanelOrColumnsKey()
            {
                string key = string.Empty;
                ScaleType scaleType = scaleAdapter.ScaleType;

                if (scaleType == ScaleType.MultipleColor)
                {
                    // For example, color expression [Region] gives "MultipleColor.[Region]".
                    key = $"{scaleType}.{colorAxisSnapshot?.Expression}";
                }
                else if (scaleType == ScaleType.MultipleTrellis && visualization is TrellisVisualization trellisVisualization)
                {
                    var trellis = trellisVisualization.Trellis;
                    // Rows-and-columns trellis joins the row, column and page expressions; every
                    // other trellis mode uses only the panel expression.
                    key = trellis.TrellisMode switch
                    {
                        TrellisMode.RowsColumns => $"{scaleType}.{trellis.RowAxis.Expression}.{trellis.ColumnAxis.Expression}.{trellis.PageAxis.Expression}",
                        _ => $"{scaleType}.{trellis.PanelAxis.Expression}"
                    };
                }

                return key;
            }
        }

        /// <summary>
        /// The name is compared ordinally with "X", so any other name, including a lowercase x, is
        /// treated as Y.
        /// </summary>
        private static XYZAxisType AxisType(ScaleAxis axisSnapshot) => axisSnapshot.Name.EqualsOrdinal("X") ? XYZAxisType.X : XYZAxisType.Y;

        /// <summary>
        /// Resolves a merge key in a fixed order: first a ScaleDock name, then a
        /// GeneralScaleIdentifier, which maps to CategoryKey.Empty, then the current adapter's
        /// CategoryKeyDict. It returns null when nothing matches.
        /// </summary>
        public override CategoryKey MergeKeyToCategoryKey(string mergeKey)
        {
            // Enum.TryParse also accepts numeric text such as "1", so numeric keys resolve as
            // docks before the dictionary is consulted.
            if (Enum.TryParse(mergeKey, out ScaleDock scaleDock))
            {
                return new CategoryKey(scaleDock);
            }

            if (Enum.TryParse(mergeKey, out GeneralScaleIdentifier _))
            {
                return CategoryKey.Empty;
            }

            var scaleAdapter = this.GetCurrentScale(Axis);
            // The null check keeps a null key away from the dictionary lookup, since Enum.TryParse
            // has already returned false for it.
            if (mergeKey is not null && scaleAdapter.CategoryKeyDict.TryGetValue(mergeKey, out var key))
            {
                return key;
            }

            return null;
        }

        /// <summary>
        /// Combines every source that should refresh the settings: label and dock properties of the
        /// scale, scaling, range and expression properties of the axis, formatting, and the
        /// multiple-scaling adapter. It also adds triggers from the adapter that is current when
        /// this method runs, the transposed-data trigger, the color axis trigger (null on the X
        /// axis) and the renderer trigger when expressions exist.
        /// </summary>
        public override Trigger GetOnChangeTrigger() =>
            Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Axis.Scale, ScaleBase.PropertyNames.ShowLabels, ScaleBase.PropertyNames.LabelOrientation, ScaleBase.PropertyNames.MaximumNumberOfTicks, Scale.PropertyNames.LabelLayout,Scale.PropertyNames.Dock),
                Trigger.CreatePropertyTrigger(Axis, ScaleAxisBase.PropertyNames.IndividualScaling, ScaleAxisBase.PropertyNames.IndividualScalingMode, Visuals.Axis.PropertyNames.Expression, ScaleAxisBase.PropertyNames.ShowAxisSelector, ScaleAxisBase.PropertyNames.Reversed,
                    ScaleAxisBase.PropertyNames.TransformType, ScaleAxisBase.PropertyNames.Range, ScaleAxisBase.PropertyNames.ManualZoom),
                this.Axis.Scale.Formatting.CreateFormattingTrigger(),
                MultipleScalingAxisAdapter.FromAxis(Axis).Trigger,
                this.GetCurrentScale(Axis).GetTriggers,
                GetTransposedData(Visualization).Item2,
                colorComputer?.GetColorAxisTrigger(),
                Axis.PlotExpression.AxisExpressions.Count > 0 ? new ScaleLabelsRendererSettingsAdapter(Axis).CreateRendererSettingsChangedTrigger() : null);

        /// <summary>
        /// The checks run in priority order, so if several flags are set, single scale wins over
        /// dual, then color, then panel; null means no flag matched.
        /// </summary>
        public ScaleType? GetCurrentScaleType()
        {
            var scale = MultipleScalingAxisAdapter.FromAxis(Axis);

            if (scale.IsSingleScale)
            {
                return ScaleType.SingleScale;
            }

            if (scale.IsDualScales)
            {
                return ScaleType.DualScale;
            }

            if (scale.ScaleByColor)
            {
                return ScaleType.MultipleColor;
            }

            if (scale.ScaleByPanel)
            {
                return ScaleType.MultipleTrellis;
            }

            return null;
        }

        /// <summary>
        /// Yields resource texts that a search in the properties panel can match. Y axes add the
        /// four scaling-mode labels, and the axis expression itself comes last so expression text
        /// is searchable too.
        /// </summary>
        public override IEnumerable<string> GetSearchStrings(ScaleAxis modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            yield return Resources.VisualizationPropertiesPanel_Axis_Card_Search_Terms;

            var axisType = AxisType(modelSnapshot);
            // The header is formatted with the axis type name, X or Y.
            yield return Resources.VisualizationPropertiesPanel_Axis_Card_Header.Printf(axisType.ToString());

            if (axisType == XYZAxisType.X)
            {
                yield return Resources.VisualizationPropertiesPanel_Axis_Card_Header_Category_Axis;
            }
            else if (axisType == XYZAxisType.Y)
            {
                yield return Resources.VisualizationPropertiesPanel_Axis_Card_Header_Value_Axis;
                yield return Resources.VisualizationPropertiesPanel_AxisSingleScale;
                yield return Resources.VisualizationPropertiesPanel_AxisDualScales;
                yield return Resources.VisualizationPropertiesPanel_AxisMultipleScalesColor;
                yield return Resources.VisualizationPropertiesPanel_AxisMultipleScalesTrellis;
            }

            yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;

            yield return Resources.VisualizationPropertiesPanel_Axis_Position_Scale_Header;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Position_Bottom;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Position_Top;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Position_Left;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Position_Right;

            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Labels_Radio_Header;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Labels_Radio_Horizontal;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Labels_Radio_Vertical;
            yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Settings_Reverse_Scale;

            yield return Resources.VisualizationPropertiesPanel_AxisLabelRenderingTitle;

            yield return Resources.VisualizationPropertiesPanel_Axis_Format_Header;
            yield return modelSnapshot.Expression;
        }

        /// <summary>
        /// Returns the incoming settings unchanged together with an error flag. The flag is set
        /// only by the scale configuration paths; every other operation reports false.
        /// </summary>
        public override (AxisSettings, bool) Set(AxisSettings axisSettings)
        {
            // Assigned inside the local functions below, which capture it together with
            // scaleAdapter.
            bool containsError;
            BaseScaleAdapter<ScaleAxis> scaleAdapter = this.GetCurrentScale(Axis);

            // scaleAdapter is captured as a variable, so after the scale type change below this
            // call uses the refreshed adapter.
            bool SetScaleConfiguration()
            {
                containsError = scaleAdapter.Set(Axis, axisSettings);
                return containsError;
            }

            // Runs the same adapter Set call as the scale configuration path and reports its error
            // flag.
            bool SetLabelRenderingOperation()
            {
                containsError = scaleAdapter.Set(Axis, axisSettings);
                return containsError;
            }

            // Does nothing when the incoming settings carry no expression.
            void SetExpression()
            {
                var expContainer = axisSettings.Expression?.Value;

                if (expContainer?.Expression is null)
                {
                    return;
                }

                var expressionAdapter = new ScaleAxisExpressionAdapter(Axis, ScaleDock.Near);

                // If the axis is subsetting, it means that the expression is divided between near and far dock scale adapters.
                if (Axis.IsSubsettingExpressions() && expContainer.Parts is not null)
                {
                    // With a subsetting axis, the parts are split by their dock, and the near and
                    // far dock adapters each receive their own parsed expression.
                    var expressionParts = expContainer.Parts;
                    var nearDockExpression = GetDockedPlotExpression(ScaleDock.Near, expressionParts);
                    var farDockExpression = GetDockedPlotExpression(ScaleDock.Far, expressionParts);
                    var farScaleDockExpressionAdapter = new ScaleAxisExpressionAdapter(Axis, ScaleDock.Far);

                    expressionAdapter.SetExpressionsWithHeuristics(nearDockExpression, -1, -1);
                    farScaleDockExpressionAdapter.SetExpressionsWithHeuristics(farDockExpression, -1, -1);
                }
                else
                {
                    // In this case the expression has not been changed.
                    if (expContainer.Expression.Equals(Axis.Expression))
                    {
                        return;
                    }

                    var parsedFormula = PlotExpressionParsed.Create(expContainer.Expression, Axis);

                    // Passes 0 and the last index of the current axis expressions; for example,
                    // three expressions give 0 and 2.
                    expressionAdapter.SetExpressionsWithHeuristics(parsedFormula, 0, Axis.PlotExpression.AxisExpressions.Count - 1);
                }
            }

            // Picks the first item whose IsActive is true; yields null when none is active.
            ScaleType? GetScaleType() => axisSettings.ScaleTypes.Value.Items.FirstOrDefault(item => item.IsActive.HasValue && item.IsActive.Value)?.ScaleType;

            // Joins the parts of one dock with ", " before parsing. For example, near [A], far [B]
            // and near [C] give "[A], [C]" for near and "[B]" for far; a dock with no parts parses
            // an empty string.
            PlotExpressionParsed GetDockedPlotExpression(ScaleDock scaleDock, IEnumerable<ExpressionPart> expressionParts)
            {
                var expressions = expressionParts.Where(part => part.ScaleDock == scaleDock).Select(part => part.Expression);
                return PlotExpressionParsed.Create(string.Join(", ", expressions), Axis);
            }

            // The scale type is resolved before dispatch, because both the SetScaleType operation
            // and the full path need it.
            ScaleType? scaleType = GetScaleType();
            // When an operation is set, exactly one action runs and the method returns, so the
            // full path below is skipped.
            if (axisSettings.Operation is { } operation)
            {
                switch (operation)
                {
                    case AxisOperation.SetScalePosition:
                        {
                            scaleAdapter.SetScalePosition(Axis, axisSettings);
                            return (axisSettings, false);
                        }
                    case AxisOperation.SetScaleType:
                        {
                            // Only Y axes change scale type, and only when some item is marked
                            // active.
                            if (axisSettings.AxisType == XYZAxisType.Y && scaleType is not null)
                            {
                                ScaleAdapters.ScaleAdapters.SetScaleType(Axis, scaleType.Value);
                            }

                            return (axisSettings, false);
                        }
                    case AxisOperation.ResetScaleConfiguration:
                        {
                            scaleAdapter.Reset(Axis, axisSettings);
                            return (axisSettings, false);
                        }
                    case AxisOperation.SetScaleConfiguration:
                        {
                            containsError = SetScaleConfiguration();
                            return (axisSettings, containsError);
                        }
                    case AxisOperation.SetLabelRenderingOperation:
                        {
                            containsError = SetLabelRenderingOperation();
                            return (axisSettings, containsError);
                        }
                }
            }

            // Full path. The scale type changes first, and the adapter is created again so that
            // the expression and configuration go to the adapter for the new type.
            if (axisSettings.AxisType == XYZAxisType.Y && scaleType is not null)
            {
                ScaleAdapters.ScaleAdapters.SetScaleType(Axis, scaleType.Value);
                scaleAdapter = this.GetCurrentScale(Axis);
            }

            // The expression is applied before the scale configuration, and the formatter is
            // copied last using the possibly refreshed adapter.
            SetExpression();
            containsError = SetScaleConfiguration();
            CopyFormatter(axisSettings, scaleAdapter);
            return (axisSettings, containsError);
        }

        /// <summary>
        /// Creates a new adapter on every call from the visualization's current state and hands it
        /// both computers, either of which may be null.
        /// </summary>
        private BaseScaleAdapter<ScaleAxis> GetCurrentScale(ScaleAxis axis) => Visualization.CreateScaleAdapter(axis, HandleFormatting, GetFormattingNode, this.scalesComputer, this.colorComputer);

        /// <summary>
        /// Returns false for visualizations that do not implement IXyAxes, so their axes always get
        /// the computers.
        /// </summary>
        public bool IsXAxis()
        {
            if (Visualization is IXyAxes visualization)
            {
                return visualization.XAxis.Equals(Axis);
            }

            return false;
        }

        /// <summary>
        /// Streams the axis features as ordered pairs of category key and display label; consumers
        /// read them through Result.
        /// </summary>
        private class ScalesComputer : IScalesComputer<KeyValuePair<CategoryKey, string>>
        {
            private readonly StreamingSnapshotComputer<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> computer;

            /// <summary>
            /// Guarded by lock(this); it is replaced and disposed only inside the completion
            /// callback or Dispose.
            /// </summary>
            private StreamingSnapshotResult<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> result;

            public StreamingSnapshotResult<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> Result
            {
                get
                {
                    lock (this)
                    {
                        return this.result;
                    }
                }
            }

            public ScalesComputer(ScaleAxis axis, Action onNewResult)
            {
                computer = CreateComputer(axis, onNewResult);
            }

            private StreamingSnapshotComputer<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> CreateComputer(ScaleAxis axis, Action newResultCallback)
            {
                // Computes on the ApplicationThread service. It recomputes when the plot data
                // values change or when the value of the scale's automatic dock assignment
                // changes.
                return StreamingSnapshotComputer<ScaleAxis, List<KeyValuePair<CategoryKey, string>>>.Create(
                    axis.Context.GetService<ApplicationThread>(),
                    axis,
                    Trigger.CreateCompositeTrigger(
                        axis.Context.GetService<PlotDataModel>().ValuesTrigger,
                        Trigger.CreateMutablePropertyTrigger<AutomaticScaleDockAssignment>(
                            axis.Scale,
                            Scale.PropertyNames.AutomaticScaleDockAssignment,
                            StatefulRuntimeProperty<ScaleDockAssignment>.PropertyNames.Value)),
                    ComputeFeatures,
                    (result) =>
                    {
                        // The previous result is disposed under the lock before the new one is
                        // stored, so a caller still holding the old reference sees a disposed
                        // object.
                        lock (this)
                        {
                            this.result?.Dispose();
                            this.result = result;
                        }

                        // Listeners are notified only when the axis scales by color or by panel,
                        // the modes that consume feature lists.
                        MultipleScalingAxisAdapter mapCollection = MultipleScalingAxisAdapter.FromAxis(axis);
                        if (mapCollection.ScaleByColor || mapCollection.ScaleByPanel)
                        {
                            newResultCallback();
                        }
                    },
                    () => { });

                // Returns null while the view awaits streaming data, an empty list when the axis
                // has no features, and otherwise one pair for each feature in GetFeatures order.
                List<KeyValuePair<CategoryKey, string>> ComputeFeatures(ScaleAxis node)
                {
                    DataView2 view = node.View;
                    if (view is not null && view.IsAwaitingStreamingData())
                    {
                        return default(List<KeyValuePair<CategoryKey, string>>);
                    }

                    List<KeyValuePair<CategoryKey, string>> features = [];

                    IEnumerable<Feature> orderedFeatures = node.GetFeatures();
                    if (orderedFeatures is null)
                    {
                        return features;
                    }

                    foreach (Feature f in orderedFeatures)
                    {
                        var categoryKey = CategoryKey.CreateFromFeature(f);
                        var label = f.GetDisplayValue((IList<string>)null);
                        features.Add(new KeyValuePair<CategoryKey, string>(categoryKey, label));
                    }
                    
                    return features;
                }
            }

            /// <summary>
            /// Stops the computer before releasing the stored result; this path does not take the
            /// lock.
            /// </summary>
            public void Dispose()
            {
                this.computer.Dispose();

                this.result?.Dispose();
                this.result = null;
            }
        }

        /// <summary>
        /// Streams the category keys of the color axis, used for dual scales and for scaling by
        /// color.
        /// </summary>
        private class ColorComputer : IScalesComputer<CategoryKey>
        {
            private readonly ColorAxis colorAxis;
            private readonly StreamingSnapshotComputer<ScaleAxis, List<CategoryKey>> computer;

            private StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> result;

            public StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> Result
            {
                get
                {
                    lock (this)
                    {
                        return this.result;
                    }
                }
            }

            public ColorComputer(ScaleAxis axis, ColorAxis colorAxis, Action newResultCallback)
            {
                this.colorAxis = colorAxis;
                this.computer = this.CreateComputer(axis, newResultCallback);
            }

            private StreamingSnapshotComputer<ScaleAxis, List<CategoryKey>> CreateComputer(ScaleAxis axis, Action newResultCallback)
            {
                // The trigger is built once here, from the categorical coloring rule present at
                // construction.
                return StreamingSnapshotComputer<ScaleAxis, List<CategoryKey>>.Create(
                    this.colorAxis.Context.GetService<ApplicationThread>(),
                    axis,
                    this.GetColorAxisTrigger(),
                    ComputeCategories,
                    (streamingSnapshotResult) =>
                {
                    lock (this)
                    {
                        this.result?.Dispose();
                        this.result = streamingSnapshotResult;
                    }

                    MultipleScalingAxisAdapter mapCollection = MultipleScalingAxisAdapter.FromAxis(axis);
                    // Unlike the scales computer, this one notifies listeners for dual scales and
                    // for scaling by color.
                    if (mapCollection.IsDualScales || mapCollection.ScaleByColor)
                    {
                        newResultCallback();
                    }
                }, () => { });

                // Reads the ColorAxis service from the snapshot's context rather than the stored
                // colorAxis, so the computation sees snapshot state.
                List<CategoryKey> ComputeCategories(ScaleAxis scaleAxisSnapshot)
                {
                    var colorAxisSnapshot = scaleAxisSnapshot.Context.GetService<ColorAxis>();

                    if (colorAxisSnapshot is null)
                    {
                        return null;
                    }

                    var catRule = colorAxisSnapshot.Coloring.GetCategoricalColorRule();
                    var value = catRule?.AutomaticColorAssignment.Value;

                    // When the keys are available without forcing the data view, they are returned
                    // directly and the view is never consulted.
                    if (colorAxisSnapshot.TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out var values))
                    {
                        return values;
                    }

                    DataView2 view = colorAxisSnapshot.View;
                    var colorColumn = colorAxisSnapshot.Column_Raw;

                    // Null while streaming is pending, which is different from the empty list
                    // returned when no categories exist.
                    if (view is not null && view.IsAwaitingStreamingData())
                    {
                        return null;
                    }

                    // Returns an empty list when there is no view or color column, or when the
                    // view lacks a hierarchy named after the column.
                    if (view is null || colorColumn is null ||
                        !view.ContainsHierarchy(colorColumn.Properties.Name))
                    {
                        return [];
                    }

                    // Yields one category key for each key in the column's hierarchy key set.
                    return view.GetHierarchyKeySet(colorColumn.Properties.Name).Select(key => new CategoryKey(key)).ToList();
                }
            }

            /// <summary>
            /// Without a categorical color rule, it watches the color column and the default color;
            /// otherwise it uses the rule's own category trigger. GetOnChangeTrigger also includes
            /// this trigger.
            /// </summary>
            public Trigger GetColorAxisTrigger()
            {
                var coloring = this.colorAxis.Coloring.GetCategoricalColorRule();

                if (coloring is null)
                {
                    return Trigger.CreateCompositeTrigger(
                        Trigger.CreatePropertyTrigger(this.colorAxis, Visuals.Axis.PropertyNames.Column),
                        Trigger.CreatePropertyTrigger(this.colorAxis.Coloring, Coloring.PropertyNames.DefaultColor));
                }

                return coloring.GetCategoryTrigger();
            }

            public void Dispose()
            {
                // Stops the computer first, then disposes and clears the last result, outside the
                // lock.
                this.computer.Dispose();

                this.result?.Dispose();
                this.result = null;
            }
        }
    }
}
