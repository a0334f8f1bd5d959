/*
 * Starts the predictive modeling tool in predict mode for the active page, passing it the
 * fit-model data function that belongs to that page if there is one.
 */
using Elteno.Dxp.Forms.Menu;
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Predictives
{
	[DoNotUseOutsideAssembly]
	internal sealed class InsertPredictedColumnsUserActionHandler : ExternalTablesDisabledUserHandler
	{
		public InsertPredictedColumnsUserActionHandler(IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
		}

		protected override void Invoke(AnalysisApplication mainApp)
		{
			// Does nothing without a document; when no fit-model function belongs to the active
			// page, null is passed on.
			if (mainApp.Document == null)
			{
				return;
			}

			var dataFunction = FindCorrespondingDataFunction(mainApp);
			PredictiveModelingTool.InternalExecuteCore(mainApp.Document, dataFunction,
				ModelingType.Undefined, ToolOperationMode.PredictModel, null, null);
		}

		/// <summary>
		/// Returns the first fit-model data function in the document's order whose page has the
		/// active page's Id, and null when there is no active page.
		/// </summary>
		private static Elteno.Dxp.Data.DataFunctions.DataFunction FindCorrespondingDataFunction(AnalysisApplication analysisApplication)
		{
			var activePage = analysisApplication.Document.ActivePageReference;
			if (activePage == null)
			{
				return null;
			}
			foreach (var dataFunction in analysisApplication.Document.Data.DataFunctions)
			{
				if (PredictiveModelingUtilities.IsFitModelDataFunction(dataFunction))
				{
					var page = PredictiveModelingUtilities.GetPageForDataFunction(analysisApplication.Document, dataFunction);
					if (page != null)
					{
						if (page.Id.Equals(activePage.Id))
						{
							return dataFunction;
						}
					}
				}
			}
			return null;
		}
	}
}
