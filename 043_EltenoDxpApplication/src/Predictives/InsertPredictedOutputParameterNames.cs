using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Output parameter names for prediction of a linear model object.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class InsertPredictedOutputParameterNames
    {
        /// <summary>
        /// Gets the name of the "outputData" output data function parameter
        /// </summary>
        public static string PredictionOutputData
        {
            // Output holding the predicted values that are added as a column.
            get { return "outputData"; }
        }
    }
}
