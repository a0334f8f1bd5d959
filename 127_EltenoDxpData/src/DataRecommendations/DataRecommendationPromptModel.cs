using Elteno.Dxp.Data.Persistence;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// High level dialog model, encapsulate the logic to build different dialog types for add data action
	/// </summary>
	internal abstract class DataRecommendationPromptModel
	{
		/// <summary>
		/// Both view results are kept as given; this model does not load or dispose them.
		/// </summary>
		private readonly DataManager dataManager;
		private readonly CxxViewResult originalViewResult;
		private readonly CxxViewResult addedViewResult;

		protected DataRecommendationPromptModel(DataManager dataManager, CxxViewResult originalViewResult,
			CxxViewResult addedViewResult)
		{
			this.dataManager = dataManager;
			this.originalViewResult = originalViewResult;
			this.addedViewResult = addedViewResult;
		}

		/// <summary>
		/// Upper bound on the rows used when computing sample values, so large sources are not
		/// scanned in full.
		/// </summary>
		public static uint RowCountToComputeSampleValuesOn => 10000;

		/// <summary>
		/// Data loaded from the selected data source
		/// </summary>
		public CxxViewResult OriginalViewResult
		{
			get
			{
				return this.originalViewResult;
			}
		}

		/// <summary>
		/// Data loaded from the data source that the user requested to add
		/// </summary>
		public CxxViewResult AddedViewResult
		{
			get { return this.addedViewResult; }
		}

		public DataManager DataManager
		{
			get { return this.dataManager; }
		}
	}
}
