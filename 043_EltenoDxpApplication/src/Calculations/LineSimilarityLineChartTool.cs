/*
 * Adds the line similarity entry to a line chart's menu, enabled only when the chart's data table
 * is set and not external. It runs the same prompt-and-execute flow as the document-level tool. It
 * offers only this chart, and only if the chart is calculatable, together with the existing
 * calculations whose matrix provider references this chart. A new calculation is added as the
 * current one, and the aggregated transaction commits only on successful execution.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Calculations {
	[DoNotUseOutsideAssembly]
	internal sealed class LineSimilarityLineChartTool : Tool<LineChart> {
		internal LineSimilarityLineChartTool() : base(LicensedFeatures.LineSimilarity) {

		}

		internal override string MenuText {
			get {
				return Properties.Resources.LineSimilarity_MenuItemText;
			}
		}

		protected override bool IsEnabledCore(LineChart lineChart) {
			var t = lineChart.Data.DataTableReference;
			return t != null && (t.IsExternal == false);
		}

		protected override void ExecuteCore(LineChart lineChart) {
			AggregatedTransactionHandle trans = lineChart.BeginAggregatedTransaction("Execute Line Similarity Tool");
			bool successful = false;
			try {
				lineChart.Context.GetService<ProgressService>().ExecuteWithProgress(Localization.Format(Resources.SimilarityTool_DisplayName), Localization.Format(Resources.LineSimilarity_Progress), () => {
					var document = lineChart.Context.GetAncestor<Document>();
					var lineCharts = new List<LineChart>();
					if (KMeansLineSimilarityToolHelper.IsCalculatable(lineChart)) {
						lineCharts.Add(lineChart);
					}

					List<LineSimilarityCalculation> affectedCalcsames = new List<LineSimilarityCalculation>();
					foreach (var calc in document.Calculations.FindCalculations<LineSimilarityCalculation>()) {
						// A calculation's settings hold no matrix provider until a line chart is
						// set, so the provider is checked before the reference is compared;
						// object.Equals also tolerates a null reference.
						if (calc.CalculationSettings.MatrixProvider != null && object.Equals(calc.CalculationSettings.MatrixProvider.LineChartReference, lineChart)) {
							affectedCalcsames.Add(calc);
						}
					}

					var model = new LineSimilarityPromptModel(document, lineCharts, affectedCalcsames);
					LineSimilarityCalculation sCalc = document.Calculations.AddNew<LineSimilarityCalculation>();
					model.Current = sCalc;
					PromptResult result = PromptResult.Cancel;
					var promptService = lineChart.Context.GetService<PromptService>();
					if (promptService.IsPromptingAllowed) {
						result = promptService.Prompt(model);
					}
					// A cancelled or disallowed prompt throws to leave the progress scope with
					// successful still false, so the finally block rolls back the added
					// calculation.
					if (result != PromptResult.Ok) {
						successful = false;
						throw new ProgressCanceledException();
					}
					successful = model.Current.Execute(CalculationExecutionPromptMode.Never);
					return;
				});
			}
			finally {
				if (successful) {
					trans.Commit();
				}
				else {
					trans.Rollback();
				}
			}
		}
	}
}
