/*
 * Adds a document-level menu tool that creates and runs a line similarity calculation. It is
 * enabled while any table is not external. On execution it fills a prompt model with calculatable
 * line charts and existing line similarity calculations, adds a new calculation as the model's
 * current one, prompts the user and runs the chosen calculation, all inside one aggregated
 * transaction.
 */
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations {
	[DoNotUseOutsideAssembly]
	internal class LineSimilarityDocumentTool : Tool<Document>, IFxVisibleTool {
		[DoNotUseOutsideAssembly]
		internal LineSimilarityDocumentTool() : base(LicensedFeatures.LineSimilarity) {
		}

		#region SVG icons

		string IFxVisibleTool.SvgIconPath {
			get { return "Images/Application/Fx/icon_line_similarity.svg"; }
		}

		#endregion

		#region Overrides

		internal override string MenuText {
			get {
				return Properties.Resources.LineSimilarity_MenuItemText;
			}
		}

		internal override ushort MenuPriority {
			get {
				return 3;
			}
		}

		protected override bool IsEnabledCore(Document document) {
			return document.Data.Tables.Where(t => !t.IsExternal).Any();
		}

		/// <summary>
		/// Fires when tables are added or removed or when any table's IsExternal changes, which are
		/// the two inputs that IsEnabledCore reads.
		/// </summary>
		Elteno.Dxp.Framework.DocumentModel.Trigger IFxVisibleTool.GetEnabledTrigger(Document document) {
			return Elteno.Dxp.Framework.DocumentModel.Trigger.CreateCompositeTrigger(
			Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(document.Data.Tables, DataTableCollection.PropertyNames.Items),
			Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataTable), DataTable.PropertyNames.IsExternal));
		}

		protected override void ExecuteCore(Document document) {
			AggregatedTransactionHandle trans = document.BeginAggregatedTransaction("Execute Line Similarity Tool");
			bool successful = false;
			try {
				document.Context.GetService<ProgressService>().ExecuteWithProgress(Localization.Format(Resources.SimilarityTool_DisplayName), Localization.Format(Resources.LineSimilarity_Progress), () => {
					var lineCharts = KMeansLineSimilarityToolHelper.GetCalculatableLineCharts(document);
					var sCalcs = document.Calculations.FindCalculations<LineSimilarityCalculation>();
					var model = new LineSimilarityPromptModel(document, lineCharts, sCalcs);
					// The calculation is added before prompting so the model has a current one to
					// edit, and the transaction rollback removes it again on cancel or failure.
					LineSimilarityCalculation sCalc = document.Calculations.AddNew<LineSimilarityCalculation>();
					model.Current = sCalc;
					// Stays Cancel when prompting is not allowed, so a non-interactive run ends up
					// rolled back.
					PromptResult result = PromptResult.Cancel;
					var promptService = document.Context.GetService<PromptService>();
					if (promptService.IsPromptingAllowed) {
						result = promptService.Prompt(model);
					}
					if (result != PromptResult.Ok) {
						successful = false;
						throw new ProgressCanceledException();
					}
					// The prompt may replace Current with another calculation, and its Execute
					// result alone decides between commit and rollback below.
					successful = model.Current.Execute(CalculationExecutionPromptMode.Never);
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

		#endregion
	}
}
