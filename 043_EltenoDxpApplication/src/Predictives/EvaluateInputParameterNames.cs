namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Parameter names for building a model.
	/// </summary>
	internal class EvaluateInputParameterNames
	{
    /// <summary>
    /// Gets the name of the "modelObj" input data function parameter
    /// </summary>
    public static string LinearModelObject
    {
      // These strings must equal the parameter names declared by the evaluating data function;
      // renaming one breaks the binding.
      get { return "modelObj"; }
    }

    /// <summary>
    /// Gets the name of the "modelName" input data function parameter
    /// </summary>
    public static string ModelingName
    {
      get { return "modelName"; }
    }
    
    /// <summary>
    /// Gets the name of the "origRespName" input data function parameter.
    /// </summary>
    public static string OriginalResponseColumnName
    {
      get { return "origRespName"; }
    }

    /// <summary>
    /// Gets the name of the "origPredNames" input data function parameter.
    /// </summary>
    public static string OriginalPredictorColumnNames
    {
      get { return "origPredNames"; }
    }

    /// <summary>
    /// Gets the name of the "newdata" input data function parameter.
    /// </summary>
    public static string MatchedDataTable
    {
      // The table whose columns are matched to the original predictors and response.
      get { return "newdata"; }
    }
    /// <summary>
    /// Gets the name of the "newRespName" input data function parameter.
    /// </summary>
    public static string MatchedResponseColumnName
    {
      get { return "newRespName"; }
    }

    /// <summary>
    /// Gets the name of the "newPredNames" input data function parameter.
    /// </summary>
    public static string MatchedPredictorColumnNames
    {
      get { return "newPredNames"; }
    }

    /// <summary>
    /// Gets the name of the "nameRowIndex" input data function parameter.
    /// </summary>
    public static string NameRowIndex
    {
      // Shared with the build and predict parameter sets, which use the same string.
      get { return "nameRowIndex"; }
    }
	}
}
