/*
 * Works out, for each axis of a visualization's data configuration, how the axis's category or
 * hierarchy expressions on the main data table map to columns of the other tables the plot
 * references. It also registers the visualization's document properties, runtime properties,
 * triggers and legend items. MapSecondaryExpressionsPerAxis runs the axis-level
 * MapSecondaryExpressions, which picks the axes that take part, and that calls the table-level
 * overload. The table-level overload matches expressions through MapExpressionCore and collects
 * smearing warnings. BuildMultipleTableMatches flattens the result into the undoable
 * multipleTableMatches list, and AddSecondaryExpressions turns it into per-axis table mappings
 * inside a new PlotDataConfiguration. An invariant keeper rebuilds the matches whenever column
 * relations, visualization relations or any plot-data trigger fires.
 */
namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Base class implementing a default visualization. This is the base class for all visualizations.
    /// </summary>
    public abstract partial class Visualization : Elteno.Dxp.Application.Visuals.VisualContent, Elteno.Dxp.Application.Visuals.Components.IPlotConfigureService, Elteno.Dxp.Data.Visuals.IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, Elteno.Dxp.Data.DataProperties.IDefinesImplicitDataProperties
    {
        [Elteno.Dxp.Internal.ProtectedAttribute()]
        internal abstract void GeneratePlotDetailsCore(System.Collections.Generic.IList<System.Collections.Generic.IList<Elteno.Dxp.Application.Visuals.Components.IPlotDetail>> toolTips);

        /// <summary>
        /// Runtime value computed by PartialDataConfigurationCompute and invalidated by
        /// PartialDataConfigurationTrigger (both wired in InitRuntimeNodes). It is not serialized
        /// and is the input that BuildMultipleTableMatches maps.
        /// </summary>
        [System.NonSerialized]
        private readonly Elteno.Dxp.Framework.DocumentModel.RuntimeProperty<Elteno.Dxp.Data.Visuals.PlotDataConfiguration> partialDataConfiguration;

        /// <summary>
        /// Runtime value computed by DataConfigurationCompute and invalidated by
        /// DataConfigurationTrigger. It is not serialized, so it is rebuilt rather than stored.
        /// </summary>
        [System.NonSerialized]
        private readonly Elteno.Dxp.Framework.DocumentModel.RuntimeProperty<Elteno.Dxp.Data.Visuals.PlotDataConfiguration> dataConfiguration;

        [System.NonSerialized]
        private readonly Elteno.Dxp.Framework.DocumentModel.RuntimeProperty<VisualizationDataPropertyContainer> implicitProperties;

        /// <summary>
        /// Created read-only with an empty expression in the constructor. The Description event
        /// relay fires when this node's PreProcessedExpression changes.
        /// </summary>
        private readonly Elteno.Dxp.Data.Columns.PreprocessorNode description;

        private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<bool> useSeparateColorForMarkedItems;

        /// <summary>
        /// Starts as an empty list. The invariant keeper in DeclareInternalEventHandlers replaces
        /// it only when a freshly built list differs from it.
        /// </summary>
        private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<MatchedExpressionList> multipleTableMatches;

        /// <summary>
        /// Flattens the per-axis, per-table mapping into one list with an entry per matched main
        /// expression. If mapping reports failure, an empty list is returned instead of a partial
        /// one. Axes that do not take part appear as null dictionaries and are skipped. Null slots
        /// (expressions that could not be matched at all) are skipped too.
        /// </summary>
        private MatchedExpressionList BuildMultipleTableMatches()
        {
            var config = PartialDataConfiguration;
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>> warnings;
            System.Collections.Generic.Dictionary<string, string> errors;
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>>> mappedExpressionsPerAxis;
            if (!MapSecondaryExpressionsPerAxis(config, out mappedExpressionsPerAxis, out warnings, out errors))
            {
                return new MatchedExpressionList();
            }
            var result = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<MatchedExpression>(System.Array.Empty<MatchedExpression>());

            foreach (System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>> axis in mappedExpressionsPerAxis)
            {
                if (axis == null)
                {
                    continue;
                }

                foreach (string matchedTable in axis.Keys)
                {
                    foreach (Visualization.MatchedExpressionParsed expression in axis[matchedTable])
                    {
                        if (expression == null)
                        {
                            continue;
                        }

                        // For expressions with no relation to the target table,
                        // SecondaryExpression is null, so the target expression and transform
                        // become null. The entry is still recorded, so the mismatch stays visible
                        // in the list.
                        string targetExpression = expression.SecondaryExpression?.Expression;
                        string targetTransform = expression.SecondaryTransform?.Expression;

                        // Each entry pairs the main table name, main expression and transform text
                        // with the target table and its matched expression, transform and UseKeyOf
                        // flag.
                        var matchedExpression = new Elteno.Dxp.Application.Visuals.MatchedExpression(config.DataTable.Name, expression.MainExpression.Expression, expression.MainTransform.Expression, matchedTable, targetExpression, targetTransform, expression.UseKeyOf);
                        result.Add(matchedExpression);
                    }
                }
            }
            return new MatchedExpressionList(result.Build());
        }

        /// <summary>
        /// Produces a list that lines up by index with partialDataConfiguration.AxisConfigurations,
        /// because AddSecondaryExpressions reads it by axis index. All axes share one warnings
        /// dictionary and one errors dictionary, so a mismatch warning about several axes is merged
        /// into a single message. If any axis reports failure, the output list is set to null and
        /// false is returned.
        /// </summary>
        private bool MapSecondaryExpressionsPerAxis(Elteno.Dxp.Data.Visuals.PlotDataConfiguration partialDataConfiguration, out System.Collections.Generic.List<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>>> mappedExpressionsPerAxis, out System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.IList<System.String>> warnings, out System.Collections.Generic.Dictionary<System.String, System.String> errors)
        {
            mappedExpressionsPerAxis = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>>>();
            warnings = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.IList<System.String>>();
            errors = new System.Collections.Generic.Dictionary<System.String, System.String>();

            foreach (Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration axis in partialDataConfiguration.AxisConfigurations)
            {
                System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>> mappedExpressions;
                if (!MapSecondaryExpressions(partialDataConfiguration, axis, warnings, errors, out mappedExpressions))
                {
                    mappedExpressionsPerAxis = null;
                    return false;
                }
                mappedExpressionsPerAxis.Add(mappedExpressions);
            }
            return true;
        }

        /// <summary>
        /// Decides whether an axis takes part in table matching. Two kinds do: an axis with a
        /// hierarchy expression in categorical or continuous mode, or a continuous axis holding a
        /// single expression that is left unaggregated while the axis aggregates, so it acts as a
        /// category. Example: a continuous axis with one non-aggregated expression and no hierarchy
        /// takes the single-expression path. Every other axis returns true with mappedExpressions
        /// still null, and that null becomes the axis's entry in the per-axis list.
        /// </summary>
        private bool MapSecondaryExpressions(Elteno.Dxp.Data.Visuals.PlotDataConfiguration configuration, Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration axis, System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.IList<System.String>> warnings, System.Collections.Generic.Dictionary<System.String, System.String> errors, out System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>> mappedExpressions)
        {
            mappedExpressions = null;
            bool optimizeForSingleConstantExpression = axis.AxisMode == Elteno.Dxp.Data.Visuals.InternalAxisMode.Continuous
                && axis.HierarchyExpression != null;

            // Since optimizeForSingleConstantExpression already requires a hierarchy in continuous
            // mode, this is true whenever a hierarchy exists and the mode is categorical or
            // continuous.
            bool compoundHierarchyExpression = (axis.AxisMode == Elteno.Dxp.Data.Visuals.InternalAxisMode.Categorical
                || optimizeForSingleConstantExpression) && axis.HierarchyExpression != null;

            bool axisHasSingleCategoryExpression = !compoundHierarchyExpression
                && axis.AxisMode == Elteno.Dxp.Data.Visuals.InternalAxisMode.Continuous
                && axis.Expressions.IsSingle
                && axis.ShouldAggregate
                && !axis.IsAggregating[0];

            if (!axisHasSingleCategoryExpression && !compoundHierarchyExpression)
            {
                return true;
            }

            var axisExpressions = new System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.AxisExpressionParsed>();

            if (axisHasSingleCategoryExpression)
            {
                // Only the first expression is used; IsSingle guarantees it is the only one.
                axisExpressions.Add(axis.Expressions[0]);
            }
            else
            {
                // A hierarchy is expanded into its level expressions, so each level is matched
                // separately and keeps its position in the result lists.
                axisExpressions.AddRange(axis.HierarchyExpression.AsPlotExpression(true).AxisExpressions);
            }

            if (!MapSecondaryExpressions(configuration, axis, axisExpressions, warnings, errors, out mappedExpressions))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each referenced table other than the main one, builds a list of
        /// MatchedExpressionParsed that lines up by index with expressions. A slot is null when the
        /// expression cannot be matched at all. It holds a placeholder with a null secondary
        /// expression when no relation to that table exists. Label expressions can add further
        /// tables in a second pass. The method always returns true.
        /// </summary>
        private bool MapSecondaryExpressions(Elteno.Dxp.Data.Visuals.PlotDataConfiguration configuration, Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration axis, System.Collections.Generic.IList<Elteno.Dxp.Data.Expressions.AxisExpressionParsed> expressions, System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.IList<System.String>> warnings, System.Collections.Generic.Dictionary<System.String, System.String> errors, out System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>> mappedExpressions)
        {
            // Keeps one warning per title, whose list holds a single string: the resource message
            // followed by one quoted line per unmatched expression. ContainsOrdinal stops the same
            // line being appended twice. Example: misses on simple columns A and then B give the
            // message, then 'A' and a newline, then 'B' and a newline. A repeated miss on A adds
            // nothing.
            void AddColumnMatchWarning(Elteno.Dxp.Data.Expressions.ColumnExpressionParsed expression)
            {
                string warningTitle = Elteno.Dxp.Application.Properties.Resources.ConfigurationWarning_MultipleTables_Smearing_Title;
                System.Collections.Generic.IList<string> warningMessages;
                if (!warnings.TryGetValue(warningTitle, out warningMessages))
                {
                    warningMessages = new System.Collections.Generic.List<string> { Elteno.Dxp.Application.Properties.Resources.ConfigurationWarning_MultipleTables_Smearing_Message };
                    warnings.Add(warningTitle, warningMessages);
                }

                // Simple column expressions are named by their first column name; anything else is
                // quoted as its full expression text.
                string line = Elteno.Dxp.Internal.Utilities.Localization.Format("'{0}'" + System.Environment.NewLine, expression.IsSimpleColumn ? expression.FirstColumnName : expression.Expression);
                string existing = System.Linq.Enumerable.First(warningMessages);
                if (!Elteno.Dxp.Internal.StringExtensions.ContainsOrdinal(existing, line))
                {
                    string newText = existing + line;

                    warningMessages.Clear();
                    warningMessages.Add(newText);
                }
            }

            mappedExpressions = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>>();

            // Inner axes may only match inner continuous referenced tables; other axes match both
            // sets. The concatenation can repeat a table, which the ContainsKey check below
            // absorbs.
            var matchableTables = axis.IsInner ? configuration.InnerContinuousReferencedTables : System.Linq.Enumerable.Concat(configuration.ContinuousReferencedTables, configuration.InnerContinuousReferencedTables);
            foreach (Elteno.Dxp.Data.DataTable table in matchableTables)
            {
                string tableName = table.Name;
                // The main table needs no mapping onto itself.
                if (tableName == configuration.DataTable.Name)
                {
                    continue;
                }

                if (mappedExpressions.ContainsKey(tableName))
                {
                    continue;
                }

                var matchedExpressions = new System.Collections.Generic.List<Visualization.MatchedExpressionParsed>();

                foreach (Elteno.Dxp.Data.Expressions.AxisExpressionParsed axisExpression in expressions)
                {
                    // Column-name or subset expressions, and expressions that reference no
                    // qualified columns, have nothing to match. The null slot keeps positions
                    // aligned with expressions.
                    if (axisExpression.IsColumnNamesOrSubsets || axisExpression.ColumnNamesQualified.Count == 0)
                    {
                        matchedExpressions.Add(null);
                        continue;
                    }

                    Elteno.Dxp.Data.Expressions.ColumnExpressionParsed expressionToMatch = axisExpression.AsValidatedColumnExpression;

                    // A null result means no relation maps this expression onto the table.
                    Elteno.Dxp.Data.MatchedColumnRelation mappedExpression = MapExpressionCore(expressionToMatch, tableName);
                    if (mappedExpression == null)
                    {
                        // The warning is controlled by the overridable hook, but the placeholder
                        // entry is added either way. It carries a column named Value as main
                        // transform and no secondary expression, so downstream code sees a null
                        // relation for this slot.
                        if (ShowMultipleTablesMismatchWarningsForDataTable(table, axis.Name))
                        {
                            AddColumnMatchWarning(expressionToMatch);
                        }
                        matchedExpressions.Add(new Visualization.MatchedExpressionParsed(expressionToMatch, Elteno.Dxp.Data.Expressions.ColumnExpressionParsed.Column(new Elteno.Dxp.Data.Expressions.QualifiedName("Value", string.Empty)), null, null, false));
                    }
                    else
                    {
                        matchedExpressions.Add(new Visualization.MatchedExpressionParsed(expressionToMatch, mappedExpression.SourceTransform, mappedExpression.MatchedExpression, mappedExpression.MatchedTransform, mappedExpression.UseKeyOf));
                    }
                }

                mappedExpressions.Add(tableName, matchedExpressions);
            }

            // Second pass for label expressions, which assumes LabelExpressions lines up by index
            // with expressions. Every table a label references gets that slot matched, even a
            // table outside the matchable set. Example: with three expressions and a label on
            // index 1 that references table T not seen before, T receives [null, relation, null].
            if (System.Linq.Enumerable.Any(axis.LabelExpressions, e => e.Item1 != null))
            {
                for (int index = 0; index < expressions.Count; ++index)
                {
                    if (axis.LabelExpressions[index].Item1 != null)
                    {
                        var axisExpression = expressions[index];

                        foreach (string tableName in axis.LabelExpressions[index].Item1.TableNames)
                        {
                            if (tableName == configuration.DataTable.Name)
                            {
                                continue;
                            }

                            if (!mappedExpressions.TryGetValue(tableName, out var matchedExpressions))
                            {
                                // A table first seen through a label starts as all-null slots, so
                                // only labelled positions get filled.
                                matchedExpressions = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat<Visualization.MatchedExpressionParsed>(null, expressions.Count));
                                mappedExpressions.Add(tableName, matchedExpressions);
                            }

                            Elteno.Dxp.Data.Expressions.ColumnExpressionParsed expressionToMatch = axisExpression.AsValidatedColumnExpression;
                            Elteno.Dxp.Data.MatchedColumnRelation mappedExpression = MapExpressionCore(expressionToMatch, tableName);
                            if (mappedExpression == null)
                            {
                                // Unlike the first pass, this warning ignores
                                // ShowMultipleTablesMismatchWarningsForDataTable. The slot keeps
                                // its earlier value: null, or a first-pass entry if the table was
                                // already mapped.
                                AddColumnMatchWarning(expressionToMatch);
                            }
                            else
                            {
                                matchedExpressions[index] = new Visualization.MatchedExpressionParsed(expressionToMatch, mappedExpression.SourceTransform, mappedExpression.MatchedExpression, mappedExpression.MatchedTransform, mappedExpression.UseKeyOf);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds a data configuration with secondary expressions attached, recursing first into
        /// every additional configuration through the method-group Select. Warnings and errors from
        /// mapping go into the new configuration whether or not mapping succeeds. On failure, the
        /// axes are copied unchanged.
        /// </summary>
        private Elteno.Dxp.Data.Visuals.PlotDataConfiguration AddSecondaryExpressions(Elteno.Dxp.Data.Visuals.PlotDataConfiguration partialConfiguration)
        {
            System.Collections.Generic.List<Elteno.Dxp.Data.Visuals.PlotDataConfiguration> additionalDataConfigurations = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(partialConfiguration.AdditionalDataConfigurations, AddSecondaryExpressions));

            if (!MapSecondaryExpressionsPerAxis(partialConfiguration,
                out System.Collections.Generic.List<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>>> mappedExpressionsPerAxis,
                out System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.IList<System.String>> warnings,
                out System.Collections.Generic.Dictionary<System.String, System.String> errors))
            {
                return new Elteno.Dxp.Data.Visuals.PlotDataConfiguration(partialConfiguration, additionalDataConfigurations, new System.Collections.Generic.List<Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration>(partialConfiguration.AxisConfigurations), warnings, errors);
            }

            var secondaryExpressionsPerAxis = GetSecondaryExpressionsPerAxis(mappedExpressionsPerAxis);

            var axisConfigurations = new System.Collections.Generic.List<Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration>();

            // secondaryExpressionsPerAxis lines up by index with AxisConfigurations, so index i
            // pairs each axis with its own table mappings (null for axes that do not take part).
            for (int i = 0; i < partialConfiguration.AxisConfigurations.Count; ++i)
            {
                Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration axis = partialConfiguration.AxisConfigurations[i];
                axisConfigurations.Add(Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration.CreateWithTableMappings(axis, secondaryExpressionsPerAxis[i]));
            }

            return new Elteno.Dxp.Data.Visuals.PlotDataConfiguration(partialConfiguration, additionalDataConfigurations, axisConfigurations, warnings, errors);
        }

        /// <summary>
        /// Converts parsed matches into MatchedColumnRelation values, keeping every position. A
        /// null axis dictionary stays null, and a null slot or a placeholder without a secondary
        /// expression becomes a null relation. Each remaining slot keeps its main transform,
        /// matched expression, matched transform and UseKeyOf.
        /// </summary>
        private static System.Collections.Generic.List<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Elteno.Dxp.Data.MatchedColumnRelation>>> GetSecondaryExpressionsPerAxis(System.Collections.Generic.IEnumerable<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>>> mappedExpressionsPerAxis)
        {
            var preprocessedSecondaryExpressionsPerAxis = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Elteno.Dxp.Data.MatchedColumnRelation>>>();
            foreach (System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>> mappedExpressions in mappedExpressionsPerAxis)
            {
                var preprocessedSecondaryExpressions = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<Elteno.Dxp.Data.MatchedColumnRelation>>();

                if (mappedExpressions == null)
                {
                    preprocessedSecondaryExpressionsPerAxis.Add(null);
                    continue;
                }

                foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<Visualization.MatchedExpressionParsed>> pair in mappedExpressions)
                {
                    var preprocessedExpressions = new System.Collections.Generic.List<Elteno.Dxp.Data.MatchedColumnRelation>();

                    foreach (Visualization.MatchedExpressionParsed expression in pair.Value)
                    {
                        if ((expression == null) || (expression.SecondaryExpression == null))
                        {
                            preprocessedExpressions.Add(null);
                        }
                        else
                        {
                            var preprocessedSecondaryExpression = new Elteno.Dxp.Data.MatchedColumnRelation(expression.MainTransform, expression.SecondaryExpression, expression.SecondaryTransform, expression.UseKeyOf);

                            preprocessedExpressions.Add(preprocessedSecondaryExpression);
                        }
                    }

                    preprocessedSecondaryExpressions.Add(pair.Key, preprocessedExpressions);
                }

                preprocessedSecondaryExpressionsPerAxis.Add(preprocessedSecondaryExpressions);
            }
            return preprocessedSecondaryExpressionsPerAxis;
        }

        /// <summary>
        /// Overridable per table and axis name; the base always allows the warning. It governs only
        /// the warnings raised while matching tables, not those raised for label expressions.
        /// </summary>
        internal virtual bool ShowMultipleTablesMismatchWarningsForDataTable(Elteno.Dxp.Data.DataTable table, string axisName)
        {
            return true;
        }

        /// <summary>
        /// The base returns a trigger that never fires.
        /// </summary>
        internal virtual Elteno.Dxp.Framework.DocumentModel.Trigger GetPropertyContainerTrigger()
        {
            return Elteno.Dxp.Framework.DocumentModel.Trigger.NeverTrigger;
        }

        private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<bool> showDescription;

        private readonly Legend legend;

        private readonly HorizontalLegend horizontalLegend;

        private readonly LegendTitleItem legendTitleItem;
        private readonly LegendDescriptionItem legendDescriptionItem;
        private readonly LegendFilterRuleItem legendFilterRuleItem;

        /// <summary>
        /// Gets the visualization data object.
        /// </summary>
        public VisualizationData Data
        {
            [Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
            get
            {
                return data;
            }
        }
        private readonly VisualizationData data;

        internal PlotDataModel PlotDataModel
        {
            get
            {
                return plotDataModel;
            }
        }
        private readonly PlotDataModel plotDataModel;

        private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<bool> fillTimeSeriesGaps;

        /// <summary>
        /// Builds a trigger that fires when the FillTimeSeriesGaps property of the given node
        /// changes.
        /// </summary>
        private static Elteno.Dxp.Framework.DocumentModel.Trigger FillGapsTrigger_(Elteno.Dxp.Framework.DocumentModel.DocumentNode node)
        {
            return Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(node, new Elteno.Dxp.Framework.DocumentModel.PropertyName[] { PropertyNames.FillTimeSeriesGaps });
        }

        /// <summary>
        /// Gets a value indicating whether this plot supports transparency or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance supports transparency; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsTransparency
        {
            [Elteno.Dxp.Internal.ApiVersionAttribute("5.5.0")]
            get
            {
                // Derived visualizations answer through SupportsTransparencyCore.
                return SupportsTransparencyCore();
            }
        }

        private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<bool> showMultipleTablesMismatchWarnings;

        private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<double> transparency;

        private readonly FilterRuleCollection filterRules;

        /// <summary>
        /// Constructor for plot base class.
        /// </summary>
        [Elteno.Dxp.Internal.ProtectedAttribute()]
        internal Visualization()
        {
            // Registers each document property with its default. ShowDescription and
            // ShowMultipleTablesMismatchWarnings start true, FillTimeSeriesGaps and
            // UseSeparateColorForMarkedItems start false, and MultipleTableMatches starts as an
            // empty list.
            CreateReadOnlyProperty(PropertyNames.DescriptionExpression, new Elteno.Dxp.Data.Columns.PreprocessorNode(string.Empty, string.Empty), out description);
            CreateProperty(PropertyNames.ShowDescription, out showDescription, true);

            CreateReadOnlyProperty(PrivatePropertyNames.Data, new VisualizationData(), out data);
            CreateReadOnlyProperty(PrivatePropertyNames.PlotDataModel, new PlotDataModel(), out plotDataModel);

            CreateReadOnlyProperty(PrivatePropertyNames.Legend, new Legend(), out legend);
            // The title and description items are created with false and the filter-rule item with
            // true.
            CreateReadOnlyProperty(PrivatePropertyNames.LegendTitleItem, new LegendTitleItem(false), out legendTitleItem);
            CreateReadOnlyProperty(PrivatePropertyNames.LegendDescriptionItem, new LegendDescriptionItem(false), out legendDescriptionItem);
            CreateReadOnlyProperty(PrivatePropertyNames.RuleLegendItem, new LegendFilterRuleItem(true), out legendFilterRuleItem);

            CreateReadOnlyProperty(PrivatePropertyNames.HorizontalLegend, new HorizontalLegend(), out horizontalLegend);

            CreateReadOnlyProperty(PrivatePropertyNames.Rules, new FilterRuleCollection(), out filterRules);

            CreateProperty(PropertyNames.FillTimeSeriesGaps, out fillTimeSeriesGaps, false);
            CreateProperty(PropertyNames.ShowMultipleTablesMismatchWarnings, out showMultipleTablesMismatchWarnings, true);

            CreateTransparencyProperty(out transparency);
            CreateProperty(PropertyNames.UseSeparateColorForMarkedItems, out useSeparateColorForMarkedItems, false);

            CreateProperty(PropertyNames.MultipleTableMatches, out multipleTableMatches, new MatchedExpressionList());

            InitRuntimeNodes(out partialDataConfiguration, out dataConfiguration, out implicitProperties);
        }

        /// <summary>
        /// The fields are readonly, so they may only be assigned in the constructor. It passes them
        /// here as out arguments, which the language allows. Each runtime property pairs a trigger
        /// that invalidates it with a compute method that rebuilds it.
        /// </summary>
        private void InitRuntimeNodes(
            out Elteno.Dxp.Framework.DocumentModel.RuntimeProperty<Elteno.Dxp.Data.Visuals.PlotDataConfiguration> partialDataConfiguration,
            out Elteno.Dxp.Framework.DocumentModel.RuntimeProperty<Elteno.Dxp.Data.Visuals.PlotDataConfiguration> dataConfiguration,
            out Elteno.Dxp.Framework.DocumentModel.RuntimeProperty<VisualizationDataPropertyContainer> implicitProperties)
        {
            CreateRuntimeProperty(PropertyNames.PartialDataConfiguration, out partialDataConfiguration, PartialDataConfigurationTrigger, PartialDataConfigurationCompute);
            CreateRuntimeProperty(PropertyNames.DataConfiguration, out dataConfiguration, DataConfigurationTrigger, DataConfigurationCompute);
            CreateRuntimeProperty(PrivatePropertyNames.PropertyContainer, out implicitProperties, PropertyContainerTrigger, PropertyContainerCompute);

            // Raises Description whenever the preprocessed expression of the description node
            // changes.
            CreateEventRelay(PropertyNames.Description, a => Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(description, new Elteno.Dxp.Framework.DocumentModel.PropertyName[] { Elteno.Dxp.Data.Columns.PreprocessorNode.PropertyNames.PreProcessedExpression }));
        }

        /// <summary>
        /// Declares the internal event handlers, keeping the multiple table matches up to date.
        /// </summary>
        /// <param name="eventManager">
        /// A mass producer for internal event handler declarers.
        /// </param>
        protected override void DeclareInternalEventHandlers(Elteno.Dxp.Framework.DocumentModel.InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            var dataManager = this.Context.GetService<Elteno.Dxp.Data.DataManager>();
            var triggers = new System.Collections.Generic.List<Elteno.Dxp.Framework.DocumentModel.Trigger>();
            // The triggers come from the overridable ConfigurePlotDataTriggers, so extra triggers
            // a derived visualization adds also invalidate the table matches.
            ConfigurePlotDataTriggers(triggers);

            // Rebuilds the matches whenever the composite trigger fires. It assigns only when
            // AreEqual reports a difference, so an unchanged result does not set the undoable
            // property again.
            eventManager.AddInvariantKeeper(() =>
                {
                    var newMatches = BuildMultipleTableMatches();
                    if (!MatchedExpressionList.AreEqual(newMatches, multipleTableMatches.Value))
                    {
                        multipleTableMatches.Value = newMatches;
                    }
                },
                PropertyNames.MultipleTableMatches,
                Elteno.Dxp.Framework.DocumentModel.Trigger.CreateCompositeTrigger(
                    // Take a dependency on the entire column relations system to simplify updating the value
                    dataManager.ColumnRelations.ColumnRelationsTrigger,
                    // Invalidate when changes to the relations
                    Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(this.Data.Relations, VisualizationRelations.PropertyNames.Items),
                    // Invalidate when we add/remove matchable tables
                    Elteno.Dxp.Framework.DocumentModel.Trigger.CreateCompositeTrigger(triggers.ToArray())));
        }

        /// <summary>
        /// Collects the triggers that should invalidate plot data. It covers the table collection,
        /// the document-level MaxMissingTimeParts property value, the data object's own triggers,
        /// FillTimeSeriesGaps, reversal, transform type, include-zero and dual-scale changes on any
        /// ScaleAxis in this subtree, filter-rule recalculation, and expression column data
        /// configuration. Table and document-property triggers are skipped when no DataManager
        /// service exists.
        /// </summary>
        internal virtual void ConfigurePlotDataTriggers(System.Collections.Generic.IList<Elteno.Dxp.Framework.DocumentModel.Trigger> triggers)
        {
            var dataManager = Context.GetService<Elteno.Dxp.Data.DataManager>();
            if (dataManager != null)
            {
                triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(dataManager.Tables, Elteno.Dxp.Data.DataTableCollection.PropertyNames.Items));
                triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(dataManager.Properties.GetProperty(Elteno.Dxp.Data.DataPropertyClass.Document, "MaxMissingTimeParts"), Elteno.Dxp.Data.DataProperty.PropertyNames.Value));
            }

            Data.ConfigurePlotDataTriggers(triggers);
            triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(this, PropertyNames.FillTimeSeriesGaps));
            triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(this, typeof(ScaleAxis), ScaleAxisBase.PropertyNames.Reversed, ScaleAxisBase.PropertyNames.TransformType, ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom));
            triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(this, typeof(ScaleAxis), ScaleAxis.PropertyNames.DualScalesScaleDockEventRelay));
            ConfigureRuleDefinitionTriggers(triggers);

            triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(this, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
        }

        /// <summary>
        /// Configures the plot data using the specified builder.
        /// </summary>
        internal virtual void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            // Each axis is added with the GenerateCategoryColumn flag, which the base always sets
            // to true.
            foreach (Elteno.Dxp.Application.Visuals.Components.IDataAxis axis in GetAxes())
            {
                conf.AddAxis(axis, GenerateCategoryColumn(axis));
            }
            foreach (Elteno.Dxp.Application.Visuals.Components.IExpressionColumn expressionColumn in GetExpressionColumns())
            {
                conf.AddExpressionColumn(expressionColumn);
            }
            // Flags the builder reads: outer aggregation, filter-rule support and fill-gap
            // support, set before the data object adds its own settings.
            conf.AggregateOuter = IsAggregationEnabled();
            conf.SupportsFilterRules = SupportsFilterRulesCore();
            conf.SupportsFillTimeSeriesGaps = SupportsFillTimeSeriesGaps;

            Data.ConfigurePlotData(conf);
        }

        internal virtual bool GenerateCategoryColumn(Elteno.Dxp.Application.Visuals.Components.IDataAxis axis)
        {
            return true;
        }

        internal virtual void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
        {
            // Rule definitions are configured only when filter rules are supported. The CxxSession
            // service is passed through to the filter rule collection.
            if (SupportsFilterRulesCore())
            {
                var session = Context.GetService<Elteno.Dxp.Data.Cxx.CxxSession>();
                filterRules.ConfigureRuleDefinitions(configurationBuilder, session);
            }
        }

        internal virtual void ConfigureRuleDefinitionTriggers(System.Collections.Generic.IList<Elteno.Dxp.Framework.DocumentModel.Trigger> triggers)
        {
            // Added regardless of SupportsFilterRulesCore, so changes to filter-rule calculation
            // invalidate plot data even when rules are not used.
            triggers.Add(Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(filterRules, FilterRuleCollection.PropertyNames.CalculationTrigger));
        }

        /// <summary>
        /// Initializes/adds the default legend items of this visualization to the <c>Legend</c> object.
        /// </summary>
        /// <seealso cref="P:Elteno.Dxp.Application.Visuals.Visualization.Legend">Legend</seealso>
        [Elteno.Dxp.Internal.ProtectedAttribute()]
        internal void InitLegendItems()
        {
            // Gathers items through the overridable GetDefaultLegendItems and adds them to Legend
            // in that order.
            System.Collections.Generic.List<LegendItem> legendItems = new System.Collections.Generic.List<LegendItem>();
            GetDefaultLegendItems(legendItems);
            foreach (LegendItem item in legendItems)
            {
                Legend.AddItem(item);
            }
        }

        /// <summary>
        /// Retrieves the default legend items of this visualization.
        /// </summary>
        /// <param name="items">The collection into which the legend items will be inserted.</param>
        /// <seealso cref="P:Elteno.Dxp.Application.Visuals.Visualization.Legend">Legend</seealso>
        [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
        [Elteno.Dxp.Internal.ProtectedAttribute()]
        internal virtual void GetDefaultLegendItems(System.Collections.Generic.IList<LegendItem> items)
        {
            // Default order: title, description, filterings, data table, marking, then the
            // filter-rule item when filter rules are supported.
            AddBasicLegendItems(items);
            items.Add(Data.FilteringsLegendItem);
            items.Add(Data.DataTableLegendItem);
            items.Add(Data.MarkingLegendItem);
            AddFilterRuleLegendItem(items);
        }
        [Elteno.Dxp.Internal.ProtectedAttribute()]
        internal void AddBasicLegendItems(System.Collections.Generic.IList<LegendItem> items)
        {
            items.Add(legendTitleItem);
            items.Add(legendDescriptionItem);
        }
        [Elteno.Dxp.Internal.ProtectedAttribute()]
        internal void AddFilterRuleLegendItem(System.Collections.Generic.IList<LegendItem> items)
        {
            // The filter-rule item is listed only when the visualization supports filter rules.
            if (SupportsFilterRulesCore())
            {
                items.Add(legendFilterRuleItem);
            }
        }
    }
}
