/*
 * A document-level menu tool that creates a K-means calculation and lets the user configure it.
 * All line charts in the document that pass IsCalculatable are offered as possible inputs. The
 * tool is enabled while the document has at least one non-external table. Everything the tool does
 * runs inside one aggregated transaction. The transaction is committed only when the prompt
 * returns Ok and the calculation executes; otherwise it is rolled back.
 */
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Calculations
{
	[DoNotUseOutsideAssembly]
	internal class KMeansDocumentTool : Tool<Document>, IFxVisibleTool
	{
		[DoNotUseOutsideAssembly]
		internal KMeansDocumentTool() : base(LicensedFeatures.KMeansClustering) { }

		#region Localized strings
		string IFxVisibleTool.SvgIconPath
		{
			get { return "Images/Application/Fx/icon_k-means.svg"; }
		}
		internal override string MenuText
		{
			get { return Resources.KMeans_MenuItemText; }
		}

		internal override ushort MenuPriority
		{
			get { return 2; }
		}
		#endregion Localized strings

		protected override bool IsEnabledCore(Document document)
		{
			// Any table with IsExternal false is enough to enable the tool.
			return document.Data.Tables.Any(t => !t.IsExternal);
		}

		/// <summary>
		/// Re-evaluates enablement when the table collection changes or when any table's IsExternal
		/// flag changes, since both feed IsEnabledCore.
		/// </summary>
		Trigger IFxVisibleTool.GetEnabledTrigger(Document document)
		{
			return Trigger.CreateCompositeTrigger(new Trigger[]
				{
					Trigger.CreatePropertyTrigger(document.Data.Tables, DataTableCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataTable), DataTable.PropertyNames.IsExternal)
				});
		}


		protected override void ExecuteCore(Document document)
		{
			// Opened before the new calculation is added, so a rollback also discards that
			// calculation.
			AggregatedTransactionHandle transaction = document.BeginAggregatedTransaction("Execute KMeans Tool");
			bool successful = false;
			try
			{
				document.Context.GetService<ProgressService>().ExecuteWithProgress(
					Resources.KMeansTool_DisplayName,
					Resources.KMeans_Progress,
					() =>
					{
						var lineCharts = KMeansLineSimilarityToolHelper.GetCalculatableLineCharts(document);
						var existingCalculations = document.Calculations.FindCalculations<KMeansCalculation>();
						var model = new KMeansPromptModel(document, lineCharts, existingCalculations);
						// Adds the calculation before prompting so the dialog edits a live Current
						// instance.
						KMeansCalculation calculation = document.Calculations.AddNew<KMeansCalculation>();
						model.Current = calculation;

						// Stays at this value when prompting is not allowed, so the Ok check below
						// decides whether to continue.
						PromptResult result = 0;
						PromptService promptService = document.Context.GetService<PromptService>();
						if (promptService.IsPromptingAllowed)
						{
							result = promptService.Prompt(model);
						}
						if (result != PromptResult.Ok)
						{
							successful = false;
							// Ends the progress operation; successful is false, so the finally
							// block rolls back.
							throw new ProgressCanceledException();
						}

						LineChart lc = null;
						// Taken before Execute because the chart is needed afterwards to set up
						// result panels. It stays null when the user chose no chart.
						LineChartMatrixProvider matrixProvider = model.Current.CalculationSettings.MatrixProvider;
						if (matrixProvider != null)
						{
							lc = matrixProvider.LineChartReference;
						}
						if (model.Current.Execute(CalculationExecutionPromptMode.Never))
						{
							if (lc != null)
							{
								// Trellises the chosen chart by the new cluster column.
								KMeansLineSimilarityToolHelper.SetupResultTrellisByPanels(lc, model.Current.CalculationResults.ClusterColumn.Name);
							}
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

	}
}
