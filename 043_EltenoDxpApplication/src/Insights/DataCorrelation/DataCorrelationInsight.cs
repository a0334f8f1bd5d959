/*
 * Holds one found correlation: the target columns, the predicting columns, a strength level and a
 * relative strength. The columns are kept as document node handles. Insights sort strongest first,
 * then by higher relative strength, then by fewer predicting columns. SameAs matches insights that
 * hold the same column sets in any order, and GetTitle builds a recommendation title from the
 * predicting column names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
	/// <summary>
	/// Describes relationships in categorical or numeric data.
	/// </summary>
	internal class DataCorrelationInsight : Insight, IRecommendationInput
	{
		private readonly List<DocumentNodeHandle<DataColumn>> targetColumns;
		private readonly List<DocumentNodeHandle<DataColumn>> predictingColumns;
		private readonly RelationalStrength strength;
		private readonly float relativeStrength;

		public List<DocumentNodeHandle<DataColumn>> TargetColumns => this.targetColumns;

		public List<DocumentNodeHandle<DataColumn>> PredictingColumns => this.predictingColumns;

		public DataCorrelationInsight.RelationalStrength Strength => this.strength;

		public float RelativeStrength => this.relativeStrength;

		public DataCorrelationInsight(IEnumerable<DataColumn> targetColumns, IEnumerable<DataColumn> predictingColumns, DataCorrelationInsight.RelationalStrength strength, float relativeStrength)
		{
			this.relativeStrength = relativeStrength;
			this.strength = strength;
			// Columns are stored as handles, and later readers go through Node, which GetTitle and
			// GetNameForLogging both treat as possibly null.
			this.predictingColumns = predictingColumns.Select(c => new DocumentNodeHandle<DataColumn>(c)).ToList();
			this.targetColumns = targetColumns.Select(c => new DocumentNodeHandle<DataColumn>(c)).ToList();
		}

		/// <summary>
		/// Sorts in descending order, because the operands are swapped: Strong comes before Weak,
		/// and a relative strength of 0.8 comes before 0.5; on a full tie, the insight with fewer
		/// predicting columns comes first.
		/// </summary>
		protected override int CompareToCore(object obj)
		{
			DataCorrelationInsight otherInsight = obj as DataCorrelationInsight;

			if (otherInsight == null)
				return -1; // Should not happen

			//Order by relational strength
			if (!this.strength.Equals(otherInsight.strength))
				return otherInsight.strength.CompareTo(this.strength);

			//Order by relative strength
			if (!this.relativeStrength.Equals(otherInsight.relativeStrength))
				return otherInsight.relativeStrength.CompareTo(this.relativeStrength);

			//Order by number of predicting columns
			return this.predictingColumns.Count.CompareTo(otherInsight.PredictingColumns.Count);
		}
		protected override int RankForType => 1;
		public override bool SameAs(Insight obj)
		{
			DataCorrelationInsight otherInsight = obj as DataCorrelationInsight;

			if (otherInsight != null)
			{
				if ((otherInsight.predictingColumns.Count != this.predictingColumns.Count) ||
					(otherInsight.targetColumns.Count != targetColumns.Count))
					return false;

				foreach (DocumentNodeHandle<DataColumn> dnhColumn in this.predictingColumns)
				{
					// Columns are matched by the node each handle points to, so list order does
					// not matter, and one unmatched column fails the whole comparison.
					if (otherInsight.predictingColumns.All(o => !object.Equals(o.Node, dnhColumn.Node)))
						return false;
				}

				foreach (DocumentNodeHandle<DataColumn> dnhColumn in this.targetColumns)
				{
					if (otherInsight.targetColumns.All(o => !object.Equals(o.Node, dnhColumn.Node)))
						return false;
				}
				return true;
			}
			return false;
		}

		public override List<DocumentNodeHandle<DataColumn>> GetColumns()
		{
			// Target columns come first, and Union drops any handle equal to one already taken.
			return this.targetColumns.Union(this.predictingColumns).ToList();
		}

		/// <summary>
		/// Get the non UI name for logging.
		/// </summary>
		/// <returns>non UI string with all predicting columns.</returns>
		public string GetNameForLogging()
		{
			// This does not have end user visibility, hence no localisation.
			return string.Join(", ", this.predictingColumns.Where(h => h.Node != null).Select(h => string.Format("{0}({1})",
					Visuals.ColumnCategories.GetCategory(h.Node), h.Node.DataType.Name)));
		}

		//needed for PlotHeuristics.IRecommendationInput
		public string GetExplanation()
		{
			return null;
		}

		//needed for PlotHeuristics.IRecommendationInput
		public string GetTitle()
		{
			// Predicting columns "Age" and "Region" give "Age & Region", which goes into the
			// localized title format; a handle whose node is gone yields a null name, which Join
			// writes as empty.
			if (this.PredictingColumns.Any())
			{
                return Localization.FormatInvariant(Resources.Recommendation_Title_CorrelationTo,
                    string.Join(" & ",
                    this.PredictingColumns.Select(h => h.Node?.Name)));
            }

			// With no predicting columns there is no title.
			return null;
		}

		/// The relation strength used to rank relations.
		public enum RelationalStrength
		{
			/// <summary>
			/// Declaration order matters, since CompareToCore relies on Weak &lt; Medium &lt;
			/// Strong.
			/// </summary>
			Weak,
			Medium,
			Strong
		}
	}
}
