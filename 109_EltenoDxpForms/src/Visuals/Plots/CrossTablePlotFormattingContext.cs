/*
 * Supplies the formatting page of a cross-table plot with its list of measures and the triggers
 * that rebuild that list. AddMeasures takes one of two paths. With exactly one measure column and
 * a formatting-level column, it adds one measure per distinct formatted value of that column.
 * Otherwise it adds one measure per measure-axis expression, keyed by display name. Both paths
 * skip duplicate keys, and GetMeasureListTrigger names the changes that should rebuild the list.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal sealed class CrossTablePlotFormattingContext : FormattingContext<CrossTablePlot>
	{
		public CrossTablePlotFormattingContext(CrossTablePlot visualization) : base(visualization)
		{
		}

		/// <summary>
		/// Localized title taken from the forms resources.
		/// </summary>
		public override string MeausureTitle => Resources.FormattingPropertyCrossTableMeasuresTitle;

		protected override void AddFormattingTriggers(List<Trigger> triggers)
		{
			triggers.Add(Plot.Formatting.CreateFormattingTrigger());
		}

		protected override void AddMeasures(CrossTablePlot crossTablePlot, List<FormattingMeasure> measureList)
		{
			// Tracks keys already added, so two rows whose formatted text is the same produce one
			// measure.
			Set<CategoryKey> addedKeys = new Set<CategoryKey>();
			IList<IDataColumn> measureColumns = crossTablePlot.GetMeasureColumns();
			if (measureColumns.Count == 1)
			{
				IDataColumn measureColumn = measureColumns[0];
				
				if (crossTablePlot.TryGetFormattingLevelColumn(out CxxDataColumn formattingColumn))
				{
					DataType measureColumnType = measureColumn.Properties.DataType;
					// Distinct rows of the formatting column are read through one cursor.
					DataRowCursorBuilder builder = new DataRowCursorBuilder(formattingColumn.CursorContext) { Distinct = true };
					// The key text is the formatted value.
					ExpressionCursor<string> categoryCursor = builder.CreateFormatted(formattingColumn, true, false);
					IDataRowCompatibleCursor orderBy = builder.Create(formattingColumn);
					// Ordering uses the raw column value, so measures follow the raw order rather
					// than the alphabetical order of their formatted text.
					builder.AddOrderBy(orderBy, SortOrder.Ascending);
					using (DataRowCursor2 cursor = builder.Build())
					{
						while (cursor.MoveNext())
						{
							var categoryValue = categoryCursor.CurrentValue;
							CategoryKey key = new CategoryKey(categoryValue);
							var name = ((IFormattingHost)crossTablePlot).GetName(key);
							// The measure is built before the duplicate check, and only the first
							// measure for a key is kept.
							FormattingMeasure measure = FormattingMeasure.Create(crossTablePlot, key, measureColumnType, name, false);
							if (!addedKeys.Contains(key))
							{
								measureList.Add(measure);
								addedKeys.Add(key);
							}
						}
					}
					// Returning here keeps the per-expression path from adding more measures.
					return;
				}
			}
			// Measure columns pair with axis expressions by index. If the counts differ, for
			// example 3 columns and 2 expressions, no measures are added.
			if (measureColumns.Count != crossTablePlot.MeasureAxis.PlotExpression.AxisExpressions.Count)
			{
				return;
			}
			var addedMeasureNames = new HashSet<string>();
			for (var i = 0; i < crossTablePlot.MeasureAxis.PlotExpression.AxisExpressions.Count; i++)
			{
				DataType measureColumnType = measureColumns[i].Properties.DataType;
				string measureColumnName = crossTablePlot.MeasureAxis.PlotExpression.AxisExpressions[i].GetDisplayName(null, false, false, null);
				// When two expressions share a display name, only the first adds a measure, typed
				// by the first of the matching columns.
				if (!addedMeasureNames.Contains(measureColumnName))
				{
					addedMeasureNames.Add(measureColumnName);
					CategoryKey key = new CategoryKey(measureColumnName);
					FormattingMeasure measure = FormattingMeasure.Create(crossTablePlot, key, measureColumnType, measureColumnName, false);
					measureList.Add(measure);
				}
			}
		}

		protected override Trigger GetMeasureListTrigger()
		{
			// The list is rebuilt when the formatting axis or its level changes, or when the plot
			// data values change.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(Visualization, CrossTablePlot.PropertyNames.FormattingAxis, CrossTablePlot.PropertyNames.FormattingAxisLevel),
				Visualization.PlotDataModel.ValuesTrigger);
		}
	}
}
