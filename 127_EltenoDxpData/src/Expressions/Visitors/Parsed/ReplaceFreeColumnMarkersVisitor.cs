/*
 * Rewrites select clauses so that each select item naming a free column marker is expanded into
 * the columns that marker depends on, or into a count when it depends on nothing. With
 * removeMarkersInstead set, matching markers are dropped instead. Only plain column items directly
 * in the select list are checked; all other items are kept unchanged.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces free column markers with count aggregation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReplaceFreeColumnMarkersVisitor : ParsedCreator
    {
        /// <summary>
        /// Maps a marker column name to the names of the columns it stands for; an empty list means
        /// a count is selected in its place.
        /// </summary>
        private readonly IDictionary<string, List<string>> freeColumns;
        private readonly bool removeMarkers;

        public ReplaceFreeColumnMarkersVisitor(IDictionary<string, List<string>> freeColumns)
            : this(freeColumns, false)
        {
            this.freeColumns = freeColumns;
        }

        public ReplaceFreeColumnMarkersVisitor(IDictionary<string, List<string>> freeColumns, bool removeMarkersInstead)
        {
            this.freeColumns = freeColumns;
            this.removeMarkers = removeMarkersInstead;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceFreeColumnMarkersVisitor(this.freeColumns, this.removeMarkers);
        }

        protected override ParsedSqlAst Replace(ParsedSelectClause old)
        {
            ImmutableListBuilder<ParsedSelectItem> list = new ImmutableListBuilder<ParsedSelectItem>(old.Columns.Count);

            foreach (ParsedSelectItem node in old.Columns)
            {
                ParsedColumnObject columnObject = node as ParsedColumnObject;
                // Lookup is by the column's unqualified name.
                if (columnObject != null && this.freeColumns.TryGetValue(columnObject.QualifiedColumnName.Name, out List<string> dependencyList))
                {
                    if (!this.removeMarkers)
                    {
                        if (dependencyList.Count == 0)
                        {
                            // A fresh GUID string gives each generated count its own alias, so two
                            // counts in one clause get different aliases.
                            ParsedFunctionCall count = ParsedSelectItem.FunctionCall("Count", ParsedSelectItem.EmptyList, new ParsedAlias(System.Guid.NewGuid().ToString()));
                            list.Add(count);
                        }
                        else
                        {
                            foreach (string name in dependencyList)
                            {
                                // Dependency columns are qualified with the marker's table and
                                // aliased with their own names.
                                list.Add(ParsedSelectItem.Column(new QualifiedName(name, columnObject.QualifiedColumnName.TableName), name));
                            }
                        }
                    }
                }
                else
                {
                    list.Add(node);
                }
            }

            // The cached, aggregation, DISTINCT and TOP settings are carried over; only the item
            // list changes.
            return new ParsedSelectClause(list.Build(), old.Cached, old.NotAggregated, old.Distinct, old.TopClause);
        }
    }
}
