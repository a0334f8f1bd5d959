namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using Elteno.Dxp.Data.Columns;
    using Elteno.Dxp.Data.Computations.Internals;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Expressions.SyntaxTree;
    using Elteno.Dxp.Data.Hub;
    using Elteno.Dxp.Data.Selections;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using NotPersistedAttributeF = Elteno.Dxp.Framework.Persistence.NotPersistedAttribute;

    /// <summary>
    ///     Represents <see cref="PartialSelection"/> that is defined by translating another
    ///     <see cref="PartialSelection"/> along a <see cref="DataRelation"/>.
    /// </summary>
    /// <exclude />
    [Serializable]
    [NotPersistedAttributeF]
    [DoNotUseOutsideAssembly]
    internal abstract class TranslatedPartialSelection : PartialSelection
    {
        private readonly UndoableCrossReferenceProperty<PartialSelection> originalSelection;
        private readonly UndoableCrossReferenceProperty<DataRelation> relation;

        [NonSerialized]
        private readonly RuntimeProperty<Selection> selectionRtp;

        /// <summary>
        ///     Gets the values of the relation columns for the selected rows of the original selection.
        /// </summary>
        /// <returns> The selected values, or null if they are not available yet. </returns>
        protected abstract IEnumerable<IList<DataValue>> GetRelationColumnValues();

        /// <summary>
        ///     Creates the trigger that relays changes of the <see cref="Selection"/>.
        /// </summary>
        /// <returns> The trigger. </returns>
        protected abstract Trigger CreateSelectionEventRelayTrigger();

        /// <summary>
        ///     Creates a new instance of the <see cref="TranslatedPartialSelection"/> class.
        /// </summary>
        /// <param name="selection"> The original selection. </param>
        /// <param name="relation"> The relation to use when translating. </param>
        protected TranslatedPartialSelection(PartialSelection selection, DataRelation relation)
            : base(relation.GetRelatedTable(selection.Table), selection.SelectionOperation)
        {
            this.CreateProperty(PropertyNames.OriginalSelection, out this.originalSelection, selection);
            this.CreateProperty(PropertyNames.Relation, out this.relation, relation);

            this.InitializeRuntimeProperties(out this.selectionRtp);
        }

        /// <summary>
        ///     Creates a new instance of the <see cref="TranslatedPartialSelection"/> class.
        /// </summary>
        /// <param name="info"> Serialization info. </param>
        /// <param name="context"> Serialization context. </param>
        protected TranslatedPartialSelection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.OriginalSelection, out this.originalSelection);
            this.DeserializeProperty(info, context, PropertyNames.Relation, out this.relation);

            this.InitializeRuntimeProperties(out this.selectionRtp);
        }

        /// <inheritdoc/>
        public override bool TryGetSelectionValidInLive(out Selection selection)
        {
            // The relation configuration and the filter or marking category both come from the
            // enclosing data selection.
            var df = Context.GetAncestor<DataSelection>();

            // Filtering keeps non-matching rows by default and marking does not; a relation
            // configuration found below overrides this default.
            bool includeNonMatching = df.Category == DataSelectionCategory.Filter;

            var reconfig = df.FindRelationConfiguration(this.Relation);

            if (reconfig != null)
            {
                // When the relation configuration says not to propagate to this table, the data
                // selection's default selection is used and the original selection is ignored.
                if (!reconfig.ShouldPropagateToTable(this.Table))
                {
                    selection = df.GetDefaultSelection();
                    return true;
                }

                includeNonMatching = reconfig.ShouldIncludeNonMatching(this.Table);
            }

            // The original must itself be valid in live mode; if it is not, this translation
            // cannot be either.
            if (!this.OriginalSelection.TryGetSelectionValidInLive(out var originalSelectionLocal)
                || originalSelectionLocal == null)
            {
                selection = null;

                return false;
            }

            // With no original rows selected and non-matching rows excluded, no related row can
            // match, so an empty selection is exact.
            if (originalSelectionLocal.IsEmpty() && !includeNonMatching)
            {
                selection = Selection.CreateEmpty();
                return true;
            }

            // Exception to the handling on C# level, should return full selection since whole table is selected.
            if (originalSelectionLocal.IsFull() && includeNonMatching)
            {
                selection = Selection.CreateFull();
                return true;
            }

            var otherTable = this.OriginalSelection.Table;
            var related = this.Table;

            // Only when both tables are in memory is the computed Selection valid in live mode.
            // Any external side returns false so that the caller falls back.
            if (!otherTable.IsExternal && !related.IsExternal)
            {
                selection = this.Selection;
                return true;
            }

            selection = null;
            return false;
        }

        /// <summary>
        ///     Gets the <see cref="Selection"/> for this <see cref="TranslatedPartialSelection"/>.
        /// </summary>
        public override Selection Selection
        {
            get { return this.selectionRtp.Value; }
        }

        private static Selection GetSelectionImpl_(DocumentNode node)
        {
            var ps = (TranslatedPartialSelection) node;

            var df = ps.Context.GetAncestor<DataSelection>();

            bool includeNonMatching = df.Category == DataSelectionCategory.Filter;

            var reconfig = df.FindRelationConfiguration(ps.Relation);

            if (reconfig != null)
            {
                if (!reconfig.ShouldPropagateToTable(ps.Table))
                {
                    return df.GetDefaultSelection();
                }

                includeNonMatching = reconfig.ShouldIncludeNonMatching(ps.Table);
            }

            // This check comes after the propagation check, so a relation that is not propagated
            // never needs to be valid.
            if (!ps.Relation.IsValid)
            {
                throw ExceptionHelper.InvalidOperation("The relation needs to be valid to use it to translate rows");
            }

            var tce = ps.Relation.TypecheckedExpression;

            var originalSelection = ps.OriginalSelection.Selection;

            // A null original selection gives null here, so the runtime property also reads null
            // until the source produces a value.
            if (originalSelection == null)
            {
                return null;
            }

            var otherTable = ps.OriginalSelection.Table;

            var related = ps.Table;

            if (originalSelection.IsEmpty() && !includeNonMatching)
            {
                return Selection.CreateEmpty();
            }

            // Exception to the handling on C# level, should return full selection since whole table is selected.
            if (originalSelection.IsFull() && includeNonMatching)
            {
                return Selection.CreateFull();
            }

            if (!otherTable.IsExternal && !related.IsExternal)
            {
                using var toDispose = new DisposableCollection();

                var rightQuery = ps.Relation.CreateQueryForRelationTranslation(
                    includeNonMatching,
                    originalSelection.GetWhereQuery(otherTable, toDispose),
                    otherTable,
                    related);

                // Rows of the related table are kept when their internal row index is among the
                // indexes returned by the translation query; the doubled parentheses wrap that
                // query as a subquery inside the IN list.
                var filterExpr = "_InternalRowIndex() IN ((" + rightQuery + "))";

                // A row-index based original stays index based: the query is run now and its
                // indexes are stored. Any other original becomes a query-based selection that
                // keeps the original's complexity.
                return originalSelection.IsRowIndexBased()
                           ? Selection.CreateFromIndexSet(QueryExecutionUtilities.CalculateIndexSet(rightQuery, related), related)
                           : Selection.CreateFromQuery(filterExpr, related, originalSelection.SelectionComplexity);
            }

            // Using relation expression to translate the selection.
            var originalTableName = otherTable.Name;

            // The relation expression is split into left and right column expressions, with the
            // original table's name as the left side.
            tce.GetExpressionParts(originalTableName, out var leftColumns, out var rightColumns);

            // This assumes that the number of columns config is the same the relation
            // which may not always be the case..
            var tupleBuilder = new StringBuilder();

            tupleBuilder.Append('{');

            string commaSep = string.Empty;

            // Limit based on query support.
            int querySizeLimit = leftColumns.Count > 1 && related.IsExternal ? related.Capabilites.MarkingWhereClauseLimit : related.Capabilites.MarkingInQueryLimit;

            var useMarkingKeys = related.Capabilites.SupportsKeyMethod;
            var buildKeyTuples = useMarkingKeys;

            var keyTables = new List<DistinctKeys>();

            bool containsKeyOf = false;

            foreach (var expr in leftColumns)
            {
                tupleBuilder.Append(commaSep);

                commaSep = ", ";

                if (useMarkingKeys)
                {
                    if (!expr.Parsed.IsSimpleColumn)
                    {
                        // A KeyOf expression on the left side is printed as it stands. Because it
                        // already yields keys, the values must not be turned into key tuples, so
                        // key tuple building is switched off for the whole tuple.
                        if (expr.Parsed.SimpleMethod.Equals("KeyOf", StringComparison.OrdinalIgnoreCase))
                        {
                            tupleBuilder.Append(expr.Parsed.PrettyPrint(null));
                            containsKeyOf = true;
                            buildKeyTuples = false;
                        }
                        else
                        {
                            // Fall back to evaluation using the values themselves.
                            return null;
                        }
                    }
                    else
                    {
                        // Once a KeyOf expression has appeared, a later plain column cannot be
                        // combined with it in one key tuple, so null is returned and the caller
                        // evaluates with the values themselves.
                        if (containsKeyOf)
                        {
                            // Fall back to evaluation using the values themselves.
                            return null;
                        }

                        var colIdentifier = expr.Parsed.FirstColumnNameQualified;

                        // The key snapshot for each plain column is collected in the same order as
                        // the tuple columns, so the tuple builder can map each value position to
                        // its key table.
                        keyTables.Add(related.Columns[colIdentifier.Name].Values.DistinctKeysSnapshot);

                        // Append key expression.
                        tupleBuilder.Append(related.GetKeyExpression(colIdentifier));
                    }
                }
                else
                {
                    tupleBuilder.Append(expr.Parsed.PrettyPrint(null));
                }
            }

            tupleBuilder.Append("} ");

            // When non-matching rows are included, the IN test is negated, so the result is every
            // related row whose tuple is absent from the selected values.
            if (includeNonMatching)
            {
                tupleBuilder.Append("NOT ");
            }

            tupleBuilder.Append("IN (");

            var relationColumnValues = ps.GetRelationColumnValues();

            // A null value set means the original values are not available yet; the result is an
            // invalid "no data yet" selection over an empty one, not a failure.
            if (relationColumnValues == null)
            {
                return Selection.CreateInvalid(SelectionValidity.NoDataYet, Selection.CreateEmpty());
            }

            string firstTupleWhereClause;
            int complexityLocal;

            if (buildKeyTuples)
            {
                // Both tuple builders stop at the size limit and report failure. The selection is
                // then marked too complex instead of sending an oversized query.
                if (!DataRelation.TryBuildKeyOfTuples(relationColumnValues, keyTables, querySizeLimit, tupleBuilder, out complexityLocal, out firstTupleWhereClause))
                {
                    return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
                }
            }
            else
            {
                if (!DataRelation.TryBuildValueTuples(relationColumnValues, querySizeLimit, tupleBuilder, out complexityLocal, out firstTupleWhereClause))
                {
                    return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
                }
            }

            // An empty first tuple means no value tuple was written, so the IN list would be
            // empty. The answer is then known without a query: full when the test is NOT IN, empty
            // otherwise.
            if (string.IsNullOrEmpty(firstTupleWhereClause))
            {
                return includeNonMatching
                           ? Selection.CreateFull()
                           : Selection.CreateEmpty();
            }

            // This parenthesis closes the IN list opened above; the tuple builder has already
            // written the values between them.
            tupleBuilder.Append(')');

            // Complexity is already calculated above.
            return Selection.CreateFromQuery(tupleBuilder.ToString(), related, complexityLocal);
        }

        internal PartialSelection OriginalSelection
        {
            get { return this.originalSelection.Value; }
        }

        /// <summary>
        ///     Gets the <see cref="DataRelation"/> used for the translation.
        /// </summary>
        protected DataRelation Relation
        {
            get { return this.relation.Value; }
        }

        /// <summary>
        ///     Creates a <see cref="TranslatedPartialSelection"/> from a given <see cref="PartialSelection"/>
        ///     by translating it with a given <see cref="DataRelation"/> to a new <see cref="PartialSelection"/>.
        /// </summary>
        /// <param name="selection"> The selection to translate. </param>
        /// <param name="relation"> The relation to use for the translation. </param>
        /// <returns> A new selection representing the translated result. </returns>
        public static TranslatedPartialSelection Create(PartialSelection selection, DataRelation relation)
        {
            // Continuously streaming source tables get the streaming variant; all other tables get
            // the snapshot variant.
            if (selection.Table.IsContinuousStreaming)
            {
                return new StreamingTranslatedPartialSelection(selection, relation);
            }

            return new SnapshotTranslatedPartialSelection(selection, relation);
        }

        /// <inheritdoc/>
        public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles)
        {
            base.SubscribeToStreamingData(handles);

            // The translated selection depends on the original selection's data, so its streaming
            // subscriptions are added as well.
            this.OriginalSelection.SubscribeToStreamingData(handles);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            this.SerializeProperty(info, context, this.originalSelection);
            this.SerializeProperty(info, context, this.relation);
        }

        internal override Boolean IsBroken()
        {
            // A translation lacking either its original selection or its relation cannot be
            // computed.
            return base.IsBroken() || this.OriginalSelection == null || this.Relation == null;
        }

        protected static IEnumerable<IList<DataValue>> GetRelationColumnValues(ViewHandle viewHandle)
        {
            // The handle is cloned before a reader is made, so reading does not touch the caller's
            // handle. The reader has no row limit, and every row is yielded lazily while the
            // reader is still open.
            viewHandle = (ViewHandle) viewHandle.Clone();

            using var reader = viewHandle.CreateReader(null, int.MaxValue);

            var cursors = reader.Columns.Select(c => c.Cursor).ToList();

            while (reader.MoveNext())
            {
                // Each row is copied into its own list of current values, so a yielded row stays
                // valid after the cursors move on.
                var row = cursors.Select(c => c.CurrentDataValue).ToList();

                yield return row;
            }
        }

        /// <summary>
        ///     Gets a query that can be used within a where clause on any data source to validate
        ///     data based on the the marking selection in the left data source.
        /// </summary>
        /// <param name="sourceTableName">
        ///     The table name as it should appear in the left part of the relation.
        /// </param>
        /// <param name="toDispose">
        ///     Used to collect any internal objects that needs to be disposed after the query has
        ///     been compiled into the SQL-dialect.
        /// </param>
        /// <param name="temporaryColumnHandler">
        ///     Used to create temporary queries to handle queries containing key columns that
        ///     cannot exist together outside of the data source.
        /// </param>
        /// <returns>A SQL-query that can be used as a where clause.</returns>
        protected string GetRelationColumnValuesQuery(
            string sourceTableName,
            DisposableCollection toDispose,
            Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
        {
            var relationTypeChecked = this.Relation.TypecheckedExpression;

            var selection = this.OriginalSelection.Selection;

            var originalTable = this.OriginalSelection.Table;

            var relatedTable = this.Table;

            // Translate the table when reading the metadata.
            // Not translating the relation itself to handle filter restriction on the
            // table.
            relationTypeChecked.GetExpressionParts(
                sourceTableName,
                out var leftColumns,
                out var rightColumns);

            var query = new StringBuilder("SELECT ");

            var supportsSelectDistinct = originalTable.Capabilites.SupportsSelectDistinct;

            if (supportsSelectDistinct)
            {
                query.Append("DISTINCT ");
            }

            bool comma = true;

            var aliases = new List<string>();

            foreach (var expression in rightColumns)
            {
                if (comma)
                {
                    comma = false;
                }
                else
                {
                    query.Append(", ");
                }

                query.Append(expression.Parsed.PrettyPrint(null));

                // Each selected expression gets a fresh GUID alias, so the aliases cannot collide
                // with column names. The left outer join below refers to the columns by these
                // aliases in the same order.
                var alias = Guid.NewGuid().ToString();

                aliases.Add(alias);

                query.AppendAlias(alias);
            }

            // Only table name and no alias.
            query.AppendFormat(" FROM {0}", sourceTableName.EscapeIdentifier());
            var df = Context.GetAncestor<DataSelection>();

            var nullIsTrue = df.Category == DataSelectionCategory.Filter;

            var cfg = df.FindRelationConfiguration(this.Relation);

            if (cfg != null)
            {
                nullIsTrue = cfg.ShouldIncludeNonMatching(relatedTable);
            }

            bool useLeftOuterJoin = false;

            // To include non-matching rows, the query must return the left values that the
            // selection does not hit. If the selection can be evaluated from the right columns
            // alone and is not row-index based, it is simply negated. Otherwise an anti-join is
            // used, which needs DISTINCT.
            if (nullIsTrue)
            {
                if (selection.CanEvaluateUsingOnlyColumnsFrom(rightColumns) && !selection.IsRowIndexBased())
                {
                    // Simplification to use query with not expression directly.
                    selection = new NotSelection(selection);
                }
                else if (supportsSelectDistinct)
                {
                    useLeftOuterJoin = true;
                }
            }

            // The where clause is built after the possible negation, so it reflects the
            // NotSelection when one was made.
            var whereQuery = selection.GetWhereQuery(originalTable, toDispose, temporaryColumnHandler);

            query.Append(" WHERE ");
            query.Append(whereQuery);

            string relationColumnValuesQuery;

            if (useLeftOuterJoin)
            {
                const string internalLeftAlias = "LEFTTABLE";

                const string internalRightAlias = "RIGHTTABLE";

                var onClause = new StringBuilder();

                var selectAny = new StringBuilder();

                // Assume that left and right tuples have same length.
                string andSep = string.Empty;

                string commaSep = string.Empty;

                var notNullClauses = new StringBuilder();

                for (int i = 0; i < rightColumns.Count; i++)
                {
                    onClause.Append(andSep);

                    andSep = " AND ";

                    var leftExpr = rightColumns[i].Parsed.RenameTable(sourceTableName, internalLeftAlias)
                        .PrettyPrint(null);

                    onClause.Append(leftExpr);
                    onClause.Append(" = ");
                    onClause.AppendIdentifier(aliases[i], internalRightAlias);

                    selectAny.Append(commaSep);

                    commaSep = ", ";

                    selectAny.Append(leftExpr);
                    selectAny.AppendAlias("key" + i);

                    // Each term starts with " AND " because it is appended after the "WHERE ... IS
                    // NULL" condition.
                    notNullClauses.Append(" AND ");
                    notNullClauses.Append(leftExpr);
                    notNullClauses.Append(" IS NOT NULL");
                }

                var executeTemporaryRelationQuery = new StringBuilder();

                // This is an anti-join: left rows with no partner in the selected values have a
                // null in the first alias column after the LEFT OUTER JOIN, and only their
                // distinct non-null key tuples are returned.
                executeTemporaryRelationQuery.AppendFormat(CultureInfo.InvariantCulture,
                    "SELECT DISTINCT {0} FROM ([{1}] AS [{2}] LEFT OUTER JOIN ({3}) AS [{4}] ON {5}) WHERE {6} IS NULL",
                    selectAny,
                    sourceTableName,
                    internalLeftAlias,
                    query,
                    internalRightAlias,
                    onClause,
                    ExpressionUtilities.EscapeQualifiedName(aliases[0], internalRightAlias));
                executeTemporaryRelationQuery.Append(notNullClauses);

                relationColumnValuesQuery = executeTemporaryRelationQuery.ToString();
            }
            else
            {
                // When the where clause is empty, the first IS NOT NULL condition must not begin
                // with AND.
                var and = string.IsNullOrEmpty(whereQuery) ? string.Empty : " AND ";

                // Tuples containing nulls are dropped, since they cannot be compared by equality
                // on the other side.
                foreach (var rightExpression in rightColumns)
                {
                    query.Append(and);
                    and = " AND ";
                    query.Append(rightExpression.Parsed.PrettyPrint(null));
                    query.Append(" IS NOT NULL ");
                }

                and = "GROUP BY ";

                // Without DISTINCT support, grouping by every selected expression removes
                // duplicate tuples instead.
                if (!supportsSelectDistinct)
                {
                    // Do not group by aliases explicitly since that might not work with some
                    // data database table functions. It is unusual that there are columns
                    // where distinct is not supported.
                    foreach (var expression in rightColumns)
                    {
                        query.Append(and);
                        and = ", ";
                        query.Append(expression.Parsed.PrettyPrint(null));
                    }
                }

                relationColumnValuesQuery = query.ToString();
            }

            return relationColumnValuesQuery;
        }

        private static Trigger RelationReferenceTrigger_(DataRelation relation)
        {
            var typeCheckedTrigger = Trigger.CreatePropertyTrigger(
                        relation,
                        DataRelation.PropertyNames.TypeCheckedExpression);

            var containedColumnTrigger = Trigger.CreateSubTreeTrigger(
                        relation,
                        typeof(MapperReference),
                        MapperReference.PropertyNames.Values);

            return Trigger.CreateCompositeTrigger(new[] { typeCheckedTrigger, containedColumnTrigger });
        }

        /// <summary>
        /// Trigger for calculations relating to <see cref="TranslatedPartialSelection"/> related properties.
        /// </summary>
        /// <param name="node">The selection node.</param>
        /// <returns>A trigger for relevant property changes that could lead to updated calculation results.</returns>
        protected static Trigger RelationColumnValuesTrigger_(DocumentNode node)
        {
            // The values must be recomputed when the original's Selection changes, or when the
            // relation is replaced or its typechecked expression or mapper values change.
            var sourceSelectionTrigger = Trigger.CreateMutablePropertyTrigger<PartialSelection>(
                        node,
                        PropertyNames.OriginalSelection,
                        PartialSelection.PropertyNames.Selection);

            var relationTrigger = Trigger.CreateMutablePropertyTrigger<DataRelation>(
                        node,
                        PropertyNames.Relation,
                        RelationReferenceTrigger_);

            return Trigger.CreateCompositeTrigger(new[] { sourceSelectionTrigger, relationTrigger });
        }

        private void InitializeRuntimeProperties(out RuntimeProperty<Selection> selectionRtp)
        {
            // Selection change events are relayed under the same trigger that invalidates the
            // runtime property, so listeners are notified whenever the value may change.
            this.CreateEventRelay(PartialSelection.PropertyNames.Selection, SelectionEventRelayTrigger_);

            this.CreateRuntimeProperty(PrivatePropertyNames.SelectionImpl, out selectionRtp, SelectionEventRelayTrigger_, GetSelectionImpl_);
        }

        private static Trigger SelectionEventRelayTrigger_(DocumentNode node)
        {
            var ps = (TranslatedPartialSelection) node;

            var stateTrigger = ps.CreateSelectionEventRelayTrigger();

            var df = ps.Context.GetAncestor<DataFilteringSelection>();

            // Relation configurations exist only under a filtering selection. Without one, only
            // the subclass state trigger applies.
            if (df != null)
            {
                var reconfigTrigger = Trigger.CreatePropertyTrigger(df, DataFilteringSelection.PropertyNames.FilterRelationConfigurations);

                var entityTrigger = Trigger.CreateSubTreeTrigger(
                    df,
                    typeof(FilterRelationConfiguration),
                    FilterRelationConfiguration.PropertyNames.LeftIncludeNonMatching,
                    FilterRelationConfiguration.PropertyNames.LeftPropagation,
                    FilterRelationConfiguration.PropertyNames.Relation,
                    FilterRelationConfiguration.PropertyNames.RelationValidity,
                    FilterRelationConfiguration.PropertyNames.RightIncludeNonMatching,
                    FilterRelationConfiguration.PropertyNames.RightPropagation);

                stateTrigger = Trigger.CreateCompositeTrigger(new[] { stateTrigger, reconfigTrigger, entityTrigger });
            }

            return stateTrigger;
        }

        /// <inheritdoc/>
        [DoNotUseOutsideAssembly]
        internal override void GetDependencies(ICollection<PartialSelection> dependencies)
        {
            base.GetDependencies(dependencies);

            // The original selection and its own dependencies count as dependencies of this
            // selection.
            this.OriginalSelection.GetDependencies(dependencies);
        }

        /// <summary>
        ///     Defines property names used by <see cref="TranslatedPartialSelection"/>.
        /// </summary>
        public abstract class PropertyNames : PartialSelection.PropertyNames
        {
            /// <summary>
            ///     Gets the name of the <see cref="OriginalSelection"/> property.
            /// </summary>
            public static readonly PropertyName OriginalSelection = CreatePropertyName("OriginalSelection");

            /// <summary>
            ///     Gets the name of the <see cref="Relation"/> property.
            /// </summary>
            public static readonly PropertyName Relation = CreatePropertyName("Relation");

            /// <summary>
            /// Gets the name of the selected values of the <see cref="Relation"/>. This is a calculated property.
            /// </summary>
            public static readonly PropertyName RelationColumnValues = CreatePropertyName("RelationColumnValues");
        }

        /// <summary>
        ///     Defines the private property names used by <see cref="TranslatedPartialSelection"/>.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            ///     Gets the name of the <see cref="TranslatedPartialSelection"/> property implementing
            ///     the <see cref="Selection"/> property.
            /// </summary>
            public static readonly PropertyName SelectionImpl = CreatePropertyName("SelectionImpl");
        }
    }
}
