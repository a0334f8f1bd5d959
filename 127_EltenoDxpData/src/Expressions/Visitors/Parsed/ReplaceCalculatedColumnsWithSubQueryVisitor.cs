/*
 * Rewrites each reference to a table that has calculated columns into nested sub-queries, one
 * layer per calculated column, so each expression is computed in its own SELECT over the layer
 * below it. The public constructor builds a per-table dependency graph from the used columns and
 * keeps only graphs that contain a calculated column. GetNewCreator hands the same map and context
 * to every new instance. Replace splits each graph's sorted columns into plain columns selected
 * as-is and calculated columns computed one per layer, following the references that
 * EnumerateReferencedColumns yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    [DoNotUseOutsideAssembly]
    internal sealed class ReplaceCalculatedColumnsWithSubQueryVisitor : ParsedCreator
    {
        /// <summary>
        /// Keyed by table name; holds only tables whose graph reached a calculated column, so
        /// Replace can skip all others.
        /// </summary>
        private readonly Dictionary<string, ConnectedComponents<DataColumn>> tableToConnectedComponents;
        private readonly QualifiedTypeCheckContext context;

        public ReplaceCalculatedColumnsWithSubQueryVisitor(Dictionary<string, HashSet<QualifiedName>> tableToUsedColumns, QualifiedTypeCheckContext context)
        {
            tableToConnectedComponents = new Dictionary<string, ConnectedComponents<DataColumn>>();

            this.context = context;

            foreach (KeyValuePair<string, HashSet<QualifiedName>> kvp in tableToUsedColumns)
            {
                // Tables the context cannot resolve are skipped and never get an entry.
                if (context.TryGetDataTable(kvp.Key, out DataTable table))
                {
                    // Seeds the graph with every used column plus all columns reached transitively
                    // through calculated-column expressions; duplicates collapse in the set.
                    HashSet<DataColumn> initialSet = new HashSet<DataColumn>();
                    foreach (QualifiedName name in kvp.Value)
                    {
                        if (table.Columns.TryGetValue(name.Name, out DataColumn column))
                        {
                            initialSet.Add(column);
                            foreach (DataColumn referencedColumn in EnumerateReferencedColumns(table, column, true))
                            {
                                initialSet.Add(referencedColumn);
                            }
                        }
                    }

                    bool hasCalculatedColumn = false;
                    // Gives only direct references of calculated columns; plain columns have no
                    // dependencies. Calling it on a calculated column also sets
                    // hasCalculatedColumn, which the closure shares with the check below.
                    TopologicalSort.DependencyGetter<DataColumn> getter = column =>
                    {
                        HashSet<DataColumn> set = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                        if (column.Source is CalculatedColumnImpl)
                        {
                            hasCalculatedColumn = true;
                            set.AddRange(EnumerateReferencedColumns(table, column, false));
                        }
                        return set;
                    };

                    ConnectedComponents<DataColumn> cc = new ConnectedComponents<DataColumn>(initialSet, getter);

                    // The flag is read right after the ConnectedComponents constructor, so it
                    // reflects only the getter calls made by then.
                    if (hasCalculatedColumn)
                    {
                        tableToConnectedComponents.Add(kvp.Key, cc);
                    }
                }
            }
        }

        private ReplaceCalculatedColumnsWithSubQueryVisitor(Dictionary<string, ConnectedComponents<DataColumn>> tableToConnectedComponents, QualifiedTypeCheckContext context)
        {
            this.tableToConnectedComponents = tableToConnectedComponents;
            this.context = context;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceCalculatedColumnsWithSubQueryVisitor(tableToConnectedComponents, context);
        }

        protected override ParsedSqlAst Replace(ParsedViewObject old)
        {
            // Views of tables without calculated columns get the default handling.
            if (!tableToConnectedComponents.TryGetValue(old.MainTableName, out ConnectedComponents<DataColumn> connectedComponents))
            {
                return base.Replace(old);
            }

            List<QualifiedName> itemsToSelect = new List<QualifiedName>();
            Queue<DataColumn> unprocessedColumns = new Queue<DataColumn>();

            // Plain columns go straight into the select list; calculated ones are queued in the
            // order the sorted queue yields them, and that order decides which layer computes each
            // one.
            foreach (ConnectedComponent<DataColumn> connectedComponent in connectedComponents)
            {
                Queue<DataColumn> topologicalSortedQueue = connectedComponent.GetTopologicalSortedQueue();
                while (topologicalSortedQueue.Count > 0)
                {
                    if (topologicalSortedQueue.Peek().Source is CalculatedColumnImpl)
                    {
                        unprocessedColumns.Enqueue(topologicalSortedQueue.Dequeue());
                    }
                    else
                    {
                        itemsToSelect.Add(topologicalSortedQueue.Dequeue().QualifiedName);
                    }
                }
            }

            // Starts from the original view object, which ends up as the innermost FROM. Example:
            // plain A and calculated B = A + 1, C = B * 2 queued as B, C give pass 1 SELECT A,
            // B-expr FROM T AS T, pass 2 SELECT A, B, C-expr FROM (...) AS T, and pass 3 SELECT A,
            // B, C FROM (...) AS T, after which the empty queue ends the loop; n calculated
            // columns give n + 1 layers.
            ParsedTableDefinition workingDefinition = old;
            bool isDone = false;
            while (!isDone)
            {
                isDone = true;
                ImmutableListBuilder<ParsedSelectItem> selectItems = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());

                foreach (QualifiedName name in itemsToSelect)
                {
                    selectItems.Add(ParsedSelectItem.Column(name, name.Name));
                }

                // Only one calculated column is added per pass, so its expression sees only the
                // columns selected by the layers beneath it.
                if (unprocessedColumns.Count != 0)
                {
                    isDone = false;
                    DataColumn column = unprocessedColumns.Dequeue();
                    CalculatedColumnImpl calculatedColumnImpl = (CalculatedColumnImpl)column.Source;
                    CalculatedColumnProducer cachedProducer = (CalculatedColumnProducer)calculatedColumnImpl.Producer;
                    ColumnExpressionParsed expressionParsed = cachedProducer.ParsedExpression;
                    // An invalid calculated column still yields a value, a NULL cast to its
                    // fallback type, so the column keeps its name and a type.
                    if (!calculatedColumnImpl.IsValid)
                    {
                        expressionParsed = new ColumnExpressionParsed(ParsedSelectItem.Cast(ParsedSelectItem.Null, cachedProducer.InvalidDataType));
                    }

                    QualifiedName columnName = new QualifiedName(column.Name, old.MainTableName);
                    // The expression is wrapped together with a reference to the column itself,
                    // aliased with the column name and qualified with the main table name.
                    ColumnExpressionParsed actualParsed = new ColumnExpressionParsed(
                        ParsedSelectItem.FunctionCall(
                            "_InternalOverrideProperties",
                            new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { expressionParsed.WithoutAlias(false).SyntaxTree, ParsedSelectItem.Column(columnName) }),
                            new ParsedAlias(columnName.Name))
                    ).QualifyNames(columnName.TableName);

                    selectItems.Add(actualParsed.SyntaxTree);

                    // Later passes then select the computed column by name like any plain column.
                    itemsToSelect.Add(columnName);
                }

                // Every pass, including the last one with nothing left to compute, wraps the
                // current definition in a non-aggregated SELECT used as a sub-query named after
                // the main table, so outer references keep resolving.
                workingDefinition = ParsedSelectStatement
                    .SelectNotAggregated(selectItems.Build())
                    .From(workingDefinition)
                    .AsSubQuery(old.MainTableName);
            }

            return workingDefinition;
        }

        /// <summary>
        /// Yields nothing for plain columns or invalid expressions. Names are matched by their Name
        /// part only against the same table, and unknown names are skipped. With recurse, each
        /// referenced column's own references follow it depth-first, and a column may be yielded
        /// more than once.
        /// </summary>
        private static IEnumerable<DataColumn> EnumerateReferencedColumns(DataTable table, DataColumn column, bool recurse)
        {
            if (!(column.Source is CalculatedColumnImpl impl))
            {
                yield break;
            }

            ColumnExpressionParsed parsed = ((CalculatedColumnProducer)impl.Producer).ParsedExpression;
            if(!parsed.IsValid)
            {
                yield break;
            }

            foreach (QualifiedName name in parsed.ColumnNamesQualified)
            {
                if (table.Columns.TryGetValue(name.Name, out DataColumn referencedColumn))
                {
                    yield return referencedColumn;
                    if (recurse)
                    {
                        foreach (DataColumn node in EnumerateReferencedColumns(table, referencedColumn, true))
                        {
                            yield return node;
                        }
                    }
                }
            }
        }
    }
}
