/*
 * Computes Pearson chi-square tests of independence between pairs of categorical columns, one
 * column from each input set, and returns them as six result columns. Execute first drops columns
 * whose category counts make a test useless and emits empty rows for their pairs. It then splits
 * the remaining columns into those in only one set and those in both, so each ordered pair is
 * computed once. CalculateAllPairs makes one pass over the masked rows for each block of up to
 * three by three columns to fill the contingency tables. The distinct-count cache filled while
 * filtering is shared with CalculateAllPairs, which sizes its tables from it, so filtering must
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
	internal sealed class ChiSquareCalculator : DataRelationshipsCalculatorBase
	{
		public override IList<ColumnBuilder> Execute(
			DataManager dataManager,
			DataTable dataTable,
			IEnumerable<DataColumn> categoryColumnNames1,
			IEnumerable<DataColumn> categoryColumnNames2,
			Selection mask,
			DisposableCollection disposable)
		{
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			Robustness.ValidateArgumentNotNull("categoryColumnNames1", categoryColumnNames1);
			Robustness.ValidateArgumentNotNull("categoryColumnNames2", categoryColumnNames2);
			Robustness.ValidateArgumentNotNull("mask", mask);
			using (Timing.BeginBlock("ChiSquareRelationships.CalculateView"))
			{
				// Two name fields, then p-value and statistic as numbers, then degrees of freedom
				// and row count as integers; every result's arrays must follow this order. The
				// first name of each result lands in "Y (categorical)", so columns from the first
				// set are reported as Y.
				ResultHolder holder = new ResultHolder(
					disposable,
					countNameFields: 2,
					countNumericFields: 2,
					countIntegerFields: 2,
					columnNames: new[] { "Y (categorical)", "X (categorical)", "p-value", "Chi2-stat", "Df", "n" },
					inputOrigin: ComputeOrigin(categoryColumnNames1, categoryColumnNames2),
					propertyRegistry: dataManager.Properties,
					session: dataManager.Context.GetService<CxxSession>(),
					globalMethodRegistry: dataManager.Context.GetService<GlobalMethodRegistry>());
				// A null table is accepted and yields the six columns with no rows, while the
				// other arguments are validated above.
				if (dataTable == null)
				{
					return holder.Build();
				}

				// The sets use reference identity, which matches the self-pair checks elsewhere
				// that compare column objects cast to object.
				var categoryNames1 = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				categoryNames1.AddRange(categoryColumnNames1);
				var categoryNames2 = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				categoryNames2.AddRange(categoryColumnNames2);

				HashSet<DataColumn> common = Intersect(categoryNames1, categoryNames2);

				// Progress steps are the ordered pairs without a column paired with itself; e.g. 3
				// and 2 columns sharing 1 give 3*2-1 = 5 steps.
				int totalWork = (categoryNames1.Count * categoryNames2.Count) - common.Count;

				// Cache of total distinct counts per column, filled while filtering and read by
				// CalculateAllPairs to size the contingency tables.
				Dictionary<DataColumn, int> distinctCounts = new Dictionary<DataColumn, int>(ReferenceEqualityComparer<DataColumn>.Default);

				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ProgressTitle_DataRelationships,
					totalWork,
					new SimpleDeterminateProgressFormatter(Resources.Progress_DataRelationships),
					() =>
					{
						// The filter yields empty results for excluded pairs and removes those
						// columns from both sets only once it is fully enumerated, which this
						// foreach does before the pair loops read the sets.
						foreach (DataRelationshipsResultBase result in RemoveColumnsWithTooManyOrTooFewDistinctValues(
							dataTable, categoryNames1, categoryNames2, distinctCounts, mask))
						{
							holder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
						}

						// Recomputed because filtering may have removed shared columns.
						common = Intersect(categoryNames1, categoryNames2);
						// all of 1 vs unique2
						foreach (var result in CalculateAllPairs(dataTable, categoryNames1, Subtract(categoryNames2, common), distinctCounts, mask))
						{
							holder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
						}
						// unique1 vs common
						foreach (var result in CalculateAllPairs(dataTable, Subtract(categoryNames1, common), common, distinctCounts, mask))
						{
							holder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
						}
						// Common against itself. This is a bit tricky and requires dividing into groups of three
						// in order to avoid duplicate calculations.
						var common1 = new List<DataColumn>(common);
						// Each round takes the last up to three shared columns off the list, pairs
						// the rest against them (mirrored), then pairs them among themselves, so
						// every ordered pair of shared columns occurs once. With A, B, C, D: first
						// A against B, C, D both ways plus six pairs within B, C, D, then A
						// against an empty list, giving 12 = 4*3 pairs.
						while (common1.Count > 0)
						{
							var count = common1.Count < 3 ? common1.Count : 3;

							var xCat = common1.GetRange(common1.Count - count, count);
							common1.RemoveRange(common1.Count - count, count);
							foreach (var result in CalculateAllPairs(dataTable, common1, xCat, distinctCounts, mask))
							{
								var name = result.GetNames();
								holder.Add(name, result.GetNumericResults(), result.GetIntegerResults());
								ProgressService.CurrentProgress.TryReportProgress(); // Ensure that we at least update the progress bar once per chunk
								// Statistic, df and n do not depend on which column comes first,
								// so the mirrored pair reuses the same numbers with the names
								// swapped.
								holder.Add(new[] { name[1], name[0] }, result.GetNumericResults(), result.GetIntegerResults());
							}

							// run xCat vs xCat when it holds more than one column
							if (xCat.Count > 1)
							{
								// Self pairs are skipped inside CalculateAllPairs, so a block of
								// three gives six ordered pairs.
								foreach (var result in CalculateAllPairs(dataTable, xCat, xCat, distinctCounts, mask))
								{
									holder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
								}
							}
						}
					});
				return holder.Build();
			}
		}

		/// <summary>
		/// Caches each column's total and masked distinct counts and yields a result with null
		/// statistics for every pair involving a column with over 20000 total categories, at most
		/// one masked category or over 1000 masked categories. n carries the masked count, or -1
		/// when above 1000. Those columns are removed from both sets only after the last yield, so
		/// callers must enumerate to the end.
		/// </summary>
		private static IEnumerable<DataRelationshipsResultBase> RemoveColumnsWithTooManyOrTooFewDistinctValues(
			DataTable dataTable,
			HashSet<DataColumn> xColumns,
			HashSet<DataColumn> yColumns,
			Dictionary<DataColumn, int> distinctCount,
			Selection mask)
		{
			// Masked counts are kept only for this call, so only columns seen here are removed
			// below.
			Dictionary<DataColumn, int> maskedDistinctCount = new Dictionary<DataColumn, int>(ReferenceEqualityComparer<DataColumn>.Default);
			foreach (DataColumn xColumn in xColumns)
			{
				if (!distinctCount.ContainsKey(xColumn))
				{
					// The limit of 1001 is one above the 1000 cut-off tested below, enough to tell
					// a column that exceeds it.
					int dcLimited = xColumn.AsCxxDataColumn().DistinctValues.GetUniqueCountWithLimit(1001, mask, dataTable);
					maskedDistinctCount.Add(xColumn, dcLimited);
					int dc = xColumn.DistinctValues.Count;
					distinctCount.Add(xColumn, dc);
				}

				int categoryCountX = distinctCount[xColumn];
				int maskedGroupCountX = maskedDistinctCount[xColumn];
				if (categoryCountX > 20000 || maskedGroupCountX <= 1 || maskedGroupCountX > 1000)
				{
					// An excluded x column gets one empty result per y column except itself, then
					// its y loop is skipped, so no pair of it is emitted twice.
					foreach (DataColumn yColumn in yColumns)
					{
						if ((object)xColumn == (object)yColumn)
						{
							continue;
						}

						ProgressService.CurrentProgress.TryReportProgress();
						yield return new ChiSquareResult(
							xColumn.Properties.Name, yColumn.Properties.Name,
							pValue: null, chi2Stat: null, df: null, n: maskedGroupCountX > 1000 ? -1 : maskedGroupCountX);
					}
					continue;
				}

				// Y columns are only counted and checked under an x column that passed; if every x
				// column is excluded, y columns stay uncounted, but set 1 is then empty and no
				// pair is computed.
				foreach (DataColumn yColumn in yColumns)
				{
					if (!distinctCount.ContainsKey(yColumn))
					{
						CxxDataColumn yCxx = yColumn.AsCxxDataColumn();
						int dc = yColumn.DistinctValues.Count;
						int dcLimited = yCxx.DistinctValues.GetUniqueCountWithLimit(1001, mask, dataTable);
						distinctCount.Add(yColumn, dc);
						maskedDistinctCount.Add(yColumn, dcLimited);
					}

					int categoryCountY = distinctCount[yColumn];
					int maskedGroupCountY = maskedDistinctCount[yColumn];
					// An excluded y column gets one empty result for each x column that passed.
					if (categoryCountY > 20000 || maskedGroupCountY <= 1 || maskedGroupCountY > 1000)
					{
						if ((object)xColumn == (object)yColumn)
						{
							continue;
						}

						ProgressService.CurrentProgress.TryReportProgress();
						yield return new ChiSquareResult(
							xColumn.Properties.Name, yColumn.Properties.Name,
							pValue: null, chi2Stat: null, df: null, n: maskedGroupCountY > 1000 ? -1 : maskedGroupCountY);
					}
				}
			}

			// Both dictionaries are applied to both sets, so a column found in both sets leaves
			// both.
			xColumns.RemoveAll(distinctCount.Where(vp => vp.Value > 20000).Select(p => p.Key));
			xColumns.RemoveAll(maskedDistinctCount.Where(vp => vp.Value <= 1 || vp.Value > 1000).Select(p => p.Key));
			yColumns.RemoveAll(distinctCount.Where(vp => vp.Value > 20000).Select(p => p.Key));
			yColumns.RemoveAll(maskedDistinctCount.Where(vp => vp.Value <= 1 || vp.Value > 1000).Select(p => p.Key));

			ProgressService.CurrentProgress.CheckCancel();
		}

		/// <summary>
		/// Yields one result per ordered pair (x, y) of different columns. Columns go in blocks of
		/// up to three on each side, and for each block pair a single cursor pass over the masked
		/// rows fills up to nine contingency tables at once.
		/// </summary>
		private static IEnumerable<DataRelationshipsResultBase> CalculateAllPairs(
			DataTable dataTable,
			IEnumerable<DataColumn> xColumnsEnumerable,
			IEnumerable<DataColumn> yColumnsEnumerable,
			Dictionary<DataColumn, int> distinctCounts,
			Selection mask)
		{
			using (IEnumerator<DataColumn> xenumerator = xColumnsEnumerable.GetEnumerator())
			{
				// An empty x or y sequence yields nothing.
				if (!xenumerator.MoveNext())
				{
					yield break;
				}

				using (IEnumerator<DataColumn> yenumerator = yColumnsEnumerable.GetEnumerator())
				{
					bool xdone = false;
					while (!xdone)
					{
						var xColumns = new List<DataColumn>();
						var xDistinctCounts = new List<int>();
						do
						{
							var col = xenumerator.Current;
							xColumns.Add(col);
							xDistinctCounts.Add(distinctCounts[col]);
							xdone = !xenumerator.MoveNext();
						} while (!xdone && xColumns.Count != 3);

						// Rewinds y so every x block meets all y columns.
						yenumerator.Reset();

						if (!yenumerator.MoveNext())
						{
							yield break;
						}

						bool ydone = false;
						while (!ydone)
						{
							var yColumns = new List<DataColumn>();
							var yDistinctCounts = new List<int>();
							do
							{
								var col = yenumerator.Current;
								yColumns.Add(col);
								yDistinctCounts.Add(distinctCounts[col]);
								ydone = !yenumerator.MoveNext();
							} while (!ydone && yColumns.Count != 3);

							int xCount = xColumns.Count;
							int yCount = yColumns.Count;

							// Per pair: counts is the pair's n, maskedGroupCount the number of
							// observed categories on each side, and groupIxMaxs the highest
							// observed category index.
							var counts = new int[xCount][];
							var maskedGroupCount1 = new int[xCount][];
							var maskedGroupCount2 = new int[xCount][];
							var groupIxMaxs1 = new int[xCount][];
							var groupIxMaxs2 = new int[xCount][];

							var contingencyTable = new int[xCount][][][];
							var countsPerCategoryGroup1 = new int[xCount][][];
							var countsPerCategoryGroup2 = new int[xCount][][];

							for (int ix = 0; ix < xCount; ix++)
							{
								counts[ix] = new int[yCount];
								maskedGroupCount1[ix] = new int[yCount];
								maskedGroupCount2[ix] = new int[yCount];
								groupIxMaxs1[ix] = new int[yCount];
								groupIxMaxs2[ix] = new int[yCount];

								contingencyTable[ix] = new int[yCount][][];
								countsPerCategoryGroup1[ix] = new int[yCount][];
								countsPerCategoryGroup2[ix] = new int[yCount][];

								for (int iy = 0; iy < yCount; iy++)
								{
									// Tables are sized from total, unmasked distinct counts, so
									// value indices must stay below them; categories absent under
									// the mask simply stay zero.
									contingencyTable[ix][iy] = new int[xDistinctCounts[ix]][];
									countsPerCategoryGroup1[ix][iy] = new int[xDistinctCounts[ix]];
									countsPerCategoryGroup2[ix][iy] = new int[yDistinctCounts[iy]];
									for (int cgX = 0; cgX < xDistinctCounts[ix]; cgX++)
									{
										contingencyTable[ix][iy][cgX] = new int[yDistinctCounts[iy]];
									}
								}
							}

							DataRowCursorBuilder builder = new DataRowCursorBuilder(dataTable);

							ExpressionCursor<int>[] xIndex = new ExpressionCursor<int>[xCount];
							ExpressionCursor<int>[] yIndex = new ExpressionCursor<int>[yCount];
							for (int ix = 0; ix < xCount; ix++)
							{
								xIndex[ix] = builder.CreateValueIndex(xColumns[ix], true, true);
							}
							for (int iy = 0; iy < yCount; iy++)
							{
								yIndex[iy] = builder.CreateValueIndex(yColumns[iy], true, true);
							}

							using (DisposableCollection disposable = new DisposableCollection())
							{
								// Restricts the cursor to rows in the mask; the disposable
								// collection keeps what the filter needs alive until the pass
								// ends.
								builder.Where(mask, dataTable, disposable);
								using (DataRowCursor2 cursor = builder.Build())
								{
									while (cursor.MoveNext())
									{
										for (int ix = 0; ix < xCount; ix++)
										{
											// A row with an invalid value in either column is left
											// out of that pair only, so n can differ between pairs
											// in one block.
											if (!xIndex[ix].IsCurrentValueValid)
											{
												continue;
											}

											int cgX = xIndex[ix].CurrentValue;

											for (int iy = 0; iy < yCount; iy++)
											{
												if (!yIndex[iy].IsCurrentValueValid)
												{
													continue;
												}

												int cgY = yIndex[iy].CurrentValue;

												contingencyTable[ix][iy][cgX][cgY] += 1;
												countsPerCategoryGroup1[ix][iy][cgX] += 1;
												countsPerCategoryGroup2[ix][iy][cgY] += 1;
												counts[ix][iy] += 1;
											}
										}
									}
								}
							}

							for (int ix = 0; ix < xCount; ix++)
							{
								for (int iy = 0; iy < yCount; iy++)
								{
									// Counting non-empty marginals gives the categories actually
									// observed; the last non-empty index bounds the expected-table
									// loops below.
									for (int cg1 = 0; cg1 < xDistinctCounts[ix]; cg1++)
									{
										if (countsPerCategoryGroup1[ix][iy][cg1] != 0)
										{
											maskedGroupCount1[ix][iy] += 1;
											groupIxMaxs1[ix][iy] = cg1;
										}
									}

									for (int cg2 = 0; cg2 < yDistinctCounts[iy]; cg2++)
									{
										if (countsPerCategoryGroup2[ix][iy][cg2] != 0)
										{
											maskedGroupCount2[ix][iy] += 1;
											groupIxMaxs2[ix][iy] = cg2;
										}
									}
								}
							}

							for (int ix = 0; ix < xCount; ix++)
							{
								for (int iy = 0; iy < yCount; iy++)
								{
									if ((object)xColumns[ix] == (object)yColumns[iy])
									{
										continue;
									}

									// A test needs at least two observed categories on each side;
									// when a column has as many observed categories as rows, e.g.
									// 5 rows and 5 categories, each row is its own category and
									// the pair gets null statistics with its n.
									if (maskedGroupCount1[ix][iy] <= 1 ||
										maskedGroupCount2[ix][iy] <= 1 ||
										maskedGroupCount1[ix][iy] == counts[ix][iy] ||
										maskedGroupCount2[ix][iy] == counts[ix][iy])
									{
										ProgressService.CurrentProgress.TryReportProgress();
										yield return new ChiSquareResult(
											xColumns[ix].Properties.Name,
											yColumns[iy].Properties.Name,
											pValue: null, chi2Stat: null, df: null, n: counts[ix][iy]);

										continue;
									}
									// Degrees of freedom use observed categories only, e.g. 3 and
									// 4 give 2*3 = 6.
									int df = (maskedGroupCount1[ix][iy] - 1) * (maskedGroupCount2[ix][iy] - 1);

									// Compute expected contingency table
									var mu = new double[groupIxMaxs1[ix][iy] + 1][];
									// Expected count is row total times column total over n, e.g.
									// 10 * 20 / 50 = 4.
									for (int cg1 = 0; cg1 <= groupIxMaxs1[ix][iy]; cg1++)
									{
										mu[cg1] = new double[groupIxMaxs2[ix][iy] + 1];
										for (int cg2 = 0; cg2 <= groupIxMaxs2[ix][iy]; cg2++)
										{
											mu[cg1][cg2] = ((double)countsPerCategoryGroup1[ix][iy][cg1] * countsPerCategoryGroup2[ix][iy][cg2])
												/ Convert.ToDouble(counts[ix][iy]);
										}
									}

									// Compute pearson chi2-statistic
									double chi2Stat = 0;
									for (int cg1 = 0; cg1 <= groupIxMaxs1[ix][iy]; cg1++)
									{
										for (int cg2 = 0; cg2 <= groupIxMaxs2[ix][iy]; cg2++)
										{
											var cntCur = contingencyTable[ix][iy][cg1][cg2];
											var muCur = mu[cg1][cg2];
											// A zero expected count means a margin is zero, so the
											// observed count is zero too; skipping it avoids
											// dividing by zero.
											if (muCur > 0)
											{
												chi2Stat += ((cntCur - muCur) * (cntCur - muCur) / muCur);
											}
										}
									}

									//  Compute p-value
									var dist = new Chi2Distribution(df);
									// The p-value is nullable and passed through to the result as
									// is.
									double? pValue = dist.TryCalculatePValue(chi2Stat);

									ProgressService.CurrentProgress.TryReportProgress();
									yield return new ChiSquareResult(
											xColumns[ix].Properties.Name, yColumns[iy].Properties.Name,
											pValue, chi2Stat, df, counts[ix][iy]);
								}
							}
						}

						// Checks for cancellation after each x block.
						ProgressService.CurrentProgress.CheckCancel();
					}
				}
			}
		}
	}
}
