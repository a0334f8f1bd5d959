using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Visitors
{
    /// <summary>
    /// Analyzes a FROM clause and maps the table aliases to data relations in a <see cref="DataRelationSchemaCollection"/>.
    /// </summary>
    internal sealed class QuerySchemaRelations : SqlQueryWalker
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(QuerySchemaRelations));
        private readonly DataRelationSchemaCollection schemaRelations;
        private readonly IDictionary<string, string> tableAliasToName;

        private QuerySchemaRelations(DataRelationSchemaCollection schemaRelations, IDictionary<string, string> tableAliasToName)
        {
            // Keys are the right-hand aliases of the joins; a repeated alias overwrites the
            // earlier entry.
            TableAliasToRelation = new Dictionary<string, ValueTuple<string, DataRelationSchema>>();
            this.schemaRelations = schemaRelations;
            this.tableAliasToName = tableAliasToName;
        }

        /// <summary>
        /// Gets a dictionary with type-safe aliases mapped to data relations in the schema.
        /// </summary>
        public IDictionary<string, ValueTuple<string, DataRelationSchema>> TableAliasToRelation { get; }

        /// <summary>
        /// Gets the main table in the FROM clause.
        /// </summary>
        public SqlTableNameReference MainTable { get; private set; }

        /// <summary>
        /// Analyzes a FROM clause and maps the table aliases to data relations in a <see cref="DataRelationSchemaCollection"/>
        /// </summary>
        /// <param name="fromClause">A FROM clause with JOIN operations.</param>
        /// <param name="schemaRelations">An object of type DataRelationSchemaCollection.</param>
        /// <returns>An object of type QuerySchemaRelations which has been visited.</returns>
        /// <exception cref="InvalidOperationException">Thrown if column pairs can't be found in a JOIN condition.</exception>
        public static QuerySchemaRelations Analyze(SqlFromClause fromClause, DataRelationSchemaCollection schemaRelations)
        {
            // The alias map is built before the walk, because each join's left table name is
            // looked up in it while visiting.
            IDictionary<string, string> aliasToName = TableAliases.GetAliasToNameMapping(fromClause);
            var relationVisitor = new QuerySchemaRelations(schemaRelations, aliasToName);
            fromClause.Accept(relationVisitor);
            return relationVisitor;
        }

        #region ISqlQueryVisitor Members
        /// <summary>
        /// Visits a <see cref="SqlLeftOuterJoinOperation"/>.
        /// </summary>
        /// <param name="leftOuterJoinOperation">The <see cref="SqlLeftOuterJoinOperation"/>.</param>
        public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
        {
            VisitJoinOperation(leftOuterJoinOperation);
        }

        /// <summary>
        /// Visits a <see cref="SqlRightOuterJoinOperation"/>.
        /// </summary>
        /// <param name="rightOuterJoinOperation">The <see cref="SqlRightOuterJoinOperation"/>.</param>
        public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
        {
            VisitJoinOperation(rightOuterJoinOperation);
        }

        /// <summary>
        /// Visits a <see cref="SqlInnerJoinOperation"/>.
        /// </summary>
        /// <param name="innerJoinOperation">The <see cref="SqlInnerJoinOperation"/>.</param>
        public override void Visit(SqlInnerJoinOperation innerJoinOperation)
        {
            VisitJoinOperation(innerJoinOperation);
        }

        /// <summary>
        /// Visits a <see cref="SqlFullOuterJoinOperation"/>.
        /// </summary>
        /// <param name="fullOuterJoinOperation">The <see cref="SqlFullOuterJoinOperation"/>.</param>
        public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
        {
            VisitJoinOperation(fullOuterJoinOperation);
        }

        /// <summary>
        /// Visits a <see cref="SqlCrossJoinOperation"/>.
        /// </summary>
        /// <param name="crossJoinOperation">The <see cref="SqlCrossJoinOperation"/>.</param>
        public override void Visit(SqlCrossJoinOperation crossJoinOperation)
        {
            VisitJoinOperation(crossJoinOperation);
        }

        private void VisitJoinOperation(SqlJoinOperation joinOperation)
        {
            if (joinOperation.Right is SqlTableNameReference right)
            {
                string rightTableName = right.TableName.Name;
                // An unaliased table is keyed by its own name, so that name must match the table
                // names used in the JOIN condition.
                string rightAlias = right.Alias ?? rightTableName;

                // The right table's alias is given as the table to put first, so Item1 of each
                // pair is the right table's column and Item2 is the other side's.
                List<ValueTuple<SqlColumnName, SqlColumnName>> requiredPairs = ColumnPairFinder.FindPairs(rightAlias, joinOperation.Condition);
                // A join without column comparisons, including a cross join, has no pairs and is
                // rejected here.
                if (!requiredPairs.Any())
                {
                    if (Logger.IsErrorEnabled)
                    {
                        // The condition is formatted only when error logging is on, to avoid
                        // formatting text that would be discarded.
                        var conditionString = joinOperation.Condition.PrettyPrint();
                        Logger.ErrorFormat("Could not find any column pairs in JOIN condition '{0}'.", conditionString);
                    }
                    throw ExceptionHelper.InvalidOperation("Could not find any column pairs in JOIN condition.");
                }

                // Only the first pair decides the other table; the remaining pairs are assumed to
                // refer to the same table.
                string leftTableName = requiredPairs[0].Item2.TableName;
                if (!tableAliasToName.TryGetValue(leftTableName, out string leftAlias))
                {
                    leftAlias = leftTableName; // Use the table name if no alias has been defined.
                }
                // The right table is passed as the schema's left table and the resolved other name
                // as its right table, matching the orientation of the pairs.
                DataRelationSchema relationSchema = FindRelationSchema(rightTableName, leftAlias, requiredPairs);

                if (relationSchema == null)
                {
                    // The message lists both column lists in pair order, e.g. "Orders(CustId) <-
                    // c(Id)".
                    string relationName = Localization.FormatInvariant("{0}({1}) <- {2}({3})", rightTableName, string.Join(", ", requiredPairs.Select(c => c.Item1.ColumnName)), leftAlias, string.Join(", ", requiredPairs.Select(c => c.Item2.ColumnName)));
                    throw ExceptionHelper.InvalidOperation("Could not find relation '{0}' in the schema.", relationName);
                }

                // The unresolved table name from the condition is stored, not the resolved alias.
                TableAliasToRelation[rightAlias] = (leftTableName, relationSchema);
            }

            // Joins nest on their left side, so the walk follows the left branch down until it
            // reaches a plain table, which becomes MainTable.
            if (joinOperation.Left is SqlTableNameReference left)
            {
                MainTable = left;
            }
            else
            {
                // A left side that is itself a join is visited recursively, so every join in the
                // chain is recorded.
                joinOperation.Left.Accept(this);
            }
        }

        /// <summary>
        /// A relation matches only if both table names match, it has the same number of pairs, and
        /// every one of its pairs is among the required pairs. With duplicate pairs, counts can
        /// match while the sets differ.
        /// </summary>
        private DataRelationSchema FindRelationSchema(string leftTable, string rightTable, IList<ValueTuple<SqlColumnName, SqlColumnName>> requiredPairs)
        {
            bool IsRequiredPair(Tuple<DataColumnSchema, DataColumnSchema> relationSchemaPair)
            {
                foreach ((SqlColumnName leftName, SqlColumnName rightName) in requiredPairs)
                {
                    if (leftName.ColumnName == relationSchemaPair.Item1.Name && rightName.ColumnName == relationSchemaPair.Item2.Name)
                    {
                        return true;
                    }
                }
                return false;
            }

            foreach (DataRelationSchema relation in schemaRelations)
            {
                // Table names are compared with ordinal, case-sensitive string equality.
                if (relation.LeftTable.Name != leftTable || relation.RightTable.Name != rightTable || relation.ColumnPairs.Count != requiredPairs.Count)
                {
                    continue;
                }

                bool valid = true;
                foreach (Tuple<DataColumnSchema, DataColumnSchema> p in relation.ColumnPairs)
                {
                    if (!IsRequiredPair(p))
                    {
                        valid = false;
                        break;
                    }
                }
                if (valid)
                {
                    // The first matching relation in collection order wins; later matches are
                    // never looked at.
                    return relation;
                }
            }
            return null;
        }

        #endregion
    }
}
