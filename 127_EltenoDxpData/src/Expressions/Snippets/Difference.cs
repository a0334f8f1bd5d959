/*
 * Defines the difference snippets, absolute and percent, each in a plain and a year-over-year form
 * chosen by a constructor flag. The flag picks the display name, suffixes TypeId and decides which
 * variables AssignVariables fills in. TryMatchCore splits matches between the two forms: a match
 * counts as year-over-year only when LevelName is the constant Year and Distance is the constant
 * -1, and each instance accepts just its own side. DifferencePercent inherits all of this and
 * changes only the pattern and the texts.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	internal class Difference : ExpressionSnippet
	{
		private readonly bool yearOverYear;

		public Difference(bool yearOverYear)
		{
			this.yearOverYear = yearOverYear;
		}

		public override string DisplayName
		{
			get
			{
				if (YearOverYear)
				{
					return Data.Properties.Resources.DifferenceYearOverYearDisplayName;
				}
				return Data.Properties.Resources.DifferenceDisplayName;
			}
		}

		public override string Pattern
		{
			get { return "_::AggMethodName(_.ColumnName) THEN [Value] - First([Value]) OVER NavigatePeriod(_.AxisName, _.LevelName, _.Distance)"; }
		}

		public override string TypeId
		{
			// Appending the flag, as in :True or :False, gives the two forms of one class distinct
			// type ids.
			get { return base.TypeId + ":" + YearOverYear; }
		}

		public bool YearOverYear
		{
			get { return yearOverYear; }
		}

		protected override void AssignVariables(DataView2WithHierarchies view, PlotDataConfiguration plotDataConfiguration, ExpressionPatternMatch template, string axisName)
		{
			template.AssignValue<int>("Distance", -1);
			if (YearOverYear)
			{
				template.AssignValue<string>("LevelName", "Year");
				return;
			}
			template.AssignValue<int>("LevelName", 0);
		}

		protected override bool TryMatchCore(ParsedSelectItem syntaxTree, out ExpressionPatternMatch match)
		{			
			// Match all expression that follow ExpressionPattern
			if (!base.TryMatchCore(syntaxTree, out match))
			{
				return false;
			}
			
			bool isYearOverYear = false;
			string navigatedLevel;
			// The level name is compared ignoring case, so 'year' also counts, and a missing
			// constant leaves the flag false. For example LevelName 'Year' with Distance -2 is not
			// year-over-year, so only the plain instance accepts it.
			if (match.TryGetConstant("LevelName", out navigatedLevel))
			{
				isYearOverYear = "Year".Equals(navigatedLevel, StringComparison.OrdinalIgnoreCase);
			}
			
			bool isChangedRelativePrevious = false;
			int navigatedDistance;
			if (match.TryGetConstant("Distance", out navigatedDistance))
			{
				isChangedRelativePrevious = navigatedDistance == -1;
			}

			bool isYearOverYearDifference = isYearOverYear && isChangedRelativePrevious;
			if (this.YearOverYear)
			{
				return isYearOverYearDifference;
			}
			else
			{
				return !isYearOverYearDifference;
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class DifferencePercent : Difference
	{
		public DifferencePercent(bool yearOverYear) : base(yearOverYear)
		{
		}

		public override string DisplayName
		{
			get
			{
				if (YearOverYear)
				{
					return Data.Properties.Resources.DifferencePercentYearOverYearDisplayName;
				}
				return Data.Properties.Resources.DifferencePercentDisplayName;
			}
		}

		public override string Pattern
		{
			get { return "_::AggMethodName(_.ColumnName) THEN ([Value] / (First([Value]) OVER NavigatePeriod(_.AxisName, _.LevelName, _.Distance))) - 1"; }
		}

		public override string AdditionalSearchWords
		{
			get
			{
				if (YearOverYear)
				{
					return Data.Properties.Resources.DifferencePercentYearOverYearAdditionalSearchWords;
				}
				return Data.Properties.Resources.DifferencePercentAdditionalSearchWords;
			}
		}
	}
}
