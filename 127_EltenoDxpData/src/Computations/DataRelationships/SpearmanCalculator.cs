/*
 * Computes Spearman rank correlation for pairs of dependent and independent columns and writes one
 * output row per ordered pair into a ResultHolder. Execute splits the column sets so that a column
 * found in both sets is never paired with itself and each unordered pair of shared columns is
 * ranked only once. CalculateAllPairs lazily yields SpearmanResult objects: it reads columns in
 * batches of up to three, makes two passes over the masked rows (counting value occurrences, then
 * summing squared rank differences) and applies the tie-corrected formula. Each yielded or
 * mirrored row reports one progress step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Computations.DataRelationships {
	/// <summary>
	/// Class to calculate data relationships for data columns using Spearman's
	/// rank-order correlation.
	/// </summary>
	internal sealed class SpearmanCalculator : DataRelationshipsCalculatorBase {
		/// <summary>
		/// Execute the calculations
		/// </summary>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="dataTable">The data table.</param>
		/// <param name="dependentColumnNames">is the set of dependent columns</param>
		/// <param name="independentColumnNames">is the set of independent columns</param>
		/// <param name="mask">The mask.</param>
		/// <param name="disposable">The DisposableCollection.</param>
		public override IList<ColumnBuilder> Execute(DataManager dataManager, DataTable dataTable,
				  IEnumerable<DataColumn> dependentColumnNames, IEnumerable<DataColumn> independentColumnNames,
				  Selection mask, DisposableCollection disposable) {
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			Robustness.ValidateArgumentNotNull("dependentColumnNames", dependentColumnNames);
			Robustness.ValidateArgumentNotNull("independentColumnNames", independentColumnNames);
			Robustness.ValidateArgumentNotNull("mask", mask);

			IList<ColumnBuilder> result;
			using(Timing.BeginBlock("SpearmanRelationships.CalculateView")) {
				// Two name, four numeric and two integer columns; GetNames returns the x column
				// first, and the dependents are passed as x, so the dependent name lands in the "Y
				// (numerical)" column.
				ResultHolder resultHolder = new ResultHolder(disposable, 2, 4, 2,
					new string[] { "Y (numerical)", "X (numerical)", "p-value",
					"FStat", "Rank R squared","Rank R", "Df", "n"},
					ComputeOrigin(dependentColumnNames, independentColumnNames),
					dataManager.Properties, dataManager.Context.GetService<Cxx.CxxSession>(),
					dataManager.Context.GetService<GlobalMethodRegistry>());
				// A null table gives the empty column structure with no rows.
				if(dataTable == null) {
					return resultHolder.Build();
				}

				// Sets compare by reference, so two distinct column objects are never merged even
				// if they compare equal in another way.
				HashSet<DataColumn> dependents = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				dependents.AddRange(dependentColumnNames);
				HashSet<DataColumn> independents = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				independents.AddRange(independentColumnNames);
				HashSet<DataColumn> common = Intersect(dependents, independents);
				// Self-pairs are excluded from the step count; for example 3 dependents and 4
				// independents with 2 in common give 12 - 2 = 10 steps, one per output row.
				int total = dependents.Count * independents.Count - common.Count;
				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ProgressTitle_DataRelationships, total, new SimpleDeterminateProgressFormatter(Resources.Progress_DataRelationships),
					() => {
						// Dependents against the independents that are not also dependents.
						foreach(DataRelationshipsResultBase spearman in IterateAllPairs(dataTable, dependents,
													 Subtract(independents, common), mask)) {
							resultHolder.Add(spearman.GetNames(), spearman.GetNumericResults(), spearman.GetIntegerResults());
						}
						// Dependents that are not independents against the shared columns;
						// together with the first loop this covers every pair except
						// shared-with-shared.
						foreach(DataRelationshipsResultBase spearman in IterateAllPairs(dataTable,
																 Subtract(dependents, common), common, mask)) {
							resultHolder.Add(spearman.GetNames(), spearman.GetNumericResults(), spearman.GetIntegerResults());
						}
						List<DataColumn> commonList = new List<DataColumn>(common);
						// Shared columns are taken off the end in chunks of up to three; each
						// chunk is paired once with the columns still left in the list, and each
						// such result is written twice with the names swapped. For common
						// {A,B,C,D}: chunk [B,C,D] against [A] gives 3 results written 6 times,
						// plus 6 ordered pairs inside the chunk; then chunk [A] has nothing left
						// to pair with, for 12 = 4*4-4 rows.
						while(commonList.Count > 0) {
							// size is the smaller of the remaining count and 3.
							int size = commonList.Count - 0 < 3 ? commonList.Count - 0 : 3;
							List<DataColumn> subList2 = commonList.GetRange(commonList.Count - size, size);
							commonList.RemoveRange(commonList.Count - size, size);
							foreach(DataRelationshipsResultBase spearman in IterateAllPairs(dataTable,
														 commonList, subList2, mask)) {
								string[] names = spearman.GetNames();
								resultHolder.Add(names, spearman.GetNumericResults(), spearman.GetIntegerResults());
								ProgressService.CurrentProgress.TryReportProgress();
								// The mirrored row needs its own progress step, since the
								// enumerator reports only once per yielded result.
								resultHolder.Add(new string[] { names[1], names[0] }, spearman.GetNumericResults(),
													spearman.GetIntegerResults());
							}
							// Pairs inside the chunk are computed in both orders by the enumerator
							// itself; self-pairs are skipped there, so a one-column chunk adds
							// nothing.
							if(subList2.Count > 1) {
								foreach(DataRelationshipsResultBase spearman in IterateAllPairs(dataTable,
															 subList2, subList2, mask)) {
									resultHolder.Add(spearman.GetNames(), spearman.GetNumericResults(), spearman.GetIntegerResults());
								}
							}
						}
					});
				result = resultHolder.Build();
			}
			return result;
		}

		/// <summary>
		/// Calculates the spearman's rank-order correlation,
		/// .
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="xColumnsEnumerable">The x coulmns.</param>
		/// <param name="yColumnsEnumerable">The y coulmns.</param>
		/// <param name="mask">The mask.</param>
		/// <returns>all the results</returns>
		private static IEnumerable<DataRelationshipsResultBase> CalculateAllPairs(DataTable dataTable, IEnumerable<DataColumn> xColumnsEnumerable,
				 IEnumerable<DataColumn> yColumnsEnumerable, Selection mask) {
			// x columns are read in batches of up to three, and the full y sequence is walked in
			// batches of up to three for every x batch, so each y column meets each x column once;
			// an empty x or y sequence yields nothing.
			using(IEnumerator<DataColumn> xenumerator = xColumnsEnumerable.GetEnumerator()) {
				if(!xenumerator.MoveNext()) {
					yield break;
				}
				using(IEnumerator<DataColumn> yenumerator = yColumnsEnumerable.GetEnumerator()) {
					bool xdone = false;
					while(!xdone) {
						List<DataColumn> xColumns = new List<DataColumn>();
						List<int> xDistinctCounts = new List<int>();
						do {
							DataColumn column = xenumerator.Current;
							xColumns.Add(column);
							xDistinctCounts.Add(column.DistinctValues.Count);
							xdone = !xenumerator.MoveNext();
						} while(!xdone && xColumns.Count != 3);

						// Restarts the y sequence for the next x batch.
						yenumerator.Reset();
						if(!yenumerator.MoveNext()) {
							yield break;
						}
						bool ydone = false;
						while(!ydone) {
							List<DataColumn> yColumns = new List<DataColumn>();
							List<int> yDistinctCounts = new List<int>();
							do {
								DataColumn column = yenumerator.Current;
								yColumns.Add(column);
								yDistinctCounts.Add(column.DistinctValues.Count);
								ydone = !yenumerator.MoveNext();
							} while(!ydone && yColumns.Count != 3);
							int xCount = xColumns.Count;
							int yCount = yColumns.Count;

							// All per-pair accumulators are indexed [x in batch][y in batch],
							// because only rows where both the x and the y value are valid take
							// part in a pair.
							int[][] totalCount = new int[xCount][];
							double[][] xTieFactor = new double[xCount][];
							double[][] yTieFactor = new double[xCount][];
							double[][] sumSquaredRankDifferences = new double[xCount][];

							for(int i = 0; i < xCount; i++) {
								totalCount[i] = new int[yCount];
								xTieFactor[i] = new double[yCount];
								yTieFactor[i] = new double[yCount];
								sumSquaredRankDifferences[i] = new double[yCount];
							}

							// initialize our rank properties
							using(DisposableCollection disposableCollection = new DisposableCollection()) {
								double[][][] xIndexCounts = new double[xCount][][];
								double[][][] xRankValues = new double[xCount][][];
								double[][][] yIndexCounts = new double[xCount][][];
								double[][][] yRankValues = new double[xCount][][];

								for(int i = 0; i < xCount; i++) {
									xIndexCounts[i] = new double[yCount][];
									xRankValues[i] = new double[yCount][];
									yIndexCounts[i] = new double[yCount][];
									yRankValues[i] = new double[yCount][];
									for(int j = 0; j < yCount; j++) {
										// Count and rank arrays are sized by each column's
										// distinct-value count and indexed by the value index from
										// the cursors; they are returned to the pool when
										// disposableCollection is disposed.
										DoubleArrayFromPool doubleArray = new DoubleArrayFromPool(xDistinctCounts[i], true);
										disposableCollection.Add(doubleArray);
										xIndexCounts[i][j] = doubleArray.Array;
										doubleArray = new DoubleArrayFromPool(xDistinctCounts[i], true);
										disposableCollection.Add(doubleArray);
										xRankValues[i][j] = doubleArray.Array;
										doubleArray = new DoubleArrayFromPool(yDistinctCounts[j], true);
										disposableCollection.Add(doubleArray);
										yIndexCounts[i][j] = doubleArray.Array;
										doubleArray = new DoubleArrayFromPool(yDistinctCounts[j], true);
										disposableCollection.Add(doubleArray);
										yRankValues[i][j] = doubleArray.Array;
									}
								}
								DataRowCursorBuilder builder = new DataRowCursorBuilder(dataTable);
								ExpressionCursor<int>[] xCursors = new ExpressionCursor<int>[xCount];
								ExpressionCursor<int>[] yCursors = new ExpressionCursor<int>[yCount];
								for(int i = 0; i < xCount; i++) {
									// Each cursor yields an integer index of the row's value among
									// the column's distinct values; ranks are later assigned in
									// ascending index order.
									xCursors[i] = builder.CreateValueIndex(xColumns[i], true, true);
								}
								for(int i = 0; i < yCount; i++) {
									yCursors[i] = builder.CreateValueIndex(yColumns[i], true, true);
								}
								// count all the values for each index
								using(DisposableCollection temporaryCollection = new DisposableCollection()) {
									// Restricts both row passes to the rows in the mask.
									builder.Where(mask, dataTable, temporaryCollection);
									using(DataRowCursor2 cursor = builder.Build()) {
										while(cursor.MoveNext()) {

											// First pass: for each pair, counts how many rows
											// share each x index and each y index, and the number
											// of rows where both are valid.
											for(int i = 0; i < xCount; i++) {
												if(xCursors[i].IsCurrentValueValid) {
													int xIndex = xCursors[i].CurrentValue;
													for(int j = 0; j < yCount; j++) {
														if(yCursors[j].IsCurrentValueValid) {
															int yIndex = yCursors[j].CurrentValue;
															xIndexCounts[i][j][xIndex]++;
															yIndexCounts[i][j][yIndex]++;
															totalCount[i][j]++;
														}
													}
												}
											}
										}

										for(int i = 0; i < xCount; i++) {
											for(int j = 0; j < yCount; j++) {
												double runningSum = 0;
												xTieFactor[i][j] = 0;
												// Walking indices in order, a group of c tied rows
												// gets the average of the next c ranks: runningSum +
												// (1 + c) / 2. With counts [2, 0, 3], index 0 gets
												// rank 1.5 (ranks 1 and 2), index 1 is unused and
												// index 2 gets 2 + 2 = 4 (ranks 3, 4 and 5).
												for(int k = 0; k < xDistinctCounts[i]; k++) {
													double valueCount = xIndexCounts[i][j][k];
													if((int)valueCount != 0) {
														double value = runningSum + (1 + valueCount) / 2;
														xRankValues[i][j][k] = value;
														runningSum = runningSum + valueCount;
													}
													// The tie correction adds c^3 - c for each tied
													// group; for the counts above this is 6 + 24 = 30.
													if(valueCount > 1) {
														xTieFactor[i][j] = xTieFactor[i][j] + (Math.Pow(valueCount, 3) - valueCount);
													}
												}
												runningSum = 0;
												yTieFactor[i][j] = 0;
												for(int k = 0; k < yDistinctCounts[j]; k++) {
													double valueCount = yIndexCounts[i][j][k];
													if((int)valueCount != 0) {
														double value = runningSum + (1 + valueCount) / 2;
														yRankValues[i][j][k] = value;
														runningSum = runningSum + valueCount;
													}
													if(valueCount > 1) {
														yTieFactor[i][j] = yTieFactor[i][j] + (Math.Pow(valueCount, 3) - valueCount);
													}
												}
											}
										}

										// Second pass over the same masked rows sums the squared
										// differences between each row's x rank and y rank.
										cursor.Reset();
										while(cursor.MoveNext()) {
											for(int xIndex = 0; xIndex < xCount; xIndex++) {
												int xValueIndex = xCursors[xIndex].CurrentValue;
												if(xCursors[xIndex].IsCurrentValueValid) {
													for(int yIndex = 0; yIndex < yCount; yIndex++) {
														int yValueIndex = yCursors[yIndex].CurrentValue;
														if(yCursors[yIndex].IsCurrentValueValid) {
															double difference = xRankValues[xIndex][yIndex][xValueIndex] -
																			 yRankValues[xIndex][yIndex][yValueIndex];
															sumSquaredRankDifferences[xIndex][yIndex] += difference * difference;
														}
													}
												}
											}
										}
									}
								}
							}

							// now that we have the cursors put together, do the spearman's correlation!
							for(int i = 0; i < xCount; i++) {
								for(int j = 0; j < yCount; j++) {
									if(xColumns[i] != yColumns[j]) {
										// Fewer than 3 rows leaves df below 1, so only n is
										// reported and all statistics are left empty.
										if(totalCount[i][j] < 3) {
											ProgressService.CurrentProgress.TryReportProgress();
											yield return new SpearmanResult(xColumns[i].Properties.Name,
													yColumns[j].Properties.Name, null, null,
													null, null, null,
													totalCount[i][j]);
											continue;
										}
										double n = totalCount[i][j];
										double df = totalCount[i][j] - 2;
										// n^3 - n; for example n = 10 gives 990.
										double cubedTotalCount = Math.Pow(n, 3) - n;
										FDistribution fDistribution = new FDistribution(1, df);
										double xTies = xTieFactor[i][j];
										double yTies = yTieFactor[i][j];
										double errorSquared = sumSquaredRankDifferences[i][j];
										// Tie-corrected Spearman coefficient: r = (1 - 6/(n^3-n) *
										// (D + (Tx+Ty)/12)) / sqrt((1 - Tx/(n^3-n)) * (1 -
										// Ty/(n^3-n))), where D is the sum of squared rank
										// differences and Tx and Ty are the tie factors.
										double rsoFirstTerm = (1 - xTies / cubedTotalCount) *
														 (1 - yTies / cubedTotalCount);
										double rsoResult = 1 - (6 / cubedTotalCount) *
														(errorSquared + 1.0 / 12 * (xTies + yTies));
										double rr = rsoResult / Math.Sqrt(rsoFirstTerm);
										double rsq = rr * rr;
										// F statistic with 1 and n - 2 degrees of freedom, derived
										// from r squared.
										double fstat = rsq * df / (1 - rsq);

										// A tie factor equal to n^3 - n means every value in that
										// column is the same (for n = 4, a single group gives 64 -
										// 4 = 60), which makes the denominator zero, so no
										// statistics are reported. The 0.5 tolerance absorbs
										// floating-point rounding.
										if(Math.Abs(xTies - cubedTotalCount) < 0.5 || Math.Abs(yTies - cubedTotalCount) < 0.5) {
											ProgressService.CurrentProgress.TryReportProgress();
											yield return new SpearmanResult(xColumns[i].Properties.Name,
														 yColumns[j].Properties.Name, null, null,
														 null, null, null, totalCount[i][j]);
										} else {
											// The p-value may be null when the F distribution
											// gives no result.
											double? pvalue = fDistribution.TryCalculatePValue(fstat);
											ProgressService.CurrentProgress.TryReportProgress();
											yield return new SpearmanResult(xColumns[i].Properties.Name,
														 yColumns[j].Properties.Name, pvalue,
														 fstat, rsq, rr, (int)df, totalCount[i][j]);
										}
									}
								}
							}
						}
						// Cancellation is checked once per x batch, after all its y batches.
						ProgressService.CurrentProgress.CheckCancel();
					}
				}
			}
		}

		/// <summary>
		/// Forwards to the lazy iterator, so no rows are read until the caller enumerates the
		/// results inside the progress subtask.
		/// </summary>
		private static IEnumerable<DataRelationshipsResultBase> IterateAllPairs(DataTable dataTable, IEnumerable<DataColumn> xColumns,
				 IEnumerable<DataColumn> yColumns, Selection mask) {
			return CalculateAllPairs(dataTable, xColumns, yColumns, mask);
		}
	}
}
