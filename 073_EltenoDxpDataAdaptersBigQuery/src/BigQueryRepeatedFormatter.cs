/*
 * Rewrites BigQuery queries that read repeated (array) columns so that each repeated level is
 * flattened with LEFT JOIN UNNEST and the column is then referenced through the flattened alias.
 * StartFormattingQuery runs RepeatedColumnsExtractor over a query to collect the columns tagged
 * with the RepeatedLevels attribute, and EndFormattingQuery restores the enclosing query's list,
 * so nested queries each see only their own columns. While the FROM clause is written,
 * AppendUnnestForRepeatedColumns emits the joins for a table. FormatColumnIfRepeated then writes
 * column references against the same aliases. GetFlattenedAlias caches aliases for the life of the
 * instance, which is what keeps the joins and the column references in agreement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using static Elteno.Dxp.Data.Adapters.BigQuery.BigQueryFormatter;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    /// <summary>
    /// Formats repeated (array) columns by unnesting them with LEFT JOIN UNNEST and referring to the flattened aliases.
    /// </summary>
    internal class BigQueryRepeatedFormatter
    {
        /// <summary>
        /// Metadata attribute whose value is a semicolon-separated list of integers; each one is an
        /// index into the dot-separated parts of the column name that marks a repeated part, e.g.
        /// "0;2" for "a.b.c.d" marks "a" and "c".
        /// </summary>
        public const string RepeatedLevelsAttributeName = "RepeatedLevels";
        
        /// <summary>
        /// Maps a (table name or alias, base alias) pair to the alias actually emitted, so the same
        /// path on the same table always gets the same alias, and the same path on two tables gets
        /// two different ones.
        /// </summary>
        private readonly IDictionary<Tuple<string, string>, string> tableFlattenedAliasPairToUniqueAlias = new Dictionary<Tuple<string, string>, string>();
        /// <summary>
        /// Repeated columns of the query being formatted; outerRepeatedColumnsStack keeps the
        /// enclosing queries' lists so they can be restored afterwards.
        /// </summary>
        private IList<SqlColumnName> currentRepeatedColumns;
        private IList<SqlColumnName> outerRepeatedColumns;
        /// <summary>
        /// Holds the enclosing levels' lists; each StartFormattingQuery pushes and each
        /// EndFormattingQuery pops.
        /// </summary>
        private readonly Stack<IList<SqlColumnName>> outerRepeatedColumnsStack = new Stack<IList<SqlColumnName>>();

        /// <summary>
        /// Walks one query level and gathers every column that carries the RepeatedLevels
        /// attribute. Nested subqueries contribute only the columns that refer to tables outside
        /// their own FROM clause.
        /// </summary>
        internal class RepeatedColumnsExtractor : SqlQueryWalker
        {
            public IList<SqlColumnName> Result { get; private set; } = new List<SqlColumnName>();
            private HashSet<string> fromTablesInCurrentQuery = new HashSet<string>();
            
            public override void Visit(SqlSubquery subquery)
            {
                var innerQuery = subquery.Query;

                // Store away the repeated columns found so far in the outer query
                var repeatedColumnsInOuterQuery = new List<SqlColumnName>(Result);
                // Inner columns go into an empty Result so they can be filtered before being
                // merged back into the outer list.
                Result.Clear();

                // Store away the scoped set of FROM tables
                var outerScopeFromTables = new HashSet<string>(fromTablesInCurrentQuery);
                fromTablesInCurrentQuery.Clear();

                // The FROM clause is walked last and only records table names, so
                // fromTablesInCurrentQuery holds this subquery's own tables when the filter below
                // runs.
                innerQuery.SelectClause.Accept(this);
                innerQuery.WhereClause?.Accept(this);
                innerQuery.GroupByClause?.Accept(this);
                innerQuery.HavingClause?.Accept(this);
                innerQuery.OrderByClause?.Accept(this);
                innerQuery.FromClause.Accept(this);

                // Repeated columns of tables in the inner query's FROM clause must not be included in the result
                repeatedColumnsInOuterQuery.AddRange(Result.Where(c => !fromTablesInCurrentQuery.Contains(c.TableName)));
                // Example: an inner column qualified by outer alias o stays in the outer list,
                // while a column qualified by inner table i is dropped.
                Result = repeatedColumnsInOuterQuery;

                // Restore table scoping
                fromTablesInCurrentQuery = outerScopeFromTables;
            }

            public override void Visit(SqlSubqueryTableReference subqueryTableReference)
            {
                // Skip going into the referenced subquery - it is extracted when that query is formatted
            }

            public override void Visit(SqlTableNameReference tableNameReference)
            {
                // Remember tables to which we refer in the current query
                var tableNameOrAlias = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
                // The alias is preferred because the filter compares it against each column's
                // TableName, which carries the alias when one is given.
                fromTablesInCurrentQuery.Add(tableNameOrAlias);
            }
            
            public override void Visit(SqlColumnName columnName)
            {
                if (columnName.Metadata.Attributes.ContainsKey(RepeatedLevelsAttributeName))
                {
                    Result.Add(columnName);
                }
                base.Visit(columnName);
            }
        }

        /// <summary>
        /// Calls must pair with EndFormattingQuery; each enclosing level is saved, so nested
        /// queries restore their own list.
        /// </summary>
        public void StartFormattingQuery(SqlQuery query)
        {
            outerRepeatedColumns = currentRepeatedColumns;
            outerRepeatedColumnsStack.Push(currentRepeatedColumns);
            var extractor = new RepeatedColumnsExtractor();
            // The extractor walks the whole query, so a query with no tagged columns leaves an
            // empty list rather than null.
            extractor.Visit(query);
            currentRepeatedColumns = extractor.Result;
        }

        public void EndFormattingQuery()
        {
            // Unbalanced calls make Stack.Pop throw InvalidOperationException once the stack is
            // empty.
            currentRepeatedColumns = outerRepeatedColumnsStack.Pop();
        }

        /// <summary>
        /// Returns false and writes nothing for untagged columns. Otherwise it writes the alias of
        /// the deepest repeated level and appends the remaining name parts. Example: "a.b.c.d" with
        /// levels "0;2" gives flattened_a_b_c_ followed by .d.
        /// </summary>
        public bool FormatColumnIfRepeated(SqlColumnName columnName, BigQuerySqlFormatterVisitor formatter)
        {
            if (TryGetRepeatedLevels(columnName, out var levels))
            {
                var partsOfName = columnName.ColumnName.Split('.');
                var languageMetaDataName = GetFlattenedAlias(columnName, levels.Last());
                formatter.AppendIdentifier(null, languageMetaDataName);
                for (var i = levels.Last() + 1; i < partsOfName.Length; i++)
                {
                    formatter.Append(".");
                    formatter.AppendIdentifier(null, partsOfName[i]);
                }
                return true;
            }
            return false;
        }

        public void AppendUnnestForRepeatedColumns(string tableNameOrAlias, BigQuerySqlFormatterVisitor formatter)
        {
            // Requires StartFormattingQuery to have run first; before that currentRepeatedColumns
            // is null and this line throws.
            var unnestedColumns = currentRepeatedColumns.Where(c => c.TableName == tableNameOrAlias);

            // Scoped to this call. It prevents a shared prefix from being unnested twice, e.g.
            // "a.x" and "a.y" both with level 0 produce a single join for "a".
            var alreadyFormattedUnionAlias = new HashSet<string>();

            foreach (var columnName in unnestedColumns)
            {
                if (TryGetRepeatedLevels(columnName, out var levels))
                {
                    var partsOfName = columnName.ColumnName.Split('.');
                    string previousFlattenedAlias = null;
                    var previousLevel = 0;
                    // Example for table T and "a.b.c.d" with levels "0;2": first UNNEST(T.a) AS
                    // flattened_a_, then UNNEST(flattened_a_.b.c) AS flattened_a_b_c_. Each level
                    // after the first is unnested from the previous alias.
                    for (var levelIndex = 0; levelIndex < levels.Count; levelIndex++)
                    {
                        var level = levels[levelIndex];

                        // No need to go deeper into levels that we know are already unnested
                        var flattenedAlias = GetFlattenedAlias(columnName, level);
                        if (!alreadyFormattedUnionAlias.Contains(flattenedAlias))
                        {
                            formatter.Append(" LEFT JOIN UNNEST(");
                            if (levelIndex == 0)
                            {
                                formatter.AppendIdentifier(null, columnName.TableName);
                            }
                            else
                            {
                                formatter.AppendIdentifier(null, previousFlattenedAlias);
                            }
                            // Appends the name parts between the previous repeated level
                            // (exclusive) and this one (inclusive); these are the path inside the
                            // previous element.
                            for (var i = previousLevel; i <= level; i++)
                            {
                                formatter.Append(".");
                                formatter.AppendIdentifier(null, partsOfName[i]);
                            }
                            formatter.Append(") AS ");
                            formatter.AppendIdentifier(null, flattenedAlias);
                            alreadyFormattedUnionAlias.Add(flattenedAlias);
                        }

                        // The previous alias and level are updated even when the join was skipped,
                        // so deeper levels still chain from the right alias.
                        previousLevel = level + 1;
                        previousFlattenedAlias = flattenedAlias;
                    }
                }
            }
        }

        /// <summary>
        /// Answers only for the query level currently being formatted, and throws before
        /// StartFormattingQuery has been called.
        /// </summary>
        public bool HasRepeatedColumns(string tableNameOrAlias)
        {
            return currentRepeatedColumns.Any(c => c.TableName == tableNameOrAlias);
        }

        private static bool TryGetRepeatedLevels(SqlColumnName columnName, out List<int> levels)
        {
            if (columnName.Metadata.Attributes.TryGetValue(RepeatedLevelsAttributeName, out var repeatedLevelsString))
            {
                var repeatedLevels = repeatedLevelsString.Split(';');
                // Parsing is culture-invariant, and a non-integer entry throws FormatException.
                // Each level must be smaller than the number of name parts, or the indexing in the
                // callers throws.
                levels = repeatedLevels.Select(l => int.Parse(l, CultureInfo.InvariantCulture)).ToList();
                return true;
            }

            levels = null;
            return false;
        }

        /// <summary>
        /// Builds "flattened_" followed by each name part up to the level, each part followed by an
        /// underscore. Example: "a.b.c" at level 1 gives "flattened_a_b_". The result is cached per
        /// table.
        /// </summary>
        private string GetFlattenedAlias(SqlColumnName columnName, int level)
        {
            var partsOfName = columnName.ColumnName.Split('.');
            StringBuilder flattenedAliasBase = new StringBuilder("flattened_");
            for (var i = 0; i <= level; i++)
            {
                flattenedAliasBase.Append(partsOfName[i]).Append('_');
            }

            var flattenedAlias = flattenedAliasBase.ToString();
            if (tableFlattenedAliasPairToUniqueAlias.TryGetValue(new Tuple<string, string>(columnName.TableName, flattenedAlias), out var uniqueFlattenedAlias))
            {
                return uniqueFlattenedAlias;
            }

            // Google BigQuery will not accept flattened aliases with the same name for the same table, so we need to make sure that they are unique
            var uniqueAlias = Strings.GenerateUnique(flattenedAlias, tableFlattenedAliasPairToUniqueAlias.Values);
            // The generated alias is checked against every alias handed out so far, across all
            // tables.
            tableFlattenedAliasPairToUniqueAlias.Add(new Tuple<string, string>(columnName.TableName, flattenedAlias), uniqueAlias);
            return uniqueAlias;
        }
    }
}
