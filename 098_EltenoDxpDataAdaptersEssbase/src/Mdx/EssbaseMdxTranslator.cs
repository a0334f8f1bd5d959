/*
 * Turns a translated SQL query into Essbase MDX text by overriding parts of a base MDX translator.
 * Visit stores the query parameters, and BuildMdx or BuildCountMdx then call CreateLists.
 * CreateLists turns the WHERE clause into a sub-cube expression, moves slicer members out of it
 * and may swap measures for hidden aggregate members. Its outputs feed the WITH section, the
 * SELECT axes and the FROM/WHERE tail. The sub-cube field is shared state: CreateLists sets it,
 * and the axis and count builders read it and sometimes clear it, so within one build CreateLists
 * must run before them. The permission check for formula measures parses its parameter list and
 * cube flag on first use and caches both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;

namespace Elteno.Dxp.Data.Adapters.Essbase.Mdx
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    /// <summary>
    /// Translates SQL queries to MDX queries for the Essbase data adapter.
    /// </summary>
    /// <remarks>
    /// This class is mutable.
    /// </remarks>
    internal class EssbaseMdxTranslator : DefaultMdxTranslator
    {
        /// <summary>
        /// Used only for debug traces of the aggregate expressions built in CreateLists, and only
        /// when debug logging is on.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EssbaseMdxTranslator));

        /// <summary>
        /// Name of the query parameter whose value lists the measures that may be aggregated. The
        /// trailing control character is part of the name, so a parameter lacking it is not found.
        /// </summary>
        private const string AllowedMdxAggregationMeasuresParameterName = "AllowedMdxAggregationMeasures\u001E";

        /// <summary>
        /// Splits the allowed-measures value with no trimming. For example "[A];[B]" allows [A] and
        /// [B], but "[A]; [B]" allows "[A]" and " [B]".
        /// </summary>
        private const char AllowedMdxAggregationMeasuresSeparator = ';';

        /// <summary>
        /// If the whole parameter value equals this text (ordinal match), aggregation is allowed
        /// for every measure.
        /// </summary>
        private const string AllowMdxAggregationForAllMeasuresParameterValue = "_!ALL!_";

        /// <summary>
        /// Treated the same as the all-measures value: either one switches aggregation on for every
        /// measure.
        /// </summary>
        private const string AllowMdxAggregationForAllMeasuresInMetadataParameterValue = "_!M_ALL!_";

        /// <summary>
        /// The same object passed to the base constructor, kept with its Essbase type for the cube
        /// name, cube properties and measure lookup.
        /// </summary>
        private readonly EssbaseMetadata metadata;

        /// <summary>
        /// When null or empty, hidden aggregate measures are built with AGGREGATE; otherwise they
        /// are built with SUM.
        /// </summary>
        private readonly string designatedAccountDimension;

        /// <summary>
        /// Sub-cube form of the WHERE filter that remains after slicers are pulled out. It is null
        /// when there is no filter, when the filter yields an empty result, or when a
        /// single-hierarchy filter on a hierarchy that is not grouped is dropped.
        /// </summary>
        private SubCubeExpression subCubeWhereClauseExpression;

        /// <summary>
        /// Holds the parameters given to Visit and stays null if Visit is never called. In that
        /// case no measure list is read, and only the cube property can allow aggregation.
        /// </summary>
        private SqlParameterCollection queryParameters;

        /// <summary>
        /// Stays null until the first permission check, so a null value means "not yet computed".
        /// After that it holds the parsed names, possibly none.
        /// </summary>
        private SortedSet<string> allowedMdxAggregationMeasures;

        /// <summary>
        /// Set together with the measure list, either from the cube property or from one of the
        /// all-measures parameter values.
        /// </summary>
        private bool allowMdxAggregationAll;

        /// <summary>
        /// Initializes a new instance of the <see cref="EssbaseMdxTranslator"/> class.
        /// </summary>
        /// <param name="metadata">The hierarchy metadata.</param>
        /// <param name="putWithSectionFormulasInQuotes">True to put WITH section formulas in quotes.</param>
        public EssbaseMdxTranslator(EssbaseMetadata metadata, bool putWithSectionFormulasInQuotes, string designatedAccountDimension)
            : base(metadata, putWithSectionFormulasInQuotes)
        {
            this.metadata = metadata;
            this.designatedAccountDimension = designatedAccountDimension;
        }

        /// <summary>
        /// Visits the specified SQL query parameters.
        /// </summary>
        /// <param name="parameters">The SQL parameters.</param>
        public override void Visit(SqlParameterCollection parameters)
        {
            // Only stores the parameters; they are read later, when a formula measure is checked.
            // Visit must therefore run before the MDX is built for the parameter to take effect.
            this.queryParameters = parameters;
        }

        /// <summary>
        /// Composes the named member MDX for a given measure MDX.
        /// </summary>
        /// <param name="measureNamesForNonEmpty">The measure names for non empty.</param>
        /// <param name="measureMdx">The measure MDX.</param>
        /// <returns>The named member MDX.</returns>
        protected override string ComposeNamedMemberMdx(IList<string> measureNamesForNonEmpty, string measureMdx)
        {
            // With no measures to test for emptiness, the measure expression is returned as is.
            if (!measureNamesForNonEmpty.Any())
            {
                return measureMdx;
            }

            // For example, measures [A] and [B] with expression X give IIF(ISEMPTY([A]) AND
            // ISEMPTY([B]), {}.ITEM(0), X), so X is used only where at least one listed measure
            // has data. The doubled braces are format escapes for a literal {}.
            return string.Format(
                CultureInfo.InvariantCulture,
                "IIF({0}, {{}}.ITEM(0), {1})",
                string.Join(" AND ", measureNamesForNonEmpty.Select(m => "ISEMPTY(" + m + ")")),
                measureMdx);
        }

        /// <summary>
        /// Creates the axis set visitor.
        /// </summary>
        /// <returns>The axis set visitor.</returns>
        protected override AxisSetVisitor CreateAxisSetVisitor()
        {
            return new AxisSetVisitor(false);
        }

        /// <summary>
        /// Creates a StringBuilder containing the MDX to be assigned to the group by axis.
        /// </summary>
        /// <param name="indent">Indentation.</param>
        /// <param name="measureNamesForNonEmpty">The measure names for non empty.</param>
        /// <param name="groupByExpressions">The expression to group for.</param>
        /// <returns>
        /// Returns a StringBuilder containing the MDX to be assigned to the group by axis.
        /// </returns>
        protected override StringBuilder ComposeGroupByAxisBuilder(string indent, IList<string> measureNamesForNonEmpty, IEnumerable<string> groupByExpressions)
        {
            // Folds left into nested cross joins, so [A], [B], [C] becomes
            // CROSSJOIN(CROSSJOIN([A], [B]), [C]). Aggregate with no seed throws on an empty
            // sequence, so at least one group-by expression is required.
            string groupByAxis = groupByExpressions.Aggregate((g1, g2) => string.Format(CultureInfo.InvariantCulture, "CROSSJOIN({0}, {1})", g1, g2));

            if (this.subCubeWhereClauseExpression != null)
            {
                // Rewrites the sub-cube into a condition over the selected hierarchies and their
                // levels. The condition can fold to a constant truth value.
                Expression filterCondition = AxisFilterConditionVisitor.GenerateExpression(
                    this.subCubeWhereClauseExpression,
                    this.SelectedHierarchiesWithLevels);
                // A constant true leaves the cross join unfiltered. A constant false replaces the
                // whole axis with the empty set and flags the result as empty.
                if (filterCondition is TruthValue)
                {
                    if (!((TruthValue)filterCondition).Value)
                    {
                        this.EmptyResult = true;
                        groupByAxis = "{}";
                    }
                }
                else
                {
                    // The filter sees the non-empty measures and the group-by hierarchy names, and
                    // the result wraps the set as FILTER(set, condition).
                    var filter = this.Environment.CreateExpressionBuilder().Translate(
                        filterCondition,
                        measureNamesForNonEmpty,
                        this.GroupByHierarchyNames,
                        null);
                    groupByAxis = string.Format(CultureInfo.InvariantCulture, "FILTER({0}, {1})", groupByAxis, filter);
                }
            }

            string[] selectedHierarchiesOutputOrder;
            bool usePostOrder;
            // Gets the order in which hierarchies should appear in each tuple, and whether
            // post-order hierarchizing already applies.
            this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchiesOutputOrder, out usePostOrder);

            // With post order or fewer than two hierarchies, no reordering is needed. NON EMPTY is
            // added only when measures are listed, and ", POST" only when IsHierarchizePostOrder
            // is set.
            if (usePostOrder || selectedHierarchiesOutputOrder.Length < 2)
            {
                return new StringBuilder(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES",
                    indent,
                    measureNamesForNonEmpty.Any() ? "NON EMPTY " : string.Empty,
                    groupByAxis,
                    this.IsHierarchizePostOrder ? ", POST" : string.Empty));
            }

            // GENERATE rebuilds each tuple in output order. For example, order [B], [A] gives
            // {([B].CURRENTMEMBER,[A].CURRENTMEMBER)}, so the tuple columns follow the requested
            // order before the set is hierarchized.
            return new StringBuilder(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}{1}HIERARCHIZE(GENERATE(DISTINCT({2}), {{({3})}}){4}) DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES",
                    indent,
                    measureNamesForNonEmpty.Any() ? "NON EMPTY " : string.Empty,
                    groupByAxis,
                    string.Join(",", selectedHierarchiesOutputOrder.Select(hierarchyName => hierarchyName + ".CURRENTMEMBER")),
                    this.IsHierarchizePostOrder ? ", POST" : string.Empty));
        }

        /// <summary>
        /// Creates a descendants axis expression.
        /// </summary>
        /// <param name="minLevel">The minimum level.</param>
        /// <param name="maxLevel">The maximum level.</param>
        /// <returns>Returns an axis expression containing the hierarchies.</returns>
        protected override string ComposeDescendantsMdx(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel)
        {
            // At level number 1 the descent starts from the parent hierarchy's identifier. At any
            // deeper level it starts from the minimum level's own identifier.
            var hierarchyOrLevelToUse = minLevel.LevelNumber == 1 ? minLevel.ParentHierarchy.UniqueIdentifier : minLevel.UniqueIdentifier;

            // Produces DESCENDANTS(start, max level unique name, leaves flag), reaching down to
            // the maximum level.
            return string.Format(
                CultureInfo.InvariantCulture,
                "DESCENDANTS({0}, {1}, {2})",
                hierarchyOrLevelToUse,
                maxLevel.LevelUniqueName,
                Flag.Leaves);
        }

        /// <summary>
        /// Picks the column name that the result format stores for a selected column. For
        /// calculated members, a KEYOF call gets a special suffixed name and a name with the
        /// hidden-measure prefix loses that prefix. Every other case resolves through level lookup.
        /// </summary>
        protected override MdxResultsColumnFormat ComposeMdxResultsColumnFormat(
            string columnName,
            SqlColumnReference sqlColumnReference,
            bool isCalculatedMemberInWithSection)
        {
            if (isCalculatedMemberInWithSection)
            {
                // Only a KEYOF call (any case) with at least one argument counts, and only its
                // first argument is used, and only if that argument is a plain column name.
                var sqlFunctionCall = sqlColumnReference.Expression as SqlFunctionCall;
                if (sqlFunctionCall != null &&
                    sqlFunctionCall.Name.Equals("KEYOF", StringComparison.OrdinalIgnoreCase) &&
                    sqlFunctionCall.Parameters.Any())
                {
                    var parameter = sqlFunctionCall.Parameters[0] as SqlColumnName;
                    if (parameter != null)
                    {
                        var parameterName = parameter.ColumnName;
                        var level = this.Environment.Metadata.LookUpLevel(parameterName);

                        // If the argument names a known level, its level unique name is used;
                        // otherwise the raw column name is kept, and the suffix is appended either
                        // way.
                        if (level != null)
                        {
                            parameterName = level.LevelUniqueName;
                        }

                        parameterName += ".__Q_M_N__";
                        return new MdxResultsColumnFormat(parameterName);
                    }
                }

                // Case-insensitive prefix test. It strips the prefix from aliases that CreateLists
                // composes as prefix plus a bracketed hidden name, leaving just the bracketed
                // name.
                if (columnName.StartsWith(this.SafeMeasuresDimensionPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    columnName = columnName.Substring(this.SafeMeasuresDimensionPrefix.Length);
                    return new MdxResultsColumnFormat(columnName);
                }
            }

            // A name that matches a level becomes that level's unique name; any other name passes
            // through unchanged.
            var levelDefinition = this.Environment.Metadata.LookUpLevel(columnName);

            columnName = levelDefinition != null ? levelDefinition.LevelUniqueName : columnName;
            return new MdxResultsColumnFormat(columnName);
        }

        /// <summary>
        /// Creates axis level members expression.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The axis level members expression.</returns>
        protected override string CreateAxisLevelMembersExpression(HierarchyLevelDefinition level)
        {
            var expression = level.UniqueIdentifier;

            // The lookup is keyed by the level's identifier.
            var lookedUpLevel = this.Environment.Metadata.LookUpLevel(expression);
            if (lookedUpLevel == null ||
                lookedUpLevel.UniqueIdentifier.Equals(lookedUpLevel.LevelUniqueName, StringComparison.Ordinal))
            {
                // no need to make <LEVEL>.MEMBERS expression if input was a level unique name or a recently looked up level name.
                return expression + ".MEMBERS";
            }

            // Here the looked-up level's identifier differs from its level unique name, and the
            // identifier is returned without a .MEMBERS suffix.
            return expression;
        }

        /// <summary>
        /// Builds a count query: one calculated member per non-empty measure, or a single one when
        /// there are none. Each member counts the filtered group-by set, and all of them go on axis
        /// 0, followed by the FROM/WHERE tail. An error from CreateLists is returned unchanged, and
        /// the query then stays null.
        /// </summary>
        protected override DataAdapterMethodError BuildCountMdx(out string resultMdxQuery)
        {
            resultMdxQuery = null;

            var withExpression = new StringBuilder("\r\n");

            IList<HierarchyMemberReference> slicerExpressions;
            List<string> namedMeasuresOutputOrder;
            IList<string> measureNamesForNonEmpty;
            IEnumerable<string> measureNamesForCubeAxis;
            SortedSet<string> selectedHierarchyNames;

            // Must run first: it sets the sub-cube filter and the slicers, and may rename measures
            // to hidden aliases that the count members then refer to.
            var error = this.CreateLists(
                out slicerExpressions,
                out namedMeasuresOutputOrder,
                out measureNamesForNonEmpty,
                out measureNamesForCubeAxis,
                out selectedHierarchyNames);
            if (error != null)
            {
                return error;
            }

            var countExpressions = new Dictionary<string, string>();

            // No measures: a single COUNT member over the group-by set.
            if (measureNamesForNonEmpty.Count == 0)
            {
                countExpressions[this.ComposeCalculatedMemberName("Count")] = this.ComposeCountFunctionMdx(selectedHierarchyNames, null);
            }
            else
            {
                // For example, two measures give members named from "Count0" and "Count1", each a
                // NONEMPTYCOUNT against its own measure. Keys are set through the indexer, so a
                // repeated name would overwrite the earlier member.
                int measureCounter = 0;
                foreach (string measureName in measureNamesForNonEmpty)
                {
                    countExpressions[this.ComposeCalculatedMemberName("Count" + measureCounter++)] = this.ComposeCountFunctionMdx(selectedHierarchyNames, measureName);
                }
            }

            withExpression.Append("WITH\r\n");

            // Each entry reads "  MEMBER name AS", a line break, "    'expr', SOLVE_ORDER=255" and
            // a line break. The count expression already carries its quotes.
            var calculatedMembers = countExpressions.Select(member => string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}MEMBER {2} AS{1}{0}{0}{3}, SOLVE_ORDER=255{1}",
                    "  ",
                    "\r\n",
                    this.OptimizeMeasureName(member.Key),
                    member.Value)).ToList();

            // Entries are joined with a space, and each one already ends with a line break.
            withExpression.Append(string.Join(" ", calculatedMembers));

            // Define MDX SELECT section
            withExpression.Append("SELECT\r\n");
            // Axis 0 lists the raw dictionary keys. These match the WITH names because
            // OptimizeMeasureName returns names unchanged in this class.
            withExpression.AppendFormat(
                CultureInfo.InvariantCulture,
                "{0}{{{1}}}  DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES ON 0",
                "  ",
                string.Join(",", countExpressions.Keys));

            // Define MDX FROM section
            withExpression.Append(this.ComposeFromMdx(slicerExpressions));

            resultMdxQuery = withExpression.ToString();
            return null;
        }

        /// <summary>
        ///     Builds the MDX.
        /// </summary>
        /// <param name="resultMdxQuery">The resulting MDX query.</param>
        /// <returns>The error.</returns>
        protected override DataAdapterMethodError BuildMdx(out string resultMdxQuery)
        {
            // Builds the main query: measures on axis 0, the group-by set on axis 1 (shaped by the
            // WHERE sub-cube), and a WITH section for calculated and named members. It stops at
            // the first error, leaving the query null.
            resultMdxQuery = null;

            // WITH Section
            var withExpression = new StringBuilder("\r\n");
            var axisExpressions = new List<StringBuilder>();
            DefaultMdxTranslator.FixCalculatedMembers(this.CalculatedMembersDict, this.OrderedMeasureNamesForCubeAxis);

            IList<HierarchyMemberReference> slicerExpressions;
            List<string> namedMeasuresOutputOrder;
            IList<string> measureNamesForNonEmpty;
            IEnumerable<string> measureNamesForCubeAxis;
            SortedSet<string> selectedHierarchyNames;

            // CreateLists may add hidden aggregate members to NamedMdxMembersMap and to the output
            // order, and may rename measures. That is why it runs before the WITH check below.
            var error = this.CreateLists(
                out slicerExpressions,
                out namedMeasuresOutputOrder,
                out measureNamesForNonEmpty,
                out measureNamesForCubeAxis,
                out selectedHierarchyNames);
            if (error != null)
            {
                return error;
            }

            // A WITH section is emitted only when calculated or named members exist, including
            // hidden members added by CreateLists.
            if (this.CalculatedMembersDict.Count > 0 || this.NamedMdxMembersMap.Count > 0)
            {
                // Calculated members are appended after any hidden aggregate aliases, following
                // the cube-axis order. Measures that have no calculated member are skipped.
                foreach (var measure in this.OrderedMeasureNamesForCubeAxis)
                {
                    if (this.CalculatedMembersDict.ContainsKey(measure))
                    {
                        namedMeasuresOutputOrder.Add(measure);
                    }
                }

                // Both checks stop the build before any WITH text is written when they report an
                // error.
                error = this.AddCalculatedMembersToNamedMdxMembersMap();
                if (error != null)
                {
                    return error;
                }

                error = this.CheckCalculatedMembers();
                if (error != null)
                {
                    return error;
                }

                withExpression.Append("WITH\r\n");
                this.BuildMdxWithMemberSection(withExpression, namedMeasuresOutputOrder, measureNamesForNonEmpty);
            }

            // define MDX SELECT section
            withExpression.Append("SELECT\r\n");
            // Axis 0 is the set of measure names, after any renaming to hidden aliases.
            axisExpressions.Add(new StringBuilder(
                "  " + string.Format(
                CultureInfo.InvariantCulture,
                "{{{0}}} DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES",
                string.Join(", ", measureNamesForCubeAxis))));

            // GROUP BY
            // while resolving WHERE condition, the SelectedHierarchiesWithLevels property
            // is updated to exclude any slicer hierarchies used. The metadata is updated to include
            // corresponding filter hierarchies as well.
            if (this.SelectedHierarchiesWithLevels.Count > 0)
            {
                // Maps each dimension to the first selected hierarchy seen in it. A second
                // hierarchy from the same dimension returns an error that names both hierarchies
                // (by caption when available, otherwise by identifier) and the dimension.
                // Hierarchies missing from the metadata are skipped.
                var dimension2hierarchyMap = new Dictionary<DimensionDefinition, HierarchyDefinition>();
                foreach (var hierarchy in this.SelectedHierarchiesWithLevels.Keys)
                {
                    var hierarchyMetadata = this.Environment.Metadata.LookUpHierarchy(hierarchy.UniqueIdentifier);
                    if (hierarchyMetadata != null)
                    {
                        HierarchyDefinition hierarchyDefinition;
                        if (dimension2hierarchyMap.TryGetValue(hierarchyMetadata.ParentDimension, out hierarchyDefinition))
                        {
                            // It's a problem to cross join multiple hierarchies on the same dimension
                            // Throw an apt error.
                            var mdolapHierarchyMetadata = hierarchy as MdolapHierarchyMetadata;
                            var otherMdolapHierarchyMetadata = hierarchyDefinition as MdolapHierarchyMetadata;

                            return DataAdapterMethodError.CreateQueryTransformationError(
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Resources.CannotCrossJoinHierarchies,
                                    mdolapHierarchyMetadata != null ? mdolapHierarchyMetadata.Caption : hierarchy.UniqueIdentifier,
                                    otherMdolapHierarchyMetadata != null ? otherMdolapHierarchyMetadata.Caption : hierarchyDefinition.UniqueIdentifier,
                                    hierarchyMetadata.ParentDimension.Caption));
                        }

                        dimension2hierarchyMap[hierarchyMetadata.ParentDimension] = hierarchy;
                    }
                }

                // The group-by axis is chosen by the sub-cube's shape: a multi-hierarchy AND, a
                // multi-hierarchy OR, a single hierarchy, or none at all.
                var whereClauseAnd = this.subCubeWhereClauseExpression as SubCubeSimpleMultiHierarchyAndExpression;
                var groupByExpressionsForCubeAxis = this.GroupByExpressionsForCubeAxis;
                StringBuilder processedHierarchiesMdx;
                if (whereClauseAnd != null)
                {
                    // AND shape: the filter sets, selected names, non-empty measures and output
                    // order feed a dedicated axis expression, which is then wrapped the same way
                    // as the simple group-by form.
                    var filterSets = this.CreateFilterSets();
                    string[] selectedHierarchiesOutputOrder;
                    bool usePostOrder;
                    this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchiesOutputOrder, out usePostOrder);

                    var whereClauseMdx = this.BuildMdxAxisExpression(
                        whereClauseAnd,
                        selectedHierarchyNames,
                        measureNamesForNonEmpty,
                        groupByExpressionsForCubeAxis,
                        filterSets,
                        selectedHierarchiesOutputOrder);
                    processedHierarchiesMdx = new StringBuilder(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES",
                            "  ", // indent,
                            (measureNamesForNonEmpty.Any() ? "NON EMPTY " : string.Empty),
                            whereClauseMdx,
                            this.IsHierarchizePostOrder ? ", POST" : string.Empty));
                }
                else
                {
                    var whereClauseOr = this.subCubeWhereClauseExpression as SubCubeMultiHierarchyOrExpression;
                    if (whereClauseOr != null)
                    {
                        // A null result means there is no optimized form. The generic group-by
                        // builder then applies the sub-cube as a FILTER instead.
                        var whereClauseMdx = this.BuildOptimizedMdxAxisExpression(
                            whereClauseOr,
                            selectedHierarchyNames,
                            measureNamesForNonEmpty,
                            groupByExpressionsForCubeAxis);

                        if (whereClauseMdx == null)
                        {
                            processedHierarchiesMdx = this.ComposeGroupByAxisBuilder(
                                "  ",
                                measureNamesForNonEmpty,
                                groupByExpressionsForCubeAxis);
                        }
                        else
                        {
                            processedHierarchiesMdx = new StringBuilder(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES",
                                    "  ", // indent,
                                    (measureNamesForNonEmpty.Any() ? "NON EMPTY " : string.Empty),
                                    whereClauseMdx,
                                    this.IsHierarchizePostOrder ? ", POST" : string.Empty));
                        }
                    }
                    else if (this.subCubeWhereClauseExpression != null && this.subCubeWhereClauseExpression.Type.IsSingleHierarchy)
                    {
                        // A single-hierarchy sub-cube yields exactly one hierarchy, which is taken
                        // as the first.
                        var hierarchyName = this.subCubeWhereClauseExpression.Type.First().UniqueIdentifier;

                        // handle sub cube expression over single hierarchy only if the hierarchy is used in group-by
                        if (selectedHierarchyNames.Contains(hierarchyName))
                        {
                            var filterSets = this.CreateFilterSets();
                            string[] selectedHierarchiesOutputOrder;
                            bool usePostOrder;
                            this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchiesOutputOrder, out usePostOrder);
                            var filterMdx = this.BuildMdxAxisExpressionForSingleHierarchyExpression(
                                hierarchyName,
                                this.subCubeWhereClauseExpression,
                                selectedHierarchyNames,
                                measureNamesForNonEmpty,
                                groupByExpressionsForCubeAxis,
                                filterSets,
                                selectedHierarchiesOutputOrder);
                            processedHierarchiesMdx = new StringBuilder(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) DIMENSION PROPERTIES GEN_NUMBER, ANCESTOR_NAMES",
                                    "  ", // indent,
                                    (measureNamesForNonEmpty.Any() ? "NON EMPTY " : string.Empty),
                                    filterMdx,
                                    this.IsHierarchizePostOrder ? ", POST" : string.Empty));
                        }
                        else
                        {
                            // The filter's hierarchy is not grouped, so the field is cleared.
                            // Otherwise the group-by builder would still wrap the axis in a FILTER
                            // on it.
                            subCubeWhereClauseExpression = null;
                            processedHierarchiesMdx = this.ComposeGroupByAxisBuilder(
                                "  ",
                                measureNamesForNonEmpty,
                                groupByExpressionsForCubeAxis);
                        }
                    }
                    else
                    {
                        // No sub-cube, or a shape not handled above: the generic builder applies
                        // any remaining sub-cube as a FILTER.
                        processedHierarchiesMdx = this.ComposeGroupByAxisBuilder(
                            "  ",
                            measureNamesForNonEmpty,
                            groupByExpressionsForCubeAxis);
                    }
                }

                // The group-by axis is added only when hierarchies are selected; otherwise the
                // query has axis 0 alone.
                axisExpressions.Add(processedHierarchiesMdx);
            }

            // Each axis is numbered by its position, so the measures end "ON 0" and the group-by
            // set ends "ON 1".
            for (var axisCounter = 0; axisCounter < axisExpressions.Count; axisCounter++)
            {
                axisExpressions[axisCounter].AppendFormat(
                    CultureInfo.InvariantCulture,
                    " ON {0}",
                    axisCounter);
            }

            // Axes are separated by a comma and a line break, as MDX requires between axis
            // specifications.
            withExpression.Append(string.Join(",\r\n", axisExpressions));

            // Define MDX FROM section
            withExpression.Append(this.ComposeFromMdx(slicerExpressions));

            resultMdxQuery = withExpression.ToString();
            return null;
        }

        protected override string ComposeConstantColumnName(SqlColumnReference sqlColumnReference)
        {
            // The column alias is passed through the MDX-safe name utility.
            return MdolapUtilityMethods.MakeMdxSafeName(sqlColumnReference.Alias);
        }

        protected override string OptimizeMeasureName(string measureName)
        {
            // Returns names unchanged, so names used on axes match the MEMBER names in the WITH
            // section.
            return measureName;
        }

        /// <summary>
        /// Writes one MEMBER definition for each output name, using its expression in
        /// NamedMdxMembersMap. Each output name needs an entry there, or the indexer throws.
        /// </summary>
        private void BuildMdxWithMemberSection(StringBuilder mdxBuilder, IList<string> outputOrder, IList<string> measureNamesForNonEmpty)
        {
            // Never filled, so it always stays empty. A member that is itself a non-empty measure
            // gets this empty list, and its expression is left without an IIF emptiness test.
            var measureNamesForAggregation = new List<string>();
            var groupByHierarchyNames = this.GroupByHierarchyNames;

            foreach (string givenMeasureName in outputOrder)
            {
                Expression measureExpression = this.NamedMdxMembersMap[givenMeasureName];

                // For example, a hidden alias listed among the non-empty measures uses the empty
                // list. Any other member uses all non-empty measures, so ComposeNamedMemberMdx
                // wraps it in IIF(ISEMPTY(...) AND ...).
                var measureNamesForNonEmptyToUse = measureNamesForNonEmpty.Contains(givenMeasureName)
                    ? measureNamesForAggregation
                    : measureNamesForNonEmpty;

                var mdxExpression = this.ComposeNamedMemberMdx(measureNamesForNonEmptyToUse, this.Environment.CreateExpressionBuilder().Translate(measureExpression, measureNamesForNonEmptyToUse, groupByHierarchyNames, null));

                // The formula is wrapped in single quotes before it goes into the MEMBER ... AS
                // clause.
                mdxExpression = string.Format(CultureInfo.InvariantCulture, "'{0}'", mdxExpression);
                mdxBuilder.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "{0}MEMBER {2} AS{1}{0}{0}{3}, SOLVE_ORDER=255{1}",
                    "  ",
                    "\r\n",
                    this.OptimizeMeasureName(givenMeasureName),
                    mdxExpression);
            }
        }

        /// <summary>
        /// Creates the required lists for building of the MDX.
        /// </summary>
        /// <param name="slicerExpressions">A list which will contain the hierarchy-level-member reference expressions which
        /// will act as a slicer for the query.</param>
        /// <param name="namedMembersOutputOrder">A list which will contain the named members. These will be predominantly
        /// the named members which will represent the measures in the with clause of the mdx.</param>
        /// <param name="measureNamesForNonEmpty">This is a hash set of all the measure unique names which will draw individual hypercubes among other hash sets.</param>
        /// <param name="measureNamesForCubeAxis">This is a hash set of all the measure unique names which will require a calculated measure even when not present in result query.</param>
        /// <param name="selectedHierarchyNames">A list which will contain hierarchy unique names for slicer hierarchies.</param>
        /// <returns>An error object.</returns>
        private DataAdapterMethodError CreateLists(
            out IList<HierarchyMemberReference> slicerExpressions,
            out List<string> namedMembersOutputOrder,
            out IList<string> measureNamesForNonEmpty,
            out IEnumerable<string> measureNamesForCubeAxis,
            out SortedSet<string> selectedHierarchyNames)
        {
            // These defaults are what callers get when there is no WHERE clause, when it folds to
            // a constant, or when it is only a NOT IS NULL test.
            slicerExpressions = new List<HierarchyMemberReference>();  // create a list of slicers to make life easier for the query builder
            namedMembersOutputOrder = new List<string>();

            measureNamesForNonEmpty = this.MeasureNamesForNonEmpty;
            measureNamesForCubeAxis = this.MeasureNamesForCubeAxis;
            selectedHierarchyNames = new SortedSet<string>();

            if (this.WhereClauseExpression != null)
            {
                // Translates the SQL WHERE clause into an expression tree in this environment.
                var whereClauseExpression = this.SqlQueryTranslator.Translate(this.WhereClauseExpression, this.Environment);
                // A constant true adds no filter, and a constant false only marks the result
                // empty. In both cases no sub-cube is built.
                if (whereClauseExpression is TruthValue)
                {
                    if (!((TruthValue)whereClauseExpression).Value)
                    {
                        this.EmptyResult = true;

                        // this basically nullifies this part of the select statement - which is the filter portion of the where clause.
                        // this ensures that we do not end up pulling back any data - irrestpective of what filter levels/members are required.
                    }
                }
                else if (!(whereClauseExpression is NotExpression && ((NotExpression)whereClauseExpression).Expression is IsNullExpression))
                {
                    // now we know we definitely have something in the where clause apart from just NULL check groupby conditions.
                    // rebuild filters for more optimum SQL
                    // build a list of hierarchies used in GroupByConditions
                    selectedHierarchyNames = new SortedSet<string>(this.SelectedHierarchiesWithLevels.Select(keyValuePair => keyValuePair.Key.UniqueIdentifier));

                    // Gathers every hierarchy the filter refers to; a filter hierarchy that is not
                    // grouped later forces hidden aggregate measures.
                    var allFilterHierarchies = new SortedSet<string>();
                    SortedSet<string> invalidFilterHierarchies = new SortedSet<string>();
                    CollectReferencedHierarchiesAndMeasures.AddTo(invalidFilterHierarchies, allFilterHierarchies, whereClauseExpression);

                    // Becomes true when the filter reaches below the grouped levels or covers
                    // hierarchies that are not grouped. The measures are then replaced by
                    // AGGREGATE or SUM members over the filter set.
                    bool needsSlicerCalc = false;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Essbase: AGGREGATE input expression:\r\n" + QueryVisitorDebugger.Debug(whereClauseExpression));
                    }

                    Expression expression = null;
                    AggregateSetExpressionVisitor generator = null;

                    // If generation fails, a sub-cube error is returned. If it succeeds but proves
                    // the filter empty, the result is flagged empty and no sub-cube is kept.
                    if (SubCubeGenerator.TryGenerate(whereClauseExpression, out this.subCubeWhereClauseExpression, out var emptyResult))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Essbase: AGGREGATE Output SubCubeExpression:\r\n" + SubCubeExpressionDebugger.ToString(this.subCubeWhereClauseExpression));
                        }

                        if (emptyResult)
                        {
                            this.EmptyResult = true;
                            this.subCubeWhereClauseExpression = null;
                        }
                        else
                        {
                            // For AND and OR shapes, the field is replaced by whatever
                            // ExtractSlicers returns, and the slicers it pulls out go to the
                            // FROM/WHERE tail.
                            var andExpression = this.subCubeWhereClauseExpression as SubCubeSimpleMultiHierarchyAndExpression;
                            if (andExpression != null)
                            {
                                this.subCubeWhereClauseExpression = this.ExtractSlicers(andExpression, selectedHierarchyNames, allFilterHierarchies, out slicerExpressions);
                            }
                            else
                            {
                                var orExpression = this.subCubeWhereClauseExpression as SubCubeMultiHierarchyOrExpression;
                                if (orExpression != null)
                                {
                                    this.subCubeWhereClauseExpression = this.ExtractSlicers(orExpression, selectedHierarchyNames, allFilterHierarchies, out slicerExpressions);
                                }
                                else if (this.subCubeWhereClauseExpression.Type.IsSingleHierarchy)
                                {
                                    // single hierarchy part of where clause
                                    slicerExpressions = new List<HierarchyMemberReference>();
                                    // A null return means the whole hierarchy became a slicer. Its
                                    // name is then removed from the filter hierarchies so it no
                                    // longer forces hidden aggregate measures.
                                    this.subCubeWhereClauseExpression = this.ExtractSlicersForSingleHierarchy(this.subCubeWhereClauseExpression, selectedHierarchyNames, out var hierarchyName, out var slicer);
                                    if (this.subCubeWhereClauseExpression == null)
                                    {
                                        // this means the hierarchy was removed in ExtractSlicersForSingleHierarchy call, and can used as slicer
                                        slicerExpressions.Add(slicer);
                                        allFilterHierarchies.Remove(hierarchyName);
                                    }
                                }
                            }

                            // The generator turns the remaining sub-cube into an aggregate set
                            // expression. It also reports the deepest level referenced in each
                            // hierarchy.
                            if (this.subCubeWhereClauseExpression != null)
                            {
                                // we have found some filter levels.
                                // Regenerate the filter into an AGGREGATE expression tree
                                generator = new AggregateSetExpressionVisitor(
                                    this.Environment,
                                    Settings.Default.ConsiderSharedMembersInAggregation,
                                    selectedHierarchyNames,
                                    this.SelectedHierarchiesWithLevels,
                                    UsedLevelsVisitor.Compute(this.subCubeWhereClauseExpression));

                                expression = generator.GenerateExpression(this.subCubeWhereClauseExpression, out var referencedHierarchiesAndMaxLevels);

                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("Essbase: AGGREGATE output expression:\r\n" + QueryVisitorDebugger.Debug(expression));
                                }

                                // An expression tree deeper than the environment's limit ends
                                // translation with a complexity error.
                                if (!MdxExpressionComplexityCalculator.IsWithinDepthLimit(expression, this.Environment.ExpressionTreeDepthLimit))
                                {
                                    return DataAdapterMethodError.CreateQueryTransformationComplexityError();
                                }

                                // continue - let's see if the measure would break native query
                                foreach (var selectedHierarchy in this.SelectedHierarchiesWithLevels)
                                {
                                    int referencedMaxLevel;

                                    // For example, grouped levels 1 and 2 with a filter reaching
                                    // level 3 give 3 > 1 and 3 > 2, so recalculation is needed. If
                                    // any grouped level is 3 or deeper, it is not.
                                    if (referencedHierarchiesAndMaxLevels.TryGetValue(selectedHierarchy.Key.UniqueIdentifier, out referencedMaxLevel) &&
                                        selectedHierarchy.Value.All(level => referencedMaxLevel > level.LevelNumber))
                                    {
                                        // rebuild required for non-leaf handling
                                        needsSlicerCalc = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return MdxTranslator.CreateSubCubeGenerationError();
                    }

                    var names = selectedHierarchyNames;
                    // Also true when any filter hierarchy is not grouped. For example, a filter on
                    // X while grouping only Y forces hidden aggregate measures.
                    needsSlicerCalc = needsSlicerCalc || allFilterHierarchies.Any(hierarchyName => !names.Contains(hierarchyName));

                    // recompose slicers if required.
                    if (this.subCubeWhereClauseExpression != null && needsSlicerCalc)
                    {
                        // Maps each original measure name to its hidden alias so the measure lists
                        // can be renamed below.
                        var aliasMapping = new Dictionary<string, string>();

                        // The first measure reuses the expression already built. Each later
                        // measure regenerates a fresh tree so that every FunctionCall gets its own
                        // expression instance.
                        bool regenerateWhereClauseSubCube = true;

                        foreach (var selectedColumn in this.SelectedColumns)
                        {
                            // Only selected columns that are non-empty measures are rewritten.
                            var columnName = selectedColumn.MdxResultsColumnFormat.ColumnName;
                            if (measureNamesForNonEmpty.Contains(columnName))
                            {
                                var measureMd = metadata.LookUpMeasure(columnName);
                                // Refuses a measure that is Mdolap metadata with a non-blank
                                // EXPRESSION, whose DATA_STORAGE is missing or not exactly
                                // "Dynamic Calc", and that the permission check does not allow.
                                // The error names the measure's caption.
                                if (measureMd is MdolapMeasureMetadata mdolapMesureMetadata
                                    && mdolapMesureMetadata.ExtendedProperties.TryGetValue("EXPRESSION", out var measureExpression)
                                    && !string.IsNullOrWhiteSpace(measureExpression)
                                    && (!mdolapMesureMetadata.ExtendedProperties.TryGetValue("DATA_STORAGE", out var measureDataStorage)
                                    || !"Dynamic Calc".Equals(measureDataStorage, StringComparison.Ordinal))
                                    && !this.IsSafeToAggregateFormulaBasedMeasure(mdolapMesureMetadata.UniqueIdentifier))
                                {
                                    return DataAdapterMethodError.CreateUnsupportedExternalQueryError(
                                        string.Format(
                                            CultureInfo.CurrentCulture,
                                            Resources.UnsafeToAggregate,
                                            mdolapMesureMetadata.Caption),
                                        string.Empty);
                                }

                                // For example, "[Sales]" becomes "_Sales_" after bracket
                                // replacement and then "[__Sales__]", a name that cannot clash
                                // with the original measure.
                                selectedColumn.MdxResultsColumnFormat = new MdxResultsColumnFormat(string.Format(CultureInfo.InvariantCulture, "[_{0}_]", columnName.Replace('[', '_').Replace(']', '_')));
                                // A measure selected twice gets the new format each time, but only
                                // one hidden member.
                                if (!aliasMapping.ContainsKey(columnName))
                                {
                                    var measureDimensionAlias = this.SafeMeasuresDimensionPrefix + selectedColumn.MdxResultsColumnFormat.ColumnName; // this has safe, hidden measure alias

                                    aliasMapping[columnName] = measureDimensionAlias;

                                    if (regenerateWhereClauseSubCube)
                                    {
                                        regenerateWhereClauseSubCube = false;
                                    }
                                    else
                                    {
                                        expression = generator.GenerateExpression(this.subCubeWhereClauseExpression, out var dummyDictionary);
                                    }

                                    var expressions = new List<Expression>
                                    {
                                        expression,
                                        new MeasureReference(measureMd)
                                    };

                                    // The hidden member is AGGREGATE(filter set, measure), or
                                    // SUM(...) when a designated account dimension is set.
                                    this.NamedMdxMembersMap[measureDimensionAlias] = new FunctionCall(
                                        string.IsNullOrEmpty(this.designatedAccountDimension) ? "AGGREGATE" : "SUM",
                                        expressions);

                                    // Adding the alias to the output order makes BuildMdx write it
                                    // into the WITH section.
                                    namedMembersOutputOrder.Add(measureDimensionAlias);
                                }
                            }
                        }

                        // Keeps the original order, swapping in aliases where one exists. For
                        // example, "[Sales]" becomes the prefix plus "[__Sales__]", and measures
                        // without an alias keep their names.
                        var translatedMeasureNamesForNonEmpty = new List<string>();
                        foreach (var givenColumnName in measureNamesForNonEmpty)
                        {
                            string measureDimensionAlias;
                            translatedMeasureNamesForNonEmpty.Add(aliasMapping.TryGetValue(givenColumnName, out measureDimensionAlias) ? measureDimensionAlias : givenColumnName);
                        }

                        measureNamesForNonEmpty = translatedMeasureNamesForNonEmpty;

                        var translatedMeasureNamesForCubeAxis = new List<string>();
                        foreach (var givenColumnName in measureNamesForCubeAxis)
                        {
                            string measureDimensionAlias;
                            translatedMeasureNamesForCubeAxis.Add(aliasMapping.TryGetValue(givenColumnName, out measureDimensionAlias) ? measureDimensionAlias : givenColumnName);
                        }

                        measureNamesForCubeAxis = translatedMeasureNamesForCubeAxis;
                    }
                }
            }

            // A null return means success.
            return null;
        }

        /// <summary>
        /// Decides once per translator whether formula-based measures may be aggregated, and caches
        /// the result. Later calls only consult the cache.
        /// </summary>
        private bool IsSafeToAggregateFormulaBasedMeasure(string measureUniqueName)
        {
            if (this.allowedMdxAggregationMeasures == null)
            {
                // The cube-level switch is on when the property reads TRUE in any letter case.
                this.allowMdxAggregationAll = this.metadata.CubeProperties.TryGetValue("_CALCMEASURES_ASSUME_ALLOW_MDX_AGGR_", out var value)
                    && "TRUE".Equals(value, StringComparison.OrdinalIgnoreCase);

                // With no parameters or no such parameter, the list stays empty and only the cube
                // switch decides.
                if (this.queryParameters == null
                    || !this.queryParameters.TryGetValue(AllowedMdxAggregationMeasuresParameterName, out var list))
                {
                    this.allowedMdxAggregationMeasures = new SortedSet<string>();
                    return this.allowMdxAggregationAll;
                }

                // Only the first constant value's text is used; a blank value is treated like a
                // missing parameter.
                var allowedList = list.AsSqlConstantValues().FirstOrDefault()?.Image;
                if (string.IsNullOrWhiteSpace(allowedList))
                {
                    this.allowedMdxAggregationMeasures = new SortedSet<string>();
                    return this.allowMdxAggregationAll;
                }

                // Either all-measures value allows every measure, whatever the cube property says.
                if (AllowMdxAggregationForAllMeasuresParameterValue.Equals(allowedList, StringComparison.Ordinal)
                    || AllowMdxAggregationForAllMeasuresInMetadataParameterValue.Equals(allowedList, StringComparison.Ordinal))
                {
                    this.allowMdxAggregationAll = true;
                    this.allowedMdxAggregationMeasures = new SortedSet<string>();
                    return true;
                }

                // Consecutive separators add an empty name to the set.
                this.allowedMdxAggregationMeasures = new SortedSet<string>(allowedList.Split(AllowedMdxAggregationMeasuresSeparator));
            }

            // The measure must appear in the list exactly as written, unless aggregation is
            // allowed for all measures.
            return this.allowMdxAggregationAll || this.allowedMdxAggregationMeasures.Contains(measureUniqueName);
        }

        private string ComposeFromMdx(IList<HierarchyMemberReference> slicerExpressions)
        {
            // Produces a line break, "FROM" and the cube name, then, when slicers exist, a line
            // break and "WHERE (" followed by the slicer names joined by ", " and a closing ")".
            var mdxFromBuilder = new StringBuilder("\r\n");
            mdxFromBuilder.Append("FROM ").Append(this.metadata.SafeCubeName);

            // With no slicers the WHERE tuple is left out entirely.
            if (slicerExpressions.Count != 0)
            {
                mdxFromBuilder.Append("\r\n").Append("WHERE (");
                bool first = true;
                foreach (var sliceExpression in slicerExpressions)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        mdxFromBuilder.Append(", ");
                    }

                    mdxFromBuilder.Append(sliceExpression.UniqueName);
                }

                mdxFromBuilder.Append(')');
            }

            return mdxFromBuilder.ToString();
        }

        private string ComposeCountFunctionMdx(SortedSet<string> selectedHierarchyNames, string measure)
        {
            // Same cross join as the group-by builder, so at least one group-by expression is
            // required.
            var groupByAxisElements = this.GroupByExpressionsForCubeAxis;

            // A single-hierarchy filter on a hierarchy that is not grouped is cleared from the
            // field, so later count members in the same query also build without it.
            if (this.subCubeWhereClauseExpression != null
                && this.subCubeWhereClauseExpression.Type.IsSingleHierarchy
                && !selectedHierarchyNames.Contains(this.subCubeWhereClauseExpression.Type.First().UniqueIdentifier))
            {
                this.subCubeWhereClauseExpression = null;
            }

            var groupByAxis = groupByAxisElements.Aggregate((g1, g2) => string.Format(CultureInfo.InvariantCulture, "CROSSJOIN({0}, {1})", g1, g2));

            if (this.subCubeWhereClauseExpression != null)
            {
                // Unlike the group-by builder, this path does not check for a constant truth
                // value, and it translates the condition with an empty measure list.
                Expression filterCondition = AxisFilterConditionVisitor.GenerateExpression(
                    this.subCubeWhereClauseExpression,
                    this.SelectedHierarchiesWithLevels);
                var filter = this.Environment.CreateExpressionBuilder().Translate(
                    filterCondition,
                    new List<string>(),
                    this.GroupByHierarchyNames,
                    null);
                groupByAxis = string.Format(CultureInfo.InvariantCulture, "FILTER({0}, {1})", groupByAxis, filter);
            }

            // The result is quoted for the WITH section: NONEMPTYCOUNT(set,measure) for a given
            // measure, otherwise COUNT(set).
            if (measure != null)
            {
                return string.Format(CultureInfo.InvariantCulture, "'NONEMPTYCOUNT({0},{1})'", groupByAxis, measure);
            }

            return string.Format(CultureInfo.InvariantCulture, "'COUNT({0})'", groupByAxis);
        }
    }
}
