/*
 * Maps between node indexes and table row indexes, in one of two ways. For a column, node indexes
 * are the ranks of the included distinct values, and every lookup runs a query against the column.
 * For a hierarchy, an IndexMap translates node indexes into the hierarchy's own nodes before the
 * hierarchy looks up rows. The public class checks single-index arguments against NodeCount or
 * RowCount, then hands every call to the Impl chosen by its constructor.
 */
using System;
using System.Linq;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data {
		/// <summary>
		/// Public facade over one private strategy. The two set-taking lookups are not
		/// range-checked here; for columns, ColumnImpl checks the set capacities itself.
		/// </summary>
		[ApiVersion("2.0")]
		public sealed class NodeToRowIndexMap {
			public int RowCount {
				[ApiVersion("2.0")] get => impl.RowCount;
			}
			public int NodeCount {
				[ApiVersion("2.0")] get => impl.NodeCount;
			}

			[ApiVersion("2.0")]
			public int GetRowOccurrenceCount(int nodeIndex) {
				Robustness.ValidateArgumentIndex(nameof(nodeIndex), NodeCount, nodeIndex);
				return GetRowIndexes(nodeIndex).Count;
			}
			[ApiVersion("2.0")]
			public int GetRowIndex(int nodeIndex) {
				Robustness.ValidateArgumentIndex(nameof(nodeIndex), NodeCount, nodeIndex);
				return impl.GetRowIndex(nodeIndex);
			}
			[ApiVersion("2.0")]
			public IndexSet GetRowIndexes(int nodeIndex) {
				Robustness.ValidateArgumentIndex(nameof(nodeIndex), NodeCount, nodeIndex);
				return impl.GetRowIndexes(nodeIndex);
			}
			[ApiVersion("2.0")]
			public IndexSet GetRowIndexes(IndexSet nodeIndexes) {
				return impl.GetRowIndexes(nodeIndexes);
			}
			[ApiVersion("2.0")]
			public int GetNodeIndex(int rowIndex) {
				Robustness.ValidateArgumentIndex(nameof(rowIndex), RowCount, rowIndex);
				return impl.GetNodeIndex(rowIndex);
			}
			[ApiVersion("2.0")]
			public IndexSet GetNodeIndexes(IndexSet rowIndexes) {
				return impl.GetNodeIndexes(rowIndexes);
			}

			/// <summary>
			/// The included set is wrapped read-only before it is stored, so this map never changes
			/// it through its own reference.
			/// </summary>
			internal NodeToRowIndexMap(CxxDataColumn column, IndexSet includedUniqueValues) {
				impl = new ColumnImpl(column, includedUniqueValues.AsReadOnly());
			}
			internal NodeToRowIndexMap(CxxDataHierarchy hierarchy, IndexSet includedNodes, IndexMap mapping) {
				impl = new HierarchyImpl(hierarchy, includedNodes.AsReadOnly(), mapping);
			}

			private readonly Impl impl;

			/// <summary>
			/// The public wrapper has already range-checked any single index before it reaches
			/// these members.
			/// </summary>
			private abstract class Impl {
				public abstract int RowCount { get; }
				public abstract int NodeCount { get; }
				public abstract int GetRowIndex(int nodeIndex);
				public abstract IndexSet GetRowIndexes(int nodeIndex);
				public abstract IndexSet GetRowIndexes(IndexSet nodeIndexes);
				public abstract int GetNodeIndex(int rowIndex);
                public abstract IndexSet GetNodeIndexes(IndexSet rowIndexes);
			}
			private sealed class ColumnImpl : Impl {
				public ColumnImpl(CxxDataColumn column, IndexSet includedUniqueValues) {
                    this.column = column;
                    this.includedUniqueValues = includedUniqueValues;
                    // Gives each instance a fresh table name. The type-check context, the metadata
                    // and every query's From clause all name the column by this one table.
                    this.tableName = Guid.NewGuid().ToString();
                }

				private readonly CxxDataColumn column;
				private readonly IndexSet includedUniqueValues;
				private readonly string tableName;
				/// <summary>
				/// Null until NodeIndicesPerRowQuery first builds it; after that it is reused by
				/// every query.
				/// </summary>
				private ParsedSelectItem nodeIndicesPerRow;

                /// <summary>
                /// Registers the given columns as one table under tableName, both for type checking
                /// and in a new MetadataBuilder. Every query method calls this again, so no context
                /// is kept between calls.
                /// </summary>
                private QualifiedTypeCheckContext CreateTypeCheckContext(ImmutableList<CxxDataColumn> columns, out MetadataBuilder metadataBuilder) {
                    var cxxLoadOptions = this.column.CxxSession;
                    var ctx = new QualifiedTypeCheckContext(this.column.GlobalMethodRegistry, EmptyDataPropertyRegistry.Instance, cxxLoadOptions);

                    ctx.AddColumnsAsTable(tableName, columns);

                    metadataBuilder = new MetadataBuilder(EmptyDataPropertyRegistry.Instance);
                    metadataBuilder.Add(tableName, columns);
                    return ctx;
                }
                private ParsedSelectItem NodeIndicesPerRowQuery {
					get {
						// Draining the enumeration makes the query actually run. It reads the
						// nodeIndicesPerRow field, so it must run only after that field is
						// assigned.
						void CacheQuery() {
							var queryOptimized = ParsedSelectStatement.SelectCachedNotAggregated(new[] { nodeIndicesPerRow })
								.From(tableName, tableName);
							var ctx = this.CreateTypeCheckContext(new ImmutableList<CxxDataColumn>(this.column), out var metadataBuilder);
							using (var options = new CxxQueryExecutionContext(ctx.Session)) {
								foreach (var value in CxxQueryExecutorUtilities.CalculateSingleColumnValues(ctx.Session,
									QueryExecutionUtilities.GetLowlevelQuery(new QueryExpressionParsed(queryOptimized, UsedPreprocessorVariables.None), ctx, tableName, options, metadataBuilder), options)) {
									// No work needed, the result is cached in cxxcallback
								}
							}
						}
                        // For a full included set, DENSE_RANK over the column minus one gives
                        // 0-based indexes of the distinct values, for example A→0, B→1, C→2.
                        if(this.nodeIndicesPerRow == null) {
                            var query = ParsedSelectItem
                              .DenseRank(ParsedSelectItem.Column(new QualifiedName(this.column.Name, tableName)))
                              .Minus(ParsedSelectItem.One);

                            if (this.includedUniqueValues.IsFull) {
                                this.nodeIndicesPerRow = query;
                                CacheQuery();
                            } else if(this.includedUniqueValues.IsEmpty) {
                                this.nodeIndicesPerRow = ParsedSelectItem.Null;
                            } else {
                                // Keeps the first-level rank only for included values and
                                // renumbers them with a second dense rank. With included set {0,2}
                                // over A,B,C, A stays 0 and C becomes 1, while B rows take the
                                // Null branch.
                                var inSetBuilder = new ImmutableListBuilder<ParsedSelectItem>();
                                foreach (var i in this.includedUniqueValues) {
                                    inSetBuilder.Add(ParsedSelectItem.Constant(i, DataType.Integer));
                                }
                                var withIncluded = ParsedSelectItem.If(query.In(inSetBuilder.Build()), query, ParsedSelectItem.Null);
                                this.nodeIndicesPerRow =
                                    ParsedSelectItem.DenseRank(withIncluded)
                                    .Minus(ParsedSelectItem.One);
                                CacheQuery();
                            }
                        }
						return this.nodeIndicesPerRow;
					}
				}

				public override int RowCount => column.RowCount;
				public override int NodeCount => this.includedUniqueValues.Count;
				
				/// <summary>
				/// Takes the first internal row index whose computed node index equals nodeIndex.
				/// If no row matches, the query yields null and the method returns -1.
				/// </summary>
				public override int GetRowIndex(int nodeIndex) {
					var query = ParsedSelectStatement.Select(ParsedSelectItem.FirstAgg(ParsedSelectItem.InternalRowIndex))
						.From(this.tableName)
						.Where(ParsedSelectItem.Equal(NodeIndicesPerRowQuery, ParsedSelectItem.Constant(nodeIndex, DataType.Integer)));
					var ctx = this.CreateTypeCheckContext(new ImmutableList<CxxDataColumn>(this.column), out var metadataBuilder);
					using (var options = new CxxQueryExecutionContext(ctx.Session)) {
						var index = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(ctx.Session, QueryExecutionUtilities.GetLowlevelQuery(new QueryExpressionParsed(query, UsedPreprocessorVariables.None), ctx, tableName, options, metadataBuilder), options);
						return index != null ? (int)index : -1;
					}
				}
				/// <summary>
				/// Filters rows by the same computed node index and collects the internal row
				/// indexes into a set sized to RowCount.
				/// </summary>
				public override IndexSet GetRowIndexes(int nodeIndex) {
					var query = ParsedSelectStatement.Select(ParsedSelectItem.InternalRowIndex)
						.From(this.tableName)
						.Where(ParsedSelectItem.Equal(NodeIndicesPerRowQuery, ParsedSelectItem.Constant(nodeIndex, DataType.Integer)));
					var ctx = this.CreateTypeCheckContext(new ImmutableList<CxxDataColumn>(this.column), out var metadataBuilder);
					using (var options = new CxxQueryExecutionContext(ctx.Session)) {
						return CxxQueryExecutorUtilities.CalculateIndexSet(ctx.Session, QueryExecutionUtilities.GetLowlevelQuery(new QueryExpressionParsed(query, UsedPreprocessorVariables.None), ctx, tableName, options, metadataBuilder), this.RowCount, options);
					}
				}
                public override IndexSet GetRowIndexes(IndexSet nodeIndexes) {
                    // The set must be sized to NodeCount, the number of included values, not to
                    // the number of rows.
                    if(nodeIndexes.Capacity != this.NodeCount) {
                        throw ExceptionHelper.Argument("Nodeindexes should have the same capacity as the NodeCount");
                    }
                    // An empty request returns an empty row set at once, without running a query.
                    if (nodeIndexes.IsEmpty) {
                        return new IndexSet(this.RowCount);
                    } else {
                        ParsedSelectItem condition;
                        if (nodeIndexes.IsFull) {
                            // When every node is requested, the filter only needs rows whose node
                            // index is valid, which skips rows that map to Null.
                            condition = ParsedSelectItem.IsValid(this.NodeIndicesPerRowQuery);
                        } else {
                            var inSetBuilder = new ImmutableListBuilder<ParsedSelectItem>(nodeIndexes.Count);
                            foreach (var i in nodeIndexes) {
                                inSetBuilder.Add(ParsedSelectItem.Constant(i, DataType.Integer));
                            }
                            // Otherwise the requested node indexes become an IN list of integer
                            // constants.
                            condition = ParsedSelectItem.In(this.NodeIndicesPerRowQuery, inSetBuilder.Build());
                        }

                        var query = ParsedSelectStatement.Select(ParsedSelectItem.InternalRowIndex)
                            .From(this.tableName)
                            .Where(condition);
                        var ctx = this.CreateTypeCheckContext(new ImmutableList<CxxDataColumn>(this.column), out var metadataBuilder);
                        using (var options = new CxxQueryExecutionContext(ctx.Session)) {
                            return CxxQueryExecutorUtilities.CalculateIndexSet(ctx.Session, QueryExecutionUtilities
                                .GetLowlevelQuery(new QueryExpressionParsed(query, UsedPreprocessorVariables.None),
                                    ctx,
                                    tableName,
                                    options, metadataBuilder),
                                this.RowCount, options);
                        }
                    }
                }
				public override int GetNodeIndex(int rowIndex) {
					// An inner query aliases the node-index expression as MapColumn. The outer
					// query then picks that value for the single row whose internal index equals
					// rowIndex. A row whose value is not included yields null, and the method
					// returns -1.
					var query = ParsedSelectStatement.Select(ParsedSelectItem.Column(new QualifiedName("MapColumn", tableName)))
						.From(ParsedSelectStatement.Select(NodeIndicesPerRowQuery.Accept(new TopLevelAliasReplacer(new ParsedAlias("MapColumn"))))
							.From(tableName)
							.AsSubQuery(tableName))
						.Where(ParsedSelectItem.Equal(ParsedSelectItem.InternalRowIndex, ParsedSelectItem.Constant(rowIndex, DataType.Integer)));
					var ctx = this.CreateTypeCheckContext(new ImmutableList<CxxDataColumn>(this.column), out var metadataBuilder);
					using (var options = new CxxQueryExecutionContext(ctx.Session)) {
						var index = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(ctx.Session, QueryExecutionUtilities.GetLowlevelQuery(new QueryExpressionParsed(query, UsedPreprocessorVariables.None), ctx, tableName, options, metadataBuilder), options);
						return index != null ? (int)index : -1;
					}
				}
                public override IndexSet GetNodeIndexes(IndexSet rowIndexes) {
                    // The row set must have exactly RowCount capacity, because it is copied into a
                    // column of the same table.
                    if (rowIndexes.Capacity!=this.RowCount) {
                        throw ExceptionHelper.InvalidOperation("Rowindexes should have the same capacity as the RowCount");
                    }
                    // Everything registered in transferCollection runs when this block exits,
                    // after the query has finished.
                    using (var transferCollection=new DisposableCollection()) {
                        // Copies rowIndexes into a new column of the source table. The next line
                        // queues its removal so the temporary column does not outlive the call.
                        var rowIndexColumnId = CxxDataTransfer.TransferIndexSet(this.column.TableId, rowIndexes, this.column.CxxSession);
                        transferCollection.Add(() => this.column.CxxSession.ColumnManager.RemoveColumn(rowIndexColumnId));
                        var columnName = Guid.NewGuid().ToString();
                        // Wraps the transferred column as a Boolean column under a fresh name, so
                        // the query can use it as a row filter.
                        var rowIndexColumn = CxxDataColumn.Create(this.column.CxxSession, this.column.GlobalMethodRegistry, DataType.Boolean.DefaultProperties, rowIndexColumnId, this.column.TableId, columnName, ColumnOrigin.Temporary);
                        var ctx = this.CreateTypeCheckContext(new ImmutableList<CxxDataColumn>(this.column, rowIndexColumn), out var metadataBuilder);

                        var qualifiedColumnName = ParsedSelectItem.Column(new QualifiedName(columnName, tableName));
                        // Selects MapColumn only for rows where the transferred Boolean column is
                        // true.
                        var query = ParsedSelectStatement.Select(ParsedSelectItem.Column(new QualifiedName("MapColumn", tableName)))
                            .From(ParsedSelectStatement.Select(NodeIndicesPerRowQuery.Accept(new TopLevelAliasReplacer(new ParsedAlias("MapColumn"))), qualifiedColumnName)
                                .From(tableName)
                                .AsSubQuery(tableName))
                            .Where(qualifiedColumnName);
                      
                        // Workaround. Do not dispose or use using, see comment on commit 55d3ccf72bcf80f82daadfd6d825e17d20505920
                        var outputIndexSet = new IndexSetBuilder(this.NodeCount);
                        using (var options = new CxxQueryExecutionContext(ctx.Session)) {
                            foreach (var value in CxxQueryExecutorUtilities.CalculateSingleColumnValues(ctx.Session, QueryExecutionUtilities.GetLowlevelQuery(new QueryExpressionParsed(query, UsedPreprocessorVariables.None), ctx, tableName, options, metadataBuilder), options)) {
                                // Null node indexes belong to rows whose value is not included, so
                                // they are skipped. The result is sized to NodeCount.
                                if(value!=null) {
                                    outputIndexSet.AddIndex((int)value);
                                }
                            }
                        }

                        return outputIndexSet.Build();
                    }
                }
			}
			/// <summary>
			/// Node indexes here are derived indexes of the mapping. The mapping turns them into
			/// base indexes, which are the hierarchy's node numbers.
			/// </summary>
			private sealed class HierarchyImpl : Impl {
				public HierarchyImpl(CxxDataHierarchy hierarchy, IndexSet includedNodes, IndexMap mapping) {
					this.hierarchy = hierarchy;
					this.includedNodes = includedNodes;
					this.mapping = mapping;
				}

				private readonly CxxDataHierarchy hierarchy;
				private readonly IndexSet includedNodes;
				private readonly IndexMap mapping;

				public override int RowCount => hierarchy.RowCount;
				public override int NodeCount => this.includedNodes.Count;

				public override int GetRowIndex(int nodeIndex) {
					// Translates the derived node index into a hierarchy node, then returns the
					// first of that node's rows, or -1 if it has none.
					var baseRowIndex = this.hierarchy.GetRowsForNode(this.mapping.GetBaseRowIndex(nodeIndex));

					if (!baseRowIndex.IsEmpty) {
						return baseRowIndex.First;
					}
					return -1;
				}
				public override IndexSet GetRowIndexes(int nodeIndex) {
					var baseNodeIndices = this.mapping.GetBaseRowIndexes(nodeIndex);
					// The single-node hierarchy call is used only when exactly one base node is
					// found. Zero or several nodes go through the set-based call.
					if (baseNodeIndices.Count != 1) {
						return hierarchy.GetRowsForNodes(baseNodeIndices);
					} else {
						return hierarchy.GetRowsForNode(baseNodeIndices.First);
					}
				}
				public override IndexSet GetRowIndexes(IndexSet nodeIndexes) {
					var baseNodeIndices = this.mapping.GetBaseRowIndexes(nodeIndexes);
					if (baseNodeIndices.Count != 1) {
						return hierarchy.GetRowsForNodes(baseNodeIndices);
					} else {
						return hierarchy.GetRowsForNode(baseNodeIndices.First);
					}
				}
				/// <summary>
				/// Wraps the row in a one-element set so the set-based hierarchy lookup can be
				/// reused.
				/// </summary>
				public override int GetNodeIndex(int rowIndex) {
					var rowIndexSet = new IndexSet(RowCount);
					rowIndexSet.AddIndex(rowIndex);
					var derivedNodeIndices = this.hierarchy.GetNodesForRows(rowIndexSet);
					// And narrows the result in place, so nodes outside includedNodes are dropped
					// before being mapped back. The first remaining node is the one returned.
					derivedNodeIndices.And(this.includedNodes);
					if (derivedNodeIndices.IsEmpty) {
						return -1;
					}
					return mapping.GetDerivedRowIndex(derivedNodeIndices.First);
				}
				public override IndexSet GetNodeIndexes(IndexSet rowIndexes) {
					var derivedNodeIndices = this.hierarchy.GetNodesForRows(rowIndexes);
					derivedNodeIndices.And(this.includedNodes);
					if (derivedNodeIndices.IsEmpty) {
						// An empty result is sized to the mapping's derived count, which matches
						// the node index space the caller sees.
						return new IndexSet(mapping.DerivedRowCount);
					}
					return this.mapping.GetDerivedRowIndexes(derivedNodeIndices);
				}
			}
		}
}
