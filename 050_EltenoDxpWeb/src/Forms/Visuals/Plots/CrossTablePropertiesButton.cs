/*
 * Builds the properties popout for a cross table plot. The nested properties class registers
 * update triggers, one axis tray control per axis and the formatting settings. CreateSettingsCore
 * serializes grand totals, subtotals, subtotal layout and per-measure calculation modes into a
 * JSON bundle for the client. ApplyActionCore decodes the client's callbacks and writes the
 * choices back to the plot. Both methods rely on the same ordering of checkboxes and measure
 * expressions, so changing one without the other breaks the mapping.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Creates a div tag and a button to be used to pop out the cross table properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossTablePropertiesButton : VisualPropertiesWebControl<CrossTablePlot>
	{
		public CrossTablePropertiesButton(CrossTablePlot crossTable, Guid plotWebViewId) : base(crossTable, plotWebViewId, false) { }

		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new CrossTableProperties(Content);
		}

		/// <summary>
		/// Contains the main properties of cross table.
		/// </summary>
		private sealed class CrossTableProperties : VisualProperties<CrossTablePlot>
		{
            public CrossTableProperties(CrossTablePlot crossTable) : base(crossTable)
			{
				// The markup trigger covers changes to subtotal visibility and subtotal layout.
				// The content trigger covers both grand-total flags. The appearance trigger comes
				// from the plot's formatting. HandleUpdates runs when any of the three fires.
				Trigger markupTrigger = Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(Content.ColumnSubtotals, CrossTableSubtotalCollection.PropertyNames.ItemsVisibility),
					Trigger.CreatePropertyTrigger(Content, CrossTablePlot.PropertyNames.ColumnSubtotalsLayout));

                Trigger contentTrigger = Trigger.CreatePropertyTrigger(Content, CrossTablePlot.PropertyNames.ShowColumnGrandTotal, CrossTablePlot.PropertyNames.ShowRowGrandTotal);

                Trigger apperanceTrigger = Content.Formatting.CreateFormattingTrigger();

                AddEventHandler(HandleUpdates, markupTrigger, contentTrigger, apperanceTrigger);

                // Each axis gets its own tray control, registered under a fixed key: RowAxis,
                // ColumnAxis or MeasureAxis.
                AddAdditionalControl("RowAxis", new AxisTrayWebViewControl(crossTable.RowAxis));
                AddAdditionalControl("ColumnAxis", new AxisTrayWebViewControl(crossTable.ColumnAxis));
                AddAdditionalControl("MeasureAxis", new AxisTrayWebViewControl(crossTable.MeasureAxis));

                AddFormattingSettings("Formatting", crossTable);
            }

            /// <summary>
            /// Add a new color rule. This might not always be possible. Only enable it if data has already been added to the
            /// value axis since adding the new rule might change it.
            /// </summary>
            protected override bool EnableAddColorRules
            {
                get
                {
                    return !Content.MeasureAxis.PlotExpression.IsEmpty;
                }
            }

            protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
            {
                // ShowTotals carries a checkbox id and its state from the list built in
                // CreateSettingsCore. Id 0 is the column grand total and id 1 the row grand total.
                // Ids from 2 upward map to subtotal levels, so id 4 toggles level 2.
                if ("ShowTotals".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    var bundle = JsonBundle.Deserialize(arguments);
                    bool isChecked = bundle.GetBool("isChecked", false);
                    // A bundle without checkBoxId falls back to 0, so it toggles the column grand
                    // total.
                    int checkBoxId = bundle.GetInt("checkBoxId", 0);

                    // Checkbox id is 0 when it is the grand total for columns the user has changed.
                    if (checkBoxId == 0)
                    {
                        Content.ShowColumnGrandTotal = isChecked;
                        return true;
                    }

                    // Checkbox id is 1 when it its the grand total totals for rows the user has changed.
                    if (checkBoxId == 1)
                    {
                        Content.ShowRowGrandTotal = isChecked;
                        return true;
                    }

                    // All other checkbox ids are subtotal rules and they are offset by 2. So
                    // to get the correct subtotals we need to subtract 2.
                    var levelIndex = checkBoxId - 2;
                    Content.ColumnSubtotals.GetSubtotalForLevel(levelIndex).Visible = isChecked;
                    return true;
                }

                // CalculateTotals switches the totals mode of one measure. The radio value
                // UsePlotValues selects SumOfCellValues, and any other value selects
                // UnderlyingRowValues.
                if ("CalculateTotals".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    var bundle = JsonBundle.Deserialize(arguments);
                    bool useValues = bundle.GetString("radioButtonValue", null).EqualsOrdinal("UsePlotValues");

                    // Assume that Ids are in order.
                    var radioButtonId = bundle.GetInt("radioButtonId", 0);

                    // radioButtonId indexes AxisExpressions directly, so the client must list its
                    // radio groups in the same order as the foreach in CreateSettingsCore. The
                    // mode is stored under the expression's display name, which is the same key
                    // CreateSettingsCore reads.
                    var axisExpression = Content.MeasureAxis.PlotExpression.AxisExpressions[radioButtonId];
                    var expressionName = axisExpression.GetDisplayName(null);
                    Content.Totals.IndexedTotalsCalculationMode[expressionName] = useValues ? CrossTableTotals.CalculationMode.SumOfCellValues : CrossTableTotals.CalculationMode.UnderlyingRowValues;
                    return true;
                }

                if ("TotalsLayout".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    CrossTableSubtotalsLayout totalsLayout;

                    // An argument that does not parse as a CrossTableSubtotalsLayout name leaves
                    // the layout unchanged, but the callback is still reported as handled.
                    if (Enum.TryParse(arguments, out totalsLayout))
                    {
                        Content.ColumnSubtotalsLayout = totalsLayout;
                    }
                    return true;
                }

                // Any other callback identifier is passed on to the base class.
                return base.ApplyActionCore(callbackIdentifier, arguments);
            }

            protected override void CreateSettingsCore(JsonBundle bundle)
            {
                // Grand totals
                bundle["GrandTotalsColumns"] = Content.ShowColumnGrandTotal;
                bundle["GrandTotalsRows"] = Content.ShowRowGrandTotal;

                var subtotals = Content.ColumnSubtotals;
                // Entries are added in the order that ApplyActionCore decodes as checkbox ids:
                // column grand total, then row grand total, then the subtotal levels.
                var jsonSubtotals = new List<JsonBundle>();

                // Add grand totals and option to show them.
                var columnTotals = new JsonBundle();
                columnTotals["Text"] = WebControlResources.CrossTableTotalsPropertyPageGrandTotalForColumns;
                columnTotals["Checked"] = Content.ShowColumnGrandTotal;

                var rowTotals = new JsonBundle();
                rowTotals["Text"] = WebControlResources.CrossTableTotalsPropertyPageGrandTotalForRows;
                rowTotals["Checked"] = Content.ShowRowGrandTotal;

                jsonSubtotals.Add(columnTotals);
                jsonSubtotals.Add(rowTotals);

                // Subtotals
                for (int currentLevel = 0; currentLevel < subtotals.Count - 1; currentLevel++)
                {
                    // The loop covers levels 0 through Count - 2. With Count 3 it emits levels 0
                    // and 1, which become checkbox ids 2 and 3.
                    var level = subtotals.GetSubtotalForLevel(currentLevel);

                    var currentBundle = new JsonBundle();
                    // The resource string is a format pattern, filled with the level's name under
                    // the invariant culture.
                    currentBundle["Text"] = string.Format(CultureInfo.InvariantCulture, WebControlResources.PropertiesPopoutSubtotalFor, level.LevelName);
                    currentBundle["Checked"] = level.Visible;
                    jsonSubtotals.Add(currentBundle);
                }

                bundle["ShowTotals"] = jsonSubtotals.ToArray();

                // Totals layout
                bundle["TotalsLayout"] = Content.ColumnSubtotalsLayout.ToString();

                // Totals calculation
                var jsonCalculations = new List<JsonBundle>();

                // One entry is emitted per measure expression, in collection order, each reporting
                // UsePlotValues or UseRowValues. This order is what radioButtonId indexes into
                // when the client calls back.
                foreach (var axisExpression in Content.MeasureAxis.PlotExpression.AxisExpressions)
                {
                    var axisBundle = new JsonBundle();
                    var expressionName = axisExpression.GetDisplayName(null);
                    var dataBundle = new JsonBundle();
                    dataBundle["CalculationType"] = (Content.Totals.IndexedTotalsCalculationMode[expressionName] == CrossTableTotals.CalculationMode.SumOfCellValues ? "UsePlotValues" : "UseRowValues");

                    axisBundle["Data"] = dataBundle;
                    axisBundle["Text"] = expressionName;
                    jsonCalculations.Add(axisBundle);
                }

                bundle["TotalsCalculations"] = jsonCalculations;
            }
		}
    }
}
