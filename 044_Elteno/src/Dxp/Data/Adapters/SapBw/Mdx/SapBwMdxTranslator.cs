/*
 * Turns a translated query (selected columns, levels, a where clause and parameters) into MDX text
 * for a BW cube, replacing several steps of DefaultMdxTranslator. Visit(SqlParameterCollection)
 * stores the parameters and attaches value display formats; BuildMdx and BuildCountMdx must come
 * after it, since the variables and dimension properties are read from that state. Both builders
 * start with CreateLists, which converts the where clause into a sub-cube expression held in a
 * field. CreateLists also moves parts of that filter into WHERE slicers and may rewrite measures
 * into AGGREGATE members. The axis builders then read that field to filter the hierarchy axis, and
 * may set it to null when its hierarchy is not selected. The output is the WITH section, the
 * measures axis, the hierarchy axis, FROM/WHERE and a SAP VARIABLES block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw.Mdx
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    /// <summary>
    /// MDX translator for SAP BW
    /// </summary>
    internal class SapBwMdxTranslator : DefaultMdxTranslator
    {
        /// <summary>
        /// Shared by all instances; it logs the intermediate filter expressions at debug level and
        /// reports errors from value display format creation.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwMdxTranslator));

        /// <summary>
        /// The same object passed to the base constructor, kept under its concrete type so that
        /// IsQuery, SafeCubeName, Variables and LookUpMeasure can be reached.
        /// </summary>
        private readonly SapBwMetadata metadata;
        /// <summary>
        /// Set by CreateLists from the where clause, then narrowed after slicers are extracted. It
        /// is read by every axis builder, which may also reset it to null to drop a filter that
        /// touches no selected hierarchy.
        /// </summary>
        private SubCubeExpression subCubeWhereClauseExpression;
        /// <summary>
        /// Remains null until Visit(SqlParameterCollection) runs; ComposeSapVariablesMdx then
        /// passes null values to every variable.
        /// </summary>
        private SqlParameterCollection namedParameters;

        /// <summary>
        /// Creates an instance of <see cref="SapBwMdxTranslator"/> providing an optional parameter whether the textual SAP BW
        /// sections formulas should be enclosed in quotes in the composed MDX or not.
        /// </summary>
        /// <param name="metadata">
        /// The SAP BW metadata in which the MDX translator will locate referenced measures and dimensions 
        /// and from which it will read information about cube catalog and name.
        /// </param>
        /// <param name="putWithSectionFormulasInQuotes">
        /// If this parameter is set to <c>true</c> then all the generated MDX textual formulas in the WITH section
        /// of the SAP BW MDX query will be surrounded with quotes (this corresponds to the SAP recommended style).
        /// Otherwise if this argument is set to <c>false</c> then all the generated MDX textual formulas in the WITH
        /// section of the SAP BW MDX query will not be surrounded with any quotes.
        /// </param>
        public SapBwMdxTranslator(SapBwMetadata metadata, bool putWithSectionFormulasInQuotes)
            : base(metadata, putWithSectionFormulasInQuotes)
        {
            // The typed copy and the base class refer to the same metadata instance.
            this.metadata = metadata;
        }

        ///<summary>
        /// Prepares the visitor to visit a collection of parameters.
        ///</summary>
        ///<param name="parameters">The collection of parameters to visit</param>
        public override void Visit(SqlParameterCollection parameters)
        {
            // Stored before the early return below, so variable values still reach the SAP
            // VARIABLES block even when there are no user-defined column attributes.
            namedParameters = parameters;
            IDictionary<string, ReadOnlyAttributes> columnAttributes;
            // Without user-defined column attributes, no value display format is applied and
            // dimensionPropertiesIdentifiers stays empty.
            if (!parameters.TryGetUserDefinedColumnAttributes(out columnAttributes))
            {
                return;
            }

            // SelectedColumns must already be filled when parameters are visited, otherwise no
            // display option can be attached.
            foreach (var selectedColumn in SelectedColumns)
            {
                var sapBwMdxResultsColumnFormat = selectedColumn.MdxResultsColumnFormat as SapBwMdxResultsColumnFormat;
                ReadOnlyAttributes attributes;
                string displayOptionString;
                // A display option applies only to columns whose format is the BW-specific format,
                // and only when that column's attributes contain a "ValueDisplayOption" entry. Any
                // other column is left unchanged.
                if (null != sapBwMdxResultsColumnFormat &&
                    columnAttributes.TryGetValue(selectedColumn.ColumnName, out attributes) &&
                    attributes.TryGetValue("ValueDisplayOption", out displayOptionString))
                {
                    string warningOutput;
                    var valueDisplayFormat = ValueDisplayFormat.Create(displayOptionString, metadata, Logger,
                                                                       prefixErrorMessage: true, errorMessage: out warningOutput);
                    // if there is a warning, that means the applied display option needs a feature
                    // which is not available. We should throw an explanatory exception.
                    if (!string.IsNullOrEmpty(warningOutput))
                    {
                        throw new NotSupportedException(warningOutput);
                    }

                    // The identifiers collected here later appear after MEMBER_CAPTION and
                    // MEMBER_UNIQUE_NAME in every DIMENSION PROPERTIES clause, so the server
                    // returns the properties the display format reads.
                    valueDisplayFormat.AddDimensionPropertyIdentifiersTo(dimensionPropertiesIdentifiers);
                    sapBwMdxResultsColumnFormat.SetValueDisplayFormat(valueDisplayFormat);
                }
            }
        }

        /// <summary>
        /// A sorted set, so an identifier requested by several columns is listed once, and the
        /// clause text is in a stable order.
        /// </summary>
        private readonly SortedSet<string> dimensionPropertiesIdentifiers = new SortedSet<string>();

        /// <summary>
        /// Creates the axis set visitor.
        /// </summary>
        /// <returns>The axis set visitor.</returns>
        protected override AxisSetVisitor CreateAxisSetVisitor()
        {
            return new AxisSetVisitor(true);
        }

        /// <summary>
        /// Overriding the base method so that NON_EMPTY is used differently on axis-0 when there are named explicit measures.
        /// </summary>
        /// <param name="measureNamesForNonEmpty">The measure names for non empty.</param>
        /// <param name="measureMdx">The measure mdx.</param>
        /// <returns></returns>
        protected override string ComposeNamedMemberMdx(IList<string> measureNamesForNonEmpty, string measureMdx)
        {
            // With no measures to guard, the member formula is returned unchanged.
            if (!measureNamesForNonEmpty.Any())
            {
                return measureMdx;
            }
            else
            {
                // Returns NULL when every listed measure is empty, so NON EMPTY can drop such
                // tuples. For example, ["[M].[A]","[M].[B]"] with formula F gives
                // "IIF(ISEMPTY([M].[A]) AND ISEMPTY([M].[B]), NULL, F)".
                return string.Format(CultureInfo.InvariantCulture, "IIF({0}, NULL, {1})",
                    string.Join(" AND ", measureNamesForNonEmpty.Select(m => "ISEMPTY(" + m + ")")), measureMdx);
            }
        }

        /// <summary>
        /// Overriding the base method so that NON EMPTY differently when there are no named measures.
        /// </summary>
        /// <param name="indent">The indentation for the composed MDX.</param>
        /// <param name="measureNamesForNonEmpty">The measure names for non empty.</param>
        /// <param name="groupByExpressions">The group by expressions.</param>
        /// <returns>A string builder containing the composed MDX expression</returns>
        protected override StringBuilder ComposeGroupByAxisBuilder(string indent,
            IList<string> measureNamesForNonEmpty, IEnumerable<string> groupByExpressions)
        {
            // Left fold over the group-by sets: A, B, C becomes "CROSSJOIN(CROSSJOIN(A, B), C)".
            // Aggregate without a seed throws InvalidOperationException on an empty sequence, so
            // at least one expression is required.
            var groupByExpressionsSet = groupByExpressions.Aggregate((g1, g2) => string.Format(CultureInfo.InvariantCulture, "CROSSJOIN({0}, {1})", g1, g2));

            // The sub-cube filter is reapplied on the axis as a FILTER over the cross join. When
            // the field is null, the plain cross join is used.
            if (null != subCubeWhereClauseExpression)
            {
                var whereClauseExpression = AxisFilterConditionVisitor.GenerateExpression(
                    subCubeWhereClauseExpression, this.SelectedHierarchiesWithLevels);
                // check for explicit true, otherwise add a filter

                var constant = whereClauseExpression as TruthValue;
                // A constant condition needs no FILTER: true leaves the set unchanged, and false
                // marks the result empty and uses the empty set "{}".
                if (null != constant)
                {
                    if (!constant.Value)
                    {
                        this.EmptyResult = true;
                        groupByExpressionsSet = "{}";
                    }
                }
                else
                {
                    // The condition is translated with the non-empty measure names, so measure
                    // references inside the filter follow the same rules as the WITH members.
                    var filterExpression = Environment.CreateExpressionBuilder().Translate(whereClauseExpression,
                        measureNamesForNonEmpty, this.GroupByHierarchyNames, null);
                    groupByExpressionsSet = string.Format(CultureInfo.InvariantCulture,
                        "FILTER({0}, {1})", groupByExpressionsSet, filterExpression);
                }
            }

            string[] selectedHierarchyNamesArray;
            bool columnOutputOrderIsDifferent;
            // Fills the hierarchy names in output order and reports whether the requested column
            // order differs from the level-based order. That flag selects the axis shape below.
            this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchyNamesArray, out columnOutputOrderIsDifferent);

            // The generated MDX contains an extra GENERATE construct
            // in order to enforce the correct order of the attribute columns
            // if two or more hierarchies are selected (without the extra GENERATE
            // it would be arbitrary). This GENERATE construct adds additional members
            // in some scenarios though, so we don't use it if users specify
            // that the order of the results set should not be based on levels.
            if (columnOutputOrderIsDifferent || (selectedHierarchyNamesArray.Length < 2))
            {
                // Simple shape, for example "  NON EMPTY HIERARCHIZE(DISTINCT(set), POST)
                // DIMENSION PROPERTIES MEMBER_CAPTION, MEMBER_UNIQUE_NAME". The ", POST" part
                // appears only when IsHierarchizePostOrder is set.
                return new StringBuilder(
                    string.Format(CultureInfo.InvariantCulture, "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) {4}",
                                  indent, OptionalNonEmptyPrefix(measureNamesForNonEmpty), groupByExpressionsSet,
                                  IsHierarchizePostOrder ? ", POST" : string.Empty, DimensionPropertiesMdxClause()));
            }

            // With hierarchies [A] and [B], each tuple is regenerated as
            // {([A].CURRENTMEMBER,[B].CURRENTMEMBER)}. In the format string, "{{" and "}}" yield
            // literal braces around the tuple.
            return new StringBuilder(
                string.Format(CultureInfo.InvariantCulture, "{0}{1}HIERARCHIZE(GENERATE(DISTINCT({2})," +
                              " {{({3})}}){4}) {5}",
                              indent, OptionalNonEmptyPrefix(measureNamesForNonEmpty),
                              groupByExpressionsSet,
                              string.Join(",", selectedHierarchyNamesArray.Select(hierarchyName => hierarchyName + ".CURRENTMEMBER")),
                              IsHierarchizePostOrder ? ", POST" : string.Empty, DimensionPropertiesMdxClause()));

        }

        /// <summary>
        /// Composes the MDX for retrieving the hierarchy members residing in the subtree specified by the min and max levels.
        /// </summary>
        /// <param name="minLevel">The minimum level.</param>
        /// <param name="maxLevel">The maximum level.</param>
        /// <returns></returns>
        protected override string ComposeDescendantsMdx(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel)
        {
            // A level pair 1 and 3 of a hierarchy yields "DESCENDANTS(<level-1 id>.MEMBERS,
            // <level-3 group-by name>, <leaves flag>)", which keeps the members between the two
            // levels that the flag selects.
            return string.Format(CultureInfo.InvariantCulture, "DESCENDANTS({0}.MEMBERS, {1}, {2})", minLevel.UniqueIdentifier, maxLevel.MdxGroupByLevelName, Flag.Leaves);
        }

        /// <summary>
        /// Method responsible for building a SAP BW results format for a given SQLColumnReference.
        /// </summary>
        /// <param name="columnName">The name of the result column.</param>
        /// <param name="sqlColumnReference">Column reference from which to take as well as build a SAP BW results format.
        /// </param>
        /// <param name="isCalculatedMemberInWithSection">A flag indicating whether our result integer Id will
        /// match one of the calculatedMemberNames passed.</param>
        protected override MdxResultsColumnFormat ComposeMdxResultsColumnFormat(string columnName,
            SqlColumnReference sqlColumnReference, bool isCalculatedMemberInWithSection)
        {
            // for SAP we always use MDX identifiers in the WITH section so that
            // calculated members which reference other calculated measures will be resolvable by SAP BW Server.
            return base.ComposeMdxResultsColumnFormat(columnName, sqlColumnReference, false);
        }

        /// <summary>
        /// Should return MDX or other results columns for the given level.
        /// </summary>
        /// <param name="columnName">The the normalized name of the result column.</param>
        /// <returns></returns>
        protected override MdxResultsColumnFormat CreateLevelMdxResultsColumns(string columnName)
        {
            // For column "[Cust].[Region]" the caption is read from
            // "[Cust].[Region].[MEMBER_CAPTION]" and the unique name from
            // "[Cust].[Region].[MEMBER_UNIQUE_NAME]". Both properties are requested by
            // DimensionPropertiesMdxClause.
            return new SapBwMdxResultsColumnFormat(columnName + ".[MEMBER_CAPTION]", columnName + ".[MEMBER_UNIQUE_NAME]");
        }

        /// <summary>
        /// Creates MDX for Axis expression that has a specific level and returns all members
        /// of that level (e.g. HierarchyUniqueName.MEMBERS).
        /// </summary>
        /// <param name="level">The level on axis.</param>
        /// <returns></returns>
        protected override string CreateAxisLevelMembersExpression(HierarchyLevelDefinition level)
        {
            // For example "[Time].[Year]" becomes "[Time].[Year].MEMBERS".
            // CreateSelectedHierarchiesAxisSet uses it when a hierarchy's minimum and maximum
            // selected levels are the same.
            return level.UniqueIdentifier + ".MEMBERS";
        }

        /// <summary>
        /// Creates a member expression that contains all leaves of a given set of levels.
        /// </summary>
        /// <param name="minLevel">The lowermost level of interest.</param>
        /// <param name="maxLevel">The uppermost level of interest.</param>
        /// <returns>A member expression that contains all leaves of a given set of levels.</returns>
        protected override Expression CreateLeavesExpressions(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel)
        {
            // The expression-tree form of ComposeDescendantsMdx: DESCENDANTS(minLevel.MEMBERS,
            // maxLevel, leaves flag), for callers that keep building expressions rather than text.
            return new FunctionCall("DESCENDANTS", new List<Expression> { new DotExpression(new LevelReference(minLevel), new Property("MEMBERS")), new LevelReference(maxLevel), Flag.Leaves });
        }

        /// <summary>
        /// Builds the MDX query out of the added column information.
        /// </summary>
        /// <param name="resultMdxQuery">An output parameter of the build MDX query.
        /// in case of error this out parameter would be null.
        /// </param>
        /// <returns>
        /// DataAdapterMethodError in case any errors occur while building the MDX query, null otherwise.
        /// </returns>
        protected override DataAdapterMethodError BuildMdx(out string resultMdxQuery)
        {
            // Assigned first so that every early error return leaves the out parameter null.
            resultMdxQuery = null;

            StringBuilder mdxResult = new StringBuilder("\r\n");
            var axisSets = new List<StringBuilder>();

            // Runs before CreateLists, so calculated members are adjusted before slicers and
            // AGGREGATE members are derived.
            FixCalculatedMembers(CalculatedMembersDict, OrderedMeasureNamesForCubeAxis);

            IList<HierarchyMemberReference> slicerExpressions;
            List<string> namedMembersOutputOrder;
            IList<string> measureNamesForNonEmpty;
            IEnumerable<string> measureNamesForCubeAxis;
            SortedSet<string> selectedHierarchyNames;

            // Besides filling the out lists, CreateLists sets subCubeWhereClauseExpression and
            // EmptyResult and may add AGGREGATE members to NamedMdxMembersMap. Every later step
            // depends on that state.
            var result = CreateLists(out slicerExpressions, out namedMembersOutputOrder, out measureNamesForNonEmpty,
                          out measureNamesForCubeAxis, out selectedHierarchyNames);
            if (null != result)
            {
                return result;
            }

            // Collects every hierarchy the query touches (selected, sliced or filtered) for the
            // display-name clash check at the end.
            var referencedHierarchies = new HashSet<HierarchyDefinition>();
            if (SelectedHierarchiesWithLevels.Count > 0)
            {
                // Maps each dimension to the first selected hierarchy found in it. A second
                // selected hierarchy of the same dimension stops the build with an error.
                var dimensionParents = new Dictionary<DimensionDefinition, HierarchyDefinition>();
                foreach (var hierarchy in SelectedHierarchiesWithLevels.Keys)
                {
                    referencedHierarchies.Add(hierarchy);
                    // A hierarchy not found in the metadata is skipped by the same-dimension
                    // check, but it still counts as referenced.
                    var defn = Environment.Metadata.LookUpHierarchy(hierarchy.UniqueIdentifier);
                    if (null != defn)
                    {
                        HierarchyDefinition existingHierarchy;
                        // For example, two hierarchies of one time dimension both selected: the
                        // error message names both, using their captions when they are
                        // MdolapHierarchyMetadata and their unique identifiers otherwise.
                        if (dimensionParents.TryGetValue(defn.ParentDimension, out existingHierarchy))
                        {
                            // errors if we are doing a cross join over hierarchies in the same dimension
                            var mdolapDefn = hierarchy as MdolapHierarchyMetadata;
                            var mdolapExistingHierarchy = existingHierarchy as MdolapHierarchyMetadata;
                            return DataAdapterMethodError.CreateQueryTransformationError(
                                string.Format(CultureInfo.CurrentCulture, Resources.CannotCrossJoinHierarchies,
                                              null == mdolapDefn ? hierarchy.UniqueIdentifier : mdolapDefn.Caption,
                                              null == mdolapExistingHierarchy ? existingHierarchy.UniqueIdentifier : mdolapExistingHierarchy.Caption,
                                              defn.ParentDimension.Caption));
                        }
                        else
                        {
                            dimensionParents[defn.ParentDimension] = hierarchy;
                        }
                    }
                }
            }

            // Hierarchies moved into the WHERE slicer still count for the clash check, even though
            // they are not on an axis.
            foreach (var slicerExpression in slicerExpressions)
            {
                referencedHierarchies.Add(slicerExpression.Hierarchy.Hierarchy);
            }

            // Read before the axis step below can reset the field to null, so a discarded
            // single-hierarchy filter still takes part in the clash check.
            if (null != this.subCubeWhereClauseExpression)
            {
                foreach (var hierarchyDefinition in this.subCubeWhereClauseExpression.Type)
                {
                    referencedHierarchies.Add(hierarchyDefinition);
                }
            }

            // NamedMdxMembersMap may already hold the AGGREGATE members that CreateLists added.
            // namedMembersOutputOrder therefore lists those first, followed by the calculated
            // measures in cube-axis order.
            if (this.CalculatedMembersDict.Count > 0 || this.NamedMdxMembersMap.Count > 0)
            {
                // There is at least one calc member --> we need the WITH statement

                foreach (var measureIdentifier in OrderedMeasureNamesForCubeAxis)
                {
                    // Only calculated measures that actually appear on the cube axis are emitted,
                    // in the order of that axis.
                    if (this.CalculatedMembersDict.ContainsKey(measureIdentifier))
                    {
                        namedMembersOutputOrder.Add(measureIdentifier);
                    }
                }

                // The calculated members must be in NamedMdxMembersMap before the validation and
                // the WITH output, because BuildMdxWithMemberSection looks each name up there.
                result = AddCalculatedMembersToNamedMdxMembersMap();
                if (null != result)
                {
                    return result;
                }

                // Any error from either step ends the build before any WITH text is kept.
                result = CheckCalculatedMembers();
                if (null != result)
                {
                    return result;
                }

                // Each emitted member is formatted as "  MEMBER name AS\r\n    formula\r\n",
                // directly after the WITH line.
                mdxResult.Append("WITH\r\n");
                BuildMdxWithMemberSection(mdxResult, namedMembersOutputOrder, measureNamesForNonEmpty);
            }

            mdxResult.Append("SELECT\r\n");

            // Add the set expression for the measures axis (columns)
            axisSets.Add(new StringBuilder(
                             "  " +
                             string.Format(CultureInfo.InvariantCulture, "{{{0}}}", string.Join(", ", measureNamesForCubeAxis))));

            // Axis 1 is added only when hierarchy levels are selected; otherwise the query has the
            // measures axis alone.
            if (SelectedHierarchiesWithLevels.Count > 0)
            {
                StringBuilder hierachyExpressionBuilder;
                var nonEmptyHierarchyMdx = subCubeWhereClauseExpression as SubCubeSimpleMultiHierarchyAndExpression;
                var hierarchyExpressions = GroupByExpressionsForCubeAxis;
                // A multi-hierarchy AND filter is turned into per-hierarchy filter sets that are
                // combined into one axis expression, instead of one FILTER over the full cross
                // join.
                if (null != nonEmptyHierarchyMdx)
                {
                    var hierarchyMembersMdxMap = CreateFilterSets();

                    string[] selectedHierarchyNamesArray;
                    bool columnOutputOrderIsDifferent;
                    this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchyNamesArray, out columnOutputOrderIsDifferent);

                    var compositeMdx = BuildMdxAxisExpression(nonEmptyHierarchyMdx, selectedHierarchyNames,
                                                              measureNamesForNonEmpty, hierarchyExpressions, hierarchyMembersMdxMap, selectedHierarchyNamesArray);
                    hierachyExpressionBuilder = new StringBuilder(
                        string.Format(CultureInfo.InvariantCulture, "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) {4}",
                        "  ", OptionalNonEmptyPrefix(measureNamesForNonEmpty), compositeMdx,
                            IsHierarchizePostOrder ? ", POST" : string.Empty, DimensionPropertiesMdxClause()));
                }
                else
                {
                    // An OR filter across hierarchies first tries an optimized form. A null result
                    // falls back to the generic FILTER over the cross join.
                    var nonEmptyHierarchyOrMdx = subCubeWhereClauseExpression as SubCubeMultiHierarchyOrExpression;
                    if (null != nonEmptyHierarchyOrMdx)
                    {
                        var compositeMdx = BuildOptimizedMdxAxisExpression(nonEmptyHierarchyOrMdx, selectedHierarchyNames,
                            measureNamesForNonEmpty, hierarchyExpressions);
                        if (null == compositeMdx)
                        {
                            hierachyExpressionBuilder = ComposeGroupByAxisBuilder("  ", measureNamesForNonEmpty,
                                                                              hierarchyExpressions);
                        }
                        else
                        {
                            hierachyExpressionBuilder = new StringBuilder(
                                string.Format(CultureInfo.InvariantCulture, "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) {4}",
                                "  ", OptionalNonEmptyPrefix(measureNamesForNonEmpty), compositeMdx,
                                IsHierarchizePostOrder ? ", POST" : string.Empty, DimensionPropertiesMdxClause()));
                        }
                    }
                    else if (null != subCubeWhereClauseExpression && subCubeWhereClauseExpression.Type.IsSingleHierarchy)
                    {
                        // Only used when the filter covers exactly one hierarchy; First() then
                        // gives that hierarchy.
                        string singleExpressionHierarchyName = subCubeWhereClauseExpression.Type.First().UniqueIdentifier;
                        if (selectedHierarchyNames.Contains(singleExpressionHierarchyName))
                        {
                            var hierarchyMembersMdxMap = CreateFilterSets();

                            string[] selectedHierarchyNamesArray;
                            bool columnOutputOrderIsDifferent;
                            this.BuildSelectedHierarchiesOutputOrder(out selectedHierarchyNamesArray, out columnOutputOrderIsDifferent);

                            var compositeMdx = BuildMdxAxisExpressionForSingleHierarchyExpression(
                                singleExpressionHierarchyName, subCubeWhereClauseExpression, selectedHierarchyNames, 
                                measureNamesForNonEmpty, hierarchyExpressions, hierarchyMembersMdxMap, selectedHierarchyNamesArray);
                            hierachyExpressionBuilder = new StringBuilder(
                                string.Format(CultureInfo.InvariantCulture, "{0}{1}HIERARCHIZE(DISTINCT({2}){3}) {4}",
                                "  ", OptionalNonEmptyPrefix(measureNamesForNonEmpty), compositeMdx,
                                IsHierarchizePostOrder ? ", POST" : string.Empty, DimensionPropertiesMdxClause()));
                        }
                        else // no selected hierarchy in expression
                        {
                            // The filter only restricts hierarchies that are not on the axis, so
                            // it is dropped, and ComposeGroupByAxisBuilder then applies no FILTER.
                            subCubeWhereClauseExpression = null; // Disregard this subcube filter/where-clause
                            hierachyExpressionBuilder = ComposeGroupByAxisBuilder("  ", measureNamesForNonEmpty,
                                                                                hierarchyExpressions);
                        }
                    }
                    else
                    {
                        hierachyExpressionBuilder = ComposeGroupByAxisBuilder("  ", measureNamesForNonEmpty,
                                                                              hierarchyExpressions);
                    }
                }

                axisSets.Add(hierachyExpressionBuilder);
            }

            // Axes are numbered by position: the measures set becomes "ON 0" and the hierarchy set
            // "ON 1".
            for (int i = 0; i < axisSets.Count; ++i)
            {
                axisSets[i].AppendFormat(CultureInfo.InvariantCulture, " ON {0}", i);
            }

            // The axes are joined with ",\r\n"; StringBuilder.ToString supplies each axis text.
            mdxResult.Append(string.Join(",\r\n", axisSets));

            // Adds "\r\nFROM cube" and, when slicers exist, "\r\nWHERE (a, b)".
            mdxResult.Append(this.ComposeFromMdx(slicerExpressions));

            // A line break is always added, even when ComposeSapVariablesMdx returns the empty
            // string.
            mdxResult.Append("\r\n").Append(this.ComposeSapVariablesMdx());

            // Assigned before the clash check, so the debug log below can include the full query
            // text.
            resultMdxQuery = mdxResult.ToString();

            // SAP Note 1574725 - Avoid ambiguous multi-hierarchy expressions
            if (referencedHierarchies.Count > 1)
            {
                // The clash check runs only when this application setting is enabled; with it off,
                // same-named hierarchies from different dimensions go through unchecked.
                if (Properties.Settings.Default.SapNote1574725Enabled)
                {
                    var names = new Dictionary<string, HierarchyDefinition>();
                    foreach (var hierarchy in referencedHierarchies)
                    {
                        // Expression is [dim].[hier] => $HIER_DISPLAY_NAME = [hier]
                        IList<string> identifierParts;
                        // The last part of a qualified name such as "[Dim].[Region]" is
                        // "[Region]", brackets included.
                        MdxCommons.TrySplitQualifiedIdentifier(hierarchy.UniqueIdentifier, out identifierParts);
                        var unquotedIdentifier = identifierParts.Last();
                        // The brackets are removed and the name is cut to 30 characters.
                        // "[Region]" (length 8) gives "Region". A last part longer than 32
                        // characters keeps characters 1 to 30, so two long names with the same
                        // first 30 characters clash.
                        var hierDisplayedName = (unquotedIdentifier.Length <= 32
                                                 ? unquotedIdentifier.Substring(1, unquotedIdentifier.Length - 2)
                                                 : unquotedIdentifier.Substring(1, 30)).Trim();

                        HierarchyDefinition alreadyExists;
                        // A second hierarchy with the same trimmed name, such as [Geo].[Region]
                        // and [Sales].[Region], fails the whole query with an error naming both
                        // hierarchies and the shared name.
                        if (names.TryGetValue(hierDisplayedName, out alreadyExists))
                        {
                            var mdolapDefn = hierarchy as MdolapHierarchyMetadata;
                            var mdolapAlreadyExists = alreadyExists as MdolapHierarchyMetadata;

                            var message = string.Format(CultureInfo.CurrentCulture, Resources.SapNote1574725Error,
                                                        (null == mdolapDefn) ? hierarchy.UniqueIdentifier : mdolapDefn.Caption, // first hier clashing
                                                        (null == mdolapAlreadyExists) ? alreadyExists.UniqueIdentifier : mdolapAlreadyExists.Caption, // second hier clashing
                                                        hierDisplayedName);

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("SAP Note 1574725: " + message + ":\r\n" + resultMdxQuery);
                            }
                            return DataAdapterMethodError.CreateQueryTransformationError(message);
                        }

                        // The first hierarchy seen for each name is kept as the reference for
                        // later clashes; HashSet order decides which one that is.
                        names[hierDisplayedName] = hierarchy;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the MDX COUNT query out of the added column information,
        /// the result contains a single count number.
        /// </summary>
        /// <param name="resultMdxQuery">MDX query for COUNT.</param>
        /// <returns>
        /// DataAdapterMethodError in case any errors occur while building the MDX query, null otherwise.
        /// </returns>
        protected override DataAdapterMethodError BuildCountMdx(out string resultMdxQuery)
        {
            resultMdxQuery = null;

            var result = new StringBuilder("\r\n");

            // Same preparation as BuildMdx; the count query applies the same filters, slicers and
            // measure rewrites.
            FixCalculatedMembers(CalculatedMembersDict, OrderedMeasureNamesForCubeAxis);

            IList<HierarchyMemberReference> slicerExpressions;
            List<string> namedMembersOutputOrder;
            IList<string> measureNamesForNonEmpty;
            IEnumerable<string> measureNamesForCubeAxis;
            SortedSet<string> selectedHierarchyNames;

            // The hierarchy names from CreateLists are later used to build the counted set. They
            // are empty unless the where clause produced a non-constant filter.
            var previousResult = CreateLists(out slicerExpressions, out namedMembersOutputOrder, out measureNamesForNonEmpty,
                          out measureNamesForCubeAxis, out selectedHierarchyNames);
            if (null != previousResult)
            {
                return previousResult;
            }

            // WITH is always written, because the count itself is a calculated member, even when
            // there are no calculated measures.
            result.Append("WITH\r\n");

            // Only calculated measures are emitted here; when any exist, the map and the order
            // list are cleared first, so members added by CreateLists are not emitted in that
            // case.
            if (this.CalculatedMembersDict.Count > 0)
            {
                // Generate the calculated members in WITH statement inside here
                this.NamedMdxMembersMap.Clear();
                // Cleared together with the map, so no name is left whose formula has been
                // removed.
                namedMembersOutputOrder.Clear();

                foreach (var measureIdentifier in OrderedMeasureNamesForCubeAxis)
                {
                    if (this.CalculatedMembersDict.ContainsKey(measureIdentifier))
                    {
                        namedMembersOutputOrder.Add(measureIdentifier);
                    }
                }

                previousResult = AddCalculatedMembersToNamedMdxMembersMap();
                if (null != previousResult)
                {
                    return previousResult;
                }

                BuildMdxWithMemberSection(result, namedMembersOutputOrder, measureNamesForNonEmpty);
            }

            // start of the count method for the query

            var measureName = ComposeCalculatedMemberName("___Count__");

            //     first fix the selected hierarchies

            string mdxSetExpressionString;
            // Builds the set of selected hierarchy tuples to count, with the sub-cube filter
            // applied, and repeats the same-dimension check that BuildMdx performs.
            previousResult = CreateSelectedHierarchiesAxisSet(selectedHierarchyNames, measureNamesForNonEmpty,
                                                     out mdxSetExpressionString);
            if (null != previousResult)
            {
                return previousResult;
            }

            //     then fix the explicit measures
            var memberNonEmptyWhereBuilder = new StringBuilder();
            // Tracks whether a separator is needed: the first condition is written bare, and each
            // later one is preceded by " OR ".
            bool wasFirst = true;
            foreach (string measureUniqueName in measureNamesForCubeAxis)
            {
                if (wasFirst) { wasFirst = false; }
                else { memberNonEmptyWhereBuilder.Append(" OR "); }
                memberNonEmptyWhereBuilder.Append("NOT ISEMPTY(").Append(measureUniqueName).Append(')');
            }

            // With measures [M].[A] and [M].[B], the set is filtered by "NOT ISEMPTY([M].[A]) OR
            // NOT ISEMPTY([M].[B])", so only tuples with some data are counted. With no measures,
            // the set is counted as is.
            var memberNonEmptyWhere = (memberNonEmptyWhereBuilder.Length == 0)
                             ? mdxSetExpressionString
                             : string.Format(CultureInfo.InvariantCulture,
                                             "FILTER({0}, {1})", mdxSetExpressionString, memberNonEmptyWhereBuilder);

            // Written as "  MEMBER name AS\r\n    COUNT(set)\r\n", after any calculated measures,
            // because the count member is added last.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}MEMBER {2} AS{1}{0}{0}{3}{1}",
                "  ", // indent
                "\r\n",
                measureName,
                string.Format(CultureInfo.InvariantCulture, "COUNT({0})", memberNonEmptyWhere));

            // add the select

            result.Append("SELECT\r\n");
            // Only the count member is on axis 0, so the result is a single cell.
            result.Append("  ").Append('{').Append(measureName).Append("} ON 0").Append("\r\n");

            result.Append(ComposeFromMdx(slicerExpressions));

            result.Append("\r\n").Append(ComposeSapVariablesMdx());

            resultMdxQuery = result.ToString();

            return null;
        }

        /// <summary>
        /// Adds the selected level.
        /// </summary>
        /// <param name="level">The level to be included in the results.</param>
        protected override void AddSelectedLevel(HierarchyLevelDefinition level)
        {
            // A level of a hierarchy that is already selected is merged into that hierarchy's
            // level set; only a new hierarchy needs the checks below.
            if (!TryAddLevelToSelection(level))
            {
                // Levels are compared through their attribute hierarchy, so two user hierarchies
                // built on the same attribute count as the same source.
                HierarchyLevelDefinition attributeLevel = level.GetAttributeHierarchyLevel(Environment);
                HierarchyDefinition attributeHierarchy = attributeLevel.ParentHierarchy;

                // Cannot mix levels from different hierarchies, so check that existing selection doesn't contain any levels
                // belonging to the same attribute hierarchy.
                if (SelectedHierarchiesWithLevels.Keys.Any(
                    h => h.Levels.Any(l => l.GetAttributeHierarchyLevel(this.Environment).ParentHierarchy == attributeHierarchy)))
                {
                    throw new NotSupportedException(Resources.MixingHierarchiesNotSupportedMessage);
                }

                // Reached only when the hierarchy has no entry yet, so the new entry starts with
                // just this level.
                AddLevelAndHierarchyToSelection(level);
            }
        }

        /// <summary>
        /// Keeps all segments except the last and rewrites the last one so it cannot collide with
        /// the real measure. For "[Measures].[Sales]" the loop keeps "[Measures]." and the final
        /// segment "[Sales]" becomes "[__Sales__]", which gives "[Measures].[__Sales__]". An
        /// identifier without any ']' is rewritten whole.
        /// </summary>
        private static string WithMemberIdentifierForMeasure(string measureIdentifier)
        {
            var builder = new StringBuilder(measureIdentifier.Length + 4);
            string currentPrefix = null;
            int tokenStart = 0;
            for (int i = 0; i < measureIdentifier.Length; i++)
            {
                // process every token in the measures unique name seperated by [ and ]
                // Example: [Version].[mena_version].[1234567890] has three tokens:
                // 1. Version
                // 2. mena_version
                // 3. 1234567890
                if (']' == measureIdentifier[i])
                {
                    // A ']' at the very end closes the last segment, which runs from tokenStart to
                    // the end of the string.
                    if (i == measureIdentifier.Length - 1) // the last token
                    {
                        if (null != currentPrefix)
                        {
                            builder.Append(currentPrefix).Append('.');
                        }
                        currentPrefix = measureIdentifier.Substring(tokenStart);
                    }
                    else if (measureIdentifier[i + 1] != ']')
                    {
                        // A ']' that is not followed by another ']' ends a segment. The previous
                        // segment is flushed with a dot, and tokenStart skips the ']' and the
                        // following dot.
                        if (null != currentPrefix)
                        {
                            builder.Append(currentPrefix).Append('.');
                        }
                        currentPrefix = measureIdentifier.Substring(tokenStart, i - tokenStart + 1);
                        tokenStart = i + 2;
                        i++;
                    }
                }
            }
            // Every bracket in the last segment becomes an underscore, and the result is wrapped
            // as "[_..._]".
            builder.Append(string.Format(CultureInfo.InvariantCulture, "[_{0}_]",
                (null == currentPrefix ? measureIdentifier : currentPrefix).Replace('[', '_').Replace(']', '_')));
            return builder.ToString();
        }

        /// <summary>
        /// Writes one "MEMBER name AS formula" entry for each name in outputOrder. Each name must
        /// be a key of NamedMdxMembersMap, because the indexer throws for a missing key.
        /// </summary>
        private void BuildMdxWithMemberSection(StringBuilder mdxBuilder,
            IList<string> outputOrder, IList<string> measureNamesForNonEmpty)
        {
            var emptyStringList = new List<string>();
            const string indent = "  ";

            var groupByHierarchyNames = GroupByHierarchyNames;
            foreach (var name in outputOrder)
            {
                // Holds either an AGGREGATE member built by CreateLists or a calculated measure
                // added by AddCalculatedMembersToNamedMdxMembersMap.
                var expression = this.NamedMdxMembersMap[name];
                // A member that is itself one of the non-empty measures gets no ISEMPTY guard, so
                // its formula does not test its own emptiness.
                var namesForNonEmpty = measureNamesForNonEmpty.Contains(name)
                                           ? emptyStringList : measureNamesForNonEmpty;

                var memberMdx = ComposeNamedMemberMdx(namesForNonEmpty,
                    Environment.CreateExpressionBuilder().Translate(
                    expression, namesForNonEmpty, groupByHierarchyNames, null));

                // The name goes through OptimizeMeasureName, so it matches the form under which
                // the result columns refer to it.
                mdxBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}MEMBER {2} AS{1}{0}{0}{3}{1}",
                    indent, "\r\n", OptimizeMeasureName(name), memberMdx);
            }
        }

        /// <summary>
        /// Returns "NON EMPTY " whenever there are measures to test. With no measures, it is still
        /// returned when the metadata is a query, and it is left out only for a plain cube.
        /// </summary>
        private string OptionalNonEmptyPrefix(IEnumerable<string> measureNames)
        {
            if (!measureNames.Any() && !metadata.IsQuery)
            {
                return string.Empty;
            }
            return "NON EMPTY ";
        }

        /// <summary>
        /// Generate '... DIMENSION PROPERTIES MEMBER_CAPTION, MEMBER_UNIQUE_NAME, [hier_dim_tuple_list1], [hier_dim_tuple_list2], ...'.
        /// </summary>
        private string DimensionPropertiesMdxClause()
        {
            // The output always starts with "DIMENSION PROPERTIES MEMBER_CAPTION,
            // MEMBER_UNIQUE_NAME"; any identifiers collected in Visit follow in set order.
            var builder = new StringBuilder(1024);
            builder.Append("DIMENSION PROPERTIES ").Append("MEMBER_CAPTION").Append(", ").
                Append("MEMBER_UNIQUE_NAME");
            if (dimensionPropertiesIdentifiers.Count != 0)
            {
                foreach (var itemTupleListIdentifier in dimensionPropertiesIdentifiers)
                {
                    builder.Append(", ").Append(itemTupleListIdentifier);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Prepares shared state for both builders: it translates the where clause, sets
        /// EmptyResult for always-false filters, and stores the sub-cube filter in the field. It
        /// also moves parts of the filter to slicers. When the filter is "hard" for the selected
        /// levels, it rewrites non-empty measures into AGGREGATE members. It returns an error only
        /// when sub-cube generation fails or the expression is too deep.
        /// </summary>
        private DataAdapterMethodError CreateLists(
            out IList<HierarchyMemberReference> slicerExpressions,
            out List<string> namedMembersOutputOrder,
            out IList<string> measureNamesForNonEmpty,
            out IEnumerable<string> measureNamesForCubeAxis,
            out SortedSet<string> selectedHierarchyNames)
        {
            // Every out value gets a default first, so the early paths return usable empty lists
            // and the current measure lists unchanged.
            slicerExpressions = new List<HierarchyMemberReference>();
            namedMembersOutputOrder = new List<string>();
            measureNamesForNonEmpty = this.MeasureNamesForNonEmpty;
            measureNamesForCubeAxis = this.MeasureNamesForCubeAxis;
            selectedHierarchyNames = new SortedSet<string>();

            // With no where clause, nothing is filtered and selectedHierarchyNames stays empty.
            if (null != this.WhereClauseExpression)
            {
                var whereExpression = this.SqlQueryTranslator.Translate(this.WhereClauseExpression, this.Environment);

                // check for explicit true, explicit false, or contents is not empty
                var constant = whereExpression as TruthValue;
                // A constant true changes nothing. A constant false sets EmptyResult without
                // building any sub-cube.
                if (null != constant)
                {
                    if (!constant.Value)
                    {
                        this.EmptyResult = true;
                    }
                }
                else
                {
                    // A filter of the form NOT (x IS NULL) adds no restriction here and is skipped
                    // entirely.
                    var notExpr = whereExpression as NotExpression;
                    if (null == notExpr || !(notExpr.Expression is IsNullExpression))
                    {
                        // Unique identifiers of the selected hierarchies, used to decide which
                        // filter parts stay on the axis and which can become slicers.
                        selectedHierarchyNames = new SortedSet<string>(this.SelectedHierarchiesWithLevels.Select(
                            keyValuePair => keyValuePair.Key.UniqueIdentifier));

                        var referencedHierarchyNames = new SortedSet<string>();
                        var referencedMeasureNames = new SortedSet<string>();
                        // Collects every hierarchy and measure that the where expression mentions.
                        // Any hierarchy outside the selection later makes the filter "hard".
                        CollectReferencedHierarchiesAndMeasures.AddTo(referencedMeasureNames, referencedHierarchyNames, whereExpression);
                        var hard = false;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("SAP BW: AGGREGATE input expression:\r\n" +
                                         QueryVisitorDebugger.Debug(whereExpression));
                        }

                        Expression translatedExpression = null;
                        bool emptyExpression = false;
                        // Failure returns the sub-cube generation error. An empty result means the
                        // filter matches nothing.
                        if (SubCubeGenerator.TryGenerate(whereExpression, out this.subCubeWhereClauseExpression, out emptyExpression))
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug(
                                    "SAP BW: AGGREGATE Output SubCubeExpression:\r\n" +
                                        SubCubeExpressionDebugger.ToString(this.subCubeWhereClauseExpression));
                            }
                            // The filter can match nothing, so the query yields no rows and no
                            // filter is kept.
                            if (emptyExpression)
                            {
                                this.EmptyResult = true;
                                this.subCubeWhereClauseExpression = null;
                            }
                            else
                            {
                                var subCubeMultiHierarchyAndMdx = this.subCubeWhereClauseExpression
                                    as SubCubeSimpleMultiHierarchyAndExpression;
                                // Parts of an AND or OR filter on unselected hierarchies can be
                                // moved to the WHERE slicer; the filter that is left replaces the
                                // field.
                                if (subCubeMultiHierarchyAndMdx != null)
                                {
                                    this.subCubeWhereClauseExpression =
                                        this.ExtractSlicers(subCubeMultiHierarchyAndMdx, selectedHierarchyNames, referencedHierarchyNames, out slicerExpressions);
                                }
                                else
                                {
                                    var subCubeMultiHierarchyOrMdx = this.subCubeWhereClauseExpression
                                        as SubCubeMultiHierarchyOrExpression;
                                    if (null != subCubeMultiHierarchyOrMdx)
                                    {
                                        this.subCubeWhereClauseExpression =
                                            this.ExtractSlicers(subCubeMultiHierarchyOrMdx, selectedHierarchyNames, referencedHierarchyNames, out slicerExpressions);
                                    }
                                    else if (this.subCubeWhereClauseExpression.Type.IsSingleHierarchy)
                                    {
                                        slicerExpressions = new List<HierarchyMemberReference>();

                                        string hierarchyName;
                                        HierarchyMemberReference slicerMdx;
                                        // The returned filter is what must stay on the axis. A
                                        // null return means the whole condition became the single
                                        // slicer member.
                                        this.subCubeWhereClauseExpression = this.ExtractSlicersForSingleHierarchy(
                                            this.subCubeWhereClauseExpression, selectedHierarchyNames,
                                            out hierarchyName, out slicerMdx);
                                        // A fully sliced hierarchy is removed from
                                        // referencedHierarchyNames, so it no longer forces the
                                        // AGGREGATE rewrite below.
                                        if (null == this.subCubeWhereClauseExpression)
                                        {
                                            slicerExpressions.Add(slicerMdx);
                                            referencedHierarchyNames.Remove(hierarchyName);
                                        }
                                    }
                                }

                                // Only a filter that remains needs the AGGREGATE set expression
                                // and the level analysis.
                                if (null != this.subCubeWhereClauseExpression)
                                {
                                    IDictionary<string, int> referencedMaxLevels;
                                    // Builds the set expression that AGGREGATE members use, and
                                    // reports the deepest level number the filter references for
                                    // each hierarchy.
                                    var first =
                                        new AggregateSetExpressionVisitor(
                                            this.Environment,
                                            false,
                                            selectedHierarchyNames,
                                            this.SelectedHierarchiesWithLevels,
                                            UsedLevelsVisitor.Compute(this.subCubeWhereClauseExpression));
                                    translatedExpression = first.GenerateExpression(this.subCubeWhereClauseExpression, out referencedMaxLevels);

                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.Debug("SAP BW: AGGREGATE output expression:\r\n" +
                                                     QueryVisitorDebugger.Debug(translatedExpression));
                                    }

                                    // Expressions deeper than Environment.ExpressionTreeDepthLimit
                                    // stop the build with a complexity error instead of producing
                                    // MDX.
                                    if (!MdxExpressionComplexityCalculator.IsWithinDepthLimit(translatedExpression,
                                        Environment.ExpressionTreeDepthLimit))
                                    {
                                        return DataAdapterMethodError.CreateQueryTransformationComplexityError();
                                    }

                                    // The filter is "hard" when it references a level deeper than
                                    // every selected level of that hierarchy. For example, Year
                                    // (level 1) is selected and the filter names a month (level
                                    // 2): 2 > 1, so the axis alone cannot apply it.
                                    foreach (var keyValuePair in this.SelectedHierarchiesWithLevels)
                                    {
                                        // Let's check if the current selected data member references a level of a hierarchy,
                                        // AND all the other chosen levels of the data members are depths below this referenced level.
                                        int referencedMaxLevel;
                                        if (referencedMaxLevels.TryGetValue(keyValuePair.Key.UniqueIdentifier, out referencedMaxLevel) &&
                                            keyValuePair.Value.All(level => referencedMaxLevel > level.LevelNumber))
                                        {
                                            hard = true;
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

                        // A lambda cannot capture an out parameter, so the set is copied to a
                        // local first. Any filtered hierarchy that is not selected also makes the
                        // filter "hard".
                        var referencedHierarchyOutsideGeographyNames = selectedHierarchyNames;
                        hard = hard || referencedHierarchyNames.Any(
                                hierarchyName => !referencedHierarchyOutsideGeographyNames.Contains(hierarchyName));
                        // For a hard filter, each non-empty measure is answered by a WITH member
                        // AGGREGATE(filter set, measure) in place of the raw measure.
                        if (null != this.subCubeWhereClauseExpression && hard)
                        {
                            var filterOutDataAll = new Dictionary<string, string>();
                            foreach (var column in this.SelectedColumns)
                            {
                                // Only columns whose format names a non-empty measure are
                                // rewritten; level columns keep their formats.
                                var measureName = column.MdxResultsColumnFormat.ColumnName;
                                if (measureNamesForNonEmpty.Contains(measureName))
                                {
                                    // Extract measure definition
                                    var measureDefn = metadata.LookUpMeasure(measureName);
                                    // The column now reads the renamed member. For
                                    // "[Measures].[Sales]" that is
                                    // OptimizeMeasureName("[Measures].[__Sales__]").
                                    column.MdxResultsColumnFormat = new MdxResultsColumnFormat(
                                        OptimizeMeasureName(WithMemberIdentifierForMeasure(measureName)));

                                    // A measure shown in several columns gets one AGGREGATE
                                    // member; the dictionary maps the original name to the member
                                    // name.
                                    if (!filterOutDataAll.ContainsKey(measureName))
                                    {
                                        string tempName = OptimizeMeasureName(column.MdxResultsColumnFormat.ColumnName);
                                        filterOutDataAll[measureName] = tempName;
                                        var args = new List<Expression>();
                                        args.Add(translatedExpression);
                                        args.Add(new MeasureReference(measureDefn));

                                        // Registered here and in namedMembersOutputOrder, which is
                                        // why BuildMdx emits these members ahead of the calculated
                                        // measures.
                                        this.NamedMdxMembersMap[tempName] = new FunctionCall("AGGREGATE", args);
                                        namedMembersOutputOrder.Add(tempName);
                                    }
                                }
                            }
                            // Both measure lists are rebuilt so that NON EMPTY guards and axis 0
                            // refer to the AGGREGATE members. Names without a member stay as they
                            // are.
                            var localNames = new List<string>();
                            foreach (var name in measureNamesForNonEmpty)
                            {
                                string ltName;
                                localNames.Add(filterOutDataAll.TryGetValue(name, out ltName) ? ltName : name);
                            }
                            measureNamesForNonEmpty = localNames;
                            var localCubeNames = new List<string>();
                            foreach (var name in measureNamesForCubeAxis)
                            {
                                string ltName;
                                localCubeNames.Add(filterOutDataAll.TryGetValue(name, out ltName) ? ltName : name);
                            }
                            measureNamesForCubeAxis = localCubeNames;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the FROM clause from SafeCubeName and, when slicers exist, a WHERE tuple of their
        /// unique names. For two slicers it gives "\r\nFROM cube\r\nWHERE (m1, m2)".
        /// </summary>
        private string ComposeFromMdx(IList<HierarchyMemberReference> slicerExpressions)
        {
            var mdxResult = new StringBuilder("\r\n");

            // add the FROM section
            mdxResult.Append("FROM ").Append(this.metadata.SafeCubeName);

            // add the WHERE part of the query, i.e. the slicer
            if (slicerExpressions.Count != 0)
            {
                // Separators are written before every slicer but the first, so the tuple has no
                // trailing comma.
                mdxResult.Append("\r\n").Append("WHERE (");
                bool first = true;
                foreach (var slicerExpression in slicerExpressions)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        mdxResult.Append(", ");
                    }
                    mdxResult.Append(slicerExpression.UniqueName);
                }
                mdxResult.Append(')');
            }

            return mdxResult.ToString();
        }

        /// <summary>
        /// Assigns a new ordered level set holding only this level; it replaces any existing entry
        /// for the hierarchy.
        /// </summary>
        private void AddLevelAndHierarchyToSelection(HierarchyLevelDefinition level)
        {
            var hierarchy2levels = this.SelectedHierarchiesWithLevels;
            var hierarchy = level.ParentHierarchy;
            var orderedSet = new OrderedHierarchyLevelDefinitionsCollection();
            orderedSet.Add(level);
            hierarchy2levels[hierarchy] = orderedSet;
        }

        /// <summary>
        /// Returns false only when the level's hierarchy is not selected yet. Otherwise the level
        /// is added once, and a repeated level is ignored but still counts as success.
        /// </summary>
        private bool TryAddLevelToSelection(HierarchyLevelDefinition level)
        {
            OrderedHierarchyLevelDefinitionsCollection hierOrderedSet;
            if (!this.SelectedHierarchiesWithLevels.TryGetValue(level.ParentHierarchy, out hierOrderedSet))
            {
                return false;
            }
            if (!hierOrderedSet.Contains(level))
            {
                hierOrderedSet.Add(level);
            }
            return true;
        }

        /// <summary>
        /// Composes a string of MDX for the SAP BW variables (prompts). The returned string
        /// contains fragments of MDX separated by line breaks (only the fragments that are not empty).
        /// If no fragments are generated the method returns the empty string.
        /// </summary>
        /// <returns>MDX for the SAP BW variables.</returns>
        private string ComposeSapVariablesMdx()
        {
            // Each variable in the metadata gets its chance to emit a fragment, whether or not a
            // parameter was supplied for it.
            var result = new StringBuilder();
            foreach (var variable in metadata.Variables.Values)
            {
                SqlParameterValue parameterValue = null;
                if (null != this.namedParameters)
                {
                    // Parameters are matched by the variable's unique identifier; a missing match
                    // leaves parameterValue null.
                    this.namedParameters.TryGetValue(variable.UniqueIdentifier, out parameterValue);
                }
                // A variable with no supplied value receives null and may still emit MDX. A null
                // fragment is skipped.
                var composedMdx = variable.ComposeMdx(null == parameterValue ? null : parameterValue.Values);
                if (null != composedMdx)
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}{1}", "  ", composedMdx);
                }
            }
            // Without any fragment, no SAP VARIABLES header is written.
            if (result.Length == 0)
            {
                return string.Empty;
            }
            // Two fragments give "SAP VARIABLES\r\n  f1\r\n  f2": each fragment already starts
            // with a line break and the indent.
            return result.Insert(0, "SAP VARIABLES").ToString();
        }

        /// <summary>
        /// Builds the set of selected hierarchy tuples for the count query. It returns null with a
        /// null set when nothing is selected, and an error with an empty set when two selected
        /// hierarchies share a dimension.
        /// </summary>
        private DataAdapterMethodError CreateSelectedHierarchiesAxisSet(
            SortedSet<string> selectedHierarchyNames,
            IList<string> measureNames,
            out string mdxSetExpression)
        {
            // With no selected hierarchies, the count formula is built from a null set string.
            if (SelectedHierarchiesWithLevels.Count == 0)
            {
                mdxSetExpression = null;
                return null;
            }

            // check for errors if we are doing a 'cross join' over the hierarchies in the same dimension
            var dimensionParents = new Dictionary<DimensionDefinition, HierarchyDefinition>();
            // Same dimension check as in BuildMdx, because the count path does not pass through
            // it.
            foreach (var hierarchy in SelectedHierarchiesWithLevels.Keys)
            {
                var defn = Environment.Metadata.LookUpHierarchy(hierarchy.UniqueIdentifier);
                if (null != defn)
                {
                    HierarchyDefinition existingHierarchy;
                    if (dimensionParents.TryGetValue(defn.ParentDimension, out existingHierarchy))
                    {
                        var mdolapDefn = hierarchy as MdolapHierarchyMetadata;
                        var mdolapExistingHierarchy = existingHierarchy as MdolapHierarchyMetadata;

                        var message = string.Format(CultureInfo.CurrentCulture, Resources.CannotCrossJoinHierarchies,
                                                    null == mdolapDefn ? hierarchy.UniqueIdentifier : mdolapDefn.Caption,
                                                    null == mdolapExistingHierarchy
                                                        ? existingHierarchy.UniqueIdentifier
                                                        : mdolapExistingHierarchy.Caption,
                                                    defn.ParentDimension.Caption);

                        mdxSetExpression = string.Empty;
                        return DataAdapterMethodError.CreateQueryTransformationError(message);
                    }

                    dimensionParents[defn.ParentDimension] = hierarchy;
                }
            }

            // Only a multi-hierarchy AND filter gets per-hierarchy FILTER sets; every other shape
            // uses one FILTER over the full cross join.
            var simpleHierarchyAndMdx = this.subCubeWhereClauseExpression
                as SubCubeSimpleMultiHierarchyAndExpression;
            var groupByExpressions = GroupByExpressionsForCubeAxis;
            // A single-hierarchy filter on an unselected hierarchy cannot restrict these tuples,
            // so the field is reset and later readers see no filter.
            if (simpleHierarchyAndMdx == null)
            {   // If the single-hierarchy expression doesn't contain a condition on a selected hierarchy,
                // we need to discard it.
                if (null != this.subCubeWhereClauseExpression &&
                    this.subCubeWhereClauseExpression.Type.IsSingleHierarchy &&
                    !selectedHierarchyNames.Contains(this.subCubeWhereClauseExpression.Type.First().UniqueIdentifier))
                {
                    this.subCubeWhereClauseExpression = null;
                }

                mdxSetExpression = ComposeSetExpressionForSelectedHierarchiesAxis(groupByExpressions, measureNames);

                return null;
            }

            // Maps each selected hierarchy to its base member set, built from its shallowest and
            // deepest selected levels.
            var hierarchyMembersMdxMap = new Dictionary<string, string>();

            foreach (var pair in this.SelectedHierarchiesWithLevels)
            {
                var levels = pair.Value;
                HierarchyLevelDefinition minLevel = null;
                HierarchyLevelDefinition maxLevel = null;

                foreach (var level in levels)
                {
                    // Scans the level set once for both extremes: levels 1, 3 and 2 give min 1 and
                    // max 3.
                    if (null == minLevel || minLevel.LevelNumber > level.LevelNumber)
                    {
                        minLevel = level;
                    }

                    if (null == maxLevel || maxLevel.LevelNumber < level.LevelNumber)
                    {
                        maxLevel = level;
                    }
                }

                if (null != minLevel && null != maxLevel)
                {
                    // One level gives "id.MEMBERS"; levels 1 to 3 give a DESCENDANTS call from
                    // level 1 down to level 3.
                    hierarchyMembersMdxMap[pair.Key.UniqueIdentifier] =
                        (minLevel.LevelNumber == maxLevel.LevelNumber
                            ? CreateAxisLevelMembersExpression(minLevel)
                            : ComposeDescendantsMdx(minLevel, maxLevel));
                }
            }

            var hierarchyMdx = new List<string>();
            var usedHierarchyNames = new SortedSet<string>();

            // Each AND operand covers one hierarchy. Operands on unselected hierarchies are
            // ignored here.
            var operands = simpleHierarchyAndMdx.Operands;
            foreach (var hierarchyExpression in operands)
            {
                var expressionHierarchyName = hierarchyExpression.Type.First().UniqueIdentifier;
                // A selected hierarchy's operand becomes "FILTER(base set, condition)" and marks
                // that hierarchy as used.
                if (selectedHierarchyNames.Contains(expressionHierarchyName))
                {
                    Expression expression =
                        AxisFilterConditionVisitor.GenerateExpression(hierarchyExpression,
                                                                      this.SelectedHierarchiesWithLevels);

                    var membersQuery = Environment.CreateExpressionBuilder().Translate(
                        expression, measureNames, this.GroupByHierarchyNames, null);

                    hierarchyMdx.Add(string.Format(CultureInfo.InvariantCulture,
                                                   "FILTER({0}, {1})",
                                                   hierarchyMembersMdxMap[expressionHierarchyName], membersQuery));

                    usedHierarchyNames.Add(expressionHierarchyName);
                }
            }

            // Selected hierarchies without an operand contribute their base set unfiltered, in
            // sorted name order after the filtered sets.
            foreach (var hierarchyName in selectedHierarchyNames)
            {
                if (!usedHierarchyNames.Contains(hierarchyName))
                {
                    hierarchyMdx.Add(hierarchyMembersMdxMap[hierarchyName]);
                }
            }
            // With no parts at all, the method falls back to the single FILTER over the group-by
            // cross join.
            if (hierarchyMdx.Count == 0)
            {
                mdxSetExpression = ComposeSetExpressionForSelectedHierarchiesAxis(groupByExpressions, measureNames);
            }
            else
            {
                // get cross join mdx of each hierarchy.
                string crossJoinMdx = null;
                // Left fold: parts P1, P2, P3 give "CROSSJOIN(CROSSJOIN(P1, P2), P3)"; a single
                // part is used as is.
                foreach (var hierarchyMdxPart in hierarchyMdx)
                {
                    crossJoinMdx = (null == crossJoinMdx
                                        ? hierarchyMdxPart
                                        : string.Format(CultureInfo.InvariantCulture,
                                                        "CROSSJOIN({0}, {1})",
                                                        crossJoinMdx, hierarchyMdxPart));
                }

                mdxSetExpression = crossJoinMdx;
            }
            return null;
        }

        /// <summary>
        /// Cross-joins the group-by sets and, when a sub-cube filter is left, wraps them in FILTER.
        /// Unlike ComposeGroupByAxisBuilder, a constant condition is translated like any other
        /// instead of being special-cased.
        /// </summary>
        private string ComposeSetExpressionForSelectedHierarchiesAxis(
            IEnumerable<string> hierarchyExpressions, IList<string> measureNames)
        {
            // The same left fold as in ComposeGroupByAxisBuilder, so it throws on an empty
            // sequence of expressions.
            var mdxSetExpression = hierarchyExpressions.Aggregate((g1, g2) => string.Format(CultureInfo.InvariantCulture, "CROSSJOIN({0}, {1})", g1, g2));

            // The filter is taken from the field at call time, after any reset made by
            // CreateSelectedHierarchiesAxisSet.
            if (null != subCubeWhereClauseExpression)
            {
                var whereClauseExpression = AxisFilterConditionVisitor.GenerateExpression(
                    subCubeWhereClauseExpression, this.SelectedHierarchiesWithLevels);
                var filterExpression = Environment.CreateExpressionBuilder().Translate(
                    whereClauseExpression, measureNames, this.GroupByHierarchyNames, null);

                mdxSetExpression = string.Format(CultureInfo.InvariantCulture,
                    "FILTER({0}, {1})", mdxSetExpression, filterExpression);
            }

            return mdxSetExpression;
        }
    }
}
