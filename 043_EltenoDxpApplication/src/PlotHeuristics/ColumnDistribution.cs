/*
 * Holds how many categorical and how many measure columns each axis receives, with value equality
 * over both arrays. The static helpers enumerate every way to spread columnCount extra columns
 * over the axes on top of base counts. They then sort the results so the most even splits come
 * first, with ties going to the larger count on the earlier axis in axisOrder. CrossProduct pairs
 * each categorical distribution with one shared measure array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class ColumnDistribution
	{
		private readonly int[] categoricalDistribution;

		private readonly int[] measureDistribution;

		public ColumnDistribution(int[] categoricalDistribution, int[] measureDistribution)
		{
			this.categoricalDistribution = categoricalDistribution;
			this.measureDistribution = measureDistribution;
		}

		public int[] CategoricalDistribution
		{
			get { return categoricalDistribution; }
		}

		public int[] MeasureDistribution
		{
			get { return measureDistribution; }
		}

		public static ColumnDistribution CreateFromCategoricalDistribution(int[] categoricalDistribution)
		{
			return new ColumnDistribution(categoricalDistribution, new int[0]);
		}

		public static ColumnDistribution CreateFromMeasureDistribution(int[] measureDistribution)
		{
			return new ColumnDistribution(new int[0], measureDistribution);
		}

		public static List<ColumnDistribution> CrossProduct(IEnumerable<int[]> categoricalDistributions, int[] measureDistribution)
		{
			// Every result refers to the same measureDistribution array instance.
			return new List<ColumnDistribution>(categoricalDistributions.Select(categoricalDistribution => new ColumnDistribution(categoricalDistribution, measureDistribution)));
		}

		/// <summary>
		/// Example: axes [0, 0], order [0, 1] and 3 columns generate [3,0], [2,1], [1,2] and [0,3].
		/// Their square distances are 18, 2, 2 and 18, so the sorted order is [2,1], [1,2], [3,0],
		/// [0,3].
		/// </summary>
		public static List<int[]> GenerateAllDistributionsWithEvenDistributionsFirst(int[] axes, int[] axisOrder, int columnCount)
		{
			List<int[]> distributions = GenerateAllDistributions(axes, axisOrder, columnCount);
			distributions.Sort((first, second) => CompareDistributions(columnCount, first, second, axisOrder));
			return distributions;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((ColumnDistribution)obj);
		}

		/// <summary>
		/// Both arrays are folded in order, so equal distributions get equal hashes, as Equals
		/// requires.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 42;
				for (int i = 0; i < categoricalDistribution.Length; i++)
				{
					hash = (hash * 37) + (categoricalDistribution[i] * 397);
				}

				for (int i = 0; i < measureDistribution.Length; i++)
				{
					hash = (hash * 37) + (measureDistribution[i] * 397);
				}

				return hash;
			}
		}

		protected bool Equals(ColumnDistribution other)
		{
			// Arrays of different lengths are never equal; otherwise they are compared element by
			// element.
			if (categoricalDistribution.Length != other.categoricalDistribution.Length)
			{
				return false;
			}
			if (measureDistribution.Length != other.measureDistribution.Length)
			{
				return false;
			}
			for (int i = 0; i < categoricalDistribution.Length; i++)
			{
				if (categoricalDistribution[i] != other.categoricalDistribution[i])
				{
					return false;
				}
			}
			for (int i = 0; i < measureDistribution.Length; i++)
			{
				if (measureDistribution[i] != other.measureDistribution[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Computes an order between two distribution array according to criterions.
		/// 1. The distributions with minimal square distance to a complete axis is smaller than other.
		/// 2. Ties for the first criterion is broken by checking in which axis got the First criterion min square distance.
		///    - To compute the min square distance for each axis totalNumberOfColumns is divided by
		///    the number of axes to find the theoretical distribution.
		///    The square distance to this and the actual distribution is computed in the First criterion.
		/// </summary>
		private static int CompareDistributions(int columnCount, int[] firstDistribution, int[] secondDistribution, int[] axisOrder)
		{
			int firstSquareDistance = SquareDistance(columnCount, firstDistribution);
			int secondSquareDistance = SquareDistance(columnCount, secondDistribution);

			if (firstSquareDistance != secondSquareDistance)
			{
				return firstSquareDistance.CompareTo(secondSquareDistance);
			}

			// The first axis in axisOrder where the two differ decides, and the larger count on
			// that axis sorts first because the comparison is reversed.
			for (int i = 0; i < axisOrder.Length; i++)
			{
				int axis = axisOrder[i];
				if (firstDistribution[axis] != secondDistribution[axis])
				{
					return secondDistribution[axis].CompareTo(firstDistribution[axis]);
				}
			}

			return 0;
		}

		/// <summary>
		/// Each axis but the last in axisOrder takes i columns, from columnCount down to 0, and the
		/// last axis takes the remainder. prefix holds these amounts in axisOrder sequence.
		/// </summary>
		private static void GenerateAllDistributions(List<int[]> combinations, int[] axes, int[] axisOrder, int axisIndex,
			int columnCount, List<int> prefix)
		{
			if (axisIndex == (axisOrder.Length - 1))
			{
				// The base count comes from the copy loop below, so only the remaining columns
				// are added here.
				prefix.Add(columnCount);
				// The leaf adds the prefix amounts to a fresh copy of the base counts, so the axes
				// array itself is never changed.
				int[] newArray = new int[axes.Length];
				for (int i = 0; i < axes.Length; i++)
				{
					newArray[i] = axes[i];
				}
				for (int i = 0; i < prefix.Count; i++)
				{
					int axis = axisOrder[i];
					newArray[axis] += prefix[i];
				}
				combinations.Add(newArray);
				prefix.RemoveAt(prefix.Count - 1);
				return;
			}

			for (int i = columnCount; i >= 0; i--)
			{
				prefix.Add(i);
				GenerateAllDistributions(combinations, axes, axisOrder, axisIndex + 1, columnCount - i, prefix);
				prefix.RemoveAt(prefix.Count - 1);
			}
		}

		private static List<int[]> GenerateAllDistributions(int[] axes, int[] axisOrder, int columnCount)
		{
			var combinations = new List<int[]>();
			var prefix = new List<int>();
			GenerateAllDistributions(combinations, axes, axisOrder, 0, columnCount, prefix);
			return combinations;
		}

		/// <summary>
		/// Scaling each count by the axis count n avoids division. Each term is (count * n -
		/// columnCount)^2, which is n² times the squared distance from an even share. For [2, 1]
		/// with 3 columns: (4-3)² + (2-3)² = 2.
		/// </summary>
		private static int SquareDistance(int columnCount, int[] first)
		{
			int theoreticalIndividualColumnCount = first.Length;
			int firstSquareDistance = 0;
			for (int f = 0; f < first.Length; f++)
			{
				int individualDiff = (first[f] * theoreticalIndividualColumnCount) - columnCount;
				firstSquareDistance += individualDiff * individualDiff;
			}
			return firstSquareDistance;
		}
	}
}
