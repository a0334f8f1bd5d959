/*
 * Runs a Kruskal-Wallis rank test for each pairing of a numeric value column with a categorical
 * column and returns the results as built table columns. Execute prepares a six-column
 * ResultHolder, removes duplicate columns and runs CalculateAllPairs inside a progress subtask.
 * CalculateAllPairs takes the columns in blocks of up to five by five. For each block it reads the
 * masked rows twice: the first pass builds per-pair rank tables, and the second pass sums ranks
 * per category. It then yields one KruskalWallisResult per pair, which supplies the name, numeric
 * and integer fields in the holder's column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
	internal sealed class KruskalWallisCalculator : DataRelationshipsCalculatorBase
	{
		/// <param name="valueColumnNames">A column containing continuous values</param>
		/// <param name="categoryColumnNames">A column containing categorical values</param>
		public override IList<ColumnBuilder> Execute(DataManager dataManager,
																			   DataTable dataTable,
																			   IEnumerable<DataColumn> valueColumnNames,
																			   IEnumerable<DataColumn> categoryColumnNames,
																			   Selection mask,
																			   DisposableCollection disposable)
		{

			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			Robustness.ValidateArgumentNotNull("valueColumnNames", valueColumnNames);
			Robustness.ValidateArgumentNotNull("categoryColumnNames", categoryColumnNames);
			Robustness.ValidateArgumentNotNull("mask", mask);

			using (Timing.BeginBlock("KruskalWallisRelationships.CalculateView"))
			{
				// The field counts match the six column names in order: two name fields (Y, X),
				// two numeric fields (p-value, H-stat) and two integer fields (Df, n), which is
				// the order KruskalWallisResult returns them in.
				ResultHolder resultHolder = new ResultHolder(
						disposable,
						countIntegerFields: 2,
						countNumericFields: 2,
						countNameFields: 2,
						columnNames: new[] { "Y (numerical)", "X (categorical)", "p-value", "H-stat", "Df", "n" },
						inputOrigin: ComputeOrigin(valueColumnNames, categoryColumnNames),
						propertyRegistry: dataManager.Properties,
						session: dataManager.Context.GetService<CxxSession>(),
						globalMethodRegistry: dataManager.Context.GetService<GlobalMethodRegistry>());

				// With no table the holder is built with no rows, so callers still get the six
				// columns.
				if (dataTable == null)
				{
					return resultHolder.Build();
				}


				// Reference-equality sets drop a column instance that is passed more than once, so
				// each distinct column is tested once per partner.
				HashSet<DataColumn> categoryNames = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				categoryNames.AddRange(categoryColumnNames);

				HashSet<DataColumn> valueNames = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				valueNames.AddRange(valueColumnNames);


				// A column in both sets is not tested against itself (see the check in the test
				// loop). For example, 3 category columns and 4 value columns sharing 1 column give
				// 12 - 1 = 11 tests.
				int totalTestCount = categoryNames.Count * valueNames.Count - IntersectCount(categoryNames, valueNames);

				ProgressService.CurrentProgress.ExecuteSubtask(
						Properties.Resources.ProgressTitle_DataRelationships,
						totalTestCount,
						new SimpleDeterminateProgressFormatter(Resources.Progress_DataRelationships),
						() =>
						{
							// The results are produced lazily, so all computation and progress
							// reporting happen inside this subtask delegate.
							IEnumerable<DataRelationshipsResultBase> all = CalculateAllPairs(dataTable, valueNames, categoryNames, mask);

							foreach (DataRelationshipsResultBase res in all)
							{
								resultHolder.Add(res.GetNames(), res.GetNumericResults(), res.GetIntegerResults());
							}
						});

				return resultHolder.Build();
			}
		}

		/// <summary>
		/// Takes value columns in batches of up to five and, for each batch, walks all category
		/// columns in batches of up to five, so each block needs only two passes over the rows for
		/// up to 25 pairs.
		/// </summary>
		private static IEnumerable<DataRelationshipsResultBase> CalculateAllPairs(DataTable dataTable, IEnumerable<DataColumn> valueColumnsEnumerable, IEnumerable<DataColumn> categoryColumnsEnumerable, Selection mask)
		{
			using (IEnumerator<DataColumn> valueEnumerator = valueColumnsEnumerable.GetEnumerator())
			{
				// With no value columns nothing is yielded.
				if (!valueEnumerator.MoveNext())
				{
					yield break;
				}

				using (IEnumerator<DataColumn> catEnumerator = categoryColumnsEnumerable.GetEnumerator())
				{
					bool valDone = false;

					while (!valDone)
					{
						List<DataColumn> valueColumns = new List<DataColumn>();
						List<int> valueDistinctCounts = new List<int>();

						do
						{
							DataColumn valueColumn = valueEnumerator.Current;
							valueColumns.Add(valueColumn);
							valueDistinctCounts.Add(valueColumn.DistinctValues.Count);
							valDone = !valueEnumerator.MoveNext();
						} while (!valDone && valueColumns.Count != 5);

						bool catDone = false;

						// The category enumeration restarts for every value batch so that each
						// value batch is paired with every category column.
						catEnumerator.Reset();
						if (!catEnumerator.MoveNext())
						{
							// With no category columns there are no pairs, so enumeration ends.
							yield break;
						}

						while (!catDone)
						{

							List<DataColumn> catColumns = new List<DataColumn>();
							List<int> catDistinctCounts = new List<int>();
							do
							{
								DataColumn catCol = catEnumerator.Current;
								catColumns.Add(catCol);
								catDistinctCounts.Add(catCol.DistinctValues.Count);
								catDone = !catEnumerator.MoveNext();
							} while (!catDone && catColumns.Count != 5);

							int valColCount = valueColumns.Count;
							int catColCount = catColumns.Count;

							// counters for the number of total counts
							int[][] totalCounts = new int[valColCount][];
							// the highest value index seen for a (valuecolumn, categorycolumn) pair
							int[][] distinctCounts = new int[valColCount][];

							double[][] totalRanked = new double[valColCount][];
							double[][] tieFactor = new double[valColCount][];

							bool[][] allValuesAreTheSame = new bool[valColCount][];

							for (int i = 0; i < valColCount; i++)
							{
								totalCounts[i] = new int[catColCount];
								distinctCounts[i] = new int[catColCount];
								totalRanked[i] = new double[catColCount];
								tieFactor[i] = new double[catColCount];
								allValuesAreTheSame[i] = new bool[catColCount];
							}

							// The pooled arrays are released only when the whole block is
							// finished, after all of its results have been yielded.
							using (DisposableCollection disposeListForArrays = new DisposableCollection())
							{
								double[][][] values = new double[valColCount][][];
								double[][][] ranks = new double[valColCount][][];
								double[][][] rankSums = new double[valColCount][][];
								double[][][] occurrences = new double[valColCount][][];

								for (int i = 0; i < valColCount; i++)
								{
									values[i] = new double[catColCount][];
									ranks[i] = new double[catColCount][];
									rankSums[i] = new double[catColCount][];
									occurrences[i] = new double[catColCount][];

									for (int c = 0; c < catColCount; c++)
									{
										// values and ranks are indexed by the value column's value
										// index; rankSums and occurrences are indexed by the
										// category column's value index, so their sizes come from
										// the respective distinct counts.
										DoubleArrayFromPool rent1 = new DoubleArrayFromPool(valueDistinctCounts[i], true);
										disposeListForArrays.Add(rent1);
										values[i][c] = rent1.Array;
										rent1 = new DoubleArrayFromPool(valueDistinctCounts[i], true);
										disposeListForArrays.Add(rent1);
										ranks[i][c] = rent1.Array;
										rent1 = new DoubleArrayFromPool(catDistinctCounts[c], true);
										disposeListForArrays.Add(rent1);
										rankSums[i][c] = rent1.Array;
										rent1 = new DoubleArrayFromPool(catDistinctCounts[c], true);
										disposeListForArrays.Add(rent1);
										occurrences[i][c] = rent1.Array;
									}
								}

								DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(dataTable);

								ExpressionCursor<int>[] valueCursors = new ExpressionCursor<int>[valColCount];
								ExpressionCursor<int>[] categoryCursors = new ExpressionCursor<int>[catColCount];

								for (int i = 0; i < valColCount; i++)
								{
									valueCursors[i] = dataRowCursorBuilder.CreateValueIndex(valueColumns[i], true, true);
								}

								for (int i = 0; i < catColCount; i++)
								{
									categoryCursors[i] = dataRowCursorBuilder.CreateValueIndex(catColumns[i], true, true);
								}

								using (DisposableCollection disp = new DisposableCollection())
								{
									// The mask limits both passes to the selected rows.
									dataRowCursorBuilder.Where(mask, dataTable, disp);

									using (DataRowCursor2 core = dataRowCursorBuilder.Build())
									{
										// First pass: builds, for each pair, a histogram of how
										// many rows hold each value index.
										while (core.MoveNext())
										{
											for (int i = 0; i < valColCount; i++)
											{
												if (valueCursors[i].IsCurrentValueValid)
												{
													int valueIndex = valueCursors[i].CurrentValue;

													for (int c = 0; c < categoryCursors.Length; c++)
													{
														if (categoryCursors[c].IsCurrentValueValid)
														{
															// Only rows where both the value and the category
															// are valid are counted, so the row count N can
															// differ from pair to pair.
															totalCounts[i][c]++;
															// The highest value index seen bounds the later
															// histogram loops.
															distinctCounts[i][c] = Math.Max(distinctCounts[i][c], valueIndex);
															values[i][c][valueIndex]++;
														}
													}
												}
											}
										}

										// Calculate ranks
										for (int i = 0; i < valColCount; i++)
										{
											for (int c = 0; c < catColCount; c++)
											{
												for (int j = 0; j <= distinctCounts[i][c]; j++)
												{
													double n_i = values[i][c][j];
													if (n_i != 0)
													{
														// This gives the mid-rank for tied rows. For
														// example, with counts 2 and 3 the first index holds
														// ranks 1 and 2, giving 0 + 3/2 = 1.5, and the next
														// holds ranks 3, 4 and 5, giving 2 + 4/2 = 4.
														// totalRanked ends equal to N.
														double rank = totalRanked[i][c] + (n_i + 1) / 2;
														ranks[i][c][j] = rank;
														totalRanked[i][c] += n_i;
													}
												}
											}
										}


										// also calculate the "tie factor". This is a try to compensate for the ranks being "interpolated" (.5) etc.
										// This will be used when the H-stat is being calculated.
										for (int i = 0; i < valColCount; i++)
										{
											for (int c = 0; c < catColCount; c++)
											{

												double tiesSum = 0;
												for (int j = 0; j <= distinctCounts[i][c]; j++)
												{
													double n_i = values[i][c][j];
													// Adds t^3 - t for each group of t tied rows. Untied
													// values add nothing.
													tiesSum += n_i > 1 ? Math.Pow(n_i, 3) - (n_i) : 0;
													// This is set when a single value index holds every
													// counted row. A pair with no counted rows is also
													// flagged, because bin 0 then has count 0, which
													// equals the total of 0.
													allValuesAreTheSame[i][c] = allValuesAreTheSame[i][c] || n_i == totalCounts[i][c];
												}
												// The tie factor is 1 - sum(t^3 - t)/(N^3 - N). For
												// example, N=5 with one tie of 2 gives 1 - 6/120 =
												// 0.95. With N of 1 or less it stays 1.
												tieFactor[i][c] = totalRanked[i][c] > 1 ? (1 - (tiesSum / (Math.Pow(totalRanked[i][c], 3) - totalRanked[i][c]))) : 1;
											}
										}

										// Calculate rank sums
										core.Reset();
										while (core.MoveNext())
										{
											for (int i = 0; i < valColCount; i++)
											{
												if (valueCursors[i].IsCurrentValueValid)
												{
													for (int c = 0; c < categoryCursors.Length; c++)
													{
														if (categoryCursors[c].IsCurrentValueValid)
														{
															int catIdx = categoryCursors[c].CurrentValue;

															double rank = ranks[i][c][valueCursors[i].CurrentValue];
															// A rank of zero marks a value index that was never
															// ranked for this pair, so it is skipped.
															if (rank > 0)
															{
																rankSums[i][c][catIdx] += rank;
																occurrences[i][c][catIdx] += 1;

															}
														}
													}
												}
											}
										}
									}
								}

								// calculate the actual test
								for (int v = 0; v < valColCount; v++)
								{
									for (int c = 0; c < catColCount; c++)
									{
										// A column paired with itself is skipped, which matches
										// the count subtracted in Execute.
										if (valueColumns[v] == catColumns[c])
										{
											continue;
										}

										double hStat = 0.0;
										int resNofDistinct = 0;

										// Each category index with at least one ranked row forms a
										// group and adds R^2/n to the sum.
										for (int r = 0; r < catDistinctCounts[c]; r++)
										{
											double occ = occurrences[v][c][r];
											if ((int)occ != 0)
											{
												double rankSum = rankSums[v][c][r];
												hStat += rankSum * rankSum / occ;
												resNofDistinct++;
											}

										}

										// H = 12/(N(N+1)) * sum - 3(N+1), divided by the tie
										// factor. For example, N=4 with groups {1,2} and {3,4}
										// gives sum 9/2 + 49/2 = 29, then 0.6 * 29 - 15 = 2.4,
										// with Df = 1.
										hStat *= (12.0 / totalRanked[v][c]) / (totalRanked[v][c] + 1);
										hStat -= 3 * (totalRanked[v][c] + 1);
										hStat /= tieFactor[v][c];

										int df = resNofDistinct - 1;
										// Degenerate cases yield only the row count with null
										// statistics: more than 1000 groups, one row per group, a
										// single group, or all values identical (which includes no
										// rows at all).
										if (resNofDistinct > 1000 || resNofDistinct == totalCounts[v][c] || resNofDistinct == 1 || allValuesAreTheSame[v][c])
										{
											ProgressService.CurrentProgress.TryReportProgress();
											yield return new KruskalWallisResult(
					valueColumns[v].Properties.Name,
					catColumns[c].Properties.Name,
					null,
					null,
					null,
					totalCounts[v][c]);
										}
										else
										{
											// The p-value comes from the chi-squared distribution
											// with groups minus one degrees of freedom, and it may
											// be null if it cannot be computed.
											Chi2Distribution chi2Dist = new Chi2Distribution(df);
											double? pValue = chi2Dist.TryCalculatePValue(hStat);

											ProgressService.CurrentProgress.TryReportProgress();
											yield return new KruskalWallisResult(
					valueColumns[v].Properties.Name,
					catColumns[c].Properties.Name,
					pValue,
					hStat,
					df,
					totalCounts[v][c]);
										}
									}
								}
							}
						}
						// Cancellation is checked once per value batch, after that batch has been
						// paired with all category batches.
						ProgressService.CurrentProgress.CheckCancel();
					}
				}
			}
		}
	}


	/// <summary>
	/// Holds one pair's result and hands it to the ResultHolder in the holder's field order.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class KruskalWallisResult : DataRelationshipsResultBase
	{
		string valueColumnName;
		string categoryColumnName;
		double? pValue;
		double? hStat;
		int? df;
		int n;


		public KruskalWallisResult(string valueColumnName, string categoryColumnName, double? pValue, double? hStat, int? df, int n)
		{
			this.valueColumnName = valueColumnName;
			this.categoryColumnName = categoryColumnName;
			this.pValue = pValue;
			this.hStat = hStat;
			this.df = df;
			this.n = n;
		}


		#region DataRelationshipsResultBase members

		/// <summary>
		/// The order is p-value then H-stat, matching the numeric column names.
		/// </summary>
		public override double?[] GetNumericResults()
		{
			return new double?[] { pValue, hStat };
		}

		/// <summary>
		/// The order is degrees of freedom then row count, and the row count is present even when
		/// the statistics are null.
		/// </summary>
		public override int?[] GetIntegerResults()
		{
			return new int?[] { df, n };
		}

		public override string[] GetNames()
		{
			// order: valueColumnName, categoryColumnName
			return new string[] { valueColumnName, categoryColumnName };
		}

		#endregion
	}
}
