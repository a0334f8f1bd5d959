/*
 * Copies a SQL query tree, replacing each explicit column alias with a name from a caller-supplied
 * function and redirecting references to the old alias onto the new one. Each query level copies
 * its FROM clause before its SELECT clause, so renames made inside FROM subqueries are visible
 * when the outer select list and later clauses are copied. Two maps carry the state: one records
 * renames made at the current level, keyed by the enclosing FROM subquery alias and the original
 * alias, and the other holds renames that lookups may resolve. Copied nodes travel through the
 * base visitor's stack: each Visit pops its children's copies and pushes its rebuilt node.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.Visitors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Access.Query;
    using Access.Query.Visitors;
    using Common;

    /// <summary>
    /// Replaces incorrect aliases in a query if a table alias outside of the query scope is being used. THis is not 100% bulletproof
    /// as one could use an entire query in the from clause, then this visitor will break without known workaround. OK? left-join requires
    /// that one may use "outside references" in a join condition and as result of this a subquery is considered to not live in a vacuum.
    /// </summary>
    internal sealed class ReplaceColumnAliasesTransformer : CopyVisitor
    {
        /// <summary>
        /// Maps an original alias to a proposed replacement; uniqueness is applied afterwards in
        /// ReplaceAlias.
        /// </summary>
        private readonly Func<string, string> replaceFromTo;
        private ColumnAliasMap aliasMapToReadFrom = new ColumnAliasMap();
        private ColumnAliasMap aliasMapToSaveTo = new ColumnAliasMap();

        /// <summary>
        /// Alias of the FROM subquery being copied, used as the table part of every recorded
        /// rename; empty at the outermost level.
        /// </summary>
        private string currentFromSubqueryAlias = String.Empty;

        private ReplaceColumnAliasesTransformer(Func<string, string> replaceFromTo)
        {
            this.replaceFromTo = replaceFromTo;
        }

        /// <summary>
        /// Fix the column alias according to <paramref name="replaceFromTo"/> parameter.
        /// </summary>
        /// <param name="query">The query to fix.</param>
        /// <param name="replaceFromTo">Replacement function.</param>
        /// <returns>Copy of query, where any problematic aliases have been replaced with aliases from <see cref="replaceFromTo"/>.</returns>
        public static SqlQuery Transform(SqlQuery query, Func<string, string> replaceFromTo)
        {
            var transformer = new ReplaceColumnAliasesTransformer(replaceFromTo);
            query.Accept(transformer);
            // The visitor leaves the rebuilt root as its result.
            return (SqlQuery)(object)transformer.Result;
        }

        /// <inheritdoc />
        public override void Visit(SqlQuery query)
        {
            // Each query level starts with a fresh map for the renames it records.
            aliasMapToSaveTo = new ColumnAliasMap();

            SqlFromClause? fromClause;
            if (query.FromClause != null)
            {
                query.FromClause.Accept(this);
                // A nested query in FROM replaces aliasMapToSaveTo itself, so after this pop the
                // field holds that subquery's select-level renames.
                fromClause = (SqlFromClause)Stack.Pop();
            }
            else
            {
                fromClause = null;
            }

            // Kept so those subquery renames can be withdrawn from the readable map once this
            // level is finished.
            var oldAliasMap = aliasMapToSaveTo;
            aliasMapToSaveTo = new ColumnAliasMap();

            SqlSelectClause? selectClause;
            if (query.SelectClause != null)
            {
                query.SelectClause.Accept(this);
                selectClause = (SqlSelectClause)Stack.Pop();
            }
            else
            {
                selectClause = null;
            }

            // Makes this level's select-list renames resolvable in WHERE, GROUP BY, HAVING and
            // ORDER BY. For example, `x AS a` renamed to `b` makes a later `a` resolve to `b`.
            aliasMapToReadFrom.AddRange(aliasMapToSaveTo);

            SqlWhereClause? whereClause;
            if (query.WhereClause != null)
            {
                query.WhereClause.Accept(this);
                whereClause = (SqlWhereClause)Stack.Pop();
            }
            else
            {
                whereClause = null;
            }

            SqlGroupByClause? groupByClause;
            if (query.GroupByClause != null)
            {
                query.GroupByClause.Accept(this);
                groupByClause = (SqlGroupByClause)Stack.Pop();
            }
            else
            {
                groupByClause = null;
            }

            SqlHavingClause? havingClause;
            if (query.HavingClause != null)
            {
                query.HavingClause.Accept(this);
                havingClause = (SqlHavingClause)Stack.Pop();
            }
            else
            {
                havingClause = null;
            }

            SqlOrderByClause? orderByClause;
            if (query.OrderByClause != null)
            {
                query.OrderByClause.Accept(this);
                orderByClause = (SqlOrderByClause)Stack.Pop();
            }
            else
            {
                orderByClause = null;
            }

            Stack.Push(SqlQueryFactory.CreateQuery(
                selectClause,
                fromClause,
                whereClause,
                groupByClause,
                havingClause,
                orderByClause,
                query.Parameters));

            // Withdraws the FROM subquery renames, so they do not leak into sibling or enclosing
            // queries.
            aliasMapToReadFrom.RemoveRange(oldAliasMap);
        }

        /// <inheritdoc />
        public override void Visit(SqlSubqueryTableReference subqueryTableReference)
        {
            // Saved and restored so that columns inside this subquery are recorded under its
            // alias, and the outer level resumes with its own alias afterwards.
            string oldCurrentFromSubqueryAlias = currentFromSubqueryAlias;
            currentFromSubqueryAlias = subqueryTableReference.Alias;
            base.Visit(subqueryTableReference);
            currentFromSubqueryAlias = oldCurrentFromSubqueryAlias;
        }

        /// <inheritdoc />
        public override void Visit(SqlColumnReference columnReference)
        {
            // A pass-through column without its own alias that points at a renamed column is
            // recorded under the current subquery alias. For example, inner `a` renamed to `b`,
            // with middle query `s.a` aliased `m`, lets outer `m.a` resolve to `b`.
            if (columnReference.Expression is SqlColumnName columnName &&
                columnReference.Alias == null && aliasMapToReadFrom.TryGetValue(columnName.TableName, columnName.ColumnName, out string? value))
            {
                aliasMapToSaveTo.Add(currentFromSubqueryAlias, columnName.ColumnName, value);
            }

            // A scalar subquery in the select list may record renames of its own; both maps are
            // copied and restored so those entries stay local to it.
            if (columnReference.Expression is SqlSubquery)
            {
                var oldAliasMapToSaveTo = new ColumnAliasMap(aliasMapToSaveTo);
                var oldAliasMapToReadFrom = new ColumnAliasMap(aliasMapToReadFrom);
                base.Visit(columnReference);
                aliasMapToSaveTo = oldAliasMapToSaveTo;
                aliasMapToReadFrom = oldAliasMapToReadFrom;
            }
            else
            {
                base.Visit(columnReference);
            }

            // The copied reference is popped and its alias rewritten after its expression has been
            // copied.
            Stack.Push(ReplaceAlias((SqlColumnReference)Stack.Pop()));
        }

        /// <inheritdoc />
        public override void Visit(SqlOrderBySpecification orderBySpecification)
        {
            // ORDER BY names carry no table, so the alias-only lookup is used.
            if (aliasMapToReadFrom.TryGetValue(orderBySpecification.Column, out string? value))
            {
                var newOrderBySpecification = SqlQueryFactory.CreateOrderBySpecification(value, orderBySpecification.SortOrder);
                Stack.Push(newOrderBySpecification);
            }
            else
            {
                // No rename applies, so the base visitor pushes an unchanged copy.
                base.Visit(orderBySpecification); // lgtm[cs/dereferenced-value-is-always-null]
            }
        }

        /// <inheritdoc />
        public override void Visit(SqlColumnName columnName)
        {
            // The rewritten name is pushed in place of the copy base.Visit would push.
            if (aliasMapToReadFrom.TryGetValue(columnName.TableName, columnName.ColumnName, out string? value))
            {
                // The table qualifier, expected type and metadata are kept; only the column name
                // changes to the new alias.
                columnName = SqlQueryFactory.CreateQualifiedColumnName(
                    columnName.TableName, value, columnName.ExpectedType, columnName.Metadata);
                Stack.Push(columnName);
            }
            else
            {
                base.Visit(columnName); // lgtm[cs/dereferenced-value-is-always-null]
            }
        }

        private SqlColumnReference ReplaceAlias(SqlColumnReference columnReference)
        {
            // References without an alias have nothing to rename and record nothing.
            if (string.IsNullOrEmpty(columnReference.Alias))
            {
                return columnReference;
            }

            // The proposal is passed the new names already recorded at this level, so two columns
            // mapping to the same proposal can receive different names.
            string newAlias = replaceFromTo(columnReference.Alias).GenerateUnique(aliasMapToSaveTo.Values);
            aliasMapToSaveTo.Add(currentFromSubqueryAlias, columnReference.Alias, newAlias);
            return SqlQueryFactory.CreateAliasColumnReference(columnReference.Expression, newAlias);
        }

        /// <summary>
        /// Keys are (table or subquery alias, original alias); values are the replacement aliases.
        /// </summary>
        private sealed class ColumnAliasMap
        {
            private readonly IDictionary<Tuple<string, string>, string> aliasMap = new Dictionary<Tuple<string, string>, string>();

            public ColumnAliasMap()
            {
            }

            public ColumnAliasMap(ColumnAliasMap copyFrom)
            {
                AddRange(copyFrom);
            }

            public ICollection<string> Values => aliasMap.Values;

            public void Add(string tableName, string origAlias, string newAlias)
            {
                // Dictionary.Add throws if the same table and alias pair is recorded twice.
                aliasMap.Add(new Tuple<string, string>(tableName, origAlias), newAlias);
            }

            public void AddRange(ColumnAliasMap copyFrom)
            {
                // ToList takes a snapshot of the source entries before adding; a key already
                // present throws.
                copyFrom.aliasMap.ToList().ForEach(x => aliasMap.Add(x.Key, x.Value));
            }

            public void RemoveRange(ColumnAliasMap removeFrom)
            {
                // Missing keys are ignored by Dictionary.Remove.
                removeFrom.aliasMap.ToList().ForEach(x => aliasMap.Remove(x.Key));
            }

            public bool TryGetValue(string tableName, string origAlias, out string? value)
            {
                // An unqualified column name falls back to matching by alias alone, whatever the
                // table.
                if (tableName == null)
                {
                    return TryGetValue(origAlias, out value);
                }

                return aliasMap.TryGetValue(new Tuple<string, string>(tableName, origAlias), out value);
            }

            public bool TryGetValue(string origAlias, out string? value)
            {
                var keys = aliasMap.Keys.Where(pair => pair.Item2 == origAlias).ToList();
                if (keys.Count == 0)
                {
                    value = null;
                    return false;
                }

                // At most one entry per alias is expected; if the assert is compiled out, the
                // first key found is used.
                System.Diagnostics.Debug.Assert(keys.Count == 1, "How come there are more than one key with same alias?");
                return aliasMap.TryGetValue(keys[0], out value);
            }
        }
    }
}
