/*
 * Validates a plot's axes, value columns, selections, totals and reference-line expressions, and
 * turns them into one PlotDataConfiguration. Callers fill the builder through its Add methods and
 * properties, then call Build. Build checks the table and selections, then ValidateViews runs
 * checks in a fixed order: per-axis checks, table references, the type-check context, OVER
 * expressions, InitializeAxisDefinitions, value columns, the gap filler, where clauses and RowId
 * support. Failures go into a string-keyed errors dictionary keyed by axis name, column error key,
 * "View", "GapFiller" or "ReferenceLines", and most steps stop at the first failure. Build also
 * changes builder state: it removes some columns, fills the referenced-table sets and replaces the
 * selection entries.
 */
using Elteno.Dxp.Data.DataProperties;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Hierarchies;

namespace Elteno.Dxp.Application.Visuals
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using static Elteno.Dxp.Application.Visuals.BoxPlot;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.Miniatures;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
    using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
    using Elteno.Dxp.Data.Producers;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;

    using Set = Elteno.Dxp.Internal.Utilities.Collections.Set<string>;
    using TypecheckSettings = Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.Settings;

    /// <summary>
    /// Collections are filled through the Add methods and flags through properties. Unless changed
    /// before Build, the constructor and field defaults support column names, include the marking
    /// and hierarchy index columns, allow binning on continuous axes and allow streaming.
    /// </summary>
    internal class PlotDataConfigurationBuilder
    {
        /// <summary>
        /// Build needs at least one entry. More than one entry needs some axis whose expression
        /// contains the subsets name. After its where clauses pass, ValidateViews replaces each
        /// entry with its WithoutComments copy.
        /// </summary>
        private readonly List<PlotDataSelectionConfiguration> selectionConfigurations;
        /// <summary>
        /// Order matters. InitializeAxisDefinitions emits axis configurations in this order, and
        /// TryFindUnpivotAxis keeps the earlier axis when two have equally many expressions.
        /// </summary>
        private readonly List<IDataAxis> axes;
        /// <summary>
        /// Holds axes added with generateCategoryColumn set to false. The negation of membership is
        /// passed per axis to PlotDataAxisConfiguration.
        /// </summary>
        private readonly Set<IDataAxis> axesWithoutCategoryColumn;
        /// <summary>
        /// Membership is read with Contains when each axis configuration is built and is passed as
        /// its last constructor argument.
        /// </summary>
        private readonly HashSet<IDataAxis> axesSyncedWithHost;

        /// <summary>
        /// AddExpressionColumn never adds empty columns. ValidateViews removes invalid columns that
        /// only warn, so the list can shrink during Build.
        /// </summary>
        private readonly List<IExpressionColumn> columns;
        private readonly List<FeatureMapDefinition> featureMapDefinitions;
        private readonly List<PlotDataIndexedPropertyConfiguration> indexedProperties;
        private readonly TotalsDefinition totalsDefinition;
        private readonly List<PlotDataFeatureStatisticsDefinition> featureStatisticsDefinitions;
        private readonly List<PlotDataConfiguration.SortingAxisSpecification> sortingAxes;
        private readonly List<PlotDataConfiguration.SortingExpression> sortingExpressions;
        /// <summary>
        /// Each nested builder is built recursively inside Build, and its errors and warnings are
        /// merged into this configuration's dictionaries.
        /// </summary>
        private readonly List<PlotDataConfigurationBuilder> additionalConfigurationBuilders;
        /// <summary>
        /// Tables used by continuous outer axes and outer value columns, filled during
        /// ValidateViews. Unqualified column references and row counts add the main table.
        /// ValidateStreaming reads the set, and it is passed on to the configuration.
        /// </summary>
        private readonly HashSet<string> continuousReferencedTables;
        /// <summary>
        /// Same as continuousReferencedTables, but for inner axes, and for inner value columns when
        /// HasInner is true.
        /// </summary>
        private readonly HashSet<string> innerContinuousReferencedTables;
        /// <summary>
        /// Exposed as a mutable list through DistinctColumns and passed unchanged into the
        /// configuration.
        /// </summary>
        private readonly List<QualifiedName> distinctColumns;

        private DataTable dataTableHandle;
        private DataRelation mapRelationHandle;

        private bool aggregateOuter;
        private bool aggregateInner;
        private bool generateRowIdColumn;
        private bool generateRowIdColumnForNonMasterTables;
        private bool includeMarkingColumn;
        private bool supportsColumnNames;
        /// <summary>
        /// Used as the error text for the unpivot axis when it has several expressions but no
        /// categorical axis uses a column names level. If it was never set, that error value is
        /// null.
        /// </summary>
        private string columnNamesNotUsedMessage;
        private bool generateShadowView;
        private string[] aggregatingColumnsForBarStatisticsView;
        private bool ignoreColumnNames;
        private bool fillTimeSeriesGaps;
        private bool hasInnerView;
        private bool addHierarchyIndexColumns;
        private bool generateStackingColumns;
        private ImmutableSet<string> axesToIgnoreForStacking;
        private StackingModifier stackingModifier;
        private DataMarkingSelection marking;
        private bool isBoxPlotOuterView;
        private bool allowIgnoreMarkingSelections;
        private int? maxNumberOfRows;
        private bool supportsFilterRules;
        private IDataPropertyRegistry propertyRegistry;
        private bool supportsFillTimeSeriesGaps;
        /// <summary>
        /// When true, an axis named exactly "Y" counts as supporting split, but only if the table
        /// is not external and only the main table is referenced.
        /// </summary>
        private bool hackYAxisSupportsUnderTheHoodSplit;
        private ImmutablePair<string, int> extendTimeHierarchyForAxisName;
        private bool ignoreDefaultSubsetSortOrder;
        private bool ignoreTypeFlagsForCategoricalAxes;

        /// <summary>
        /// A non-empty value makes Build skip all validation and report this text under the "View"
        /// key.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Starts empty. An empty name makes ValidateViews return false, and it records an error
        /// only if axes or value columns exist.
        /// </summary>
        private string viewName = string.Empty;

        private bool allowBinningOnContinuousAxes = true;
        private bool supportsStreaming = true;

        public IList<PlotDataConfigurationBuilder> AdditionalConfigurationBuilders
        {
            get { return additionalConfigurationBuilders; }
        }

        public List<QualifiedName> DistinctColumns
        {
            get { return distinctColumns; }
        }

        public TotalsDefinition TotalsDefinition
        {
            get { return totalsDefinition; }
        }

        public string ViewName
        {
            get { return viewName; }
            set
            {
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
                // Names longer than 900 characters are cut. For example, a 1000-character value
                // keeps its first 900 characters, and a 12-character value is kept whole.
                this.viewName = value.Substring(0, Math.Min(value.Length, 900));
            }
        }

        public DataTable DataTable
        {
            get { return dataTableHandle; }
            set { dataTableHandle = value; }
        }

        public IDataPropertyRegistry PropertyRegistry
        {
            get { return propertyRegistry; }
            set { propertyRegistry = value; }
        }

        public DataRelation MapRelation
        {
            get { return mapRelationHandle; }
            set { mapRelationHandle = value; }
        }

        public StackingModifier StackingModifier
        {
            get { return stackingModifier; }
            set { this.stackingModifier = value; }
        }

        public bool GenerateStackingColumns
        {
            get { return generateStackingColumns; }
            set { this.generateStackingColumns = value; }
        }

        /// <summary>
        /// The setter copies the sequence into an ImmutableSet. Until it is assigned, the getter
        /// returns null, and Build passes null to the stacking configuration.
        /// </summary>
        public IEnumerable<string> AxesToIgnoreForStacking
        {
            get { return axesToIgnoreForStacking; }
            set
            {
                axesToIgnoreForStacking = new ImmutableSet<string>(value);
            }
        }

        /// <summary>
        /// Counts only the columns that AddExpressionColumn accepted. ValidateViews uses it to
        /// decide whether a missing view name is reported as an error.
        /// </summary>
        public bool HasExpressionColumns
        {
            get { return columns.Count > 0; }
        }

        /// <summary>
        /// Gates the inner handling of value columns and grouping. A column marked IsInner is
        /// treated as inner only when this is true.
        /// </summary>
        public bool HasInner
        {
            get { return hasInnerView; }
            set { this.hasInnerView = value; }
        }

        public bool AggregateOuter
        {
            get { return aggregateOuter; }
            set { this.aggregateOuter = value; }
        }

        public bool IncludeMarkingColumn
        {
            get { return includeMarkingColumn; }
            set { this.includeMarkingColumn = value; }
        }

        public bool AggregateInner
        {
            get { return aggregateInner; }
            set { this.aggregateInner = value; }
        }

        public bool GenerateRowIdColumn
        {
            get { return generateRowIdColumn; }
            set { this.generateRowIdColumn = value; }
        }
        public bool GenerateRowIdColumnForNonMasterTables
        {
            get { return generateRowIdColumnForNonMasterTables; }
            set { this.generateRowIdColumnForNonMasterTables = value; }
        }
        public string ColumnNamesNotUsedMessage
        {
            get { return columnNamesNotUsedMessage; }
            set { columnNamesNotUsedMessage = value; }
        }

        public bool GenerateShadowView
        {
            get { return generateShadowView; }
            set { this.generateShadowView = value; }
        }

        public string[] AggregatingColumnsForBarStatisticsView
        {
            get { return aggregatingColumnsForBarStatisticsView; }
            set { this.aggregatingColumnsForBarStatisticsView = value; }
        }

        public bool HACK_YAxisSupportsUnderTheHoodSplit
        {
            get { return hackYAxisSupportsUnderTheHoodSplit; }
            set { hackYAxisSupportsUnderTheHoodSplit = value; }
        }

        public bool IgnoreColumnNames
        {
            get { return ignoreColumnNames; }
            set { this.ignoreColumnNames = value; }
        }

        public bool SupportsColumnNames
        {
            get { return supportsColumnNames; }
            set { this.supportsColumnNames = value; }
        }

        public bool FillTimeSeriesGaps
        {
            get { return fillTimeSeriesGaps; }
            set { this.fillTimeSeriesGaps = value; }
        }

        public bool IncludeHierarchyIndexColumns
        {
            get { return addHierarchyIndexColumns; }
            set { addHierarchyIndexColumns = value; }
        }

        /// <summary>
        /// In an outer box plot view, outer axes aggregate only when named "Color", and outer value
        /// columns do not aggregate at all (see the ShouldAggregate overloads).
        /// </summary>
        public bool IsBoxPlotOuterView
        {
            get { return isBoxPlotOuterView; }
            set { this.isBoxPlotOuterView = value; }
        }

        public bool AllowIgnoreMarkingSelections
        {
            get { return allowIgnoreMarkingSelections; }
            set { this.allowIgnoreMarkingSelections = value; }
        }

        public bool AllowBinningOnContinuousAxes
        {
            get { return allowBinningOnContinuousAxes; }
            set { allowBinningOnContinuousAxes = value; }
        }

        public bool SupportsFilterRules
        {
            get { return supportsFilterRules; }
            set { this.supportsFilterRules = value; }
        }

        public bool IgnoreDefaultSubsetSortOrder
        {
            get { return ignoreDefaultSubsetSortOrder; }
            set { ignoreDefaultSubsetSortOrder = value; }
        }

        public bool IgnoreTypeFlagsForCategoricalAxes
        {
            get { return ignoreTypeFlagsForCategoricalAxes; }
            set { ignoreTypeFlagsForCategoricalAxes = value; }
        }

        public bool SupportsStreaming
        {
            get { return supportsStreaming; }
            set { supportsStreaming = value; }
        }

        public bool SupportsFillTimeSeriesGaps
        {
            get { return supportsFillTimeSeriesGaps; }
            set { this.supportsFillTimeSeriesGaps = value; }
        }

        public int? MaxNumberOfRows
        {
            get { return maxNumberOfRows; }
            set { maxNumberOfRows = value; }
        }

        public ImmutablePair<string, int> ExtendTimeHierarchyForAxisName
        {
            get { return extendTimeHierarchyForAxisName; }
            set { this.extendTimeHierarchyForAxisName = value; }
        }

        /// <summary>
        /// Every collection starts empty. totalsDefinition is created here and is never replaced,
        /// so later grand totals are added to this same instance.
        /// </summary>
        public PlotDataConfigurationBuilder()
        {
            distinctColumns = new List<QualifiedName>();
            supportsColumnNames = true;
            selectionConfigurations = new List<PlotDataSelectionConfiguration>();
            axes = new List<IDataAxis>();
            axesWithoutCategoryColumn = new Set<IDataAxis>();
            columns = new List<IExpressionColumn>();
            featureMapDefinitions = new List<FeatureMapDefinition>();
            marking = null;
            indexedProperties = new List<PlotDataIndexedPropertyConfiguration>();
            totalsDefinition = new TotalsDefinition();
            featureStatisticsDefinitions = new List<PlotDataFeatureStatisticsDefinition>();
            sortingExpressions = new List<PlotDataConfiguration.SortingExpression>();
            includeMarkingColumn = true;
            addHierarchyIndexColumns = true;
            additionalConfigurationBuilders = new List<PlotDataConfigurationBuilder>();
            continuousReferencedTables = new HashSet<string>();
            innerContinuousReferencedTables = new HashSet<string>();
            sortingAxes = new List<PlotDataConfiguration.SortingAxisSpecification>();
            axesSyncedWithHost = new HashSet<IDataAxis>();
        }

        /// <summary>
        /// Adds a grand total with an empty subtotal list. IsAxisUsedInGrandOrSubTotals then finds
        /// the axis only through axesToIgnore.
        /// </summary>
        public void AddGrandTotalDefinition(string name, IList<string> axesToIgnore)
        {
            var total = new PlotDataGrandTotalDefinition(name, new List<PlotDataSubTotalDefinition>(), axesToIgnore);
            this.totalsDefinition.GrandTotalDefinitions.Add(total);
        }

        public void AddGrandTotalDefinition(string name, IList<PlotDataSubTotalDefinition> subTotal, IList<string> axesToIgnore)
        {
            var total = new PlotDataGrandTotalDefinition(name, subTotal, axesToIgnore);
            this.totalsDefinition.GrandTotalDefinitions.Add(total);
        }

        /// <summary>
        /// Feature statistics expressions are type-checked in Build only after all other validation
        /// has passed, and errors there are reported under "ReferenceLines".
        /// </summary>
        public void AddFeatureStatistics(string featureMapName, IList<NamedExpression> expressions, PlotDataFeatureStatisticsDefinition.FeatureModes features, string viewIdentifier, bool aggregate = true)
        {
            var definition = new PlotDataFeatureStatisticsDefinition(expressions, features, viewIdentifier, featureMapName, aggregate);
            this.featureStatisticsDefinitions.Add(definition);
        }

        /// <summary>
        /// Only the axis names are stored. The configuration therefore refers to axes by name, and
        /// renaming an axis after this call breaks the link.
        /// </summary>
        public void AddIndexedProperty(string resultName, IList<IDataAxis> axesList, IIndexedProperty property)
        {
            var axisNamesList = new List<string>();
            foreach (var dataAxis in axesList)
            {
                axisNamesList.Add(dataAxis.Name);
            }

            this.indexedProperties.Add(new PlotDataIndexedPropertyConfiguration(resultName, axisNamesList, property));
        }

        public void AddSelectionConfiguration(PlotDataSelectionConfiguration selectionConfiguration)
        {
            this.selectionConfigurations.Add(selectionConfiguration);
        }

        public void SetUsedMarking(DataMarkingSelection value)
        {
            marking = value;
        }

        /// <summary>
        /// Empty columns are dropped silently. EnsureInvariants runs before storing, so a column
        /// that fails it never enters the list.
        /// </summary>
        public void AddExpressionColumn(IExpressionColumn expressionColumn)
        {
            if (expressionColumn.IsEmpty) return;
            expressionColumn.EnsureInvariants();
            this.columns.Add(expressionColumn);
        }

        public void RemoveExpressionColumns()
        {
            columns.Clear();
        }

        /// <summary>
        /// Both sets ignore case, so "Sales" and "SALES" count as one grouping column.
        /// GetGroupingInformation fills them, and they supply the columns for the annotations that
        /// disable OVER optimizations.
        /// </summary>
        private class GroupingInformation
        {
            public HashSet<string> OuterGroupingColumns
            {
                get { return outerGroupingColumns; }
            }

            public HashSet<string> InnerGroupingColumns
            {
                get { return innerGroupingColumns; }
            }

            private readonly HashSet<string> outerGroupingColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly HashSet<string> innerGroupingColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Sorts by a result column name. The axis overloads below store the axis name and an
        /// optional row method instead.
        /// </summary>
        public void AddSorting(string columnName, SortOrder sortOrder)
        {
            this.sortingExpressions.Add(new PlotDataConfiguration.SortingExpression(columnName, sortOrder));
        }

        public void AddSorting(IDataAxis axis, SortOrder sortOrder)
        {
            this.AddSorting(axis, sortOrder, null);
        }

        public void AddSorting(IDataAxis axis, SortOrder sortOrder, string rowMethod)
        {
            this.sortingAxes.Add(new PlotDataConfiguration.SortingAxisSpecification(axis.Name, sortOrder, rowMethod));
        }

        public void AddAxis(IDataAxis axis)
        {
            AddAxis(axis, true);
        }

        /// <summary>
        /// EnsureInvariants runs before the axis is stored. Adding the same axis twice puts it in
        /// the list twice, so it is validated and configured twice.
        /// </summary>
        public void AddAxis(IDataAxis axis, bool generateCategoryColumn)
        {
            axis.EnsureInvariants();
            this.axes.Add(axis);   

            if (!generateCategoryColumn)
            {
                this.axesWithoutCategoryColumn.Add(axis);   
            }
        }

        public void MarkAxisSyncedWithHost(IDataAxis axis)
        {
            axesSyncedWithHost.Add(axis);
        }

        /// <summary>
        /// Removes the first occurrence from the list and drops the axis from the
        /// no-category-column set.
        /// </summary>
        public void RemoveAxis(IDataAxis axis)
        {
            axes.Remove(axis);
            axesWithoutCategoryColumn.Remove(axis);
        }

        public void AddFeatureMapDefinition(FeatureMapDefinition featureMapDefinition)
        {
            this.featureMapDefinitions.Add(featureMapDefinition);
        }

        /// <summary>
        /// Always returns a configuration, even on failure. The result flag and the errors and
        /// warnings dictionaries inside it carry the outcome. Validation runs only when Error is
        /// empty, a table with source columns exists and at least one selection is configured.
        /// </summary>
        public PlotDataConfiguration Build()
        {
            CorePerformanceCounters.Visualization.IncreasePlotDataConfigurationBuildCount();

            var resultExpressionColumns = new List<PlotDataExpressionColumnConfiguration>();
            var columnNameMap = new ColumnNameMap();
            var unpivotCategoriesMap = new Dictionary<string, AxisExpressionParsed>();
            var unpivotCategoriesIndexMap = new Dictionary<string, int>();
            var errors = new Dictionary<string, string>();
            var warnings = new Dictionary<string, IList<string>>();
            var axisConfigurations = new List<PlotDataAxisConfiguration>();
            PlotDataAxisConfiguration unpivotAxisConfiguration = null;
            var referencedTables = new Set();
            bool result = false;
            bool hasColumnNames = false;
            GapFillerDefinition gapFiller = null;
            bool forceIndexSetMarking = false;
            bool containsMultipleNonAggregatingExpressions = false;
            QualifiedTypeCheckContext context = null;
            if (!string.IsNullOrEmpty(Error))
            {
                errors["View"] = Error;
            }
            else if (DataTable == null || !DataTable.Columns.HasSourceColumns)
            {
                // A missing table and a table without source columns get different messages under
                // the same "View" key.
                errors["View"] = DataTable == null ? Properties.Resources.ConfigurationError_NoDataTable : Properties.Resources.ConfigurationError_EmptyDataTable;
            }
            else if (selectionConfigurations.Count == 0)
            {
                errors["View"] = Properties.Resources.ConfigurationError_AtLeastOneSubsetMustBeSpecified;
            }
            else
            {
                // Evaluate the axis configurations, typechecking and rewriting expressions, checking for errors
                result = this.ValidateViews(errors, warnings, referencedTables, out axisConfigurations,
                    unpivotCategoriesMap, unpivotCategoriesIndexMap, resultExpressionColumns, columnNameMap,
                    out hasColumnNames, out unpivotAxisConfiguration, out gapFiller, out forceIndexSetMarking, out containsMultipleNonAggregatingExpressions, out context);
            }

            // Nested builders are built even when this builder has already failed, so their errors
            // are merged either way.
            IList<PlotDataConfiguration> subconfigurations =
                this.additionalConfigurationBuilders.Select(b => b.Build()).ToList();
            PlotDataConfiguration.MergeErrorsAndWarnings(warnings, errors, ref result, subconfigurations);

            // If ValidateViews did not run, or failed before creating a context, a context is
            // built here so reference lines can still be checked, but only when no errors exist.
            if (context == null && errors.Count == 0)
            {
                context = this.BuildTypeCheckContext(errors);
            }

            if (this.DataTable != null && context != null && errors.Count == 0)
            {
                // Typecheck reference line expressions
                foreach (PlotDataFeatureStatisticsDefinition featureStatisticsDefinition in featureStatisticsDefinitions)
                {
                    // Every reference-line expression is qualified with the main table name and
                    // type-checked. The typed result is discarded; only an ExpressionTypeException
                    // matters.
                    foreach (NamedExpression namedExpression in featureStatisticsDefinition.Expressions)
                    {
                        try
                        {
                            namedExpression.Expression.QualifyNames(this.DataTable.Name).CreateTypecheckedExpression(context, this.DataTable.Name);
                        }
                        catch (ExpressionTypeException x)
                        {
                            // Each failure overwrites the same "ReferenceLines" key, so only the
                            // message of the last failing expression survives.
                            errors["ReferenceLines"] = Properties.Resources.ReferenceLineInvalidExpression + Environment.NewLine +
                                                       ExceptionHelper.GetUserMessageOrMessage(x);
                            result = false;
                        }
                    }
                }
            }

            // Everything is passed through, including the builder's own mutable lists such as
            // sortingExpressions and distinctColumns, and the selection list with entries replaced
            // during validation.
            return new PlotDataConfiguration(selectionConfigurations, featureMapDefinitions, viewName,
                                             marking, dataTableHandle,  mapRelationHandle, indexedProperties,
                                             generateRowIdColumnForNonMasterTables, aggregateOuter, aggregateInner,
                                             includeMarkingColumn, generateShadowView, aggregatingColumnsForBarStatisticsView,
                                             subconfigurations, ignoreColumnNames, hasInnerView, addHierarchyIndexColumns, 
                                             new PlotDataStackingConfiguration(generateStackingColumns, axesToIgnoreForStacking, this.stackingModifier),
                                             totalsDefinition, this.featureStatisticsDefinitions, errors,
                                             warnings, result,
                                             axisConfigurations, resultExpressionColumns, columnNameMap,
                                             unpivotCategoriesMap, unpivotCategoriesIndexMap, sortingExpressions,
                                             hasColumnNames, unpivotAxisConfiguration, gapFiller, null,
                                             isBoxPlotOuterView, forceIndexSetMarking,
                                             continuousReferencedTables, innerContinuousReferencedTables, allowIgnoreMarkingSelections, maxNumberOfRows,
                                             context,
                                             supportsFilterRules, containsMultipleNonAggregatingExpressions,
                                             extendTimeHierarchyForAxisName,
                                             distinctColumns,
                                             sortingAxes,
                                             ignoreDefaultSubsetSortOrder,
                                             supportsStreaming);
        }

        /// <summary>
        /// Makes the expression's display name unique among names already taken. For example, two
        /// expressions that both display "Sum(Sales)" get different names. Whether the result was
        /// empty is ignored.
        /// </summary>
        public static string CreateUnpivotCategoryName(AxisExpressionParsed axisExpression, IEnumerable<string> takenNames)
        {
            bool emptyName;
            string name = NameString.CreateUniqueNameAllowEmpty(axisExpression.GetDisplayName(null), takenNames, out emptyName);
            return name;
        }

        /// <summary>
        /// Chooses the result-type check at the end of ValidateInitialExpression: Any accepts every
        /// type, Boolean is used for where clauses, and NumericOrTimeSpan and Continuous are used
        /// for continuous axes.
        /// </summary>
        enum ValidExpressionType
        {
            Any,
            Continuous,
            NumericOrTimeSpan,
            Boolean
        }

        /// <summary>
        /// True only for a continuous axis with exactly one expression, where that expression is a
        /// binning or bin-by-timespan call. A continuous axis with two binning expressions returns
        /// false.
        /// </summary>
        internal static bool IsContinuousBinning(IDataAxis axis)
        {
            if (axis.AxisMode != AxisMode.Continuous)
            {
                return false;
            }
            return axis.PlotExpressionParsed.IsSingle &&
                (axis.PlotExpressionParsed.AxisExpressions[0].IsBinning ||
                axis.PlotExpressionParsed.AxisExpressions[0].IsBinByTimeSpan);
        }

        /// <summary>
        /// Categorical axes and single-expression continuous binning axes can be named from OVER
        /// expressions. Other continuous axes cannot.
        /// </summary>
        internal static bool SupportsOverExpressions(IDataAxis axis)
        {
            return axis.AxisMode == AxisMode.Categorical || IsContinuousBinning(axis);
        }

        /// <summary>
        /// Chooses the continuous, non-empty axis with the most expressions among those supporting
        /// multiple expressions. Ties keep the earlier axis, and annotating axes are never chosen.
        /// Returns true with a null axis when none qualifies. Fails when two non-annotating axes
        /// that annotate nothing both have more than one expression.
        /// </summary>
        internal static bool TryFindUnpivotAxis(IEnumerable<IDataAxis> axes, Dictionary<string, string> errors, out IDataAxis unpivotAxis)
        {
            unpivotAxis = null;
            bool multipleExpressionsContinuousAxisFound = false;

            foreach (IDataAxis dataAxis in axes)
            {
                if (dataAxis.AxisMode == AxisMode.Continuous && dataAxis.Configuration.SupportsMultipleExpressions && !dataAxis.PlotExpressionParsed.IsEmpty)
                {
                    // Only a strictly larger count replaces the current choice. For example, Y
                    // with 2 expressions and then Color with 2 keeps Y, while Color with 3
                    // replaces it.
                    if (unpivotAxis == null || dataAxis.PlotExpressionParsed.AxisExpressions.Count > unpivotAxis.PlotExpressionParsed.AxisExpressions.Count)
                    {
                        if (!dataAxis.Configuration.IsAnnotating)
                        {
                            unpivotAxis = dataAxis;
                        }
                    }

                    // Example: Y with 3 expressions and then a continuous Size axis with 2
                    // expressions records the error under "Size" and clears the unpivot axis. A
                    // null errors dictionary only skips the recording.
                    if (!dataAxis.Configuration.IsAnnotating && string.IsNullOrEmpty(dataAxis.AnnotatesAxis) && dataAxis.PlotExpressionParsed.AxisExpressions.Count > 1)
                    {
                        //We don't support columns name expression level for multiple expressions axes for error bar lines
                        if (multipleExpressionsContinuousAxisFound)
                        {
                            if (errors != null)
                            {
                                errors[dataAxis.Name] = Properties.Resources.ConfigurationError_MultipleContinuousAxesWithMultipleExpressions;
                            }
                            unpivotAxis = null;
                            return false;
                        }

                        multipleExpressionsContinuousAxisFound = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps each axis configuration with a THEN part to the configurations it names after THEN.
        /// Names are compared ordinally, names matching no configuration are dropped, and
        /// dependencies keep the input order.
        /// </summary>
        internal static Dictionary<PlotDataAxisConfiguration, List<PlotDataAxisConfiguration>> GetThenAxesAndTheirDependencies(IList<PlotDataAxisConfiguration> axisConfigurations)
        {
            // Find the axes with a THEN in them
            var thenAxesAndTheirDependencies = new Dictionary<PlotDataAxisConfiguration, List<PlotDataAxisConfiguration>>();
            foreach (PlotDataAxisConfiguration pdac in axisConfigurations)
            {
                if (pdac.Expressions.Any(e => e.HasPostAggregateExpression))
                {
                    // Find all the names we refer to with THEN.
                    List<string> thenReferredAxisNames = pdac.Expressions.SelectMany(aep => aep.ThenReferredAxesNames).ToList();

                    // Find all the hidden axes we refer to with THEN (could be categorical or continuous)
                    List<PlotDataAxisConfiguration> dependencies = axisConfigurations.Where(pdac1 => thenReferredAxisNames.Any(ran => ran.EqualsOrdinal(pdac1.Name))).ToList();

                    // Register the dependencies
                    thenAxesAndTheirDependencies.Add(pdac, dependencies);
                }
            }
            return thenAxesAndTheirDependencies;
        }

        /// <summary>
        /// Any mode other than Categorical or Continuous throws ArgumentOutOfRangeException.
        /// </summary>
        private static InternalAxisMode ConvertAxisMode(AxisMode mode)
        {
            switch (mode)
            {
                case AxisMode.Categorical:
                    return InternalAxisMode.Categorical;
                case AxisMode.Continuous:
                    return InternalAxisMode.Continuous;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        private static InternalCategoryMode ConvertCategoryMode(CategoryMode mode)
        {
            switch (mode)
            {
                case CategoryMode.ShowAll:
                    return InternalCategoryMode.ShowAll;
                case CategoryMode.ShowFiltered:
                    return InternalCategoryMode.ShowFiltered;
                case CategoryMode.ShowFilteredRange:
                    return InternalCategoryMode.ShowFilteredRange;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        private static InternalIndividualScalingMode ConvertScalingMode(IndividualScalingMode mode)
        {
            switch (mode)
            {
                case IndividualScalingMode.Color:
                    return InternalIndividualScalingMode.Color;
                case IndividualScalingMode.Trellis:
                    return InternalIndividualScalingMode.Trellis;
                case IndividualScalingMode.Dual:
                    return InternalIndividualScalingMode.Dual;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        /// <summary>
        /// AllData maps to evaluation before filtering and FilteredData to after filtering. Other
        /// values throw.
        /// </summary>
        private static PlotDataAxisEvaluationMode ConvertEvaluationMode(AxisEvaluationMode mode)
        {
            switch (mode)
            {
                case AxisEvaluationMode.AllData:
                    return PlotDataAxisEvaluationMode.BeforeFiltering;
                case AxisEvaluationMode.FilteredData:
                    return PlotDataAxisEvaluationMode.AfterFiltering;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        /// <summary>
        /// Continuous axes get NumericOrTimeSpan when their configuration says so, otherwise
        /// Continuous. Categorical axes accept any type.
        /// </summary>
        private static ValidExpressionType GetValidExpressionType(IDataAxis axis)
        {
            //Some miniatures axes only support numeric data types. We don't look at SupportsIndividualScaling here, since being either
            //dependent on the other miniature axes, or having zero coverage, we do not want to remove the strictness.
            if (axis.AxisMode == AxisMode.Continuous)
            {
                return axis.Configuration.SupportsNumericAndTimeSpanOnly ? ValidExpressionType.NumericOrTimeSpan : ValidExpressionType.Continuous;
            }

            return ValidExpressionType.Any;
        }

        /// <summary>
        /// Only scale axes with a Log10 transform ask for positive values. Every other axis type
        /// returns false.
        /// </summary>
        private static bool ForcePositive(IDataAxis axis)
        {
            return axis is ScaleAxisBase && ((ScaleAxisBase)axis).TransformType == AxisTransformType.Log10;
        }

        /// <summary>
        /// Checks both wrapper types in turn. If an axis were both, the annotating axis value would
        /// win. Other axes return null.
        /// </summary>
        private static string GetAnnotatingAggregationMethod(IDataAxis axis)
        {
            string aggregationMethod = null;
            var wrapper = axis as AggregatedYAxisWrapper;
            if (wrapper != null)
            {
                aggregationMethod = wrapper.AggregationMethod;
            }
            var annotatingAxis = axis as AnnotatingAggregationMethodAxis;
            if (annotatingAxis != null)
            {
                aggregationMethod = annotatingAxis.AggregationMethod;
            }
            return aggregationMethod;
        }

        /// <summary>
        /// Copies the axis's annotation expressions under the same keys. Expressions with OVER get
        /// disable-optimization annotations for the inner or outer grouping columns, and null
        /// entries are copied as null.
        /// </summary>
        private static Dictionary<string, AxisExpressionParsed> RewriteErrorBarExpressions(IDataAxis axis, GroupingInformation groupingInfo)
        {
            var errorBarExpressions = new Dictionary<string, AxisExpressionParsed>();
            if (axis.AnnotationExpressions != null)
            {
                foreach (KeyValuePair<string, AxisExpressionParsed> kvp in axis.AnnotationExpressions)
                {
                    AxisExpressionParsed annotationExpression = kvp.Value;
                    if (annotationExpression != null && annotationExpression.HasOverMethod)
                    {
                        annotationExpression = annotationExpression.AddDisableOverExpressionOptimizationsAnnotations(axis.IsInner ? groupingInfo.InnerGroupingColumns : groupingInfo.OuterGroupingColumns);
                    }

                    errorBarExpressions.Add(kvp.Key, annotationExpression);
                }
            }
            return errorBarExpressions;
        }

        /// <summary>
        /// THEN parts are refused only on a continuous axis that does not aggregate or whose
        /// configuration lacks aggregation support. Categorical axes always pass.
        /// </summary>
        private static bool ValidatePostAggregateExpressionsAllowed(IDataAxis axis, PlotExpressionParsed axisExpressions, bool shouldAggregate)
        {
            if (axis.AxisMode == AxisMode.Continuous)
            {
                if (!shouldAggregate || !axis.Configuration.SupportsAggregation)
                {
                    foreach (AxisExpressionParsed axisExpressionParsed in axisExpressions.AxisExpressions)
                    {
                        if (axisExpressionParsed.HasPostAggregateExpression)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false with an error under "GapFiller" when gaps cannot be filled. Returns true
        /// with a null def when gap filling is off or no time reference exists. Otherwise def
        /// describes the single time column, its levels, its fiscal month offset, the other
        /// categorical columns and the continuous-scale columns.
        /// </summary>
        private bool CreateGapFillerDefinition(List<PlotDataAxisConfiguration> axisConfigurations, Dictionary<string, string> errors, Dictionary<string, IList<string>> warnings,
            QualifiedTypeCheckContext context, out GapFillerDefinition def, IList<PlotDataExpressionColumnConfiguration> expressionConfigurations)
        {
            // The DataManager may be absent. Then only the settings limit applies.
            var dataManager = DataTable.Context.GetService<DataManager>();
            def = null;

            // Checked after the service lookup, so turning gap filling off always ends here with
            // def null and success.
            if (!FillTimeSeriesGaps)
            {
                return true; //Nothing to do
            }

            // Max number of missing time tuples
            object gapFillingLimitFromProperty = null;
            // The document property "MaxMissingTimeParts" wins when it exists and HasDefaultValue
            // is true. Otherwise the limit comes from DataOptimizationSettings, or Int32.MaxValue
            // when that service is missing, which leaves the row estimate unlimited.
            if (dataManager != null)
            {
                DataProperty dataProp;
                if (dataManager.Properties.TryGetProperty(DataPropertyClass.Document, "MaxMissingTimeParts", out dataProp) &&
                    dataProp.HasDefaultValue)
                {
                    gapFillingLimitFromProperty = dataProp.Value;
                }
            }

            int gapFillingLimitFromSettings = DataTable.Context.GetService<DataOptimizationSettings>()?.GapFillingLimit ?? Int32.MaxValue;

            int gapFillingLimit = (gapFillingLimitFromProperty == null)
                ? gapFillingLimitFromSettings
                : (int)gapFillingLimitFromProperty;

            QualifiedName timeHierarchyName = null;
            var timeHierarchyLevels = new Set<TimeHierarchyLevel>();
            int? timeHierarchyScheme = null;
            var oldTimeTuplesRequested = new Set<QualifiedName>();
            var continuousScaleExpressions = new Set<QualifiedName>();
            var rowCountExpressions = new Set<QualifiedName>();
            bool canHandleEmptyCategories = false;

            // Find time reference
            foreach (PlotDataAxisConfiguration axisConfiguration in axisConfigurations)
            {
                // Every non-empty categorical or continuous-binning axis must be evaluable after
                // filtering. Axes made only of column-names levels are skipped when
                // IgnoreColumnNames is set.
                if (axisConfiguration.AxisMode == InternalAxisMode.Categorical || axisConfiguration.IsContinuousBinning)
                {
                    if (!axisConfiguration.IsEmpty)
                    {
                        if (IgnoreColumnNames && !axisConfiguration.Expressions.IsEmpty && axisConfiguration.Expressions.All(expression => expression.IsColumnNamesLevel))
                        {
                            continue;
                        }

                        if (!axisConfiguration.CanEvaluateAfterFiltering(context, DataTable.Name))
                        {
                            errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_CouldNotCompensateForMissingValues;
                            return false;
                        }
                    }
                }
            }
            // Value columns contribute the arguments of each Count call to the row-count set, and
            // all their columns to the continuous-scale set. A Count with no column arguments is
            // rejected.
            foreach (PlotDataExpressionColumnConfiguration expressionColumnConfiguration in expressionConfigurations)
            {
                foreach (Pair<string, IList<QualifiedName>> methodAndColumns in expressionColumnConfiguration.Expression.FindMethodsAndColumnArguments())
                {
                    if (methodAndColumns.First.Equals("Count", StringComparison.OrdinalIgnoreCase))
                    {
                        if (methodAndColumns.Second.Count == 0)
                        {
                            errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_CountNotSupported;
                            return false;
                        }
                        rowCountExpressions.AddRange(methodAndColumns.Second);
                    }
                }
                foreach (QualifiedName name in expressionColumnConfiguration.Expression.ColumnNamesQualified)
                {
                    // Unqualified names are qualified with the main table, so [Date] and
                    // [Main].[Date] compare equal later when the table is named Main.
                    QualifiedName nameQ = name.HasTableName || DataTable == null ? name : new QualifiedName(name.Name, DataTable.Name);
                    continuousScaleExpressions.Add(nameQ);
                }
            }
            // Holds the time column found for the current expression. Either branch below
            // reassigns it for every expression, through an out argument or directly.
            QualifiedName columnName = null;
            foreach (PlotDataAxisConfiguration axisConfiguration in axisConfigurations)
            {
                foreach (AxisExpressionParsed axisExpressionInSimpleForm in axisConfiguration.Expressions)
                {
                    // Pruned hierarchy levels are expanded into their level expressions first, so
                    // a time function hidden inside a hierarchy is still found.
                    foreach (AxisExpressionParsed axisExpressionParsed in ExtractExpressions(axisExpressionInSimpleForm))
                    {
                        if (axisExpressionParsed.IsColumnNamesOrSubsets)
                        {
                            continue;
                        }
                        foreach (Pair<string, IList<QualifiedName>> methodAndColumns in axisExpressionParsed.FindMethodsAndColumnArguments())
                        {
                            if (methodAndColumns.First.Equals("Count", StringComparison.OrdinalIgnoreCase))
                            {
                                if (methodAndColumns.Second.Count == 0)
                                {
                                    errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_CountNotSupported;
                                    return false;
                                }
                                rowCountExpressions.AddRange(methodAndColumns.Second);
                            }
                        }
                        // Columns on continuous axes go to the continuous-scale set. Columns on
                        // categorical axes are candidates for the other categorical columns.
                        foreach (var columnQ in axisExpressionParsed.ColumnNamesQualified)
                        {
                            QualifiedName nameQ = columnQ.HasTableName || DataTable == null ? columnQ : new QualifiedName(columnQ.Name, DataTable.Name);
                            if (axisConfiguration.AxisMode == InternalAxisMode.Continuous)
                            {
                                continuousScaleExpressions.Add(nameQ);
                            }
                            else
                            {
                                oldTimeTuplesRequested.Add(nameQ);
                            }
                        }
                        // A simple BinByDateTime supplies its column, its pruned levels and its
                        // month offset. A different offset on a later expression is rejected,
                        // since only one fiscal scheme is handled.
                        if (axisExpressionParsed.IsBinByDateTime && axisExpressionParsed.BinByDateTimeParameters.IsSimple)
                        {
                            // BinByDateTimeExpressionParsed
                            var binElements = axisExpressionParsed.BinByDateTimeParameters;
                            columnName = binElements.ColumnExpression.FirstColumnNameQualified;
                            timeHierarchyLevels.AddRange(binElements.PrunedLevels.Levels);
                            if (timeHierarchyScheme.HasValue && timeHierarchyScheme.Value != binElements.MonthsOffset)
                            {
                                // We don't handle more than one fiscal scheme
                                errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_CouldNotCompensateForMissingValues;
                                return false;
                            }
                            timeHierarchyScheme = binElements.MonthsOffset;
                        }
                        else
                        {
                            string functionNameOut = null;
                            // A simple call such as Year([Date]) counts as a time level with
                            // offset 0. A function name that is not a time level clears
                            // columnName, so the expression is not a time reference.
                            if (axisExpressionParsed.TryGetSimpleFunctionCall(out functionNameOut, out columnName))
                            {
                                TimeHierarchyLevel thl;
                                if (TimeHierarchyLevelParser.TryParse(functionNameOut, out thl))
                                {
                                    // Example: a BinByDateTime with an offset of 3 followed by
                                    // Month([Date]) fails here, because a plain function call
                                    // implies offset 0.
                                    if (timeHierarchyScheme.HasValue && timeHierarchyScheme.Value != 0)
                                    {
                                        // We don't handle more than one fiscal scheme
                                        errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_CouldNotCompensateForMissingValues;
                                        return false;
                                    }
                                    timeHierarchyScheme = 0;
                                    timeHierarchyLevels.Add(thl);
                                }
                                else
                                {
                                    columnName = null;
                                }
                            }
                        }

                        if (columnName != null)
                        {
                            // Becomes true if any categorical axis that references time shows all
                            // categories. It is never reset to false.
                            if (axisConfiguration.AxisMode == InternalAxisMode.Categorical && axisConfiguration.CategoryMode == InternalCategoryMode.ShowAll)
                            {
                                canHandleEmptyCategories = true;
                            }

                            QualifiedName tableNameQ = columnName.HasTableName || DataTable == null ? columnName : new QualifiedName(columnName.Name, DataTable.Name);
                            // Every time reference must name the same qualified column.
                            // Year([Order Date]) on one axis and Month([Ship Date]) on another
                            // fail with MultipleTimeHierarchies.
                            if (timeHierarchyName == null)
                            {
                                timeHierarchyName = tableNameQ;
                            }
                            else if (tableNameQ != timeHierarchyName)
                            {
                                errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_MultipleTimeHierarchies;
                                return false;
                            }
                        }
                    }
                }
            }

            // Without a time reference nothing is filled. A warning is added only when the
            // visualization claims gap-filling support, and the call still succeeds.
            if (timeHierarchyName == null)
            {
                // No time axis expression, no supported infrastructure

                if (SupportsFillTimeSeriesGaps)
                {
                    warnings[Properties.Resources.CompensateForMissingValuesPlotIssueTitle] = new[] {
                        Properties.Resources.ConfigurationError_MissingValues_CouldNotCompensateForMissingValues
                    };
                }

                return true;
            }

            // Leaves in the categorical set only columns that are neither the time column nor on a
            // continuous scale. For example, [Region] on Color stays, but [Sales] used on both
            // Color and Y is removed.
            oldTimeTuplesRequested.Remove(timeHierarchyName);
            continuousScaleExpressions.Remove(timeHierarchyName);
            foreach (QualifiedName continuousScaleColumn in continuousScaleExpressions)
            {
                oldTimeTuplesRequested.Remove(continuousScaleColumn);
            }

            // Counting the time column itself is rejected, even with a column argument.
            if (rowCountExpressions.Contains(timeHierarchyName))
            {
                errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_CountNotSupportedTimeColumn;
                return false;
            }

            // Passed. Create the automatic zoom definition
            def = new GapFillerDefinition(
                timeHierarchyName,
                timeHierarchyLevels,
                timeHierarchyScheme.GetValueOrDefault(),
                oldTimeTuplesRequested,
                continuousScaleExpressions,
                canHandleEmptyCategories);

            // The estimate is compared with the limit chosen above. Exceeding it fails with
            // TooManyNodes, and def stays set.
            if (def.GetRowEstimate(DataTable) > gapFillingLimit)
            {
                errors["GapFiller"] = Properties.Resources.ConfigurationError_MissingValues_TooManyNodes;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lazily yields non-empty categorical configurations and skips those made only of
        /// column-names levels when those levels are ignored.
        /// </summary>
        private IEnumerable<PlotDataAxisConfiguration> CategoricalNonEmptyAxisConfigurations(IEnumerable<PlotDataAxisConfiguration> axisConfigurations)
        {
            foreach (PlotDataAxisConfiguration axisConfiguration in axisConfigurations)
            {
                if (axisConfiguration.AxisMode == InternalAxisMode.Categorical && !axisConfiguration.IsEmpty)
                {
                    if (IgnoreColumnNames && !axisConfiguration.Expressions.IsEmpty && axisConfiguration.Expressions.All(expression => expression.IsColumnNamesLevel))
                    {
                        continue;
                    }
                    yield return axisConfiguration;
                }
            }
        }

        /// <summary>
        /// Used in place of an axis's own type constraint when IgnoreTypeFlagsForCategoricalAxes is
        /// set, so hierarchy levels of any type except Binary pass.
        /// </summary>
        private class SupportAllDataTypesButBinary : ISupportedDataTypeConstraint
        {
            public bool IsSupportedDataType(DataType dataType)
            {
                return dataType != DataType.Binary;
            }
        }

        /// <summary>
        /// Returns true only after every step passes. Most steps record one error and return at
        /// once, so later checks do not run. The out values are initialized first, so callers get
        /// defaults on early failure. Referenced tables, the unpivot maps, the result columns and
        /// the column-name map are filled in place.
        /// </summary>
        private bool ValidateViews(Dictionary<string, string> errors, Dictionary<string, IList<string>> warnings, Set referencedTables, out List<PlotDataAxisConfiguration> axisConfigurations,
            Dictionary<string, AxisExpressionParsed> unpivotCategoriesMap, Dictionary<string, int> unpivotCategoriesIndexMap,
            List<PlotDataExpressionColumnConfiguration> resultExpressionColumns, ColumnNameMap columnNameMap, out bool hasColumnNames,
            out PlotDataAxisConfiguration unpivotAxisConfiguration, out GapFillerDefinition gapFiller, out bool markingIndexSetForced,
            out bool containsMultipleNonAggregatingExpressions, out QualifiedTypeCheckContext context)
        {
            string rewriteError = null;
            AxisExpressionParsed column1Expression = null;
            gapFiller = null;
            hasColumnNames = false;

            markingIndexSetForced = false;
            axisConfigurations = new List<PlotDataAxisConfiguration>();
            unpivotAxisConfiguration = null;
            context = null;
            containsMultipleNonAggregatingExpressions = false;

            foreach (IDataAxis axis in axes)
            {
                // An axis whose type-checked expression is invalid stops validation. Its own
                // message is used, or a generic one when it has none.
                if (!axis.PlotExpressionTypeChecked.IsValid)
                {
                    errors[axis.Name] = axis.PlotExpressionTypeChecked.ErrorDisplayMessage ?? Properties.Resources.ConfigurationError_InvalidExpression;
                    return false;
                }

                bool containsBinning = axis.PlotExpressionParsed.AxisExpressions.Any(e => e.IsBinning);
                bool supportsSplitOrBinning = axis.Configuration.SupportsSplit && AllowBinningOnContinuousAxes;
                // Binning on an outer continuous axis in an aggregated outer view needs both
                // SupportsSplit on the axis and AllowBinningOnContinuousAxes. Inner axes and
                // non-aggregated views skip this check.
                if ((this.AggregateOuter && !axis.IsInner && axis.AxisMode == AxisMode.Continuous) && containsBinning && !supportsSplitOrBinning)
                {
                    errors[axis.Name] = Properties.Resources.ConfigurationError_BinningNotSupportedOnAxis;
                    return false;
                }
            }

            if (DataTable.IsContinuousStreaming)
            {
                foreach (IDataAxis axis in axes)
                {
                    // With a continuously streaming main table, non-empty categorical axes must
                    // not be evaluated on all data.
                    if (!axis.PlotExpressionParsed.IsEmpty && axis.AxisMode == AxisMode.Categorical && axis.EvaluationMode == AxisEvaluationMode.AllData)
                    {
                        errors[axis.Name] = Properties.Resources.ConfigurationError_CategoricalAxesEvaulationForStreamingData;
                        return false;
                    }
                }
            }

            Set axesContainingColumnNames;
            // True only when IgnoreColumnNames is off and some categorical axis has a column-names
            // level.
            hasColumnNames = !IgnoreColumnNames && HasColumnNamesExpression(out axesContainingColumnNames);

            //Find Unpivot axis. It must be the biggest continuous axis that supports multiple expressions
            IDataAxis unpivotAxis;

            // A second continuous axis with multiple expressions ends validation here, with the
            // error already recorded.
            if (!TryFindUnpivotAxis(axes, errors, out unpivotAxis))
            {
                return false;
            }

            // Check table data against the data capabilities. This saves us from doing all these checks in each overridden method
            if (DataTable != null)
            {
                // The table's capability checks can add several errors at once. This is checked
                // before any per-axis reference work.
                if (DataTable.Capabilites.TryGetAvailabilityErrors(errors))
                {
                    return false;
                }
            }

            // Non-default selections later force every axis to evaluate before filtering and
            // trigger the subsets warning below.
            bool hasSelectionConfigurations = selectionConfigurations.Any(sel => !sel.IsDefault);

            // Two or more selections are pointless unless some axis shows the subsets name, so
            // this is an error.
            if (selectionConfigurations.Count > 1 && !axes.Any(axis => axis.PlotExpressionParsed.ContainsSubsetsName()))
            {
                errors["View"] = Properties.Resources.ConfigurationError_SelectionNamesNotUsed;
                return false;
            }

            foreach (IDataAxis axis in axes)
            {
                if (axis.ConfigurationError != null)
                {
                    errors[axis.Name] = axis.ConfigurationError;
                    return false;
                }
            }

            foreach (IDataAxis axis in axes)
            {
                // A subsets name on an inner axis is refused as soon as any outer axis is
                // continuous and non-empty.
                if (axis.IsInner && axis.PlotExpressionParsed.ContainsSubsetsName())
                {
                    //We do not support post aggregate and subsets name on inner axes for this version (generation of inner axis elteno columns is done based on the first subset)
                    if (axes.Any(outerAxis => !outerAxis.IsInner && !(outerAxis.PlotExpressionParsed.IsEmpty) && outerAxis.AxisMode == AxisMode.Continuous))
                    {
                        errors[axis.Name] = Properties.Resources.ConfigurationError_SelectionsNotPossibleOnInnerAxis;
                        return false;
                    }
                }
            }

            // If default selection is used and some axis uses the AllData evaluation mode accumulating the segment selector to Categorical axis
            // is neccessary to insure consistency between two different categoricals
            foreach (IDataAxis axis in axes)
            {
                // Categorical axes evaluated after filtering get a shared warning when non-default
                // selections exist, and must not use BaseRowId.
                if (axis.EvaluationMode == AxisEvaluationMode.FilteredData &&
                    axis.AxisMode == AxisMode.Categorical &&
                    !axis.PlotExpressionParsed.IsEmpty)
                {
                    if (hasSelectionConfigurations)
                    {
                        warnings[Properties.Resources.AxisExpressionEvaluation_PlotIssueTitle] = new [] { Properties.Resources.AxisExpressionEvaluationForSubsets_PlotIssueMessage };
                    }

                    if (axis.PlotExpressionParsed.MethodNames.Contains("BaseRowId"))
                    {
                        errors[axis.Name] = Localization.Format(Properties.Resources.ConfigurationError_CannotUseBaseRowIdWithFilteredData, "BaseRowId");
                        return false;
                    }
                }

                foreach (AxisExpressionTypeChecked axisExpressionTypeChecked in axis.PlotExpressionTypeChecked.Expression.AxisExpressions)
                {
                    // Referenced tables are collected per expression before the primary-table rule
                    // is checked. Collection stops at the first violation.
                    referencedTables.AddRange(axisExpressionTypeChecked.TableNames);

                    // Categorical axes, and axes whose configuration cannot aggregate, may
                    // reference only the main table. The message depends on the axis mode.
                    if (!ValidateCategoricalOrNonaggregatingAxisHasOnlyPrimaryTableReferences(axis))
                    {
                        errors[axis.Name] = axis.AxisMode == AxisMode.Categorical
                            ? Elteno.Dxp.Data.Properties.Resources.CategoricalPlotExpressionCanOnlyUseColumnFromPrimaryTable
                            : Properties.Resources.ConfigurationError_NonAggregatingAxisCanOnlyUseColumnFromPrimaryTable;
                        return false;
                    }

                    if (axis.AxisMode == AxisMode.Continuous)
                    {
                        var isInner = axis.IsInner;
                        foreach (QualifiedName columnName in axisExpressionTypeChecked.ColumnNamesQualified)
                        {
                            // An unqualified column is taken to be on the main table, so the main
                            // table counts as continuous-referenced.
                            if (!columnName.HasTableName)
                            {
                                AddContinuousReferencedTable(this.DataTable.Name, isInner);
                            }
                        }

                        if (axisExpressionTypeChecked.IsRowCount)
                        {
                            AddContinuousReferencedTable(this.DataTable.Name, isInner);
                        }

                        // On a split-supporting continuous axis, a non-aggregating expression that
                        // touches any table other than the main table is rejected.
                        if (axis.Configuration.SupportsSplit)
                        {
                            if (axisExpressionTypeChecked.TableNames.Any(tableName => tableName != DataTable.Name) && !axisExpressionTypeChecked.IsAggregating)
                            {
                                errors[axis.Name] = Properties.Resources.ConfigurationError_NonMasterTableColumnOnSplittingContinuousAxis;
                                return false;
                            }
                        }

                        foreach (string tableName in axisExpressionTypeChecked.TableNames)
                        {
                            AddContinuousReferencedTable(tableName, isInner);
                        }
                    }
                }
            }

            var invalidColumns = new List<IExpressionColumn>();

            // Valid columns add their tables to the referenced and continuous-referenced sets. An
            // invalid column either records an error (ErrorIfInvalid) or adds its warning, keeping
            // the first message for a title, and is queued for removal.
            foreach (IExpressionColumn expressionColumn in columns)
            {
                if (expressionColumn.IsValid)
                {
                    var internalExpression = expressionColumn.InternalExpression;

                    referencedTables.AddRange(internalExpression.TableNames);

                    foreach (QualifiedName columnName in internalExpression.ColumnNamesQualified)
                    {
                        if (!columnName.HasTableName)
                        {
                            AddContinuousReferencedTable(DataTable.Name, (HasInner && expressionColumn.IsInner));
                        }
                    }

                    if (expressionColumn.InternalExpression.IsRowCount)
                    {
                        AddContinuousReferencedTable(this.DataTable.Name, (HasInner && expressionColumn.IsInner));
                    }

                    foreach (string tableName in internalExpression.TableNames)
                    {
                        AddContinuousReferencedTable(tableName, (HasInner && expressionColumn.IsInner));
                    }
                }
                else
                {
                    if (expressionColumn.ErrorIfInvalid)
                    {
                        errors[expressionColumn.ErrorKey] = Properties.Resources.ConfigurationError_ColumnCannotBeParsed;
                    }
                    else
                    {
                        var warning = expressionColumn.InvalidWarningMessage;
                        if (!warnings.ContainsKey(warning.First))
                        {
                            warnings[warning.First] = new List<string>(new[] {warning.Second});
                        }
                        invalidColumns.Add(expressionColumn);
                    }
                }
            }

            // Errors from invalid value columns stop here. The queued columns are removed only
            // when validation gets past this point.
            if (errors.Count > 0)
            {
                return false;
            }

            // Removing from the builder's own list is permanent, so a later Build or
            // HasExpressionColumns no longer sees these columns.
            foreach (var column in invalidColumns)
            {
                columns.Remove(column);   
            }

            // Depends on the continuous-referenced sets filled above, so it must run after the
            // axis and column loops.
            string error = ValidateStreaming(referencedTables);
            if (!string.IsNullOrEmpty(error))
            {
                errors["View"] = error;
                return false;
            }

            // RowNumber cannot be combined with references to other tables. The error is keyed on
            // the first axis that uses it.
            IDataAxis columnNamesAxis = axes.FirstOrDefault(axis => axis.PlotExpressionParsed.ContainsRowNumber());
            bool isReferencingMultipleTablesOrNonMasterTable = IsReferencingMultipleTablesOrNonMasterTable(referencedTables);
            if (columnNamesAxis != null && isReferencingMultipleTablesOrNonMasterTable)
            {

                errors[columnNamesAxis.Name] = Properties.Resources.ConfigurationError_CannotUseRowNumberWithMultipleDataTables;
                return false;
            }

            // A view that aggregates neither outer nor inner may use only the main table.
            if (!AggregateOuter && !AggregateInner && isReferencingMultipleTablesOrNonMasterTable)
            {
                errors["View"] = Properties.Resources.ConfigurationError_PlotCanOnlyUseColumnsFromMainTable;
                return false;
            }

            // The context is built after the reference checks. Building it can itself record
            // errors, which end validation.
            context = BuildTypeCheckContext(errors);
            if (errors.Count > 0)
            {
                return false;
            }

            // Must be computed before OVER validation and axis initialization, which both use it
            // for the disable-optimization annotations.
            GroupingInformation groupingInfo = GetGroupingInformation();

            // All over-expressions must refer to things on the chart.
            HashSet<string> axesWithNavigation;
            // Also sets whether index-set marking is forced and collects the axes named in
            // navigation methods. Label sort modes later depend on those axes.
            if (!ValidateOverExpressions(errors, out markingIndexSetForced, out axesWithNavigation))
            {
                return false;
            }

            // Initialize the axes
            if (!InitializeAxisDefinitions(unpivotAxis, out axisConfigurations, errors, warnings, context,
                isReferencingMultipleTablesOrNonMasterTable,
                groupingInfo, unpivotCategoriesMap, unpivotCategoriesIndexMap,
                hasSelectionConfigurations, axesWithNavigation,
                ref containsMultipleNonAggregatingExpressions,
                ref markingIndexSetForced, out unpivotAxisConfiguration))
            {
                return false; // Initialize axis definitions will populate error and warning dictionaries 
            }

            // InitializeAxisDefinitions can record an error and still return true, for example for
            // mixed unpivot level types, so the dictionary is checked again.
            if (errors.Count > 0)
            {
                return false;
            }

            // Example: Y holds Sum(A) and Sum(B) but no categorical axis uses column names. This
            // fails, and ColumnNamesNotUsedMessage is the error text.
            if (!hasColumnNames && unpivotAxis != null && !unpivotAxis.PlotExpressionParsed.IsSingle)
            {
                errors[unpivotAxis.Name] = ColumnNamesNotUsedMessage;
                return false;
            }

            // At this point the unpivot axis is validated as supporting multiple expressions
            // Check data types for column names expressions
            if (hasColumnNames && unpivotAxis != null)
            {
                // Ensure that the LevelTypes proposed are supported (uniformly)
                var unifiedType = DataType.GetUnpivotResultType(unpivotAxisConfiguration.LevelTypes);
                // The level types of all unpivot expressions are unified into one type, and the
                // unpivot axis must support it.
                if (!unpivotAxis.Configuration.IsSupportedDataType(unifiedType))
                {
                    errors[unpivotAxis.Name] = Localization.Format(Properties.Resources.ConfigurationError_MultipleExpressionsUnsupportedDataTypes, unifiedType.Name);
                    return false;
                }
            }

            // Column names need an unpivot axis. The error goes on the first categorical axis
            // using them, and validation fails even if none is found.
            if (hasColumnNames && unpivotAxis == null)
            {
                foreach (var axisConfiguration in CategoricalNonEmptyAxisConfigurations(axisConfigurations))
                {
                    if (axisConfiguration.ContainsColumnNamesLevel)
                    {
                        errors[axisConfiguration.Name] = Properties.Resources.ConfigurationError_ColumnNamesInvalid;
                        break;
                    }
                }

                return false;
            }

            // Make sure we have a view name
            if (string.IsNullOrEmpty(ViewName))
            {
                // show an error.  We generally don't want to show an error unless they have 
                // tried to plot something.  Just setting an expression column does not
                // automatically show a validation error.
                if (axisConfigurations.Count > 0 || HasExpressionColumns)
                {
                    // An empty view name is reported only when something is plotted. In both cases
                    // validation fails.
                    errors["View"] = "A view name must be provided.";
                    return false;
                }
                return false;
            }


            //Init PlotDataExpressionColumnConfiguration

            foreach (IExpressionColumn column in columns)
            {
                // Each column is checked on its unrewritten expression, rewritten, registered for
                // display and converted to a configuration, in that order.
                var shouldAggregateColumn = ShouldAggregate(column);

                // Column-names and subsets levels are not accepted as value columns, and
                // validation stops here.
                if (column.InternalExpression.IsColumnNamesOrSubsets)
                {
                    // Column names and subsets must not be used in value columns
                    return false;
                }

                // Typecheck the unrewritten expression
                DataType resultType;
                ImmutableDataColumnProperties dataColumnProperties;
                ColumnOrigin columnOrigin;
                DataType argumentType;
                bool containsAggregationMethod;
                ISupportedDataTypeConstraint supportedDataTypeConstraint = column as ISupportedDataTypeConstraint;
                // The aggregation flag is passed as both mustAggregate and shouldAggregate, so in
                // an aggregating view a value column must aggregate or be constant. Multiple
                // tables are allowed here.
                if (!ValidateInitialExpression(supportedDataTypeConstraint, context, column.InternalExpression, ValidExpressionType.Any, shouldAggregateColumn, shouldAggregateColumn, false, false, false, column.ErrorKey, null, errors, true, null,
                    out containsAggregationMethod, out resultType, out dataColumnProperties, out columnOrigin, out argumentType))
                {
                    return false;
                }

                // Rewrite the expression
                if (!column.InternalExpression.TryRewriteMethodArguments(context, out rewriteError, out column1Expression))
                {
                    // The rewritten expression from TryRewriteMethodArguments replaces the
                    // original in the configuration below.
                    errors[column.ErrorKey] = rewriteError;
                    return false;
                }

                string columnId = column.Id;
                // Rule columns get no display-name mapping. All other columns map their Id to the
                // display name of the unrewritten expression.
                if (!(column is RuleColumn))
                {
                    columnNameMap.AddNameToDisplayName(columnId, column.InternalExpression.GetDisplayName(null));
                }

                bool shouldAggregate = ShouldAggregate(column);
                // OVER in an aggregated column gets disable-optimization annotations for the inner
                // or outer grouping columns, chosen by the column's IsInner flag.
                if (column1Expression.HasOverMethod && shouldAggregate)
                {
                    // Add disable annotations
                    column1Expression = column1Expression.AddDisableOverExpressionOptimizationsAnnotations(column.IsInner ? groupingInfo.InnerGroupingColumns : groupingInfo.OuterGroupingColumns);
                }

                // A column counts as inner only when HasInner is true. Its result name is the
                // column Id qualified with the view name.
                var config = new PlotDataExpressionColumnConfiguration(column1Expression,
                    (column.IsInner && HasInner),
                    column.Id, new QualifiedName(columnId, ViewName),
                    resultType, column.GenerateNumericColumn, columnOrigin);
                resultExpressionColumns.Add(config);
            }

            // Runs after the value columns because the gap filler reads resultExpressionColumns
            // for Count and continuous-scale columns.
            if (!CreateGapFillerDefinition(axisConfigurations, errors, warnings, context, out gapFiller, resultExpressionColumns))
            {
                // errors/warnings will be populated inside CreateGapFillerDefinition.
                // One reason for failure is too many missing values
                return false;
            }

            // Both the where clause and the ambient where clause of each selection must pass. An
            // OVER in either forces index-set marking.
            for (int i = 0; i < selectionConfigurations.Count; ++i)
            {
                PlotDataSelectionConfiguration selectionConfiguration = selectionConfigurations[i];
                if (!ValidateWhereClause(selectionConfiguration.WhereClauseExpression, context, errors, ref markingIndexSetForced))
                {
                    return false;
                }

                if (!ValidateWhereClause(selectionConfiguration.AmbientWhereClauseExpression, context, errors, ref markingIndexSetForced))
                {
                    return false;
                }

                selectionConfigurations[i] = selectionConfigurations[i].WithoutComments();
            }

            // Row id columns need both RowId and BaseRowId in the table's method registry. If both
            // are missing, the message lists "RowId, BaseRowId".
            if (GenerateRowIdColumn)
            {
                var unsupportedMethods = new List<string>();
                IMethodRegistry dataTableMethodRegistry = DataTable.Capabilites.MethodRegistry;
                if (!dataTableMethodRegistry.HasMethod("RowId"))
                {
                    unsupportedMethods.Add("RowId");
                }
                if (!dataTableMethodRegistry.HasMethod("BaseRowId"))
                {
                    unsupportedMethods.Add("BaseRowId");
                }
                if (unsupportedMethods.Count > 0)
                {
                    errors["View"] = Localization.Format(Properties.Resources.PlotErrorUnsupportedMethods, string.Join(", ", unsupportedMethods));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when streaming is allowed, through SupportsStreaming or the
        /// global toggle, or when no involved table streams. Otherwise returns the first matching
        /// message, checking the main table first.
        /// </summary>
        private string ValidateStreaming(Set referencedTables)
        {
            if (!SupportsStreaming && !FeatureToggles.AllowStreamingEverywhere)
            {
                if (DataTable.IsContinuousStreaming)
                {
                    return Properties.Resources.ConfigurationError_StreamingMainTableNotSupported;
                }

                DataManager dataManager = DataTable.Context.GetService<DataManager>();
                // Reads the referenced-table sets filled by ValidateViews. Names missing from the
                // manager are skipped.
                foreach (string tableName in continuousReferencedTables.Concat(innerContinuousReferencedTables))
                {
                    DataTable table;
                    if (dataManager.Tables.TryGetValue(tableName, out table) && table.IsContinuousStreaming)
                    {
                        return Properties.Resources.ConfigurationError_StreamingSecondaryTableNotSupported;
                    }
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Null and empty clauses pass. Otherwise the clause must parse, have no alias and
        /// type-check to Boolean. Aggregation is refused on external tables. Expression and
        /// argument exceptions both become a generic invalid-expression error under "View".
        /// </summary>
        private bool ValidateWhereClause(string whereClause, QualifiedTypeCheckContext context, Dictionary<string, string> errors, ref bool markingIndexSetForced)
        {
            if (!string.IsNullOrEmpty(whereClause))
            {
                try
                {
                    ColumnExpressionParsed whereParsed = ColumnExpressionParsed.Create(whereClause);

                    if (!whereParsed.IsValid)
                    {
                        errors["View"] = ExceptionHelper.GetUserMessageOrMessage(whereParsed.ParseException);
                        return false;
                    }

                    if (whereParsed.Alias != null)
                    {
                        errors["View"] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }

                    // Typecheck the unrewritten expression

                    Boolean containsAggregationMethod;
                    DataType resultType;
                    ImmutableDataColumnProperties dataColumnProperties;
                    ColumnOrigin columnOrigin;
                    DataType argumentType;
                    // Where clauses are never required or expected to aggregate, and multiple
                    // tables are not allowed in them.
                    if (!ValidateInitialExpression(null, context, whereParsed.AsAxisExpression(), ValidExpressionType.Boolean, false, false, false, false, false, "View", null, errors, false, null,
                        out containsAggregationMethod, out resultType, out dataColumnProperties, out columnOrigin, out argumentType))
                    {
                        return false;
                    }

                    if (containsAggregationMethod && DataTable.IsExternal)
                    {
                        errors["View"] = Properties.Resources.ConfigurationError_AggregateInWhereClause;
                        return false;
                    }

                    // An OVER in a where clause forces index-set marking for the whole
                    // configuration.
                    if (whereParsed.HasOverMethod)
                    {
                        markingIndexSetForced = true;
                    }
                }
                catch (ExpressionException)
                {
                    errors["View"] = Properties.Resources.ConfigurationError_InvalidExpression;
                    return false;
                }
                catch (ArgumentException)
                {
                    errors["View"] = Properties.Resources.ConfigurationError_InvalidExpression;
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Checks the OVER and THEN-with-OVER expressions of every axis and value column. Returns
        /// false at the first failure or if errors exist. Also reports forced index-set marking and
        /// the axis names used in navigation methods.
        /// </summary>
        private bool ValidateOverExpressions(Dictionary<string, string> errors, out bool markingIndexSetForced, out HashSet<string> axesWithNavigation)
        {
            markingIndexSetForced = false;
            axesWithNavigation = new HashSet<string>();

            var globalMethodRegistry = DataTable.Context.GetService<GlobalMethodRegistry>();
            var cxxSession = DataTable.Context.GetService<CxxSession>();
            // This context also contains the main table, so columns and hierarchies in OVER
            // arguments can be resolved. The measure context below is left without it.
            var overContext = new QualifiedTypeCheckContext(globalMethodRegistry, PropertyRegistry, cxxSession);
            if (DataTable != null)
            {
                //We need to get this for that column validation etc work
                overContext.Add(DataTable);
            }

            //Here we use the same context as for the other visualiations
            var overMeasureContext = new QualifiedTypeCheckContext(globalMethodRegistry, PropertyRegistry, cxxSession);

            var overNames = new Set();
            var measureOverNames = new Set();
            // overNames holds the outer axes that OVER may name. measureOverNames holds all such
            // axes when HasInner is true. Axes made only of ignored column-names levels are
            // skipped.
            foreach (IDataAxis axis in axes)
            {
                if (!axis.PlotExpressionParsed.IsEmpty && SupportsOverExpressions(axis))
                {
                    if (IgnoreColumnNames)
                    {
                        if (axis.PlotExpressionParsed.AxisExpressions.All(e => e.IsColumnNamesLevel))
                        {
                            continue;
                        }
                    }
                    if (this.HasInner)
                    {
                        measureOverNames.Add(axis.Name);
                    }
                    if (!axis.IsInner) // Only inner categorical axes (or the Y-axis) are evaluated in over expressions
                    {
                        overNames.Add(axis.Name);
                    }
                }
            }

            // Despite their names, both flags test for non-empty categorical axes evaluated after
            // filtering, on inner and outer axes respectively.
            bool innerContinuousAxisExist = axes.Any(axis => axis.IsInner && !axis.PlotExpressionParsed.IsEmpty && (axis.AxisMode == AxisMode.Categorical) && (axis.EvaluationMode == AxisEvaluationMode.FilteredData));
            bool outerContinuousAxisExist = axes.Any(axis => !axis.IsInner && !axis.PlotExpressionParsed.IsEmpty && (axis.AxisMode == AxisMode.Categorical) && (axis.EvaluationMode == AxisEvaluationMode.FilteredData));

            foreach (var axis in axes)
            {
                // For outer axes in an outer box plot view this is always false, even for "Color".
                bool aggregate = axis.IsInner ? this.aggregateInner : !this.isBoxPlotOuterView && this.aggregateOuter;

                bool shouldAggregate = axis.AxisMode == AxisMode.Continuous & aggregate;

                bool isCategoricalAxisEvaluatedAfterFiltering = (axis.AxisMode == AxisMode.Categorical) && (axis.EvaluationMode == AxisEvaluationMode.FilteredData);

                foreach (var axisExpressionInSimpleForm in axis.PlotExpressionParsed.AxisExpressions)
                {
                    // Validate expressions
                    if(axisExpressionInSimpleForm.HasOverMethod)
                    {
                        bool forceIndexSetMarkingForAxis;
                        // A continuous axis with OVER is refused when a categorical axis evaluated
                        // after filtering exists. Inner axes look at both inner and outer such
                        // axes.
                        bool hasInnerContinuousAxis = axis.IsInner ? innerContinuousAxisExist || outerContinuousAxisExist : outerContinuousAxisExist;
                        if (axis.AxisMode == AxisMode.Continuous & hasInnerContinuousAxis)
                        {
                            errors[axis.Name] = Properties.Resources.ConfigurationError_EvaluateAfterFilteringAndOverInContinuous;
                            return false;
                        }
                        if (!ValidateOverExpression(errors, out forceIndexSetMarkingForAxis, axisExpressionInSimpleForm, overContext,
                            axis.IsInner ? measureOverNames : overNames, shouldAggregate,
                            axis.Name, axis.Name, false, isCategoricalAxisEvaluatedAfterFiltering, axesWithNavigation))
                        {
                            return false;
                        }
                        markingIndexSetForced |= forceIndexSetMarkingForAxis;
                    }
                    // Expressions after "THEN"
                    foreach (var postAggregateExpression in axisExpressionInSimpleForm.PostAggregateExpressions.Where(h => h.HasOverMethod))
                    {
                        // THEN parts are checked in the measure context and flagged as
                        // post-aggregating, which turns any column or hierarchy reference into an
                        // error.
                        bool forceIndexSetMarkingForAxis;
                        if (!ValidateOverExpression(errors, out forceIndexSetMarkingForAxis, postAggregateExpression.AsAxisExpression(), overMeasureContext,
                            axis.IsInner ? measureOverNames : overNames,
                            shouldAggregate, axis.Name, axis.Name, true, false, axesWithNavigation))
                        {
                            return false;
                        }
                        markingIndexSetForced |= forceIndexSetMarkingForAxis;
                    }
                }
            }
            foreach (var expressionColumn in columns)
            {
                bool shouldAggregate = this.ShouldAggregate(expressionColumn);
                var axisColumnExpression = expressionColumn.InternalExpression;

                // Value columns follow the same rule as continuous axes: OVER is refused next to
                // categorical axes evaluated after filtering.
                if (axisColumnExpression.HasOverMethod)
                {
                    // Record an error if over expressions in value columns and categorical axes evaluated after filtering exist
                    bool continuousAxisExist = expressionColumn.IsInner && HasInner ? innerContinuousAxisExist || outerContinuousAxisExist : outerContinuousAxisExist;
                    if (continuousAxisExist)
                    {
                        errors[expressionColumn.ErrorKey] = Properties.Resources.ConfigurationError_EvaluateAfterFilteringAndOverInContinuous;
                        return false;
                    }

                    bool forceIndexSete;
                    if (!ValidateOverExpression(errors, out forceIndexSete, axisColumnExpression,
                        overContext, HasInner && expressionColumn.IsInner ? measureOverNames : overNames,
                        shouldAggregate, expressionColumn.Id, expressionColumn.ErrorKey, false, false, axesWithNavigation))
                    {
                        return false;
                    }
                    markingIndexSetForced |= forceIndexSete;
                }
                // Expressions after "THEN"
                foreach (var postAggregateExpression in axisColumnExpression.PostAggregateExpressions.Where(h =>
                {
                    // The poast aggregate expression can be null since it will be replaced when
                    // a rule function is parsed with a replacement name. Since we cannot typecheck
                    // said function here, a null-check is required
                    return h != null && h.IsValid && h.HasOverMethod;
                }))
                {
                    // THEN parts of value columns are always checked as aggregated and
                    // post-aggregating, whatever the view's aggregation settings.
                    bool forceIndexSete;
                    if (!ValidateOverExpression(errors, out forceIndexSete, postAggregateExpression.AsAxisExpression(),
                        overMeasureContext, HasInner && expressionColumn.IsInner ? measureOverNames : overNames,
                        true, expressionColumn.Id, expressionColumn.ErrorKey, true, false, axesWithNavigation))
                    {
                        return false;
                    }
                    markingIndexSetForced |= forceIndexSete;
                }
            }

            // Also returns false when an earlier check recorded an error without returning, such
            // as the hierarchy check on categorical axes evaluated after filtering.
            if (errors.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// categoricalAxes holds the axis names that OVER may refer to. The method records at most
        /// a few errors under errorKey. Its result also reflects errors recorded earlier in the
        /// shared dictionary.
        /// </summary>
        private bool ValidateOverExpression(Dictionary<string, string> errors, out bool forceIndexSetMarking, AxisExpressionParsed expr, QualifiedTypeCheckContext overContext, Set categoricalAxes, bool isContinuousInAggregatedView, string axisName, string errorKey, bool isPostAggregatingExpression, bool isCategoricalAxisEvaluatedAfterFiltering, HashSet<string> axesWithNavigation)
        {
            forceIndexSetMarking = false;

            // True when the axis being checked is itself in the name set. Its own OVER then cannot
            // use other axes as artefact axes.
            bool isCategoricalAxesInOver = categoricalAxes.Contains(axisName);
            expr = expr.QualifyNames(this.DataTable.Name);

            // After qualification, any OVER column qualified with another table fails, so OVER may
            // use only the main table.
            if (expr.HasOverMethod && expr.ColumnNamesQualified.Any(qn => qn.HasTableName && qn.TableName != DataTable.Name))
            {
                errors[errorKey] = Properties.Resources.ConfigurationError_OverExpressionsCanOnlyReferenceMasterTable;
                return false;
            }

            //1) Multiple over-expressions must refer to identical axes:
            var overExpressionArguments = expr.OverExpressionArguments(true, overContext);
            // A null result means no OVER arguments were found, and the column and hierarchy
            // checks are skipped.
            if (overExpressionArguments != null)
            {
                // On an aggregated continuous axis, OVER must not group directly by hierarchies or
                // columns.
                if (isContinuousInAggregatedView)
                {
                    bool axisReferencedInSimpleOver = overExpressionArguments.SingleHierarchiesInSimpleGroupBy.Count > 0 ||
                                                      overExpressionArguments.CombinedHierarchiesInSimpleGroupBy.Count > 0 ||
                                                      overExpressionArguments.ColumnsInSimpleGroupBy.Count > 0;
                    if(axisReferencedInSimpleOver)
                    {
                        errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }
                }
                // Records the error without returning. The final count check still makes the call
                // fail.
                if (isCategoricalAxisEvaluatedAfterFiltering && overExpressionArguments.AllReferencedHierarchies.Count > 0)
                {
                    errors[errorKey] =  Properties.Resources.ConfigurationError_EvaluateAfterFilteringAndOverWithHierarchiesInCategorical;
                }

                //2) Columns (directly or as parts of hierarchies) referenced within over-expressions must exist:
                if (overExpressionArguments.HasInvalidArguments)
                {
                    errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                    return false;
                }
                if (DataTable != null)
                {
                    foreach (var referencedColumn in overExpressionArguments.AllReferencedColumns)
                    {
                        // A post-aggregating expression may not reference any column, so its first
                        // referenced column is reported as not found.
                        if (isPostAggregatingExpression)
                        {
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_ColumnNotFound, referencedColumn);
                            return false;
                        }
                        // Otherwise the column must resolve in the main-table context and, if it
                        // is a column of the main table, be valid.
                        if(!overContext.ContainsColumn(referencedColumn))
                        {
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_ColumnNotFound, referencedColumn);
                            return false;
                        }

                        DataColumn column;
                        if (DataTable.Columns.TryGetValue(referencedColumn.Name, out column) && !column.IsValid)
                        {
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_TheColumnIsNotValid, referencedColumn);
                            return false;
                        }
                    }

                    foreach (var hName in overExpressionArguments.AllReferencedHierarchies)
                    {
                        // An unqualified hierarchy name means an axis. It is accepted only if it
                        // is in the name set and the current axis is not. For example, Y referring
                        // to X works when X is listed, but X referring to itself fails.
                        if (!hName.HasTableName)
                        {
                            if (!isCategoricalAxesInOver && categoricalAxes.Contains(hName.Name))
                            {
                                // Artefact axis
                                continue;
                            }
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_AxisNotFound, hName);
                            return false;
                        }
                        // Qualified hierarchies are never allowed in post-aggregating expressions.
                        // Otherwise they must exist and be valid in the main-table context.
                        if (isPostAggregatingExpression)
                        {
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_HieararchyNotFound, hName);
                            return false;
                        }
                        if (!overContext.ContainsValidDataTableHierarchy(hName))
                        {
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_HieararchyNotFound, hName);
                            return false;
                        }

                        DataColumn column;
                        if (DataTable.Columns.TryGetValue(hName.Name, out column) && !column.IsValid)
                        {
                            errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_TheHierarchyIsNotValid, hName);
                            return false;
                        }
                    }

                    // Using a hierarchy in OVER from an axis that is itself listed forces
                    // index-set marking.
                    if (overExpressionArguments.AllReferencedHierarchies.Count > 0 && isCategoricalAxesInOver)
                    {
                        // Force marking if hierarchy used in over
                        forceIndexSetMarking = true;
                    }
                }

                // Unqualified navigation targets are axis names. They are collected so
                // display-value sorting can be turned off for those axes.
                axesWithNavigation.AddRange(overExpressionArguments.SingleHierarchiesInNavigationMethods.Where(hn => !hn.HasTableName).Select(hn => hn.Name));
            }

            // Fill time series gaps is not supported by navigation methods (such as above)
            overExpressionArguments = expr.OverExpressionArguments(false, overContext);
            // With gap filling on, navigation methods may refer only to listed axes. Any column
            // reference, qualified hierarchy or unknown axis name fails.
            if (overExpressionArguments != null && FillTimeSeriesGaps)
            {
                bool columnReferenced = overExpressionArguments.SingleColumnsInNavigationMethods.Count > 0;
                if (!columnReferenced)
                {
                    foreach (QualifiedName hierarchyName in overExpressionArguments.SingleHierarchiesInNavigationMethods)
                    {
                        if (hierarchyName.HasTableName || !categoricalAxes.Contains(hierarchyName.Name))
                        {
                            columnReferenced = true;
                            break;
                        }
                    }
                }
                if (columnReferenced)
                {
                    errors[errorKey] = Properties.Resources.ConfigurationError_MissingValues_CouldNotCompensateForMissingValues;
                    return false;
                }
            }

            return errors.Count == 0;
        }


        /// <summary>
        /// Problems here become warnings, not errors. The caller drops the label expression when
        /// this returns false.
        /// </summary>
        private bool ValidateLabelExpression(Dictionary<string, IList<string>> warnings, ColumnExpressionParsed labelExpr)
        {
            if (!labelExpr.IsValid)
            {
                warnings[Properties.Resources.DisplayValues_NotValid_Title] = new[] { Elteno.Dxp.Data.Properties.Resources.DisplayValueExpression_NotValid };
                return false;
            }
            try
            {
                // Streaming tables are permitted when the visualization supports streaming or the
                // global toggle allows it.
                DataColumn.ValidateDisplayValueExpression(DataTable, labelExpr, SupportsStreaming || FeatureToggles.AllowStreamingEverywhere);
            }
            catch (ExpressionException x)
            {
                warnings[Properties.Resources.DisplayValues_NotValid_Title] = new[] { ExceptionHelper.GetuserMessageOrDefault(x, Elteno.Dxp.Data.Properties.Resources.DisplayValueExpression_NotValid) };
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one PlotDataAxisConfiguration per axis, in axis order. Each expression is
        /// type-checked and rewritten, and per-level types, properties, origins, names and label
        /// expressions are collected. Returns false at the first hard error. The unpivot
        /// type-consistency error is recorded without returning false.
        /// </summary>
        private bool InitializeAxisDefinitions(IDataAxis unpivotAxis, out List<PlotDataAxisConfiguration> axisConfigurations,
            Dictionary<string, string> errors, Dictionary<string, IList<string>> warnings,
            QualifiedTypeCheckContext context, bool isReferencingMultipleTablesOrNonMasterTable, GroupingInformation groupingInfo,
            Dictionary<string, AxisExpressionParsed> unpivotCategoriesMap, Dictionary<string, int> unpivotCategoriesIndexMap,
            bool hasNonDefaultSelections, HashSet<string> axesWithNavigation,
            ref bool containsMultipleNonAggregatingExpressions,
            ref bool forceIndexSetMarking,
            out PlotDataAxisConfiguration unpivotAxisConfiguration)
        {
            // Shared across iterations. labelExpr and sortMode are assigned again by the
            // TryGetLabelExpression out arguments for each level.
            QualifiedTypeCheckContext.HierarchyEntry entry = default(QualifiedTypeCheckContext.HierarchyEntry);
            ColumnExpressionParsed labelExpr = null;
            DisplayValueSortMode sortMode = default(DisplayValueSortMode);
            axisConfigurations = new List<PlotDataAxisConfiguration>();
            unpivotAxisConfiguration = null;
            foreach (var axis in axes)
            {
                //Init PlotDataAxisConfiguration
                bool aggregate = axis.IsInner ? this.aggregateInner : !this.isBoxPlotOuterView && this.aggregateOuter;
                // Only continuous axes count as aggregated here. aggregateInvalidAxis below uses
                // the ShouldAggregate rule, which also covers categorical axes.
                bool shouldAggregate = axis.AxisMode == AxisMode.Continuous & aggregate;

                IList<string> levels = null;
                HierarchyExpressionParsed hierarchyExpression = null;
                bool containsBinning = false;
                // A hierarchy entry in the context means the axis expression forms a hierarchy.
                // Its level names drive the hierarchy branch, and only then is continuous binning
                // recorded.
                if (context.TryGetAxisHierarchyEntry(axis.Name, out entry))
                {
                    levels = entry.Levels.Select(kvp => kvp.Item1).ToList();
                    hierarchyExpression = entry.Expression;
                    containsBinning = IsContinuousBinning(axis);
                }

                IndividualScalingMode individualScalingMode;
                // The later checks in the called method override the earlier ones, so the mode
                // comes from the last matching axis kind.
                bool individualScaling = GetIndividualScalingMode(axis, out individualScalingMode);

                var annotatingAggregationMethod = GetAnnotatingAggregationMethod(axis);

                var errorBarExpressions = RewriteErrorBarExpressions(axis, groupingInfo);

                // Rewrite expression
                var axisExpression = axis.PlotExpressionParsed;
                // The unrewritten expressions are kept for unpivot category names. The rewritten
                // ones become the map values, matched by index.
                var originalExpressions = axisExpression;
                string error = null;
                // The expression is replaced by its rewritten form, and a rewrite failure stops
                // validation with the rewrite message.
                if (!axisExpression.TryRewriteSymbolicMethodArguments(context, out error, out axisExpression))
                {
                    errors[axis.Name] = error;
                    return false;
                }

                // OVER on an aggregated continuous axis gets disable-optimization annotations for
                // the inner or outer grouping columns.
                if (axisExpression.HasOverMethod && shouldAggregate)
                {
                    // Add disable annotations
                    axisExpression = axisExpression.AddDisableOverExpressionOptimizationsAnnotations(axis.IsInner ? groupingInfo.InnerGroupingColumns : groupingInfo.OuterGroupingColumns);
                }

                bool isUnpivotAxis = (axis == unpivotAxis);

                // Each unpivot expression adds a uniquely named category with its rewritten
                // expression and its index. For example, Sum(A) and Sum(B) add two entries with
                // indices 0 and 1.
                if (isUnpivotAxis)
                {
                    //Add the unpivot caterories to the Map
                    for (int i = 0; i < originalExpressions.AxisExpressions.Count; i++)
                    {
                        var expressionCanBeUnpivoted = originalExpressions.AxisExpressions[i];
                        var rewrittenAxisExpression = axisExpression.AxisExpressions[i];

                        // A THEN part without an initial expression is allowed only when the
                        // unpivot axis has a single expression.
                        if (originalExpressions.AxisExpressions.Count > 1 && rewrittenAxisExpression.HasPostAggregateExpressionWithoutInitialExpression)
                        {
                            errors[axis.Name] = Properties.Resources.ConfigurationError_InvalidExpression;
                            return false;
                        }

                        var name = CreateUnpivotCategoryName(expressionCanBeUnpivoted, unpivotCategoriesMap.Keys);

                        unpivotCategoriesMap.Add(name, rewrittenAxisExpression);

                        unpivotCategoriesIndexMap.Add(name, i);
                    }
                }

                // When column names are unsupported, any axis containing a column-names level is
                // invalid.
                if (!SupportsColumnNames && axisExpression.ContainsColumnNamesLevel())
                {
                    errors[axis.Name] = Properties.Resources.ConfigurationError_InvalidExpression;
                    return false;
                }

                var levelNameColumnExpressions = new List<ColumnExpressionParsed>();
                var levelDisplayExpressions = new List<ValueTuple<ColumnExpressionParsed, DisplayValueSortMode>>();

                bool overriddenMarking = false;

                bool aggregateInvalidAxis = ShouldAggregate(axis);
                if (!ValidatePostAggregateExpressionsAllowed(axis, axisExpression, aggregateInvalidAxis))
                {
                    errors[axis.Name] = Properties.Resources.ConfigurationError_PostAggregateExpressionNotAllowed;
                    return false;
                }
                // Split support comes from the axis configuration, or from
                // HACK_YAxisSupportsUnderTheHoodSplit for "Y" on a non-external table that
                // references only the main table.
                var supportsSplit = axis.Configuration.SupportsSplit || (axis.Name == "Y" && HACK_YAxisSupportsUnderTheHoodSplit && !DataTable.IsExternal && !isReferencingMultipleTablesOrNonMasterTable);
                if (axis.AxisMode == AxisMode.Continuous)
                {
                    // An aggregated continuous axis without split support must aggregate. This
                    // value is passed to type checking as mustAggregate.
                    overriddenMarking = aggregateInvalidAxis && !supportsSplit;

                    // Several expressions on a continuous axis need configuration support for
                    // multiple expressions.
                    if (!axis.Configuration.SupportsMultipleExpressions && axis.PlotExpressionParsed.IsMultiple)
                    {
                        errors[axis.Name] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }
                }

                // These lists are indexed per level and must stay aligned with autoLevelNames.
                // Levels skipped as ignored column names add to none of them in the non-hierarchy
                // branch.
                var typecheckedResultTypes = new List<DataType>();
                var typecheckedExpressionColumnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
                var typecheckedExpressionColumnOrigins = new ImmutableListBuilder<ColumnOrigin>();

                var typecheckedContainsAggregationMethods = new List<bool>();

                // The generator keeps level names unique within this axis only. Another axis may
                // reuse a name.
                var autoGeneratedNameGenerator = new UniqueNameGenerator();
                var tableName = DataTable.Name;

                IList<string> autoLevelNames;

                if (levels == null)
                {
                    // handle normal expressions with default behavior
                    bool hasAggregatingExpressions = false;
                    bool hasNonaggregatingExpressions = false;

                    autoLevelNames = new List<string>();

                    // The non-hierarchy branch handles each top-level expression as its own level.
                    foreach (AxisExpressionParsed singleExpression in axisExpression.AxisExpressions)
                    {
                        if (axis.AxisMode == AxisMode.Continuous)
                        {
                            // Continuous axes reject column-names and subsets levels, including
                            // those that appear only in THEN parts.
                            if (singleExpression.IsColumnNamesLevel || (singleExpression.HasPostAggregateExpression && singleExpression.PostAggregateExpressions.Any(cep => cep.IsColumnNamesLevel)))
                            {
                                errors[axis.Name] = Properties.Resources.ConfigurationError_ColumnNamesNotApplicable;
                                return false;
                            }

                            if (singleExpression.IsSubsetsName || (singleExpression.HasPostAggregateExpression && singleExpression.PostAggregateExpressions.Any(cep => cep.IsSubsetsName)))
                            {
                                errors[axis.Name] = Properties.Resources.ConfigurationError_SelectionsCannotBeUsedOnContinousAxis;
                                return false;
                            }

                            // Binning on a continuous axis needs split support.
                            bool isContinuousBinning = IsContinuousBinning(axis);
                            if (isContinuousBinning && !axis.Configuration.SupportsSplit)
                            {
                                errors[axis.Name] = Properties.Resources.ConfigurationError_InvalidExpression;
                                return false;
                            }
                        }

                        // Column-names levels are skipped only when IgnoreColumnNames is set. All
                        // other expressions are type-checked.
                        if (!singleExpression.IsColumnNamesLevel || !IgnoreColumnNames)
                        {
                            DataType internalResultType;
                            ImmutableDataColumnProperties dataColumnProperties;
                            ColumnOrigin columnOrigin;
                            DataType argumentType;
                            bool containsAggregationMethod;
                            // The axis configuration is the type constraint. Multiple tables are
                            // allowed in these expressions.
                            if (!ValidateInitialExpression(axis.Configuration, context, singleExpression, GetValidExpressionType(axis), overriddenMarking, aggregateInvalidAxis, supportsSplit, axis.AxisMode == AxisMode.Continuous, false, axis.Name, axis.Name, errors, true, annotatingAggregationMethod,
                                out containsAggregationMethod, out internalResultType, out dataColumnProperties, out columnOrigin, out argumentType))
                            {
                                return false;
                            }

                            // A non-aggregating expression on an aggregated axis forces marking
                            // for Currency results on in-memory tables, and may not use cube
                            // measures.
                            if (aggregateInvalidAxis && !containsAggregationMethod)
                            {
                                if (internalResultType == DataType.Currency && !DataTable.IsExternal)
                                {
                                    forceIndexSetMarking = true;
                                }
                                if (ContainsCubeMeasure(singleExpression.QualifyNames(tableName).ColumnNamesQualified))
                                {
                                    errors[axis.Name] = Properties.Resources.CubeMeasureOnContinuousGroupingAxisError;
                                    return false;
                                }
                            }

                            // Binary results always force index-set marking.
                            if (internalResultType == DataType.Binary)
                            {
                                forceIndexSetMarking = true;
                            }

                            // With several expressions on an aggregated axis, all must aggregate
                            // or none may. Non-aggregating ones are refused on external or
                            // multi-table views, and otherwise set the shared flag.
                            if (aggregateInvalidAxis && axis.PlotExpressionParsed.IsMultiple)
                            {
                                // When we allow round trip columns, we need to handle it to check for multiple non aggregating expressions and differing
                                // ones as well. For simplicity, all non aggregating expressions must be of the same "type" pr set.
                                if (!containsAggregationMethod)
                                {
                                    if (DataTable.IsExternal || isReferencingMultipleTablesOrNonMasterTable)
                                    {
                                        errors[axis.Name] = Properties.Resources.ConfigurationError_MultipleNonAggretatingExpressions;
                                        return false;
                                    }

                                    containsMultipleNonAggregatingExpressions = true;
                                }

                                hasAggregatingExpressions |= containsAggregationMethod;
                                hasNonaggregatingExpressions |= !containsAggregationMethod;
                                if (hasAggregatingExpressions && hasNonaggregatingExpressions)
                                {
                                    errors[axis.Name] = Properties.Resources.ConfigurationError_InvalidExpression;
                                    return false;
                                }
                            }

                            typecheckedContainsAggregationMethods.Add(containsAggregationMethod);
                            typecheckedResultTypes.Add(internalResultType);
                            typecheckedExpressionColumnProperties.Add(dataColumnProperties);
                            typecheckedExpressionColumnOrigins.Add(columnOrigin);
                            // A whitespace display name falls back to the alternative display form
                            // before being made unique.
                            string initialDisplayName = singleExpression.GetDisplayName(null);
                            if (string.IsNullOrWhiteSpace(initialDisplayName))
                            {
                                initialDisplayName = singleExpression.GetDisplayName(null, true);
                            }
                            autoLevelNames.Add(autoGeneratedNameGenerator.CreateUniqueName(initialDisplayName));

                            // A null entry keeps the level-name list aligned when no key rewrite
                            // exists.
                            ColumnExpressionParsed rewrittenKeyExpression = null;
                            if (singleExpression.TryRewriteKeyExpression(DataTable, out rewrittenKeyExpression))
                            {
                                levelNameColumnExpressions.Add(rewrittenKeyExpression);
                            }
                            else
                            {
                                levelNameColumnExpressions.Add(null);
                            }

                            ColumnExpressionParsed continuousLabelExpr = null;
                            DisplayValueSortMode continuousSortMode = default(DisplayValueSortMode);
                            // In this branch a label expression only triggers the continuous-axis
                            // warning. The stored label is always null, sorted by data values.
                            if (singleExpression.TryGetLabelExpression(DataTable, out continuousLabelExpr, out continuousSortMode))
                            {
                                warnings[Properties.Resources.DisplayValues_NotValid_Title] = new[] { Properties.Resources.DisplayValues_NotValid_ContinuousAxis };
                            }

                            levelDisplayExpressions.Add(new ValueTuple<ColumnExpressionParsed, DisplayValueSortMode>(null, DisplayValueSortMode.DataValues));
                        }
                    }
                }
                else 
                {
                    // handle "(COL)" expressions with hierarchy level behavior
                    ColumnExpressionParsed rewrittenKeyExpression = null;

                    // Level names come straight from the hierarchy entry and are not made unique
                    // here.
                    autoLevelNames = levels;

                    if (!hierarchyExpression.IsValid)
                    {
                        errors[axis.Name] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }

                    // We shouldn't just naïveley ignore bad expressions like COUNT in the view, since it may cause
                    // an exception in the typechecker and not the typechecker context visitor. I thought we could
                    // replace the expression with a SplitName(value), but that would fail since the data type is a
                    // hierarchy on the server; currently this check has to be done this way.
                    bool supportsSmearedAggregations = DataTable.Capabilites.SupportsSmearedAggregations;

                    // hierarchyExpression.ParsedLevels is not in the same order after binning (see binning algo)
                    foreach (ColumnExpressionParsed singleExpression in hierarchyExpression.LevelExpressions)
                    {
                        // Ignored column-names levels still add null entries to the name and label
                        // lists, but none to the type lists.
                        if (singleExpression.IsColumnNamesLevel && IgnoreColumnNames)
                        {
                            levelNameColumnExpressions.Add(null);
                            levelDisplayExpressions.Add(new ValueTuple<ColumnExpressionParsed, DisplayValueSortMode>(null, DisplayValueSortMode.DataValues));
                        }
                        else
                        {
                            DataType internalResultType;
                            ImmutableDataColumnProperties dataColumnProperties;
                            ColumnOrigin columnOrigin;
                            DataType argumentType;
                            bool containsAggregationMethod;
                            
                            ISupportedDataTypeConstraint versatileSupportedDataTypes;
                            // The Binary-only constraint replaces the axis's own type flags when
                            // categorical type flags are ignored.
                            if (IgnoreTypeFlagsForCategoricalAxes)
                            {
                                versatileSupportedDataTypes = new SupportAllDataTypesButBinary();
                            }
                            else
                            {
                                versatileSupportedDataTypes = axis.Configuration;
                            }
                            // A Cross nesting type marks the expression as a dot hierarchy, which
                            // lets the check return the first argument's type for continuous axes.
                            // Multiple tables are not allowed.
                            if (!ValidateInitialExpression(versatileSupportedDataTypes, context, singleExpression.AsAxisExpression(), GetValidExpressionType(axis), overriddenMarking, aggregateInvalidAxis, supportsSplit, axis.AxisMode == AxisMode.Continuous, hierarchyExpression.HierarchyType == NestingMode.Cross, axis.Name, axis.Name, errors, false, annotatingAggregationMethod,
                                out containsAggregationMethod, out internalResultType, out dataColumnProperties, out columnOrigin, out argumentType))
                            {
                                return false;
                            }

                            // Due to operator precedence this reads as Currency on a non-external
                            // table, or Binary on any table.
                            if (!DataTable.IsExternal && internalResultType == DataType.Currency || internalResultType == DataType.Binary)
                            {
                                forceIndexSetMarking = true;
                            }

                            // Aggregation inside a hierarchy level is allowed only when the table
                            // supports smeared aggregations.
                            if (containsAggregationMethod && !supportsSmearedAggregations)
                            {
                                errors[axis.Name] = Properties.Resources.ConfigurationError_AggregationOnCategoricalAxis;
                                return false;
                            }

                            // The level names joined with dots, for example "Year.Month", are
                            // parsed as time levels. A valid parse that is not continuous for the
                            // argument's type fails.
                            if (axis.AxisMode == AxisMode.Continuous && hierarchyExpression.HierarchyType == NestingMode.Cross)
                            {
                                // Attempt to parse a continuous 'Split' expression
                                var pruneExpression = TimeHierarchyLevelsExpression.Create(string.Join(".", levels));
                                // If one of the columns is of Datetime type it is valid split column if the hierarchy
                                // has days or more resolution.
                                if (pruneExpression.IsValid && !pruneExpression.IsContinuous(argumentType))
                                {
                                    errors[axis.Name] = Properties.Resources.ConfigurationError_ContinuousBinningError;
                                    return false;
                                }
                            }

                            // Types, properties and origins are appended only for levels that were
                            // type-checked.
                            typecheckedContainsAggregationMethods.Add(containsAggregationMethod);
                            typecheckedResultTypes.Add(internalResultType);
                            typecheckedExpressionColumnProperties.Add(dataColumnProperties);
                            typecheckedExpressionColumnOrigins.Add(columnOrigin);

                            if (singleExpression.TryRewriteKeyExpression(DataTable, out rewrittenKeyExpression))
                            {
                                levelNameColumnExpressions.Add(rewrittenKeyExpression);
                            }
                            else
                            {
                                levelNameColumnExpressions.Add(null);
                            }

                            if (singleExpression.TryGetLabelExpression(DataTable, out labelExpr, out sortMode))
                            {
                                // An invalid label expression is dropped and only warns. A
                                // display-value sort on an axis used in navigation falls back to
                                // data-value sort, with a warning.
                                if (!ValidateLabelExpression(warnings, labelExpr))
                                {
                                    labelExpr = null;
                                }
                                else if (sortMode == DisplayValueSortMode.DisplayValues && axesWithNavigation.Contains(axis.Name))
                                {
                                    warnings[Properties.Resources.DisplayValues_NotValid_Title] = new[] { Properties.Resources.DisplayValues_SortDisabledBecauseOfNavigation };
                                    sortMode = DisplayValueSortMode.DataValues;
                                }
                            }
                            levelDisplayExpressions.Add(new ValueTuple<ColumnExpressionParsed, DisplayValueSortMode>(labelExpr, sortMode));
                        }
                    }

                    // Cube measures anywhere in the hierarchy's qualified columns are refused on
                    // categorical grouping.
                    if (ContainsCubeMeasure(hierarchyExpression.QualifyNames(tableName).ColumnNamesQualified))
                    {
                        errors[axis.Name] = Properties.Resources.CubeMeasureOnCategoricalGroupingAxisError;
                        return false;
                    }
                }

                // With non-default selections, every axis is evaluated before filtering. Axes
                // without a categorical part show all categories.
                PlotDataAxisConfiguration config = new PlotDataAxisConfiguration(axisExpression.AxisExpressions, levelNameColumnExpressions, levelDisplayExpressions,
                    null,
                    unpivotAxis != null && axis.Name == unpivotAxis.Name,
                    ConvertAxisMode(axis.AxisMode),
                    axis.ForceIncludeAsMeasure,
                    axis.Name,
                    axis.ForcedMeasureName,
                    axis.IsInner,
                    ShouldAggregate(axis),
                    ForcePositive(axis),
                    axis.AnnotatesAxis,
                    axis.Categorical == null ? InternalCategoryMode.ShowAll : ConvertCategoryMode(axis.Categorical.CategoryMode),
                    errorBarExpressions,
                    containsBinning,
                    axis.DisplayName,
                    individualScaling,
                    ConvertScalingMode(individualScalingMode),
                    hierarchyExpression,
                    typecheckedResultTypes,
                    typecheckedExpressionColumnProperties.Build(),
                    typecheckedExpressionColumnOrigins.Build(),
                    autoLevelNames,
                    typecheckedContainsAggregationMethods,
                    DataTable.IsExternal,
                    hasNonDefaultSelections ? PlotDataAxisEvaluationMode.BeforeFiltering : ConvertEvaluationMode(axis.EvaluationMode),
                    !this.axesWithoutCategoryColumn.Contains(axis),
                    annotatingAggregationMethod,
                    axesSyncedWithHost.Contains(axis)
                    );

                axisConfigurations.Add(config);

                // With several unpivot level types that are not all numeric, all must equal the
                // first. For example, Integer and String record an error, but the method still
                // returns true.
                if (isUnpivotAxis)
                {
                    if (config.LevelTypes.Count > 1)
                    {
                        if (!config.LevelTypes.All(t => t.IsNumeric))
                        {
                            //Detect multiple expressions resulting in non-numeric types
                            var onlyType = config.LevelTypes[0];
                            if (!config.LevelTypes.All(t => t.Equals(onlyType)))
                            {
                                errors[axis.Name] = Properties.Resources.InconsistentTypesForVisualizationAxis;
                            }
                        }
                    }
                    unpivotAxisConfiguration = config;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts as no scaling with mode Color. An annotating axis inherits its target's scale
        /// settings, and sparkline and bullet-graph axes force Trellis. Later checks override
        /// earlier ones.
        /// </summary>
        private bool GetIndividualScalingMode(IDataAxis axis, out IndividualScalingMode individualScalingMode)
        {
            bool individualScaling = false;
            individualScalingMode = IndividualScalingMode.Color;
            var scaleAxis = axis as ScaleAxis;
            if (scaleAxis != null && scaleAxis.IndividualScaling)
            {
                individualScaling = true;
                individualScalingMode = scaleAxis.IndividualScalingMode;
            }
            if (!string.IsNullOrEmpty(axis.AnnotatesAxis))
            {
                // The annotated axis is found by exact name. If it is missing or not a ScaleAxis,
                // nothing changes.
                var originalAxis = axes.Find(otherAxis => otherAxis.Name == axis.AnnotatesAxis);
                if (originalAxis is ScaleAxis && ((ScaleAxis)originalAxis).IndividualScaling)
                {
                    individualScaling = true;
                    individualScalingMode = ((ScaleAxis)originalAxis).IndividualScalingMode;
                }
            }
            var sparklineAxis = axis as SparklineYAxisBase;
            if (sparklineAxis != null && sparklineAxis.IndividualScaling)
            {
                individualScaling = true;
                individualScalingMode = IndividualScalingMode.Trellis;
            }
            var bulletGraphScaleAxis = axis as BulletGraphScaleAxis;
            if (bulletGraphScaleAxis != null && bulletGraphScaleAxis.IndividualScaling)
            {
                individualScaling = true;
                individualScalingMode = IndividualScalingMode.Trellis;
            }
            return individualScaling;
        }


        /// <summary>
        /// Type-checks one expression and reports its result type, properties, origin, first
        /// argument type and whether it aggregates. On failure it writes under errorKey and returns
        /// false. The outs stay null or false on early failure, except for column-names and subsets
        /// levels, which are typed String.
        /// </summary>
        private bool ValidateInitialExpression(ISupportedDataTypeConstraint supportedDataTypeConstraint, QualifiedTypeCheckContext context, AxisExpressionParsed expression, ValidExpressionType validExpressionType,
            bool mustAggregate, bool shouldAggregate, bool supportsSplit, bool modeIsContinuous, bool modeIsDotHierarchy,
            string errorKey, string axisName, Dictionary<string, string> errors, bool allowMultipleTablesInColumnExpression, string annotatingAggregationMethod,
            out bool containsAggregationMethod, out DataType resultType, out ImmutableDataColumnProperties dataColumnProperties,
            out ColumnOrigin columnOrigin, out DataType argumentType)
        {
            int bins = 0;
            containsAggregationMethod = false;
            resultType = null;
            dataColumnProperties = null;
            columnOrigin = null;
            argumentType = null;

            // An axis that takes part in a grand or subtotal may not show the internal subsets
            // name. The message depends on whether the axis name contains "Column".
            if ((totalsDefinition.GrandTotalDefinitions.Any(g => g.AxesToIgnore.Any(name => name == axisName)) ||
                 totalsDefinition.GrandTotalDefinitions.Any(
                     g => g.SubTotalDefinitions.Any(subTotalDefinition => subTotalDefinition.AxisName == axisName))) &&
                expression.IsInternalSubsetsName)
            {
                if (axisName.ContainsOrdinal("Column"))
                {
                    errors[errorKey] = Properties.Resources.ConfigurationError_SelectionsCannotBeUsedWithGrandOrSubTotals_ColumnAxis;
                }
                else
                {
                    errors[errorKey] = Properties.Resources.ConfigurationError_SelectionsCannotBeUsedWithGrandOrSubTotals_RowsAxis;
                }
                return false;
            }

            // Column-names and subsets levels skip type checking and are typed String, with an
            // origin of ColumnNames or Subsets.
            if (expression.IsColumnNamesOrSubsets)
            {
                // Validate custom expressions could not reference subset or column names, thus skip further validation 
                resultType = DataType.String;
                dataColumnProperties = DataType.String.DefaultProperties;
                columnOrigin = expression.IsColumnNamesLevel ? ColumnOrigin.ColumnNames : ColumnOrigin.Subsets;
                return true;
            }

            // The 'PruneHierarchy' method is only valid when building categorical axes from an existing hierarchy
            if (expression.IsSimplePrunedHierarchyLevel)
            {
                // PruneHierarchy is only valid when building from an existing hierarchy, so here
                // it is reported as an unknown function.
                string message = Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_CouldNotFindFunction, "PruneHierarchy");
                errors[errorKey] = message;
                return false;
            }

            // Names are qualified with the main table before type checking, so later column
            // lookups use qualified names.
            expression = expression.QualifyNames(DataTable.Name);

            AxisExpressionTypeChecked typeChecked;
            try
            {
                // Only the first axis expression of the type-checked result is used. The caller's
                // flag decides whether multiple tables are allowed.
                typeChecked = expression.AsPlotExpressionWithoutPreprocessor().CreateTypecheckedExpression(context, DataTable.Name,
                        new TypecheckSettings(true, allowMultipleTablesInColumnExpression, true, false)).AxisExpressions[0];

                if (!string.IsNullOrEmpty(annotatingAggregationMethod))
                {
                    // For annotating method M and expression E, "M(E)" is built without THEN parts
                    // or alias and type-checked only for errors. Its result is discarded.
                    var axpRewritten = ColumnExpressionParsed.Create(annotatingAggregationMethod + "(" + expression.WithoutPostAggregations().WithoutAlias().PrettyPrint() + ")");
                    if (!axpRewritten.IsValid)
                    {
                        errors[errorKey] = ExceptionHelper.GetUserMessageOrMessage(axpRewritten.ParseException);
                        return false;
                    }
                    axpRewritten.CreateTypecheckedExpression(context, DataTable.Name);
                }
            }
            catch (ExpressionTypeException x)
            {
                errors[errorKey] = ExceptionHelper.GetUserMessageOrMessage(x);
                return false;
            }

            // The argument type is reported only for continuous dot-hierarchy expressions whose
            // root is a function call with arguments.
            if (modeIsContinuous && modeIsDotHierarchy)
            {
                var functionCall = typeChecked.TypecheckedSyntaxTree.As<TypecheckedFunctionCall>();

                if (functionCall != null)
                {
                    if (functionCall.Arguments.Count > 0)
                    {
                        argumentType = functionCall.Arguments[0].ReturnType.DataType;
                    }
                }
            }

            bool aggregatingOrConstant = typeChecked.IsAggregatingOrConstant;

            containsAggregationMethod = typeChecked.ContainsAggregationMethod();

            // one of mustAggregate or shouldAggregate must be false
            if (mustAggregate && !aggregatingOrConstant)
            {
                // A required aggregation fails when the expression neither aggregates nor is
                // constant.
                errors[errorKey] = Properties.Resources.ConfigurationError_NoAggregationMethod;
                return false;
            }

            // One of these three booleans will be false. This check doesn't detect aggregation through method SMALLEST or LARGEST.
            if (shouldAggregate && supportsSplit && modeIsContinuous && !aggregatingOrConstant && containsAggregationMethod)
            {
                // On an aggregated split continuous axis, an expression that contains an
                // aggregation method but is not fully aggregating is refused.
                errors[errorKey] = Properties.Resources.ConfigurationError_NoAggregationMethod;
                return false;
            }

            // With implicit aggregation, columns of axes in totals must not be dynamic named sets.
            // The error is recorded and checking continues.
            if (!string.IsNullOrEmpty(axisName) && dataTableHandle.Capabilites.PerformsImplicitAggregation && IsAxisUsedInGrandOrSubTotals(axisName))
            {
                foreach (QualifiedName qualifiedName in expression.ColumnNamesQualified)
                {
                    DataColumn dataColumn = DataTable.Columns[qualifiedName.Name];
                    if (dataColumn.Values.IsDynamicNamedSet)
                    {
                        errors[errorKey] = Localization.Format(Properties.Resources.ConfigurationError_NamedSetUsedInGrandTotals, qualifiedName);
                    }
                }
            }

            // Validate other expressions, mostly pieces we need to compile our solutions
            if (expression.IsBinning && expression.TryGetBinCount(out bins))
            {
                // A bin count of zero or less is invalid, while a positive count passes.
                if (bins <= 0)
                {
                    errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                    return false;
                }
            }

            if (expression.HasOverMethod)
            {
                // OVER is refused when the table's capabilities lack OVER support.
                if (!DataTable.Capabilites.SupportsOverExpressions)
                {
                    errors[errorKey] = Properties.Resources.PlotDataErrorExternalDataOverExpressions;
                    return false;
                }
            }

            resultType = typeChecked.DataType;
            dataColumnProperties = typeChecked.TypecheckedSyntaxTree.Properties;
            columnOrigin = typeChecked.TypecheckedSyntaxTree.ColumnOrigin;

            // The type constraint is optional; a null constraint accepts every result type.
            if (supportedDataTypeConstraint != null && !supportedDataTypeConstraint.IsSupportedDataType(resultType))
            {
                errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                return false;
            }

            switch (validExpressionType)
            {
                case ValidExpressionType.Any:
                    break;
                case ValidExpressionType.Boolean:
                    if (resultType != DataType.Boolean)
                    {
                        errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }
                    break;
                case ValidExpressionType.NumericOrTimeSpan:
                    if (!(resultType.IsNumeric || resultType == DataType.TimeSpan))
                    {
                        errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }
                    break;
                // For a continuous axis, a bin-by-datetime expression is accepted only if it is
                // continuous in this context.
                case ValidExpressionType.Continuous:
                    // Continuous -- only valid for X, Y unless it is a continuous binning expression
                    if (expression.IsBinByDateTime && !expression.IsContinuousBinByDateTime(context))
                    {
                        // For categorical hierarchies, we will accept datetime expressions
                        errors[errorKey] = Properties.Resources.ConfigurationError_InvalidExpression;
                        return false;
                    }
                    break;
                default:
                    throw new EnumNotImplementedException<ValidExpressionType>(validExpressionType);
            }

            return true;
        }

        /// <summary>
        /// An axis is in totals when a grand total ignores it, or when a grand total with no
        /// ignored axes has a subtotal on it.
        /// </summary>
        private bool IsAxisUsedInGrandOrSubTotals(string axisName)
        {
            bool axisUsedInGrandTotal =
                totalsDefinition.GrandTotalDefinitions.Find(
                    grandTotalDefinition => grandTotalDefinition.AxesToIgnore.Contains(axisName)) != null;
            if (axisUsedInGrandTotal)
            {
                return true;
            }

            bool axisUsedInSubTotal = totalsDefinition.GrandTotalDefinitions.FindAll(
                grandTotalDefinition => grandTotalDefinition.AxesToIgnore.Count == 0).SelectMany(
                    plotDataGrandTotalDefinition => plotDataGrandTotalDefinition.SubTotalDefinitions)
                .Any(subTotalDefinition => subTotalDefinition.AxisName == axisName);
            if (axisUsedInSubTotal)
            {
                return true;
            }

            return false;
        }

        private bool ValidateCategoricalOrNonaggregatingAxisHasOnlyPrimaryTableReferences(IDataAxis axis)
        {
            // Only categorical axes, and axes whose configuration cannot aggregate, are restricted
            // to the main table.
            if ((axis.AxisMode == AxisMode.Categorical || !axis.Configuration.SupportsAggregation))
            {
                var referencedTablesInMeasure = axis.PlotExpressionParsed.TableNames;
                if(IsReferencingMultipleTablesOrNonMasterTable(referencedTablesInMeasure))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Example with a main table named Main: {Main} is false, {Other} and {Main, Other} are
        /// true, and an empty set is false.
        /// </summary>
        private bool IsReferencingMultipleTablesOrNonMasterTable(IImmutableSet<string> referencedTables)
        {
            return referencedTables.Count > 1 ||
                        referencedTables.Count == 1 && referencedTables.First() != DataTable.Name;
        }

        /// <summary>
        /// Returns null without a table. The context is built from all axes, so axis hierarchies
        /// can be looked up by axis name.
        /// </summary>
        private QualifiedTypeCheckContext BuildTypeCheckContext(Dictionary<string, string> errors)
        {
            if (DataTable != null)
            {
                return Axis.CreateTypeCheckContext(DataTable.Context.GetService<DataManager>(), DataTable,
                                                propertyRegistry, axes, errors,
                                                true, this.IgnoreColumnNames, true, null);
            }

            return null;
        }

        /// <summary>
        /// Inner axes follow aggregateInner. In an outer box plot view only the axis named exactly
        /// "Color" aggregates. Other outer axes follow aggregateOuter.
        /// </summary>
        private bool ShouldAggregate(IDataAxis axis)
        {
            if (axis.IsInner)
            {
                return aggregateInner;
            }

            if (this.isBoxPlotOuterView)
            {
                return "Color".Equals(axis.Name, StringComparison.Ordinal);
            }

            return aggregateOuter;
        }

        /// <summary>
        /// The inner flag counts only when HasInner is true. Outer columns never aggregate in an
        /// outer box plot view.
        /// </summary>
        private bool ShouldAggregate(IExpressionColumn expressionColumn)
        {
            if (expressionColumn.IsInner && HasInner)
            {
                return aggregateInner;
            }

            return !this.isBoxPlotOuterView && aggregateOuter;
        }

        /// <summary>
        /// Detect if any of the axes uses the column level names 
        /// </summary>
        private bool HasColumnNamesExpression(out Set axesContainingColumnNames)
        {
            axesContainingColumnNames = new Set();
            bool hasColumnNamesExpression = false;
            foreach (IDataAxis axis in axes)
            {
                // Only categorical axes are searched, and the first column-names level on an axis
                // is enough.
                if (axis.AxisMode == AxisMode.Categorical)
                {
                    foreach (AxisExpressionParsed singleExpression in axis.PlotExpressionParsed.AxisExpressions)
                    {
                        if (singleExpression.IsColumnNamesLevel)
                        {
                            axesContainingColumnNames.Add(axis.Name);
                            hasColumnNamesExpression = true;
                            break;
                        }
                    }
                }
            }

            return hasColumnNamesExpression;
        }

        private IEnumerable<AxisExpressionParsed> ExtractExpressions(AxisExpressionParsed expression)
        {
            List<AxisExpressionParsed> expressions = new List<AxisExpressionParsed>();

            // A pruned level expands into the hierarchy's first PruneLevel + 1 levels, capped at
            // the level count. PruneLevel 1 on four levels gives two, PruneLevel 9 on three gives
            // three. An unknown hierarchy gives an empty list.
            if (expression.IsSimplePrunedHierarchyLevel)
            {
                HierarchyExpressionParsed hierarchyExpression;
                if (!this.TryGetHierarchyExpression(expression.FirstHierarchyName, out hierarchyExpression))
                {
                    return expressions;
                }

                int newLevelCount = Math.Min(expression.PruneLevel + 1, hierarchyExpression.LevelExpressions.Count);
                expressions.AddRange(hierarchyExpression.PruneHierarchy(newLevelCount).AsPlotExpression(true).AxisExpressions);
            }
            else
            {
                expressions.Add(expression);
            }

            return expressions;
        }

        /// <summary>
        /// Succeeds only for a hierarchy column of the main table whose definition parses into a
        /// valid expression, which is returned qualified with the main table.
        /// </summary>
        private bool TryGetHierarchyExpression(string hierarchyName, out HierarchyExpressionParsed expression)
        {
            expression = null;
            DataColumn column;
            if (!this.DataTable.Columns.TryGetValue(hierarchyName, out column))
            {
                return false;
            }

            if (column is null)
            {
                return false;
            }

            if (!column.IsHierarchyColumn)
            {
                return false;
            }

            HierarchyExpressionParsed parsedExpression = HierarchyExpressionParsed.Create(column.As<HierarchyColumn>().HierarchyDefinition.GetHierarchyExpression(column.Name));

            if (parsedExpression is not null && parsedExpression.IsValid)
            {
                expression = parsedExpression.QualifyNames(this.DataTable.Name);
                return true;
            }

            // Extremely unlikely, but might be theoretically possible
            return false;
        }

        /// <summary>
        /// Sets ignore duplicates, so repeated references to one table are harmless.
        /// </summary>
        private void AddContinuousReferencedTable(string tableName, bool isInner)
        {
            if (isInner)
            {
                this.innerContinuousReferencedTables.Add(tableName);
            }
            else
            {
                this.continuousReferencedTables.Add(tableName);
            }
        }

        private bool ContainsCubeMeasure(IImmutableSet<QualifiedName> columnNames)
        {
            DataManager dataManager = (DataManager)DataTable.Context.GetService<DataManager>();
            foreach (QualifiedName columnName in columnNames)
            {
                DataTable dataTable;
                DataColumn dataColumn;
                // Names whose table or column is not found are skipped, so only known cube
                // measures return true.
                if (dataManager.Tables.TryGetValue(columnName.TableName, out dataTable) && dataTable.Columns.TryGetValue(columnName.Name, out dataColumn) && dataColumn.Values.IsCubeMeasure)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Only simple column expressions count. When HasInner is true, columns of all axes go to
        /// the inner set. Only non-inner axes add to the outer set.
        /// </summary>
        private GroupingInformation GetGroupingInformation()
        {
            var groupingInfo = new GroupingInformation();

            foreach (var axis in axes)
            {
                if (!axis.PlotExpressionParsed.IsEmpty)
                {
                    foreach (var axisExpressionInSimpleForm in axis.PlotExpressionParsed.AxisExpressions)
                    {
                        if (axisExpressionInSimpleForm.IsSimpleColumn)
                        {
                            if (HasInner)
                            {
                                groupingInfo.InnerGroupingColumns.Add(axisExpressionInSimpleForm.FirstColumnNameQualified.Name);
                            }
                            if (!axis.IsInner)
                            {
                                groupingInfo.OuterGroupingColumns.Add(axisExpressionInSimpleForm.FirstColumnNameQualified.Name);
                            }
                        }
                    }
                }
            }
            return groupingInfo;
        }
    }
}
