/*
 * Holds the arguments of a bin-by-date-time expression: the binned column expression, its time
 * hierarchy levels, a prune level, and fiscal settings with a months offset. The constructor
 * clamps the prune level into the index range of the levels list. PrunedLevels builds a new levels
 * expression from the first level up to and including that index. Values are set once and exposed
 * through read-only properties.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// Bin by date time parameters
	/// </summary>
	internal sealed class BinByDateTimeParameters
	{
		private readonly ColumnExpressionParsed columnExpression;
		private readonly TimeHierarchyLevelsExpression levels;
		private readonly int pruneLevel;
		private readonly bool isFiscalBinByDateTime;
		private readonly int monthsOffset;
		private readonly bool explicitMonthsOffset;

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public BinByDateTimeParameters(ColumnExpressionParsed columnExpression, TimeHierarchyLevelsExpression levels, int pruneLevel, bool isFiscalBinByDateTime, bool explicitMonthsOffset, int monthsOffset)
		{
			this.columnExpression = columnExpression;
			this.levels = levels;
			this.isFiscalBinByDateTime = isFiscalBinByDateTime;
			this.explicitMonthsOffset = explicitMonthsOffset;
			this.monthsOffset = monthsOffset;
			//clamp pruneLevel between 0 and last index in list
			if (pruneLevel < 0)
			{
				// With three levels, -2 becomes 0 here, 5 becomes 2 below and 1 is kept; with no
				// levels at all, any non-negative value becomes -1.
				this.pruneLevel = 0;
			}
			else if (pruneLevel >= levels.Levels.Count)
			{
				this.pruneLevel = levels.Levels.Count - 1;
			}
			else
			{
				this.pruneLevel = pruneLevel;
			}
		}

		public bool ShouldCreateDotHierarchy
		{
			get
			{
					// Constant; no parameter changes it.
					return true;
			}
		}

		public bool IsSimple
		{
			get
			{
				return ColumnExpression.IsSimpleColumn;
			}
		}

		public ColumnExpressionParsed ColumnExpression
		{
			get
			{
				return columnExpression;
			}
		}

		public TimeHierarchyLevelsExpression Levels
		{
			get
			{
				return levels;
			}
		}

		public int PruneLevel
		{
			get
			{
				return pruneLevel;
			}
		}

		public bool IsFiscalBinByDateTime
		{
			get
			{
				return isFiscalBinByDateTime;
			}
		}

		public int MonthsOffset
		{
			get
			{
				return monthsOffset;
			}
		}

		public bool ExplicitMonthsOffset
		{
			get
			{
				return explicitMonthsOffset;
			}
		}

		public TimeHierarchyLevelsExpression PrunedLevels
		{
			get
			{
				// With four levels and a prune level of 2, numLevels is 2 and levels 0, 1 and 2
				// are kept; a prune level of -1 from an empty list gives an empty result.
				int numLevels = Math.Min(levels.Levels.Count - 1, pruneLevel);
				List<TimeHierarchyLevel> prunedLevels = new List<TimeHierarchyLevel>(numLevels + 1);
				
				for (int i = 0; i <= numLevels; i++)
				{
					prunedLevels.Add(levels.Levels[i]);
				}
				return TimeHierarchyLevelsExpression.Create(prunedLevels);
			}
		}
	}
}
