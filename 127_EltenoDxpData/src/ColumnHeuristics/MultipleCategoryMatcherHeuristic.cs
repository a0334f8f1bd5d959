/*
 * Matches a column against several registered value lists and applies the property update of the
 * first list that contains all of the column's values. TryGetExpression emits one CASE expression
 * per input column, which the caller runs in a query. GetResult reads back the integer that CASE
 * produced and maps it to an updater. Values columns, updaters and applicability predicates are
 * aligned by position, and the CASE result is that position.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class MultipleCategoryMatcherHeuristic<T> : ColumnHeuristic
    {
        private readonly ImmutableList<CxxDataColumn> valuesColumns;

        private readonly ImmutableList<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>> propertiesUpdater;

        private readonly ImmutableList<Predicate<ImmutableDataColumnProperties>> isApplicable;

        public MultipleCategoryMatcherHeuristic(
            ColumnHeuristicsStorage storage,
            string name,
            DataType matchDataType,
            ImmutableList<T[]> values,
            ImmutableList<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>> propertiesUpdater,
            ImmutableList<Predicate<ImmutableDataColumnProperties>> isApplicable,
            ImmutableList<ColumnOrigin> origins)
            : base(name, matchDataType)
        {
            // T must be the data type's representation type, because the values arrays are stored
            // as columns of that type.
            Robustness.Validate(matchDataType.RepresentationType == typeof(T), "Type should match datatype");

            var valuesColumnsBuilder = new ImmutableListBuilder<CxxDataColumn>();
            // Position i here must match origins[i], propertiesUpdater[i] and isApplicable[i];
            // GetResult relies on that alignment.
            for (int i = 0; i < values.Count; i++)
            {
                var column = storage.GetColumn(values[i], matchDataType, origins[i]);
                valuesColumnsBuilder.Add(column);
            }

            valuesColumns = valuesColumnsBuilder.Build();
            this.propertiesUpdater = propertiesUpdater;
            this.isApplicable = isApplicable;
        }

        public override TResult Accept<TResult>(HeuristicsVisitor<TResult> visitor)
            => visitor.Visit(this);

        public override bool TryGetExpression(string tableName, ImmutableDataColumnProperties inputProperties, QualifiedTypeCheckContext tcc, IDictionary<string, TableMetadata> tablesInScope, out ParsedSelectItem matchingExpression)
        {
            var cases = new ImmutableListBuilder<ParsedWhenClause>();

            var inputColumn = ParsedSelectItem.Column(new QualifiedName(inputProperties.Name, tableName));
            for (int i = 0; i < valuesColumns.Count; i++)
            {
                // A list is tested only if its predicate accepts the current properties; for list
                // comparers, that means the column still has the type's default comparer.
                if (isApplicable[i](inputProperties))
                {
                    var otherColumn = valuesColumns[i];
                    var otherQualifiedColumnName = ParsedSelectItem.Column(new QualifiedName(otherColumn.Properties.Name, otherColumn.TableId.LowLevelRepresentation));

                    // Register column before
                    if (!tcc.ContainsTable(otherColumn.TableId.LowLevelRepresentation))
                    {
                        tcc.AddColumnAsTable(otherColumn.TableId.LowLevelRepresentation, otherColumn);
                        tablesInScope.Add(otherColumn.TableId.LowLevelRepresentation, new TableMetadata(EmptyDataPropertyRegistry.Instance, new[] { otherColumn }));
                    }

                    // A null result of AllIn counts as false. The WHEN yields the list position:
                    // if only lists 0 and 2 apply and the values lie only in list 2, the CASE
                    // gives 2.
                    cases.Add(new ParsedWhenClause(
                        ParsedSelectItem.SubstituteNull(ParsedSelectItem.AllIn(inputColumn, otherQualifiedColumnName), ParsedSelectItem.False),
                        ParsedSelectItem.Constant(i, DataType.Integer)));
                }
            }

            // With no applicable list, this heuristic adds nothing to the caller's select list.
            if (cases.Count == 0)
            {
                matchingExpression = null;
                return false;
            }

            // In a searched CASE the first true WHEN wins, so an earlier list takes precedence;
            // the ELSE value -1 means that no list matched.
            matchingExpression = new ParsedSearchedCase(cases.Build(), ParsedSelectItem.MinusOne);
            return true;
        }

        public override ImmutableDataColumnProperties GetResult(CxxReader reader, ulong index, ImmutableDataColumnProperties inputProperties)
        {
            int[] matchIndex = new int[1];
            bool[] isNull = new bool[1];
            // Reads the single integer at the given position of the result row.
            reader.ReadInt(index, matchIndex, isNull, 1);

            var resultIndex = matchIndex[0];
            // A value of -1 comes from the ELSE branch, and the properties are returned unchanged.
            if (resultIndex == -1)
                return inputProperties;

            // The value is the list position written by the matching WHEN clause, so it selects
            // that list's updater.
            return propertiesUpdater[resultIndex](inputProperties);
        }

        /// <summary>
        /// The values columns belong to the shared storage, whose Dispose removes their tables, so
        /// nothing is released here.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
