/*
 * Builds the MDX query text for an SSAS cube from an inherited query state: selected measures,
 * hierarchies with their levels, calculated members and a WHERE clause. BuildMdx first calls
 * HandleWhereClause. That method translates the WHERE clause into a sub-cube expression, stores it
 * in subCubeWhereClauseExpression, moves what it can into slicers, and decides whether the
 * remaining filter goes into a nested sub-select in FROM or into a WHERE tuple. BuildMdx then
 * writes the optional WITH MEMBER section, the measure axis and the group-by axis (shaped by the
 * stored sub-cube expression), and FROM or WHERE. BuildCountMdx instead wraps the axis set and
 * filter in one COUNT calculated member.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Ssas.Mdx
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    using System;
    using System.Globalization;

    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query.Visitors;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Data.Adapters.Mdolap;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

    using SqlExpression = Elteno.Dxp.Data.Access.Query.SqlExpression;
    using SqlFunctionCall = Elteno.Dxp.Data.Access.Query.SqlFunctionCall;

    /// <summary>
    /// The SsasMdxTranslator class that inherits DefaultMdxTranslator.
    /// </summary>
    internal class SsasMdxTranslator : DefaultMdxTranslator
    {
        /// <summary>
        /// Used only for debug traces of the translated filter and the generated sub-cube
        /// expressions; each trace is guarded by IsDebugEnabled, so the debugger strings are built
        /// only when debug logging is on.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SsasMdxTranslator));

        /// <summary>
        /// Passed unchanged to ExtractSlicers and ExtractSlicersForSingleHierarchy when
        /// HandleWhereClause decides how much of the filter can become WHERE slicers.
        /// </summary>
        private readonly bool allowSetsInWhereClause;

        /// <summary>
        /// Kept with its SSAS type for SafeCubeName, which every FROM clause and the empty-result
        /// query use.
        /// </summary>
        private readonly SsasMetadata metadata;

        /// <summary>
        /// Written by HandleWhereClause and read afterwards by BuildMdx to choose the group-by
        /// axis. It is assigned through the TryGenerate out parameter and then replaced by the
        /// remainder left after slicer extraction. It is null when the whole filter became slicers,
        /// and HandleWhereClause leaves it unassigned when the filter is a constant truth value or
        /// a negated IS NULL. BuildMdx treats a null value as "plain crossjoin axis".
        /// </summary>
        private SubCubeExpression subCubeWhereClauseExpression;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsasMdxTranslator"/> class.
        /// </summary>
        /// <param name="metadata">the Cube metadata</param>
        /// <param name="putWithSectionFormulasInQuotes">True if named measures are to be enclosed using square brackets.</param>
        /// <param name="mdxAllowSetsInWhere">Indicates if the "WHERE" clause should contain sets in the filter.</param>
        public SsasMdxTranslator(SsasMetadata metadata, bool putWithSectionFormulasInQuotes, bool mdxAllowSetsInWhere)
            : base(metadata, putWithSectionFormulasInQuotes)
        {
            this.metadata = metadata;
            this.allowSetsInWhereClause = mdxAllowSetsInWhere;
        }

        /// <inheritdoc/>
        protected override AxisSetVisitor CreateAxisSetVisitor()
        {
            // Every axis set visitor this translator creates is built with true passed to its
            // constructor.
            return new AxisSetVisitor(true);
        }

        /// <inheritdoc/>
        protected override string ComposeNamedMemberMdx(IList<string> measureNamesForNonEmpty, string measureMdx)
        {
            // The named member formula is used verbatim and the non-empty measure list is ignored
            // here; non-empty filtering is applied on the axis instead, through the NONEMPTY
            // wrappers in ComposeGroupByAxisBuilder and BuildMdx.
            return measureMdx;
        }

        /// <inheritdoc/>
        protected override StringBuilder ComposeGroupByAxisBuilder(string indent, IList<string> measureNamesForNonEmpty, IEnumerable<string> groupByExpressions)
        {
            // Crossjoins the group-by expressions with " * " after the indent and wraps them in
            // NONEMPTY when there are measures to test against. For example, indent "  ",
            // expressions [A] and [B], and measure [M] give "  NONEMPTY([A] * [B], {[M]})". With
            // no measures the result is "  [A] * [B]". With no expressions the crossjoin part is
            // empty.
            StringBuilder retval = new StringBuilder(indent);
            if (measureNamesForNonEmpty.Any())
            {
                retval.Append("NONEMPTY(");
            }

            retval.Append(string.Join(" * ", groupByExpressions));

            if (measureNamesForNonEmpty.Any())
            {
                // The doubled braces in the format string produce literal braces, so the measures
                // form one MDX set as the second NONEMPTY argument.
                retval.AppendFormatInvariant(", {{{0}}})", string.Join(", ", measureNamesForNonEmpty));
            }

            return retval;
        }

        /// <inheritdoc/>
        protected override string ComposeDescendantsMdx(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel)
        {
            // For a level numbered 1 the hierarchy's unique name is used as the starting point
            // instead of the level's, so DESCENDANTS starts from the hierarchy itself. For any
            // deeper minimum level it starts from that level. In both cases it descends to
            // maxLevel's group-by level name with the leaves flag.
            string minLevelExpression = minLevel.LevelNumber == 1 ? minLevel.ParentHierarchy.UniqueIdentifier : minLevel.UniqueIdentifier;
            return string.Format(CultureInfo.InvariantCulture, "DESCENDANTS({0}, {1}, {2})", minLevelExpression, maxLevel.MdxGroupByLevelName, Flag.Leaves);
        }

        /// <inheritdoc/>
        protected override string CreateAxisLevelMembersExpression(HierarchyLevelDefinition level)
        {
            // The axis uses the level's unique identifier as it stands, with nothing appended to
            // enumerate its members.
            return level.UniqueIdentifier;
        }

        /// <inheritdoc/>
        protected override DataAdapterMethodError BuildMdx(out string resultMdxQuery)
        {
            // Assigned first so that every early error return leaves the out value null.
            resultMdxQuery = null;

            Expression filterExpression;
            IList<IList<HierarchyMemberReference>> slicerExpressions;
            bool useSubCube;
            SortedSet<string> selectedHierarchyNames;
            // Must run before anything reads subCubeWhereClauseExpression or EmptyResult, because
            // this call sets both. It also returns the original filter as a set expression, the
            // slicers and the selected hierarchy names, which the axis builders use below.
            DataAdapterMethodError result = this.HandleWhereClause(out slicerExpressions, out useSubCube, out selectedHierarchyNames, out filterExpression);
            if (result != null)
            {
                return result;
            }

            // EmptyResult is set when the WHERE clause translated to constant false or the
            // sub-cube generator reported an empty result. A query with an empty set on axis 0
            // returns no cells without evaluating any filter.
            if (this.EmptyResult)
            {
                resultMdxQuery = "SELECT {} ON 0 FROM " + this.metadata.SafeCubeName;
                return null;
            }

            // Holds at most the one original filter set, which the WITH members are translated
            // against so that their formulas see the same filtered context as the query.
            var filterExpressions = new List<Expression>();
            if (filterExpression != null)
            {
                filterExpressions.Add(filterExpression);
            }

            StringBuilder mdxBuilder = new StringBuilder("\r\n");

            // The WITH section is written only when there are calculated members. They must first
            // be registered in the named member map, which BuildMdxWithMemberSection iterates, and
            // then checked; an error from either step aborts the whole query.
            if (this.CalculatedMembersDict.Any())
            {
                result = this.AddCalculatedMembersToNamedMdxMembersMap();
                if (result != null)
                {
                    return result;
                }

                result = this.CheckCalculatedMembers();
                if (result != null)
                {
                    return result;
                }

                mdxBuilder.Append("WITH\r\n");
                this.BuildMdxWithMemberSection(mdxBuilder, filterExpressions);
            }

            mdxBuilder.Append("SELECT\r\n");

            // The non-empty list used on the axes is the measure list plus any calculated member
            // that references hierarchies but no measures (see ComputeNonEmpty).
            IList<string> nonEmpty = this.ComputeNonEmpty(this.MeasureNamesForNonEmpty);
            IList<string> groupByHierarchyNames = this.GroupByHierarchyNames;

            List<StringBuilder> axisBuildersList = new List<StringBuilder>();
            var measures = this.MeasureNamesForCubeAxis;
            // Axis 0 is always the measure set, e.g. "  {[Measures].[A], [Measures].[B]}".
            axisBuildersList.Add(new StringBuilder("  " + string.Format(
                CultureInfo.InvariantCulture,
                "{{{0}}}",
                string.Join(", ", measures))));

            // A second axis exists only when hierarchies are selected; otherwise the query has the
            // measure axis alone.
            if (this.SelectedHierarchiesWithLevels.Any())
            {
                IList<string> groupByExpressions = this.GroupByExpressionsForCubeAxis;

                // The plain crossjoin is enough when the filter goes into the FROM sub-select,
                // which already restricts the cube, or when no sub-cube filter is left because it
                // was absent or fully moved to WHERE slicers. Every other case below builds the
                // axis from the remaining sub-cube expression so that the axis itself carries the
                // filter.
                if (useSubCube || this.subCubeWhereClauseExpression == null)
                {
                    axisBuildersList.Add(this.ComposeGroupByAxisBuilder("  ", nonEmpty, groupByExpressions));
                }
                else
                {
                    StringBuilder axis;
                    SubCubeSimpleMultiHierarchyAndExpression andExpression = this.subCubeWhereClauseExpression as SubCubeSimpleMultiHierarchyAndExpression;
                    if (andExpression != null)
                    {
                        // For a multi-hierarchy conjunction, the axis is built from the
                        // conjunction, the original filter sets and the output order of the
                        // selected hierarchies.
                        IDictionary<string, string> originalFilterSets = this.CreateFilterSets();

                        string[] outputOrder;
                        bool requiresSwap;
                        this.BuildSelectedHierarchiesOutputOrder(out outputOrder, out requiresSwap);

                        string optimizedAxisExp = this.BuildMdxAxisExpression(andExpression, selectedHierarchyNames, nonEmpty, groupByExpressions, originalFilterSets, outputOrder);

                        // Each optimized branch wraps the axis set in the same way: NONEMPTY
                        // against the non-empty list when it has entries, then HIERARCHIZE, with
                        // POST when post-order hierarchizing is requested.
                        if (nonEmpty.Any())
                        {
                            optimizedAxisExp = string.Format(CultureInfo.InvariantCulture, "NONEMPTY({0}, {{{1}}})", optimizedAxisExp, string.Join(", ", nonEmpty));
                        }

                        axis = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "{0}HIERARCHIZE({1}{2})", "  ", optimizedAxisExp, this.IsHierarchizePostOrder ? ", POST" : string.Empty));
                    }
                    else
                    {
                        SubCubeMultiHierarchyOrExpression orExpression = this.subCubeWhereClauseExpression as SubCubeMultiHierarchyOrExpression;
                        if (orExpression != null)
                        {
                            // For a multi-hierarchy disjunction the optimized builder may return
                            // null, and the GENERATE-based fallback is used in that case.
                            string optimizedAxisExp = this.BuildOptimizedMdxAxisExpression(
                                    orExpression,
                                    selectedHierarchyNames,
                                    nonEmpty,
                                    groupByExpressions);

                            if (optimizedAxisExp == null)
                            {
                                axis = GenerateAxisExpressionFallback(this.subCubeWhereClauseExpression, nonEmpty, groupByHierarchyNames);
                            }
                            else
                            {
                                if (nonEmpty.Any())
                                {
                                    optimizedAxisExp = string.Format(CultureInfo.InvariantCulture, "NONEMPTY({0}, {{{1}}})", optimizedAxisExp, string.Join(", ", nonEmpty));
                                }

                                axis = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "{0}HIERARCHIZE({1}{2})", "  ", optimizedAxisExp, this.IsHierarchizePostOrder ? ", POST" : string.Empty));
                            }
                        }
                        else if (this.subCubeWhereClauseExpression.Type.IsSingleHierarchy)
                        {
                            string hierarchyUniqueName = ((MdxEntity)this.subCubeWhereClauseExpression.Type.First()).UniqueIdentifier;
                            if (selectedHierarchyNames.Contains(hierarchyUniqueName))
                            {
                                IDictionary<string, string> originalFilterSets = this.CreateFilterSets();

                                string[] outputOrder;
                                bool requiresSwap;
                                this.BuildSelectedHierarchiesOutputOrder(out outputOrder, out requiresSwap);
                                string optimizedAxisExp = this.BuildMdxAxisExpressionForSingleHierarchyExpression(
                                    hierarchyUniqueName, this.subCubeWhereClauseExpression, selectedHierarchyNames, nonEmpty, groupByExpressions, originalFilterSets, outputOrder);

                                if (nonEmpty.Any())
                                {
                                    optimizedAxisExp = string.Format(CultureInfo.InvariantCulture, "NONEMPTY({0}, {{{1}}})", optimizedAxisExp, string.Join(", ", nonEmpty));
                                }

                                axis = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "{0}HIERARCHIZE({1}{2})", "  ", optimizedAxisExp, this.IsHierarchizePostOrder ? ", POST" : string.Empty));
                            }
                            else
                            {
                                axis = GenerateAxisExpressionFallback(this.subCubeWhereClauseExpression, nonEmpty, groupByHierarchyNames);
                            }
                        }
                        else
                        {
                            axis = GenerateAxisExpressionFallback(this.subCubeWhereClauseExpression, nonEmpty, groupByHierarchyNames);
                        }
                    }

                    axisBuildersList.Add(axis);
                }
            }

            // Axis numbers follow list position, so the measures are always ON 0 and the group-by
            // set, when present, is ON 1.
            for (int i = 0; i < axisBuildersList.Count; i++)
            {
                axisBuildersList[i].AppendFormat(CultureInfo.InvariantCulture, " ON {0}", i);
            }

            mdxBuilder.Append(string.Join(",\r\n", axisBuildersList));

            // In the sub-cube path the filter is the whole original WHERE clause as a set
            // expression, built in HandleWhereClause before slicer extraction. Its depth is
            // checked against the environment limit before it is emitted. When it is null, as
            // after a constant true filter, ComposeFromMdx writes a plain FROM of the cube.
            if (useSubCube)
            {
                if (filterExpression != null)
                {
                    if (!MdxExpressionComplexityCalculator.IsWithinDepthLimit(filterExpression, this.Environment.ExpressionTreeDepthLimit))
                    {
                        return DataAdapterMethodError.CreateQueryTransformationComplexityError();
                    }
                }

                mdxBuilder.Append(ComposeFromMdx(nonEmpty, groupByHierarchyNames, filterExpression));
            }
            else
            {
                // In the slicer path the cube is read directly, and a WHERE tuple is added only
                // when slicers were extracted.
                mdxBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}FROM {1}", "\r\n", this.metadata.SafeCubeName);

                if ((slicerExpressions != null) && (slicerExpressions.Count > 0))
                {
                    mdxBuilder.Append(ComposeWhereMdx(slicerExpressions));
                }
            }

            resultMdxQuery = mdxBuilder.ToString();
            return null;
        }

        /// <inheritdoc/>
        protected override DataAdapterMethodError BuildCountMdx(out string resultMdxQuery)
        {
            // Assigned first so that an error return leaves the out value null.
            resultMdxQuery = null;

            List<Expression> filterExpressions = new List<Expression>();
            if (this.WhereClauseExpression != null)
            {
                // Translates the WHERE clause into at most one filter set and may set EmptyResult;
                // its errors abort the count query.
                DataAdapterMethodError result = AddFilterExpressions(filterExpressions);
                if (result != null)
                {
                    return result;
                }

                // We do not need to count levels from the WHERE clause expression,
                // as they are composed in sub-CUBE axes.
                foreach (var columnName in CollectColumnNamesVisitor.Collect(this.WhereClauseExpression))
                {
                    // Column names that do not resolve to a level leave the selection unchanged.
                    // Removing entries changes the inherited selection itself, so ComposeCountMdx,
                    // which runs next, sees only the hierarchies that the filter does not cover.
                    HierarchyLevelDefinition level = this.Environment.Metadata.LookUpLevel(columnName);
                    if (level != null)
                    {
                        this.SelectedHierarchiesWithLevels.Remove(level.ParentHierarchy);
                    }
                }
            }

            IList<string> measureNamesForNonEmpty = this.MeasureNamesForNonEmpty;
            IList<string> groupByHierarchyNames = this.GroupByHierarchyNames;

            // Produces "COUNT(filter * group-by)"; see ComposeCountMdx for how the parts combine.
            string measureCountMdx = this.ComposeCountMdx(measureNamesForNonEmpty, groupByHierarchyNames, filterExpressions);

            StringBuilder mdxBuilder = new StringBuilder("\r\n");

            string calculatedMemberName = this.ComposeCalculatedMemberName("Count");

            // Writes a single calculated member holding the count, e.g. "WITH\r\n  MEMBER <name>
            // AS\r\n    COUNT(...)\r\n", and selects it alone on axis 0.
            mdxBuilder.AppendFormat(CultureInfo.InvariantCulture, "WITH{1}{0}MEMBER {2} AS{1}{0}{0}{3}{1}", "  ", "\r\n", this.OptimizeMeasureName(calculatedMemberName), measureCountMdx);
            mdxBuilder.AppendFormat(CultureInfo.InvariantCulture, "SELECT{1}{0}{{{2}}} ON 0", "  ", "\r\n", calculatedMemberName);

            // AddFilterExpressions adds at most one expression, so taking the first covers every
            // case; with none, FROM reads the cube directly.
            Expression singleFilterExpression = filterExpressions.Count == 0 ? null : filterExpressions[0];

            mdxBuilder.Append(this.ComposeFromMdx(measureNamesForNonEmpty, groupByHierarchyNames, singleFilterExpression));

            resultMdxQuery = mdxBuilder.ToString();
            return null;
        }

        /// <summary>
        /// Builds the WHERE tuple from the slicer lists, one tuple position per list. A list with
        /// one member is written as that member, and a longer list is written as a braced set. For
        /// example, [[X]] and [[Y1], [Y2]] give "\r\nWHERE ([X], {[Y1], [Y2]})". A blank unique
        /// name is written as NULL, and an empty list is written as "{}".
        /// </summary>
        private static string ComposeWhereMdx(IEnumerable<IList<HierarchyMemberReference>> slicerExpressions)
        {
            StringBuilder whereMdx = new StringBuilder("\r\n");
            whereMdx.Append("WHERE (");
            bool firstSlicer = true;
            foreach (IList<HierarchyMemberReference> slicer in slicerExpressions)
            {
                if (firstSlicer)
                {
                    firstSlicer = false;
                }
                else
                {
                    whereMdx.Append(", ");
                }

                if (slicer.Count == 1)
                {
                    whereMdx.Append(string.IsNullOrWhiteSpace(slicer[0].UniqueName) ? "NULL" : slicer[0].UniqueName);
                }
                else
                {
                    whereMdx.Append('{');
                    bool firstTuple = true;
                    foreach (Identifier hierarchyMember in slicer)
                    {
                        if (firstTuple)
                        {
                            firstTuple = false;
                        }
                        else
                        {
                            whereMdx.Append(", ");
                        }

                        whereMdx.Append(string.IsNullOrWhiteSpace(hierarchyMember.UniqueName) ? "NULL" : hierarchyMember.UniqueName);
                    }

                    whereMdx.Append('}');
                }
            }

            whereMdx.Append(')');
            return whereMdx.ToString();
        }

        /// <summary>
        /// Returns true when the selected hierarchies that the filter does not reference could
        /// cross-multiply to more than uint.MaxValue (4294967295) rows. Every name in
        /// selectedHierarchies must be a key of selectedMaxLevels, or the indexer throws; the
        /// caller builds both from the same selection. Only levels of MdolapLevelMetadata type with
        /// a known LEVEL_CARDINALITY count.
        /// </summary>
        private static bool UseSubCubeLevelCardinalityCheck(SortedSet<string> selectedHierarchies, SortedSet<string> referencedHierarchies, Dictionary<string, HierarchyLevelDefinition> selectedMaxLevels)
        {
            // Any hierarchy not referenced means the need to do a CVMR.
            double product = 1;
            // The product is kept as a double so that large cardinalities cannot overflow an
            // integer. For example, 100000 × 50000 = 5e9, which exceeds 4294967295, so the method
            // returns true at the second hierarchy.
            foreach (string hierarchy in selectedHierarchies.Except(referencedHierarchies))
            {
                if (selectedMaxLevels[hierarchy] is MdolapLevelMetadata level)
                {
                    int levelCardinality = level.ExtendedProperties.GetIntegerValue("LEVEL_CARDINALITY", -1);

                    // unknown cardinality is skipped.
                    if (levelCardinality < 0)
                    {
                        continue;
                    }

                    // For each selected hierarchy not referenced, multiply up to see how big the result set will become.
                    product *= levelCardinality;

                    // Looks like we need to do the CVMR, forget the other cases.
                    if (product > uint.MaxValue)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void BuildMdxWithMemberSection(StringBuilder mdxBuilder, IList<Expression> filterExpressions)
        {
            // Each named member is translated against the measures, group-by hierarchies and
            // filter expressions and written as "  MEMBER <name> AS\r\n    <mdx>\r\n", following
            // the "WITH" line already written by BuildMdx.
            IList<string> measureNamesForNonEmpty = this.MeasureNamesForNonEmpty;
            IList<string> groupByHierarchyNames = this.GroupByHierarchyNames;
            MdxExpressionBuilder mdxExpressionBuilder = this.Environment.CreateExpressionBuilder();

            foreach (KeyValuePair<string, Expression> namedMdxMember in this.NamedMdxMembersMap)
            {
                string calculatedMemberName = namedMdxMember.Key;
                Expression measureExpression = namedMdxMember.Value;

                string measureMdx = mdxExpressionBuilder.Translate(measureExpression, measureNamesForNonEmpty, groupByHierarchyNames, filterExpressions);

                measureMdx = this.ComposeNamedMemberMdx(measureNamesForNonEmpty, measureMdx);

                mdxBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}MEMBER {2} AS{1}{0}{0}{3}{1}", "  ", "\r\n", this.OptimizeMeasureName(calculatedMemberName), measureMdx);
            }
        }

        private IList<string> ComputeNonEmpty(IList<string> measureNames)
        {
            // Works on a copy so that the caller's measure list is not changed.
            var nonEmpty = new List<string>(measureNames);

            // Calc measures does not have a count/sum in their expressions, which means
            // that they depend on at least one hierarchy.
            foreach (var kvp in this.CalculatedMembersDict)
            {
                var calculatedMemberName = kvp.Key;
                var expression = kvp.Value;

                // Ignore KEYOF calculated columns, even though they are technically calculated measures.
                if (expression is SqlFunctionCall functionCall && functionCall.Name.Equals("KEYOF", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Ignore when we know that this is a GROUP/ORDER BY expression.
                if (this.GroupByExpressions.Contains(expression))
                {
                    continue;
                }

                // If we can find the MDX expression
                // If it contains a hierarchy, but not measure, then we will consider
                // it non-empty at the "root" level.
                if (!this.NamedMdxMembersMap.TryGetValue(calculatedMemberName, out var value))
                {
                    continue;
                }

                SortedSet<string> referencedHierarchies = new SortedSet<string>();
                SortedSet<string> referencedMeasures = new SortedSet<string>();
                // A calculated member that references hierarchies but no measures would yield
                // values even for empty cells, so it is added to the non-empty test set. A member
                // that references any measure is left out, because the measures already on the
                // list cover it.
                CollectReferencedHierarchiesAndMeasures.AddTo(referencedHierarchies, referencedMeasures, value);

                if (referencedHierarchies.Count > 0 && referencedMeasures.Count == 0)
                {
                    nonEmpty.Add(kvp.Key);
                }
            }

            return nonEmpty;
        }

        /// <summary>
        /// The method retrieves slicer expressions and useSubCube flag.
        /// </summary>
        /// <param name="slicerExpressions">
        /// A List of IList{{string}} instances.
        /// </param>
        /// <param name="useSubCube">
        /// A <see cref="bool"/> pointer flagging to use subcube or not.
        /// </param>
        /// <param name="selectedHierarchyNames">
        /// The executed selected hierarchy names
        /// </param>
        /// <param name="originalWhereClauseExpression">
        /// The original where clause expression (as a subcube) of this filter expression. <br></br>
        /// It is used to construct the mdx axis expression in fallback cases.
        /// </param>
        /// <returns>
        /// A <see cref="DataAdapterMethodError"/> instance if the process fails, <b>null</b> otherwise
        /// </returns>
        // ReSharper disable NotAccessedVariable
        private DataAdapterMethodError HandleWhereClause(out IList<IList<HierarchyMemberReference>> slicerExpressions, out bool useSubCube, out SortedSet<string> selectedHierarchyNames, out Expression originalWhereClauseExpression)
        // ReSharper restore NotAccessedVariable
        {
            // Filled only by the aggregate set generation further down, which reports a level
            // number per filtered hierarchy.
            IDictionary<string, int> filterLevelNumbers = null;
            selectedHierarchyNames = new SortedSet<string>();
            // With no WHERE clause there are no slicers and no sub-cube, and
            // selectedHierarchyNames stays empty.
            if (this.WhereClauseExpression == null)
            {
                useSubCube = false;
                originalWhereClauseExpression = null;
                slicerExpressions = new List<IList<HierarchyMemberReference>>();
                return null;
            }

            // A constant filter needs no MDX. False marks the result empty; true sets useSubCube
            // with no filter, which BuildMdx turns into a plain FROM of the cube.
            Expression filter = this.SqlQueryTranslator.Translate(this.WhereClauseExpression, this.Environment);
            TruthValue truthValue = filter as TruthValue;
            if (truthValue != null)
            {
                if (!truthValue.Value)
                {
                    this.EmptyResult = true;
                }

                originalWhereClauseExpression = null;
                slicerExpressions = new List<IList<HierarchyMemberReference>>();
                useSubCube = true;
                return null;
            }

            NotExpression notExpression = filter as NotExpression;
            // A negated IS NULL is treated as no filter at all: no slicers, no sub-select and no
            // sub-cube expression.
            if (notExpression != null && notExpression.Expression is IsNullExpression)
            {
                originalWhereClauseExpression = null;
                slicerExpressions = new List<IList<HierarchyMemberReference>>();
                useSubCube = false;
                return null;
            }

            try
            {
                // The selected hierarchy unique names, sorted, are compared below against the
                // hierarchies the filter references.
                selectedHierarchyNames = new SortedSet<string>(this.SelectedHierarchiesWithLevels.Select(keyValuePair => keyValuePair.Key.UniqueIdentifier));
                var measureNamesForNonEmpty = new SortedSet<string>();
                var whereReferencedHierarchyNames = new SortedSet<string>();
                CollectReferencedHierarchiesAndMeasures.AddTo(measureNamesForNonEmpty, whereReferencedHierarchyNames, filter);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("SSAS: AGGREGATE input expression:" + "\r\n" +
                                 QueryVisitorDebugger.Debug(filter));
                }

                // The generator writes the field directly. Failure returns the sub-cube generation
                // error, and the out values are set to their empty states first because C#
                // requires out parameters to be assigned on every return.
                if (!SubCubeGenerator.TryGenerate(filter, out this.subCubeWhereClauseExpression, out var emptyResult))
                {
                    originalWhereClauseExpression = null;
                    slicerExpressions = new List<IList<HierarchyMemberReference>>();
                    useSubCube = false;
                    return MdxTranslator.CreateSubCubeGenerationError();
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("SSAS: AGGREGATE Output SubCubeExpression:" + "\r\n" + SubCubeExpressionDebugger.ToString(this.subCubeWhereClauseExpression));
                }

                // If no answer could be given by considering the WHERE clause in isolation
                // (e.g. it selects nothing - like [Col ... in ("ueuaua")]), we must invalidate
                // the aggregated expression into an empty subCube expression.
                if (emptyResult)
                {
                    // useSubCube is set here too, but BuildMdx returns its empty query before
                    // reaching FROM whenever EmptyResult is true.
                    this.EmptyResult = true;
                    originalWhereClauseExpression = new SetLiteral();
                    slicerExpressions = new List<IList<HierarchyMemberReference>>();
                    useSubCube = true;
                    return null;
                }

                // Maps each selected hierarchy's unique name to the deepest level selected on it;
                // both the cardinality checks and the level comparisons below read from this map.
                Dictionary<string, HierarchyLevelDefinition> selectedMaxLevels = new Dictionary<string, HierarchyLevelDefinition>();
                foreach (KeyValuePair<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> keyValuePair in this.SelectedHierarchiesWithLevels)
                {
                    selectedMaxLevels[keyValuePair.Key.UniqueIdentifier] = keyValuePair.Value.Max;
                }

                // Generated before ExtractSlicers replaces the field, so it reflects the whole
                // filter. BuildMdx uses it for the WITH members and the FROM sub-select.
                originalWhereClauseExpression = SubCubeAxisExpressionVisitor.GenerateExpression(this.subCubeWhereClauseExpression, this.SelectedHierarchiesWithLevels, UsedLevelsVisitor.Compute(this.subCubeWhereClauseExpression), this.Environment);

                SubCubeSimpleMultiHierarchyAndExpression andExpression = this.subCubeWhereClauseExpression as SubCubeSimpleMultiHierarchyAndExpression;
                if (andExpression != null)
                {
                    // Moves the operands it can into slicers and keeps the rest as the new
                    // sub-cube expression.
                    this.subCubeWhereClauseExpression = this.ExtractSlicers(andExpression, selectedHierarchyNames, whereReferencedHierarchyNames, this.allowSetsInWhereClause, out slicerExpressions);

                    if (this.subCubeWhereClauseExpression is SubCubeSimpleMultiHierarchyAndExpression optimizedSimpleAndSSAS)
                    {
                        // Collects, per hierarchy, the union of filtered members. Each operand
                        // must be a ground single-hierarchy conjunction with exactly one level
                        // operand that is not negated. That operand must lie on a selected
                        // hierarchy at a level no deeper than the deepest selected level. The
                        // first operand that breaks any of these rules sets the map to null and
                        // stops the loop.
                        Dictionary<HierarchyDefinition, SortedSet<HierarchyMemberReference>> memberSet = new Dictionary<HierarchyDefinition, SortedSet<HierarchyMemberReference>>();
                        foreach (SubCubeExpression operand in optimizedSimpleAndSSAS.Operands)
                        {
                            // In the SSAS optimized filter we know that the levels left of '=' have no
                            // delimiter. We also know that all of them are ==, and that they are disjunct.
                            // This means that we can piggy-back the hierarchy compressions done on
                            // SubCubeExpression into a single filter expression that denotes
                            // the whole hierarchy.
                            SubCubeGroundSingleHierarchyAndExpression subCubeGroundSingleHierarchyAndExpression = operand as SubCubeGroundSingleHierarchyAndExpression;
                            if (subCubeGroundSingleHierarchyAndExpression == null || subCubeGroundSingleHierarchyAndExpression.Operands.Count != 1)
                            {
                                memberSet = null;
                                break;
                            }

                            InHierarchyLevelMembersExpression levelMembers = subCubeGroundSingleHierarchyAndExpression.Operands.Values.ElementAt(0);
                            HierarchyDefinition hierarchyDefinition = levelMembers.Left.Level.ParentHierarchy;
                            // For example, with levels 1 to 2 selected on a hierarchy, a filter on
                            // level 3 fails this test (2 < 3), so the axis cannot carry that
                            // filter directly.
                            if (levelMembers.Negated || !this.SelectedHierarchiesWithLevels.TryGetValue(hierarchyDefinition, out OrderedHierarchyLevelDefinitionsCollection selectedLevels) || selectedLevels.Max.LevelNumber < levelMembers.Left.LevelNumber)
                            {
                                memberSet = null;
                                break;
                            }

                            if (!memberSet.TryGetValue(hierarchyDefinition, out SortedSet<HierarchyMemberReference> currentMembers))
                            {
                                currentMembers = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter());
                                memberSet[hierarchyDefinition] = currentMembers;
                            }

                            currentMembers.UnionWith(levelMembers.Right);
                        }

                        // When every operand qualified, the filter sits on the selected levels as
                        // plain member lists. The only remaining reason for a sub-select is a
                        // large crossjoin of the selected hierarchies the filter does not touch.
                        // Returning here skips the depth check below.
                        if (memberSet != null && memberSet.Count != 0)
                        {
                            SortedSet<string> selectedFilterHierarchyNames = new SortedSet<string>();
                            foreach (HierarchyDefinition hierarchyDefinition in memberSet.Keys)
                            {
                                selectedFilterHierarchyNames.Add(hierarchyDefinition.UniqueIdentifier);
                            }

                            useSubCube = UseSubCubeLevelCardinalityCheck(selectedHierarchyNames, selectedFilterHierarchyNames, selectedMaxLevels);

                            if (useSubCube)
                            {
                                // When the sub-select is used the whole filter is already in FROM,
                                // so slicers are dropped rather than applied twice.
                                slicerExpressions.Clear();
                            }

                            return null;
                        }
                    }
                }
                else
                {
                    SubCubeMultiHierarchyOrExpression optimizedOrSSAS = this.subCubeWhereClauseExpression as SubCubeMultiHierarchyOrExpression;
                    if (optimizedOrSSAS != null)
                    {
                        this.subCubeWhereClauseExpression = this.ExtractSlicers(optimizedOrSSAS, selectedHierarchyNames, whereReferencedHierarchyNames, this.allowSetsInWhereClause, out slicerExpressions);
                    }
                    else if (this.subCubeWhereClauseExpression.Type.IsSingleHierarchy)
                    {
                        slicerExpressions = new List<IList<HierarchyMemberReference>>();
                        // A null result means the whole single-hierarchy filter became one slicer
                        // set. That hierarchy is then removed from the referenced names, since the
                        // WHERE tuple now handles it.
                        this.subCubeWhereClauseExpression = this.ExtractSlicersForSingleHierarchy(this.subCubeWhereClauseExpression, selectedHierarchyNames, this.allowSetsInWhereClause, out string uniqueName, out IList<HierarchyMemberReference> filterSets);

                        if (this.subCubeWhereClauseExpression == null)
                        {
                            slicerExpressions.Add(filterSets);
                            whereReferencedHierarchyNames.Remove(uniqueName);
                        }
                        else if (this.subCubeWhereClauseExpression is SubCubeGroundSingleHierarchyAndExpression optimizedAndSSAS
                            && this.SelectedHierarchiesWithLevels.TryGetValue(optimizedAndSSAS.Type.First(), out OrderedHierarchyLevelDefinitionsCollection selectedLevels))
                        {
                            // No sub-select is needed when every remaining level operand is
                            // non-negated and no deeper than the deepest selected level on that
                            // hierarchy. Any slicers gathered above are kept for the WHERE clause.
                            bool skipBrackets = true;
                            foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> keyValuePair in optimizedAndSSAS.Operands)
                            {
                                InHierarchyLevelMembersExpression levelMembers = keyValuePair.Value;
                                if (levelMembers.Negated || selectedLevels.Max.LevelNumber < levelMembers.Left.LevelNumber)
                                {
                                    skipBrackets = false;
                                }
                            }

                            if (skipBrackets)
                            {
                                useSubCube = false;

                                return null;
                            }
                        }
                    }
                    else
                    {
                        // Other filter shapes yield no slicers, and the decision falls to the
                        // checks below.
                        slicerExpressions = new List<IList<HierarchyMemberReference>>();
                    }
                }

                // Nothing is left after slicer extraction, so the WHERE tuple alone applies the
                // filter.
                if (this.subCubeWhereClauseExpression == null)
                {
                    useSubCube = false;
                    return null;
                }

                // Check the depth of the filter.
                var usedLevels = UsedLevelsVisitor.Compute(this.subCubeWhereClauseExpression);
                // Builds the filter as an aggregate set, both to bound its depth and to learn the
                // level number it reaches on each hierarchy.
                var aggregateSetExpressionVisitor = new AggregateSetExpressionVisitor(this.Environment, false, selectedHierarchyNames, this.SelectedHierarchiesWithLevels, usedLevels);
                Expression filterForCVMR = aggregateSetExpressionVisitor.GenerateExpression(this.subCubeWhereClauseExpression, out filterLevelNumbers);

                if (!MdxExpressionComplexityCalculator.IsWithinDepthLimit(filterForCVMR, this.Environment.ExpressionTreeDepthLimit))
                {
                    originalWhereClauseExpression = null;
                    slicerExpressions = new List<IList<HierarchyMemberReference>>();
                    useSubCube = false;
                    return DataAdapterMethodError.CreateQueryTransformationComplexityError();
                }

                // filterReferenced collects the selected hierarchy names. Filtering is incomplete
                // as soon as the filter reaches a level deeper than the deepest selected one on
                // the same hierarchy, e.g. a filter level of 3 against a selected maximum of 2.
                var filterReferenced = new SortedSet<string>();
                var selectedNotReferenced = new SortedSet<string>(usedLevels.Keys);
                bool incompleteFiltering = false;

                foreach (var kvp in selectedMaxLevels)
                {
                    filterReferenced.Add(kvp.Key);
                    if (filterLevelNumbers.TryGetValue(kvp.Key, out int value) && value > kvp.Value.LevelNumber)
                    {
                        incompleteFiltering = true;
                        break;
                    }
                }

                // If any column in the where clause is lost (e.g. factorized away) or we have
                // referenced a higher level in the where clause, then we need subcube unless
                // the selected hierarchies are all at their max depth && all referenced in the where clause.
                incompleteFiltering |= !selectedNotReferenced.IsSubsetOf(filterReferenced);

                if (!incompleteFiltering)
                {
                    // Even with complete filtering, a sub-select is used when any filtered
                    // hierarchy uses more than one level, or when the selected maximum level is
                    // not the hierarchy's deepest level, or when the filter's single level differs
                    // from it.
                    useSubCube = false;
                    // Still check for aggregation of big hierarchies.
                    foreach (var kvp in usedLevels)
                    {
                        HierarchyLevelDefinition selectedMaxLevel = selectedMaxLevels[kvp.Key];

                        int selectedLevelNumber = selectedMaxLevel.LevelNumber;
                        int usedLevelNumber = selectedMaxLevel.ParentHierarchy.Levels.Max.LevelNumber;

                        // Usage of non-max level || selected max level and max level is different
                        if (kvp.Value.Count != 1 || (selectedLevelNumber != usedLevelNumber || selectedLevelNumber != kvp.Value.First().LevelNumber))
                        {
                            useSubCube = true;
                            break;
                        }
                    }

                    // This repeats the cardinality test of UseSubCubeLevelCardinalityCheck for
                    // selected hierarchies the filter does not use. It breaks at the first product
                    // above uint.MaxValue, with unknown (negative) cardinalities skipped. For
                    // example, cardinalities 70000 and 70000 give 4.9e9, which is above the limit,
                    // so the sub-select is used.
                    double product = 1;
                    foreach (string hierarchy in filterReferenced.Except(selectedNotReferenced))
                    {
                        if (selectedMaxLevels[hierarchy] is MdolapLevelMetadata level)
                        {
                            int levelCardinality = level.ExtendedProperties.GetIntegerValue("LEVEL_CARDINALITY", -1);

                            // negative cardinality info -> unknown, skipped.
                            if (levelCardinality < 0)
                            {
                                continue;
                            }

                            product *= levelCardinality;
                            if (product > uint.MaxValue)
                            {
                                useSubCube = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    useSubCube = true;
                }

                if (useSubCube)
                {
                    // With the filter moved into the FROM sub-select, any slicers would duplicate
                    // it, so they are discarded.
                    slicerExpressions.Clear();
                }
            }
            catch (ComplexityException)
            {
                // Any complexity failure during generation or extraction becomes the query
                // complexity error, with the out values reset to their empty states.
                originalWhereClauseExpression = null;
                slicerExpressions = new List<IList<HierarchyMemberReference>>();
                useSubCube = false;
                return DataAdapterMethodError.CreateQueryTransformationComplexityError();
            }

            return null;
        }

        /// <summary>
        /// Turns the sub-cube into a set expression, translates it, and keeps only non-empty tuples
        /// when there are measures to test. GENERATE then projects each filter tuple onto the
        /// group-by hierarchies. For example, group-by names [H1] and [H2] give
        /// "GENERATE(&lt;set&gt;, {([H1].CURRENTMEMBER, [H2].CURRENTMEMBER)})", wrapped in
        /// HIERARCHIZE with POST when post-order is requested.
        /// </summary>
        private StringBuilder GenerateAxisExpressionFallback(SubCubeExpression subCubeExpression, IList<string> measureNamesForNonEmpty, IList<string> groupByHierarchyNames)
        {
            Expression whereClauseExpression = SubCubeAxisExpressionVisitor.GenerateExpression(subCubeExpression, this.SelectedHierarchiesWithLevels, UsedLevelsVisitor.Compute(subCubeExpression), this.Environment);

            string mdx = this.Environment.CreateExpressionBuilder().Translate(whereClauseExpression, measureNamesForNonEmpty, groupByHierarchyNames, null);

            if (measureNamesForNonEmpty.Any())
            {
                mdx = string.Format(CultureInfo.InvariantCulture, "NONEMPTY({0}, {{{1}}})", mdx, string.Join(", ", measureNamesForNonEmpty));
            }

            var list = new List<string>(groupByHierarchyNames.Select(hierarchyName => hierarchyName + ".CURRENTMEMBER"));
            mdx = string.Format(CultureInfo.InvariantCulture, "GENERATE({0}, {{({1})}})", mdx, string.Join(", ", list));

            return new StringBuilder(string.Format(CultureInfo.InvariantCulture, "{0}HIERARCHIZE({1}{2})", "  ", mdx, this.IsHierarchizePostOrder ? ", POST" : string.Empty));
        }

        private string ComposeFromMdx(IList<string> measureNamesForNonEmpty, IList<string> groupByHierarchyNames, Expression filterExpression)
        {
            // With a filter the result is "\r\nFROM\r\n(\r\n  SELECT\r\n    <filter mdx> ON 0\r\n
            // FROM <cube>\r\n)", a sub-select that restricts the cube before the outer axes are
            // evaluated; without one it is "\r\nFROM <cube>".
            StringBuilder fromMdx = new StringBuilder("\r\n");
            fromMdx.Append("FROM");

            if (filterExpression != null)
            {
                string mdx = this.Environment.CreateExpressionBuilder().Translate(filterExpression, measureNamesForNonEmpty, groupByHierarchyNames, null);
                fromMdx.AppendFormat(CultureInfo.InvariantCulture, "\r\n(\r\n{0}SELECT\r\n{0}{0}{1} ON 0\r\n{0}FROM {2}\r\n)", "  ", string.Join(" * ", mdx), this.metadata.SafeCubeName);
            }
            else
            {
                fromMdx.Append(" " + this.metadata.SafeCubeName);
            }

            return fromMdx.ToString();
        }

        private string ComposeCountMdx(IList<string> measureNamesForNonEmpty, IList<string> groupByHierarchyNames, IList<Expression> filterExpressions)
        {
            // Stays null when no hierarchies are selected. With neither selected hierarchies nor
            // filters, the result is "COUNT()".
            string groupByExpression = null;
            if (this.SelectedHierarchiesWithLevels.Any())
            {
                IList<string> groupByExpressions = this.GroupByExpressionsForCubeAxis;
                // Reuses the NONEMPTY-wrapped group-by crossjoin from the data query, with its
                // two-space indent, so both queries count the same tuple set.
                groupByExpression = this.ComposeGroupByAxisBuilder("  ", measureNamesForNonEmpty, groupByExpressions).ToString();
            }

            if (filterExpressions.Any())
            {
                MdxExpressionBuilder mdxExpressionBuilder = this.Environment.CreateExpressionBuilder();

                // Each filter set is crossjoined ahead of the group-by set. For example, filter F
                // and group-by G give "COUNT(F *   G)", where the extra spaces come from the
                // indent.
                var filterExpressionMdxList = new List<string>(filterExpressions.Select(x => mdxExpressionBuilder.Translate(x, measureNamesForNonEmpty, groupByHierarchyNames, null)));
                if (!string.IsNullOrWhiteSpace(groupByExpression))
                {
                    filterExpressionMdxList.Add(groupByExpression);
                }

                groupByExpression = string.Join(" * ", filterExpressionMdxList);
            }

            return string.Format(CultureInfo.InvariantCulture, "COUNT({0})", groupByExpression);
        }

        private DataAdapterMethodError AddFilterExpressions(ICollection<Expression> filterExpressions)
        {
            // Mirrors the opening checks of HandleWhereClause. A constant or negated IS NULL
            // filter adds no expression, and constant false also marks the result empty.
            Expression filter = this.SqlQueryTranslator.Translate(this.WhereClauseExpression, this.Environment);
            TruthValue truthValue = filter as TruthValue;
            if (truthValue != null)
            {
                if (!truthValue.Value)
                {
                    this.EmptyResult = true;
                }

                return null;
            }

            NotExpression notExpression = filter as NotExpression;
            if (notExpression != null && notExpression.Expression is IsNullExpression)
            {
                return null;
            }

            try
            {
                if (SubCubeGenerator.TryGenerate(filter, out SubCubeExpression whereSubCubeExpression, out bool emptyResult))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("SSAS: FILTER Output SubCubeExpression:" + "\r\n" + SubCubeExpressionDebugger.ToString(whereSubCubeExpression));
                    }

                    // An empty generated result adds an empty set as the filter, so the count is
                    // taken over nothing.
                    if (emptyResult)
                    {
                        this.EmptyResult = true;
                        filterExpressions.Add(new SetLiteral());
                    }
                    else
                    {
                        // The expression is added before its depth is checked, but the count query
                        // is not built when the check fails, because the error is returned.
                        Expression filterForCVMR = SubCubeAxisExpressionVisitor.GenerateExpression(whereSubCubeExpression, this.SelectedHierarchiesWithLevels, UsedLevelsVisitor.Compute(whereSubCubeExpression), this.Environment);
                        filterExpressions.Add(filterForCVMR);

                        if (!MdxExpressionComplexityCalculator.IsWithinDepthLimit(filterForCVMR, this.Environment.ExpressionTreeDepthLimit))
                        {
                            return DataAdapterMethodError.CreateQueryTransformationComplexityError();
                        }
                    }
                }
                else
                {
                    return MdxTranslator.CreateSubCubeGenerationError();
                }
            }
            catch (ComplexityException)
            {
                // A complexity failure while generating the sub-cube or the filter set is reported
                // as the query complexity error instead of propagating.
                return DataAdapterMethodError.CreateQueryTransformationComplexityError();
            }

            return null;
        }
    }
}
