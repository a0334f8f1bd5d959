/*
 * Turns a list of column pairs into one relation expression per ordered table pair, then brings
 * the data manager's relations in line with that list. CreateRelations first groups the pairs by
 * left table and then by right table, joining their expressions with " and ". It then removes
 * every existing relation whose two tables have no entry in either direction. Last, it updates
 * each relation whose parsed expression differs, or adds a relation where none exists, and
 * collects the tables it touched. TryValidateRelationPair separately type checks a single pair
 * against a context.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Relations
{
    /// <summary>
    /// Utilities for creating a data relation for a data manager from a list of <see cref="RelationColumnPair"/>s.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static partial class RelationsPairUtilities
    {
        /// <summary>
        /// Rebuilds the pair's unescaped-free expression (prettyPrint false), parses it and type
        /// checks it with the left table as the current table. Only ExpressionException and
        /// NameArgumentException are caught and recorded in errors; any other exception propagates
        /// to the caller. Returns true when nothing was caught.
        /// </summary>
        public static bool TryValidateRelationPair(QualifiedTypeCheckContext typeCheckContext, RelationColumnPair pair, out IList<Exception> errors)
        {
            errors = new List<Exception>();
            try
            {
                RelationExpressionParsed.Create(pair.GetExpression(false)).CreateTypecheckedExpression(typeCheckContext, pair.LeftTable);
            }
            catch (ExpressionException e)
            {
                errors.Add(e);
            }
            catch (NameArgumentException e)
            {
                errors.Add(e);
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Creates the relations between two tables for a data managers.
        /// </summary>
        /// <param name="dataManager">The data manager where the relations dialog is to be applied.</param>
        /// <param name="changedRelations">The list of <see cref="RelationColumnPair"/>s to modify.</param>
        /// <returns>A set of <see cref="DataTable"/>s that have been changed by the creation of the relations.</returns>
        public static Set<DataTable> CreateRelations(DataManager dataManager, List<RelationColumnPair> changedRelations)
        {
            // Only the pairs passed in are grouped, so a relation between tables that appear in no
            // pair is deleted in the next step.
            Dictionary<DataTable, Dictionary<DataTable, string>> leftToRightToRelation = BuildExpressionsForRelations(dataManager, changedRelations);

            RemoveDeletedRelations(dataManager, leftToRightToRelation);

            return AddOrChangeRelations(dataManager, leftToRightToRelation);
        }

        private static void RemoveDeletedRelations(DataManager dataManager, Dictionary<DataTable, Dictionary<DataTable, string>> leftToRightToRelation)
        {
            // A relation is kept when its tables still have an entry, in either direction;
            // the collection is copied first because it changes while removing.
            foreach (DataRelation relation in new List<DataRelation>(dataManager.Relations))
            {
                // A relation survives if the grouping has its tables in either order, because
                // pairs may name the tables the other way round from the stored relation.
                if (!HasEntry(leftToRightToRelation, relation.LeftTable, relation.RightTable) &&
                    !HasEntry(leftToRightToRelation, relation.RightTable, relation.LeftTable))
                {
                    dataManager.Relations.Remove(relation);
                }
            }
        }

        private static bool HasEntry(Dictionary<DataTable, Dictionary<DataTable, string>> leftToRightToRelation, DataTable leftTable, DataTable rightTable)
        {
            Dictionary<DataTable, string> rightTables;
            // Direction matters here: an entry for A to B does not count as an entry for B to A.
            return leftToRightToRelation.TryGetValue(leftTable, out rightTables) && rightTables.ContainsKey(rightTable);
        }

        private static Set<DataTable> AddOrChangeRelations(DataManager dataManager, Dictionary<DataTable, Dictionary<DataTable, string>> leftToRightToRelation)
        {
            var changedTables = new Set<DataTable>();

            foreach (var leftAndRightTables in leftToRightToRelation)
            {
                foreach (var rightTableAndRelation in leftAndRightTables.Value)
                {
                    DataTable leftTable = leftAndRightTables.Key;
                    DataTable rightTable = rightTableAndRelation.Key;
                    string relation = rightTableAndRelation.Value;

                    // modify or add relations
                    DataRelation existingDataRelation = dataManager.Relations.FindRelation(leftTable, rightTable);
                    if (existingDataRelation != null)
                    {
                        // Comparing parsed expressions means a relation with an equal expression
                        // is left untouched, and its tables are not reported as changed.
                        if (!existingDataRelation.ParsedExpression.IsEqualTo(RelationExpressionParsed.Create(relation), true, false))
                        {
                            try
                            {
                                existingDataRelation.Expression2 = relation;
                            }
                            catch (ArgumentException ex)
                            {
                                // Failures from the relation setter are rethrown as DataException;
                                // the two tables are added to the changed set only after the
                                // assignment succeeds.
                                throw new DataException("Relation", ex);
                            }

                            changedTables.Add(leftTable);
                            changedTables.Add(rightTable);
                        }
                    }
                    else
                    {
                        try
                        {
                            // A failed add throws before the tables are recorded, so the returned
                            // set holds only tables whose relations were actually changed or
                            // added.
                            dataManager.Relations.Add2(leftTable, rightTable, relation);
                        }
                        catch (ArgumentException ex)
                        {
                            throw new DataException("Relation", ex);
                        }
                        changedTables.Add(leftTable);
                        changedTables.Add(rightTable);
                    }
                }
            }

            return changedTables;
        }

        private static Dictionary<DataTable, Dictionary<DataTable, string>> BuildExpressionsForRelations(DataManager dataManager, IEnumerable<RelationColumnPair> relationColumnPairs)
        {
            var leftToRightToRelation = new Dictionary<DataTable, Dictionary<DataTable, string>>();

            foreach (var relCol in relationColumnPairs)
            {
                // The pair's table names are looked up by name in the data manager's tables to get
                // the dictionary keys.
                DataTable leftTable = dataManager.Tables[relCol.LeftTable];
                DataTable rightTable = dataManager.Tables[relCol.RightTable];
                // The escaped form (prettyPrint false) is used, since this string becomes the
                // stored relation expression.
                string relationColumn = relCol.GetExpression(false);

                Dictionary<DataTable, string> tables;

                if (!leftToRightToRelation.TryGetValue(leftTable, out tables))
                {
                    tables = new Dictionary<DataTable, string>();
                    leftToRightToRelation.Add(leftTable, tables);
                }

                string relationString;
                if (!tables.TryGetValue(rightTable, out relationString))
                {
                    relationString = relationColumn;
                }
                else
                {
                    // For example, two pairs from table A to table B with expressions e1 and e2
                    // give "e1 and e2", in pair order. A pair from B to A goes into a separate
                    // entry under B.
                    relationString = relationString + " and " + relationColumn;
                }

                tables[rightTable] = relationString;
            }
            return leftToRightToRelation;
        }
    }
}
