/*
 * Defines a snippet that rewrites an aggregated column as its change relative to a fixed reference
 * point on an axis: each value divided by the sum of values meeting a condition over the whole
 * axis, minus one. When the view is evaluated, AssignVariables reads the current level values of
 * the navigated axis through GetLevelValues. It turns them into an AND-joined condition with
 * AssignConditionExpression, and otherwise falls back to a constant true condition. TryMatchCore
 * narrows the base pattern match to expressions whose Condition node exists and does not mention
 * CategoryIndex.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	internal sealed class ChangeRelativeToFixedPoint : ExpressionSnippet
	{
		public override string DisplayName
		{
			get { return Data.Properties.Resources.ChangeRelativeToFixedPointDisplayName; }
		}

		public override string Pattern
		{
			get
			{
				// For a value of 150 against a reference sum of 100 the result is 150 / 100 - 1 =
				// 0.5, and equal values give 0.
				return "_::AggMethodName(_.ColumnName) THEN ([Value] / Sum(IF(_.Condition, [Value], 0)) OVER (All(_.AxisName))) - 1";
			}
		}

		/// <summary>
		/// Joins one equality per level into a single condition and parses it. For axis X with
		/// levels (Region, 'East') and (Store, 12) the text is [X.Region] = 'East' AND [X.Store] =
		/// 12, so values must already be formatted as expression literals. With no levels the text
		/// is empty. Returns false, leaving Condition unassigned, when the parse is not valid.
		/// </summary>
		public static bool AssignConditionExpression(ExpressionPatternMatch match, string navigatedAxisname, IEnumerable<KeyValuePair<string, string>> levelValues)
		{
			StringBuilder newExpression = new StringBuilder();

			foreach (var levelValue in levelValues)
			{
				if (newExpression.Length > 0)
				{
					newExpression.Append(" AND ");
				}

				newExpression.AppendFormat("[{0}.{1}] = {2}", navigatedAxisname, levelValue.Key, levelValue.Value);
			}

			var parsedConditionExpression = ColumnExpressionParsed.Create(newExpression.ToString(), PreprocessorContext.Empty);

			if (parsedConditionExpression.IsValid)
			{
				match.AssignExpression("Condition", parsedConditionExpression.SyntaxTree);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads only the first row the cursor yields. For each level column of the axis found in
		/// the view whose value is valid, it returns the level name paired with that value printed
		/// as an expression literal. Returns null for a null view or configuration, an unknown axis
		/// name, any binary level column, or an invalid cursor builder. Returns an empty list when
		/// there is no row.
		/// </summary>
		public static List<KeyValuePair<string, string>> GetLevelValues(DataView2WithHierarchies view, PlotDataConfiguration plotDataConfiguration, string navigatedAxisName, bool getFromMarkedRow)
		{
			if (view == null || plotDataConfiguration == null)
			{
				return null;
			}

			var axisConfiguration = plotDataConfiguration.AxisConfigurations.FirstOrDefault(a => a.Name.Equals(navigatedAxisName, StringComparison.Ordinal));

			if (axisConfiguration == null)
			{
				return null;
			}

			var cursorBuilder = new DataRowCursorBuilder(view);
			var levelCursors = new List<IDataRowCompatibleCursor>();
			var levelIndexes = new List<int>();
						
			var levelDataTypes = new List<DataType>();
			for (var i = 0; i < axisConfiguration.LevelCount; i++)
			{
				var levelColumnName = PlotDataModelNames.GetAxisLevelColumnName(navigatedAxisName, i);

				IDataColumn column;
				if (view.TryGetColumn(levelColumnName, out column))
				{
					levelCursors.Add(cursorBuilder.Create(column));
					levelIndexes.Add(i);
				
					var dataType = column.Properties.DataType;
					
					if (dataType == DataType.Binary)
					{
						return null;
					}
					levelDataTypes.Add(dataType);
				}
			}

			// The filter keeps only rows where the marking column is true, so the first row read
			// is a marked one.
			if (getFromMarkedRow)
			{
				cursorBuilder.WhereColumnIs<bool>(view.GetColumn("__Marking__"), true);
			} 
			if (!cursorBuilder.IsValid)
			{
				return null;
			}

			var resultValues = new List<KeyValuePair<string, string>>();
			var prettyPrintContext = PrettyPrintContext.Default;

			using (var cursor = cursorBuilder.Build())
			{
				if (cursor.MoveNext())
				{
					for (var i = 0; i < levelCursors.Count; i++)
					{
						var levelCursor = levelCursors[i];

						if (levelCursor.IsCurrentValueValid)
						{
							// The level name is looked up by the level index recorded for this
							// cursor, so skipped level columns do not shift the pairing.
							var levelName = axisConfiguration.LevelNames[levelIndexes[i]];
							var aValue = levelCursor.CurrentValueAsObject;

							var newExpressionString = prettyPrintContext.FormatValue(aValue, levelDataTypes[i]);

							resultValues.Add(new KeyValuePair<string, string>(levelName, newExpressionString));
						}
					}
				}
			}
			return resultValues;
		}

		protected override void AssignVariables(DataView2WithHierarchies view, PlotDataConfiguration plotDataConfiguration, ExpressionPatternMatch template, string axisName)
		{
			if (view != null && view.IsEvaluatedAndValidInLive())
			{
				var levelValues = GetLevelValues(view, plotDataConfiguration, axisName, false);
				if (levelValues != null && AssignConditionExpression(template, axisName, levelValues))
				{
					return;
				}
			}
			// Reached when the view is not evaluated or the level values could not form a valid
			// condition; with true, the reference sum covers every value on the axis.
			template.AssignValue<bool>("Condition", true);
				}

		protected override bool TryMatchCore(ParsedSelectItem syntaxTree, out ExpressionPatternMatch match)
		{
			// Match all expression that follow ExpressionPattern
			if (!base.TryMatchCore(syntaxTree, out match))
			{
				return false;
			}
			ParsedSelectItem conditionExpression;
			if (!match.TryGetNode("Condition", out conditionExpression))
			{
				return false;
			}

			// Avoid snippets that "references" CategoryIndex, e.g
			// Value THEN IF(Line = 'MyLine' AND CategoryIndex.Line=20, 3000000, 0)
			return !conditionExpression.PrettyPrint().ContainsOrdinal("CategoryIndex.");
		}
	}
}
