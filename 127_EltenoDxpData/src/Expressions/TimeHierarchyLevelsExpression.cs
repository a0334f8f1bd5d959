/*
 * Parses and builds dot-separated lists of time hierarchy levels and decides whether a list forms
 * a continuous chain. Create(string) splits on '.', drops empty pieces and parses each one; a
 * failure gives an invalid instance that keeps the levels parsed up to that point. Create(levels)
 * joins the level names with '.' and is valid when there is at least one level. IsContinuous
 * checks the first level against the data type, then checks each adjacent pair against
 * ContinuousCompatibilityMap, indexed by the numeric value of the earlier level.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Text;

namespace Elteno.Dxp.Data.Expressions
{
	internal sealed class TimeHierarchyLevelsExpression
	{
		private const string Separator = ".";

		private static readonly char[] Separators = { Separator[0] };

		private readonly bool isValid;
		private readonly ImmutableList<TimeHierarchyLevel> levels;
		private readonly string expression;

		private TimeHierarchyLevelsExpression(bool isValid, ImmutableList<TimeHierarchyLevel> levels, string expression)
		{
			this.isValid = isValid;
			this.levels = levels;
			this.expression = expression;
		}

		public bool IsValid
		{
			get { return this.isValid; }
		}

		public ImmutableList<TimeHierarchyLevel> Levels
		{
			get { return this.levels; }
		}

		public string Expression
		{
			get { return this.expression; }
		}

		public static TimeHierarchyLevelsExpression Create(string expression)
		{
			var levels = new ImmutableListBuilder<TimeHierarchyLevel>(System.Array.Empty<TimeHierarchyLevel>());
			if (string.IsNullOrEmpty(expression))
			{
				return new TimeHierarchyLevelsExpression(false, levels.Build(), expression);
			}
			// Empty pieces are removed, so "Year..Month" gives two names, and "." gives none and
			// is rejected just below.
			string[] names = expression.Split(Separators, System.StringSplitOptions.RemoveEmptyEntries);
			if (names.Length == 0)
			{
				return new TimeHierarchyLevelsExpression(false, levels.Build(), expression);
			}
			foreach (string name in names)
			{
				TimeHierarchyLevel level;
				if (!TimeHierarchyLevelParser.TryParse(name, out level))
				{
					return new TimeHierarchyLevelsExpression(false, levels.Build(), expression);
				}
				levels.Add(level);
			}
			return new TimeHierarchyLevelsExpression(true, levels.Build(), expression);
		}

		public static TimeHierarchyLevelsExpression Create(IEnumerable<TimeHierarchyLevel> levels)
		{
			var builder = new StringBuilder();
			var separator = string.Empty;
			bool isValid = false;
			foreach (var level in levels)
			{
				builder.Append(separator);
				separator = Separator;
				isValid = true;
				builder.Append(level.ToString());
			}
			// An empty sequence yields an invalid instance with an empty expression string.
			return new TimeHierarchyLevelsExpression(isValid, new ImmutableList<TimeHierarchyLevel>(levels), builder.ToString());
		}

		public bool IsContinuous(DataType dataType)
		{
			if (!IsValid || this.levels.Count == 0)
			{
				return false;
			}
			// Time data must start at Hour, and every other type must start at Year or IsoYear.
			if (dataType == DataType.Time && this.levels[0] != TimeHierarchyLevel.Hour)
			{
				return false;
			}
			if (dataType != DataType.Time && this.levels[0] != TimeHierarchyLevel.Year && this.levels[0] != TimeHierarchyLevel.IsoYear)
			{
				return false;
			}
			for (int i = 1; i < this.levels.Count; i++)
			{
				// For example, Year.Quarter.Month is continuous because row 0 contains Quarter and
				// row 1 contains Month. Year.Month.DayOfWeek is not, because the Month row holds
				// only DayOfMonth.
				if (!ContinuousCompatibilityMap[(int)this.levels[i - 1]].Contains(this.levels[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static ImmutableList<ImmutableSet<TimeHierarchyLevel>> CreateContinuousCompatibilityMap()
		{
			// Row i lists the levels allowed directly after the level whose numeric value is i, so
			// the row order must follow the TimeHierarchyLevel values. An empty row allows no
			// following level.
			var levels = new IEnumerable<TimeHierarchyLevel>[]
			{
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Quarter, TimeHierarchyLevel.Month, TimeHierarchyLevel.DayOfYear }, // Year = 0
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Month }, // Quarter = 1
				new TimeHierarchyLevel[] { TimeHierarchyLevel.DayOfMonth }, // Month = 2
				new TimeHierarchyLevel[] { TimeHierarchyLevel.DayOfWeek }, // DayOfMonth = 3
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Hour }, // DayOfWeek = 4
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Hour }, // DayOfYear = 5
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Hour },
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Minute },
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Second },
				new TimeHierarchyLevel[] { TimeHierarchyLevel.Millisecond },
				System.Array.Empty<TimeHierarchyLevel>(),
				new TimeHierarchyLevel[] { TimeHierarchyLevel.DayOfWeek },
				new TimeHierarchyLevel[] { TimeHierarchyLevel.IsoWeek },
				System.Array.Empty<TimeHierarchyLevel>(),
			};
			var builder = new ImmutableListBuilder<ImmutableSet<TimeHierarchyLevel>>(levels.Length);
			foreach (var level in levels)
			{
				builder.Add(new ImmutableSet<TimeHierarchyLevel>(level));
			}
			return builder.Build();
		}

		/// <summary>
		/// Built once for the type and shared by every IsContinuous call.
		/// </summary>
		private static readonly ImmutableList<ImmutableSet<TimeHierarchyLevel>> ContinuousCompatibilityMap = CreateContinuousCompatibilityMap();
	}
}
