/*
 * A line chart context menu tool that runs K-means clustering with the clicked chart as its only
 * candidate input. The tool is enabled when the chart's data table is set and not external. It
 * builds a KMeansPromptModel, adds a new calculation, prompts the user and executes the
 * calculation. On success it trellises the chart by the resulting cluster column. The whole
 * sequence runs in one aggregated transaction, which is committed on success and rolled back
 * otherwise.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// The tool running K-means clustering on a LineChart.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class KMeansLineChartTool : Tool<LineChart>
	{
		#region Public constructors

		/// <summary>
		/// Creates a new tool instance.
		/// </summary>
		/// <seealso cref="Tool{T}(LicensedFeature)"/>
		internal KMeansLineChartTool()
			: base(LicensedFeatures.KMeansClustering)
		{ }

		#endregion Public constructors

		#region Public methods

		#region Localized strings

		internal override string MenuText => Resources.KMeans_MenuItemText;

		#endregion Localized strings

		protected override bool IsEnabledCore(LineChart lineChart)
		{
			var bt = lineChart.Data.DataTableReference;
			// A chart with no data table is disabled, which avoids a null dereference on
			// IsExternal.
			return bt != null && !bt.IsExternal;
		}

		/// <seealso cref="Tool{T}.ExecuteCore(T)"/>
		protected override void ExecuteCore(LineChart lineChart)
		{
			// Wraps the added calculation as well as the trellis changes, so a rollback undoes
			// both.
			AggregatedTransactionHandle transaction = lineChart.BeginAggregatedTransaction("Execute KMeans Tool");
			bool successful = false;
			try
			{
				lineChart.Context.GetService<ProgressService>().ExecuteWithProgress(
					Localization.Format(Resources.KMeansTool_DisplayName),
					Localization.Format(Resources.KMeans_Progress), 
					() =>
					{
						List<LineChart> lineCharts = new List<LineChart>();
						// A chart that fails IsCalculatable is not offered, and the dialog
						// receives an empty chart list.
						if (lineChart.IsCalculatable())
						{
							lineCharts.Add(lineChart);
						}
						Document document = lineChart.Context.GetAncestor<Document>();
						var existingCalculations = document.Calculations.FindCalculations<KMeansCalculation>();
						var model = new KMeansPromptModel(lineChart.Context.GetService<Document>(), lineCharts, existingCalculations);
						// Added before prompting so the dialog configures this instance through
						// model.Current.
						KMeansCalculation calculation = document.Calculations.AddNew<KMeansCalculation>();
						model.Current = calculation;

						// Start the dialog of the settings
						PromptResult result = 0;
						PromptService promptService = lineChart.Context.GetService<PromptService>();
						if (promptService.IsPromptingAllowed)
						{
							result = promptService.Prompt(model);
						}
						// Covers both a cancelled dialog and prompting being disallowed.
						if (result != PromptResult.Ok)
						{
							successful = false;
							throw new ProgressCanceledException();
						}

						if (model.Current.Execute(CalculationExecutionPromptMode.Never))
						{
							// Uses the clicked chart directly, not the chart chosen in the dialog.
							KMeansLineSimilarityToolHelper.SetupResultTrellisByPanels(lineChart, model.Current.CalculationResults.ClusterColumn.Name);
							successful = true;
						}
						else
						{
							successful = false;
						}
					}
					);
			}
			finally
			{
				if (successful)
				{
					transaction.Commit();
				}
				else
				{
					transaction.Rollback();
				}
			}
		}

		#endregion Public methods
	}
}
