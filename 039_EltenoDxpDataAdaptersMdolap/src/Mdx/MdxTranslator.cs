namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using log4net;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.Internals;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
    using Elteno.Dxp.Data.Adapters.Mdolap.Properties;

    /// <summary>
    /// Provides functionality for translating SqlQuery into Mdx
    /// </summary>
    internal abstract class MdxTranslator : SqlQueryWalker
    {
        /// <summary>
        /// Visitor that only records whether a searched or simple CASE expression occurs anywhere
        /// in the visited tree; other nodes keep the base walker behaviour.
        /// </summary>
        private sealed class ContainsCaseExpression : SqlQueryWalker
        {
            private bool containsCaseExpression;

            /// <summary>
            /// Private so that the only entry point is Test, which gives each check a fresh flag.
            /// </summary>
            private ContainsCaseExpression()
            {
            }

            /// <summary>
            /// Whether the expression contains any case expression
            /// </summary>
            /// <param name="expression">
            /// An expression.
            /// </param>
            /// <returns>
            /// true if and only if there is at least one case expression.
            /// </returns>
            public static bool Test(SqlExpression expression)
            {
                // A new instance per call keeps the flag from leaking between tests.
                ContainsCaseExpression instance = new ContainsCaseExpression();
                expression.Accept(instance);

                return instance.containsCaseExpression;
            }

            /// <summary>
            /// Visits the specified searched case expression.
            /// </summary>
            /// <param name="sqlSearchedCaseExpression">
            /// The case when then else expression to visit.
            /// </param>
            public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
            {
                // The children are not walked further once a CASE is found, since the answer
                // cannot change.
                this.containsCaseExpression = true;
            }

            /// <summary>
            /// Visits the specified case value then else expression.
            /// </summary>
            /// <param name="sqlSimpleCaseExpression">The case value then else expression to visit.</param>
            public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
            {
                this.containsCaseExpression = true;
            }
        }

        /// <summary>
        /// Compares SqlExpression objects by their image.
        /// </summary>
        private sealed class SqlExpressionComparer : IComparer<SqlExpression>
        {
            /// <summary>
            /// Compares the SqlExpression objects by their images.
            /// </summary>
            /// <param name="x">The first SqlExpression.</param>
            /// <param name="y">The second SqlExpression.</param>
            /// <returns>A signed integar indicating the relationship between x and y.</returns>
            public int Compare(SqlExpression x, SqlExpression y)
            {
                // Ordering is structural, so the sorted set of GROUP BY expressions treats two
                // structurally equal expressions as one entry and ignores duplicates.
                return x.StructuralCompareTo(y);
            }
        }

        protected const string Indent = "  ";
        /// <summary>
        /// Fixed CRLF rather than Environment.NewLine, so the generated MDX text is the same on
        /// every host.
        /// </summary>
        protected const string NewLine = "\r\n";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MdxTranslator));
        /// <summary>
        /// Counter for CM names given to calculated members without an alias; it only grows, so
        /// each unnamed member in one translator gets a distinct name.
        /// </summary>
        private int leapNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="MdxTranslator"/> class.
        /// </summary>
        /// <param name="metadata">
        /// The metadata.
        /// </param>
        /// <param name="putWithSectionFormulasInQuotes">
        /// If set to <c>true</c> then the calculated members generated from columns in SELECT clause are put in quotes in WITH MDX expression; otherwise, they are put as is.
        /// Needed for SSAS 2005
        /// </param>
        protected MdxTranslator(MdolapMetadata metadata, bool putWithSectionFormulasInQuotes)
        {
            this.SelectedColumns = new List<SelectedColumn>();
            this.CalculatedMembersDict = new Dictionary<string, SqlExpression>();
            this.OrderedMeasureNamesForCubeAxis = new List<string>();
            this.NamedMdxMembersMap = new Dictionary<string, Expression>();
            this.Environment = metadata.CreateMdxTranslationEnvironment();
            // Prefix with the trailing dot, used both to build calculated member names and to test
            // whether a measure name is already qualified.
            this.SafeMeasuresDimensionPrefix = this.Environment.EscapedMeasuresDimensionName + ".";
            this.PutWithSectionFormulasInQuotes = putWithSectionFormulasInQuotes;
            this.SqlQueryTranslator = new SqlQueryTranslator();
            this.SelectedHierarchiesWithLevels = new Dictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection>();
            // Filled by the GROUP BY visit with consecutive indices from 0, which
            // BuildSelectedHierarchiesOutputOrder uses directly as array positions.
            this.HierarchyGroupByOrder = new Dictionary<string, int>(); // Hierarchy name to index in GROUP BY
            this.IsHierarchizePostOrder = false;
            // Sorted with the structural comparer so Contains in CheckCalculatedMembers matches
            // expressions by structure, not by reference.
            this.GroupByExpressions = new SortedSet<SqlExpression>(new SqlExpressionComparer());
        }

        protected bool EmptyResult { get; set; }

        protected IList<SelectedColumn> SelectedColumns { get; private set; }

        protected MdxTranslationEnvironment Environment { get; private set; }

        protected bool PutWithSectionFormulasInQuotes { get; private set; }

        protected SqlQueryTranslator SqlQueryTranslator { get; private set; }

        protected SortedSet<SqlExpression> GroupByExpressions { get; private set; }

        protected SqlExpression WhereClauseExpression { get; private set; }

        protected Dictionary<string, Expression> NamedMdxMembersMap { get; private set; }

        protected Dictionary<string, SqlExpression> CalculatedMembersDict { get; private set; }

        protected IList<string> OrderedMeasureNamesForCubeAxis { get; private set; }

        /// <summary>
        /// This is supposed to be all the hierarchy names and level numbers referenced by the columns in SELECT clause, columns in additional Calc Menbers Dict and the corresponding columns in GROUP BY and the corresponding hierarchy uniqueId 
        /// with match between hierarchy and level = ((hierarchy is top level) or (there is at least one GROUP BY column on the levels between the hierarchy's top level (HN,1) and this level (HN, highest level))) and (level of column in dictionary do not have GROUP BY column on any level below it.
        /// </summary>
        protected Dictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> SelectedHierarchiesWithLevels { get; private set; }

        /// <summary>
        /// This is all the hierarchy names and first GROUP BY column index for that hierarchy. This dictionary may be empty if GROUP BY does not preserve the order of selected hierarchies.
        /// </summary>
        protected Dictionary<string, int> HierarchyGroupByOrder { get; private set; }

        /// <summary>
        /// This is true if Hierarchize is done with POST order.
        /// </summary>
        protected bool IsHierarchizePostOrder { get; private set; }

        protected string SafeMeasuresDimensionPrefix { get; private set; }

        /// <summary>
        /// Gets the measure names for CUBE Axis in created query.
        /// </summary>
        protected IEnumerable<string> MeasureNamesForCubeAxis
        {
            get
            {
                return this.OptimizeMeasureNames(this.OrderedMeasureNamesForCubeAxis);
            }
        }

        /// <summary>
        /// Gets the measure names for NON EMPTY Axis in created query.
        /// </summary>
        protected IList<string> MeasureNamesForNonEmpty
        {
            get
            {
                // Calculated members are left out of the NON EMPTY measures, so only real cube
                // measures decide which tuples are empty.
                return this.OptimizeMeasureNames(this.OrderedMeasureNamesForCubeAxis.Except(this.CalculatedMembersDict.Keys));
            }
        }

        /// <summary>
        /// Gets the list of hierarchy levels for CUBE Axis in created query.
        /// </summary>
        protected IList<string> GroupByExpressionsForCubeAxis
        {
            get
            {
                List<string> results = new List<string>();

                // For each hierarchy, descendants will be filtering by minimal level of the specified hierarchy
                // and maximal Levels
                foreach (var selectedHieararchyDefinition in this.SelectedHierarchiesWithLevels)
                {
                    var levels = selectedHieararchyDefinition.Value;
                    HierarchyLevelDefinition minLevel = null;
                    HierarchyLevelDefinition maxLevel = null;
                    NamedSetDefinition namedSetDefinition = null;
                    foreach (var level in levels)
                    {
                        // over all the levels in this hierarchiy, we have to find among them the top column, bottom column and NamedSet (if any) - because if HierarchyDefinition appears then we'll have its columns (GROUP BY least one column in SELECT clause for each hierarchy) 
                        namedSetDefinition = level as NamedSetDefinition;
                        // A named set takes over the whole hierarchy; the min and max levels found
                        // so far are ignored once one is met.
                        if (namedSetDefinition != null)
                        {
                            break;
                        }

                        if (minLevel == null || minLevel.LevelNumber > level.LevelNumber)
                        {
                            minLevel = level;
                        }

                        if (maxLevel == null || maxLevel.LevelNumber < level.LevelNumber)
                        {
                            maxLevel = level;
                        }
                    }

                    if (namedSetDefinition != null)
                    {
                        results.Add(namedSetDefinition.UniqueIdentifier);
                    }
                    else if (minLevel != null && maxLevel != null)
                    {
                        // One level yields a plain members set; a span of levels yields the
                        // descendants between the outermost and innermost level.
                        if (minLevel.LevelNumber == maxLevel.LevelNumber)
                        {
                            // Case:  SELECT [TimePeriods].[Calendar].[Year], SUM([Reseller Sales Amount])  FROM ... GROUP BY [TimePeriods].[Calendar].[Year]
                            // The normal Axis Formula may get to something like this (some details are simplified).
                            // Example: [Date].[Calendar].[Year].MEMBERS
                            results.Add(this.CreateAxisLevelMembersExpression(minLevel));
                        }
                        else
                        {
                            // Case: SELECT [Product].[Product].[parent], SUM([Reseller Sales Amount])  FROM ... GROUP BY [Product].[Product].[Category], [Product].[Product].[Subcategory], [Product].[Product].[parent]
                            // (edge over simplifications)
                            // First,all leaves, then all leaf parents and so on until this level is achieved.
                            // In the resulted set, all dimension members from the minimal selected dimension to the maximal selected level are included, whereas other members of the dimension are excluded. 
                            // Example: DESCENDANTS([Date].[Calendar].[Year], null, SELF)
                            results.Add(this.ComposeDescendantsMdx(minLevel, maxLevel));
                        }
                    }
                }

                return results;
            }
        }

        protected IList<string> GroupByHierarchyNames
        {
            get
            {
                return this
                    .SelectedHierarchiesWithLevels
                    .Keys
                    .Select(h => h.UniqueIdentifier)
                    .ToList();
            }
        }
        
        /// <summary>
        /// Translators keep state from Visit, so each instance is meant for one query; a second
        /// call would add to the columns and measures already collected.
        /// </summary>
        public DataAdapterMethodError TranslateToMdx(SqlQuery query, out MdxTranslationResult translationResult)
        {
            // Stays null whenever an error is returned, so callers must check the error first.
            translationResult = null;
            string mdxString;

            try
            {
                this.Visit(query);
                var mdxError = this.BuildMdx(out mdxString);
                if (mdxError == null)
                {
                    translationResult = new MdxTranslationResult(
                        mdxString,
                        this.SelectedColumns,
                        this.EmptyResult);
                }

                return mdxError;
            }
            catch (NotSupportedException e) //// Not supported by design in MDX
            {
                return DataAdapterMethodError.CreateUnsupportedExternalQueryError(e.Message, query.ToString());
            }
        }

        /// <summary>
        /// Same flow as TranslateToMdx; only the build step differs.
        /// </summary>
        public DataAdapterMethodError TranslateToCountMdx(SqlQuery query, out MdxTranslationResult translationResult)
        {
            translationResult = null;
            string mdxString;

            try
            {
                this.Visit(query);
                var mdxError = this.BuildCountMdx(out mdxString);
                if (mdxError == null)
                {
                    translationResult = new MdxTranslationResult(
                        mdxString,
                        this.SelectedColumns,
                        this.EmptyResult);
                }

                return mdxError;
            }
            catch (NotSupportedException e) //// Not supported by design in MDX
            {
                return DataAdapterMethodError.CreateUnsupportedExternalQueryError(e.Message, query.ToString());
            }
        }

        /// <summary>
        /// Visits the specified select clause.
        /// </summary>
        /// <param name="selectClause">The select clause.</param>
        public sealed override void Visit(SqlSelectClause selectClause)
        {
            // An empty column list stands for SELECT *, which is rejected as unsupported.
            if (!selectClause.Columns.Any())
            {
                throw new NotSupportedException("SELECT * is not yet implemented");
            }

            base.Visit(selectClause);
        }

        /// <summary>
        /// Visits the MDX FROM clause.
        /// </summary>
        /// <param name="fromClause">The FROM clause of the query.</param>
        public override void Visit(SqlFromClause fromClause)
        {
            // Information available in this clause has already been extracted in the MdxTranslationEnvironment object.
        }

        /// <summary>
        /// Visits the WHERE clause.
        /// </summary>
        /// <param name="whereClause">
        /// The WHERE clause.
        /// </param>
        public override void Visit(SqlWhereClause whereClause)
        {
            this.WhereClauseExpression = whereClause.Expression;
            var truthValue = whereClause.Expression as SqlTruthValue;
            // Only a literal FALSE marks the result as empty; TRUE or an unknown truth value
            // leaves it as it is.
            if (truthValue != null
                && truthValue.Value.HasValue
                && truthValue.Value == false)
            {
                this.EmptyResult = true;
            }
        }

        /// <summary>
        /// Visits the GROUP BY clause.
        /// </summary>
        /// <param name="groupByClause">The GROUP BY clause.</param>
        public override void Visit(SqlGroupByClause groupByClause)
        {
            // Records which level identifiers have been seen, to spot a hierarchy that comes back
            // after another one came between.
            var visited = new SortedSet<string>();
            var ascendingByHierarchyUniqueName = new Dictionary<string, bool>();
            var lastLevelByHierarchyUniqueName = new Dictionary<string, HierarchyLevelDefinition>();

            HierarchyDefinition lastHierarchy = null;

            // Next index to give in HierarchyGroupByOrder; it grows only when a hierarchy is met
            // for the first time.
            var level = 0;
            foreach (var e in groupByClause.Columns)
            {
                // Updating GroupByExpressions
                this.GroupByExpressions.Add(e.Expression);

                // Updating "ascendingByHierarchyUniqueName", "lastLevelByHierarchyUniqueName" and "visited".
                var columnName = e.Expression as SqlColumnName;
                if (null == columnName)
                {
                    // Maybe its a KeyOf.
                    var function = e.Expression as SqlFunctionCall;
                    if (function == null || !function.Name.Equals("KEYOF", StringComparison.OrdinalIgnoreCase))
                    {
                        // A non-column, non-KEYOF expression ends the ordering analysis but keeps
                        // what has been gathered so far, unlike the cases that clear it.
                        break;
                    }

                    columnName = function.Parameters[0] as SqlColumnName;
                    if (columnName == null)
                    {
                        // KEYOF of an expression is not supported for optimization
                        Logger.Error("GROUP BY KEYOF([ColumnName]) is only supported");
                        // Clearing the order tells later steps that GROUP BY order cannot be kept
                        // for the hierarchies.
                        this.HierarchyGroupByOrder.Clear();
                        return;
                    }
                }

                //// Preserve table function result order when GROUP BY on multiple hierarchy

                HierarchyLevelDefinition expressionLevel = this.Environment.Metadata.LookUpLevel(columnName.ColumnName);
                if (null == expressionLevel)
                {
                    // A column that is not a level in the metadata, such as a measure, ends the
                    // analysis the same way.
                    break;
                }

                // Hierarchies that are not selected do not affect the output order and are
                // skipped.
                if (this.SelectedHierarchiesWithLevels.ContainsKey(expressionLevel.ParentHierarchy))
                {
                    if (lastHierarchy != expressionLevel.ParentHierarchy)
                    {
                        // First time encountering this hierarchy in GROUP BY.
                        //   Make sure the hierarchy is new in GROUP BY, and the last hierarchy
                        //   was also in the hierarchy.
                        bool isMissingHierarchy =
                            visited.Contains(expressionLevel.UniqueIdentifier) ? false : true;
                        HierarchyLevelDefinition lastLevel;
                        // A hierarchy that had columns earlier and now returns after a different
                        // hierarchy is not contiguous. For example, GROUP BY A.L1, B.L1, A.L2
                        // drops the ordering.
                        if (lastHierarchy != null &&
                            lastLevelByHierarchyUniqueName.TryGetValue(expressionLevel.ParentHierarchy.UniqueIdentifier, out lastLevel) &&
                            isMissingHierarchy)
                        {
                            Logger.Warn(
                                expressionLevel.ParentHierarchy.UniqueIdentifier +
                                " is not continuous in GROUP BY. Hierarchies will not be re-ordered based on GROUP BY");
                            this.HierarchyGroupByOrder.Clear();
                            return;
                        }

                        lastHierarchy = expressionLevel.ParentHierarchy;
                        lastLevelByHierarchyUniqueName[expressionLevel.ParentHierarchy.UniqueIdentifier] = expressionLevel;
                        if (isMissingHierarchy)
                        {
                            this.HierarchyGroupByOrder[expressionLevel.ParentHierarchy.UniqueIdentifier] = level++;
                        }
                    }
                    else
                    {
                        // Found an expression at a later column in the same hierarchy.
                        string hierarchyId =
                            expressionLevel.ParentHierarchy == null ? string.Empty : expressionLevel.ParentHierarchy.UniqueIdentifier;
                        // The key always exists here, because the first column of this hierarchy
                        // stored its last level in the branch above.
                        HierarchyLevelDefinition lastLevel = lastLevelByHierarchyUniqueName[hierarchyId];
                        bool ascending;
                        if (ascendingByHierarchyUniqueName.TryGetValue(hierarchyId, out ascending))
                        {
                            // Once a direction is set, any step the other way drops the ordering;
                            // equal level numbers are allowed in both directions.
                            if (ascending && lastLevel.LevelNumber > expressionLevel.LevelNumber ||
                                !ascending && lastLevel.LevelNumber < expressionLevel.LevelNumber)
                            {
                                Logger.Warn(
                                    hierarchyId +
                                    " is not ordered in ascending or descending order in GROUP BY. Hierarchies will not be re-ordered based on GROUP BY");
                                this.HierarchyGroupByOrder.Clear();
                                return;
                            }
                        }
                        else
                        {
                            // First time this hierarchy shows up, simply order by that.
                            if (lastLevel.LevelNumber < expressionLevel.LevelNumber)
                            {
                                ascendingByHierarchyUniqueName[hierarchyId] = true;
                            }
                            else if (lastLevel.LevelNumber > expressionLevel.LevelNumber)
                            {
                                ascendingByHierarchyUniqueName[hierarchyId] = false;
                            }
                        }

                        // Always tracks the latest level, so each step is compared with the one
                        // just before it.
                        lastLevelByHierarchyUniqueName[hierarchyId] = expressionLevel; // In Case of descending order by the level number
                    }

                    visited.Add(expressionLevel.UniqueIdentifier);
                }
            }

            // Updating IsHierarchizePostOrder.
            bool? hierarchizePostOrder = null;
            // Every hierarchy with a known direction must share one direction; those with no
            // direction, such as a single level, fit either way.
            foreach (string name in this.HierarchyGroupByOrder.Keys)
            {
                bool currentPostOrder;
                if (hierarchizePostOrder.HasValue)
                {
                    if (!ascendingByHierarchyUniqueName.TryGetValue(name, out currentPostOrder) ||
                        hierarchizePostOrder.Value == currentPostOrder)
                    {
                        continue;
                    }

                    Logger.Warn(
                        "Conflicting hierarchy orders in GROUP BY. Hierarchies will not be re-ordered based on GROUP BY");
                    this.HierarchyGroupByOrder.Clear();
                    return;
                }

                if (ascendingByHierarchyUniqueName.TryGetValue(name, out currentPostOrder))
                {
                    hierarchizePostOrder = currentPostOrder;
                }
            }

            // Post-order is used only when the shared direction is descending, i.e. deeper levels
            // come first; ascending or no direction leaves pre-order.
            this.IsHierarchizePostOrder = hierarchizePostOrder.HasValue && hierarchizePostOrder.Value == false;
        }

        /// <summary>
        /// Visits the order by clause.
        /// </summary>
        /// <param name="orderByClause">The order by clause.</param>
        /// <remarks>Is not visited if the query has set operations</remarks>
        public override void Visit(SqlOrderByClause orderByClause)
        {
            // Nothing needs to be done since the data will be sorted later, in platform memory.
        }

        /// <summary>
        /// Visits the HAVING clause. 
        /// </summary>
        /// <param name="havingClause">
        /// The HAVING clause.
        /// </param>
        public override void Visit(SqlHavingClause havingClause)
        {
        }

        /// <summary>
        /// Visits the column reference.
        /// </summary>
        /// <param name="columnReference">The column reference to visit.</param>
        public override void Visit(SqlColumnReference columnReference)
        {
            var expression = columnReference.Expression;
            var sqlColumnName = expression as SqlColumnName;
            if (sqlColumnName != null)
            {
                var columnName = sqlColumnName.ColumnName;
                var alias = columnReference.Alias;
                var columnDataType = this.GetColumnDataType(columnName);
                this.AddSelectedColumn(alias, columnName, this.ComposeMdxResultsColumnFormat(columnName, columnReference, false), columnDataType, /*addToAxis*/ true);
                return;
            }

            var sqlSetFunctionCall = expression as SqlSetFunctionCall;
            if (sqlSetFunctionCall != null)
            {
                // These aggregates are never mapped onto a cube measure; they are always computed
                // as calculated members.
                if (sqlSetFunctionCall.Name.Equals("UNIQUECONCATENATE", StringComparison.OrdinalIgnoreCase) ||
                    sqlSetFunctionCall.Name.Equals("COUNT", StringComparison.OrdinalIgnoreCase))
                {
                    this.BecomeCalculatedMember(columnReference);
                    return;
                }

                this.ProcessSetFunctionCall(sqlSetFunctionCall.Parameter, columnReference);
                return;
            }

            var sqlFunctionCall = expression as SqlFunctionCall;
            if (sqlFunctionCall != null)
            {
                if (sqlFunctionCall.Name.Equals("KEYOF", StringComparison.OrdinalIgnoreCase))
                {
                    var columnName = sqlFunctionCall.Parameters[0] as SqlColumnName;
                    if (columnName == null)
                    {
                        // KEYOF is only supported directly on a column; any other argument makes
                        // the whole query unsupported.
                        throw ExceptionHelper.NotSupported("SELECT KEYOF([ColumnName]) is only supported");
                    }

                    // SELECT KEYOF(<column_name>), ... should not group by KEYOF(<column_name>) because KEYOF is not support and to get all unique keys of the specified column.
                    this.AddColumnToAxis(columnName.ColumnName);
                }

                this.BecomeCalculatedMember(columnReference);
                return;
            }

            // When the toggle is off, constant marking columns are not detected and become
            // calculated members like any other expression.
            if (Settings.Default.MoreResponsiveDataVizFeatureToggle)
            {
                var constantValue = this.CheckConstantMarkingColumn(expression);
                if (constantValue != null)
                {
                    var columnName = this.ComposeConstantColumnName(columnReference);
                    // A constant column is returned with its value and kept off the axis, so it
                    // adds no members or measures to the query.
                    this.AddSelectedColumn(
                            columnReference.Alias,
                            columnName,
                            this.ComposeMdxResultsColumnFormat(columnName, columnReference, false),
                            expression.ExpectedType,
                            constantValue,
                            /*addToAxis*/ false);
                    return;
                }

                this.BecomeCalculatedMember(columnReference);
            }
            else
            {
                this.BecomeCalculatedMember(columnReference);
            }
        }

        /// <summary>
        /// Creates the generic failed to generate sub cube error.
        /// </summary>
        /// <returns>The error.</returns>
        protected static DataAdapterMethodError CreateSubCubeGenerationError()
        {
            return DataAdapterMethodError.CreateQueryTransformationError(Resources.SubCubeGenerationFailed);
        }

        /// <summary>
        /// Creates the visitor that generates axis set expressions.
        /// </summary>
        /// <returns>The axis set visitor.</returns>
        protected abstract AxisSetVisitor CreateAxisSetVisitor();

        /// <summary>
        /// Composes the MDX of a named member.
        /// </summary>
        /// <param name="measureNamesForNonEmpty">List of MDX measures that will be used for NON EMPTY.</param>
        /// <param name="measureMdx">The MDX of the measure.</param>
        /// <returns>The composed MDX.</returns>
        protected abstract string ComposeNamedMemberMdx(IList<string> measureNamesForNonEmpty, string measureMdx);

        /// <summary>
        /// Composes the builder for the GROUP BY axis.
        /// </summary>
        /// <param name="indent">The indent.</param>
        /// <param name="measureNamesForNonEmpty">List of MDX measures that will be used for NON EMPTY.</param>
        /// <param name="groupByExpressions">The GROUP BY expressions.</param>
        /// <returns>The string builder holding the axis.</returns>
        protected abstract StringBuilder ComposeGroupByAxisBuilder(string indent, IList<string> measureNamesForNonEmpty, IEnumerable<string> groupByExpressions);

        /// <summary>
        /// Composes the DESCENDANTS MDX between two levels.
        /// </summary>
        /// <param name="minLevel">The minimal level.</param>
        /// <param name="maxLevel">The maximal level.</param>
        /// <returns>The MDX.</returns>
        protected abstract string ComposeDescendantsMdx(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel);

        /// <summary>
        /// Composes the MDX results column format.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="sqlColumnReference">The SQL column reference.</param>
        /// <param name="isCalculatedMemberInWithSection">Whether the column is a calculated member in the WITH section.</param>
        /// <returns>The results column format.</returns>
        protected abstract MdxResultsColumnFormat ComposeMdxResultsColumnFormat(string columnName, SqlColumnReference sqlColumnReference, bool isCalculatedMemberInWithSection);

        /// <summary>
        /// Creates the axis members expression of a level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The MDX.</returns>
        protected abstract string CreateAxisLevelMembersExpression(HierarchyLevelDefinition level);

        /// <summary>
        /// Creates the leaves expression between two levels.
        /// </summary>
        /// <param name="minLevel">The minimal level.</param>
        /// <param name="maxLevel">The maximal level.</param>
        /// <returns>The expression.</returns>
        protected abstract Expression CreateLeavesExpressions(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel);

        /// <summary>
        /// Creates the members expression of a level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The expression.</returns>
        protected abstract Expression CreateMembersExpression(HierarchyLevelDefinition level);

        /// <summary>
        /// Builds the MDX query.
        /// </summary>
        /// <param name="resultMdxQuery">The resulting MDX query.</param>
        /// <returns>The Data Adapter Method Error.</returns>
        protected abstract DataAdapterMethodError BuildMdx(out string resultMdxQuery);

        /// <summary>
        /// Builds the MDX count query.
        /// </summary>
        /// <param name="resultMdxQuery">The resulting MDX query.</param>
        /// <returns>The Data Adapter Method Error.</returns>
        protected abstract DataAdapterMethodError BuildCountMdx(out string resultMdxQuery);

        /// <summary>
        /// Adds the selected column to the Selected Column Collection
        /// </summary>
        /// <param name="sqlQueryAlias">The alias used in the query.</param>
        /// <param name="columnName">Name of column will appear in the results.</param>
        /// <param name="mdxResultsColumnFormat">Description of the mdx results column format</param>
        /// <param name="dataValueType">The data value type.</param>
        /// <param name="addToAxis">If set to <c>true</c> then the column is added to axis; otherwise, not.</param>
        protected void AddSelectedColumn(string sqlQueryAlias, string columnName, MdxResultsColumnFormat mdxResultsColumnFormat, DataValueType dataValueType, bool addToAxis)
        {
            this.AddSelectedColumn(sqlQueryAlias, columnName, mdxResultsColumnFormat, dataValueType, null, addToAxis);
        }

        /// <summary>
        /// Adds the selected column to the Selected Column Collection
        /// </summary>
        /// <param name="sqlQueryAlias">The alias used in the query.</param>
        /// <param name="columnName">Name of column will appear in the results.</param>
        /// <param name="mdxResultsColumnFormat">Description of the mdx results column format</param>
        /// <param name="dataValueType">The data value type.</param>
        /// <param name="constantValue">The constant value.</param>
        /// <param name="addToAxis">If set to <c>true</c> then the column is added to axis; otherwise, not.</param>
        protected void AddSelectedColumn(string sqlQueryAlias, string columnName, MdxResultsColumnFormat mdxResultsColumnFormat, DataValueType dataValueType, object constantValue, bool addToAxis)
        {
            // Column order in SelectedColumns follows SELECT order, which is how results are
            // mapped back to the query columns.
            this.SelectedColumns.Add(new SelectedColumn(sqlQueryAlias, columnName, mdxResultsColumnFormat, dataValueType, constantValue));
            if (addToAxis)
            {
                this.AddColumnToAxis(columnName);
            }
        }

        /// <summary>
        /// Adds the column to axis.
        /// </summary>
        /// <param name="columnName">Name of the column that needs to be added to the Cube axis.</param>
        protected void AddColumnToAxis(string columnName)
        {
            MdxEntity mdxEntity = this.Environment.Metadata.LookUp(columnName);
            if (null == mdxEntity)
            {
                // Unknown columns raise InvalidOperationException, which the Translate methods do
                // not catch, unlike unsupported constructs.
                throw new InvalidOperationException("The column named " + columnName + " was not found in the metadata.");
            }

            HierarchyLevelDefinition hierarchyLevelDefinition = mdxEntity as HierarchyLevelDefinition;
            if (null != hierarchyLevelDefinition)
            {
                // Named sets reach this branch too, since AddSelectedLevel and the axis code treat
                // NamedSetDefinition as a level.
                this.AddSelectedLevel(hierarchyLevelDefinition);
                return;
            }
            else
            {
                MeasureDefinition measureToUpdate = mdxEntity as MeasureDefinition;
                if (null != measureToUpdate)
                {
                    this.AddSelectedCubeMeasure(measureToUpdate.UniqueIdentifier, measureToUpdate.MeasureType);
                    return;
                }
            }

            throw new InvalidOperationException("The column named " + columnName + " is not a level, named-set or measure.");
        }

        /// <summary>
        /// Gets the type of column data.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The data type.</returns>
        protected DataValueType GetColumnDataType(string columnName)
        {
            MdxEntity mdxEntity = this.Environment.Metadata.LookUp(columnName);
            if (null == mdxEntity)
            {
                throw new InvalidOperationException("The column named " + columnName + " was not found in the metadata");
            }

            return mdxEntity.DataType;
        }

        /// <summary>
        /// Process the set function call.
        /// </summary>
        /// <param name="parameterSqlExpression">
        /// The parameter SQL expression.
        /// </param>
        /// <param name="sqlColumnReference">
        /// The SQL column reference.
        /// </param>
        protected virtual void ProcessSetFunctionCall(SqlExpression parameterSqlExpression, SqlColumnReference sqlColumnReference)
        {
            var columnName = parameterSqlExpression as SqlColumnName;
            if (null != columnName)
            {
                var columnNameString = columnName.ColumnName;

                // An aggregate over a plain column is served by the column itself, so the
                // aggregate function is not carried into the MDX here.
                this.AddSelectedColumn(sqlColumnReference.Alias, columnNameString, this.ComposeMdxResultsColumnFormat(columnNameString, sqlColumnReference, false), this.GetColumnDataType(columnNameString), true); 
                return;
            }

            this.BecomeCalculatedMember(sqlColumnReference);
        }

        /// <summary>
        /// Adds the selected cube measure. Possible Input: MeasureReference or CalculatedMember
        /// </summary>
        /// <param name="fullyQualifiedName">Name of the non aggregate expression.</param>
        /// <param name="measureType">Type of the measure.</param>
        protected virtual void AddSelectedCubeMeasure(string fullyQualifiedName, MeasureType measureType)
        {
            // No-Op for Measures that are already added to the list.
            if (!this.OrderedMeasureNamesForCubeAxis.Contains(fullyQualifiedName))
            {
                this.OrderedMeasureNamesForCubeAxis.Add(fullyQualifiedName);
            }
        }

        /// <summary>
        /// Adds the selected level.
        /// </summary>
        /// <param name="level">The level to add to the cube columns.</param>
        protected virtual void AddSelectedLevel(HierarchyLevelDefinition level)
        {
            OrderedHierarchyLevelDefinitionsCollection levels;
            var hierarchy = level.ParentHierarchy;
            if (!this.SelectedHierarchiesWithLevels.TryGetValue(hierarchy, out levels))
            {
                // First level of a hierarchy creates its entry; the dictionary's key order then
                // gives the select order of hierarchies used later.
                levels = new OrderedHierarchyLevelDefinitionsCollection { level };
                this.SelectedHierarchiesWithLevels[hierarchy] = levels;
            }
            else
            {
                // Duplicate levels are skipped so the same level selected twice is only in the
                // collection once.
                if (!levels.Contains(level))
                {
                    levels.Add(level);
                }
            }
        }

        /// <summary>
        /// Become CalculatedMember from the column reference and add it to selected cube measures.
        /// </summary>
        /// <param name="sqlColumnReference">SqlColumnReference that is not aggregable.</param>
        protected virtual void BecomeCalculatedMember(SqlColumnReference sqlColumnReference)
        {
            // Two references with the same alias map to the same name; the later expression
            // replaces the earlier one in the dictionary.
            string calculatedMemberName = this.ComposeCalculatedMemberName(sqlColumnReference);
            this.CalculatedMembersDict[calculatedMemberName] = sqlColumnReference.Expression;

            this.AddSelectedCubeMeasure(calculatedMemberName, MeasureType.CalculatedMember);
            this.AddSelectedColumn(sqlColumnReference.Alias, calculatedMemberName, this.ComposeMdxResultsColumnFormat(calculatedMemberName, sqlColumnReference, true), sqlColumnReference.Expression.ExpectedType, /*addToAxis*/ false);
        }

        /// <summary>
        /// Adds the named MDX for calculated members.
        /// </summary>
        /// <returns>The Data Adapter Method Error.</returns>
        protected DataAdapterMethodError AddCalculatedMembersToNamedMdxMembersMap()
        {
            foreach (KeyValuePair<string, SqlExpression> member in this.CalculatedMembersDict)
            {
                var sqlMdxMemberName = member.Key;
                var sqlMdxMemberExpression = member.Value;

                var expressionMdxMember = this.SqlQueryTranslator.Translate(sqlMdxMemberExpression, this.Environment);
                // Translated expressions deeper than the environment limit stop the build with a
                // complexity error; members already added stay in the map.
                if (!MdxExpressionComplexityCalculator.IsWithinDepthLimit(expressionMdxMember, this.Environment.ExpressionTreeDepthLimit))
                {
                    return DataAdapterMethodError.CreateQueryTransformationComplexityError();
                }

                this.NamedMdxMembersMap[sqlMdxMemberName] = expressionMdxMember;
            }

            return null;
        }

        /// <summary>
        /// Checks the calculated members.
        /// </summary>
        /// <returns>The Data Adapter Method Error.</returns>
        protected virtual DataAdapterMethodError CheckCalculatedMembers()
        {
            foreach (KeyValuePair<string, SqlExpression> member in this.CalculatedMembersDict)
            {
                Expression mdxExpression;
                var hasGroupByExpression = this.GroupByExpressions.Contains(member.Value);
                var isTranslatedMember = this.NamedMdxMembersMap.TryGetValue(member.Key, out mdxExpression);
                var usesCase = ContainsCaseExpression.Test(member.Value);
                // Only a grouped CASE calculation is checked, because it can refer to measures or
                // hierarchies that are not on the axis.
                if (hasGroupByExpression && isTranslatedMember && usesCase)
                {
                    var referencedDimensions = new SortedSet<string>();
                    var referencedMeasures = new SortedSet<string>();
                    CollectReferencedHierarchiesAndMeasures.AddTo(referencedDimensions, referencedMeasures, mdxExpression);

                    var aggregateColumnNames = new SortedSet<string>(this.SelectedHierarchiesWithLevels.Select(keyValuePair => keyValuePair.Key.UniqueIdentifier));
                    // Names of selected hierarchies are removed; whatever is left is referenced
                    // but not selected, which is reported as an error.
                    referencedMeasures.ExceptWith(aggregateColumnNames);

                    if (referencedMeasures.Count > 0)
                    {
                        var hierarchyCaptions = new SortedSet<string>();
                        foreach (var column in referencedMeasures)
                        {
                            var metadataColumn = this.Environment.Metadata.LookUp(column);
                            // Uses the metadata caption for the message when there is one, else
                            // the raw unique name.
                            hierarchyCaptions.Add(metadataColumn == null || string.IsNullOrWhiteSpace(metadataColumn.Caption) ? column : metadataColumn.Caption);
                        }
                        return DataAdapterMethodError.CreateQueryTransformationError(Localization.Format(Resources.UnselectedHierarchyInCalculatedColumnErrorMessage, string.Join(Resources.ListElementsSeparator, hierarchyCaptions)));                        
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Computes MDX axis expression from a sub-cube multi-hierarchy OR-expression. Returns
        /// <c>null</c> if the OR expression cannot be efficiently calculated as the union of
        /// multiple axis expressions.
        /// </summary>
        /// <param name="expression">The sub-cube OR-expression.</param>
        /// <param name="selectedHierarchyNames">The names of the hierarchies selected in SELECT clause.</param>
        /// <param name="measureNamesForNonEmpty">List of MDX measures that will be used for NON EMPTY.</param>
        /// <param name="groupByExpressionsForCubeAxis">List of Levels (with UniqueName) that will be used on Axis.</param>
        /// <returns>The MDX expression for evaluating the expression.</returns>
        protected virtual string BuildOptimizedMdxAxisExpression(
            SubCubeMultiHierarchyOrExpression expression,
            SortedSet<string> selectedHierarchyNames,
            IList<string> measureNamesForNonEmpty,
            IList<string> groupByExpressionsForCubeAxis)
        {
            var andOperands = new List<SubCubeSimpleMultiHierarchyAndExpression>();
            foreach (var operand in expression.Operands)
            {
                var andOperand = operand as SubCubeSimpleMultiHierarchyAndExpression;
                if (null == andOperand)
                {
                    // Any OR term that is not a simple multi-hierarchy AND makes this optimisation
                    // unavailable, and null tells the caller to use another path.
                    return null;
                }

                andOperands.Add(andOperand);
            }

            var filterSets = this.CreateFilterSets();
            string[] selectedHierarchiesOrder;
            bool isSelectListOrder;
            this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchiesOrder, out isSelectListOrder);

            var reducedAndOperands = new List<string>(expression.Operands.Count);
            foreach (var operand in andOperands)
            {
                reducedAndOperands.Add(
                    this.BuildMdxAxisExpression(
                        operand,
                        selectedHierarchyNames,
                        measureNamesForNonEmpty,
                        groupByExpressionsForCubeAxis,
                        filterSets,
                        selectedHierarchiesOrder));
            }

            // Each AND term becomes one axis set and the terms are joined left to right. For three
            // terms t1, t2, t3 the result is UNION(UNION(t1, t2), t3).
            return reducedAndOperands.Aggregate((e1, e2) => string.Format(CultureInfo.InvariantCulture, "UNION({0}, {1})", e1, e2));
        }

        /// <summary>
        /// Computes MDX axis expression from a sub-cube multi-hierarchy AND-expression. 
        /// </summary>
        /// <param name="expression">The sub-cube AND-expression.</param>
        /// <param name="selectedHierarchyNames">The names of the hierarchies selected in SELECT clause.</param>
        /// <param name="measureNamesForNonEmpty">List of MDX measures that will be used for NON EMPTY.</param>
        /// <param name="groupByExpressionsForCubeAxis">List of Levels (with UniqueName) that will be used on Axis.</param>
        /// <param name="filterSets">Table to get the default filter set for each hierarchy.</param>
        /// <param name="selectedHierarchiesOrder">The selected hierarchies output order.</param>
        /// <returns>The MDX expression for evaluating the expression.</returns>
        protected virtual string BuildMdxAxisExpression(
            SubCubeSimpleMultiHierarchyAndExpression expression,
            SortedSet<string> selectedHierarchyNames,
            IList<string> measureNamesForNonEmpty,
            IList<string> groupByExpressionsForCubeAxis,
            IDictionary<string, string> filterSets,
            string[] selectedHierarchiesOrder)
        {
            var hierarchyNameToMdxSet = new Dictionary<string, string>();
            var inspectedHierarchyNames = new SortedSet<string>();
            foreach (var operand in expression.Operands)
            {
                // Each operand of a simple AND covers one hierarchy, so its first type entry names
                // that hierarchy.
                var hierarchyName = operand.Type.First().UniqueIdentifier;
                if (selectedHierarchyNames.Contains(hierarchyName))
                {
                    // These are the common hierarchy names that have conditions in WHERE and
                    // GROUP BY. Reflect the updated condition in the corresponding axis.
                    Expression axisExpression =
                        this.CreateAxisSetVisitor().GenerateExpression(
                            operand,
                            this.SelectedHierarchiesWithLevels,
                            this.GenerateSelectExpressionsForCubeAxis());
                    TruthValue truthValue = axisExpression as TruthValue;
                    if (truthValue != null)
                    {
                        if (truthValue.Value)
                        {
                            // An always-true condition leaves the hierarchy at its default filter
                            // set.
                            hierarchyNameToMdxSet[hierarchyName] = filterSets[hierarchyName];
                        }
                        else
                        {
                            // An always-false condition makes the whole query empty; the empty set
                            // is returned at once and the other hierarchies are not built.
                            this.EmptyResult = true;
                            return "{}";
                        }
                    }
                    else
                    {
                        axisExpression = MdxSimplificationVisitor.Simplify(axisExpression);
                        hierarchyNameToMdxSet[hierarchyName] = this.Environment.CreateExpressionBuilder()
                            .Translate(
                                axisExpression,
                                measureNamesForNonEmpty,
                                groupByExpressionsForCubeAxis /*set functions*/);
                    }

                    inspectedHierarchyNames.Add(hierarchyName);
                }
            }

            // Fill in the missing hierarchies with their filter sets so that we can use CROSSJOIN later.
            foreach (var selectedHierarchyName in selectedHierarchyNames)
            {
                if (!inspectedHierarchyNames.Contains(selectedHierarchyName))
                {
                    // Every selected hierarchy must have a set, otherwise the CROSSJOIN below
                    // would miss a key. filterSets must therefore hold all selected names.
                    hierarchyNameToMdxSet[selectedHierarchyName] = filterSets[selectedHierarchyName];
                }
            }

            // Place the hierarchies in output order, since the platform can skip the sorting process.
            string expressionMdx = null;
            foreach (var selectedHierarchy in selectedHierarchiesOrder)
            {
                var nextMdx = hierarchyNameToMdxSet[selectedHierarchy];
                // For hierarchies H1, H2, H3 in output order this gives CROSSJOIN(CROSSJOIN(S1,
                // S2), S3). With no selected hierarchies the result is null.
                expressionMdx = expressionMdx == null ? nextMdx : string.Format(CultureInfo.InvariantCulture, "CROSSJOIN({0}, {1})", expressionMdx, nextMdx);
            }

            return expressionMdx;
        }

        /// <summary>
        /// Same as BuildMdxAxisExpression for one hierarchy condition; the expression hierarchy
        /// must be one of the selected ones, or the CROSSJOIN loop will not reach its set.
        /// </summary>
        protected virtual string BuildMdxAxisExpressionForSingleHierarchyExpression(
            string expressionHierarchyName,
            SubCubeExpression expression,
            SortedSet<string> selectedHierarchyNames,
            IList<string> measureNamesForNonEmpty,
            IList<string> groupByExpressionsForCubeAxis,
            IDictionary<string, string> filterSets,
            string[] selectedHierarchiesOrder)
        {
            var hierarchyNameToMdxSet = new Dictionary<string, string>();
            var inspectedHierarchyNames = new SortedSet<string>();

            // These are the common hierarchy names that have conditions in WHERE and
            // GROUP BY. Reflect the updated condition in the corresponding axis.
            Expression axisExpression =
            this.CreateAxisSetVisitor().GenerateExpression(
            expression,
            this.SelectedHierarchiesWithLevels,
            this.GenerateSelectExpressionsForCubeAxis());
            TruthValue truthValue = axisExpression as TruthValue;
            if (truthValue != null)
            {
                if (truthValue.Value)
                {
                    hierarchyNameToMdxSet[expressionHierarchyName] = filterSets[expressionHierarchyName];
                }
                else
                {
                    this.EmptyResult = true;
                    return "{}";
                }
            }
            else
            {
                axisExpression = MdxSimplificationVisitor.Simplify(axisExpression);
                hierarchyNameToMdxSet[expressionHierarchyName] = this.Environment.CreateExpressionBuilder()
                .Translate(
                axisExpression,
                measureNamesForNonEmpty,
                groupByExpressionsForCubeAxis);
            }

            inspectedHierarchyNames.Add(expressionHierarchyName);

            // Fill in the missing hierarchies with their filter sets so that we can use CROSSJOIN later.
            foreach (var selectedHierarchyName in selectedHierarchyNames)
            {
                if (!inspectedHierarchyNames.Contains(selectedHierarchyName))
                {
                    hierarchyNameToMdxSet[selectedHierarchyName] = filterSets[selectedHierarchyName];
                }
            }

            // Place the hierarchies in output order, since the platform can skip the sorting process.
            string expressionMdx = null;
            foreach (var selectedHierarchy in selectedHierarchiesOrder)
            {
                var nextMdx = hierarchyNameToMdxSet[selectedHierarchy];
                expressionMdx = expressionMdx == null ? nextMdx : string.Format(CultureInfo.InvariantCulture, "CROSSJOIN({0}, {1})", expressionMdx, nextMdx);
            }

            return expressionMdx;
        }

        /// <summary>
        /// Composes the name of the constant column
        /// </summary>
        /// <param name="sqlColumnReference">
        /// The SQL column reference.
        /// </param>
        /// <returns>
        /// string is the column name
        /// </returns>
        protected virtual string ComposeConstantColumnName(SqlColumnReference sqlColumnReference)
        {
            return this.ComposeCalculatedMemberName(sqlColumnReference);
        }

        /// <summary>
        /// Composes the name of the SQL column.
        /// </summary>
        /// <param name="sqlColumnReference">
        /// The SQL column reference.
        /// </param>
        /// <returns>
        /// string is the column name
        /// </returns>
        protected virtual string ComposeCalculatedMemberName(SqlColumnReference sqlColumnReference)
        {
            return this.ComposeCalculatedMemberName(sqlColumnReference.Alias);
        }

        /// <summary>
        /// Composes the name of the SQL column.
        /// </summary>
        /// <param name="alias">
        /// The name of the alias
        /// </param>
        /// <returns>
        /// string is the column name
        /// </returns>
        protected virtual string ComposeCalculatedMemberName(string alias)
        {
            var prefix = this.SafeMeasuresDimensionPrefix;
            // An empty or null alias falls back to CM0, CM1 and so on, counted per translator.
            var name = !string.IsNullOrEmpty(alias) ? alias : ("CM" + this.leapNumber++);

            // For alias Total Sales the result is the escaped measures dimension name, a dot, then
            // the MDX-safe form of Total Sales.
            return prefix + name.MakeMdxSafeName();
        }

        /// <summary>
        /// Prefixes the measure name with the measures dimension name unless it already has it.
        /// </summary>
        /// <param name="measureName">Name of the measure.</param>
        /// <returns>The prefixed measure name.</returns>
        protected virtual string OptimizeMeasureName(string measureName)
        {
            // Case-insensitive check, so a name already qualified with different casing is not
            // prefixed twice.
            return measureName.StartsWith(this.SafeMeasuresDimensionPrefix, /*comparisionType*/ StringComparison.OrdinalIgnoreCase) ?
                measureName :
                this.SafeMeasuresDimensionPrefix + measureName;
        }

        /// <summary>
        /// Generates the select expressions for cube axis.
        /// </summary>
        /// <returns>The Dictionary Object.</returns>
        protected virtual IDictionary<HierarchyDefinition, Expression> GenerateSelectExpressionsForCubeAxis()
        {
            var selectedExpressions = new Dictionary<HierarchyDefinition, Expression>();

            // For each hierarchy, descendants will be filtering by minimal level of the specified hierarchy
            // and maximal Levels
            foreach (var selectedHieararchyDefinition in this.SelectedHierarchiesWithLevels)
            {
                var levels = selectedHieararchyDefinition.Value;
                HierarchyLevelDefinition minLevel = null;
                HierarchyLevelDefinition maxLevel = null;
                NamedSetDefinition namedSetDefinition = null;
                foreach (var level in levels)
                {
                    // over all the levels in this hierarchiy, we have to find among them the top column, bottom column and NamedSet (if any) - because if HierarchyDefinition appears then we'll have its columns (GROUP BY least one column in SELECT clause for each hierarchy) 
                    namedSetDefinition = level as NamedSetDefinition;
                    if (namedSetDefinition != null)
                    {
                        break;
                    }

                    if (minLevel == null || minLevel.LevelNumber > level.LevelNumber)
                    {
                        minLevel = level;
                    }

                    if (maxLevel == null || maxLevel.LevelNumber < level.LevelNumber)
                    {
                        maxLevel = level;
                    }
                }

                if (namedSetDefinition != null)
                {
                    selectedExpressions[selectedHieararchyDefinition.Key] = new LevelReference(namedSetDefinition);
                }
                else if (minLevel != null && maxLevel != null)
                {
                    // Same min and max rules as GroupByExpressionsForCubeAxis, built as expression
                    // trees for the axis set visitor rather than as MDX text.
                    selectedExpressions[selectedHieararchyDefinition.Key] = minLevel.LevelNumber == maxLevel.LevelNumber ?
                        this.CreateMembersExpression(minLevel) :
                        this.CreateLeavesExpressions(minLevel, maxLevel);
                }
            }

            return selectedExpressions;
        }

        /// <summary>
        /// Builds an array of hierarchy names and an indication of whether the selected list order is preserved.
        /// </summary>
        /// <param name="selectedHierarchies">The output array of hierarchy names.</param>
        /// <param name="isSelectListOrder">An output indication of whether the selected list order is preserved.</param>
        protected virtual void BuildSelectedHierarchiesOutputOrder(out string[] selectedHierarchies, out bool isSelectListOrder)
        {
            // Array size is the selected hierarchy count; GROUP BY indices are assumed to be below
            // it.
            selectedHierarchies = new string[this.SelectedHierarchiesWithLevels.Count];

            // Add the ordered ones.
            foreach (var hierarchyAndIndex in this.HierarchyGroupByOrder)
            {
                // Ordered hierarchies take the positions given by GROUP BY, so they fill slots 0
                // to Count-1.
                selectedHierarchies[hierarchyAndIndex.Value] = hierarchyAndIndex.Key;
            }

            // Add the unordered ones and determine if the order was preserved.
            var endOfOrderedMembers = false;
            // Hierarchies with no GROUP BY index go after the ordered ones, in select order.
            var nextUnorderedMembersIndex = this.HierarchyGroupByOrder.Count;
            isSelectListOrder = true;
            var index = 0;
            foreach (var orderedHierarchies in this.SelectedHierarchiesWithLevels.Keys)
            {
                var hierarchyUniqueName = orderedHierarchies.UniqueIdentifier;
                if (this.HierarchyGroupByOrder.ContainsKey(hierarchyUniqueName))
                {
                    // Select order is broken if an ordered hierarchy follows an unordered one, or
                    // if its GROUP BY slot differs from its select position.
                    if (endOfOrderedMembers ||
                        index < selectedHierarchies.Length &&
                        !selectedHierarchies[index].Equals(hierarchyUniqueName, StringComparison.Ordinal))
                    {
                        isSelectListOrder = false;
                    }
                }
                else
                {
                    endOfOrderedMembers = true;
                    selectedHierarchies[nextUnorderedMembersIndex++] = hierarchyUniqueName;
                }

                index++;
            }
        }

        /// <summary>
        /// Creates the filter sets to be used to get the default slice for each hierarchy.
        /// </summary>
        /// <returns>A table that gets the default filter set for each hierarchy.</returns>
        protected virtual IDictionary<string, string> CreateFilterSets()
        {
            var hierarchyNameToFilterSet = new Dictionary<string, string>();

            // For each hierarchy, descendants will be filtering by minimal level of the specified hierarchy
            // and maximal Levels.
            foreach (var selectedHieararchyDefinition in this.SelectedHierarchiesWithLevels)
            {
                var levels = selectedHieararchyDefinition.Value;
                HierarchyLevelDefinition minLevel = null;
                HierarchyLevelDefinition maxLevel = null;
                // Unlike the axis methods, named sets are not treated specially here; they count
                // as levels by their level number.
                foreach (var level in levels)
                {
                    if (minLevel == null || minLevel.LevelNumber > level.LevelNumber)
                    {
                        minLevel = level;
                    }

                    if (maxLevel == null || maxLevel.LevelNumber < level.LevelNumber)
                    {
                        maxLevel = level;
                    }
                }

                if (minLevel != null && maxLevel != null)
                {
                    hierarchyNameToFilterSet[selectedHieararchyDefinition.Key.UniqueIdentifier] = minLevel.LevelNumber == maxLevel.LevelNumber ?
                        this.CreateAxisLevelMembersExpression(minLevel) :
                        this.ComposeDescendantsMdx(minLevel, maxLevel);
                }
            }

            return hierarchyNameToFilterSet;
        }

        /// <summary>
        /// Extracts the slicer statements from the specified input expression. Return
        /// <c>null</c> if all hierarchies in the expression are extracted.
        /// </summary>
        /// <param name="inputExpression">The sub-cube expression to extract from.</param>
        /// <param name="selectedHierarchyNames">The selected hierarchy names.</param>
        /// <param name="referencedHierarchyNames">The names of the referenced hierarchies.</param>
        /// <param name="slicerExpressions">The extracted slicer expressions.</param>
        /// <returns>The sub-cube expression with slicers extracted.</returns>
        protected virtual SubCubeExpression ExtractSlicers(
            SubCubeSimpleMultiHierarchyAndExpression inputExpression,
            SortedSet<string> selectedHierarchyNames,
            SortedSet<string> referencedHierarchyNames,
            out IList<HierarchyMemberReference> slicerExpressions)
        {
            slicerExpressions = new List<HierarchyMemberReference>();
            var operandsToKeep = new List<SubCubeExpression>();
            foreach (var operand in inputExpression.Operands)
            {
                var hierarchyName = operand.Type.First().UniqueIdentifier;
                var ground = operand as SubCubeGroundSingleHierarchyAndExpression;
                // Only a single positive IN with one member, on a hierarchy that is not on an
                // axis, can move to the slicer, since the slicer holds one member per hierarchy.
                if (ground != null
                    && ground.Operands.Count == 1
                    && !selectedHierarchyNames.Contains(hierarchyName))
                {
                    var inExpression = ground.Operands.Values.First();
                    if (!inExpression.Negated && inExpression.Right.Count == 1)
                    {
                        // Found a positive member condition for a hierarchy not in axis.
                        // Extract and add it to slicers.
                        var member = inExpression.Right.First();
                        slicerExpressions.Add(member);
                        // The hierarchy is removed from the referenced names since the slicer now
                        // covers it.
                        referencedHierarchyNames.Remove(member.Hierarchy.UniqueName);
                        continue;
                    }
                }

                // A condition we cannot support, keep it and let the SQL engine do its job.
                operandsToKeep.Add(operand);
            }

            // Equal counts mean nothing was extracted; the input instance is returned unchanged.
            if (inputExpression.Operands.Count == operandsToKeep.Count)
            {
                // Nothing is extracted, return the input AND expression.
                return inputExpression;
            }

            // Calculate the remaining hierarchy set.
            SubCubeExpressionType operandsToKeepHierarchySet = null;
            foreach (var operand in operandsToKeep)
            {
                operandsToKeepHierarchySet =
                    operandsToKeepHierarchySet == null
                        ? operand.Type
                        : operandsToKeepHierarchySet.ExtendedBy(operand.Type);
            }

            // Null, not an empty AND, means every condition moved to the slicer.
            return operandsToKeep.Count == 0
                ? null // All terms are extracted as slicers, return nothing.
                : SubCubeSimpleMultiHierarchyAndExpression.Create(operandsToKeepHierarchySet, operandsToKeep);
        }

        /// <summary>
        /// Extracts the slicer statements from the specified input expression. Return
        /// <c>null</c> if all hierarchies in the expression are extracted.
        /// </summary>
        /// <param name="inputExpression">The sub-cube expression to extract from.</param>
        /// <param name="selectedHierarchyNames">The selected hierarchy names.</param>
        /// <param name="referencedHierarchyNames">The names of the referenced hierarchies.</param>
        /// <param name="allowMultipleSlicerMembers">Indicates whether to allow multiple member in slicer.</param>
        /// <param name="slicerExpressions">The extracted slicer expressions.</param>
        /// <returns>The sub-cube expression with slicers extracted.</returns>
        protected virtual SubCubeExpression ExtractSlicers(
            SubCubeSimpleMultiHierarchyAndExpression inputExpression,
            SortedSet<string> selectedHierarchyNames,
            SortedSet<string> referencedHierarchyNames,
            bool allowMultipleSlicerMembers,
            out IList<IList<HierarchyMemberReference>> slicerExpressions)
        {
            slicerExpressions = new List<IList<HierarchyMemberReference>>();
            var operandsToKeep = new List<SubCubeExpression>();
            foreach (var operand in inputExpression.Operands)
            {
                var hierarchyName = operand.Type.First().UniqueIdentifier;
                var ground = operand as SubCubeGroundSingleHierarchyAndExpression;
                if (ground != null
                    && ground.Operands.Count == 1
                    && !selectedHierarchyNames.Contains(hierarchyName))
                {
                    var inExpression = ground.Operands.Values.First();
                    if (!inExpression.Negated)
                    {
                        // With multiple members allowed, an IN of any size is extracted as a set
                        // of members for that hierarchy.
                        if (allowMultipleSlicerMembers || inExpression.Right.Count == 1)
                        {
                            // Found a positive member condition for a hierarchy not in axis.
                            // Extract and add it to slicers.
                            slicerExpressions.Add(new List<HierarchyMemberReference>(inExpression.Right));
                            // The first member's hierarchy names the group; all members of one IN
                            // share one hierarchy.
                            referencedHierarchyNames.Remove(inExpression.Right.First().Hierarchy.UniqueName);
                            continue;
                        }
                    }
                }

                // A condition we cannot support, keep it and let the SQL engine do its job.
                operandsToKeep.Add(operand);
            }

            if (inputExpression.Operands.Count == operandsToKeep.Count)
            {
                // Nothing is extracted, return the input AND expression.
                return inputExpression;
            }

            // Calculate the remaining hierarchy set.
            SubCubeExpressionType operandsToKeepHierarchySet = null;
            foreach (var operand in operandsToKeep)
            {
                operandsToKeepHierarchySet =
                    operandsToKeepHierarchySet == null
                        ? operand.Type
                        : operandsToKeepHierarchySet.ExtendedBy(operand.Type);
            }

            return operandsToKeep.Count == 0
                ? null // All terms are extracted as slicers, return nothing.
                : SubCubeSimpleMultiHierarchyAndExpression.Create(operandsToKeepHierarchySet, operandsToKeep);
        }

        /// <summary>
        /// Extracts the slicer statements from the specified input expression. Return the
        /// orignal expression if the input expression is not fully extractable.
        /// </summary>
        /// <param name="inputExpression">The sub-cube expression to extract from.</param>
        /// <param name="selectedHierarchyNames">The selected hierarchy names.</param>
        /// <param name="referencedHierarchyNames">The names of the referenced hierarchies.</param>
        /// <param name="slicerExpressions">The extracted slicer expressions.</param>
        /// <returns>The sub-cube expression with slicers extracted.</returns>
        protected virtual SubCubeExpression ExtractSlicers(
            SubCubeMultiHierarchyOrExpression inputExpression,
            SortedSet<string> selectedHierarchyNames,
            SortedSet<string> referencedHierarchyNames,
            out IList<HierarchyMemberReference> slicerExpressions)
        {
            slicerExpressions = new List<HierarchyMemberReference>(inputExpression.Operands.Count);
            var andOperands = new List<SubCubeSimpleMultiHierarchyAndExpression>();
            foreach (var operand in inputExpression.Operands)
            {
                var andOperand = operand as SubCubeSimpleMultiHierarchyAndExpression;
                if (null == andOperand)
                {
                    return inputExpression;
                }

                andOperands.Add(andOperand);
            }

            var indicesOfUnextractedHierarchies = new List<int>();

            // If all operands can be safely extracted, extract them and return null. Such
            // an operand satisfies two conditions: (1) it is a simple filtering condition
            // and (2) all its OR terms share the same filtering condition.
            if (andOperands.Count == 0)
            {
                return inputExpression;
            }

            // Use the first And operand as the template.
            var anchorTerm = andOperands[0];

            var index = 0;
            foreach (var condition in anchorTerm.Operands)
            {
                HierarchyMemberReference extractedMember;
                string extractedHierarchyName;
                var isOperandTheSame =
                    this.ExtractSlicersForSingleHierarchy(
                        condition,
                        selectedHierarchyNames,
                        out extractedHierarchyName,
                        out extractedMember) == null;
                // Stops at the first term that differs; a condition that could not be extracted is
                // never compared.
                for (var ori = 1; ori < andOperands.Count && isOperandTheSame; ++ori)
                {
                    var anotherAnd = andOperands[ori];
                    var j = 0;
                    foreach (SubCubeExpression anotherOperand in anotherAnd.Operands)
                    {
                        if (j == index)
                        {
                            isOperandTheSame = anotherOperand.CompareTo(condition) == 0;
                            break;
                        }

                        ++j;
                    }
                }

                if (isOperandTheSame)
                {
                    // One slicer member per extracted position, taken from the first term because
                    // all terms agree there.
                    slicerExpressions.Add(extractedMember);
                    referencedHierarchyNames.Remove(extractedHierarchyName);
                }
                else
                {
                    indicesOfUnextractedHierarchies.Add(index);
                }

                ++index;
            }

            // None of the hierarchies can be extracted. Return the original expression.
            if (indicesOfUnextractedHierarchies.Count == anchorTerm.Operands.Count)
            {
                // Nothing extracted keeps the original OR expression.
                return inputExpression;
            }

            // All hierarchies can be extracted.
            if (indicesOfUnextractedHierarchies.Count == 0)
            {
                // Every position was shared and extractable, so the OR comes down to the slicer
                // alone.
                return null;
            }

            SubCubeExpressionType combinedHierarchySet = null;
            index = 0;
            // The remaining type is made only from the kept positions of the first term; the other
            // terms are assumed to have the same hierarchies there.
            foreach (var hierarchySetCandidate in anchorTerm.Operands)
            {
                if (indicesOfUnextractedHierarchies.Contains(index))
                {
                    combinedHierarchySet =
                        combinedHierarchySet == null
                            ? hierarchySetCandidate.Type
                            : combinedHierarchySet.ExtendedBy(hierarchySetCandidate.Type);
                }

                ++index;
            }

            // Every OR term is cut to the kept positions, so the shared conditions are left out of
            // all terms together.
            var nextOperands = new List<SubCubeExpression>();
            foreach (var andOperand in andOperands)
            {
                var restOfTheAndOperands = new List<SubCubeExpression>();
                index = 0;
                foreach (var operand in andOperand.Operands)
                {
                    // The only simple filtering operands that are not extracted.
                    if (indicesOfUnextractedHierarchies.Contains(index))
                    {
                        restOfTheAndOperands.Add(operand);
                    }
                    ++index;
                }

                nextOperands.Add(
                    SubCubeSimpleMultiHierarchyAndExpression.Create(
                        combinedHierarchySet,
                        restOfTheAndOperands));
            }

            return SubCubeMultiHierarchyOrExpression.Create(combinedHierarchySet, nextOperands);
        }

        /// <summary>
        /// Extracts the slicer statements from the specified input expression. Return the
        /// orignal expression if the input expression is not fully extractable.
        /// </summary>
        /// <param name="inputExpression">The sub-cube expression to extract from.</param>
        /// <param name="selectedHierarchyNames">The selected hierarchy names.</param>
        /// <param name="referencedHierarchyNames">The names of the referenced hierarchies.</param>
        /// <param name="allowMultipleSlicerMembers">Indicates whether to allow multiple member in slicer.</param>
        /// <param name="slicerExpressions">The extracted slicer expressions.</param>
        /// <returns>The sub-cube expression with slicers extracted.</returns>
        protected virtual SubCubeExpression ExtractSlicers(
            SubCubeMultiHierarchyOrExpression inputExpression,
            SortedSet<string> selectedHierarchyNames,
            SortedSet<string> referencedHierarchyNames,
            bool allowMultipleSlicerMembers,
            out IList<IList<HierarchyMemberReference>> slicerExpressions)
        {
            slicerExpressions = new List<IList<HierarchyMemberReference>>(inputExpression.Operands.Count);
            var andOperands = new List<SubCubeSimpleMultiHierarchyAndExpression>();
            foreach (var operand in inputExpression.Operands)
            {
                var andOperand = operand as SubCubeSimpleMultiHierarchyAndExpression;
                if (null == andOperand)
                {
                    return inputExpression;
                }

                andOperands.Add(andOperand);
            }

            var indicesOfUnextractedHierarchies = new List<int>();

            // If all operands can be safely extracted, extract them and return null. Such
            // an operand satisfies two conditions: (1) it is a simple filtering condition
            // and (2) all its OR terms share the same filtering condition.
            if (andOperands.Count == 0)
            {
                return inputExpression;
            }

            // Use the first And operand as the template.
            var anchorTerm = andOperands[0];

            var index = 0;
            foreach (var condition in anchorTerm.Operands)
            {
                IList<HierarchyMemberReference> extractedMembers;
                string extractedHierarchyName;
                // Same rule as the single-member overload, except that multi-member IN conditions
                // also count when allowed.
                var isOperandTheSame =
                    this.ExtractSlicersForSingleHierarchy(
                        condition,
                        selectedHierarchyNames,
                        allowMultipleSlicerMembers,
                        out extractedHierarchyName,
                        out extractedMembers) == null;
                for (var ori = 1; ori < andOperands.Count && isOperandTheSame; ++ori)
                {
                    var anotherAnd = andOperands[ori];
                    var j = 0;
                    foreach (SubCubeExpression anotherOperand in anotherAnd.Operands)
                    {
                        if (j == index)
                        {
                            isOperandTheSame = anotherOperand.CompareTo(condition) == 0;
                            break;
                        }

                        ++j;
                    }
                }

                if (isOperandTheSame)
                {
                    slicerExpressions.Add(extractedMembers);
                    referencedHierarchyNames.Remove(extractedHierarchyName);
                }
                else
                {
                    indicesOfUnextractedHierarchies.Add(index);
                }

                ++index;
            }

            // None of the hierarchies can be extracted. Return the original expression.
            if (indicesOfUnextractedHierarchies.Count == anchorTerm.Operands.Count)
            {
                return inputExpression;
            }

            // All hierarchies can be extracted.
            if (indicesOfUnextractedHierarchies.Count == 0)
            {
                return null;
            }

            SubCubeExpressionType combinedHierarchySet = null;
            index = 0;
            foreach (var hierarchySetCandidate in anchorTerm.Operands)
            {
                if (indicesOfUnextractedHierarchies.Contains(index))
                {
                    combinedHierarchySet =
                        combinedHierarchySet == null
                            ? hierarchySetCandidate.Type
                            : combinedHierarchySet.ExtendedBy(hierarchySetCandidate.Type);
                }

                ++index;
            }

            var nextOperands = new List<SubCubeExpression>();
            foreach (var andOperand in andOperands)
            {
                var restOfTheAndOperands = new List<SubCubeExpression>();
                index = 0;
                foreach (var operand in andOperand.Operands)
                {
                    // The only simple filtering operands that are not extracted.
                    if (indicesOfUnextractedHierarchies.Contains(index))
                    {
                        restOfTheAndOperands.Add(operand);
                    }
                    ++index;
                }

                nextOperands.Add(
                    SubCubeSimpleMultiHierarchyAndExpression.Create(
                        combinedHierarchySet,
                        restOfTheAndOperands));
            }

            return SubCubeMultiHierarchyOrExpression.Create(combinedHierarchySet, nextOperands);
        }

        protected virtual SubCubeExpression ExtractSlicersForSingleHierarchy(
            SubCubeExpression inputExpression,
            SortedSet<string> selectedHierarchyNames,
            out string slicerHierarchyName,
            out HierarchyMemberReference slicerMember)
        {
            var ground = inputExpression as SubCubeGroundSingleHierarchyAndExpression;
            if (ground != null
                && ground.Operands.Count == 1
                && !selectedHierarchyNames.Contains(inputExpression.Type.First().UniqueIdentifier))
            {
                var inExpression = ground.Operands.Values.First();
                if (!inExpression.Negated && inExpression.Right.Count == 1)
                {
                    // Found a positive member condition for a hierarchy not in axis.
                    // Extract and add it to slicers.
                    slicerMember = inExpression.Right.First();
                    slicerHierarchyName = slicerMember.Hierarchy.UniqueName;
                    // Null means extracted; otherwise the input is returned, and the outs are
                    // null.
                    return null;
                }
            }
            
            // A condition we cannot support, keep it and let the SQL engine do its job.
            slicerMember = null;
            slicerHierarchyName = null;

            return inputExpression;
        }

        protected virtual SubCubeExpression ExtractSlicersForSingleHierarchy(
            SubCubeExpression inputExpression,
            SortedSet<string> selectedHierarchyNames,
            bool allowMultipleSlicerMembers,
            out string slicerHierarchyName,
            out IList<HierarchyMemberReference> slicerMembers)
        {

            var ground = inputExpression as SubCubeGroundSingleHierarchyAndExpression;
            if (ground != null
                && ground.Operands.Count == 1
                && !selectedHierarchyNames.Contains(inputExpression.Type.First().UniqueIdentifier))
            {
                var inExpression = ground.Operands.Values.First();
                if (!inExpression.Negated)
                {
                    if (allowMultipleSlicerMembers || inExpression.Right.Count == 1)
                    {
                        // Found a positive member condition for a hierarchy not in axis.
                        // Extract and add it to slicers.
                        var member = inExpression.Right.First();
                        slicerMembers = new List<HierarchyMemberReference>(inExpression.Right);
                        slicerHierarchyName = member.Hierarchy.UniqueName;
                        return null;
                    }
                }
            }

            // A condition we cannot support, keep it and let the SQL engine do its job.
            slicerMembers = new List<HierarchyMemberReference>();
            slicerHierarchyName = null;

            return inputExpression;
        }

        /// <summary>
        /// Checks if the column is a constant marking column(all rows should have the same value).
        /// </summary>
        /// <param name="expression">The expression of the column.</param>
        /// <returns>The constant value of the column. Return null if the column is not a constant.</returns>
        protected virtual object CheckConstantMarkingColumn(SqlExpression expression)
        {
            // Check if the expression is in the form of cast(?.? as Bit).
            // Note that we do not validate the expression in any way for optimization reason.
            // Instead, we just use the pattern to identify a constant. This is not an issue since 
            // the normal SDC generated from a SDC query will always include this sub expression
            // and pattern.
            var castExpression = expression as SqlCastExpression;
            // Only the exact upper-case type name BIT matches; other casings are not treated as
            // constants.
            if (castExpression == null || !"BIT".Equals(castExpression.DataType.TypeName, StringComparison.Ordinal))
            {
                return null;
            }

            var subExpression = castExpression.Expression;

            // Check if the sub-expression is in the form of MIN(?.?) or MAX(?.?).
            var setFunctionCall = subExpression as SqlSetFunctionCall;
            // MIN or MAX of a constant is that constant, so one such wrapper is removed before the
            // zero check.
            var setFunctionCallName = setFunctionCall != null ? setFunctionCall.Name.ToUpperInvariant() : null;
            if (setFunctionCallName == "MIN" || setFunctionCallName == "MAX")
            {
                // Strip the outer set function call
                subExpression = setFunctionCall.Parameter;
            }

            // Check if the sub-expression is 0.
            var zeroValue = subExpression as SqlIntegerValue;
            // The literal text must be exactly 0; forms such as 00 are not recognised as
            // constants.
            if (zeroValue == null || !"0".Equals(zeroValue.Image, StringComparison.Ordinal))
            {
                // It's not a constant.
                return null;
            }
            else
            {
                // It's a constant.
                return zeroValue.BoxedValue;
            }
        }

        /// <summary>
        /// Applies <see cref="OptimizeMeasureName"/> to each of the measure names.
        /// </summary>
        /// <param name="measureNames">The original measure names.</param>
        /// <returns>The new measure names.</returns>
        private List<string> OptimizeMeasureNames(IEnumerable<string> measureNames)
        {
            return measureNames.Select(this.OptimizeMeasureName).ToList();
        }
    }
}
