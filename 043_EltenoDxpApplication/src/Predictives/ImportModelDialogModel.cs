/*
 * Dialog model for importing a model: adds predictor column names to the base prompt model and, on
 * construction, resets the inherited source table, response column, response level and weights
 * names to empty.
 */
using System;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Class defining the property model for the import model dialog.
	/// </summary>
	internal sealed class ImportModelDialogModel : PredictiveModelingToolPromptModel
	{
		private string[] originalPredictorColumnNames;

		public ImportModelDialogModel(Document doc) : base(doc)
		{
			InitilizeModelValues();
		}

		public string[] OriginalPredictorColumnNames
		{
			get { return originalPredictorColumnNames; }
			set { originalPredictorColumnNames = value; }
		}

		private void InitilizeModelValues()
		{
			SourceTableName = String.Empty;
			ResponseColumnName = String.Empty;
			ResponseLevel = String.Empty;
			WeightsColumnName = String.Empty;
		}
	}
}
