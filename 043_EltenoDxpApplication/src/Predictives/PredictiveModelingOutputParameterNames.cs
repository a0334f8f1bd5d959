using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Output parameter names for result of building a linear model.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PredictiveModelingOutputParameterNames
	{
		/// <summary>
		/// Gets the name of the "modelObj" output data function parameter. 
		/// </summary>
    public static string LinearModelObject
    {
      // Same name as the model input of evaluation and prediction, so a fitted model can be passed
      // on to them.
      get { return "modelObj"; }
    }

		/// <summary>
		/// Gets the name of the "fitSummaryTable" output data function parameter. 
		/// </summary>
		public static string ModelSummary 
    {
			get { return "fitSummaryTable"; }
    }

		/// <summary>
		/// Gets the name of the "coefTable" output data function parameter. 
		/// </summary>
    public static string Coefficients
    {
			get { return "coefTable"; }
    }

		/// <summary>
		/// Gets the name of the "fitPlotDesc" output data function parameter. 
		/// </summary>
		public static string PlotDescription 
    {
      // One row per available plot; its columns are named in
      // PredictiveModelingOutputPlotDescriptionColumnNames.
      get { return "fitPlotDesc"; }
    }

		/// <summary>
		/// Gets the name of the "fitPlotData" output data function parameter. 
		/// </summary>
    public static string PlotData
    {
      get { return "fitPlotData"; }
    }

		/// <summary>
		/// Gets the name of the "varImpTable" output data function parameter.
		/// </summary>
		public static string VariableImportanceTable
		{
			get { return "varImpTable"; }
		}
	}
}
