namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Parameter names for building a model.
    /// </summary>
    internal class PredictiveModelingInputParameterNames
    {
        /// <summary>
        /// Gets the name of the "ModelingType" input data function parameter
        /// </summary>
        public static string ModelingType
        {
            // These strings must equal the parameter names of the model building data function; a
            // mismatch leaves the value unbound.
            get { return "ModelingType"; }
        }

        /// <summary>
        /// Gets the name of the "modelName" input data function parameter
        /// </summary>
        public static string ModelingName
        {
            get { return "modelName"; }
        }

        /// <summary>
        /// Gets the name of the "ModelingMethod" input data function parameter
        /// </summary>
        public static string ModelingMethod
        {
            get { return "ModelingMethod"; }
        }

        /// <summary>
        /// Gets the name of the "ModelingComment" input data function parameter
        /// </summary>
        public static string ModelingComment
        {
            get { return "ModelingComment"; }
        }

        /// <summary>
        /// Gets the name of the "formula" input data function parameter
        /// </summary>
        public static string ModelingFormula
        {
            // Model formula passed to the fit.
            get { return "formula"; }
        }

        /// <summary>
        /// Gets the name of the "weights" input data function parameter
        /// </summary>
        public static string WeightsColumnName
        {
            // Optional column of case weights.
            get { return "weights"; }
        }

        /// <summary>
        /// Gets the name of the "ResponseColumnName" input data function parameter
        /// </summary>
        public static string ResponseColumnName
        {
            get { return "ResponseColumnName"; }
        }

        /// <summary>
        /// Gets the name of the "responseLevel" input data function parameter
        /// </summary>
        public static string ResponseLevel
        {
            // The response level of interest in classification.
            get { return "responseLevel"; }
        }



        /// <summary>
        /// Gets the maximum number of iterations input data function parameter (for boosted learning methods)
        /// </summary>
        public static string MaximumIterations
        {
            // Short names such as maxit and epsilon are data function parameter names, not display
            // text.
            get { return "maxit"; }
        }

        /// <summary>
        /// Gets the convergence tolerance input data function parameter (for boosted learning methods)
        /// </summary>
        public static string ConvergenceTolerance
        {
            get { return "epsilon"; }
        }

        /// <summary>
        /// Gets the minimum split input data function parameter (for decision tree learning methods)
        /// </summary>
        public static string MinimumSplit
        {
            // Tree settings; only tree methods read them.
            get { return "minsplit"; }
        }
        /// <summary>
        /// Gets the maximum depth input data function parameter (for decision tree learning methods)
        /// </summary>
        public static string MaximumDepth
        {
            get { return "maxdepth"; }
        }
        /// <summary>
        /// Gets the complexity parameter input data function parameter (for decision tree learning methods)
        /// </summary>
        public static string ComplexityParameter
        {
            get { return "cp"; }
        }
        /// <summary>
        /// Gets the cross-validation group size input data function parameter (for decision tree and boosted learning methods)
        /// </summary>
        public static string CrossValidationGroupSize
        {
            // Used by both tree and boosted methods.
            get { return "xval"; }
        }

        /// <summary>
        /// Gets the name of the "data" input data function parameter.
        /// </summary>
        public static string InDataTable
        {
            // Here the input table is called "data", while evaluation and prediction call theirs
            // "newdata".
            get { return "data"; }
        }

        /// <summary>
        /// Gets the name of the "nameRowIndex" input data function parameter.
        /// </summary>
        public static string NameRowIndex
        {
            get { return "nameRowIndex"; }
        }

        /// <summary>
        /// Gets the name of the "origPredNames" input data function parameter.
        /// </summary>
        public static string OriginalPredictorColumnNames
        {
            // The same name is used when evaluating and predicting.
            get { return "origPredNames"; }
        }
    }
}
